using System.Windows.Forms;

namespace MFGeoViewer
{
    /// <summary>
    /// The licence dialog: label1 shows the demo message, textBox2 takes a licence key, OK closes it.
    /// </summary>
    public partial class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Forms;

namespace MFGeoViewer
{
    /// <summary>
    /// The splash screen Program shows while Form1 loads the maps.
    /// </summary>
    public partial class FormStart : Form
    {
        public FormStart()
        {
            InitializeComponent();
        }
    }
}

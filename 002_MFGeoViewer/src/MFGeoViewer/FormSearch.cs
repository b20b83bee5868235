using System.Windows.Forms;

namespace MFGeoViewer
{
    /// <summary>
    /// The address search: tbStrasse takes the place, button3 (Suchen) ends the dialog with Retry,
    /// comboBox1 lists the addresses found and button1 (OK) takes the chosen one; Abbrechen or
    /// closing the window ends the search.
    /// </summary>
    public partial class FormSearch : Form
    {
        public FormSearch()
        {
            InitializeComponent();
        }
    }
}

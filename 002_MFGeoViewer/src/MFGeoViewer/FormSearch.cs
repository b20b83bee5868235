using System.Windows.Forms;

namespace MFGeoViewer
{
    /// <summary>
    /// The address search: tbStrasse takes the place, button3 (Suchen) ends the dialog with Retry,
    /// comboBox1 lists the addresses found and button1 (OK) takes the chosen one; Abbrechen or
    /// closing the window ends the search. Each time it shows, the input has the focus, so that
    /// Enter presses the accept button of the moment.
    /// </summary>
    public partial class FormSearch : Form
    {
        public FormSearch()
        {
            InitializeComponent();
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible) ActiveControl = tbStrasse;
        }
    }
}

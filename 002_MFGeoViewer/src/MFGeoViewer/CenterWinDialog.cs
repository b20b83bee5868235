using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MFGeoViewer
{
    /// <summary>
    /// A message box shown inside using (new CenterWinDialog(owner)) appears centred on the owner
    /// instead of the screen: it is moved there when the application is next idle.
    /// </summary>
    public class CenterWinDialog : IDisposable
    {
        private readonly Form owner;
        private readonly List<Form> centred = new List<Form>();

        public CenterWinDialog(Form owner)
        {
            this.owner = owner;
            Application.Idle += Centre;
        }

        private void Centre(object sender, EventArgs e)
        {
            foreach (Form box in MessageBoxManager.MessageBoxes())
            {
                if (centred.Contains(box)) continue;
                centred.Add(box);
                box.Location = new Point(owner.Left + (owner.Width - box.Width) / 2, owner.Top + (owner.Height - box.Height) / 2);
            }
        }

        public void Dispose()
        {
            Application.Idle -= Centre;
        }
    }
}

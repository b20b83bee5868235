using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MFGeoViewer
{
    /// <summary>
    /// Gives the buttons of message boxes other captions: after Register() every message box shown
    /// gets Yes, No and Cancel on its buttons until Unregister(). Under Mono a message box is a
    /// form of this thread, so the captions are set when the application is next idle, before the
    /// user can press a button.
    /// </summary>
    public static class MessageBoxManager
    {
        public static string Yes = "Yes";
        public static string No = "No";
        public static string Cancel = "Cancel";

        private static readonly List<Form> relabelled = new List<Form>();

        public static void Register()
        {
            Unregister();
            Application.Idle += Relabel;
        }

        public static void Unregister()
        {
            Application.Idle -= Relabel;
            relabelled.Clear();
        }

        private static void Relabel(object sender, EventArgs e)
        {
            foreach (Form box in MessageBoxes())
            {
                if (relabelled.Contains(box)) continue;
                relabelled.Add(box);
                foreach (Control button in box.Controls)
                {
                    if (!(button is Button)) continue;
                    if (button.Text == "Yes") button.Text = Yes;
                    else if (button.Text == "No") button.Text = No;
                    else if (button.Text == "Cancel") button.Text = Cancel;
                }
            }
        }

        /// <summary>The message boxes open on this thread.</summary>
        internal static List<Form> MessageBoxes()
        {
            List<Form> boxes = new List<Form>();
            foreach (Form form in Application.OpenForms)
                if (form.GetType().Name == "MessageBoxForm") boxes.Add(form);
            return boxes;
        }
    }
}

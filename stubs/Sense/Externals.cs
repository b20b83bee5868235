// Stand-in for Sense.Externals, the user32 calls of the maker's base library. Here Mono's Windows
// Forms is the window system: registered messages are numbered per name and delivered at once to
// the WndProc of the control that owns the window handle; there is no system menu.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Sense
{
    public static class Externals
    {
        public const int MF_BYPOSITION = 0x400;

        private static readonly Dictionary<string, uint> messages = new Dictionary<string, uint>();

        /// <summary>The same id for the same name, from 0xC000 up as Windows numbers them.</summary>
        public static uint RegisterWindowMessage(string name)
        {
            lock (messages)
            {
                uint id;
                if (!messages.TryGetValue(name, out id))
                    messages[name] = id = (uint)(0xC000 + messages.Count);
                return id;
            }
        }

        /// <summary>Delivered at once to the WndProc of the window's control.</summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null) return IntPtr.Zero;
            if (control.InvokeRequired)
                return (IntPtr)control.Invoke(new Func<IntPtr>(() => SendMessage(hWnd, msg, wParam, lParam)));
            object[] args = { Message.Create(hWnd, (int)msg, wParam, lParam) };
            try
            {
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
            }
            catch (TargetInvocationException e)
            {
                // As Windows Forms does for an exception in a message handler: Ignore goes on,
                // Abort ends the program.
                using (ThreadExceptionDialog dialog = new ThreadExceptionDialog(e.InnerException))
                    if (dialog.ShowDialog() == DialogResult.Abort) Application.Exit();
            }
            return ((Message)args[0]).Result;
        }

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null) return false;
            if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
            form.Show();
            return true;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null) return false;
            form.Activate();
            return true;
        }

        public static IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert)
        {
            return IntPtr.Zero;
        }

        public static int GetMenuItemCount(IntPtr hMenu)
        {
            return 0;
        }

        public static bool RemoveMenu(IntPtr hMenu, int uPosition, int uFlags)
        {
            return false;
        }
    }
}

// Stand-in for TaskbarHide.Taskbar, which hides and shows the Windows shell's taskbar. Under Xvfb
// there is no taskbar, so both do nothing.
namespace TaskbarHide
{
    public static class Taskbar
    {
        public static void Hide()
        {
        }

        public static void Show()
        {
        }
    }
}

// Stand-in for the outside System.Windows.Forms.MessageBoxManager, with the members that App and
// NotificationChecker call. On Windows it sets the button captions of the message boxes that a
// registered thread shows, through a CBT hook on that thread.
using System.Runtime.InteropServices;
using System.Text;

namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        private const int WH_CBT = 5;
        private const int HCBT_ACTIVATE = 5;
        private const int IDOK = 1, IDCANCEL = 2, IDABORT = 3, IDYES = 6, IDNO = 7;

        public static string OK = "OK";
        public static string Cancel = "Cancel";
        public static string Abort = "Abort";
        public static string Yes = "Yes";
        public static string No = "No";

        // Held in a field, so the callback is not collected while a hook uses it.
        private static readonly HookProc hookProc = new HookProc(CbtHook);

        [ThreadStatic]
        private static IntPtr hook;

        /// <summary>
        /// Hooks the calling thread: message boxes shown on it from now on carry the captions.
        /// </summary>
        public static void Register()
        {
            if (hook == IntPtr.Zero)
            {
                hook = SetWindowsHookEx(WH_CBT, hookProc, IntPtr.Zero, GetCurrentThreadId());
            }
        }

        /// <summary>
        /// Removes the calling thread's hook.
        /// </summary>
        public static void Unregister()
        {
            if (hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook);
                hook = IntPtr.Zero;
            }
        }

        private static IntPtr CbtHook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == HCBT_ACTIVATE)
            {
                // wParam is the window being activated; message boxes have the dialog class.
                StringBuilder className = new StringBuilder(16);
                GetClassName(wParam, className, className.Capacity);
                if (className.ToString() == "#32770")
                {
                    SetDlgItemText(wParam, IDOK, OK);
                    SetDlgItemText(wParam, IDCANCEL, Cancel);
                    SetDlgItemText(wParam, IDABORT, Abort);
                    SetDlgItemText(wParam, IDYES, Yes);
                    SetDlgItemText(wParam, IDNO, No);
                }
            }
            return CallNextHookEx(hook, nCode, wParam, lParam);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetDlgItemText(IntPtr hDlg, int nIDDlgItem, string lpString);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
    }
}

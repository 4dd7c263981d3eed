/*
 * Holds the window-message id that wakes background task processing, and the -1 time value that
 * selects an untimed task run.
 */
using System.Runtime.InteropServices;

namespace PrivoRia.Objects.Tasks {
    internal class Constants {
        private const int WM_USER = 0x400;
        public static int WM_RESUME_BACKGROUND_TASKS = WM_USER + 1000;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string str);
        public const int MaximumTimeInterval = -1;

        public const string AddinName = "PrivoRia";
    }
}

/*
 * Brings another process's main window to the front through user32 calls, restoring the window
 * first when it is minimised. It checks whether a process id still exists by asking for that
 * process and catching the ArgumentException thrown when no such process is running.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class WindowHelper
    {
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        /// <summary>
        /// The ShowWindow command that restores a minimised window to its previous size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        public static void BringProcessToFront(Process process)
        {
            IntPtr handle = process.MainWindowHandle;
            if (IsIconic(handle))
            {
                ShowWindow(handle, SW_RESTORE);
            }

            SetForegroundWindow(handle);
        }

        /// <summary>
        /// Looks the process up only while the id is still running, so a stale id does nothing.
        /// </summary>
        public static void BringProcessToFront(int process_id)
        {
            if (IsRunning(process_id))
            {
                BringProcessToFront(Process.GetProcessById(process_id));
            }
        }

        public static bool IsRunning(Process process)
        {
            if (process == null)
                throw new ArgumentNullException("process");

            try { Process.GetProcessById(process.Id); }
            catch (ArgumentException) { return false; }
            return true;
        }

        public static bool IsRunning(int process_idx)
        {
            try { Process.GetProcessById(process_idx); }
            catch (ArgumentException) { return false; }
            return true;
        }
    }
}

/*
 * Declares the Win32 functions for a low-level keyboard hook and for finding the window in front.
 * SetWindowsHookEx installs a LowLevelKeyboardProc, the procedure passes each event on with
 * CallNextHookEx, and UnhookWindowsHookEx removes it. GetForegroundWindow, GetWindowText and
 * GetWindowThreadProcessId identify the window in front and its owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuataVik
{
    /// <summary>
    /// user32/kernel32 declarations for the search pop-up's keyboard hook and the foreground-window
    /// check.
    /// </summary>
    public static class WinApiProvider
    {
        /// <summary>
        /// The delegate passed to SetWindowsHookEx must stay referenced in managed code while the
        /// hook is set, because native code holds only a function pointer to it.
        /// </summary>
        public delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error when the
        /// returned handle is zero.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Returns the id of the thread that owns the window and writes the owning process id to
        /// the out parameter.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}

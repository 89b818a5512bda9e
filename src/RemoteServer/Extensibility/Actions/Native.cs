/*
 * Declares the user32, kernel32 and shell32 functions used across the actions and remotes. Two
 * wrappers are added: an int form of SendMessage, and a GetWindowText that sizes its buffer from
 * the title length. Handles from OpenProcess must be passed to CloseHandle by the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RemoteServer.Extensibility.Actions
{
    /// <summary>
    /// The Windows calls (user32, kernel32, shell32) that the actions and the remotes make.
    /// </summary>
    public static partial class Native
    {
        public const uint KEYEVENTF_KEYUP = 2;
        /// <summary>
        /// An access right for OpenProcess that is enough for QueryFullProcessImageName.
        /// </summary>
        public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        /// <summary>
        /// EnumWindows calls this once per top-level window. Returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public const int SW_SHOWNORMAL = 1;

        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            // The IntPtr result is narrowed to int. In a 64-bit process, a result outside the int
            // range makes the cast throw OverflowException.
            return (int)SendMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// The title of a window ("" when there is none).
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            // One extra slot is kept for the terminating null, because GetWindowText writes at
            // most nMaxCount - 1 characters. A 5-character title needs capacity 6. A window with
            // no title gets capacity 1 and returns an empty string.
            var text = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        public static extern bool LockWorkStation();

        [DllImport("user32.dll")]
        public static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        [DllImport("kernel32")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("kernel32")]
        public static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref uint lpdwSize);

        [DllImport("kernel32")]
        public static extern bool CloseHandle(IntPtr hObject);
    }
}

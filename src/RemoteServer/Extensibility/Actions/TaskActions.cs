using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RemoteServer.Extensibility.Actions
{
    /// <summary>
    /// A window of the desktop (or a process, when all processes are listed).
    /// </summary>
    public class WinTask
    {
        public string Title { get; set; }
        public string ProcessName { get; set; }
        public Icon Icon { get; set; }
        public IntPtr Handle { get; set; }
        public int ProcessID { get; set; }
    }

    /// <summary>
    /// Starts programs and switches between the windows of the desktop.
    /// </summary>
    public static class TaskActions
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts a program, %variables% expanded; throws when it cannot be started.
        /// </summary>
        public static void Start(string path)
        {
            Process.Start(Environment.ExpandEnvironmentVariables(path));
        }

        /// <summary>
        /// Opens an address with the program that handles it (the shell's "open").
        /// </summary>
        public static void Launch(string url)
        {
            Native.ShellExecute(IntPtr.Zero, "open", url, null, null, Native.SW_SHOWNORMAL);
        }

        public static void SwitchTo(IntPtr handle)
        {
            Native.SetForegroundWindow(handle);
        }

        /// <summary>
        /// Brings the window forward and waits (a second at most) until it is in front.
        /// </summary>
        public static void SwitchToWait(string windowClass, string title)
        {
            SwitchToWait(Native.FindWindow(windowClass, title), windowClass + " " + title);
        }

        /// <summary>
        /// The same for the first window of a process of that name.
        /// </summary>
        public static void SwitchToWait(string name)
        {
            var task = GetTasksByProcessName(name).FirstOrDefault();
            SwitchToWait(task == null ? IntPtr.Zero : task.Handle, name);
        }

        private static void SwitchToWait(IntPtr handle, string what)
        {
            if (handle == IntPtr.Zero)
            {
                logger.Warn("No window to switch to: " + what);
                return;
            }
            SwitchTo(handle);
            for (int i = 0; i < 20 && Native.GetForegroundWindow() != handle; i++)
            {
                Thread.Sleep(50);
            }
        }

        public static string GetWindowText(IntPtr handle)
        {
            return Native.GetWindowText(handle);
        }

        public static WinTask[] GetTasks()
        {
            return GetTasks(false);
        }

        /// <summary>
        /// The visible windows with a title, or with showAll every process.
        /// </summary>
        public static WinTask[] GetTasks(bool showAll)
        {
            if (showAll)
            {
                var processes = new List<WinTask>();
                foreach (var p in Process.GetProcesses())
                {
                    try
                    {
                        processes.Add(new WinTask { Title = p.ProcessName, ProcessName = p.ProcessName, ProcessID = p.Id });
                    }
                    catch (InvalidOperationException)
                    {
                        // It ended while the list was read.
                    }
                }
                return processes.OrderBy(t => t.ProcessName).ToArray();
            }

            var tasks = new List<WinTask>();
            Native.EnumWindows((handle, lParam) =>
            {
                var title = Native.GetWindowText(handle);
                if (Native.IsWindowVisible(handle) && title.Length > 0)
                {
                    tasks.Add(GetTask(handle, title));
                }
                return true;
            }, IntPtr.Zero);
            return tasks.ToArray();
        }

        public static WinTask[] GetTasksByProcessName(string name)
        {
            return GetTasks().Where(t => t.ProcessName.EqualsIgnoreCase(name)).ToArray();
        }

        private static WinTask GetTask(IntPtr handle, string title)
        {
            uint id;
            Native.GetWindowThreadProcessId(handle, out id);
            var image = new StringBuilder(1024);
            var size = (uint)image.Capacity;
            var process = Native.OpenProcess(Native.PROCESS_QUERY_LIMITED_INFORMATION, false, id);
            Native.QueryFullProcessImageName(process, 0, image, ref size);
            Native.CloseHandle(process);

            Icon icon = null;
            try
            {
                icon = Icon.ExtractAssociatedIcon(image.ToString());
            }
            catch (Exception)
            {
            }
            return new WinTask
            {
                Title = title,
                ProcessName = Path.GetFileNameWithoutExtension(image.ToString()),
                Icon = icon,
                Handle = handle,
                ProcessID = (int)id
            };
        }
    }

    /// <summary>
    /// Sends window messages to a program's window, looked up again on each call since the program
    /// may start later.
    /// </summary>
    public class InteropController
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private string windowClass;
        private string title;

        public InteropController(string windowClass, string title)
        {
            this.windowClass = windowClass;
            this.title = title;
        }

        public IntPtr Handle
        {
            get { return Native.FindWindow(this.windowClass, null); }
        }

        public int Send(int msg, int wParam, int lParam)
        {
            var handle = this.Handle;
            if (handle == IntPtr.Zero)
            {
                logger.Warn("No window to send to: " + this.title + " (" + this.windowClass + ")");
                return 0;
            }
            return Native.SendMessage(handle, msg, wParam, lParam);
        }
    }

    /// <summary>
    /// Reads and moves a trackbar control.
    /// </summary>
    public static class Tracker
    {
        private const int TBM_GETPOS = 0x0400;
        private const int TBM_SETPOS = 0x0405;

        public static int GetPosition(IntPtr trackbar)
        {
            return Native.SendMessage(trackbar, TBM_GETPOS, 0, 0);
        }

        public static void SetPosition(IntPtr trackbar, int position)
        {
            Native.SendMessage(trackbar, TBM_SETPOS, 1, position);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace RemoteServer.Tests
{
    /// <summary>
    /// The desktop stand-in of this process: its window list and its log, in new files.
    /// </summary>
    public class Desktop
    {
        public static readonly string Windows = Path.GetTempFileName();
        public static readonly string Log = Path.GetTempFileName();

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// The stand-in reads its variables from the native environment.
        /// </summary>
        static Desktop()
        {
            setenv("RS_DESKTOP_WINDOWS", Windows, 1);
            setenv("RS_DESKTOP_LOG", Log, 1);
        }

        /// <summary>
        /// Lists the windows ("class|title|process" each) and empties the log.
        /// </summary>
        public static void Set(params string[] windows)
        {
            File.WriteAllLines(Windows, windows.Select(w => w.Replace('|', '\t')));
            File.WriteAllText(Log, "");
        }

        /// <summary>
        /// The log's lines, once it has at least the number wanted (or after two seconds).
        /// </summary>
        public static string[] Lines(int atLeast = 0)
        {
            for (int i = 0; i < 40 && File.ReadAllLines(Log).Length < atLeast; i++)
            {
                Thread.Sleep(50);
            }
            return File.ReadAllLines(Log);
        }
    }
}

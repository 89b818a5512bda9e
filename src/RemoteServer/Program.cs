using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace RemoteServer
{
    public class Program
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Turns on the lock timings of MeasureTime.
        /// </summary>
        public static bool Trace;

        /// <summary>
        /// Loads the settings, registers the remotes, starts the listeners and runs until Ctrl+C.
        /// </summary>
        public static void Main(string[] args)
        {
            Settings.Load(GetDataFile("", "Settings.xml"));
            RegisterRemotes();

            var server = new Server();
            server.Start();

            var exit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                exit.Set();
            };
            exit.WaitOne();
            server.Stop();
            Providers.Remotes.SaveAllSettings();
        }

        /// <summary>
        /// The built-in remotes, then the remotes folder: *.xml custom remotes and *.dll plug-ins.
        /// </summary>
        public static void RegisterRemotes()
        {
            Providers.Remotes.Add(Assembly.GetExecutingAssembly(), false);
            Providers.Remotes.Add(RemotesFolder, true, false);
            foreach (var remote in Providers.Remotes)
            {
                logger.Info("Registered remote: " + remote.ID + " (" + remote.Source + ")");
            }
        }

        /// <summary>
        /// MainSettings.RootRemotesPath, or the Remotes folder beside the program.
        /// </summary>
        public static string RemotesFolder
        {
            get
            {
                var path = MainSettings.RootRemotesPath;
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Remotes");
                }
                return path;
            }
        }

        /// <summary>
        /// A folder of the data folder (ApplicationData/RemoteServer), made if missing.
        /// </summary>
        public static string GetDataFolder(string name)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RemoteServer", name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetDataFile(string folder, string file)
        {
            return Path.Combine(GetDataFolder(folder), file);
        }

        public static string GetLogFile(string file)
        {
            return GetDataFile("Logs", file);
        }
    }
}

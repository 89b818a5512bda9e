/*
 * Times named blocks of code and keeps totals for each name while tracing. Start returns a running
 * timer only when Program.Trace is on. Disposing the timer adds one call and the elapsed
 * milliseconds to a shared static table under a lock, then rewrites the Locks.txt log file with
 * every entry.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RemoteServer
{
    internal class MeasureTime : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static object statsLockObject = new object();
        private static Dictionary<string, MeasureTimeStat> stats = new Dictionary<string, MeasureTimeStat>();
        private String name;
        private Stopwatch sw;

        private MeasureTime(string name)
        {
            this.name = name;
            this.sw = new Stopwatch();
            this.sw.Start();
        }

        /// <summary>
        /// Returns null when tracing is off; a using statement accepts null and skips Dispose, so
        /// callers need no check.
        /// </summary>
        public static IDisposable Start(string name)
        {
            if (Program.Trace)
            {
                return new MeasureTime(name);
            }
            return null;
        }

        public void Dispose()
        {
            this.sw.Stop();
            lock (statsLockObject)
            {
                // The first Dispose for a name creates its entry with zero counts.
                if (!MeasureTime.stats.ContainsKey(this.name))
                {
                    MeasureTime.stats.Add(this.name, new MeasureTimeStat()
                    {
                        Name = this.name,
                        Calls = 0,
                        Time = 0,
                    });
                }
                MeasureTime.stats[this.name].Calls += 1;
                MeasureTime.stats[this.name].Time += sw.ElapsedMilliseconds;
            }
            this.DumpStats();
        }

        /// <summary>
        /// Deletes and recreates the file on every Dispose, so it always holds the full table, one
        /// tab-separated row per name. The lock keeps two timers from writing it at the same time.
        /// </summary>
        private void DumpStats()
        {
            lock (statsLockObject)
            {
                var file = Program.GetLogFile("Locks.txt");
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                using (var writer = File.CreateText(file))
                {
                    writer.WriteLine("Name\tCalls\tTime\tAverage");
                    foreach (var kvp in stats)
                    {
                        writer.WriteLine(String.Format("{0}\t{1}\t{2}\t{3}", kvp.Key, kvp.Value.Calls, kvp.Value.Time, kvp.Value.Average));
                    }
                }
            }
        }
    }
}

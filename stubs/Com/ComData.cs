// Stand-in data for the COM programs (iTunes, MediaMonkey, PowerPoint): reads ComData.txt beside
// RemoteServer.exe, one record a line with tab-separated fields; lines starting with '#' are comments.
using System;
using System.IO;
using System.Linq;

namespace Stubs.Com
{
    internal static class ComData
    {
        public static string[][] Records()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ComData.txt");
            return File.ReadAllLines(path).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t')).ToArray();
        }
    }
}

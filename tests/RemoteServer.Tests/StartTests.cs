/*
 * Runs the server as its own mono process with a private HOME and settings file, and checks from
 * outside what it logs and how it answers a ProtocolClient. StartServer writes the settings, adds
 * free UDP and discovery ports, and returns once the wanted line shows on standard output or 20
 * seconds have passed. Each test kills the process and waits for it in a finally block, so a
 * failing assertion leaves no server running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Client;
using Xunit;

namespace RemoteServer.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Starts RemoteServer.exe with HOME in a new folder holding a settings file, until its log
        /// shows the line wanted.
        /// </summary>
        public static Process StartServer(string settings, string until, StringBuilder log, params string[] environment)
        {
            // A new folder for each start; format "N" gives the GUID as 32 hex digits without
            // hyphens.
            var home = Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"));
            // CreateDirectory makes every missing level, so .config and RemoteServer exist before
            // the file is written.
            var data = Directory.CreateDirectory(Path.Combine(home, ".config", "RemoteServer")).FullName;
            // Appended to whatever the caller passed, so every started server has its own UDP and
            // discovery ports.
            settings += Setting("UdpPort", ServerFixture.FreePort()) + Setting("DiscoveryEndPoint", "127.0.0.1:" + ServerFixture.FreePort());
            File.WriteAllText(Path.Combine(data, "Settings.xml"), "<ArrayOfSetting2>" + settings + "</ArrayOfSetting2>");
            // RedirectStandardOutput with UseShellExecute false is needed for BeginOutputReadLine;
            // the working folder is the test output, where RemoteServer.exe sits.
            var info = new ProcessStartInfo("mono", "RemoteServer.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["HOME"] = home;
            // The extra arguments come in name, value pairs: ("RS_DESKTOP_LOG", path) sets one
            // variable. An odd count makes environment[i + 1] throw.
            for (int i = 0; i < environment.Length; i += 2)
            {
                info.EnvironmentVariables[environment[i]] = environment[i + 1];
            }
            var process = Process.Start(info);
            var seen = new ManualResetEvent(false);
            // Reading starts only with BeginOutputReadLine, so no line is missed. The handler runs
            // on another thread, hence the lock on log. e.Data is null at end of output and is
            // appended as an empty line.
            process.OutputDataReceived += (s, e) =>
            {
                lock (log) log.AppendLine(e.Data);
                if (e.Data != null && e.Data.Contains(until)) seen.Set();
            };
            process.BeginOutputReadLine();
            // The wait gives up silently after 20 s; the process is returned either way, and the
            // caller's assertions then find the line missing.
            seen.WaitOne(20000);
            return process;
        }

        public static string Setting(string key, object value)
        {
            // The value is concatenated as text: Setting("TcpPort", 5000) gives a Setting2 element
            // with Key TcpPort and Value 5000.
            return "<Setting2><Key>" + key + "</Key><Value>" + value + "</Value></Setting2>";
        }

        [Fact]
        public void ServerStartsListensOnTheSetPortAndRegistersTheRemotesFolderWithoutABluetoothAdapter()
        {
            var port = ServerFixture.FreePort();
            var log = new StringBuilder();
            // The log is read right after "Starting discovery service", so the lines asserted
            // below must have been written before it.
            using (var process = StartServer(Setting("TcpPort", port) + Setting("TcpAddress", "127.0.0.1"), "Starting discovery service", log))
            {
                try
                {
                    Assert.Contains("Registered remote: Custom.Example", log.ToString());
                    Assert.Contains("Could not start Bluetooth listener", log.ToString());
                    using (var client = new ProtocolClient("127.0.0.1", port))
                    {
                        // The handshake reply must report protocol version 1.
                        Assert.Equal(1, client.Handshake().Version);
                    }
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }

        [Fact]
        public void RemoteSettingsInTheSettingsFileReachTheRemote()
        {
            var port = ServerFixture.FreePort();
            var windows = Path.GetTempFileName();
            var desktop = Path.GetTempFileName();
            // The window list is read through RS_DESKTOP_WINDOWS as tab-separated class, title and
            // process; RS_DESKTOP_LOG is the file the key presses go to.
            File.WriteAllText(windows, "eHome Render Window\tWindows Media Center\tehshell\n");
            // Remote settings are keyed by the remote's ID, an underscore and the setting name.
            // With SwitchTo False the log must hold no focus change, only the ctrl+p keys.
            var settings = Setting("TcpPort", port) + Setting("TcpAddress", "127.0.0.1") +
                Setting("Zenvodor.Windows Media Center_KeyPlay", "ctrl+p") + Setting("Zenvodor.Windows Media Center_SwitchTo", "False");
            using (var process = StartServer(settings, "Starting discovery service", new StringBuilder(), "RS_DESKTOP_WINDOWS", windows, "RS_DESKTOP_LOG", desktop))
            {
                try
                {
                    using (var client = new ProtocolClient("127.0.0.1", port))
                    {
                        client.Handshake();
                        client.Authenticate();
                        client.Step("action:Zenvodor.Windows Media Center:play");
                        // A later step, so the play action has been handled before the log file is
                        // read.
                        client.Step("hash");
                    }
                    Assert.Equal(new[] { "key VK_CONTROL down", "key VK_P down", "key VK_P up", "key VK_CONTROL up" }, File.ReadAllLines(desktop));
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }
    }
}

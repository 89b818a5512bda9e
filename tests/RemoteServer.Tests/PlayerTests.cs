/*
 * Checks that player remotes turn actions into the window messages the desktop records, addressed
 * to windows set up with Desktop.Set. Each string given to Desktop.Set describes one window by
 * class, title and process, split by bars. The assertions expect message or post lines naming the
 * class followed by three numbers. Run sends actions over a fresh connection and returns one
 * recorded line per action. The longer tests keep a connection open so they can also see pushed
 * titles and volume.
 */
using System;
using System.IO;
using System.Linq;
using RemoteServer.Extensibility;
using Standard.MediaPlayerClassic;
using Xunit;

namespace RemoteServer.Tests
{
    public class PlayerTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public PlayerTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            // An empty DisabledRemotes undoes any remote another test disabled, so every player
            // remote is reachable.
            MainSettings.DisabledRemotes = "";
        }

        /// <summary>
        /// Sends each action to the named remote, then asks for the hash. That reply comes after
        /// the actions are handled, so all desktop lines are recorded before they are read.
        /// </summary>
        private string[] Run(string remote, params string[] actions)
        {
            using (var client = this.server.Connect())
            {
                foreach (var action in actions)
                {
                    client.Step("action:" + remote + ":" + action);
                }
                Assert.NotNull(client.Step("hash").Hash);
                return Desktop.Lines(actions.Length);
            }
        }

        [Fact]
        public void BSPlayerSendsItsCommandCodes()
        {
            Desktop.Set("BSPlayer|clip.avi|bsplayer");
            // "play pause" and "pause" map to the same code, so both give identical lines.
            Assert.Equal(new[] { "message BSPlayer 1026 21 0", "message BSPlayer 1026 105 0", "message BSPlayer 1026 118 0", "message BSPlayer 1026 21 0" },
                this.Run("Example Vendor.BSPlayer", "play pause", "fforw", "chapter", "pause"));
        }

        [Fact]
        public void JRiverSendsItsCommandsToItsFrame()
        {
            Desktop.Set("MJFrame|J. River Media Center|mc");
            Assert.Equal(new[] { "message MJFrame 33768 10000 0", "message MJFrame 33768 10018 5" },
                this.Run("Zenvodor.J River", "play/pause", "volume up"));
        }

        [Fact]
        public void MonitorPostsPowerToEveryWindow()
        {
            Desktop.Set("MJFrame|J. River Media Center|mc", "Notepad|notes.txt - Notepad|notepad");
            // One action posts the same message to every window on the desktop, whatever its
            // process.
            Assert.Equal(new[] { "post MJFrame 274 61808 2", "post Notepad 274 61808 2" },
                this.Run("Zenvodor.Monitor", "turn off"));
        }

        [Fact]
        public void KMPlayerPushesItsTitleAndSendsItsCommands()
        {
            Desktop.Set("Winamp v1.x|song.mp3 - KMPlayer|kmplayer");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.KMPlayer");
                // Opening the remote pushes the player's window title.
                Assert.Equal("song.mp3 - KMPlayer", client.Receive().Layout.Controls.Single().Text);
                client.Step("action::next");
                client.Step("action::play pause");
                Assert.Equal(new[] { "message Winamp v1.x 273 40048 0", "message Winamp v1.x 273 40046 0" }, Desktop.Lines(2));

                // A stopped player is started, not paused.
                Desktop.Set("Winamp v1.x|song.mp3 - KMPlayer [Stopped]|kmplayer");
                client.Step("action::play pause");
                // The [Stopped] mark in the title switches play pause to a different command.
                Assert.Equal(new[] { "message Winamp v1.x 273 40045 0" }, Desktop.Lines(1));
            }
        }

        [Fact]
        public void MediaPlayerClassicPushesTitleAndVolumeSetsVolumeAndLaunchesItsFallback()
        {
            Desktop.Set("MediaPlayerClassicW|clip.avi - Media Player Classic Home Cinema|mpc-hc", "msctls_trackbar32|Volume|mpc-hc");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Media Player Classic");
                var state = client.Receive().Layout.Controls;
                Assert.Equal("clip.avi", state.Single(c => c.ID == "info").Text);
                // Volume is first pushed as progress 0.
                Assert.Equal(0, state.Single(c => c.ID == "vol").Progress);

                // The value 70 rides as an extra on the vol_stop action; it comes back as the
                // pushed progress and as the last number of the message to the volume trackbar.
                client.Step("action::vol_stop:progress=70");
                Assert.Equal(70, client.Receive().Layout.Controls.Single(c => c.ID == "vol").Progress);
                client.Step("action::stop");
                Assert.Equal(new[] { "message msctls_trackbar32 1029 1 70", "message MediaPlayerClassicW 273 890 0" }, Desktop.Lines(2));

                // A new temp folder with one subfolder is made, and the outer folder is taken as
                // root, so nothing from earlier runs is found.
                var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"), "MPC-HC")).Parent.FullName;
                var program = Path.Combine(root, "MPC-HC", "mpc-hc64.exe");
                // The program is a shell script that appends "started" to the desktop log when
                // run; chmod makes it executable.
                File.WriteAllText(program, "#!/bin/sh\necho started >> '" + Desktop.Log + "'\n");
                System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
                Environment.SetEnvironmentVariable("ProgramW6432", root);
                // ExePath points to a file that does not exist, so launch falls back to the
                // program under the folder set in ProgramW6432.
                MediaPlayerClassic.ExePath = Path.Combine(root, "none.exe");
                client.Step("action::launch");
                // Three lines are read: the two messages above, and the script's "started" last.
                Assert.Equal("started", Desktop.Lines(3).Last());
            }
        }
    }
}

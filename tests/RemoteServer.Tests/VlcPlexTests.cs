/*
 * Runs the web media player remote and the two media center remotes against recording HTTP hosts
 * and the desktop log. Each test starts its host on a free port and sets the remote's static port
 * and password, so the session opened after that talks to this host. The remotes poll and push
 * states on their own, so Pushed reads packets until one holds the wanted control, and Lines waits
 * until the host has logged enough requests.
 */
using System.Linq;
using System.Threading;
using Client;
using Hosts;
using RemoteServer.Extensibility;
using RemoteServer.Remotes.VLC;
using Standard.Plex;
using Xunit;

namespace RemoteServer.Tests
{
    public class VlcPlexTests : IClassFixture<ServerFixture>
    {
        private const string Vlc = "Zenvodor.VLC (Web)";
        private ServerFixture server;

        public VlcPlexTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
        }

        /// <summary>
        /// The next pushed control with that ID (the polls push others in between).
        /// </summary>
        private static rControl Pushed(ProtocolClient client, string id)
        {
            // Returns null once Receive does; callers read the result's fields, so a missing
            // control fails the test there.
            for (var packet = client.Receive(); packet != null; packet = client.Receive())
            {
                var control = packet.Layout.Controls.FirstOrDefault(c => c.ID == id);
                if (control != null)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// The host's log, once it has at least the number of lines wanted (or after two seconds).
        /// </summary>
        private static string[] Lines(HttpHost host, int atLeast)
        {
            // Count is checked without the lock; only the final copy is taken under it.
            for (int i = 0; i < 40 && host.Lines.Count < atLeast; i++)
            {
                Thread.Sleep(50);
            }
            lock (host.Lines)
            {
                return host.Lines.ToArray();
            }
        }

        [Fact]
        public void VlcFollowsThePlayerSeeksAndPlaysFromThePlaylistTree()
        {
            using (var host = new VlcHost())
            using (var client = this.server.Connect())
            {
                // The port is set before open, so the remote polls this host; the password has to
                // be the one the host accepts.
                VlcRemote.BasePort = ServerFixture.FreePort();
                VlcRemote.Password = "vlcremote";
                host.Start(VlcRemote.BasePort);
                client.Step("open:" + Vlc);
                Assert.Equal("clip.avi", Pushed(client, "title").Text);
                client.Step("action::next");
                client.Step("action::volume up");
                // Each Pushed call blocks, so the loop ends when the title changes or fails when
                // Receive gives null.
                while (Pushed(client, "title").Text != "intro.mp3")
                {
                }
                // pos_start then pos_stop with progress 90 seeks to 90. Play goes on during the
                // wait, hence the range 90 to 92 out of 180.
                client.Step("action::pos_start");
                client.Step("action::pos_stop:progress=90");
                var seek = Pushed(client, "seek");
                while (seek.Progress < 90)
                {
                    seek = Pushed(client, "seek");
                }
                Assert.InRange(seek.Progress.Value, 90, 92);
                Assert.Equal(180, seek.ProgressMax);
                // The host's line for the volume step shows a step of +20 during intro.mp3, ending
                // at 276.
                Assert.Contains(host.Lines.ToArray(), l => l.StartsWith("volume +20: playing intro.mp3") && l.EndsWith("volume 276"));

                client.Step("action::refresh");
                // refresh lists the top level; item 0 opens Playlist and its item 1 opens Music.
                // The first Pushed drops the Playlist level so the next shows Music.
                Assert.Equal(new[] { "Playlist", "Media Library" }, Pushed(client, "playlists").Children.Select(c => c.Text));
                client.Step("action::playlists item:item=0");
                client.Step("action::playlists item:item=1");
                Pushed(client, "playlists");
                Assert.Equal(new[] { "intro.mp3", "song.mp3" }, Pushed(client, "playlists").Children.Select(c => c.Text));
                // Item 1 in Music plays song.mp3; back then goes up to the Playlist level.
                client.Step("action::playlists item:item=1");
                while (Pushed(client, "title").Text != "song.mp3")
                {
                }
                client.Step("action::playlists back");
                Assert.Equal(new[] { "clip.avi", "Music" }, Pushed(client, "playlists").Children.Select(c => c.Text));
            }
        }

        [Fact]
        public void VlcShowsItsHelpWhenTheWebInterfaceRefusesThePassword()
        {
            using (var host = new VlcHost())
            using (var client = this.server.Connect())
            {
                VlcRemote.BasePort = ServerFixture.FreePort();
                // With the wrong password the host answers 401 and the remote shows a popup. The
                // password is static, so it is set back at the end.
                VlcRemote.Password = "wrong";
                host.Start(VlcRemote.BasePort);
                client.Step("open:" + Vlc);
                var popup = client.Receive().Layout.Controls.Single();
                Assert.Equal(rControlType.Popup, popup.Type);
                Assert.Equal("VLC Connection", popup.Title);
                Assert.StartsWith("401 /requests/status.xml", Lines(host, 1)[0]);
                VlcRemote.Password = "vlcremote";
            }
        }

        [Fact]
        public void VlcThatDoesNotAnswerHasNoPositionToJumpOrSeekFrom()
        {
            // Nothing listens on this port, so the remote has no status; the jumps and the seek
            // return null.
            VlcRemote.BasePort = ServerFixture.FreePort();
            var vlc = new VlcRemote();
            vlc.OnActivated();
            Assert.Null(vlc.OnAction("Jump Forward", rExtras.Empty));
            Assert.Null(vlc.OnAction("Jump Back", rExtras.Empty));
            Assert.Null(vlc.OnAction("pos_stop", rExtras.Empty));
        }

        [Fact]
        public void PlexListsPlayersAndSendsCommandsToTheChosenOne()
        {
            using (var host = new PlexHost())
            using (var client = this.server.Connect())
            {
                PlexRemote.ServerPort = ServerFixture.FreePort();
                // With no player set, the remote takes the first one, so Living Room is shown
                // first.
                PlexRemote.Player = "";
                host.Start(PlexRemote.ServerPort);
                client.Step("open:Zenvodor.Plex");
                Assert.Equal("Living Room", client.Receive().Layout.Controls.Single().Text);
                Assert.Equal(new[] { "Living Room\nliving-room", "Bedroom\nbedroom" }, Pushed(client, "players").Children.Select(c => c.Text));
                client.Step("action::select player:index=1");
                Assert.Equal("Bedroom", client.Receive().Layout.Controls.Single().Text);
                client.Step("action::up");
                client.Step("action::play");
                client.Step("action::play pause");
                // The host first logs two client lists, then each command with the chosen player's
                // ID and a counter that rises from 1.
                Assert.Equal(new[] { "clients", "clients", "player bedroom navigation/moveUp (1)", "player bedroom playback/play (2)", "player bedroom playback/pause (3)" }, Lines(host, 5));
            }
        }

        [Fact]
        public void PlexKeyboardPressesPlexShortcutsInItsWindow()
        {
            // Two windows, so the keys must go to the second one, brought forward before each
            // action.
            Desktop.Set("Notepad|notes.txt - Notepad|notepad", "Plex|Plex Home Theater|Plex Home Theater");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Plex (Keyboard)");
                client.Step("action::up");
                client.Step("action::play pause");
                Assert.Equal(new[] {
                    "foreground Plex Plex Home Theater", "key VK_UP down", "key VK_UP up",
                    "foreground Plex Plex Home Theater", "key VK_SPACE down", "key VK_SPACE up",
                }, Desktop.Lines(6));
            }
        }
    }
}

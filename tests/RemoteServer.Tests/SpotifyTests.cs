/*
 * Drives the simple and advanced player remotes through a ServerFixture session and checks what
 * they push and what they leave in the desktop log. xUnit makes a new instance per test, so each
 * test gets its own SpotifyHost on a free port. The constructor points SpotifyAdvancedRemote's
 * static addresses at that host, and Dispose stops it. Desktop.Set sets up the open windows before
 * a step, and Desktop.Lines then returns the window messages, focus changes and key presses the
 * remote caused. The remotes push states on their own, so the helpers skip packets until one holds
 * the wanted control.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Client;
using Hosts;
using RemoteServer.Extensibility;
using Standard.Spotify;
using Xunit;

namespace RemoteServer.Tests
{
    public class SpotifyTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// The open step for the advanced remote, used to start every advanced test and to reopen
        /// it after its host has stopped.
        /// </summary>
        private const string Advanced = "open:Zenvodor.Spotify Advanced";
        private ServerFixture server;
        private SpotifyHost host = new SpotifyHost();

        public SpotifyTests(ServerFixture server)
        {
            this.server = server;
            // These settings are static, so they hold for every test sharing the fixture's server:
            // no password, and no remote disabled.
            MainSettings.EnablePassword = false;
            MainSettings.DisabledRemotes = "";
            int port = ServerFixture.FreePort();
            this.host.Start(port);
            // Only this address keeps a {0} slot, so it is a format string. All four end at this
            // test's port, so every request the advanced remote makes reaches this host.
            SpotifyAdvancedRemote.LocalApiAddress = "http://{0}:" + port + "/";
            SpotifyAdvancedRemote.TokenAddress = "http://127.0.0.1:" + port + "/token";
            SpotifyAdvancedRemote.CoverAddress = "http://127.0.0.1:" + port + "/oembed/";
            SpotifyAdvancedRemote.LookupAddress = "http://127.0.0.1:" + port + "/";
            // APPDATA is set to a stubs folder five levels above the output folder, so whatever
            // the remote reads from there (the playlist cache in the playlists test) comes from
            // those files.
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
            // Each window is given as class|title|process. The focus line "foreground
            // SpotifyMainWindow Spotify" shows that class and title are what the log reports.
            Desktop.Set("SpotifyMainWindow|Spotify|spotify");
        }

        public void Dispose()
        {
            this.host.Dispose();
        }

        /// <summary>
        /// The controls of the next pushed state that holds one of that ID (other states are passed over).
        /// </summary>
        private static rControl[] PushedState(ProtocolClient client, string id)
        {
            while (true)
            {
                // Receive waits up to 5 s. A null fails the test instead of looping forever.
                // Packets without the ID are dropped, so later reads only see what came after this
                // one.
                var packet = client.Receive(5000);
                Assert.NotNull(packet);
                if (packet.Layout.Controls.Any(c => c.ID == id))
                {
                    return packet.Layout.Controls.ToArray();
                }
            }
        }

        private static rControl Pushed(ProtocolClient client, string id)
        {
            // Reads the state once and returns only the control with that ID, out of the same
            // packet PushedState matched.
            return PushedState(client, id).First(c => c.ID == id);
        }

        /// <summary>
        /// Waits (two seconds at most) for the host to log the line.
        /// </summary>
        private void Logged(string line)
        {
            // Checks a fresh copy of the host's lines every 50 ms, at most 40 times. The assert
            // then fails the test if the line never came.
            for (int i = 0; i < 40 && !this.host.Lines.ToArray().Contains(line); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            Assert.Contains(line, this.host.Lines);
        }

        private static string[] Texts(rControl list)
        {
            return list.Children.Select(c => c.Text).ToArray();
        }

        private static rControl Control(rPacket packet, string id)
        {
            // First throws when the packet lacks the control, so a missing control fails the test
            // here.
            return packet.Layout.Controls.First(c => c.ID == id);
        }

        [Fact]
        public void SpotifyPushesTheTitleSendsAppCommandsAndGoesOnWithoutItsWindow()
        {
            // The title uses an en dash. The assertion expects the remote to show "Artist - Song"
            // with a plain hyphen and without the "Spotify - " part.
            Desktop.Set("SpotifyMainWindow|Spotify - Artist \u2013 Song|spotify");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Spotify");
                var state = client.Receive();
                Assert.Equal("Artist - Song", Control(state, "info").Text);
                Assert.Equal(rIcon.Pause, Control(state, "p").Icon);

                client.Step("action::next");
                client.Step("action::pause");
                client.Step("action::play");
                // Three actions are expected to give exactly these two window messages. The values
                // are compared as they stand.
                Assert.Equal(new[] { "message SpotifyMainWindow 793 0 720896", "message SpotifyMainWindow 793 0 917504" }, Desktop.Lines(2));

                Desktop.Set("SpotifyMainWindow|Spotify - Artist \u2013 Other|spotify");
                // Changing only the window title makes the session push a new state without any
                // step.
                Assert.Equal("Artist - Other", Control(client.Receive(), "info").Text);

                // With no windows left, next must not fail the session. The hash step shows it
                // still answers, and nothing reaches the desktop log.
                Desktop.Set();
                client.Step("action::next");
                Assert.NotNull(client.Step("hash").Hash);
                Assert.Empty(Desktop.Lines());
            }
        }
    
        [Fact]
        public void AdvancedPlayerShowsTheHelpersStatusAndCoverDrivesTheWindowAndTellsWhenTheHelperIsDown()
        {
            using (var client = this.server.Connect())
            {
                client.Step(Advanced);
                // Waits for the first state that holds the cover; states pushed before the helper
                // answered are skipped.
                var state = PushedState(client, "coverart");
                Assert.Equal("Ada Lark - Harbour", state.First(c => c.ID == "info").Text);
                var cover = state.First(c => c.ID == "coverart");
                // The pushed bytes must decode as an image of 320 by 320.
                using (var image = Image.FromStream(new MemoryStream(cover.Image)))
                {
                    Assert.Equal(new Size(320, 320), image.Size);
                }

                client.Step("action::next");
                client.Step("action::vol_stop:Progress=40");
                client.Step("action::shuffle:Checked=false");
                client.Step("action::shuffle:Checked=true");
                // Eight lines: one message for next, two for the volume release, then the focus
                // change and Ctrl+S. The two shuffle steps yield a single key sequence.
                Assert.Equal(new[] {
                    "message SpotifyMainWindow 793 0 720896", "message SpotifyMainWindow 513 1 38011740", "message SpotifyMainWindow 514 0 38011740",
                    "foreground SpotifyMainWindow Spotify", "key VK_CONTROL down", "key VK_S down", "key VK_S up", "key VK_CONTROL up",
                }, Desktop.Lines(8));

                // Stopping the host mid-session; after close and reopen, the remote must show a
                // single connection popup instead of the player, and hash shows the session still
                // works.
                this.host.Dispose();
                client.Step("close");
                client.Step(Advanced);
                Assert.Equal("Spotify Connection", client.Receive().Layout.Controls.Single().Title);
                Assert.NotNull(client.Step("hash").Hash);
            }
        }

        [Fact]
        public void AdvancedPlaylistsComeFromTheCacheAndATrackPlaysInItsPlaylist()
        {
            using (var client = this.server.Connect())
            {
                client.Step(Advanced);
                // The playlist names come from the cache under APPDATA, not from the host.
                client.Step("action::refresh");
                Assert.Equal(new[] { "Evening", "Morning" }, Texts(Pushed(client, "playlists")));
                // Opening playlist 0 lists its tracks as title, newline, artist.
                client.Step("action::playlists item:item=0");
                Assert.Equal(new[] { "Harbour\nAda Lark", "Amber\nAda Lark", "Last Stop\nThe Tin Drums" }, Texts(Pushed(client, "playlists")));
                client.Step("action::playlists item:item=1");
                // Playing item 1 must reach the helper as that track together with its playlist
                // URI, as the host logs it.
                this.Logged("play Amber in spotify:user:demo:playlist:000000000000000Evening");
                client.Step("action::playlists back");
                Assert.Equal(new[] { "Evening", "Morning" }, Texts(Pushed(client, "playlists")));
            }
        }

        [Fact]
        public void AdvancedSearchFindsAnArtistsAlbumsAnAlbumsTracksAndPlaysOne()
        {
            using (var client = this.server.Connect())
            {
                client.Step(Advanced);
                // The change step only sets the text; the search step runs it and pushes a
                // "Searching..." list before the results.
                client.Step("action::search change:text=a");
                client.Step("action::search");
                Assert.Equal(new[] { "Searching..." }, Texts(Pushed(client, "tracks")));
                Assert.Equal(new[] { "Harbour", "Amber", "Signal", "Last Stop", "Rain on Glass" }, Texts(Pushed(client, "tracks")));
                // Picking an artist lists their albums and moves the search tabs to index 1.
                client.Step("action::artist:item=0");
                Assert.Equal(new[] { "Paper Boats", "Glass Road" }, Texts(Pushed(client, "albums")));
                Assert.Equal(1, Pushed(client, "search tabs").Index);
                // Album 1 lists its two tracks, and track 1 is played within the album's URI.
                client.Step("action::album:item=1");
                Assert.Equal(new[] { "Amber", "Signal" }, Texts(Pushed(client, "tracks")));
                client.Step("action::track:item=1");
                this.Logged("play Signal in spotify:album:0000000000000GlassRoad");
            }
        }
    }
}

/*
 * Integration tests that start a local XbmcHost on a free port, connect a protocol client to the
 * shared server fixture, open one of the XBMC remotes and send action steps. Each test then checks
 * either the layouts pushed back to the client or the request lines the host recorded. The
 * constructor gives every test a fresh host with passwords and remote disabling turned off, and
 * Dispose stops that host.
 */
using System;
using System.Linq;
using System.Threading;
using Client;
using Hosts;
using RemoteServer.Extensibility;
using RemoteServer.Remotes.XBMC;
using Xunit;

namespace RemoteServer.Tests
{
    public class XbmcTests : IClassFixture<ServerFixture>, IDisposable
    {
        private ServerFixture server;
        private XbmcHost host = new XbmcHost();

        public XbmcTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            MainSettings.DisabledRemotes = "";
            // Both port settings point at the host started on the next line, and a test can later
            // move XbmcAdvanced.Port on its own.
            XbmcAdvanced.Port = XbmcBase.Port = ServerFixture.FreePort();
            this.host.Start(XbmcAdvanced.Port);
        }

        public void Dispose()
        {
            this.host.Dispose();
        }

        /// <summary>
        /// The control with this ID in the first pushed state that has one matching.
        /// </summary>
        private static rControl Pushed(ProtocolClient client, string id, Func<rControl, bool> match)
        {
            // Reads packets until Receive returns null and skips packets without a layout, so
            // earlier pushes that lack the wanted control are passed over. If the stream ends with
            // no match it throws, which fails the test rather than returning null.
            for (rPacket packet = client.Receive(); packet != null; packet = client.Receive())
            {
                var control = packet.Layout == null ? null : packet.Layout.Controls.FirstOrDefault(c => c.ID == id && match(c));
                if (control != null)
                {
                    return control;
                }
            }
            throw new Exception("no state with " + id);
        }

        private static string[] Texts(rControl list)
        {
            return list.Children.Select(c => c.Text).ToArray();
        }

        private void AssertRequested(string line)
        {
            // Polls up to 50 times at 100 ms, about five seconds, for the host to record the line,
            // then asserts so that a timeout reports which line is missing.
            for (int i = 0; i < 50 && !this.host.Lines.Contains(line); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(line, this.host.Lines);
        }

        [Fact]
        public void WebFollowsThePlayerAndDrivesItsTransportVolumeDpadAndPlaylist()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.XBMC (Web)");
                Assert.Equal("Morning", Pushed(client, "tit", c => true).Text);
                Assert.Equal(200, Pushed(client, "pos", c => true).ProgressMax);

                client.Step("action::play/pause");
                this.AssertRequested("AudioPlayer.PlayPause {}");
                client.Step("action::vol_stop:progress=30");
                // Only a later push whose vol control shows progress 30 satisfies this wait.
                Pushed(client, "vol", c => c.Progress == 30);
                client.Step("action::Up");
                this.AssertRequested("Input.Up {}");
                client.Step("action::playlist");
                Assert.Equal(new[] { "Morning", "Evening" }, Texts(Pushed(client, "playlist", c => true)));
            }
        }

        [Fact]
        public void WebAlertsWhenXbmcIsUnreachable()
        {
            // Moves XbmcAdvanced.Port to another free port where no host listens, so the first
            // reply after opening is expected to hold a single connection alert.
            XbmcAdvanced.Port = ServerFixture.FreePort();
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.XBMC (Web)");
                Assert.Equal("XBMC Connection", client.Receive().Layout.Controls.Single().Title);
            }
        }

        [Fact]
        public void AdvancedBrowsesMoviesPlaysOneAndGoesBack()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.XBMC Advanced");
                client.Step("action::list item:item=1");
                // The filter skips the root list, whose first child is Music, and waits for the
                // three-entry list that item 1 opens.
                Assert.Contains("Sintel", Texts(Pushed(client, "lst", c => c.Children != null && c.Children.Length == 3 && c.Children[0].Text != "Music")));
                client.Step("action::list item:item=1");
                Pushed(client, "tit", c => c.Text == "Sintel");
                client.Step("action::list back");
                // Going back is confirmed by the root list, with Music first, being pushed again.
                Pushed(client, "lst", c => c.Children != null && c.Children[0].Text == "Music");
            }
        }

        [Fact]
        public void MediaPlaysAnArtistsSongAndAnEpisodeOfASeason()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.XBMC Media");
                // Picking index 1, then 0 and 0 again, descends to a list of two songs.
                foreach (var step in new[] { "item:item=1", "item:item=0", "item:item=0" })
                {
                    client.Step("action::" + step);
                }
                Assert.Equal(new[] { "Morning", "Evening" }, Texts(Pushed(client, "lst", c => c.Children.Length == 2 && c.Children[0].Text == "Morning")));
                client.Step("action::item:item=1");
                // Item 1 is the second song, which the host is expected to receive as songid 2.
                this.AssertRequested("XBMC.Play {\"songid\":2}");

                // Three backs return to the root, and the next item picks descend to a list whose
                // only entry is Return.
                foreach (var step in new[] { "back", "back", "back", "item:item=0", "item:item=1", "item:item=0", "item:item=1" })
                {
                    client.Step("action::" + step);
                }
                Assert.Equal(new[] { "Return" }, Texts(Pushed(client, "lst", c => c.Children.Length == 1 && c.Children[0].Text == "Return")));
                client.Step("action::item:item=0");
                // Item 0 of that list must play the episode identified by all three ids.
                this.AssertRequested("XBMC.Play {\"tvshowid\":1,\"season\":2,\"episodeid\":3}");
            }
        }
    }
}

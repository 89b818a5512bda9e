using System;
using System.Linq;
using System.Threading;
using NLog;
using NLog.Targets;
using PowerPoint;
using RemoteServer.Extensibility;
using Xunit;

namespace RemoteServer.Tests
{
    /// <summary>
    /// The remotes driving COM programs, over their stand-ins (stubs/Com, ComData.txt).
    /// </summary>
    public class ComRemotesTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        /// <summary>
        /// What the stand-ins log (the programs' changes that no pushed state shows).
        /// </summary>
        private static readonly MemoryTarget Log = new MemoryTarget { Layout = "${message}" };

        static ComRemotesTests()
        {
            // Reuses the configuration already loaded so its rules stay in place, and builds an
            // empty one only when none exists.
            var config = LogManager.Configuration ?? new NLog.Config.LoggingConfiguration();
            config.AddRule(LogLevel.Info, LogLevel.Fatal, Log, "Stubs.Com.*");
            // Assigning the configuration back is what makes NLog apply the added rule.
            LogManager.Configuration = config;
        }

        private static void Logged(string line)
        {
            // Polls at most 40 times, 50 ms apart, so a line has about two seconds to appear
            // before the assertion below fails.
            for (int i = 0; i < 40 && !Log.Logs.Contains(line); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Contains(line, Log.Logs);
        }

        public ComRemotesTests(ServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for every test, so these static settings are reset each
            // time; the entry joins window class, title and process with bars and puts a slide
            // show window on the fake desktop.
            MainSettings.EnablePassword = false;
            Desktop.Set("screenClass|Presentation - PowerPoint Slide Show|POWERPNT");
        }

        /// <summary>
        /// The control of that ID in the states pushed within five seconds, once it meets the condition.
        /// </summary>
        private static rControl Pushed(Client.ProtocolClient client, string id, Func<rControl, bool> condition)
        {
            // The deadline is checked only after each Receive returns, so a blocking Receive can
            // run past five seconds; a null packet ends the wait at once.
            var end = DateTime.Now.AddSeconds(5);
            for (var packet = client.Receive(); packet != null && DateTime.Now < end; packet = client.Receive())
            {
                // Packets without a layout or control list are skipped, and earlier states of the
                // same control that fail the condition are read and discarded.
                var control = packet.Layout?.Controls?.FirstOrDefault(c => c.ID == id && condition(c));
                if (control != null)
                    return control;
            }
            throw new Exception("No state of " + id + " met the condition");
        }

        [Fact]
        public void ITunesPlaysTheNextTrackSetsTheVolumeAndPlaysFromTheChosenPlaylistAndTrack()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.iTunes");
                // Info shows the title, a dash and the artist; the first track is pushed as soon
                // as the remote opens.
                Pushed(client, "info", c => c.Text == "Sunrise Drive - The Early Birds");
                client.Step("action::next");
                Pushed(client, "info", c => c.Text == "Coffee Steam - Mira Lane");
                client.Step("action::vol_prog:progress=30");
                // The volume arrives as the vol control's progress, not as text.
                Pushed(client, "vol", c => c.Progress == 30);

                client.Step("action::playlist:item=1");
                var playlists = Pushed(client, "playlists", c => true);
                // item=1 is zero-based, so the second playlist carries the > marker; each entry
                // gives its track count after a newline.
                Assert.Equal(new[] { "Morning\nTracks: 3", "> Evening\nTracks: 4" }, playlists.Children.Select(c => c.Text));
                client.Step("action::track:item=2");
                var tracks = Pushed(client, "tracks", c => true);
                // Children[2] is the third track, matching item=2, with the title and artist on
                // separate lines.
                Assert.Equal("> Night Train\nHarbor Lights", tracks.Children[2].Text);

                // Opened again, the remote attaches to the same player, still on Night Train.
                client.Step("close");
                client.Step("open:Zenvodor.iTunes");
                client.Step("action::next");
                Pushed(client, "info", c => c.Text == "Last Call - Quiet Club");
            }
        }

        [Fact]
        public void MediaMonkeyPlaysNextRatesAndPlaysTheChosenTrack()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.MediaMonkey");
                Pushed(client, "info", c => c.Text == "Sunrise Drive - The Early Birds");
                client.Step("action::next");
                client.Step("action::rate up");
                Pushed(client, "info", c => c.Text == "Coffee Steam - Mira Lane");
                // The line names the second song because next ran before rate up; info is awaited
                // first so that both steps have been handled.
                Logged("song 2 stored: Coffee Steam, rating 20");

                client.Step("action::track:item=4");
                var tracks = Pushed(client, "tracks", c => true);
                // item=4 selects the fifth track, which is marked with > like the current playlist
                // in iTunes.
                Assert.Equal("> Lanterns\nMira Lane", tracks.Children[4].Text);
            }
        }

        [Fact]
        public void MediaMonkeySaysNotRunningWhileThePlayerIsClosedAndTheSongOnceItIsBack()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.MediaMonkey");
                var song = Pushed(client, "info", c => true).Text;
                Stubs.Com.MediaMonkeyStandIn.Running = false;
                try
                {
                    Pushed(client, "info", c => c.Text == "[Not Running]");
                }
                finally
                {
                    Stubs.Com.MediaMonkeyStandIn.Running = true;
                }
                // Once the player is back, the song read before it closed is pushed again
                // unchanged.
                Pushed(client, "info", c => c.Text == song);
            }
        }

        [Fact]
        public void PowerPointAdvancedMovesTheShowAndShowsTitleNotesAndSlides()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.PowerPoint Advanced");
                client.Step("action::next");
                client.Step("action::next");
                // Two nexts from the first slide land on the third; sl shows the number, a dot and
                // the title.
                Pushed(client, "sl", c => c.Text == "3. Results");
                client.Step("action::black");
                Logged("slide 3 of 4: Results, ppSlideShowBlackScreen");
                // item=3 is zero-based, so the fourth slide is chosen and its notes appear in com.
                client.Step("action::slide:item=3");
                Pushed(client, "sl", c => c.Text == "4. Questions");
                Pushed(client, "com", c => c.Text == "Thank everyone and take questions.");

                client.Step("action::refresh");
                var slides = Pushed(client, "slides", c => true);
                // After refresh the slide list is pushed in show order.
                Assert.Equal(new[] { "1. Welcome", "2. Agenda", "3. Results", "4. Questions" }, slides.Children.Select(c => c.Text));
            }
        }

        [Fact]
        public void PowerPointBasicPressesItsKeysAndTypesTheSlideNumberToGoTo()
        {
            // KeyNext is static and is set before connecting, so next presses the right arrow key.
            PowerPointRemote.KeyNext = "right";
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.PowerPoint Basic");
                client.Step("action::next");
                client.Step("action::go to");
                // go to asks for the number through a list control whose title is the prompt.
                Assert.Equal("Enter slide number:", Pushed(client, "lst", c => true).Title);
                client.Step("action::goto_text:text=12");
                // The first two lines come from next; 12 is then typed digit by digit, each key
                // pressed and released, and Return confirms.
                Assert.Equal(new[] {
                    "key VK_RIGHT down", "key VK_RIGHT up",
                    "key VK_1 down", "key VK_1 up", "key VK_2 down", "key VK_2 up", "key VK_RETURN down", "key VK_RETURN up",
                }, Desktop.Lines(8));
            }
        }
    }
}

/*
 * Tests the local and online device remotes and their controllers against recorded devices and
 * commands. For the local library, the static constructor sets two native environment variables
 * pointing at temp files. Devices lists the devices as tab-separated id, name, model, a number and
 * a state, and each command the library gets is appended to Log. The online tests run a
 * TellstickHost on a free port, point TellstickLive.Address at it and read the requests it
 * records. Devices and Log are static and shared, so each test rewrites them before use.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Hosts;
using RemoteServer.Extensibility;
using Tellstick;
using Tellstick.OAuth;
using Xunit;

namespace RemoteServer.Tests
{
    public class TellstickTests : IClassFixture<ServerFixture>
    {
        private const string Local = "SamplePluginAuthor.Tellstick";
        private const string Live = "UnifiedIntents.Tellstick Live!";
        private static readonly string Devices = Path.GetTempFileName();
        private static readonly string Log = Path.GetTempFileName();
        private ServerFixture server;

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// The TelldusCore stand-in reads its variables from the native environment.
        /// </summary>
        static TellstickTests()
        {
            // A static constructor runs once, before the class is first used, so both variables
            // are set before any test.
            setenv("RS_TELLSTICK_DEVICES", Devices, 1);
            setenv("RS_TELLSTICK_LOG", Log, 1);
        }

        public TellstickTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
        }

        private static string[] Lines(Func<string[]> read, int atLeast)
        {
            // Reads every 50 ms until at least atLeast lines or 40 tries. It returns whatever read
            // gives then, so a short result fails in the caller's comparison.
            for (int i = 0; i < 40 && read().Length < atLeast; i++)
            {
                Thread.Sleep(50);
            }
            return read();
        }

        private static string[] Names(rLayout layout)
        {
            // The first row of the default layout is skipped; every later row's first child holds
            // a device name.
            return layout.Default.Children.Skip(1).Select(row => row.Children[0].Text).ToArray();
        }

        [Fact]
        public void TellstickShowsTheLibrarysDevicesAndSwitchesThemByButtonSliderAndSpokenName()
        {
            // Device 1 is a switch named Lamp and device 2 a dimmer named Hall, both off.
            File.WriteAllText(Devices, "1\tLamp\tswitch\t3\toff\n2\tHall\tdimmer\t19\toff\n");
            File.WriteAllText(Log, "");
            using (var client = this.server.Connect())
            {
                // The layout step returns the remote's layout without opening it. Children[2] is
                // Hall's row, since row 0 is the one Names skips.
                var layout = client.Step("layout:" + Local).Layout;
                Assert.Equal(new[] { "Lamp", "Hall" }, Names(layout));
                Assert.Equal(rControlType.Slider, layout.Default.Children[2].Children[0].Type);

                client.Step("open:" + Local);
                client.Step("action::turn on:id=Lamp");
                // The slider's progress 200 reaches the library as dim level 200; the spoken "Dim
                // 50 Hall" arrives as 127.
                client.Step("action::dim:id=Hall:progress=200");
                client.Step("action::Dim 50 Hall");
                // "all off" turns off each device in order, so Lamp's line comes before Hall's.
                client.Step("action::all off");
                Assert.Equal(new[] { "on 1 Lamp on", "dim 2 Hall 200", "dim 2 Hall 127", "off 1 Lamp off", "off 2 Hall off" },
                    Lines(() => File.ReadAllLines(Log), 5));
            }
        }

        [Fact]
        public void TellstickSwitchesADeviceWhoseNameHasSpacesBySpokenName()
        {
            File.WriteAllText(Devices, "1\tLiving room lamp\tswitch\t3\toff\n");
            File.WriteAllText(Log, "");
            using (var client = this.server.Connect())
            {
                client.Step("open:" + Local);
                // Everything after "Turn On" is taken as the name, spaces included.
                client.Step("action::Turn On Living room lamp");
                Assert.Equal(new[] { "on 1 Living room lamp on" }, Lines(() => File.ReadAllLines(Log), 1));
            }
        }

        [Fact]
        public void TellstickReadsNamesAndModelsTheLibraryOwns()
        {
            File.WriteAllText(Devices, "1\tLamp\tswitch\t3\toff\n2\tHall\tdimmer\t19\toff\n");
            // Names and models come from the library's devices file, in its order.
            Assert.Equal(new[] { "Lamp switch", "Hall dimmer" }, TellstickController.GetDevices().Select(d => d.Name + " " + d.Model));
        }

        [Fact]
        public void TellstickCommandsTheLibraryRefusesThrow()
        {
            File.WriteAllText(Devices, "1\tLamp\tswitch\t3\toff\n");
            // Device 3 is not in the file, and device 1 is a switch that can't be dimmed; each
            // refusal comes back as InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => TellstickController.TurnOn(3));
            Assert.Throws<InvalidOperationException>(() => TellstickController.TurnOff(3));
            Assert.Throws<InvalidOperationException>(() => TellstickController.Dim(1, 100));
        }

        [Fact]
        public void TellstickLiveLogsInStoresTheTokenAndSwitchesItsDevicesInLaterSessions()
        {
            using (var host = new TellstickHost())
            {
                var port = ServerFixture.FreePort();
                host.Start(port);
                TellstickLive.Address = "http://127.0.0.1:" + port;
                // Clearing the stored token forces the remote through login.
                Settings.PutString("TellstickLive.Token", null);
                Func<string[]> lines = () => { lock (host.Lines) { return host.Lines.ToArray(); } };
                using (var client = this.server.Connect())
                {
                    // Before login, the second row of the layout holds the login button.
                    Assert.Equal("login", client.Step("layout:" + Live).Layout.Default.Children[1].Children[0].OnClick.Name);
                    client.Step("open:" + Live);
                    client.Step("action::confirm");
                    Assert.Equal("You must login first...", client.Receive().Layout.Controls[0].Text);

                    Desktop.Set();
                    // login opens the authorize page on the desktop, logged as "shell open" with
                    // the host's URL and a request token.
                    client.Step("action::login");
                    Assert.Equal("Please login on your computer...", client.Receive().Layout.Controls[0].Text);
                    Assert.StartsWith("shell open http://127.0.0.1:" + port + "/oauth/authorize?oauth_token=", Desktop.Lines(1).Single());
                    client.Step("action::confirm");
                    Assert.Equal("Login complete. Reload remote...", client.Receive().Layout.Controls[0].Text);
                    // After login the layout lists the devices and then the sensors.
                    Assert.Equal(new[] { "Lamp", "Hall", "Porch", "Garden - Home", "temp", "humidity" }, Names(client.Step("layout:" + Live).Layout));
                }
                // A new session uses the stored token, so no second login is needed.
                using (var client = this.server.Connect())
                {
                    client.Step("open:" + Live);
                    client.Step("action::Turn On Lamp");
                    client.Step("action::Dim 50 Hall");
                    // A state step includes a sensor control whose ID starts with "temp" and shows
                    // 21.5.
                    Assert.Contains(client.Step("state").Layout.Controls, c => c.ID.StartsWith("temp") && c.Text == "21.5");
                    // The host saw the two token requests from login, then the two commands of the
                    // second session.
                    var log = Lines(lines, 4);
                    Assert.StartsWith("request token ", log[0]);
                    Assert.StartsWith("access token ", log[1]);
                    Assert.Equal(new[] { "turnon 1 Lamp on", "dim 2 Hall 127" }, log.Skip(2));
                }
            }
        }

        /// <summary>
        /// Starts the Live stand-in, points the remote at it and gets an access token from it.
        /// </summary>
        private static ConnectionDetails Start(TellstickHost host)
        {
            var port = ServerFixture.FreePort();
            host.Start(port);
            TellstickLive.Address = "http://127.0.0.1:" + port;
            // The consumer key and secret go in through the indexer; after both acquire calls,
            // token and token_secret hold the access token read below.
            var oauth = new Manager { ["consumer_key"] = "key", ["consumer_secret"] = "secret" };
            oauth.AcquireRequestToken(TellstickLive.Address + "/oauth/requestToken", "POST");
            oauth.AcquireAccessToken(TellstickLive.Address + "/oauth/accessToken", "POST", null);
            return new ConnectionDetails("key", "secret", oauth["token"], oauth["token_secret"]);
        }

        [Fact]
        public void TellstickLiveSendsNamesWithSpacesAmpersandsAndHashesWhole()
        {
            using (var host = new TellstickHost())
            {
                var connection = Start(host);
                TellstickLiveController.Add(1, "Desk & Lamp #2", "arctech", "selflearning-switch", connection);
                TellstickLiveController.Set(1, "Lamp & Shade #1", "Name", connection);
                lock (host.Lines)
                {
                    // Skip(2) passes over the two token requests from Start. Names with ampersands
                    // and hashes must arrive whole.
                    Assert.Equal(new[] { "add 4 Desk & Lamp #2 arctech selflearning-switch", "setname 1 Lamp & Shade #1" }, host.Lines.Skip(2));
                }
            }
        }

        [Fact]
        public void TellstickLiveListsScheduledJobsWithoutAMethodValue()
        {
            using (var host = new TellstickHost())
            {
                // Method 1 shows as "on", any other as dim with its methodValue; the jobs are
                // listed as the host returns them.
                Assert.Equal(new[] { "5 on at 7", "6 dim 128 at 22" }, TellstickLiveController.GetSchedulerJobs(Start(host))
                    .Select(j => j.id + (j.method == 1 ? " on" : " dim " + j.methodValue) + " at " + j.hour));
            }
        }
    }
}

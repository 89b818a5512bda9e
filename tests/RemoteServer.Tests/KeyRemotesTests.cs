/*
 * Checks the remotes that work by pressing keys: the browsers and the Media, MediaPortal, Pandora,
 * YouTube, Slide Show and XBMC keyboard remotes. Each test sets the remote's static key, path or
 * switch settings, connects a client, sends open and action steps, and compares the desktop log
 * with the expected foreground switches, key presses and started scripts. LaunchScript provides a
 * program whose only effect is a started line in that log, and Keys builds the down and up lines a
 * chord produces. The constructor puts the windows these remotes switch to on the fake desktop.
 */
using System;
using System.IO;
using System.Linq;
using Browsers;
using RemoteServer.Extensibility;
using RemoteServer.Remotes.Media;
using RemoteServer.Remotes.MediaPortal;
using RemoteServer.Remotes.Pandora;
using RemoteServer.Remotes.XBMC;
using RemoteServer.Remotes.YouTube;
using Standard.SlideShow;
using Xunit;

namespace RemoteServer.Tests
{
    public class KeyRemotesTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public KeyRemotesTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            Desktop.Set("OperaWindowClass|Opera|opera", "IEFrame|Internet Explorer|iexplore", "MozillaWindowClass|Mozilla Firefox|firefox",
                "Chrome_WidgetWin_1|Google Chrome|chrome", "ApolloRuntimeContentWindow|Pandora|pandora", "XBMC|XBMC|xbmc");
        }

        /// <summary>
        /// A program that writes "started" to the desktop log.
        /// </summary>
        private static string LaunchScript()
        {
            // A unique name keeps the scripts of different tests apart.
            var path = Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, "#!/bin/sh\necho started >> '" + Desktop.Log + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        private static string[] Keys(params string[] keys)
        {
            // Keys go down in the given order and come up in reverse, so Keys("VK_MENU",
            // "VK_LEFT") gives Menu down, Left down, Left up, Menu up.
            return keys.Select(k => "key " + k + " down").Concat(keys.Reverse().Select(k => "key " + k + " up")).ToArray();
        }

        [Fact]
        public void BrowsersSwitchToTheirWindowPressTheirKeysAskForTheKeyboardAndLaunch()
        {
            // These settings are static and outlive this test; every browser is made to switch to
            // its window and launch the same script.
            IE.KeyBack = "alt+left";
            IE.KeyAdd = "ctrl+l";
            Opera.SwitchTo = IE.SwitchTo = FireFox.SwitchTo = Chrome.SwitchTo = true;
            Opera.Path = IE.Path = FireFox.Path = Chrome.Path = LaunchScript();
            foreach (var browser in new[] { "Opera|OperaWindowClass Opera", "Internet Explorer|IEFrame Internet Explorer",
                "Firefox|MozillaWindowClass Mozilla Firefox", "Chrome|Chrome_WidgetWin_1 Google Chrome" })
            {
                var parts = browser.Split('|');
                // The log is emptied for each browser so its lines are compared on their own.
                File.WriteAllText(Desktop.Log, "");
                using (var client = this.server.Connect())
                {
                    // parts[0] is the remote's name; parts[1] is the window class and title as the
                    // foreground line prints them.
                    client.Step("open:Zenvodor." + parts[0]);
                    client.Step("action::back");
                    client.Step("action::address");
                    // address asks the client to open its keyboard, which arrives as a Run named
                    // @keyboard.
                    Assert.Equal("@keyboard", client.Receive().Run.Name);
                    client.Step("action::launch");
                    // Back is Alt with Left and address is Control with L, each after a foreground
                    // switch, and launch adds started.
                    Assert.Equal(new[] { "foreground " + parts[1] }.Concat(Keys("VK_MENU", "VK_LEFT"))
                        .Concat(new[] { "foreground " + parts[1] }).Concat(Keys("VK_CONTROL", "VK_L")).Concat(new[] { "started" }),
                        Desktop.Lines(12));
                }
            }
        }

        [Fact]
        public void MediaPressesItsKeySettingsAndAnUnsetOnePressesNothing()
        {
            MediaRemote.KeyNext = "MEDIA_NEXT_TRACK";
            // An empty key setting means stop presses nothing, so only next's two lines appear.
            MediaRemote.KeyStop = "";
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Media");
                client.Step("action::stop");
                client.Step("action::next");
                Assert.Equal(Keys("VK_MEDIA_NEXT_TRACK"), Desktop.Lines(2));
            }
        }

        [Fact]
        public void MediaPortalSliderSendsOneVolumeKeyPerStepRecentresOnReleaseAndLaunches()
        {
            MediaPortalRemote.KeyVUp = "VOLUME_UP";
            MediaPortalRemote.KeyVDown = "VOLUME_DOWN";
            MediaPortalRemote.ExePath = LaunchScript();
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Media Portal");
                // Per the assertion below, 80 sends one volume-up key, 50 sends none and 20 sends
                // one volume-down key.
                client.Step("action::vol_prog:progress=80");
                client.Step("action::vol_prog:progress=50");
                client.Step("action::vol_prog:progress=20");
                client.Step("action::vol_stop");
                // vol_stop recentres the slider at 50 and pushes that value.
                Assert.Equal(50, client.Receive().Layout.Controls.Single(c => c.ID == "vol").Progress);
                client.Step("action::launch");
                Assert.Equal(Keys("VK_VOLUME_UP").Concat(Keys("VK_VOLUME_DOWN")).Concat(new[] { "started" }), Desktop.Lines(5));
            }
        }

        [Fact]
        public void PandoraSwitchesToTheDesktopPlayerOnlyWithTheDesktopInterface()
        {
            // plus maps to VK_OEM_PLUS.
            PandoraRemote.ThumbUp = "plus";
            PandoraRemote.SwitchTo = true;
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Pandora");
                client.Step("action::thumbs up");
                Assert.Equal(new[] { "foreground ApolloRuntimeContentWindow Pandora" }.Concat(Keys("VK_OEM_PLUS")), Desktop.Lines(3));

                // With the Browser interface there is no switch to the desktop player; Interface
                // is put back to Desktop before the launch.
                PandoraRemote.Interface = PandoraRemote.Interface.Parse("Browser");
                File.WriteAllText(Desktop.Log, "");
                client.Step("action::thumbs up");
                Assert.Equal(Keys("VK_OEM_PLUS"), Desktop.Lines(2));
                PandoraRemote.Interface = PandoraRemote.Interface.Parse("Desktop");

                File.WriteAllText(Desktop.Log, "");
                // launch switches to the player window and opens the Pandora site through the
                // shell.
                client.Step("action::launch");
                Assert.Equal(new[] { "foreground ApolloRuntimeContentWindow Pandora", "shell open http://www.pandora.com/" }, Desktop.Lines(2));
            }
        }

        [Fact]
        public void YouTubeAsksForFocusAndPressesItsKeys()
        {
            YouTubeRemote.KeyPlayPause = "k";
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.YouTube");
                // Opening pushes a single control that reminds the user to focus YouTube.
                Assert.Equal("Ensure that YouTube has focus!", client.Receive().Layout.Controls.Single().Text);
                client.Step("action::play/pause");
                client.Step("action::esc");
                Assert.Equal(Keys("VK_K").Concat(Keys("VK_ESCAPE")), Desktop.Lines(4));
            }
        }

        [Fact]
        public void SlideShowPressesItsKeysAndGoesToTheEnteredSlide()
        {
            SlideShowRemote.KeyNext = "right";
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Slide Show");
                client.Step("action::next");
                client.Step("action::go to");
                // go to pushes one control whose click runs goto_item, which then takes the typed
                // number.
                Assert.Equal("goto_item", client.Receive().Layout.Controls.Single().OnClick.Name);
                client.Step("action::goto_item:text=12");
                // After next's right arrow, 12 is typed as 1 and 2, then Return.
                Assert.Equal(Keys("VK_RIGHT").Concat(Keys("VK_1")).Concat(Keys("VK_2")).Concat(Keys("VK_RETURN")), Desktop.Lines(8));
            }
        }

        [Fact]
        public void XbmcKeyboardSwitchesToXbmcPressesItsKeysAndLaunches()
        {
            XBMCKeyboardRemote.KeyPlayPause = "space";
            XBMCKeyboardRemote.ExePath = LaunchScript();
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.XBMC (Keyboard)");
                client.Step("action::pause");
                client.Step("action::launch");
                // pause brings the XBMC window forward before space, and launch starts the script.
                Assert.Equal(new[] { "foreground XBMC XBMC" }.Concat(Keys("VK_SPACE")).Concat(new[] { "started" }), Desktop.Lines(4));
            }
        }
    }
}

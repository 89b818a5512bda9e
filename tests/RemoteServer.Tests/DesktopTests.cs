/*
 * Checks the remotes that act on desktop windows and processes through the fake desktop, whose log
 * records foreground switches, window messages, key events and started programs. The constructor
 * lays out three windows before each test, and each test compares the log lines with what its
 * steps should produce. The last test calls the key parser and the keystroke method directly,
 * without a client.
 */
using System;
using System.IO;
using System.Linq;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using Xunit;

namespace RemoteServer.Tests
{
    public class DesktopTests : IClassFixture<ServerFixture>
    {
        private const string MediaCenter = "Zenvodor.Windows Media Center";
        private const string MediaPlayer = "Zenvodor.Windows Media Player";
        private ServerFixture server;

        public DesktopTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            // Each window is given as class, title and process; the Task Manager test expects them
            // listed in this order.
            Desktop.Set("eHome Render Window|Windows Media Center|ehshell", "WMPlayerApp|Windows Media Player|wmplayer", "Notepad|notes.txt - Notepad|notepad");
        }

        [Fact]
        public void MediaCenterSwitchesToItsWindowAndPressesItsKeys()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:" + MediaCenter);
                client.Step("action::play");
                client.Step("action::volume up");
                client.Step("action::big green");
                client.Step("action::resume");
                // Every Media Center action brings its window to the foreground first; big green
                // is sent as G with Control held around it.
                Assert.Equal(new[] {
                    "foreground eHome Render Window Windows Media Center", "key VK_PLAY down", "key VK_PLAY up",
                    "foreground eHome Render Window Windows Media Center", "key VK_VOLUME_UP down", "key VK_VOLUME_UP up",
                    "foreground eHome Render Window Windows Media Center", "key VK_CONTROL down", "key VK_G down", "key VK_G up", "key VK_CONTROL up",
                    "foreground eHome Render Window Windows Media Center", "key VK_PLAY down", "key VK_PLAY up",
                }, Desktop.Lines(14));
            }
        }

        [Fact]
        public void MediaCenterLaunchStartsItsProgramWithTheVariableExpanded()
        {
            // Creates a unique folder with an ehome subfolder inside and keeps the unique folder
            // as root, so root/ehome/ehshell.exe is the path the launch should reach.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"), "ehome")).Parent.FullName;
            var program = Path.Combine(root, "ehome", "ehshell.exe");
            // The program is a shell script that only appends started to the desktop log, which
            // makes the launch visible to the assertion.
            File.WriteAllText(program, "#!/bin/sh\necho started >> '" + Desktop.Log + "'\n");
            // The script must be executable to start; WaitForExit makes sure the mode is set
            // before the launch step.
            System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
            // SystemRoot stays set for the rest of the process.
            Environment.SetEnvironmentVariable("SystemRoot", root);
            using (var client = this.server.Connect())
            {
                // The action syntax names the remote directly, so no open step is needed before
                // launch.
                client.Step("action:" + MediaCenter + ":launch");
                Assert.Equal(new[] { "started" }, Desktop.Lines(1));
            }
        }

        [Fact]
        public void MediaPlayerSendsCommandsToItsWindowOnlyWhenThereIsOne()
        {
            using (var client = this.server.Connect())
            {
                client.Step("action:" + MediaPlayer + ":next");
                client.Step("action:" + MediaPlayer + ":volume mute");
                // Commands go as window messages to the WMPlayerApp class, so no foreground switch
                // appears in the log.
                Assert.Equal(new[] { "message WMPlayerApp 273 18811 0", "message WMPlayerApp 273 18817 0" }, Desktop.Lines(2));

                Desktop.Set("Notepad|notes.txt - Notepad|notepad");
                client.Step("action:" + MediaPlayer + ":next");
                // The hash round trip shows the server handled the ignored command and the session
                // goes on before the empty log is checked.
                Assert.NotNull(client.Step("hash").Hash);
                Assert.Empty(Desktop.Lines());
            }
        }

        [Fact]
        public void TaskManagerListsWindowsSwitchesToOneAndListsProcesses()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Task Manager");
                client.Step("action::refresh");
                var list = client.Receive().Layout.Controls.First(c => c.ID == "lst");
                // Each entry is the window title and the process name on two lines, in Desktop.Set
                // order.
                Assert.Equal(new[] { "Windows Media Center\nehshell", "Windows Media Player\nwmplayer", "notes.txt - Notepad\nnotepad" },
                    list.Children.Select(c => c.Text));

                // item=1 picks the second window, the Media Player, and switches to it.
                client.Step("action::item:item=1");
                Assert.Equal(new[] { "foreground WMPlayerApp Windows Media Player" }, Desktop.Lines(1));
                // Consumes the state pushed after the switch, so the next Receive reads the
                // process list.
                client.Receive();

                client.Step("action::processes");
                var processes = client.Receive().Layout.Controls.First(c => c.ID == "lst");
                // The process list includes the process running these tests.
                Assert.Contains(processes.Children, c => c.Text.EndsWith("\n" + System.Diagnostics.Process.GetCurrentProcess().ProcessName));
                client.Step("action::tasks");
                client.Receive();
            }
        }

        [Fact]
        public void KeySequencesReadBothDialectsAndAnUnsetOnePressesNothing()
        {
            // Plus-joined names give keys in written order, modifiers included.
            Assert.Equal(new[] { VKC.VK_CONTROL, VKC.VK_SHIFT, VKC.VK_UP }, KeyboardActions.GetKeys("ctrl+shift+up"));
            // plus is spelt out as a name rather than used as a separator.
            Assert.Equal(new[] { VKC.VK_CONTROL, VKC.VK_OEM_PLUS }, KeyboardActions.GetKeys("ctrl+plus"));
            // In the caret dialect, ^ puts Control before the named key.
            Assert.Equal(new[] { VKC.VK_CONTROL, VKC.VK_MEDIA_NEXT_TRACK }, KeyboardActions.GetKeys("^FAST_FORWARD"));
            Assert.Equal(new[] { VKC.VK_NEXT }, KeyboardActions.GetKeys("PAGE_DOWN"));
            // An unknown name throws FormatException instead of being skipped.
            Assert.Throws<FormatException>(() => KeyboardActions.GetKeys("ctrl+nokey"));
            // An empty sequence presses nothing, so the log stays empty.
            KeyboardActions.KeyStroke(new KeySeq());
            Assert.Empty(Desktop.Lines());
        }
    }
}

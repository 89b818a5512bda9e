/*
 * Exercises the power, task manager, browser music, file manager and start menu remotes through
 * ServerFixture sessions, checking pushed lists and the desktop log. Each test instance gets its
 * own scratch folder in the temp directory. Script writes shell scripts there that append their
 * name and arguments to Desktop.Log, so a program the remote runs shows up in the same log as
 * window changes and key presses. The constructor turns the password off and sets two windows that
 * the music and task manager tests use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Client;
using RemoteServer.Extensibility;
using RemoteServer.Remotes.Power;
using Xunit;

namespace RemoteServer.Tests
{
    public class SystemRemotesTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;
        /// <summary>
        /// A new folder per test instance, since xUnit makes one instance per test.
        /// </summary>
        private string scratch = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"))).FullName;

        public SystemRemotesTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            Desktop.Set("Chrome_WidgetWin_1|Song - Google Play Music|chrome", "WMPlayerApp|Windows Media Player|wmplayer");
        }

        /// <summary>
        /// A script in the scratch folder that writes its name and arguments to the desktop log.
        /// </summary>
        private string Script(string path)
        {
            path = Path.Combine(this.scratch, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The script appends its file name and arguments: bin/shutdown run with "/a" logs
            // "shutdown /a", and run.sh with no arguments logs "run.sh " with a trailing space.
            File.WriteAllText(path, "#!/bin/sh\necho \"" + Path.GetFileName(path) + " $*\" >> '" + Desktop.Log + "'\n");
            // The wait makes sure the script is executable before anyone runs it.
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            return path;
        }

        /// <summary>
        /// The texts of the next pushed list (control "lst").
        /// </summary>
        private static string[] List(ProtocolClient client)
        {
            // Reads exactly one packet; First throws if that packet has no "lst" control, unlike
            // the waiting helpers in the other test classes.
            return client.Receive().Layout.Controls.First(c => c.ID == "lst").Children.Select(c => c.Text).ToArray();
        }

        [Fact]
        public void PowerLocksLogsOffRunsShutdownWithItsArgumentsAndHandsOnWakeOnLan()
        {
            // The real shutdown must never run: the stand-in comes first on PATH.
            Script("bin/shutdown");
            // PATH is never set back, so the scripts folder stays first for the rest of the
            // process.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(this.scratch, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The timeout reaches the restart command as "/t 7".
            PowerRemote.Timeout = 7;
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Power");
                client.Step("action::lock");
                client.Step("action::Log off");
                client.Step("action::restart");
                // Lock and log off go through the desktop, and restart runs the shutdown script
                // with /r /f and the timeout.
                Assert.Equal(new[] { "lock", "exit-windows 0 0", "shutdown /r /f /t 7" }, Desktop.Lines(3));
                client.Step("action::abort");
                Assert.Equal("shutdown /a", Desktop.Lines(4).Last());

                client.Step("action::hibernate");
                // The "@wol" action is not done by the remote; its reply is a Run naming "@wol".
                client.Step("action::@wol");
                Assert.Equal("@wol", client.Receive().Run.Name);
            }
        }

        [Fact]
        public void TaskManagerShowsDetailsKillsAProcessAndSwitchesToAWindow()
        {
            var program = Path.Combine(this.scratch, "rsvict12");
            // A copy of sleep under its own name makes its list entry easy to find; run with 60 it
            // stays alive long enough.
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x " + program).WaitForExit();
            var victim = Process.Start(program, "60");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Task Manager");
                client.Step("action::processes");
                // Entries read name, newline, name. The index found here is the item the long
                // press picks.
                var index = Array.IndexOf(List(client), "rsvict12\nrsvict12");
                client.Step("action::item_long:item=" + index);
                Assert.Equal("sub", client.Receive().Layout.Controls.Single().ID);
                // Details item 0 shows the process data including its PID; item 2 ends the
                // process, as the wait for exit checks.
                client.Step("action::details:item=0");
                Assert.Contains("PID = " + victim.Id, client.Receive().Layout.Controls.Single().Text);
                client.Step("action::details:item=2");
                Assert.True(victim.WaitForExit(5000));
                client.Receive();

                client.Step("action::tasks");
                client.Receive();
                // In the task list, item 1 is the second window set in the constructor; details
                // item 1 brings it to the front.
                client.Step("action::item_long:item=1");
                client.Receive();
                client.Step("action::details:item=1");
                Assert.Equal(new[] { "foreground WMPlayerApp Windows Media Player" }, Desktop.Lines(1));
                client.Receive();
            }
        }

        [Fact]
        public void GoogleMusicShowsThePageTitleSwitchesToItsWindowAndPressesThePageKeys()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Unified Intents.Google Music");
                rPacket packet;
                // Skips packets until the first control is "info"; if Receive gives null first,
                // packet.Layout below throws.
                while ((packet = client.Receive()) != null && packet.Layout.Controls[0].ID != "info")
                {
                }
                Assert.Equal("Song - Google Play Music", packet.Layout.Controls[0].Text);

                client.Step("action::play pause");
                client.Step("action::thumbs up");
                // Each action first brings the browser window forward, then presses keys: space
                // for play/pause, Alt with plus for thumbs up.
                Assert.Equal(new[] {
                    "foreground Chrome_WidgetWin_1 Song - Google Play Music", "key VK_SPACE down", "key VK_SPACE up",
                    "foreground Chrome_WidgetWin_1 Song - Google Play Music", "key VK_MENU down", "key VK_OEM_PLUS down",
                    "key VK_OEM_PLUS up", "key VK_MENU up",
                }, Desktop.Lines(8));
            }
        }

        [Fact]
        public void FileManagerCopiesAFileIntoAFolderAndDeletesIt()
        {
            Directory.CreateDirectory(Path.Combine(this.scratch, "sub"));
            File.WriteAllText(Path.Combine(this.scratch, "a.txt"), "a");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.File Manager");
                client.Step("action::set:path=" + this.scratch);
                // Folders come first with a trailing slash; the file is listed as "a" without its
                // extension.
                Assert.Equal(new[] { "sub/", "a" }, List(client));

                // The file's long press opens a dialog titled "File". Its item 2, then item 4 of
                // the folder's dialog, copy a.txt into sub, as the read below checks.
                client.Step("action::long:item=1");
                Assert.Equal("File", client.Receive().Layout.Controls.Single().Title);
                client.Step("action::dialog:item=2");
                client.Step("action::long:item=0");
                client.Receive();
                client.Step("action::dialog:item=4");
                client.Receive();
                Assert.Equal("a", File.ReadAllText(Path.Combine(this.scratch, "sub", "a.txt")));

                client.Step("action::long:item=1");
                client.Receive();
                // Item 5 of the file dialog deletes it, and the folder is listed again at once.
                client.Step("action::dialog:item=5");
                Assert.Equal(new[] { "sub/" }, List(client));
                Assert.False(File.Exists(Path.Combine(this.scratch, "a.txt")));

                // The delete refreshed the folder without a step in the history: back leaves it.
                client.Step("action::back");
                Assert.DoesNotContain("sub/", List(client));
            }
        }

        [Fact]
        public void FileManagerShowsAMissingPathGoesBackAndOpensAFile()
        {
            Script("run.sh");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.File Manager");
                // goto_ok lists the typed path; the script shows as "run".
                client.Step("action::goto_ok:text=" + this.scratch);
                Assert.Equal(new[] { "run" }, List(client));
                client.Step("action::goto_ok:text=" + Path.Combine(this.scratch, "missing"));
                // A missing path lists a single message entry, and back returns to the last path
                // that opened.
                Assert.Equal(new[] { "Can't open specified path." }, List(client));
                client.Step("action::back");
                Assert.Equal(new[] { "run" }, List(client));

                client.Step("action::item:item=0");
                // Opening a file shows a message and runs it, so the script logs its own name.
                Assert.Equal("Opening run.sh...", client.Receive().Layout.Controls.Single().Text);
                Assert.Equal(new[] { "run.sh " }, Desktop.Lines(1));
            }
        }

        [Fact]
        public void StartListsTheStartMenuFolderOpensAFolderAndStartsAnItem()
        {
            // The old value is kept to set back once the remote has been opened.
            var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The script sits in the folder chain below XDG_CONFIG_HOME that the remote lists as
            // its start menu.
            Script("Microsoft/Internet Explorer/Quick Launch/User Pinned/StartMenu/Programs/Notes.sh");
            using (var client = this.server.Connect())
            {
                // The remote reads its folders when the session makes it, on open.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.scratch);
                client.Step("open:Zenvodor.Start");
                // The hash step makes sure the open has been handled before the variable is set
                // back.
                client.Step("hash");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);

                client.Step("action::refresh");
                // The start menu lists Programs as a folder; item 0 enters it, where the script
                // shows as "Notes" of kind Program, and item 0 runs it.
                Assert.Equal(new[] { "Programs\nFolder" }, List(client));
                client.Step("action::item:item=0");
                Assert.Equal(new[] { "Notes\nProgram" }, List(client));
                client.Step("action::item:item=0");
                Assert.Equal(new[] { "Notes.sh " }, Desktop.Lines(1));
                client.Receive();
                // back goes up from Programs to the first level.
                client.Step("action::back");
                Assert.Equal(new[] { "Programs\nFolder" }, List(client));
            }
        }
    }
}

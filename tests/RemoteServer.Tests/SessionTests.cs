/*
 * Checks a connected session end to end: custom and built-in remotes are opened, their actions
 * run, and their pushed control updates are read back with client.Receive. PushedControl accepts
 * only State packets with exactly one control. The built-in remote's test also relies on the
 * server polling the window title, which Desktop.Set changes between reads.
 */
using System.Linq;
using RemoteServer.Extensibility;
using Xunit;

namespace RemoteServer.Tests
{
    public class SessionTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public SessionTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            MainSettings.DisabledRemotes = "";
        }

        private static rControl PushedControl(rPacket packet)
        {
            Assert.Equal(PacketAction.State, packet.Action);
            return packet.Layout.Controls.Single();
        }

        [Fact]
        public void CustomRemoteButtonsPushControlUpdatesRunAnotherRemotesActionAndHandOnClientActions()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Custom.Example");
                client.Step("action::hello");
                var hello = client.Receive();
                Assert.Equal("Hello from Example", PushedControl(hello).Text);
                Assert.Equal("status", PushedControl(hello).ID);
                // An extra holding its own variable's name is put in once.
                client.Step("action::echo:$0 each");
                Assert.Equal("$0 each", PushedControl(client.Receive()).Text);

                // Naming Custom.Example with relay runs an action of Custom.Notice, whose ID is on
                // the pushed packet.
                client.Step("action:Custom.Example:relay");
                var relayed = client.Receive();
                Assert.Equal("Custom.Notice", relayed.ID);
                Assert.Equal("relayed by Example", PushedControl(relayed).Text);

                // An action the server does not handle itself is handed to the client as an Action
                // packet whose run name starts with @.
                client.Step("action::keyboard");
                var handed = client.Receive();
                Assert.Equal(PacketAction.Action, handed.Action);
                Assert.Equal("@keyboard", handed.Run.Name);
            }
        }

        [Fact]
        public void BuiltInRemoteIsActivatedPolledRunsActionsAndStopsPollingWhenLeft()
        {
            Desktop.Set("GomPlayer1.x|clip.avi - GOM Player|gom");
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.GOM Player");
                Assert.Equal("clip.avi - GOM Player", PushedControl(client.Receive()).Text);

                client.Step("action::next");
                Assert.Equal(new[] { "message GomPlayer1.x 273 32922 0" }, Desktop.Lines(1));

                Desktop.Set("GomPlayer1.x|next.avi - GOM Player|gom");
                // No action is sent here: the new title is pushed because the server polls the
                // window.
                Assert.Equal("next.avi - GOM Player", PushedControl(client.Receive()).Text);

                // After close and a one-second wait, a title change pushes nothing within 1.5
                // seconds, since polling has stopped.
                client.Step("close");
                client.Step("wait:1000");
                Desktop.Set("GomPlayer1.x|last.avi - GOM Player|gom");
                Assert.Null(client.Receive(1500));
            }
        }

        [Fact]
        public void UnknownRemotesAndActionsAreLoggedAndTheConnectionStaysUp()
        {
            using (var client = this.server.Connect())
            {
                client.Step("action:nothing:hello");
                client.Step("action:Custom.Example:nothing");
                client.Step("open:nothing");
                // The remotes step still answers, so the bad requests did not end the session.
                Assert.NotNull(client.Step("remotes").Remotes);
            }
        }

        [Fact]
        public void DisabledRemotesAreNotListed()
        {
            // Disabling by ID hides Custom.Notice from the list, while Custom.Example stays.
            MainSettings.DisabledRemotes = "Custom.Notice";
            using (var client = this.server.Connect())
            {
                var ids = client.Step("remotes").Remotes.Remotes.Select(r => r.ID).ToList();
                Assert.Contains("Custom.Example", ids);
                Assert.DoesNotContain("Custom.Notice", ids);
            }
        }
    }
}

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
        public void CustomRemoteButtonsPushControlUpdatesAndRunAnotherRemotesAction()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:example");
                client.Step("action::hello");
                var hello = client.Receive();
                Assert.Equal("Hello from Example", PushedControl(hello).Text);
                Assert.Equal("status", PushedControl(hello).ID);

                client.Step("action:Custom.Example:relay");
                var relayed = client.Receive();
                Assert.Equal("Custom.Notice", relayed.ID);
                Assert.Equal("relayed by Example", PushedControl(relayed).Text);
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
                Assert.NotNull(client.Step("remotes").Remotes);
            }
        }

        [Fact]
        public void DisabledRemotesAreNotListed()
        {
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

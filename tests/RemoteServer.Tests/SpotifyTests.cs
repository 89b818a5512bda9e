using System.Linq;
using RemoteServer.Extensibility;
using Xunit;

namespace RemoteServer.Tests
{
    public class SpotifyTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public SpotifyTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            MainSettings.DisabledRemotes = "";
        }

        private static rControl Control(rPacket packet, string id)
        {
            return packet.Layout.Controls.First(c => c.ID == id);
        }

        [Fact]
        public void SpotifyPushesTheTitleSendsAppCommandsAndGoesOnWithoutItsWindow()
        {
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
                Assert.Equal(new[] { "message SpotifyMainWindow 793 0 720896", "message SpotifyMainWindow 793 0 917504" }, Desktop.Lines(2));

                Desktop.Set("SpotifyMainWindow|Spotify - Artist \u2013 Other|spotify");
                Assert.Equal("Artist - Other", Control(client.Receive(), "info").Text);

                Desktop.Set();
                client.Step("action::next");
                Assert.NotNull(client.Step("hash").Hash);
                Assert.Empty(Desktop.Lines());
            }
        }
    }
}

/*
 * Exercises the TCP protocol itself: handshake codes, password authentication, the rule that
 * nothing is served before authentication, and encryption with the separate client program. It
 * also covers the hash-based replies for remotes, layouts and sync. Connect(false) hands back a
 * bare connection, so the test drives the handshake and authentication itself; Connect() does both
 * first. Password and encryption settings are static, so the constructor turns them off and the
 * tests that need them turn them on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RemoteServer.Extensibility;
using Xunit;

namespace RemoteServer.Tests
{
    public class ProtocolTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public ProtocolTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            MainSettings.EnableEncryption = false;
        }

        [Fact]
        public void HandshakeWithTheRightCodeGivesVersionNonceAndCapabilities()
        {
            using (var client = this.server.Connect(false))
            {
                var reply = client.Handshake();
                Assert.Equal(1, reply.Version);
                // The Password field of the handshake reply carries the nonce, which must be
                // present.
                Assert.False(string.IsNullOrEmpty(reply.Password));
                Assert.True(reply.Capabilities.Grid);
            }
        }

        [Fact]
        public void HandshakeWithAWrongCodeGivesVersionZeroAndEnds()
        {
            using (var client = this.server.Connect(false))
            {
                Assert.Equal(0, client.Handshake(12345).Version);
                // After version 0, nothing more comes within two seconds and the server closes the
                // connection.
                Assert.Null(client.Receive(2000));
                Assert.True(client.Closed);
            }
        }

        [Fact]
        public void AuthenticateChecksThePasswordHash()
        {
            MainSettings.EnablePassword = true;
            MainSettings.Password = "secret";
            using (var client = this.server.Connect(false))
            {
                client.Handshake();
                Assert.Equal(AuthType.OK, client.Authenticate("secret").Security);
            }
            using (var client = this.server.Connect(false))
            {
                client.Handshake();
                Assert.Equal(AuthType.Failed, client.Authenticate("wrong").Security);
                // A failed password also ends the connection.
                Assert.Null(client.Receive(2000));
                Assert.True(client.Closed);
            }
        }

        [Fact]
        public void EncryptedConnectionIsUnderstoodBothWays()
        {
            MainSettings.EnablePassword = true;
            MainSettings.EnableEncryption = true;
            MainSettings.Password = "secret";
            // The client app in its own process, with its own (empty) settings, as the README runs it.
            var info = new ProcessStartInfo("mono", "Client.exe 127.0.0.1 " + this.server.Port + " handshake auth:secret remotes open:Custom.Example action::hello close")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // HOME points at a fresh empty folder, so the client finds no saved settings.
            info.EnvironmentVariables["HOME"] = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // "Security":1 in the printed JSON shows authentication passed over the encrypted
                // link, and the pushed text shows replies were read back.
                Assert.Contains("\"Security\":1", output);
                Assert.Contains("Custom.Example", output);
                Assert.Contains("Hello from Example", output);
            }
        }

        [Fact]
        public void RequestsBeforeAuthenticationEndTheConnection()
        {
            using (var client = this.server.Connect(false))
            {
                // A remotes request sent before any handshake gets no answer, and the connection
                // is closed.
                client.Send(new rPacket { Action = PacketAction.Remotes });
                Assert.Null(client.Receive(2000));
                Assert.True(client.Closed);
            }
        }

        [Fact]
        public void RemotesAreSentOnlyWhenTheHashDiffers()
        {
            using (var client = this.server.Connect())
            {
                var remotes = client.Step("remotes").Remotes;
                Assert.Contains(remotes.Remotes, r => r.ID == "Custom.Example" && r.Name == "Example");
                // Asking with the hash the client already holds yields no remotes list.
                Assert.Null(client.Step("remotes:" + remotes.Hash).Remotes);
            }
        }

        [Fact]
        public void LayoutIsFoundByAnyCaseOrPartOfTheID()
        {
            using (var client = this.server.Connect())
            {
                var layout = client.Step("layout:custom.example").Layout;
                Assert.Equal("status", layout.Default.Children[0].ID);
                // An upper-case fragment of the ID finds the same layout, as the equal hash shows.
                Assert.Equal(layout.Hash, client.Step("layout:TOM.EXAMPLE").Layout.Hash);
                // With the current hash appended, the layout itself is left out.
                Assert.Null(client.Step("layout:TOM.EXAMPLE:" + layout.Hash).Layout);
                Assert.Null(client.Step("layout:nothing").Layout);
                // The hash step still answers after the unmatched layout, so the session survives
                // it.
                Assert.NotNull(client.Step("hash").Hash);
            }
        }

        [Fact]
        public void SyncListsOnlyTheLayoutsWhoseHashDiffers()
        {
            using (var client = this.server.Connect())
            {
                var all = client.Step("sync");
                // The sync reply carries the same hash as the hash step.
                Assert.Equal(all.Hash, client.Step("hash").Hash);
                var layout = all.Layouts.Single(l => l.ID == "Custom.Example");
                // Sending back every layout as the client already holds it leaves nothing to sync.
                client.Send(new rPacket { Action = PacketAction.Sync, Layouts = all.Layouts });
                Assert.Empty(client.Receive().Layouts);
            }
        }

        [Fact]
        public void UpdateSetsTheFastCapability()
        {
            using (var client = this.server.Connect())
            {
                // The update step's flag is mirrored in the Fast capability of its reply.
                Assert.True(client.Step("update:true").Capabilities.Fast);
                Assert.False(client.Step("update:false").Capabilities.Fast);
            }
        }
    }
}

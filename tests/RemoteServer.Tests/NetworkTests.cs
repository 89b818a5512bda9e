/*
 * Checks the server's network entry points beside the plain TCP protocol: datagrams aimed at a TCP
 * session, JSON packets posted over HTTP, raw HTTP requests sent in pieces, the broadcast
 * discovery reply and the periodic beacon. All of them use the ports ServerFixture chose, so the
 * fixture must have started the server first. Post and RawRequest are the two HTTP helpers. Post
 * round-trips one packet as JSON, while RawRequest writes exact text and returns everything the
 * server writes back.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RemoteServer.Extensibility;
using RemoteServer.Objects.JSON;
using Xunit;

namespace RemoteServer.Tests
{
    public class NetworkTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public NetworkTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
        }

        [Fact]
        public void DatagramRunsTheActionOfTheTcpSessionItNames()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Custom.Example");
                // Answered after the open is done, which a datagram could otherwise overtake.
                client.Step("hash");
                // The stray datagrams go out from a separate socket, so they carry nothing of this
                // client's session.
                using (var other = new UdpClient())
                {
                    // An empty and a short datagram of another sender stop nothing.
                    other.Send(new byte[0], 0, "127.0.0.1", ServerFixture.UdpPort);
                    other.Send(new byte[3], 3, "127.0.0.1", ServerFixture.UdpPort);
                }
                client.Step("udp:" + ServerFixture.UdpPort);
                // A packet naming a session that does not exist must run nothing; the single push
                // after action::hello and the empty Receive(1000) show it stayed silent.
                client.Send(new rPacket { Action = PacketAction.Action, Run = "hello", Session = "no such session" });
                client.Step("action::hello");
                var pushed = client.Receive();
                Assert.Equal("Hello from Example", pushed.Layout.Controls.Single().Text);
                // Waits a second for a further push that must not come.
                Assert.Null(client.Receive(1000));
            }
        }

        /// <summary>
        /// Serializes the packet, posts it to the web port's root as UTF-8 and parses the JSON
        /// reply. It keeps no session of its own, so callers pass the one from the handshake reply.
        /// </summary>
        private static rPacket Post(rPacket packet)
        {
            using (var web = new System.Net.WebClient { Encoding = Encoding.UTF8 })
            {
                var json = web.UploadString("http://127.0.0.1:" + ServerFixture.WebPort + "/", JsonObjects.ToJson(packet, true, false));
                return JsonObjects.FromJson<rPacket>(json);
            }
        }

        [Fact]
        public void WebRequestsCarryPacketsAsJson()
        {
            var handshake = Post(new rPacket { Action = PacketAction.Handshake, Version = Version.HandshakeCode, Source = "web" });
            // Version 1 means the handshake code was accepted; the reply also carries the session
            // id that every later post names.
            Assert.Equal(1, handshake.Version);
            var session = handshake.Session;
            Assert.Equal(AuthType.OK, Post(new rPacket { Action = PacketAction.Authenticate, Session = session, Source = "web" }).Security);
            Assert.Contains(Post(new rPacket { Action = PacketAction.Remotes, Session = session }).Remotes.Remotes, r => r.ID == "Custom.Example");
            // A layout ID that matches nothing is echoed back with a null layout.
            var layout = Post(new rPacket { Action = PacketAction.Layout, Session = session, ID = "nothing" });
            Assert.Equal("nothing", layout.ID);
            Assert.Null(layout.Layout);
            Post(new rPacket { Action = PacketAction.Action, Session = session, Source = "web", ID = "Custom.Example", Run = "hello" });
            // A handshake with the wrong code is answered with version 0.
            Assert.Equal(0, Post(new rPacket { Action = PacketAction.Handshake, Version = 5 }).Version);
            // The body's length is counted in bytes.
            Assert.Equal(PacketAction.Hash, Post(new rPacket { Action = PacketAction.Hash, Session = session, Source = "téléphone" }).Action);
        }

        [Fact]
        public void WebRequestSentInPiecesOrWithALineThatIsNoHeaderIsAnswered()
        {
            // The body is plain ASCII, so its char count equals its byte count and serves as
            // Content-Length.
            var body = "{\"Action\":1,\"Version\":" + Version.HandshakeCode + "}";
            var head = "Content-Length: " + body.Length + "\r\n\r\n";
            // The request line is split across two writes 300 ms apart, so the server receives it
            // in separate reads.
            Assert.StartsWith("HTTP/1.1 200", RawRequest("POST /", " HTTP/1.1\r\n" + head + body));
            // A line with no header form between the request line and the real headers must be
            // passed over.
            Assert.StartsWith("HTTP/1.1 200", RawRequest("POST / HTTP/1.1\r\nNo header here\r\n" + head + body));
        }

        /// <summary>
        /// Writes each piece as UTF-8 and pauses 300 ms after it, so the pieces arrive apart, then
        /// reads until the server closes. A read that runs into the 5-second timeout throws
        /// IOException and yields an empty string, which fails the callers' StartsWith checks.
        /// </summary>
        private static string RawRequest(params string[] pieces)
        {
            using (var tcp = new TcpClient("127.0.0.1", ServerFixture.WebPort) { NoDelay = true })
            {
                tcp.ReceiveTimeout = 5000;
                var stream = tcp.GetStream();
                foreach (var piece in pieces)
                {
                    var bytes = Encoding.UTF8.GetBytes(piece);
                    stream.Write(bytes, 0, bytes.Length);
                    System.Threading.Thread.Sleep(300);
                }
                try
                {
                    return new System.IO.StreamReader(stream).ReadToEnd();
                }
                catch (System.IO.IOException)
                {
                    return "";
                }
            }
        }

        [Fact]
        public void BroadcastRequestGetsTheHostNameAndPorts()
        {
            // The ten-byte sequence repeated three times makes a 30-byte request.
            var request = Enumerable.Repeat(new byte[] { 0x36, 0x4E, 0x20, 0x54, 0x7C, 0x2D, 0x41, 0x72, 0x2D, 0x41 }, 3).SelectMany(b => b).ToArray();
            using (var udp = new UdpClient { EnableBroadcast = true })
            {
                udp.Client.ReceiveTimeout = 3000;
                // To the loopback broadcast address, as a client broadcasts it: every server of this
                // machine on port 9511 hears it, and this one's answer is among the replies.
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Parse("127.255.255.255"), 9511));
                var endPoint = new IPEndPoint(IPAddress.Any, 0);
                string[] fields;
                do
                {
                    // The reply's first 30 bytes are skipped, as many as the request held; the
                    // rest splits on NUL into fields, host name first and TCP port second.
                    fields = Encoding.UTF8.GetString(udp.Receive(ref endPoint).Skip(30).ToArray()).Split('\0');
                }
                while (fields[1] != this.server.Port.ToString());
                Assert.Equal(Utils.Utility.GetFQDN(), fields[0]);
            }
        }

        [Fact]
        public void BeaconReachesTheListenerOfTheSetEndPoint()
        {
            // Binding the port the fixture put into DiscoveryEndPoint makes this socket the
            // beacon's target.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ServerFixture.BeaconPort)))
            {
                udp.Client.ReceiveTimeout = 3000;
                var endPoint = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(new byte[] { 0, 1, 2, 3 }, udp.Receive(ref endPoint));
                using (var other = new UdpClient())
                {
                    // A datagram to the discovery port does not turn the beacon to its sender.
                    other.Send(new byte[] { 1 }, 1, "127.0.0.1", 64556);
                    // The pause lets any beacons sent meanwhile arrive, and the loop drains them
                    // so the next Receive waits for a fresh one.
                    System.Threading.Thread.Sleep(1200);
                    while (udp.Available > 0)
                    {
                        udp.Receive(ref endPoint);
                    }
                    // A fresh beacon still reaches this socket after the stray datagram.
                    Assert.Equal(new byte[] { 0, 1, 2, 3 }, udp.Receive(ref endPoint));
                }
            }
        }
    }
}

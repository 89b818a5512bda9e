/*
 * Starts one server for every test class that uses the fixture and hands out connections to it.
 * Test parallelization is off for the assembly, since all classes share the server and the static
 * settings. The first fixture picks free loopback ports, stores them in the settings and the
 * static properties, registers the remotes and starts the server. Later fixtures only read the
 * port back from the settings.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Client;
using RemoteServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteServer.Tests
{
    /// <summary>
    /// One server in this process, as Program starts it, on a free loopback port, with the
    /// settings kept in memory.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private static Server server;

        public int Port { get; private set; }
        public static int UdpPort { get; private set; }
        public static int WebPort { get; private set; }
        public static int BeaconPort { get; private set; }

        public ServerFixture()
        {
            // Later fixtures reuse the port the first one stored, since the server is static.
            this.Port = MainSettings.TcpPort;
            if (server == null)
            {
                this.Port = FreePort();
                MainSettings.TcpPort = this.Port;
                MainSettings.TcpAddress = "127.0.0.1";
                MainSettings.UdpPort = UdpPort = FreePort();
                MainSettings.WebEnabled = true;
                MainSettings.WebAddress = "127.0.0.1";
                MainSettings.WebPort = WebPort = FreePort();
                BeaconPort = FreePort();
                MainSettings.DiscoveryEndPoint = "127.0.0.1:" + BeaconPort;
                Program.RegisterRemotes();
                server = new Server();
                server.Start();
            }
        }

        public ProtocolClient Connect(bool authenticate = true)
        {
            // With authenticate set, the client handshakes and logs in before it is returned,
            // ready for steps that need a session.
            var client = new ProtocolClient("127.0.0.1", this.Port);
            if (authenticate)
            {
                client.Handshake();
                client.Authenticate();
            }
            return client;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Empty: the static server keeps running for all classes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

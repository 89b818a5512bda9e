/*
 * Adapts a TcpServerEx, built from an address and port, to IServer, and its exceptions become this
 * server's. Each accepted socket becomes a SocketClient that requires authentication and carries
 * the peer's endpoint, and OnClientAccepted then passes it on. Start and Stop go straight to the
 * wrapped server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using RemoteServer.Interface;
using RemoteServer.Sockets.Raw;

namespace RemoteServer.Sockets
{
    class SocketTcpServer : IServer
    {
        private TcpServerEx server;

        public SocketTcpServer(string address, int port)
        {
            this.server = new TcpServerEx(address, port);
            this.server.ClientAccepted += this.OnRawClientAccepted;
            this.server.Exception += this.OnRawException;
        }

        public SocketTcpServer(IPAddress address, int port)
        {
            this.server = new TcpServerEx(address, port);
            this.server.ClientAccepted += this.OnRawClientAccepted;
            this.server.Exception += this.OnRawException;
        }

        public override void Start()
        {
            this.server.Start();
        }

        public override void Stop()
        {
            this.server.Stop();
        }

        private void OnRawException(TcpServerEx server, Exception ex)
        {
            this.OnException(this, ex);
        }

        private void OnRawClientAccepted(TcpServerEx server, SocketEx client)
        {
            // Each accepted connection gets its own SocketClient, and so its own frame buffer.
            var sclient = new SocketClient(client);
            sclient.Auth = IClientAuth.Required;
            sclient.RemoteEndPoint = client.Socket.RemoteEndPoint;

            this.OnClientAccepted(this, sclient);
        }

        public override string ToString()
        {
            return "TcpServer";
        }
    }
}

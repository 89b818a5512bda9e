/*
 * Adapts a BluetoothServerEx to IServer, passing its exception events on as this server's. Each
 * accepted socket is wrapped in a SocketClient that requires authentication and records the peer's
 * endpoint, and OnClientAccepted then announces it. Start and Stop go straight to the wrapped
 * server.
 */
using System;
using System.Net.Sockets;
using RemoteServer.Interface;
using RemoteServer.Sockets.Raw;

namespace RemoteServer.Sockets
{
    class SocketBluetoothServer : IServer
    {
        private BluetoothServerEx server;

        public SocketBluetoothServer(string serviceGuid)
        {
            this.server = new BluetoothServerEx(serviceGuid);
            // Both constructors attach the same two handlers; they differ only in how the service
            // is given.
            this.server.ClientAccepted += this.OnRawClientAccepted;
            this.server.Exception += this.OnRawException;
        }

        public SocketBluetoothServer(Guid service)
        {
            this.server = new BluetoothServerEx(service);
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
         
        private void OnRawException(BluetoothServerEx server, Exception ex)
        {
            this.OnException(this, ex);
        }

        private void OnRawClientAccepted(BluetoothServerEx server, SocketEx client)
        {
            var sclient = new SocketClient(client);
            sclient.Auth = IClientAuth.Required;
            sclient.RemoteEndPoint = client.Socket.RemoteEndPoint;

            this.OnClientAccepted(this, sclient);
        }

        public override string ToString()
        {
            return "BluetoothServer";
        }
    }
}

/*
 * Exposes a UDP port as a server with one client. Start binds a UdpClient to the port, wraps it in
 * a SocketUdpClient that requires authentication and reports any-address:port as its endpoint, and
 * announces it through OnClientAccepted. A bind failure is logged and leaves the server inactive,
 * so Start can be tried again. Only a disconnect with the Exception reason is reported, as a
 * server exception. Stop stops the client with the Stopped reason.
 */
using NLog;
using RemoteServer.Interface;
using System;
using System.Net;
using System.Net.Sockets;

namespace RemoteServer.Sockets
{
    class SocketUdpServer : IServer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private int port;
        private SocketUdpClient client;
        private bool active;

        public SocketUdpServer(int port)
        {
            this.port = port;
        }

        public override void Start()
        {
            if (!this.active)
            {
                try
                {
                    this.client = new SocketUdpClient(new UdpClient(this.port));
                    this.client.Auth = IClientAuth.Required;
                    this.client.RemoteEndPoint = new IPEndPoint(IPAddress.Any, this.port);
                    this.client.Disconnected += this.OnClientDisconnected;

                    // Reached only when binding and setup succeed.
                    this.active = true;
                }
                catch (SocketException ex)
                {
                    // check for address already in use error
                    SocketError errorCode = ex.SocketErrorCode;
                    // A port already taken by another socket gets a warning naming the setting to
                    // change; any other socket error is logged as an error.
                    if (errorCode == SocketError.AddressAlreadyInUse)
                    {
                        logger.WarnException("UDP address is already in use. Consider changing UDP port in the server connection settings.", ex);
                    }
                    else
                    {
                        logger.ErrorException("Could not start UDP listener", ex);
                    }

                    return;
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Could not start UDP listener", ex);
                    return;
                }

                // Outside the try, so an exception from the accept handlers is not reported as a
                // listener failure.
                this.OnClientAccepted(this, this.client);
            }
        }

        private void OnClientDisconnected(IClient client, IDisconnectReason reason)
        {
            if (reason == IDisconnectReason.Exception)
            {
                this.OnException(this, new Exception("UDP Client Exception"));
            }
        }

        public override void Stop()
        {
            if (this.active)
            {
                this.active = false;
                if (this.client != null)
                {
                    this.client.Stop(IDisconnectReason.Stopped);
                }
            }
        }

        public override string ToString()
        {
            return "UdpServer";
        }
    }
}

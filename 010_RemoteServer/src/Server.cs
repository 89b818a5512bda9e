using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RemoteServer.Interface;
using RemoteServer.Sockets;

namespace RemoteServer
{
    /// <summary>
    /// Starts the listeners that MainSettings enables, makes a Connection for each client they
    /// accept and passes its frames through it.
    /// </summary>
    public class Server
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private List<IServer> servers = new List<IServer>();

        public void Start()
        {
            if (MainSettings.TcpEnabled)
            {
                this.Start(new SocketTcpServer(MainSettings.TcpAddress, MainSettings.TcpPort));
            }
        }

        public void Stop()
        {
            foreach (var server in this.servers)
            {
                server.Stop();
            }
            this.servers.Clear();
        }

        /// <summary>
        /// A listener that fails to start is logged, and the others go on.
        /// </summary>
        private void Start(IServer server)
        {
            try
            {
                server.ClientAccepted += this.OnClientAccepted;
                server.Exception += (s, ex) => logger.WarnException("Exception in " + s, ex);
                server.Start();
                this.servers.Add(server);
                logger.Info("Started " + server);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Could not start " + server, ex);
            }
        }

        private void OnClientAccepted(IServer server, IClient client)
        {
            var connection = new Connection(Guid.NewGuid(), client);
            client.FrameReceived += (c, frame) => this.OnFrameReceived(connection, frame);
            client.Disconnected += (c, reason) => connection.End();
            connection.Begin();
            client.Start();
        }

        /// <summary>
        /// The reply goes back as the client's answer; a reply that ends the connection is sent
        /// first and the client stopped after it.
        /// </summary>
        private IFrame OnFrameReceived(Connection connection, IFrame frame)
        {
            var response = connection.OnReceived(frame.Packet);
            if (response == null)
            {
                return null;
            }

            var reply = new IFrame { Packet = response.Packet, Encryption = response.Encrypt };
            if (response.End)
            {
                connection.Client.Send(reply);
                Task.Delay(500).ContinueWith(t => connection.Client.Stop(IDisconnectReason.Stopped));
                return null;
            }
            return reply;
        }
    }
}

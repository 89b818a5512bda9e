/*
 * Starts each enabled listener along with the broadcast and discovery services, then routes every
 * client's frames to a Connection. Each connected client gets a Connection stored in a dictionary
 * under a fresh GUID string. The accept, disconnect and datagram handlers all share that
 * dictionary under a lock. Anonymous clients have no Connection of their own and reach one through
 * the Session in each packet. Replies return as the handler's frame, or are sent directly on the
 * session's client for datagrams.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RemoteServer.Interface;
using RemoteServer.Interface.Web;
using RemoteServer.Sockets;

namespace RemoteServer
{
    /// <summary>
    /// Starts the listeners that MainSettings enables (and the broadcast reply and the discovery
    /// beacon), makes a Connection for each client they accept and passes its frames through it.
    /// </summary>
    public class Server
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private List<IServer> servers = new List<IServer>();
        /// <summary>
        /// Keyed by the Connection's GUID as a string, which is the value anonymous packets carry
        /// in Session.
        /// </summary>
        private Dictionary<string, Connection> connections = new Dictionary<string, Connection>();
        private Broadcast broadcast = new Broadcast();
        private Discovery discovery = new Discovery();

        public void Start()
        {
            if (MainSettings.TcpEnabled)
            {
                // The lambda defers construction, so a constructor that throws is caught and
                // logged inside Start(Func) and the remaining listeners still start.
                this.Start(() => new SocketTcpServer(MainSettings.TcpAddress, MainSettings.TcpPort));
            }
            if (MainSettings.UdpEnabled)
            {
                this.Start(() => new SocketUdpServer(MainSettings.UdpPort));
            }
            if (MainSettings.WebEnabled)
            {
                this.Start(() => new WebServer(MainSettings.WebAddress, MainSettings.WebPort));
            }
            if (MainSettings.BluetoothEnabled)
            {
                this.Start(() => new SocketBluetoothServer(MainSettings.BluetoothServiceGuid));
            }
            this.broadcast.Start();
            this.discovery.Start();
        }

        public void Stop()
        {
            foreach (var server in this.servers)
            {
                server.Stop();
            }
            // Clearing lets a later Start build fresh listeners. Broadcast and discovery are
            // stopped whether or not any listener started.
            this.servers.Clear();
            this.broadcast.Stop();
            this.discovery.Stop();
        }

        /// <summary>
        /// A listener that fails to start is logged, and the others go on.
        /// </summary>
        private void Start(Func<IServer> create)
        {
            try
            {
                var server = create();
                // Handlers are attached before server.Start, so no accepted client or exception is
                // raised without a subscriber.
                server.ClientAccepted += this.OnClientAccepted;
                server.Exception += (s, ex) => logger.WarnException("Exception in " + s, ex);
                server.Start();
                // A server is added only after Start succeeds, so Stop never reaches a listener
                // that failed to start.
                this.servers.Add(server);
                logger.Info("Started " + server);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Could not start a listener", ex);
            }
        }

        /// <summary>
        /// An anonymous client (UDP) gets no connection of its own: its frames go to the
        /// connection named by their Session.
        /// </summary>
        private void OnClientAccepted(IServer server, IClient client)
        {
            if (client is IClientAnonymous)
            {
                client.FrameReceived += (c, frame) => this.OnAnonymousFrameReceived(frame);
                client.Start();
                return;
            }

            var connection = new Connection(Guid.NewGuid(), client);
            lock (this.connections)
            {
                // The indexer overwrites an existing key instead of throwing on a duplicate.
                this.connections[connection.ID.ToString()] = connection;
            }
            client.FrameReceived += (c, frame) => this.OnFrameReceived(connection, frame);
            // Removing the entry before End stops datagrams from being routed to a connection that
            // is ending.
            client.Disconnected += (c, reason) =>
            {
                lock (this.connections)
                {
                    this.connections.Remove(connection.ID.ToString());
                }
                connection.End();
            };
            // Begin runs before client.Start, so the connection is ready when the first frame
            // arrives.
            connection.Begin();
            client.Start();
        }

        /// <summary>
        /// The reply goes back as the client's answer; a reply that ends the connection stops the
        /// client once it is sent.
        /// </summary>
        private IFrame OnFrameReceived(Connection connection, IFrame frame)
        {
            var response = connection.OnReceived(frame.Packet);
            if (response == null)
            {
                return null;
            }
            if (response.End)
            {
                // The stop runs on a continuation after 500 ms, so this handler can still return
                // the final reply before the client is stopped.
                Task.Delay(500).ContinueWith(t => connection.Client.Stop(IDisconnectReason.Stopped));
            }
            return new IFrame { Packet = response.Packet, Encryption = response.Encrypt };
        }

        private IFrame OnAnonymousFrameReceived(IFrame frame)
        {
            Connection connection = null;
            lock (this.connections)
            {
                // TryGetValue throws on a null key, so a packet without Session skips the lookup
                // and is dropped below.
                if (frame.Packet.Session != null)
                {
                    this.connections.TryGetValue(frame.Packet.Session, out connection);
                }
            }
            if (connection == null)
            {
                logger.Info("Dropped a datagram for no known session: " + frame.Packet.Session);
                return null;
            }
            var reply = this.OnFrameReceived(connection, frame);
            if (reply != null)
            {
                // The reply goes out on the session's own client. Returning null means nothing is
                // sent back to the datagram sender.
                connection.Client.Send(reply);
            }
            return null;
        }
    }
}

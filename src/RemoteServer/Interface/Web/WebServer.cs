/*
 * Serves the packet protocol over HTTP. A raw TCP listener hands each connection to a WebSocket,
 * whose requests are parsed from JSON, routed to a WebClient by Session, and answered with the
 * client's reply as JSON. Sessions are recorded from replies, so a client can be reached by its
 * Session only after it has answered with one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility;
using RemoteServer.Objects.JSON;
using RemoteServer.Sockets.Raw;

namespace RemoteServer.Interface.Web
{
    /// <summary>
    /// The web listener: each HTTP request carries one packet as JSON and gets the reply as JSON.
    /// The requests of one client are joined by the Session its handshake gave out; a request with
    /// no known Session starts a new client.
    /// </summary>
    internal class WebServer : IServer
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private TcpServerEx server;
        private Dictionary<string, WebClient> clients = new Dictionary<string, WebClient>();

        public WebServer(string address, int port)
        {
            this.server = new TcpServerEx(address, port);
            this.server.ClientAccepted += this.OnRawClientAccepted;
            // Exceptions are raised again with this server as the sender, so listeners see the
            // WebServer rather than the TcpServerEx.
            this.server.Exception += (s, ex) => this.OnException(this, ex);
        }

        public override void Start()
        {
            this.server.Start();
        }

        public override void Stop()
        {
            this.server.Stop();
        }

        private void OnRawClientAccepted(TcpServerEx server, SocketEx socket)
        {
            var web = new WebSocket(socket);
            web.Received += this.OnRequest;
            // WebSocket raises Disconnected without checking for a handler.
            web.Disconnected += s => { };
            web.Start();
        }

        private WebResponse OnRequest(WebSocket socket, WebRequest request)
        {
            rPacket packet;
            try
            {
                packet = JsonObjects.FromJson<rPacket>(request.Body);
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not read request: " + request.Body, ex);
                // A body that is not valid JSON for an rPacket is answered with 400 and an empty
                // object, and no client is created.
                return new WebResponse("{}") { Code = "400", CodeName = "Bad Request" };
            }

            var client = this.GetClient(packet.Session, socket);
            var reply = client.HandleReceived(new IFrame { Packet = packet });
            if (reply == null || reply.Packet == null)
            {
                // A request with no reply still gets an empty JSON object, so the HTTP exchange
                // completes.
                return new WebResponse("{}");
            }
            if (reply.Packet.Session != null)
            {
                lock (this.clients)
                {
                    // The indexer overwrites, so one client may sit under several Sessions if its
                    // replies change it.
                    this.clients[reply.Packet.Session] = client;
                }
            }
            return new WebResponse(JsonObjects.ToJson(reply.Packet, true, false));
        }

        private WebClient GetClient(string session, WebSocket socket)
        {
            WebClient client;
            lock (this.clients)
            {
                if (session != null && this.clients.TryGetValue(session, out client))
                {
                    return client;
                }
            }
            client = new WebClient();
            // Each new client must authenticate. Any request with an unknown or missing Session
            // creates a new client.
            client.Auth = IClientAuth.Required;
            client.RemoteEndPoint = socket.Client.Socket.RemoteEndPoint;
            client.Disconnected += (c, reason) =>
            {
                lock (this.clients)
                {
                    // The keys are copied with ToList first, because removing from a Dictionary
                    // while enumerating it throws InvalidOperationException. Every Session mapped
                    // to the client is dropped.
                    foreach (var key in this.clients.Where(kv => kv.Value == c).Select(kv => kv.Key).ToList())
                    {
                        this.clients.Remove(key);
                    }
                }
            };
            // Raised before returning, so listeners see the client before it handles its first
            // packet.
            this.OnClientAccepted(this, client);
            return client;
        }

        public override string ToString()
        {
            return "WebServer";
        }
    }
}

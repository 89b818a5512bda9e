/*
 * Drives one client connection through handshake, authentication and then request dispatch,
 * answering with packets built from the enabled remotes and their layouts. Incoming packets enter
 * through OnReceived, which hands them to OnRequest. OnRequest routes by action and authentication
 * state to handlers that return a ConnectionResponse. OnReceived then stamps the reply's
 * addressing and encryption. Some handlers push packets through Send instead. The handlers share
 * per-connection state: the nonce, the authenticated and encryption flags, client capabilities,
 * handshake destination and a cached combined hash. Other actions go to lazily created Session
 * objects keyed by packet source.
 */
using RemoteServer.Remotes;
using RemoteServer.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using RemoteServer.Remotes.Mouse;
using System.Windows.Forms;
using RemoteServer.Objects;
using RemoteServer.Remotes.Volume;
using RemoteServer.Interface;
using System.Diagnostics;
using RemoteServer.Objects.JSON;
using RemoteServer.Remotes.Keyboard;
using RemoteServer.Objects.Hashing;
using RemoteServer.Updates;
using RemoteServer.Extensibility;
using Rapid = RemoteServer.Extensibility;

namespace RemoteServer
{
    /// <summary>
    /// Implements IRemoteHost, so remotes created in GetLayout get this connection as their Host
    /// and log through its Log methods.
    /// </summary>
    public class Connection : IRemoteHost
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Identifier given by the caller; returned as ID and sent to the client as the handshake
        /// Session.
        /// </summary>
        private Guid guid;
        /// <summary>
        /// Random per-connection value sent to the client in the handshake's Password field;
        /// authentication expects the SHA-256 of this nonce followed by the configured password.
        /// </summary>
        private string nonce;
        /// <summary>
        /// Set true only after a correct password while EnableEncryption is on; from then on it is
        /// copied onto every reply, sent frame and forwarded frame.
        /// </summary>
        private bool encrypt;
        /// <summary>
        /// Combined hash of the remotes list and all layouts, computed on the first Hash or Sync
        /// request and reused for the rest of the connection.
        /// </summary>
        private int? hash;
        /// <summary>
        /// The client's Source from a successful handshake, null after a version mismatch; Send
        /// uses it as the destination of pushed packets.
        /// </summary>
        private string destination;

        /// <summary>
        /// Refreshed on every receive, Send and Forward.
        /// </summary>
        public DateTime LastActivity { get; private set; }
        public IClient Client { get; private set; }
        public bool Authenticated { get; private set; }
        /// <summary>
        /// Keyed by packet Source, with "Unknown" for packets without one; filled by
        /// OnSessionRequest and emptied by End.
        /// </summary>
        public Dictionary<string, Session> Sessions { get; private set; }
        /// <summary>
        /// Null until an Authenticate packet arrives; OnAuthenticate then sets it, using empty
        /// capabilities when the client sends none.
        /// </summary>
        public rCapabilities ClientCapabilities { get; private set; }
        public rCapabilities ServerCapabilities { get; private set; }
        public Guid ID
        {
            get
            {
                return this.guid;
            }
        }

        /// <summary>
        /// Starts unauthenticated with a fresh nonce. Server capabilities advertise actions and
        /// grid, take Sync from the setting as it stands when the connection is created, and keep
        /// Fast off until an Update request changes it.
        /// </summary>
        public Connection(Guid guid, IClient client)
        {
            this.guid = guid;
            this.Client = client;
            this.Authenticated = false;
            this.LastActivity = DateTime.Now;
            this.Sessions = new Dictionary<string, Session>();
            this.nonce = Guid.NewGuid().ToString();

            this.ServerCapabilities = new rCapabilities();
            this.ServerCapabilities.Actions = true;
            this.ServerCapabilities.Grid = true;
            this.ServerCapabilities.Sync = MainSettings.Sync;
            this.ServerCapabilities.Fast = false;
        }



        public void Begin()
        {
            logger.Info("Connection started for client " + this.Client);
        }

        /// <summary>
        /// Ends each session before clearing the dictionary, so no session is dropped without its
        /// End call; a second End finds nothing to end.
        /// </summary>
        public void End()
        {
            logger.Info("Connection stopped for client " + this.Client);
            foreach (var session in Sessions)
            {
                session.Value.End();
            }
            Sessions.Clear();
        }

        /// <summary>
        /// Keep-alive packets are not traced. A null packet still refreshes LastActivity, but
        /// OnRequest returns null for it, so nothing is answered. Replies carry this server's
        /// identity, are addressed back to the incoming Source, and mark their own Action as the
        /// Response. The encryption flag is read after OnRequest, so the Authenticate reply that
        /// turns encryption on is itself marked encrypted.
        /// </summary>
        public ConnectionResponse OnReceived(rPacket packet)
        {
            LastActivity = DateTime.Now;

            if (packet != null)
            {
                if (!packet.KeepAlive.HasValue)
                {
                    logger.Trace("From {0}: {1}", Client, this.GetPacketJson(packet));
                }
            }

            ConnectionResponse response = OnRequest(packet);

            if (response != null && response.Packet != null)
            {
                response.Packet.Source = MainSettings.Identity;
                response.Packet.Destination = packet.Source;
                response.Packet.Response = response.Packet.Action;
                response.Encrypt = this.encrypt;
                logger.Trace("To {0}: {1}", Client, this.GetPacketJson(response.Packet));
                return response;
            }

            return null;
        }


        /// <summary>
        /// Once authenticated, the fixed actions go to their handlers, a repeated Handshake or
        /// Authenticate stops the client, and any other action is a session request. Before
        /// authentication, a partially authenticated client goes straight to sessions. Otherwise
        /// only Handshake and Authenticate are accepted, and anything else stops the client with no
        /// reply. Packets without an action are ignored.
        /// </summary>
        private ConnectionResponse OnRequest(rPacket packet)
        {
            if (packet == null)
            {
                return null;
            }

            if (!packet.Action.HasValue)
            {
                return null;
            }

            ConnectionResponse response = null;

            int action = packet.Action.Value;

            if (this.Authenticated)
            {
                switch (action)
                {
                    case PacketAction.Hash:
                        response = OnHashRequest(packet);
                        break;

                    case PacketAction.Sync:
                        response = OnSyncRequest(packet);
                        break;

                    case PacketAction.Remotes:
                        response = OnRemotesRequest(packet);
                        break;

                    case PacketAction.Layout:
                        response = OnLayoutRequest(packet);
                        break;

                    case PacketAction.Update:
                        response = OnUpdateRequest(packet);
                        break;

                    case PacketAction.Handshake:
                        logger.Info("Unexpected handshake request");
                        Client.Stop(IDisconnectReason.Stopped);
                        break;

                    case PacketAction.Authenticate:
                        Client.Stop(IDisconnectReason.Stopped);
                        logger.Info("Unexpected authenticate request");
                        break;

                    default:
                        response = OnSessionRequest(packet);
                        break;
                }
            }
            else
            {
                //if authenticated partially, we allow bypassing the pass auth
                if (Client.Auth == IClientAuth.Partial)
                {
                    response = OnSessionRequest(packet);
                }
                else
                {
                    switch (action)
                    {
                        case PacketAction.Handshake:
                            response = OnHandshake(packet);
                            break;

                        case PacketAction.Authenticate:
                            response = OnAuthenticate(packet);
                            break;

                        default:
                            logger.Info("Connection not authenticated yet");
                            Client.Stop(IDisconnectReason.Stopped);
                            break;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Reachable only after authentication, when OnAuthenticate has already set
        /// ClientCapabilities. Applies a requested Fast value to both capability sets and pushes
        /// the client capabilities back through Send. It returns null so OnReceived sends no second
        /// reply.
        /// </summary>
        private ConnectionResponse OnUpdateRequest(rPacket packet)
        {
            if (packet.Capabilities != null && packet.Capabilities.Fast.HasValue)
            {
                bool fast = packet.Capabilities.Fast.Value;
                this.ServerCapabilities.Fast = fast;
                this.ClientCapabilities.Fast = fast;
                this.LogInfo("Updating Fast: " + fast);
            }

            rPacket ret = new rPacket();
            ret.Action = PacketAction.Update;
            ret.Response = PacketAction.Update;
            ret.Capabilities = this.ClientCapabilities;

            this.Send(ret);

            return null;
        }

        /// <summary>
        /// Creates a session on first use and begins it before handing over the packet; later
        /// packets from the same Source reuse it. Example: packets from X and then Y create two
        /// sessions, and a third packet from X goes to the existing X session.
        /// </summary>
        private ConnectionResponse OnSessionRequest(rPacket packet)
        {
            string session = "Unknown";
            if (packet.Source != null)
            {
                session = packet.Source;
            }

            if (!Sessions.ContainsKey(session))
            {
                logger.Info("Creating session for: " + session);
                Sessions[session] = new Session(this, session);
                Sessions[session].Begin();
            }

            return Sessions[session].OnRequest(packet);
        }

        /// <summary>
        /// The version must equal Version.HandshakeCode. Both replies carry the nonce as Password
        /// and the connection ID as Session, so the client receives the nonce needed to
        /// authenticate. A mismatch answers Version 0 with End set and clears the destination. A
        /// match answers Version 1 with the server capabilities and records the client Source as
        /// destination.
        /// </summary>
        private ConnectionResponse OnHandshake(rPacket packet)
        {
            if (!packet.Version.HasValue || packet.Version.Value != Version.HandshakeCode)
            {
                logger.Info("Version mismatch for " + Client);
                this.destination = null;
                return new ConnectionResponse()
                {
                    End = true,
                    Packet = new rPacket()
                    {
                        Action = PacketAction.Handshake,
                        Version = 0,
                        Password = nonce,
                        Session = this.guid.ToString()
                    }
                };
            }

            logger.Info("Handshake OK for " + Client);
            this.destination = packet.Source;
            return new ConnectionResponse()
            {
                Packet = new rPacket()
                {
                    Action = PacketAction.Handshake,
                    Version = 1,
                    Password = nonce,
                    Session = this.guid.ToString(),
                    Capabilities = this.ServerCapabilities
                }
            };
        }

        /// <summary>
        /// Records client capabilities first, so they exist even when authentication fails. With
        /// passwords off, any Authenticate succeeds with AuthType.OK. With passwords on, the client
        /// must send SHA-256 of nonce plus password, and digests differing only in letter case
        /// still match. A missing or wrong password answers Failed with End set. Encryption can
        /// only be switched on along the password path.
        /// </summary>
        private ConnectionResponse OnAuthenticate(rPacket packet)
        {
            ConnectionResponse response = null;

            this.ClientCapabilities = packet.Capabilities ?? new rCapabilities();

            if (!MainSettings.EnablePassword)
            {
                Authenticated = true;
                response = new ConnectionResponse()
                {
                    Packet = new rPacket()
                    {
                        Action = PacketAction.Authenticate,
                        Security = AuthType.OK
                    }
                };
            }
            else
            {
                string hash = Cryptography.GetSHA256(nonce + MainSettings.Password);
                if (packet.Password != null && string.Compare(packet.Password, hash, true) == 0)
                {
                    Authenticated = true;

                    if (MainSettings.EnableEncryption)
                    {
                        this.encrypt = true;
                        response = new ConnectionResponse()
                        {
                            Packet = new rPacket()
                            {
                                Action = PacketAction.Authenticate,
                                Security = AuthType.Encrypt
                            }
                        };
                    }
                    else
                    {
                        response = new ConnectionResponse()
                        {
                            Packet = new rPacket()
                            {
                                Action = PacketAction.Authenticate,
                                Security = AuthType.OK
                            }
                        };
                    }
                }
                else
                {
                    Authenticated = false;
                    response = new ConnectionResponse()
                    {
                        End = true,
                        Packet = new rPacket()
                        {
                            Action = PacketAction.Authenticate,
                            Security = AuthType.Failed
                        }
                    };
                }
            }


            // Success runs HandleAuthenticated, which only logs a warning when the client is in
            // compatibility mode.
            if (Authenticated)
            {
                logger.Info("Authentication succeeded for " + Client);
                HandleAuthenticated();
            }
            else
            {
                logger.Info("Authentication failed for " + Client);

            }
            return response;
        }

        /// <summary>
        /// The client's previous remotes hash, when sent, lets GetRemotesResponse leave out an
        /// unchanged list.
        /// </summary>
        private ConnectionResponse OnRemotesRequest(rPacket packet)
        {
            logger.Info("Remotes requested");
            int? hash = null;

            if (packet.Remotes != null)
            {
                hash = packet.Remotes.Hash;
            }

            return new ConnectionResponse()
            {
                Packet = this.GetRemotesResponse(hash)
            };
        }

        /// <summary>
        /// The client's previous layout hash, when sent, lets GetLayoutResponse leave out an
        /// unchanged layout.
        /// </summary>
        private ConnectionResponse OnLayoutRequest(rPacket packet)
        {
            logger.Info("Layout requested (" + packet.ID + ")");

            string id = packet.ID;
            int? hash = null;

            if (packet.Layout != null)
            {
                hash = packet.Layout.Hash;
            }

            return new ConnectionResponse()
            {
                Packet = GetLayoutResponse(id, hash)
            };
        }

        private ConnectionResponse OnSyncRequest(rPacket packet)
        {
            logger.Info("Sync requetsed");
            return new ConnectionResponse()
            {
                Packet = GetSyncResponse(packet)
            };
        }

        private ConnectionResponse OnHashRequest(rPacket packet)
        {
            logger.Info("Hash requested");
            return new ConnectionResponse()
            {
                Packet = GetHashResponse()
            };
        }

        /// <summary>
        /// Merges the remotes-list hash with each non-null layout hash, in the name order of
        /// GetRemoteInfos, so the same enabled remotes always merge in the same order. Remotes
        /// whose layout cannot be produced are skipped. The result is cached, so later changes to
        /// remotes or layouts within this connection do not alter it.
        /// </summary>
        private rPacket GetHashResponse()
        {
            rPacket ret = new rPacket();
            ret.Action = PacketAction.Hash;

            if (!this.hash.HasValue)
            {
                List<int> hashItems = new List<int>();
                hashItems.Add(HasherFast.Hash(GetRemotes()));


                foreach (var remote in GetRemoteInfos())
                {
                    var layout = this.GetLayout(remote.ID);

                    if (layout != null)
                    {
                        hashItems.Add(HasherFast.Hash(layout));
                    }
                }

                this.hash = HasherFast.Merge(hashItems);
            }

            ret.Hash = this.hash;

            return ret;
        }

        /// <summary>
        /// Bundles the combined hash, the remotes list when its hash differs from the client's, and
        /// the ID and hash of each layout the client lacks or holds with another hash; layout
        /// bodies are not included. Example: the client sends A=5 and B=7, the server computes A=5,
        /// B=9 and C=3, so the reply lists B with 9 and C with 3.
        /// </summary>
        private rPacket GetSyncResponse(rPacket packet)
        {
            rPacket ret = new rPacket();
            ret.Action = PacketAction.Sync;

            ret.Hash = GetHashResponse().Hash;

            int? remotesHash = null;
            if (packet.Remotes != null)
            {
                remotesHash = packet.Remotes.Hash;
            }
            ret.Remotes = GetRemotesResponse(remotesHash).Remotes;


            var dict = new Dictionary<string, int?>();

            if (packet.Layouts != null)
            {
                foreach (var layout in packet.Layouts)
                {
                    // Dictionary.Add throws ArgumentException when the request repeats a layout
                    // ID.
                    dict.Add(layout.ID, layout.Hash);
                }
            }

            ret.Layouts = new List<rLayout>();

            foreach (var remote in GetRemoteInfos())
            {
                var layout = this.GetLayout(remote.ID);

                if (layout != null)
                {
                    var layoutHash = HasherFast.Hash(layout);

                    if (dict.ContainsKey(remote.ID))
                    {
                        // A client entry with a null hash never equals the computed int, so that
                        // layout is listed.
                        if (dict[remote.ID] == layoutHash)
                        {
                            continue;
                        }
                    }

                    ret.Layouts.Add(new rLayout()
                    {
                        ID = remote.ID,
                        Hash = layoutHash
                    });
                }
            }

            return ret;
        }

        /// <summary>
        /// Leaves Remotes null when the client's hash equals the current one, which signals that
        /// the list is unchanged; without a client hash the full list is always sent.
        /// </summary>
        private rPacket GetRemotesResponse(int? hash)
        {
            rPacket packet = new rPacket();
            packet.Action = PacketAction.Remotes;

            var remotes = GetRemotes();
            int newHash = HasherFast.Hash(remotes);

            if (!hash.HasValue || hash.Value != newHash)
            {
                logger.Info("Sending new remotes");
                packet.Remotes = new Extensibility.rRemotes();
                packet.Remotes.Hash = newHash;
                packet.Remotes.Remotes = remotes.ToArray();
            }
            else
            {
                logger.Info("Remotes are up-to-date");
            }

            return packet;
        }

        /// <summary>
        /// ID and Hash are cleared before hashing, so the hash covers only the layout content; both
        /// are then restored on the layout being sent. Layout stays null both when the client's
        /// hash matches and when no layout is available for the ID.
        /// </summary>
        private rPacket GetLayoutResponse(string id, int? hash)
        {
            rPacket ret = new rPacket();
            ret.Action = PacketAction.Layout;
            ret.ID = id;


            var layout = this.GetLayout(id);
            if (layout != null)
            {
                layout.Hash = null;
                layout.ID = null;
                int newHash = HasherFast.Hash(layout);

                if (!hash.HasValue || hash.Value != newHash)
                {
                    ret.Layout = layout;
                    ret.Layout.ID = id;
                    ret.Layout.Hash = newHash;
                }
            }

            return ret;
        }

        /// <summary>
        /// Pushes a packet outside the request/reply flow. It stamps identity, the handshake
        /// destination and Response = Action, as OnReceived does for replies; a null packet is
        /// still framed and sent unstamped.
        /// </summary>
        public void Send(rPacket packet)
        {
            if (packet != null && !packet.KeepAlive.HasValue)
            {
                logger.Trace("To {0}: {1}", Client, this.GetPacketJson(packet));
            }

            if (packet != null)
            {
                packet.Source = MainSettings.Identity;
                packet.Destination = this.destination;
                packet.Response = packet.Action;
            }

            LastActivity = DateTime.Now;
            this.Client.Send(
                new IFrame()
                {
                    Packet = packet,
                    Encryption = this.encrypt,
                });
        }

        /// <summary>
        /// Unlike Send, leaves the packet's addressing and Response untouched and skips tracing,
        /// applying only the encryption flag.
        /// </summary>
        public void Forward(rPacket packet)
        {
            LastActivity = DateTime.Now;
            this.Client.Send(
                new IFrame()
                {
                    Packet = packet,
                    Encryption = this.encrypt,
                });
        }

        private void HandleAuthenticated()
        {
            if (this.IsCompatability)
            {
                logger.Warn("Compatibility mode is active. Some features or remotes may not be available. Please update your app to the latest version.");
            }
        }

        /// <summary>
        /// Resolves the ID through Providers.Remotes.Find, creates a fresh remote, attaches this
        /// connection as Host and asks it for a layout. Failures in creating the remote or building
        /// the layout are logged and yield null, so callers treat them like remotes without a
        /// layout.
        /// </summary>
        private rLayout GetLayout(string id)
        {
            id = Providers.Remotes.Find(id);

            IRemote remote = null;
            try
            {
                remote = Providers.Remotes.Create(id);
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not create remote: " + id, ex);
            }


            if (remote != null)
            {
                remote.ID = id;
                remote.Host = this;
            }

            rLayout layout = null;
            try
            {
                if (remote != null)
                {
                    layout = remote.GetLayout();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not get layout for remote: " + id, ex);
            }

            return layout;
        }

        /// <summary>
        /// Describes each enabled remote in name order, tagging it with this server's Identity as
        /// Source; callers hash this list, so its order must stay stable.
        /// </summary>
        private List<rRemote> GetRemotes()
        {
            var remotes = new List<rRemote>();

            foreach (var r in GetRemoteInfos())
            {
                remotes.Add(new rRemote()
                {
                    ID = r.ID,
                    Name = r.Attribute.Name,
                    Description = r.Attribute.Description,
                    Author = r.Attribute.Author,
                    Icon = r.Icon,
                    Guid = r.Guid,
                    Hidden = r.Attribute.Hidden,
                    FriendlyName= r.Attribute.FriendlyName,
                    Source = MainSettings.Identity
                });
            }

            return remotes;
        }

        /// <summary>
        /// Keeps only enabled remotes, ordered by Attribute.Name. OrderBy is a stable sort, so
        /// equal names keep provider order. Both the remotes hash and the combined hash depend on
        /// this order.
        /// </summary>
        private List<Remote> GetRemoteInfos()
        {
            var remotes = Providers.Remotes.Where(r => r.Enabled).ToList();
            remotes = remotes.OrderBy(e => e.Attribute.Name).ToList();
            return remotes;
        }

        #region Util Methods

        /// <summary>
        /// False only when the client reported Actions true and Grid true. Examples: Actions true
        /// with Grid false gives true; Actions true with Grid missing gives true; before
        /// authentication ClientCapabilities is null, giving true.
        /// </summary>
        public bool IsCompatability
        {
            get
            {
                if (this.ClientCapabilities != null && this.ClientCapabilities.Actions.HasValue &&
                    this.ClientCapabilities.Actions.Value && this.ClientCapabilities.Grid.HasValue)
                {
                    return !this.ClientCapabilities.Grid.Value;
                }
                return true;
            }
        }

        /// <summary>
        /// True only when Grid is present and true; unlike IsCompatability it ignores Actions.
        /// </summary>
        public bool SupportsGrid
        {
            get
            {
                return this.ClientCapabilities != null && this.ClientCapabilities.Grid.HasValue && this.ClientCapabilities.Grid.Value;
            }
        }

        /// <summary>
        /// Used for trace logging; yields "&lt;null&gt;" both for a null packet and when
        /// serialization throws, so a failed conversion never escapes into the caller.
        /// </summary>
        string GetPacketJson(rPacket packet)
        {
            try
            {
                if (packet != null)
                {
                    return JsonObjects.ToJson(packet);
                }
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not get packet json", ex);
            }

            return "<null>";
        }

        #endregion

        #region IRemoteHost Methods
        public override string ToString()
        {
            return Client.ToString();
        }

        public object RunAction(IRemote remote, rAction action)
        {
            return null;

        }

        public void LogInfo(string s)
        {
            logger.Info(s);
        }

        /// <summary>
        /// Uses the exception overload only when an exception is given.
        /// </summary>
        public void LogWarning(string s, Exception ex)
        {
            if (ex != null)
            {
                logger.WarnException(s, ex);
            }
            else
            {
                logger.Warn(s);
            }
        }

        /// <summary>
        /// Same choice as LogWarning, at error level.
        /// </summary>
        public void LogCritical(string s, Exception ex)
        {
            if (ex != null)
            {
                logger.ErrorException(s, ex);
            }
            else
            {
                logger.Error(s);
            }
        }

        #endregion
    }


    /// <summary>
    /// End is set on a handshake version mismatch and on failed authentication; Encrypt is filled
    /// by OnReceived from the connection's flag.
    /// </summary>
    public class ConnectionResponse
    {
        public rPacket Packet { get; set; }
        public bool End { get; set; }
        public bool Encrypt { get; set; }
    }
}

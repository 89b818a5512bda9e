/*
 * Tracks the remotes one client has opened and routes that client's packets to them. OnRequest
 * dispatches on the packet action: Open makes a remote active and starts a background thread that
 * polls it, Close deactivates it, State pushes its layout, and Action runs a named action through
 * RunAction. Remotes are created lazily per session and subscribed to StateChanged, so every
 * layout change they raise goes straight back to the client over the connection. End must be
 * called when the client leaves, to stop polling and unhook those handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RemoteServer.Extensibility;

namespace RemoteServer
{
    /// <summary>
    /// The remotes a client has open: it opens and leaves them, runs their actions, polls the
    /// active one and pushes their state to the client. It is the host of those remotes.
    /// </summary>
    public class Session : IRemoteHost
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private Connection connection;
        private string id;
        /// <summary>
        /// Keys compare case-insensitively, so ids that differ only in case share one instance.
        /// </summary>
        private Dictionary<string, IRemote> remotes = new Dictionary<string, IRemote>(StringComparer.OrdinalIgnoreCase);
        private IRemote active;

        public Session(Connection connection, string id)
        {
            this.connection = connection;
            this.id = id;
        }

        public void Begin()
        {
            logger.Info("Session started: " + this.id);
        }

        public void End()
        {
            // Deactivating first ends the poller and lets the active remote run OnDeactivated
            // before its handlers are removed.
            this.Deactivate();
            foreach (var remote in this.remotes.Values)
            {
                // Unhooked so that a remote raising StateChanged later no longer sends on this
                // connection.
                remote.StateChanged -= this.OnStateChanged;
            }
            this.remotes.Clear();
            logger.Info("Session ended: " + this.id);
        }

        public ConnectionResponse OnRequest(rPacket packet)
        {
            switch (packet.Action.Value)
            {
                case PacketAction.Open:
                    this.Activate(this.GetRemote(packet.ID));
                    break;

                case PacketAction.Close:
                    this.Deactivate();
                    break;

                case PacketAction.State:
                    // The client fetches the open remote's state (a keyboard's Caps Lock, after a
                    // tab switch).
                    var active = this.active;
                    if (active != null)
                    {
                        this.Try(active, "GetState", () => this.OnStateChanged(active, active.GetState() ?? new rLayout()));
                    }
                    break;

                case PacketAction.Action:
                    // An explicit ID picks that remote, creating it if needed. Without an ID the
                    // action goes to the active remote.
                    var remote = packet.ID != null ? this.GetRemote(packet.ID) : this.active;
                    if (packet.Run == null || remote == null)
                    {
                        logger.Warn("Action without a remote or a name: " + packet.ID);
                        break;
                    }
                    this.RunAction(remote, packet.Run);
                    break;

                default:
                    logger.Warn("Unknown packet action: " + packet.Action);
                    break;
            }
            // Every request works through side effects and sends, so no response is ever returned
            // here.
            return null;
        }

        /// <summary>
        /// The session's instance of a remote, made on first use (null when there is no such
        /// remote).
        /// </summary>
        private IRemote GetRemote(string id)
        {
            if (id == null)
            {
                return null;
            }
            // The id that Find returns is the dictionary key and the ID stored on the remote.
            id = Providers.Remotes.Find(id);
            IRemote remote;
            if (!this.remotes.TryGetValue(id, out remote))
            {
                remote = Providers.Remotes.Create(id);
                if (remote == null)
                {
                    logger.Warn("Unknown remote: " + id);
                    return null;
                }
                remote.ID = id;
                remote.StateChanged += this.OnStateChanged;
                this.remotes[id] = remote;
            }
            // Host is set on every lookup, not only when the remote is created.
            remote.Host = this;
            return remote;
        }

        private void Activate(IRemote remote)
        {
            // Reopening the active remote does nothing, so it gets neither a second OnActivated
            // nor a second poller.
            if (remote == null || remote == this.active)
            {
                return;
            }
            this.Deactivate();
            this.active = remote;
            this.Try(remote, "OnActivated", remote.OnActivated);

            var poller = new Thread(() =>
            {
                // The thread exits at its next check once active points elsewhere, within about
                // one 100 ms sleep. An exception from OnPollStatus is only logged, and polling
                // goes on.
                while (this.active == remote)
                {
                    this.Try(remote, "OnPollStatus", remote.OnPollStatus);
                    Thread.Sleep(100);
                }
            });
            poller.IsBackground = true;
            poller.Start();
        }

        private void Deactivate()
        {
            var remote = this.active;
            if (remote != null)
            {
                // Cleared before OnDeactivated so the poller stops even if that call throws or
                // takes a long time.
                this.active = null;
                this.Try(remote, "OnDeactivated", remote.OnDeactivated);
            }
        }

        /// <summary>
        /// Keeps a failing remote callback from escaping into request handling or the poller; the
        /// failure is only logged.
        /// </summary>
        private void Try(IRemote remote, string what, Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                logger.WarnException(what + " failed in remote " + remote.ID, ex);
            }
        }

        private void OnStateChanged(IRemote remote, rLayout layout)
        {
            this.connection.Send(new rPacket { Action = PacketAction.State, ID = remote.ID, Layout = layout });
        }

        /// <summary>
        /// Runs an action on its target remote (the caller when there is none); an action named
        /// "@..." is the client's to do and is handed to it.
        /// </summary>
        public object RunAction(IRemote remote, rAction action)
        {
            if (action == null || string.IsNullOrEmpty(action.Name))
            {
                return null;
            }
            // The action is forwarded under the calling remote's ID and never runs on the server.
            if (action.Name.StartsWith("@"))
            {
                this.connection.Send(new rPacket { Action = PacketAction.Action, ID = remote.ID, Run = action });
                return null;
            }

            // A Target names another remote, which is looked up or created like any other. An
            // unknown target makes the call return null.
            var target = action.Target == null ? remote : this.GetRemote(action.Target);
            if (target == null)
            {
                return null;
            }
            target.Host = this;
            try
            {
                // Missing extras become rExtras.Empty, so remotes never receive null. Any
                // exception is logged and the call returns null.
                return target.OnAction(action.Name, action.Extras ?? rExtras.Empty);
            }
            catch (Exception ex)
            {
                logger.WarnException("Action '" + action.Name + "' failed in remote " + target.ID, ex);
                return null;
            }
        }

        public void LogInfo(string s)
        {
            this.connection.LogInfo(s);
        }

        public void LogWarning(string s, Exception ex)
        {
            this.connection.LogWarning(s, ex);
        }

        public void LogCritical(string s, Exception ex)
        {
            this.connection.LogCritical(s, ex);
        }
    }
}

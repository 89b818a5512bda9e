/*
 * Listens for TCP connections on one IPv4 address and port, and hands each accepted socket,
 * wrapped in SocketEx, to OnClientAccepted. Start binds the listener and begins an accept loop in
 * which each finished accept queues the new socket to the thread pool and at once posts the next
 * accept. The active flag gates every step, so after Stop closes the listener, pending callbacks
 * return without doing any work. A failure anywhere in the loop stops the whole server and reports
 * it through OnException.
 */
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RemoteServer.Sockets.Raw
{
    internal class TcpServerEx : ServerEx<TcpServerEx>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private Socket listener;
        private IPAddress address;
        private int port;

        public Socket Listener
        {
            get
            {
                return listener;
            }
        }

        public IPAddress Address
        {
            get
            {
                return address;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
        }

        /// <summary>
        /// Parses a textual address; a malformed one throws from IPAddress.Parse before the server
        /// exists.
        /// </summary>
        public TcpServerEx(string address, int port)
            : this(IPAddress.Parse(address), port)
        {
        }

        public TcpServerEx(IPAddress address, int port)
        {
            this.address = address;
            this.port = port;
            active = false;
        }

        /// <summary>
        /// Calling Start while active does nothing. On failure the server stays inactive and only
        /// logs the error, so the caller sees no exception.
        /// </summary>
        public override void Start()
        {
            if (active)
            {
                return;
            }
            try
            {
                // An InterNetwork socket can bind only IPv4 addresses; an IPv6 address fails at
                // Bind and is logged below.
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.NoDelay = true;
                // Set before Bind because the option affects binding.
                listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                listener.Bind(new IPEndPoint(address, port));
                // Allows a backlog of 100 pending connections. Active is set only after Listen
                // succeeds, so a failed Start leaves the server stopped.
                listener.Listen(100);
                active = true;
            }
            catch (SocketException ex)
            {
                SocketError code = ex.SocketErrorCode;
                if (code == SocketError.AddressAlreadyInUse)
                {
                    logger.WarnException("TCP address is already in use. Consider changing TCP port in the server connection settings.", ex);
                }
                else
                {
                    logger.ErrorException("Could not start TCP listener", ex);
                }
                // Frees the partly set-up listener before returning.
                listener.Close();
                return;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Could not start TCP listener", ex);
                return;
            }
            BeginAccept();
        }

        /// <summary>
        /// Only closes the listener; connections already accepted are separate SocketEx instances
        /// and stay open.
        /// </summary>
        public override void Stop()
        {
            if (!active)
            {
                return;
            }
            active = false;
            try
            {
                if (listener != null)
                {
                    listener.Close();
                }
            }
            catch (Exception ex)
            {
                logger.TraceException("Exception while stopping TCP listener", ex);
            }
        }

        private void BeginAccept()
        {
            if (!active)
            {
                return;
            }
            try
            {
                // The listener is passed as the asynchronous state, so EndAccept completes the
                // accept on the same socket.
                listener.BeginAccept(EndAccept, listener);
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not begin accept TCP client", ex);
                Stop();
                OnException(this, ex);
            }
        }

        private void EndAccept(IAsyncResult ar)
        {
            if (!active)
            {
                return;
            }
            try
            {
                Socket socket = (Socket)ar.AsyncState;
                Socket client = socket.EndAccept(ar);
                // Queuing the socket and posting the next accept at once means that wrapping one
                // client never delays accepting the next.
                ThreadPool.QueueUserWorkItem(HandleAccept, client);
                BeginAccept();
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not accept TCP client", ex);
                Stop();
                OnException(this, ex);
            }
        }

        /// <summary>
        /// Checks active again, because Stop may have run while the item waited in the queue; in
        /// that case the socket is not passed on.
        /// </summary>
        private void HandleAccept(Object state)
        {
            if (!active)
            {
                return;
            }
            try
            {
                Socket client = (Socket)state;
                SocketEx socketEx = new SocketEx(client);
                OnClientAccepted(this, socketEx);
            }
            catch(Exception ex)
            {
                logger.WarnException("Could not accept TCP client", ex);
                Stop();
                OnException(this, ex);
            }
        }
    }
}

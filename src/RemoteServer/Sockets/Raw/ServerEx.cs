/*
 * Base for raw listeners: subclasses keep active up to date and raise the two events, which are
 * typed by T so that handlers receive the concrete server.
 */
using System;

namespace RemoteServer.Sockets.Raw
{
    /// <summary>
    /// A raw listener that hands each accepted socket on as a SocketEx.
    /// </summary>
    internal abstract class ServerEx<T> where T : ServerEx<T>
    {
        protected bool active;

        public event Action<T, SocketEx> ClientAccepted;
        public event Action<T, Exception> Exception;

        public abstract void Start();
        public abstract void Stop();

        protected void OnClientAccepted(T server, SocketEx client)
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot lead to a null invocation.
            var handler = this.ClientAccepted;
            if (handler != null)
            {
                handler(server, client);
            }
        }

        protected void OnException(T server, Exception ex)
        {
            var handler = this.Exception;
            if (handler != null)
            {
                handler(server, ex);
            }
        }
    }
}

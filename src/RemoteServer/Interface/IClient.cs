using System;
using System.Net;

namespace RemoteServer.Interface
{
    /// <summary>
    /// A client of one of the listeners: it receives frames and hands each to FrameReceived,
    /// whose result (if any) is the reply.
    /// </summary>
    public abstract class IClient
    {
        public event Func<IClient, IFrame, IFrame> FrameReceived;
        public event Action<IClient, IDisconnectReason> Disconnected;

        public IClientAuth Auth { get; set; }
        public EndPoint RemoteEndPoint { get; set; }

        public abstract void Start();
        public abstract void Stop(IDisconnectReason reason);
        public abstract void Send(IFrame frame);

        protected IFrame OnFrameReceived(IClient client, IFrame frame)
        {
            var handler = this.FrameReceived;
            return handler != null ? handler(client, frame) : null;
        }

        protected void OnDisconnected(IClient client, IDisconnectReason reason)
        {
            var handler = this.Disconnected;
            if (handler != null)
            {
                handler(client, reason);
            }
        }

        public override string ToString()
        {
            return this.GetType().Name + " " + this.RemoteEndPoint;
        }
    }

    /// <summary>
    /// A client that stands for many senders at once (one UDP socket).
    /// </summary>
    public interface IClientAnonymous
    {
    }

    /// <summary>
    /// A listener that accepts clients.
    /// </summary>
    public abstract class IServer
    {
        public event Action<IServer, IClient> ClientAccepted;
        public event Action<IServer, Exception> Exception;

        public abstract void Start();
        public abstract void Stop();

        protected void OnClientAccepted(IServer server, IClient client)
        {
            var handler = this.ClientAccepted;
            if (handler != null)
            {
                handler(server, client);
            }
        }

        protected void OnException(IServer server, Exception ex)
        {
            var handler = this.Exception;
            if (handler != null)
            {
                handler(server, ex);
            }
        }
    }
}

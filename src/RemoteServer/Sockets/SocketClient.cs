/*
 * Wraps one connected SocketEx as a client that speaks length-prefixed frames. Outgoing frames are
 * serialized by SocketUtility and given a 4-byte length by the framer before sending. Incoming
 * bytes go into the framer, and each complete frame is turned back into a packet and passed to
 * OnFrameReceived. Any frame that handler returns is sent back on the same socket.
 */
using NLog;
using RemoteServer.Sockets.Raw;
using System.Net.Sockets;
using Interface = RemoteServer.Interface;
namespace RemoteServer.Sockets
{
    class SocketClient : Interface.IClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private SocketEx client;
        /// <summary>
        /// Owned by this client alone; it keeps partial frames between receives.
        /// </summary>
        private SocketLengthPrefixedFrameBuffer framer;

        public SocketClient(Socket socket) : this(new SocketEx(socket)) { }

        public SocketClient(SocketEx client)
        {
            this.framer = new SocketLengthPrefixedFrameBuffer();
            this.client = client;
            this.client.Received += this.OnRawReceived;
            this.client.Disconnected += this.OnRawDisconnected;
        }

        public override void Start()
        {
            this.client.Start();
        }

        public override void Stop(Interface.IDisconnectReason reason)
        {
            this.client.Stop(reason);
        }

        public override void Send(Interface.IFrame frame)
        {
            var data = SocketUtility.PacketToBytes(frame.Packet, frame.Encryption);
            if (data != null)
            {
                this.client.Send(this.framer.GetFrameBytes(data));
            }
            else
            {
                logger.Warn("Could not send frame");
            }
        }

        private void OnRawReceived(SocketEx client, byte[] data)
        {
            // One receive may carry part of a frame or several frames; the framer returns only
            // complete ones and keeps the rest.
            this.framer.Add(data);

            foreach (SocketFrame socketFrame in this.framer.GetFrames())
            {
                var packet = SocketUtility.BytesToPacket(socketFrame.Message);

                if (packet != null)
                {
                    // Encryption is left false on received frames.
                    var frame = new Interface.IFrame
                    {
                        Length = socketFrame.Length,
                        Packet = packet
                    };

                    frame = this.OnFrameReceived(this, frame);
                    if (frame != null)
                    {
                        this.Send(frame);
                    }
                }
                else
                {
                    logger.Warn("Could not receive frame");
                }
            }
        }

        private void OnRawDisconnected(SocketEx client, Interface.IDisconnectReason reason)
        {
            this.OnDisconnected(this, reason);
        }
    }
}

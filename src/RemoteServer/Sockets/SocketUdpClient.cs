/*
 * Serves every sender on one UdpClient as a single client, treating each datagram as one
 * length-prefixed frame. Start sets the active flag and arms a receive. Each completed receive
 * hands the datagram to a thread-pool work item and arms the next receive, so the loop runs until
 * Stop. The work item skips the 4-byte prefix, deserializes the rest, passes it to OnFrameReceived
 * and sends any returned frame back to that datagram's sender. A failure at any step is logged and
 * calls Stop with the Exception reason, which closes the socket and raises Disconnected.
 */
using NLog;
using RemoteServer.Interface;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RemoteServer.Sockets
{
    class SocketUdpClient : IClient, IClientAnonymous
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private UdpClient client;
        /// <summary>
        /// Used only to add the length prefix to outgoing data; received datagrams do not pass
        /// through it.
        /// </summary>
        private SocketLengthPrefixedFrameBuffer framer;
        /// <summary>
        /// Checked by every step, so callbacks that complete after Stop do nothing.
        /// </summary>
        private bool active;

        public SocketUdpClient(UdpClient client)
        {
            this.client = client;
            this.framer = new SocketLengthPrefixedFrameBuffer();
        }

        public override void Start()
        {
            // A second Start while active does nothing, so only one receive loop runs.
            if (!this.active)
            {
                this.active = true;
                this.BeginReceive();
            }
        }

        public override void Stop(IDisconnectReason reason)
        {
            if (this.active)
            {
                try
                {
                    // Cleared before Close, so receive and send callbacks completed by the close
                    // see an inactive client and do not call Stop again.
                    this.active = false;
                    if (this.client != null)
                    {
                        this.client.Close();
                        this.OnDisconnected(this, reason);
                    }
                }
                catch (Exception ex)
                {
                    logger.WarnException("Exception while stopping UDP client", ex);
                }
            }
        }

        public override void Send(IFrame frame)
        {
            this.Send(frame, null);
        }

        private void Send(IFrame frame, IPEndPoint endpoint)
        {
            // An inactive client drops the frame without logging.
            if (this.active)
            {
                var data = SocketUtility.PacketToBytes(frame.Packet, frame.Encryption);
                if (data != null)
                {
                    this.BeginSend(this.framer.GetFrameBytes(data), endpoint);
                }
                else
                {
                    logger.Warn("Could not send frame");
                }
            }
        }

        private void BeginReceive()
        {
            if (this.active)
            {
                try
                {
                    // The UdpClient travels as the async state and is read back in EndReceive.
                    this.client.BeginReceive(new AsyncCallback(this.EndReceive), this.client);
                }
                catch (Exception ex)
                {
                    logger.WarnException("Could not begin receive", ex);
                    this.Stop(IDisconnectReason.Exception);
                }
            }
        }

        private void EndReceive(IAsyncResult ar)
        {
            if (this.active)
            {
                try
                {
                    var client = (UdpClient)ar.AsyncState;
                    // EndReceive replaces this endpoint with the actual sender's.
                    var endpoint = new IPEndPoint(IPAddress.Any, 9513);
                    var receivedBytes = client.EndReceive(ar, ref endpoint);

                    if (receivedBytes.Length > 0)
                    {
                        // Handling runs off the receive path so the next receive is armed at once.
                        // Handlers for different datagrams may run at the same time, each with its
                        // own data and sender.
                        ThreadPool.QueueUserWorkItem(state => this.HandleReceive(receivedBytes, endpoint));
                    }

                    // An empty datagram is valid and ends nothing: the client serves every sender.
                    this.BeginReceive();
                }
                catch (Exception ex)
                {
                    logger.WarnException("Could not end receive", ex);
                    this.Stop(IDisconnectReason.Exception);
                }
            }
        }

        private void HandleReceive(byte[] data, IPEndPoint sender)
        {
            if (this.active)
            {
                try
                {
                    // A datagram too short to hold a frame is one sender's fault: it is dropped,
                    // and the client goes on serving the others.
                    if (data.Length <= 4)
                    {
                        logger.Warn("Could not receive frame");
                        return;
                    }
                    // The prefix is skipped without being read, so a 10-byte datagram gives a
                    // 6-byte payload copied from offset 4.
                    var frameData = new byte[data.Length - 4];
                    Buffer.BlockCopy(data, 4, frameData, 0, frameData.Length);

                    var packet = SocketUtility.BytesToPacket(frameData);

                    if (packet != null)
                    {
                        var frame = new IFrame
                        {
                            Length = frameData.Length,
                            Packet = packet
                        };
                        // A reply goes back to the datagram's sender.
                        var reply = this.OnFrameReceived(this, frame);
                        if (reply != null)
                        {
                            this.Send(reply, sender);
                        }
                    }
                    else
                    {
                        logger.Warn("Could not receive frame");
                    }
                }
                catch (Exception ex)
                {
                    logger.WarnException("Could not receive", ex);
                    this.Stop(IDisconnectReason.Exception);
                }
            }
        }

        private void BeginSend(byte[] data, IPEndPoint endpoint)
        {
            if (this.active)
            {
                try
                {
                    // To the given sender; with no endpoint the UdpClient must already be connected
                    // to a peer for this to succeed.
                    this.client.BeginSend(data, data.Length, endpoint, new AsyncCallback(this.EndSend), this.client);
                }
                catch (Exception ex)
                {
                    logger.WarnException("Could not begin send", ex);
                    this.Stop(IDisconnectReason.Exception);
                }
            }
        }

        private void EndSend(IAsyncResult ar)
        {
            if (this.active)
            {
                try
                {
                    // Completes the send; a failure here stops the client just as a receive
                    // failure does.
                    this.client.EndSend(ar);
                }
                catch (Exception ex)
                {
                    logger.WarnException("Could not end send", ex);
                    this.Stop(IDisconnectReason.Exception);
                }
            }
        }
    }
}

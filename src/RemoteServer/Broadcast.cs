/*
 * Answers discovery requests on UDP port 9511. Start binds a broadcast-enabled socket and arms an
 * asynchronous receive, EndReceive collects each datagram and re-arms, and HandleReceive runs on
 * the thread pool to check it. A datagram whose first bytes equal HEADER_REQ gets a reply from
 * GetResponse, sent back to the sender's address and source port. All three stages share the
 * active flag, so after Stop any callback still in flight does nothing and the receive loop ends.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using NLog;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Utils;

namespace RemoteServer
{
    class Broadcast
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Requests are recognised by a prefix match against these 30 bytes; anything after them in
        /// the datagram is ignored.
        /// </summary>
        private static byte[] HEADER_REQ = new byte[] {
            0x36, 0x4E, 0x20, 0x54, 0x7C, 0x2D, 0x41, 0x72, 0x2D, 0x41,
            0x36, 0x4E, 0x20, 0x54, 0x7C, 0x2D, 0x41, 0x72, 0x2D, 0x41,
            0x36, 0x4E, 0x20, 0x54, 0x7C, 0x2D, 0x41, 0x72, 0x2D, 0x41
        };
        /// <summary>
        /// Every reply starts with these 30 bytes, followed by the zero-terminated fields written
        /// by GetResponse.
        /// </summary>
        private static byte[] HEADER_RESP = new byte[] {
             0x29, 0x2D, 0x62, 0x40, 0x20, 0x68, 0x29, 0x14, 0x29, 0x69,
            0x29, 0x2D, 0x62, 0x40, 0x20, 0x68, 0x29, 0x14, 0x29, 0x69,
            0x29, 0x2D, 0x62, 0x40, 0x20, 0x68, 0x29, 0x14, 0x29, 0x69
        };
        private const int HEADER_LEN = 30;
        private const int PORT = 9511;

        private UdpClient udp;
        /// <summary>
        /// Set only after the socket is bound, so a failed bind leaves Start able to try again.
        /// </summary>
        private bool active;

        class State
        {
            public UdpClient Client;
            public byte[] Data;
            public IPEndPoint EndPoint;
        }

        public void Start()
        {
            if (!active)
            {
                logger.Info("Starting broadcast service");
                try
                {
                    udp = new UdpClient(new IPEndPoint(IPAddress.Any, PORT));
                    udp.EnableBroadcast = true;
                    active = true;
                    BeginReceive();
                }
                catch (Exception e)
                {
                    logger.WarnException("Could not start broadcast service", e);
                }
            }
        }

        public void Stop()
        {
            if (active)
            {
                logger.Info("Stopping broadcast service");
                // Cleared before Close, so the receive callback that completes when the socket
                // closes sees it false and does not call BeginReceive again.
                active = false;
                try
                {
                    udp.Close();
                }
                catch
                {
                }
            }
        }

        private void BeginReceive()
        {
            if (active)
            {
                try
                {
                    udp.BeginReceive(EndReceive, udp);
                }
                catch (Exception e)
                {
                    logger.WarnException("Could not begin receive", e);
                }
            }
        }

        private void EndReceive(IAsyncResult result)
        {
            if (active)
            {
                try
                {
                    UdpClient udp = (UdpClient)result.AsyncState;
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, PORT);
                    // The ref argument is overwritten with the sender's endpoint; its initial
                    // value only fills the ref parameter.
                    byte[] buffer = udp.EndReceive(result, ref remote);
                    // Handling moves to the thread pool so that sending a reply never delays
                    // re-arming the receive.
                    ThreadPool.QueueUserWorkItem(HandleReceive, new State() { Client = udp, Data = buffer, EndPoint = remote });
                }
                catch (Exception e)
                {
                    logger.WarnException("Could not end receive", e);
                }
                // Outside the try, so a failed EndReceive still re-arms and one bad datagram does
                // not stop listening.
                BeginReceive();
            }
        }

        private void HandleReceive(object obj)
        {
            if (active)
            {
                try
                {
                    State state = (State)obj;
                    if (IsMatchingHeader(state.Data, HEADER_REQ))
                    {
                        logger.Info("Received broadcast request from "  + state.EndPoint);
                        byte[] response = GetResponse();
                        // This endpoint, using port 9511, is only logged; the reply goes to the
                        // sender's source port, set on the next line.
                        IPEndPoint remoteEp = new IPEndPoint(state.EndPoint.Address, PORT);
                        logger.Info("Sending broadcast response to " + remoteEp);
                        remoteEp = new IPEndPoint(state.EndPoint.Address, state.EndPoint.Port);
                        state.Client.Send(response, response.Length, remoteEp);
                    }
                }
                catch (Exception e)
                {
                    logger.WarnException("Could not send broadcast", e);
                }
            }
        }

        private byte[] GetResponse()
        {
            // The fields after the header are host name, TCP port as decimal text, the
            // EnablePassword value in BinaryWriter's encoding for its type, default MAC, and UDP
            // port as decimal text, and each string ends in a zero byte. For example, TCP port
            // 8080 becomes 38 30 38 30 00.
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms, UTF8Encoding.UTF8);

            writer.Write(HEADER_RESP);
            WriteString(writer, Utility.GetFQDN());
            WriteString(writer, MainSettings.TcpPort.ToString());
            writer.Write(MainSettings.EnablePassword);
            WriteString(writer, MainSettings.DefaultMac);
            WriteString(writer, MainSettings.UdpPort.ToString());

            return ms.ToArray();
        }

        private void WriteString(BinaryWriter writer, string value)
        {
            // A null value writes just the terminator, so the field is present but empty and later
            // fields keep their order.
            if (value != null)
            {
                byte[] buffer = UTF8Encoding.UTF8.GetBytes(value);
                writer.Write(buffer);
            }
            writer.Write((byte) 0);
        }

        private bool IsMatchingHeader(byte[] data, byte[] header)
        {
            // Data shorter than the header, such as a 29-byte datagram, fails at once; longer data
            // matches when its first 30 bytes agree.
            if (data.Length >= header.Length)
            {
                for (int i = 0; i < header.Length; i++)
                {
                    if (data[i] != header[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}

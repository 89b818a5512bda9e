/*
 * Announces this host on the network. Start reads a host:port target from the DiscoveryEndPoint
 * setting, opens UDP sockets on ports 64555 and 64556, joins the group when the target is a
 * multicast address, and starts two background loops that run while active is true. One loop sends
 * the beacon every second, and the other reads and discards whatever arrives on 64556. Stop clears
 * active and closes both sockets, which ends the loops.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using NLog;
using System.Threading.Tasks;
using System.Threading;
using Utils;

namespace RemoteServer
{
    class Discovery
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private IPAddress ip;
        private IPEndPoint ipep;
        private UdpClient udp;
        private UdpClient listener;
        private Timer timer;
        private volatile bool active;

        public Discovery()
        {
        }

        public void Start()
        {
            logger.Info("Starting discovery service");

            try
            {
                // The beacon goes to the DiscoveryEndPoint setting (the multicast group by default).
                var endPoint = MainSettings.DiscoveryEndPoint.Split(':');
                ip = IPAddress.Parse(endPoint[0]);
                ipep = new IPEndPoint(ip, int.Parse(endPoint[1]));
                udp = new UdpClient(64555);
                listener = new UdpClient(64556);
                var first = ip.GetAddressBytes()[0];
                if (first >= 224 && first <= 239)
                {
                    udp.JoinMulticastGroup(ip, 50);
                    listener.JoinMulticastGroup(ip, 50);
                }
                active = true;
                Task.Factory.StartNew(() =>
                {
                    while(active)
                    {
                        // Drains datagrams on 64556 and discards them; the sender's endpoint goes
                        // to a local, so the beacon keeps its destination.
                        var sender = new IPEndPoint(IPAddress.Any, 0);
                        // After Stop, this blocking call returns only when Close shuts the socket,
                        // because the loop condition is checked only between receives.
                        listener.Receive(ref sender);
                    }
                });
                Task.Factory.StartNew(() => {
                    while (active)
                    {
                        // Sends the fixed four-byte beacon to the group every second, until Stop.
                        udp.Send(new byte[] { 0, 1, 2, 3}, 4, ipep);
                        Thread.Sleep(1000);
                    }
                });
            }
            catch (Exception e)
            {
                logger.WarnException("Could not start discovery service", e);
            }
        }

        public void Stop()
        {
            // Both loops test this flag on each pass, so the beacon loop exits within about one
            // second.
            active = false;
            if (udp != null)
            {
                if (timer != null)
                {
                    timer.Change(-1, -1);
                }
                try
                {
                    udp.Close();
                    listener.Close();
                }
                catch
                {
                }
            }
        }

        private byte[] GetResponse()
        {
            // BinaryWriter.Write(string) prefixes each string with its length as a 7-bit encoded
            // integer, unlike the zero-terminated strings in Broadcast's reply.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms, UTF8Encoding.UTF8))
                {
                    writer.Write(Utility.GetFQDN());
                    writer.Write(MainSettings.TcpPort.ToString());
                    writer.Write(MainSettings.EnablePassword);
                    writer.Write(MainSettings.DefaultMac);

                    return ms.ToArray();
                }
            }
        }

        private void OnTimeout(object state)
        {
            logger.Trace("Sending discovery beacon");
            if (udp != null)
            {
                byte[] buffer = GetResponse();
                try
                {
                    udp.Send(buffer, buffer.Length, ipep);
                }
                catch
                {
                }
            }
            // A due time of 1000 with period 0 fires the callback once more after a second, so
            // each run schedules the next.
            timer.Change(1000, 0);
        }
    }
}

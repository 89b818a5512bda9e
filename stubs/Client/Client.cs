// Stand-in for the phone client app: speaks the packet protocol over TCP with RemoteServer.exe's own
// packet classes, serializer and Cryptography, and prints every packet it receives.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using RemoteServer;
using RemoteServer.Extensibility;
using RemoteServer.Objects.JSON;
using RemoteServer.Sockets;

namespace Client
{
    public class ProtocolClient : IDisposable
    {
        private TcpClient tcp;
        private NetworkStream stream;
        private BlockingCollection<rPacket> received = new BlockingCollection<rPacket>();
        private bool encrypt;
        private string nonce;
        private string password;
        private string session;
        private UdpClient udp;

        public bool Echo { get; set; }
        public bool Closed { get; private set; }

        private string host;

        public ProtocolClient(string host, int port)
        {
            this.host = host;
            this.tcp = new TcpClient(host, port);
            this.stream = this.tcp.GetStream();
            new Thread(this.ReadLoop) { IsBackground = true }.Start();
        }

        private void ReadLoop()
        {
            try
            {
                var reader = new BinaryReader(this.stream);
                while (true)
                {
                    var length = BitConverter.ToInt32(SocketUtility.FromNetworkByteOrder(reader.ReadBytes(4)), 0);
                    var data = reader.ReadBytes(length);
                    if (data[0] == 1)
                    {
                        Settings.PutString("Password", this.password);
                    }
                    var packet = SocketUtility.BytesToPacket(data);
                    if (this.Echo)
                    {
                        Console.WriteLine("< " + JsonObjects.ToJson(packet, true, true));
                    }
                    this.received.Add(packet);
                }
            }
            catch (Exception)
            {
                this.Closed = true;
                if (this.Echo)
                {
                    Console.WriteLine("< (connection closed)");
                }
            }
        }

        public void Send(rPacket packet)
        {
            packet.Source = packet.Source ?? "client";
            packet.Session = packet.Session ?? (this.udp != null ? this.session : null);
            var data = SocketUtility.PacketToBytes(packet, this.encrypt);
            var frame = SocketUtility.EnsureNetworkByteOrder(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();
            if (this.udp != null)
            {
                this.udp.Send(frame, frame.Length);
                return;
            }
            this.stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// The next packet received, or null when none comes in time.
        /// </summary>
        public rPacket Receive(int timeout = 5000)
        {
            rPacket packet;
            return this.received.TryTake(out packet, timeout) ? packet : null;
        }

        public rPacket Request(rPacket packet)
        {
            this.Send(packet);
            return this.Receive();
        }

        public rPacket Handshake(int code = RemoteServer.Version.HandshakeCode)
        {
            var reply = this.Request(new rPacket { Action = PacketAction.Handshake, Version = code });
            this.nonce = reply == null ? null : reply.Password;
            this.session = reply == null ? null : reply.Session;
            return reply;
        }

        /// <summary>
        /// Sends the SHA-256 of nonce + password; an Encrypt answer, which already comes encrypted,
        /// turns encryption on both ways (keyed, like the server, from the password sent; the key is
        /// put in the Password setting when the first encrypted packet comes).
        /// </summary>
        public rPacket Authenticate(string password = "")
        {
            this.password = password;
            var reply = this.Request(new rPacket
            {
                Action = PacketAction.Authenticate,
                Password = Cryptography.GetSHA256(this.nonce + password),
                Capabilities = new rCapabilities { Actions = true, Grid = true, Sync = true }
            });
            this.encrypt = reply != null && reply.Security == AuthType.Encrypt;
            return reply;
        }

        /// <summary>
        /// Runs "action:REMOTE:NAME[:extra...]" style steps; an extra "key=value" is named. After
        /// "udp:PORT" the packets go as datagrams to that port, with the Session of the handshake.
        /// </summary>
        public rPacket Step(string step)
        {
            var parts = step.Split(':');
            var arg = parts.Length > 1 ? parts[1] : null;
            switch (parts[0])
            {
                case "handshake":
                    return arg == null ? this.Handshake() : this.Handshake(int.Parse(arg));
                case "auth":
                    return this.Authenticate(arg ?? "");
                case "remotes":
                    return this.Request(new rPacket { Action = PacketAction.Remotes, Remotes = new rRemotes { Hash = ParseInt(arg) } });
                case "layout":
                    var hash = ParseInt(parts.Length > 2 ? parts[2] : null);
                    return this.Request(new rPacket { Action = PacketAction.Layout, ID = arg, Layout = hash.HasValue ? new rLayout { Hash = hash } : null });
                case "hash":
                    return this.Request(new rPacket { Action = PacketAction.Hash });
                case "sync":
                    return this.Request(new rPacket { Action = PacketAction.Sync });
                case "update":
                    return this.Request(new rPacket { Action = PacketAction.Update, Capabilities = new rCapabilities { Fast = arg == "true" } });
                case "open":
                    this.Send(new rPacket { Action = PacketAction.Open, ID = arg });
                    return null;
                case "close":
                    this.Send(new rPacket { Action = PacketAction.Close });
                    return null;
                case "state":
                    return this.Request(new rPacket { Action = PacketAction.State });
                case "action":
                    var action = new rAction(parts[2]);
                    foreach (var extra in parts.Skip(3))
                    {
                        var kv = extra.Split(new[] { '=' }, 2);
                        action = kv.Length == 2 ? action.Put(kv[0], kv[1]) : action.Put(extra);
                    }
                    this.Send(new rPacket { Action = PacketAction.Action, ID = arg == "" ? null : arg, Run = action });
                    return null;
                case "udp":
                    this.udp = new UdpClient(this.host, int.Parse(arg));
                    return null;
                case "wait":
                    Thread.Sleep(int.Parse(arg));
                    return null;
                default:
                    throw new ArgumentException("Unknown step: " + step);
            }
        }

        private static int? ParseInt(string s)
        {
            return string.IsNullOrEmpty(s) ? (int?)null : int.Parse(s);
        }

        public void Dispose()
        {
            this.tcp.Close();
        }

        /// <summary>
        /// Client.exe HOST PORT STEP...: runs the steps in order and prints what comes back.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Client.exe HOST PORT STEP... (handshake[:CODE] auth[:PASSWORD] remotes[:HASH] layout:ID[:HASH] hash sync update:true|false open:ID close state action:ID:NAME[:EXTRA...] udp:PORT wait:MS)");
                return 2;
            }
            using (var client = new ProtocolClient(args[0], int.Parse(args[1])) { Echo = true })
            {
                foreach (var step in args.Skip(2))
                {
                    Console.WriteLine("> " + step);
                    client.Step(step);
                    Thread.Sleep(300);
                }
            }
            return 0;
        }
    }
}

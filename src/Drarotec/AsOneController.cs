/*
 * Drives an AsONE infrared device over a Bluetooth serial-port link through one shared instance.
 * Outgoing commands are byte frames that Write sends with a one-byte additive checksum, pausing
 * after each. Incoming bytes are read asynchronously into a fixed buffer and appended to a pending
 * list. Update cuts that list into frames by their declared length and raises LearnRelease,
 * LearnComplete or Information according to the command byte. Write relies on the writer that
 * Connect creates, so a connection must be open before any command is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.Threading;
using System.IO;
using InTheHand.Net.Bluetooth;
using System.Net.Sockets;

namespace Drarotec
{
    /// <summary>
    /// Drarotec AsONE Remote - AsONE class
    /// </summary>
    partial class AsOneController
    {
        /// <summary>
        /// Created on first access through Instance and then returned to every caller.
        /// </summary>
        private static AsOneController inst;

        private BluetoothClient client;
        private NetworkStream stream;
        private BinaryWriter writer;
        /// <summary>
        /// Receive buffer reused by every BeginRead; its bytes are copied into pending before the
        /// next read starts.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Bytes received but not yet consumed as a whole frame; complete frames are removed from
        /// its front.
        /// </summary>
        private List<byte> pending;

        /// <summary>
        /// Length is the size of the whole frame, counting header, the two length bytes, command,
        /// payload and the trailing checksum.
        /// </summary>
        private class Frame
        {
            public byte Header;
            public short Length;
            public byte Command;
            public object Payload;
            public byte CRC;
            public bool Error;
        }

        private class Info
        {
            public byte[] ID;
            public byte IrOutputPort;
            public byte[] McuVersion;
            public byte BatteryStatus;
            public byte Reserve;
        }

        private class Feedback
        {
            public byte[] Data;
        }

        public event Action Information;
        public event Action LearnRelease;
        public event Action<string> LearnComplete;

        public string Address
        {
            get
            {
                if ((client != null) && client.Connected)
                    return ((BluetoothEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                return "Not Connected";
            }
        }

        public bool Connected
        {
            get
            {
                return (client != null) && client.Connected;
            }
        }

        /// <summary>
        /// Each command starts with header 0xB0, then the frame length low byte first, including
        /// the checksum Write appends: 0x05, 0x00 means four bytes here plus one checksum byte.
        /// </summary>
        private byte[] INTO_LEARNING_COMMAND = { 0xB0, 0x05, 0x00, 0x01 };
        private byte[] LEARNING_DATA_COMMAND = { 0xB0, 0x09, 0x00, 0x06, 0x00, 0x00, 0xFF, 0xFF };
        private byte[] EXIT_LEARNING_COMMAND = { 0xB0, 0x05, 0x00, 0x04 };
        private byte[] GET_INFORMATION_COMMAND = { 0xB0, 0x05, 0x00, 0x08 };

        /// <summary>
        /// Standard serial-port profile service class used for the RFCOMM connection.
        /// </summary>
        private Guid GUID = BluetoothService.SerialPort;

        public static AsOneController Instance
        {
            get
            {
                if (inst == null)
                {
                    inst = new AsOneController();
                }

                return inst;
            }
        }
        
        private AsOneController()
        {
            this.client = null;
            this.stream = null;

            this.buffer = new byte[512];

            this.client = new BluetoothClient();

            this.pending = new List<byte>();
        }

        /// <summary>
        /// Connects to an AsONE via BluetoothClient
        /// </summary>
        /// <param name="address">Bluetooth address</param>
        public void Connect(string address)
        {
            // Disconnect nulls the client, so a reconnect after a disconnect starts with a new
            // BluetoothClient.
            if (client == null)
                client = new BluetoothClient();

            client.Connect(BluetoothAddress.Parse(address), GUID);
            stream = client.GetStream();
            writer = new BinaryWriter(stream);
            // Starts the read loop; OnRead queues the next read after handling each chunk.
            stream.BeginRead(buffer, 0, buffer.Length, OnRead, null);
        }

        public void Disconnect()
        {
            // Nulling stream makes any read callback still in flight return without touching the
            // closed stream.
            if (stream != null)
                stream.Close();
            stream = null;

            if (client != null)
                client.Close();
            client = null;
        }

        private void OnLearnRelease()
        {
            if (LearnRelease != null)
                LearnRelease();
        }

        private void OnLearnComplete(Feedback feedback)
        {
            // Learning mode is left before the code is reported, so the device is ready for Shoot.
            ExitLearningMode();

            byte[] raw = feedback.Data;
            if (raw.Length > 0)
            {
                // The handler runs on a pool thread because Update runs inside the read callback,
                // and a handler that blocks, such as a modal dialog, would otherwise stop further
                // reads. Bytes {0x1A, 0x2B} are reported as "1A2B".
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    if (LearnComplete != null)
                        LearnComplete(BitConverter.ToString(feedback.Data).Replace("-",""));
                });
                
            }
        }

        private void OnInformation(Info information)
        {
            if (Information != null)
                Information();
        }

        private void Write(byte[] data)
        {
            // Sums every byte from index 3 on, skipping header and length, wrapping at 256. For
            // LEARNING_DATA_COMMAND, 0x06 + 0xFF + 0xFF = 0x204, giving checksum 0x04.
            byte crc = 0x00;
            for (int i = 3; i < data.Length; i++)
                crc += data[i];

            writer.Write(data);
            writer.Write(crc);
            // Each command is followed by a 100 ms pause, so Learn's two commands reach the device
            // at least that far apart.
            Thread.Sleep(100);
        }

        private void OnRead(IAsyncResult result)
        {
            if (stream != null)
            {
                try
                {
                    int read = stream.EndRead(result);
                    // A zero-byte read ends the loop without starting another read, and any
                    // exception here disconnects.
                    if (read > 0)
                    {
                        pending.AddRange(buffer.Take(read));
                        Update();
                        stream.BeginRead(this.buffer, 0, this.buffer.Length, OnRead, null);
                    }
                }
                catch
                {
                    Disconnect();
                }
            }
        }

        private void Update()
        {
            // The reader works on a snapshot of pending, so a partial frame left behind is parsed
            // again from its start after the next read.
            using (MemoryStream ms = new MemoryStream(pending.ToArray()))
            using (BinaryReader br = new BinaryReader(ms))
            {
                while (pending.Count >= 5) //Min Payload Size
                {
                    long start = ms.Position;
                    Frame frame = new Frame();
                    frame.Error = false;
                    frame.Header = br.ReadByte();
                    // The declared length is read little-endian. If fewer bytes than that are
                    // pending, the loop stops and the incomplete frame stays in pending.
                    frame.Length = br.ReadInt16();

                    //we havent reached payload length
                    if (pending.Count < frame.Length)
                        break;

                    frame.Command = br.ReadByte();

                    switch (frame.Command)
                    {
                        // Learned code: the payload is everything but the five framing bytes, so a
                        // declared length of 20 yields 15 code bytes.
                        case 0x16:
                            Feedback feedback = new Feedback
                            {
                                Data = br.ReadBytes(frame.Length - 5)
                            };
                            frame.Payload = feedback;
                            OnLearnComplete(feedback);
                            break;
                        // Signal detected; this frame has no payload to read.
                        case 0x26:
                            OnLearnRelease();
                            break;
                        // Device information: 6 ID bytes, 1 output port byte, 2 version bytes and
                        // 1 battery byte.
                        case 0x88:
                            Info information = new Info
                            {
                                ID = br.ReadBytes(6),
                                IrOutputPort = br.ReadByte(),
                                McuVersion = br.ReadBytes(2),
                                BatteryStatus = br.ReadByte(),
                            };
                            frame.Payload = information;
                            OnInformation(information);
                            break;
                        // Marked as an error and raises no event; other unknown commands are
                        // skipped by the position reset below.
                        case 0x92:
                            frame.Error = true;
                            break;
                    }

                    // The checksum is the last byte of the declared length, whatever the command
                    // read before it, so the reader stays aligned with the list trimmed below. A
                    // declared length under the five framing bytes still moves the reader past them.
                    ms.Position = start + Math.Max(frame.Length, (short)5) - 1;
                    frame.CRC = br.ReadByte();

                    // Drops exactly the declared frame length from the front of pending.
                    pending.RemoveRange(0, frame.Length);
                }
            }
        }

        public void IntoLearningMode()
        {
            Write(INTO_LEARNING_COMMAND);
        }

        /// <summary>
        /// Enters learning mode, then requests learning data; results arrive later through
        /// LearnRelease and LearnComplete.
        /// </summary>
        public void Learn()
        {
            if (!Connected)
                Connect();

            IntoLearningMode();
            Write(LEARNING_DATA_COMMAND);
        }

        /// <summary>
        /// Converts each pair of hex characters to one byte, so "A1FF" becomes {0xA1, 0xFF}. A
        /// non-hex pair or an odd trailing character throws.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        public void Shoot(string code)
        {
            if (!Connected)
                Connect();

            // Learning mode is left first so the device accepts the send command.
            ExitLearningMode();

            byte[] code_bytes = StringToByteArray(code);

            Console.WriteLine("Shooting...");
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // Eight fixed bytes plus the checksum, plus the code: a 4-byte code gives 13,
                // written as 0x0D, 0x00.
                short cmd_length = (short)(9 + code_bytes.Length);
                byte[] cmd_length_bytes = System.BitConverter.GetBytes(cmd_length);

                bw.Write((byte)0xB0); //Head
                bw.Write(cmd_length_bytes[0]); //Length - Little Endian
                bw.Write(cmd_length_bytes[1]);
                bw.Write((byte)0x06); //PC
                bw.Write((byte)0x03); //Learning Data
                bw.Write((byte)0x00); //XX Flag for more data to follow
                bw.Write((byte)0xFF); //Reserved
                bw.Write((byte)0xFF); //Reserved so uses payload buffer length
                bw.Write(code_bytes);

                Write(ms.ToArray());
            }
        }

        public void ExitLearningMode()
        {
            Write(EXIT_LEARNING_COMMAND);
        }

        /// <summary>
        /// The reply is parsed in Update under command 0x88 and raises Information.
        /// </summary>
        public void GetInformation()
        {
            Write(GET_INFORMATION_COMMAND);
        }
    }
}

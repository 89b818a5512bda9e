/*
 * Frames data as a 4-byte big-endian length followed by the payload, and cuts such frames out of
 * the shared receive buffer. GetFrameBytes builds one frame for sending. GetFrames reads as many
 * complete frames as the buffer holds and keeps a trailing partial frame for the next Add. It
 * discards everything buffered when a length is below 0 or above 10240.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace RemoteServer.Sockets
{
    class SocketLengthPrefixedFrameBuffer : SocketFrameBuffer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public override byte[] GetFrameBytes(byte[] data)
        {
            var frame = new MemoryStream();
            using (var writer = new BinaryWriter(frame))
            {
                // BitConverter gives the host's byte order, which a little-endian host reverses,
                // so a 3-byte payload is sent as 00 00 00 03 followed by its 3 bytes.
                writer.Write(SocketUtility.EnsureNetworkByteOrder(BitConverter.GetBytes(data.Length)));
                writer.Write(data);
            }
            frame.Flush();
            return frame.ToArray();
        }

        public override IEnumerable<SocketFrame> GetFrames()
        {
            var frames = new List<SocketFrame>();

            using (MeasureTime.Start("bufferLockObject: SocketLengthPrefixedFrameBuffer.GetFrames"))
            {
                lock (this.bufferLockObject)
                {
                    while (this.buffer.Count >= 4)
                    {
                        // read 4 bytes network byte order to int
                        var lengthData = SocketUtility.FromNetworkByteOrder(this.buffer.GetRange(0, 4).ToArray());
                        var length = 0;
                        try
                        {
                            length = BitConverter.ToInt32(lengthData, 0);
                        }
                        catch
                        {
                            logger.Warn("Invalid packet length");
                            this.buffer.Clear();
                            break;
                        }

                        if (length < 0)
                        {
                            logger.Warn("Invalid packet length (negative)");
                            this.buffer.Clear();
                            break;
                        }
                        else if (length > 10240)
                        {
                            logger.Warn("Invalid packet length (over 10k)");
                            this.buffer.Clear();
                            break;
                        }

                        // check if have complete frame
                        if (this.buffer.Count < 4 + length)
                            break;

                        // get all frame data
                        var frameData = this.buffer.GetRange(4, length).ToArray();
                        frames.Add(new SocketFrame
                        {
                            Length = length,
                            Message = frameData
                        });

                        // delete frame with length prepended
                        this.Remove(4 + length);
                    }
                }
            }

            return frames;
        }
    }
}

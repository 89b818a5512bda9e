/*
 * Collects received bytes and splits them into frames, guarding the buffer with one lock shared by
 * every method. This base form has no protocol: GetFrameBytes sends data unchanged, and GetFrames
 * hands back everything buffered as a single frame, emptying the buffer. Subclasses override those
 * two methods and reuse Add, Remove and the lock.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteServer.Sockets
{
    class SocketFrameBuffer
    {
        protected List<byte> buffer;
        /// <summary>
        /// Protected so that subclasses lock the same object around their own reads of the buffer.
        /// </summary>
        protected readonly object bufferLockObject = new object();

        public SocketFrameBuffer()
        {
            this.buffer = new List<byte>();
        }

        public virtual byte[] GetFrameBytes(byte[] data)
        {
            return data;
        }

        /// <summary>
        /// Add received bytes to buffer
        /// </summary>
        /// <param name="data">Bytes received from socket</param>
        public virtual void Add(byte[] data)
        {
            using (MeasureTime.Start("bufferLockObject: SocketFrameBuffer.Add"))
            {
                lock (this.bufferLockObject)
                {
                    this.buffer.AddRange(data);
                }
            }
        }

        /// <summary>
        /// Remove bytes from buffer
        /// </summary>
        /// <param name="count">Number of bytes to remove</param>
        protected virtual void Remove(int count)
        {
            using (MeasureTime.Start("bufferLockObject: SocketFrameBuffer.Remove"))
            {
                lock (this.bufferLockObject)
                {
                    // A count beyond the buffer's size clears the buffer instead of letting
                    // RemoveRange throw.
                    if (this.buffer.Count >= count)
                    {
                        this.buffer.RemoveRange(0, count);
                    }
                    else
                    {
                        this.buffer.Clear();
                    }
                }
            }
        }

        public virtual IEnumerable<SocketFrame> GetFrames()
        {
            var frames = new List<SocketFrame>();

            using (MeasureTime.Start("bufferLockObject: SocketFrameBuffer.GetFrames"))
            {
                lock (this.bufferLockObject)
                {
                    // An empty buffer yields an empty list.
                    if (this.buffer.Count > 0)
                    {
                        // no protocol read all buffer
                        frames.Add(new SocketFrame
                        {
                            Length = this.buffer.Count,
                            Message = this.buffer.ToArray()
                        });
                        // Remove takes the same lock again; the lock is reentrant on the same
                        // thread, so this nests without blocking.
                        this.Remove(this.buffer.Count);
                    }
                }
            }

            return frames;
        }
    }
}

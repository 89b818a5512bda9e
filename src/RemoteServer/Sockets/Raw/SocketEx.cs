/*
 * Wraps an accepted socket in a NetworkStream and runs an asynchronous read loop that reports each
 * chunk through Received. Start sets the active flag and begins the first read. Each read callback
 * copies the bytes, raises Received and then begins the next read, so a handler runs on the
 * callback thread and the next read waits for it. Stop clears active, closes the stream and socket
 * and raises Disconnected. Every step checks active first, so calls after Stop do nothing, and any
 * exception in the loop stops the socket with the Exception reason.
 */
using NLog;
using RemoteServer.Interface;
using System;
using System.Net.Sockets;

namespace RemoteServer.Sockets.Raw
{
    internal class SocketEx
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public event Action<SocketEx, Byte[]> Received;
        public event Action<SocketEx, IDisconnectReason> Disconnected;
        private Socket socket;
        private NetworkStream stream;
        private bool active;

        /// <summary>
        /// The stream is created here, but nothing is read until Start.
        /// </summary>
        public SocketEx(Socket socket)
        {
            this.socket = socket;
            stream = new NetworkStream(socket);
            active = false;
        }

        /// <summary>
        /// Carried through the asynchronous calls so each callback knows which buffer and stream it
        /// finished with.
        /// </summary>
        private class State
        {
            public NetworkStream Stream;
            public byte[] Buffer;
        }

        public Socket Socket
        {
            get
            {
                return socket;
            }
        }

        /// <summary>
        /// Exposed for synchronous writes, which WebSocket uses for its reply.
        /// </summary>
        public NetworkStream Stream
        {
            get
            {
                return stream;
            }
        }

        public bool Active
        {
            get
            {
                return active;
            }
        }

        /// <summary>
        /// A second Start is ignored, so only one read loop ever runs.
        /// </summary>
        public void Start()
        {
            if (active)
            {
                return;
            }
            active = true;
            BeginRead();
        }

        /// <summary>
        /// Returns early when not active, so a second Stop, or a Stop before Start, closes nothing
        /// and raises no event. An exception from closing or from a Disconnected handler is only
        /// logged at trace level.
        /// </summary>
        public void Stop(IDisconnectReason reason)
        {
            if (!active)
            {
                return;
            }
            active = false;
            try
            {
                if (stream != null || socket != null)
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    if (socket != null)
                    {
                        socket.Close();
                    }
                    OnDisconnected(this, reason);
                }
            }
            catch (Exception ex)
            {
                logger.TraceException("Exception while stopping socket", ex);
            }
        }

        /// <summary>
        /// Returns before the bytes are sent; a failed write stops the socket instead of reaching
        /// the caller.
        /// </summary>
        public void Send(byte[] data)
        {
            if (!active)
            {
                return;
            }
            BeginWrite(data);
        }

        private void BeginRead()
        {
            if (!active)
            {
                return;
            }
            try
            {
                // Each read takes at most 1024 bytes, so a larger request reaches Received in
                // several chunks.
                byte[] buffer = new byte[1024];
                stream.BeginRead(buffer, 0, 1024, EndRead, new State()
                {
                    Buffer = buffer,
                    Stream = stream
                });
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not begin read socket", ex);
                Stop(IDisconnectReason.Exception);
            }
        }

        private void EndRead(IAsyncResult ar)
        {
            if (!active)
            {
                return;
            }
            try
            {
                State state = (State)ar.AsyncState;
                int size = state.Stream.EndRead(ar);
                // A read of zero bytes means the peer closed its side, which is reported as
                // Stopped.
                if (size <= 0)
                {
                    Stop(IDisconnectReason.Stopped);
                }
                else
                {
                    // Copied into an array of exactly the read size, so a 300-byte read hands
                    // Received 300 bytes rather than the 1024-byte buffer.
                    byte[] received = new byte[size];
                    Buffer.BlockCopy(state.Buffer, 0, received, 0, size);
                    state.Buffer = received;
                    HandleRead(state.Buffer);
                    // The next read starts only after the handler returns; if the handler called
                    // Stop, active is false and BeginRead does nothing.
                    BeginRead();
                }
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not end read socket", ex);
                Stop(IDisconnectReason.Exception);
            }
        }

        private void HandleRead(byte[] data)
        {
            if (!active)
            {
                return;
            }
            try
            {
                // A Received handler that throws ends the connection with the Exception reason
                // instead of reaching the read callback.
                OnReceived(this, data);
            }
            catch(Exception ex)
            {
                logger.WarnException("Could not read socket", ex);
                Stop(IDisconnectReason.Exception);
            }
        }

        private void BeginWrite(byte[] data)
        {
            if (!active)
            {
                return;
            }
            try
            {
                stream.BeginWrite(data, 0, data.Length, EndWrite, new State()
                {
                    Buffer = data,
                    Stream = stream
                });
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not begin write socket", ex);
                Stop(IDisconnectReason.Exception);
            }
        }

        private void EndWrite(IAsyncResult ar)
        {
            // After Stop, the completion of a pending write is ignored.
            if (!active)
            {
                return;
            }
            try
            {
                State state = (State)ar.AsyncState;
                state.Stream.EndWrite(ar);
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not end write socket", ex);
                Stop(IDisconnectReason.Exception);
            }
        }

        protected void OnReceived(SocketEx client, byte[] data)
        {
            if (Received != null)
            {
                Received(client,  data);
            }
        }

        protected void OnDisconnected(SocketEx client, IDisconnectReason reason)
        {
            if (Disconnected != null)
            {
                Disconnected(client, reason);
            }
        }
    }
}

/*
 * One payload taken from a frame buffer, with its length in bytes.
 */
namespace RemoteServer.Sockets
{
    public class SocketFrame
    {
        public int Length;
        public byte[] Message;
    }
}

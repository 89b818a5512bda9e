/*
 * Chooses between length-prefixed socket framing and no framing at all.
 */
namespace RemoteServer.Sockets
{
    public enum SocketFraming
    {
        LengthPrefixed,
        None
    }
}

namespace RemoteServer
{
    /// <summary>
    /// The kinds of packet. Connection answers the first seven itself; the others go to a Session:
    /// Open and Close a remote (ID), Action runs rPacket.Run on it (and is how an "@" action is
    /// handed to the client), State carries a layout the remote pushes.
    /// </summary>
    public static class PacketAction
    {
        public const sbyte Handshake = 1;
        public const sbyte Authenticate = 2;
        public const sbyte Remotes = 3;
        public const sbyte Layout = 4;
        public const sbyte Hash = 5;
        public const sbyte Sync = 6;
        public const sbyte Update = 7;
        public const sbyte Open = 8;
        public const sbyte Close = 9;
        public const sbyte Action = 10;
        public const sbyte State = 11;
    }

    /// <summary>
    /// The answer to an authenticate request.
    /// </summary>
    public static class AuthType
    {
        public const sbyte OK = 0;
        public const sbyte Encrypt = 1;
        public const sbyte Failed = 2;
    }

    public static class Version
    {
        /// <summary>
        /// The code a client sends in its handshake to say it speaks this protocol.
        /// </summary>
        public const int HandshakeCode = 0x52530001;
    }
}

namespace RemoteServer
{
    using RemoteServer.Extensibility;

    /// <summary>
    /// Reply data for one session step; End and Encrypt are flags read by whatever sends Packet.
    /// </summary>
    public class SessionResponse
    {
        public rPacket Packet { get; set; }
        public bool End { get; set; }
        public bool Encrypt { get; set; }
    }

    public delegate void ServerSessionDelegate(Session session);
}

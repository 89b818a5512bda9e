/*
 * Holds one packet, the payload length it arrived with, and whether sending should encrypt it.
 */
using RemoteServer.Extensibility;
namespace RemoteServer.Interface
{
    public class IFrame
    {
        public int Length { get; set; }
        public rPacket Packet { get; set; }
        public bool Encryption { get; set; }
    }
}

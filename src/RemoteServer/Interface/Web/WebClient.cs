/*
 * Adapts a client to the IClient base: Stop reports disconnection with its reason, and
 * HandleReceived passes a frame to OnFrameReceived and returns its reply.
 */
namespace RemoteServer.Interface.Web
{
    public class WebClient : IClient
    {
        public override void Start()
        {
        }

        public override void Stop(IDisconnectReason reason)
        {
            OnDisconnected(this, reason);
        }

        public IFrame HandleReceived(IFrame frame)
        {
            return OnFrameReceived(this, frame);
        }

        public override void Send(IFrame frame)
        {
        }
    }
}

using System.Net;

namespace Utils
{
    public static class Utility
    {
        /// <summary>
        /// This host's fully qualified name, as the resolver gives it (the host name when it
        /// gives none).
        /// </summary>
        public static string GetFQDN()
        {
            var host = Dns.GetHostName();
            try
            {
                return Dns.GetHostEntry(host).HostName;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return host;
            }
        }
    }
}

using System.Net;
using System.Net.NetworkInformation;

namespace Utils
{
    public static class Utility
    {
        /// <summary>
        /// This host's fully qualified name: the host name, with the domain when there is one.
        /// </summary>
        public static string GetFQDN()
        {
            var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var host = Dns.GetHostName();
            if (!string.IsNullOrEmpty(domain) && !host.EndsWith("." + domain))
            {
                host += "." + domain;
            }
            return host;
        }
    }
}

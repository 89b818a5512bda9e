using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Standard.Spotify
{
    /// <summary>
    /// Spotify's local helper, a small web server of the desktop program: its token and csrf
    /// key, the player's status, and playing a URI. The addresses are SpotifyAdvancedRemote's
    /// settings.
    /// </summary>
    public class SpotifyLocalApi
    {
        private string oauth;
        private string csrf;
        private string address;

        public SpotifyLocalApi(string oauth, string host)
        {
            this.oauth = oauth;
            this.address = string.Format(SpotifyAdvancedRemote.LocalApiAddress, host);
        }

        /// <summary>
        /// The token the helper asks for, from the token service.
        /// </summary>
        public static string GetOAuth()
        {
            return (string)JObject.Parse(Get(SpotifyAdvancedRemote.TokenAddress))["t"];
        }

        /// <summary>
        /// Asks the helper for its csrf key, kept for the later calls.
        /// </summary>
        public Responses.CFID GetCFID()
        {
            var cfid = JsonConvert.DeserializeObject<Responses.CFID>(Get(this.address + "simplecsrf/token.json"));
            this.csrf = cfid.token;
            return cfid;
        }

        public Responses.Status Status()
        {
            return this.Call("remote/status.json", "");
        }

        public Responses.Status Play(string uri, string context = null)
        {
            return this.Call("remote/play.json", "&uri=" + Uri.EscapeDataString(uri) + "&context=" + Uri.EscapeDataString(context ?? uri));
        }

        /// <summary>
        /// The address of an item's cover image.
        /// </summary>
        public string GetCoverArt(string uri)
        {
            return (string)JObject.Parse(Get(SpotifyAdvancedRemote.CoverAddress + "?url=" + Uri.EscapeDataString(uri)))["thumbnail_url"];
        }

        private Responses.Status Call(string path, string query)
        {
            string url = this.address + path + "?oauth=" + Uri.EscapeDataString(this.oauth ?? "") + "&csrf=" + Uri.EscapeDataString(this.csrf ?? "") + query;
            return JsonConvert.DeserializeObject<Responses.Status>(Get(url));
        }

        internal static string Get(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers.Add("Origin", "https://open.spotify.com");
                return client.DownloadString(url);
            }
        }
    }
}

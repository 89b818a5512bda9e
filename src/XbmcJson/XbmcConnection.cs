/*
 * Talks to XBMC over JSON-RPC. XbmcConnection builds one JsonRpcClient for the server's URL and
 * hands that same client to every wrapper, so they all share its request counter and its
 * IsConnected flag. Each call goes through Call, which posts one request and gives back the result
 * token, or null when the transport fails. XbmcStatus reads the shared flag and pings again when
 * it is false. The constructor's closing ping sets the flag before any caller reads it.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace XbmcJson
{
    /// <summary>
    /// A connection to XBMC's JSON-RPC 2.0 interface (HTTP POST to /jsonrpc), grouped by the
    /// interface's namespaces. Calls made while XBMC is unreachable give null and clear
    /// Status.IsConnected instead of throwing.
    /// </summary>
    public class XbmcConnection
    {
        public XbmcConnection(string ip, int port, string user, string password)
        {
            // The ip is put into the URL as given, so a host name works as well as an address.
            this.Client = new JsonRpcClient("http://" + ip + ":" + port + "/jsonrpc", user, password);
            this.Status = new XbmcStatus(this.Client);
            this.JsonRpc = new XbmcJsonRpc(this.Client);
            this.Player = new XbmcPlayer(this.Client, "Player");
            this.AudioPlayer = new XbmcPlayer(this.Client, "AudioPlayer");
            this.VideoPlayer = new XbmcPlayer(this.Client, "VideoPlayer");
            this.AudioPlaylist = new XbmcPlaylist(this.Client, "AudioPlaylist");
            this.VideoPlaylist = new XbmcPlaylist(this.Client, "VideoPlaylist");
            this.Control = new XbmcControl(this.Client);
            this.AudioLibrary = new XbmcAudioLibrary(this.Client);
            this.VideoLibrary = new XbmcVideoLibrary(this.Client);
            // A WebException is caught inside Call, so an unreachable host does not stop
            // construction; an error answer from a reachable XBMC still throws here.
            this.Client.Invoke("JSONRPC.Ping");
        }

        public JsonRpcClient Client { get; private set; }
        public XbmcStatus Status { get; private set; }
        public XbmcJsonRpc JsonRpc { get; private set; }
        public XbmcPlayer Player { get; private set; }
        public XbmcPlayer AudioPlayer { get; private set; }
        public XbmcPlayer VideoPlayer { get; private set; }
        public XbmcPlaylist AudioPlaylist { get; private set; }
        public XbmcPlaylist VideoPlaylist { get; private set; }
        public XbmcControl Control { get; private set; }
        public XbmcAudioLibrary AudioLibrary { get; private set; }
        public XbmcVideoLibrary VideoLibrary { get; private set; }
    }

    /// <summary>
    /// Sends one request per call and gives its "result"; an "error" answer is thrown.
    /// </summary>
    public class JsonRpcClient
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private string url;
        private string user;
        private string password;
        /// <summary>
        /// Incremented before each request, so the first request carries id 1.
        /// </summary>
        private int id;

        public JsonRpcClient(string url, string user, string password)
        {
            this.url = url;
            this.user = user;
            this.password = password;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// A plain value result is given as its value (a string "OK"), any other as its JToken.
        /// </summary>
        public object Invoke(string method, object args = null)
        {
            JToken result = this.Call(method, args);
            // For example, a result of "OK" comes back as the string "OK", and an array or object
            // result stays a JToken. A null from Call is not a JValue, so it passes through as
            // null.
            return result is JValue ? ((JValue)result).Value : result;
        }

        public JToken Call(string method, object args = null)
        {
            var request = new JObject { { "jsonrpc", "2.0" }, { "method", method }, { "id", ++this.id } };
            if (args != null)
            {
                // When args is null, "params" is left out of the request entirely.
                request["params"] = JToken.FromObject(args);
            }
            string answer;
            try
            {
                using (var web = new WebClient())
                {
                    web.Encoding = Encoding.UTF8;
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // Credentials are sent only when a password is set; a user name without a
                    // password sends none.
                    if (!string.IsNullOrEmpty(this.password))
                    {
                        web.Credentials = new NetworkCredential(this.user, this.password);
                    }
                    answer = web.UploadString(this.url, request.ToString());
                }
            }
            catch (WebException e)
            {
                logger.Warn("XBMC " + method + ": " + e.Message);
                // Only transport failures clear the flag and give null. The failure is logged as a
                // warning rather than thrown.
                this.IsConnected = false;
                return null;
            }
            this.IsConnected = true;
            // An answer that is not JSON makes Parse throw, and the flag has already been set to
            // true.
            JObject response = JObject.Parse(answer);
            if (response["error"] != null)
            {
                // The transport worked, so IsConnected stays true even though the call throws.
                throw new Exception(method + ": " + (string)response["error"]["message"]);
            }
            return response["result"];
        }
    }

    public class XbmcStatus
    {
        private JsonRpcClient client;

        public XbmcStatus(JsonRpcClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// After a failed call, XBMC is asked again, so a restarted XBMC is found.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (!this.client.IsConnected)
                {
                    // The result is ignored; only Call's effect on the flag matters. An error
                    // answer would throw out of this getter.
                    this.client.Call("JSONRPC.Ping");
                }
                return this.client.IsConnected;
            }
        }
    }

    public class XbmcJsonRpc
    {
        private JsonRpcClient client;

        public XbmcJsonRpc(JsonRpcClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// The interface version: a number, or an object with "major" in later versions; 0 when unreachable.
        /// </summary>
        public int GetVersion()
        {
            JToken version = this.client.Call("JSONRPC.Version");
            // Call gives null when XBMC is unreachable, and that case falls through to 0.
            version = version == null ? null : version["version"];
            if (version == null)
            {
                return 0;
            }
            // For example, {"version":6} gives 6, and {"version":{"major":6,"minor":14}} also
            // gives 6.
            return version.Type == JTokenType.Object ? (int)version["major"] : (int)version;
        }
    }
}

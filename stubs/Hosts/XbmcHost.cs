// Stand-in for XBMC's JSON-RPC interface (POST /jsonrpc): a small library in memory (movies, one show
// with two seasons, artists, albums, songs) and one player whose playlist, position, pause and volume
// the requests really change; it starts playing the first album, and the position runs on while
// playing. Each request is logged as "METHOD PARAMS".
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class XbmcHost : HttpHost
    {
        private JArray movies = JArray.Parse(@"[
            {movieid:1,label:'Big Buck Bunny',duration:596},{movieid:2,label:'Sintel',duration:888},
            {movieid:3,label:'Tears of Steel',duration:734}]");
        private JArray shows = JArray.Parse("[{tvshowid:1,label:'Night Shift'}]");
        private JArray episodes = JArray.Parse(@"[
            {episodeid:1,tvshowid:1,season:1,label:'Pilot',duration:1500},{episodeid:2,tvshowid:1,season:1,label:'Second Watch',duration:1400},
            {episodeid:3,tvshowid:1,season:2,label:'Return',duration:1600}]");
        private JArray artists = JArray.Parse("[{artistid:1,label:'Ana Blue'},{artistid:2,label:'Cold Lakes'}]");
        private JArray albums = JArray.Parse("[{albumid:1,label:'First Light',artistid:1},{albumid:2,label:'Harbour',artistid:2}]");
        private JArray songs = JArray.Parse(@"[
            {songid:1,label:'Morning',artistid:1,artist:'Ana Blue',albumid:1,album:'First Light',genre:['Jazz'],duration:200},
            {songid:2,label:'Evening',artistid:1,artist:'Ana Blue',albumid:1,album:'First Light',genre:['Jazz'],duration:240},
            {songid:3,label:'Tide',artistid:2,artist:'Cold Lakes',albumid:2,album:'Harbour',genre:['Rock'],duration:180}]");

        /// <summary>
        /// The player: "audio", "video" or null (stopped), its playlist and place in it.
        /// </summary>
        private string kind;
        private JArray playlist = new JArray();
        private int current;
        private double time;
        private bool paused;
        private DateTime tick = DateTime.Now;
        private int volume = 50;
        private bool muted;

        /// <summary>
        /// The player starts playing the first album.
        /// </summary>
        public XbmcHost()
        {
            // XBMC itself starts with no player active.
            this.Play(new JObject { { "songid", 1 } });
        }

        protected override void Handle(HttpListenerContext context, string body)
        {
            var request = JObject.Parse(body);
            string method = (string)request["method"];
            JToken args = request["params"] ?? new JObject();
            this.Log(method + " " + args.ToString(Formatting.None));
            JToken result;
            try
            {
                result = this.Call(method, args);
            }
            catch (ArgumentException e)
            {
                this.Answer(context, request, "error", new JObject { { "code", -32601 }, { "message", e.Message } });
                return;
            }
            this.Answer(context, request, "result", result);
        }

        private void Answer(HttpListenerContext context, JObject request, string key, JToken value)
        {
            var response = new JObject { { "jsonrpc", "2.0" }, { "id", request["id"] }, { key, value } };
            this.Reply(context, response.ToString(Formatting.None), "application/json");
        }

        private JToken Call(string method, JToken args)
        {
            if (this.kind != null && !this.paused)
            {
                this.time = Math.Min(this.time + (DateTime.Now - this.tick).TotalSeconds, this.Total());
            }
            this.tick = DateTime.Now;
            string name = method.Substring(method.IndexOf('.') + 1);
            if (method.StartsWith("Input."))
            {
                // Input methods only answer OK and move nothing, where XBMC moves through its
                // menus on them.
                return "OK";
            }
            if (method.StartsWith("Player.") || method.StartsWith("AudioPlayer.") || method.StartsWith("VideoPlayer."))
            {
                return this.Player(name, args);
            }
            switch (method)
            {
                case "JSONRPC.Ping":
                    return "pong";
                case "JSONRPC.Version":
                    return new JObject { { "version", 2 } };
                case "AudioPlaylist.GetItems":
                case "VideoPlaylist.GetItems":
                    return new JObject { { "items", this.playlist }, { "current", this.current } };
                case "XBMC.GetVolume":
                    return this.muted ? 0 : this.volume;
                case "XBMC.SetVolume":
                    this.volume = Math.Max(0, Math.Min(100, (int)args["value"]));
                    return this.volume;
                case "XBMC.ToggleMute":
                    this.muted = !this.muted;
                    return this.muted ? 0 : this.volume;
                case "XBMC.Play":
                case "Player.Open":
                    this.Play(args["item"] ?? args);
                    return "OK";
                case "VideoLibrary.GetMovies":
                    return new JObject { { "movies", this.movies } };
                case "VideoLibrary.GetTVShows":
                    return new JObject { { "tvshows", this.shows } };
                case "VideoLibrary.GetSeasons":
                    var seasons = this.Where(this.episodes, "tvshowid", args["tvshowid"]).Select(e => (int)e["season"]).Distinct();
                    // The season's number comes only when it is asked for.
                    var numbered = args["fields"] != null && args["fields"].Any(f => (string)f == "season");
                    return new JObject { { "seasons", new JArray(seasons.Select(s => numbered ? new JObject { { "season", s }, { "label", "Season " + s } } : new JObject { { "label", "Season " + s } })) } };
                case "VideoLibrary.GetEpisodes":
                    var showEpisodes = this.Where(this.Where(this.episodes, "tvshowid", args["tvshowid"]), "season", args["season"]);
                    return new JObject { { "episodes", new JArray(showEpisodes) } };
                case "VideoLibrary.GetMusicVideos":
                    return new JObject { { "musicvideos", new JArray() } };
                case "AudioLibrary.GetArtists":
                    return new JObject { { "artists", this.artists } };
                case "AudioLibrary.GetAlbums":
                    return new JObject { { "albums", this.albums } };
                case "AudioLibrary.GetSongs":
                    var found = this.Where(this.Where(this.songs, "artistid", args["artistid"]), "albumid", args["albumid"]);
                    found = this.Where(this.Where(found, "artist", args.SelectToken("filter.artist")), "album", args.SelectToken("filter.album"));
                    return new JObject { { "songs", new JArray(found) } };
                default:
                    throw new ArgumentException("Method not found: " + method);
            }
        }

        /// <summary>
        /// The items whose key equals value; all of them when value is null.
        /// </summary>
        private JToken[] Where(System.Collections.Generic.IEnumerable<JToken> items, string key, JToken value)
        {
            return items.Where(i => value == null || JToken.DeepEquals(i[key], value)).ToArray();
        }

        private double Total()
        {
            return this.kind == null ? 0 : (double)this.playlist[this.current]["duration"];
        }

        /// <summary>
        /// Starts a movie alone, an episode within its season, a song within its album.
        /// </summary>
        private void Play(JToken item)
        {
            JToken[] list;
            JToken chosen;
            if (item["songid"] != null)
            {
                chosen = this.Where(this.songs, "songid", item["songid"]).Single();
                list = this.Where(this.songs, "albumid", chosen["albumid"]);
                this.kind = "audio";
            }
            else if (item["episodeid"] != null)
            {
                chosen = this.Where(this.episodes, "episodeid", item["episodeid"]).Single();
                list = this.Where(this.Where(this.episodes, "tvshowid", chosen["tvshowid"]), "season", chosen["season"]);
                this.kind = "video";
            }
            else
            {
                chosen = this.Where(this.movies, "movieid", item["movieid"]).Single();
                list = new[] { chosen };
                this.kind = "video";
            }
            this.playlist = new JArray(list.Select(i => new JObject { { "id", i.First.First }, { "label", i["label"] }, { "duration", i["duration"] } }));
            this.current = Array.IndexOf(list, chosen);
            this.time = 0;
            this.paused = false;
        }

        private JToken Player(string name, JToken args)
        {
            switch (name)
            {
                case "GetActivePlayers":
                    return new JObject { { "audio", this.kind == "audio" }, { "video", this.kind == "video" }, { "picture", false } };
                case "GetTime":
                    return new JObject { { "time", (int)this.time }, { "total", (int)this.Total() }, { "paused", this.paused }, { "playing", this.kind != null } };
                case "GetItem":
                    return new JObject { { "item", new JObject { { "label", this.kind == null ? "" : this.playlist[this.current]["label"] } } } };
            }
            if (this.kind == null)
            {
                return "OK";
            }
            switch (name)
            {
                case "PlayPause":
                    this.paused = !this.paused;
                    return new JObject { { "paused", this.paused }, { "playing", true } };
                case "Stop":
                    this.kind = null;
                    this.time = 0;
                    break;
                case "SkipNext":
                case "SkipPrevious":
                    this.current = Math.Max(0, Math.Min(this.playlist.Count - 1, this.current + (name == "SkipNext" ? 1 : -1)));
                    this.time = 0;
                    break;
                case "Forward":
                case "Rewind":
                    // Forward and Rewind jump 10 seconds here; XBMC changes the playback speed on
                    // them.
                    this.time = Math.Max(0, Math.Min(this.Total(), this.time + (name == "Forward" ? 10 : -10)));
                    break;
                case "SeekTime":
                    this.time = Math.Max(0, Math.Min(this.Total(), (double)args["value"]));
                    break;
                case "SeekPercentage":
                    this.time = this.Total() * (double)args["value"] / 100;
                    break;
                case "Record":
                    break;
                default:
                    throw new ArgumentException("Method not found: " + name);
            }
            return "OK";
        }
    }
}

// Stand-in for Spotify's web services as Spotify Advanced reaches them: the desktop program's local
// helper (token, csrf key, status, play), the token service, the cover art service with the
// covers themselves, and the search and lookup service, over a small catalogue in memory. Playing
// a track really changes the status.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class SpotifyHost : HttpHost
    {
        /// <summary>
        /// Artist, album, then the album's tracks.
        /// </summary>
        private static readonly string[][] Catalogue =
        {
            new[] { "Ada Lark", "Paper Boats", "Harbour", "Low Tide" },
            new[] { "Ada Lark", "Glass Road", "Amber", "Signal" },
            new[] { "The Tin Drums", "Night Bus", "Last Stop", "Rain on Glass" },
        };

        private class Entry
        {
            public string Kind;
            public string Name;
            public string Uri;
            public Entry Parent;
        }

        private List<Entry> entries = new List<Entry>();
        private Entry track;
        private bool playing = true;
        private Stopwatch played = Stopwatch.StartNew();
        private string oauth = "oauth-" + Guid.NewGuid().ToString("N");
        private string csrf = "csrf-" + Guid.NewGuid().ToString("N");

        public SpotifyHost()
        {
            foreach (string[] row in Catalogue)
            {
                Entry artist = this.entries.FirstOrDefault(e => e.Name == row[0]) ?? this.Add("artist", row[0], null);
                Entry album = this.Add("album", row[1], artist);
                foreach (string name in row.Skip(2))
                {
                    this.Add("track", name, album);
                }
            }
            this.track = this.entries.First(e => e.Kind == "track");
        }

        /// <summary>
        /// A 22-digit id as Spotify's (base 62), made from the name: "spotify:track:000000000000000Harbour".
        /// </summary>
        private Entry Add(string kind, string name, Entry parent)
        {
            string id = name.Replace(" ", "").PadLeft(22, '0');
            var entry = new Entry { Kind = kind, Name = name, Uri = "spotify:" + kind + ":" + id, Parent = parent };
            this.entries.Add(entry);
            return entry;
        }

        protected override void Handle(HttpListenerContext context, string body)
        {
            var query = context.Request.QueryString;
            string path = context.Request.Url.AbsolutePath;
            this.Log(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
            if (path == "/token")
            {
                this.Json(context, new JObject { ["t"] = this.oauth });
            }
            else if (path == "/simplecsrf/token.json")
            {
                this.Json(context, new JObject { ["token"] = this.csrf });
            }
            else if (path.StartsWith("/remote/"))
            {
                this.Json(context, this.Remote(path, query["oauth"], query["csrf"], query["uri"], query["context"]));
            }
            else if (path == "/oembed/")
            {
                string id = query["url"].Split(':').Last();
                // The cover link points back to this host, not to Spotify's image servers.
                this.Json(context, new JObject { ["thumbnail_url"] = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/cover/" + id + ".jpg" });
            }
            else if (path.StartsWith("/cover/"))
            {
                this.Reply(context, Cover(path), "image/jpeg");
            }
            else if (path.StartsWith("/search/1/"))
            {
                string kind = Path.GetFileNameWithoutExtension(path);
                var found = this.entries.Where(e => e.Kind == kind && e.Name.IndexOf(query["q"], StringComparison.OrdinalIgnoreCase) >= 0);
                this.Json(context, new JObject { [kind + "s"] = new JArray(found.Select(Item)) });
            }
            else if (path == "/lookup/1/.json")
            {
                Entry entry = this.entries.First(e => e.Uri == query["uri"]);
                string extras = query["extras"];
                JObject item = Item(entry);
                item[extras + "s"] = new JArray(this.entries.Where(e => e.Parent == entry && e.Kind == extras)
                    .Select(e => entry.Kind == "artist" ? new JObject { [extras] = Item(e) } : Item(e)));
                this.Json(context, new JObject { [entry.Kind] = item });
            }
            else
            {
                this.Reply(context, "not found", "text/plain", 404);
            }
        }

        /// <summary>
        /// The local helper's calls, which need the token and the csrf key it gave.
        /// </summary>
        private JObject Remote(string path, string oauth, string csrf, string uri, string context)
        {
            if (oauth != this.oauth || csrf != this.csrf)
            {
                return new JObject { ["error"] = new JObject { ["type"] = "4102", ["message"] = "Invalid OAuth token or csrf key" } };
            }
            if (path == "/remote/play.json")
            {
                Entry entry = this.entries.FirstOrDefault(e => e.Uri == uri && e.Kind == "track");
                if (entry == null)
                {
                    return new JObject { ["error"] = new JObject { ["type"] = "4303", ["message"] = "Unknown track " + uri } };
                }
                this.Log("play " + entry.Name + " in " + context);
                this.track = entry;
                this.playing = true;
                this.played.Restart();
            }
            // Any other /remote/ path, pause.json among them, only returns the status, so playing
            // never turns false; the desktop helper pauses or resumes on pause.json.
            Entry album = this.track.Parent;
            // Shuffle, repeat and volume are fixed, and every track is 200 seconds long, with the
            // position capped there; the helper reports the real track's length.
            return new JObject
            {
                ["playing"] = this.playing,
                ["shuffle"] = false,
                ["repeat"] = false,
                ["volume"] = 0.5,
                ["playing_position"] = Math.Min(200, this.played.Elapsed.TotalSeconds),
                ["track"] = new JObject
                {
                    ["length"] = 200,
                    ["track_resource"] = Resource(this.track),
                    ["album_resource"] = Resource(album),
                    ["artist_resource"] = Resource(album.Parent)
                }
            };
        }

        private static JObject Resource(Entry entry)
        {
            return new JObject { ["name"] = entry.Name, ["uri"] = entry.Uri };
        }

        private static JObject Item(Entry entry)
        {
            return new JObject { ["name"] = entry.Name, ["href"] = entry.Uri };
        }

        /// <summary>
        /// A 64x64 cover in one colour taken from the album's id.
        /// </summary>
        private static byte[] Cover(string path)
        {
            using (var bitmap = new Bitmap(64, 64))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(path.GetHashCode() | unchecked((int)0xFF000000)));
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private void Json(HttpListenerContext context, JObject json)
        {
            this.Reply(context, json.ToString(), "application/json");
        }
    }
}

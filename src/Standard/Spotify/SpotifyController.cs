using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Standard.Spotify
{
    /// <summary>
    /// Drives the Spotify desktop program through its main window: WM_APPCOMMAND media commands,
    /// the playing "Artist – Track" read from the window title ("Spotify - Artist – Track"), clicks
    /// on its sliders and its shortcut keys. Also reads the users and playlists of Spotify's local
    /// data, and searches the lookup service.
    /// </summary>
    public class SpotifyController
    {
        private const int WM_APPCOMMAND = 0x0319;
        private const string TitlePrefix = "Spotify - ";
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int MK_LBUTTON = 1;

        /// <summary>
        /// Where the sliders lie in the window's client area: their ends as parts of its width, on
        /// a line this many pixels above its bottom.
        /// </summary>
        private const double PositionLeft = 0.25, PositionRight = 0.75, VolumeLeft = 0.8, VolumeRight = 0.95;
        private const int SliderBottom = 20;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// The users' folders ("NAME-user") of Spotify's local data.
        /// </summary>
        private static string UsersPath
        {
            get { return Path.Combine(Environment.ExpandEnvironmentVariables("%APPDATA%"), "Spotify", "Users"); }
        }

        private InteropController window = new InteropController("SpotifyMainWindow", "Spotify");

        /// <summary>
        /// The playing track as the window title shows it; null when Spotify is not running.
        /// </summary>
        public SpotifyInfo GetInfo()
        {
            IntPtr handle = this.window.Handle;
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            var info = new SpotifyInfo();
            string title = TaskActions.GetWindowText(handle);
            if (title.StartsWith(TitlePrefix))
            {
                string[] parts = title.Substring(TitlePrefix.Length).Split(new[] { " \u2013 " }, 2, StringSplitOptions.None);
                info.Artist = parts[0];
                info.Track = parts.Length > 1 ? parts[1] : null;
                info.IsPlaying = true;
            }
            return info;
        }

        public void Play()
        {
            SpotifyInfo info = this.GetInfo();
            if (info != null && !info.IsPlaying)
            {
                this.Send(SpotifyCommand.PlayPause);
            }
        }

        public void Pause()
        {
            SpotifyInfo info = this.GetInfo();
            if (info != null && info.IsPlaying)
            {
                this.Send(SpotifyCommand.PlayPause);
            }
        }

        public void PlayPause()
        {
            this.Send(SpotifyCommand.PlayPause);
        }

        public void Next()
        {
            this.Send(SpotifyCommand.NextTrack);
        }

        public void Previous()
        {
            this.Send(SpotifyCommand.PreviousTrack);
        }

        public void Stop()
        {
            this.Send(SpotifyCommand.Stop);
        }

        public void VolumeUp()
        {
            this.Send(SpotifyCommand.VolumeUp);
        }

        public void VolumeDown()
        {
            this.Send(SpotifyCommand.VolumeDown);
        }

        public void Mute()
        {
            this.Send(SpotifyCommand.Mute);
        }

        /// <summary>
        /// Clicks the volume slider at the percentage given (the window must be open).
        /// </summary>
        public void SetVolume(int percent)
        {
            this.Click(VolumeLeft, VolumeRight, percent);
        }

        /// <summary>
        /// Clicks the position slider at the percentage of the track given.
        /// </summary>
        public void SetPosition(int percent)
        {
            this.Click(PositionLeft, PositionRight, percent);
        }

        public void ToggleShuffle()
        {
            this.Shortcut(VKC.VK_S);
        }

        public void ToggleRepeat()
        {
            this.Shortcut(VKC.VK_R);
        }

        public List<string> GetUsernames()
        {
            var names = new List<string>();
            if (Directory.Exists(UsersPath))
            {
                foreach (string folder in Directory.GetDirectories(UsersPath, "*-user").OrderBy(f => f))
                {
                    string name = Path.GetFileName(folder);
                    names.Add(name.Substring(0, name.Length - "-user".Length));
                }
            }
            return names;
        }

        /// <summary>
        /// The user's playlists, one cache file each in the user's "playlists" folder; a file that
        /// cannot be read is logged and left out.
        /// </summary>
        public List<Playlist> GetPlaylists(IRemoteHost host, string user)
        {
            var playlists = new List<Playlist>();
            string folder = Path.Combine(UsersPath, user + "-user", "playlists");
            if (!Directory.Exists(folder))
            {
                return playlists;
            }
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                try
                {
                    SFile data = SReader.Read(file);
                    playlists.Add(new Playlist(data) { Name = data.Name, LongURI = "spotify:user:" + user + ":playlist:" + data.ID });
                }
                catch (Exception e)
                {
                    host.LogWarning("Spotify playlist not read: " + file, e);
                }
            }
            return playlists;
        }

        public SpotifySearch Search(string query)
        {
            string q = Uri.EscapeDataString(query);
            return new SpotifySearch
            {
                Artists = Results(Lookup("search/1/artist.json?q=" + q)["artists"], "artist", null),
                Albums = Results(Lookup("search/1/album.json?q=" + q)["albums"], "album", null),
                Tracks = Results(Lookup("search/1/track.json?q=" + q)["tracks"], "track", null)
            };
        }

        /// <summary>
        /// The items of one kind (extras: "album", "track") of an artist or album (type), each
        /// played in the context of that href.
        /// </summary>
        public List<SpotifySearchResult> Lookup(string type, string extras, string href)
        {
            JObject json = Lookup("lookup/1/.json?uri=" + Uri.EscapeDataString(href) + "&extras=" + extras);
            return Results(json[type][extras + "s"], extras, href);
        }

        private static JObject Lookup(string path)
        {
            return JObject.Parse(SpotifyLocalApi.Get(SpotifyAdvancedRemote.LookupAddress + path));
        }

        /// <summary>
        /// An item may come wrapped in an object named after its kind.
        /// </summary>
        private static List<SpotifySearchResult> Results(JToken items, string kind, string context)
        {
            return items.Select(item => item[kind] ?? item).Select(item => new SpotifySearchResult
            {
                Name = (string)item["name"],
                Href = (string)item["href"],
                Context = context
            }).ToList();
        }

        /// <summary>
        /// Ctrl and the key, pressed in the Spotify window.
        /// </summary>
        private void Shortcut(VKC key)
        {
            if (this.window.Handle != IntPtr.Zero)
            {
                TaskActions.SwitchToWait("SpotifyMainWindow", null);
                KeyboardActions.KeyStroke(VKC.VK_CONTROL, key);
            }
        }

        private void Click(double left, double right, int percent)
        {
            IntPtr handle = this.window.Handle;
            RECT rect;
            if (handle == IntPtr.Zero || !GetClientRect(handle, out rect))
            {
                return;
            }
            int x = rect.Left + (int)((rect.Right - rect.Left) * (left + (right - left) * percent / 100));
            int y = rect.Bottom - SliderBottom;
            this.window.Send(WM_LBUTTONDOWN, MK_LBUTTON, (y << 16) | x);
            this.window.Send(WM_LBUTTONUP, 0, (y << 16) | x);
        }

        private void Send(SpotifyCommand command)
        {
            this.window.Send(WM_APPCOMMAND, 0, (int)command);
        }
    }

    /// <summary>
    /// A playlist of the local cache; its tracks are the cache file's records of three strings
    /// (the track's id, name and artist).
    /// </summary>
    public class Playlist
    {
        private SFile file;

        internal Playlist(SFile file)
        {
            this.file = file;
        }

        public string Name { get; set; }
        public string LongURI { get; set; }

        public List<Track> GetTracks()
        {
            var tracks = new List<Track>();
            foreach (SBlock block in this.file.Groups.SelectMany(g => g.Blocks))
            {
                var strings = block.Records.OfType<SString>().ToList();
                if (strings.Count >= 3)
                {
                    tracks.Add(new Track { LongURI = "spotify:track:" + strings[0].AsURI, Name = strings[1].AsText, Artist = strings[2].AsText });
                }
            }
            return tracks;
        }
    }

    public class Track
    {
        public string Name { get; set; }
        public string Artist { get; set; }
        public string LongURI { get; set; }
    }
}

// Stand-in for VLC's web interface (`Hosts.exe vlc PORT`): requests/status.xml and
// requests/playlist_jstree.xml over a small playlist in memory (a folder and items with ids and
// durations); each command of status.xml changes that player. HTTP Basic auth with the password
// "vlcremote" and no user name, as VLC asks it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace Hosts
{
    public class VlcHost : HttpHost
    {
        private class Item
        {
            public int Id;
            public string Name;
            public int Duration;
            public List<Item> Children = new List<Item>();
        }

        public string Password = "vlcremote";

        private Item root;
        private List<Item> items;
        private int current;
        private string state = "playing";
        private int volume = 256;
        private bool fullscreen;
        private int offset;
        private Stopwatch clock = Stopwatch.StartNew();

        public VlcHost()
        {
            var music = new Item { Id = 2, Name = "Music" };
            music.Children.Add(new Item { Id = 3, Name = "intro.mp3", Duration = 180 });
            music.Children.Add(new Item { Id = 4, Name = "song.mp3", Duration = 240 });
            var playlist = new Item { Id = 1, Name = "Playlist" };
            playlist.Children.Add(new Item { Id = 5, Name = "clip.avi", Duration = 360 });
            playlist.Children.Add(music);
            this.root = new Item();
            this.root.Children.Add(playlist);
            this.root.Children.Add(new Item { Id = 6, Name = "Media Library" });
            this.items = new List<Item>();
            this.Collect(this.root);
        }

        private void Collect(Item item)
        {
            foreach (var child in item.Children)
            {
                if (child.Duration > 0)
                {
                    this.items.Add(child);
                }
                this.Collect(child);
            }
        }

        /// <summary>
        /// The playing time: it runs on while playing, up to the item's length.
        /// </summary>
        private int Time
        {
            get
            {
                var time = this.offset + (this.state == "playing" ? (int)this.clock.Elapsed.TotalSeconds : 0);
                return Math.Min(time, this.items[this.current].Duration);
            }
            set
            {
                this.offset = Math.Max(0, Math.Min(value, this.items[this.current].Duration));
                this.clock.Restart();
            }
        }

        private void Go(int index, string state)
        {
            this.current = (index + this.items.Count) % this.items.Count;
            this.state = state;
            this.Time = 0;
        }

        protected override void Handle(HttpListenerContext context, string body)
        {
            var request = context.Request;
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(":" + this.Password));
            if (request.Headers["Authorization"] != expected)
            {
                this.Log("401 " + request.Url.PathAndQuery);
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"VLC stream\"");
                this.Reply(context, "", "text/plain", 401);
                return;
            }
            if (request.Url.AbsolutePath == "/requests/playlist_jstree.xml")
            {
                this.Log("playlist");
                this.Reply(context, "<root>" + this.Tree(this.root) + "</root>");
                return;
            }
            if (request.Url.AbsolutePath != "/requests/status.xml")
            {
                this.Log("404 " + request.Url.AbsolutePath);
                this.Reply(context, "", "text/plain", 404);
                return;
            }
            var command = request.QueryString["command"];
            var val = request.QueryString["val"];
            switch (command)
            {
                case null:
                    break;
                case "pl_pause":
                    var time = this.Time;
                    this.state = this.state == "playing" ? "paused" : "playing";
                    this.Time = time;
                    break;
                case "pl_stop":
                    this.Go(this.current, "stopped");
                    break;
                case "pl_next":
                    this.Go(this.current + 1, "playing");
                    break;
                case "pl_previous":
                    this.Go(this.current - 1, "playing");
                    break;
                case "pl_play":
                    // With no id nothing starts and the state stays as it was; VLC's pl_play
                    // without an id plays the playlist from where it is.
                    var index = this.items.FindIndex(i => i.Id.ToString() == request.QueryString["id"]);
                    if (index >= 0)
                    {
                        this.Go(index, "playing");
                    }
                    break;
                case "fullscreen":
                    this.fullscreen = !this.fullscreen;
                    break;
                case "volume":
                    this.volume = Math.Max(0, Math.Min(512, Relative(val, this.volume)));
                    break;
                case "seek":
                    // Only a whole number of seconds with an optional sign, or a plain percentage,
                    // can be read here; VLC also takes hour, minute and second units and signed
                    // percentages, which int.Parse does not accept.
                    this.Time = val.EndsWith("%") ? this.items[this.current].Duration * int.Parse(val.TrimEnd('%')) / 100 : Relative(val, this.Time);
                    break;
                default:
                    this.Log("unknown command " + command);
                    break;
            }
            var item = this.items[this.current];
            this.Log((command ?? "status") + (val != null ? " " + val : "") + ": " + this.state + " " + item.Name + " " + this.Time + "/" + item.Duration + " volume " + this.volume);
            var information = this.state == "stopped" ? "" :
                "<information><category name=\"meta\"><info name=\"filename\">" + SecurityElement.Escape(item.Name) + "</info></category></information>";
            // The reply carries only fullscreen, volume, length, time, state and the file name;
            // VLC's status.xml has many more fields, such as loop, random and rate.
            this.Reply(context, "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root><fullscreen>" + this.fullscreen.ToString().ToLower() +
                "</fullscreen><volume>" + this.volume + "</volume><length>" + item.Duration + "</length><time>" + this.Time +
                "</time><state>" + this.state + "</state>" + information + "</root>");
        }

        /// <summary>
        /// "+20" and "-20" change a value, "20" sets it.
        /// </summary>
        private static int Relative(string val, int now)
        {
            var number = int.Parse(val);
            return val.StartsWith("+") || val.StartsWith("-") ? now + number : number;
        }

        private string Tree(Item item)
        {
            return string.Concat(item.Children.Select(c => "<item id=\"plid_" + c.Id + "\" name=\"" + SecurityElement.Escape(c.Name) + "\"" +
                (c.Duration > 0 ? " duration=\"" + c.Duration + "\"" : "") + ">" + this.Tree(c) + "</item>"));
        }
    }
}

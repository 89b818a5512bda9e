/*
 * Sends player, playlist and general control requests to XBMC over a shared JsonRpcClient.
 * XbmcPlayer and XbmcPlaylist build method names by prefixing the namespace given at construction,
 * so one class serves several players or playlists. Most reads return 0 or an empty string when
 * the reply is null. XbmcControl takes a version number and uses it to choose between XBMC.Play
 * and Player.Open when starting an item.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XbmcJson
{
    /// <summary>
    /// One player namespace of the interface: "AudioPlayer", "VideoPlayer", or "Player" for the
    /// generic one. Which players are active is asked of "Player" in every case; only version 2
    /// answers that with an object of flags, so on later versions neither reports active.
    /// </summary>
    public class XbmcPlayer
    {
        private JsonRpcClient client;
        private string name;

        public XbmcPlayer(JsonRpcClient client, string name)
        {
            this.client = client;
            this.name = name;
        }

        public bool IsAudioPlayerActive()
        {
            return this.IsActive("audio");
        }

        public bool IsVideoPlayerActive()
        {
            return this.IsActive("video");
        }

        private bool IsActive(string player)
        {
            JToken players = this.client.Call("Player.GetActivePlayers");
            // True only when the reply is an object whose flag for player is true. An array reply,
            // or a missing or null flag, gives false.
            return players is JObject && (bool?)players[player] == true;
        }

        public void PlayPause()
        {
            // Transport commands send no arguments and ignore the reply.
            this.client.Call(this.name + ".PlayPause");
        }

        public void Stop()
        {
            this.client.Call(this.name + ".Stop");
        }

        public void SkipPrevious()
        {
            this.client.Call(this.name + ".SkipPrevious");
        }

        public void SkipNext()
        {
            this.client.Call(this.name + ".SkipNext");
        }

        public void Rewind()
        {
            this.client.Call(this.name + ".Rewind");
        }

        public void Forward()
        {
            this.client.Call(this.name + ".Forward");
        }

        public void Record()
        {
            this.client.Call(this.name + ".Record");
        }

        public int GetTimePlayedSeconds()
        {
            return this.GetTime("time");
        }

        public int GetTimeTotalSeconds()
        {
            return this.GetTime("total");
        }

        private int GetTime(string key)
        {
            JToken time = this.client.Call(this.name + ".GetTime");
            // A null reply or a missing key gives 0. For example, with key "time" and the reply
            // {"time": 75, "total": 3600}, the result is 75.
            return time == null ? 0 : (int?)time[key] ?? 0;
        }

        /// <summary>
        /// Seeks to the given second.
        /// </summary>
        public void SeekTime(int seconds)
        {
            // Overload choice decides the meaning: SeekTime(5) takes this int overload and seeks
            // to second 5, while SeekTime(5.0) takes the double one and is read as a fraction.
            this.client.Call(this.name + ".SeekTime", new { value = seconds });
        }

        /// <summary>
        /// Seeks to the given fraction of the item (0 to 1), sent as a percentage.
        /// </summary>
        public void SeekTime(double fraction)
        {
            // For example, 0.25 is sent as value 25.
            this.client.Call(this.name + ".SeekPercentage", new { value = fraction * 100 });
        }

        public string GetCurrentItemAllFields()
        {
            JToken item = this.client.Call(this.name + ".GetItem");
            // The label is read from the nested item object. A null reply gives an empty string,
            // but a reply without item throws a NullReferenceException when label is read.
            return item == null ? "" : (string)item["item"]["label"];
        }
    }

    public class XbmcPlaylist
    {
        private JsonRpcClient client;
        private string name;

        public XbmcPlaylist(JsonRpcClient client, string name)
        {
            this.client = client;
            this.name = name;
        }

        public List<PlaylistItem> GetItemsAllFields()
        {
            // Reads the items list the same way the library classes do.
            return MediaItem.Items(this.client.Call(this.name + ".GetItems"), "items", t => new PlaylistItem(t));
        }

        public PlaylistItem GetCurrentItemAllFields()
        {
            JToken playlist = this.client.Call(this.name + ".GetItems");
            // current is a zero-based index into items: with current 2, the third entry is
            // returned. Unlike GetItemsAllFields, a null reply or a missing key throws.
            return new PlaylistItem(playlist["items"][(int)playlist["current"]]);
        }
    }

    /// <summary>
    /// XBMC's own methods (volume) and starting a library item; from version 3 on, an item is
    /// started with Player.Open.
    /// </summary>
    public class XbmcControl
    {
        private JsonRpcClient client;

        public XbmcControl(JsonRpcClient client)
        {
            this.client = client;
        }

        public void ToggleMute()
        {
            this.client.Call("XBMC.ToggleMute");
        }

        public int GetVolume(int version)
        {
            // The reply itself is read as the number; a null reply gives 0.
            return (int?)this.client.Call("XBMC.GetVolume") ?? 0;
        }

        public void SetVolume(int volume, int version)
        {
            this.client.Call("XBMC.SetVolume", new { value = volume });
        }

        public void PlayMovie(int id, int version)
        {
            this.Play(new { movieid = id }, version);
        }

        public void PlayEpisode(int show, int season, int episode, int version)
        {
            // All three ids go into one object. Version 2 or lower sends them as the parameters of
            // XBMC.Play; later versions nest them under item.
            this.Play(new { tvshowid = show, season = season, episodeid = episode }, version);
        }

        public void PlaySong(int id, int version)
        {
            this.Play(new { songid = id }, version);
        }

        private void Play(object item, int version)
        {
            // Version 3 and above call Player.Open with the item nested, e.g. {"item": {"movieid":
            // 7}}. Version 2 and below send {"movieid": 7} straight to XBMC.Play.
            if (version > 2)
            {
                this.client.Call("Player.Open", new { item = item });
            }
            else
            {
                this.client.Call("XBMC.Play", item);
            }
        }
    }
}

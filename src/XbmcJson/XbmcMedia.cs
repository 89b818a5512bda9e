/*
 * Maps entries of XBMC's JSON-RPC replies onto small typed objects. MediaItem reads the label and
 * the id, taken from the key each subclass passes to its constructor. Items walks one list inside
 * a result and builds an object per element with the given factory. Song also reads its genre, and
 * Season its season number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XbmcJson
{
    /// <summary>
    /// A library or playlist entry: its id (under the key its kind names) and its label.
    /// </summary>
    public class MediaItem
    {
        public int _id;
        public string Label;

        public MediaItem(JToken item, string idKey)
        {
            // A missing or null id becomes 0, so an id of 0 cannot be told apart from an absent
            // one.
            this._id = (int?)item[idKey] ?? 0;
            this.Label = (string)item["label"];
        }

        /// <summary>
        /// The entries of the result's list under key; none when there is no result.
        /// </summary>
        public static List<T> Items<T>(JToken result, string key, Func<JToken, T> create)
        {
            var items = new List<T>();
            // If either check fails, the empty list is returned, never null.
            if (result != null && result[key] != null)
            {
                foreach (JToken item in result[key])
                {
                    items.Add(create(item));
                }
            }
            return items;
        }
    }

    public class Movie : MediaItem
    {
        public Movie(JToken item) : base(item, "movieid")
        {
        }
    }

    public class TvShow : MediaItem
    {
        public TvShow(JToken item) : base(item, "tvshowid")
        {
        }
    }

    public class Season : MediaItem
    {
        public int _Season;

        /// <summary>
        /// Seasons take their id from tvshowid, so _id is the show's id and only _Season tells the
        /// seasons of one show apart.
        /// </summary>
        public Season(JToken item) : base(item, "tvshowid")
        {
            // A direct int cast, so an entry without season throws instead of defaulting the way
            // the id does.
            this._Season = (int)item["season"];
        }
    }

    public class Episode : MediaItem
    {
        public Episode(JToken item) : base(item, "episodeid")
        {
        }
    }

    public class MusicVideo : MediaItem
    {
        public MusicVideo(JToken item) : base(item, "musicvideoid")
        {
        }
    }

    public class Artist : MediaItem
    {
        public Artist(JToken item) : base(item, "artistid")
        {
        }
    }

    public class Album : MediaItem
    {
        public Album(JToken item) : base(item, "albumid")
        {
        }
    }

    /// <summary>
    /// Genre is the song's genres joined by ", ".
    /// </summary>
    public class Song : MediaItem
    {
        public string Genre;

        public Song(JToken item) : base(item, "songid")
        {
            // An entry with no genre key gets an empty string; otherwise the text comes from
            // Util.GetValueString with the key "label".
            this.Genre = item["genre"] == null ? "" : Util.GetValueString(item["genre"], "label");
        }
    }

    public class PlaylistItem : MediaItem
    {
        public PlaylistItem(JToken item) : base(item, "id")
        {
        }
    }
}

/*
 * Builds JSON-RPC requests for XBMC's video and audio libraries and turns each reply into typed
 * entries. Every method passes a method name, with optional arguments, to JsonRpcClient.Call. It
 * then hands the result to MediaItem.Items, together with the key of the list the result holds and
 * the constructor of the matching MediaItem subclass. A missing result or list yields an empty
 * list, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XbmcJson
{
    public class XbmcVideoLibrary
    {
        private JsonRpcClient client;

        public XbmcVideoLibrary(JsonRpcClient client)
        {
            this.client = client;
        }

        public List<Movie> GetMoviesAllFields()
        {
            return MediaItem.Items(this.client.Call("VideoLibrary.GetMovies"), "movies", t => new Movie(t));
        }

        public List<TvShow> GetTvShowsAllFields()
        {
            return MediaItem.Items(this.client.Call("VideoLibrary.GetTVShows"), "tvshows", t => new TvShow(t));
        }

        public List<Season> GetSeasonsAllFields(int show)
        {
            // Only season is asked for, and it must come back: Season's constructor casts
            // item["season"] straight to int.
            return MediaItem.Items(this.client.Call("VideoLibrary.GetSeasons", new { tvshowid = show, fields = new[] { "season" } }), "seasons", t => new Season(t));
        }

        public List<Episode> GetEpisodesAllFields(int show, int season)
        {
            JToken result = this.client.Call("VideoLibrary.GetEpisodes", new { tvshowid = show, season = season });
            return MediaItem.Items(result, "episodes", t => new Episode(t));
        }

        public List<MusicVideo> GetMusicVideosAllFields()
        {
            return MediaItem.Items(this.client.Call("VideoLibrary.GetMusicVideos"), "musicvideos", t => new MusicVideo(t));
        }
    }

    /// <summary>
    /// Songs are asked for with their genre; version 2 names the wanted fields "fields", later
    /// versions "properties".
    /// </summary>
    public class XbmcAudioLibrary
    {
        private JsonRpcClient client;

        public XbmcAudioLibrary(JsonRpcClient client)
        {
            this.client = client;
        }

        public List<Artist> GetArtists()
        {
            return MediaItem.Items(this.client.Call("AudioLibrary.GetArtists"), "artists", t => new Artist(t));
        }

        public List<Album> GetAlbumsAllFields()
        {
            return MediaItem.Items(this.client.Call("AudioLibrary.GetAlbums"), "albums", t => new Album(t));
        }

        public List<Song> GetSongsAllFields(int version)
        {
            // A JObject is used because the parameter name depends on version. Version 3 sends
            // {"properties": ["genre"]}; version 2 or lower sends {"fields": ["genre"]}.
            return this.GetSongs(new JObject { { version > 2 ? "properties" : "fields", new JArray("genre") } });
        }

        public List<Song> GetSongsByArtistNew(string artist)
        {
            // The name is nested under filter, as {"filter": {"artist": "Name"}}. The id-based
            // methods below send artistid or albumid at the top level instead.
            return this.GetSongs(new { filter = new { artist = artist } });
        }

        public List<Song> GetSongsByAlbumNew(string album)
        {
            return this.GetSongs(new { filter = new { album = album } });
        }

        public List<Song> GetSongsByArtistAllFields(int artist)
        {
            return this.GetSongs(new { artistid = artist });
        }

        public List<Song> GetSongsByAlbumAllFields(int album)
        {
            return this.GetSongs(new { albumid = album });
        }

        /// <summary>
        /// Shared by every song query: args changes only what is asked for, and the reply is always
        /// read from its songs list.
        /// </summary>
        private List<Song> GetSongs(object args)
        {
            return MediaItem.Items(this.client.Call("AudioLibrary.GetSongs", args), "songs", t => new Song(t));
        }
    }
}

/*
 * Implements the XBMC media-browsing remote: shared connection settings, a remote class that
 * defines a Back button above a list, and a handler that tracks where the user is in the library
 * and what to show there. When the remote is activated, the handler opens a JSON connection and
 * reads the API version and the current volume. Each tap on a list row reaches OnAction, which
 * either moves one level deeper or starts playback, and the remote then requests a state change.
 * GetState rebuilds the list from the nullable level fields. A tapped row's index is looked up in
 * a list fetched again at that moment, so a row maps to the right item only while the library
 * returns items in the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using XbmcJson;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;


/// <summary>
/// XBMC REMOTE CONTROL
/// </summary>

namespace RemoteServer.Remotes.XBMC
{
    /// <summary>
    /// Holds static settings that every XBMC remote shares, so a changed value applies to all of
    /// them at once.
    /// </summary>
    public abstract class XbmcBase : RemoteBase
    {
        #region Settings

        [Setting("The XBMC remote web interface password.", false)]
        public static string Password = "";

        [Setting("The XBMC remote web interface user name.", false)]
        public static string User = "xbmc";

        [Setting("The XBMC remote web interface host port.", false)]
        public static int Port = 8080;

        [Setting("The XBMC remote web interface host address.", false)]
        public static string Ip = "127.0.0.1";

        /// <summary>
        /// This value is passed unchanged to TaskActions.Start when the launch action arrives.
        /// </summary>
        [Setting("The Path to XMBC executable.", false)]
        public static string ExePath = @"%programfiles(x86)%\XBMC\XBMC.exe";

        #endregion Settings
    }

    //----------------- VIDEO

    [Remote("XBMC Media", "XBMC Media remote control.", "Zenvodor", "XBMC.Icon.png")]
    public class XBMCMediaRemote : XbmcBase
    {
        /// <summary>
        /// Holds all of the navigation state for this remote instance; the remote itself only
        /// forwards calls to it.
        /// </summary>
        private XbmcMediaHandler xbmcMedia;

        public XBMCMediaRemote()
        {
            xbmcMedia = new XbmcMediaHandler();
        }

        /// <summary>
        /// The Back button row has weight 0, so the list row below it fills the remaining space.
        /// Taps on the list send the "item" action, and opening the remote sends "launch".
        /// </summary>
        public override rLayout GetLayout() //Default layout for all XBMC remotes
        {
            return new rLayout
            {
                OnLaunch = "launch",
                Default = new rControl
                {
                    Type = rControlType.Column,
                    Children = new[]
                    {
                        new rControl { Type = rControlType.Row, Weight = 0, Children = new[] {
                            new rControl { Type = rControlType.Button, Text = "Back", OnClick = "back", } }, },
                        new rControl { Type = rControlType.Row, Children = new[] {
                            new rControl { ID = "lst", Type = rControlType.List, OnItem = "item"} }, },
                    },
                },
            };
        }

        public override rLayout GetState()
        {
            // The handler returns only a control with ID "lst", which is matched by ID to the list
            // declared in GetLayout.
            rLayout layout = xbmcMedia.GetState();
            return layout;
        }

        public override object OnAction(string action, rExtras extras)
        {
            // The handler's return value is discarded, and ChangeState runs after every action,
            // including unrecognised ones, so the client always receives a rebuilt list.
            xbmcMedia.OnAction(action, extras);
            base.ChangeState();
            return null;
        }

        public override void OnActivated()
        {

            // The handler swallows connection exceptions, so a failure surfaces only through the
            // IsConnected check below.
            xbmcMedia.OnActivated();

            //If there is no connection
            if (!xbmcMedia.IsConnected())
            {
                // The popup's single OK button has no OnClick, so it just dismisses the popup.
                base.ChangeState(new[]
                {
                    new rControl {
                        Type = rControlType.Popup,
                        Title = "XBMC Connection",
                        Text = "A connection to XBMC could not be established. We recommend version 11.0.\n\n" +
                            "1. Make sure XBMC is running on your computer.\n\n" +
                            "2. Allow control of XBMC via HTTP in XBMC > System > Network." +
                            " Unified Remote is pre-configured to use port 8080 and no password.",
                        Children = new[] {
                            new rControl { Type = rControlType.Button, Text = "OK" },
                        }
                    },
                });
            }

        }
    }

    //--------------- HANDLER FOR VIDEO MEDIA
    public class XbmcMediaHandler
    {
        /// <summary>
        /// Stores the volume read at activation; BTNMute restores this value when unmuting.
        /// </summary>
        private int volume;
        private InteropController interop;
        /// <summary>
        /// Stores the API version reported by the server, which is passed into each Control call
        /// and into GetSongsAllFields.
        /// </summary>
        private int version;
        private XbmcJson.XbmcConnection Xbmc;
        /// <summary>
        /// The drill-down fields hold different kinds of value: currentShow stores a TV show _id,
        /// currentSeason stores a season's _Season number, and currentMusic stores a row index into
        /// the artist, album or genre list.
        /// </summary>
        private int? currentShow = null;
        private int? currentSeason = null;
        private int? currentMusic = null;
        private int? type = null;
        private int? Mediatype = null;
        private int? musictype = null;
        /// <summary>
        /// Caches the song list most recently shown, so OnUpdateMusic can map a tapped row straight
        /// to a song without querying again.
        /// </summary>
        private List<Song> ShowSongs = new List<Song>();

        System.Windows.Forms.Timer UpdateTimerOne = new System.Windows.Forms.Timer();

        /// <summary>
        /// Each entry's position matches a case number in the switch that handles it. For example,
        /// "Music" is index 1 in MediaTypes and leads to UpdateMusic.
        /// </summary>
        string[] VideoTypes = { "Movies", "TV Shows" };
        string[] MediaTypes = { "Video", "Music" };
        string[] MusicTypes = { "Artist", "Album", "Genres" };


        public XbmcMediaHandler()
        {
            interop = new InteropController("XBMCapp","XBMC Media");
        }

        /// <summary>
        /// When no video category is chosen yet, the category names are listed; tapping one stores
        /// its index in type.
        /// </summary>
        private void UpdateVideo(List<rControl> items)
        {
            if (type == null)
            {
                foreach (String video in VideoTypes)
                    items.Add(new rControl { Type = rControlType.Label, Text = video });
            }
            else
            {
                switch (type)
                {
                    case 0:
                        GetMovies(items);
                        break;

                    case 1:
                        GetTV(items);
                        break;

                    case 2:
                        GetMusicVideos(items);
                        break;
                }
            }
        }

        private void GetMovies(List<rControl> items)
        {
            foreach (Movie Movie in ListMovies())
            {
                items.Add(new rControl { Type = rControlType.Label, Text = Movie.Label });
            }
        }

        /// <summary>
        /// This is a three-level drill-down. The show list appears while no show is chosen, seasons
        /// appear once a show is chosen, and episodes appear once a season is chosen as well.
        /// </summary>
        private void GetTV(List<rControl> items)
        {
            //Shows the Tv Show
            if (currentShow == null)
            {
                foreach (TvShow Show in ListTVShows())
                    items.Add(new rControl { Type = rControlType.Label, Text = Show.Label });
            }

            else
            {
                //Show the seasons
                if (currentSeason == null)
                    foreach (Season Season in ListSeason())
                        items.Add(new rControl { Type = rControlType.Label, Text = Season.Label });
                else //Lists the episodes
                    foreach (Episode Ep in ListEpisode())
                        items.Add(new rControl { Type = rControlType.Label, Text = Ep.Label });
            }
        }

        private void GetMusicVideos(List<rControl> items)
        {
            foreach (MusicVideo MusicVideo in ListMusicVideos())
            {
                items.Add(new rControl { Type = rControlType.Label, Text = MusicVideo.Label });
            }
        }

        private void UpdateMusic(List<rControl> items)
        {
            if (musictype == null)
            {
                foreach (String music in MusicTypes)
                    items.Add(new rControl { Type = rControlType.Label, Text = music });
            }
            else
            {
                switch (musictype)
                {
                    case 0:
                        GetArtists(items);
                        break;

                    case 1:
                        GetAlbums(items);
                        break;

                    case 2:
                        GetGenres(items);
                        break;
                }
            }
        }

        private void GetArtists(List<rControl> items)
        {
            if (currentMusic == null)
            {
                foreach (Artist Artist in ListArtist())
                {
                    items.Add(new rControl { Type = rControlType.Label, Text = Artist.Label });
                }
            }

            else
            {
                // The artist list is fetched again and indexed by the stored row. For example,
                // currentMusic = 3 selects the fourth artist, and that artist's songs are cached
                // in ShowSongs.
                ShowSongs = Xbmc.AudioLibrary.GetSongsByArtistAllFields(ListArtist()[currentMusic.Value]._id);
                foreach (Song Song in ShowSongs)
                    items.Add(new rControl { Type = rControlType.Label, Text = Song.Label });
            }
        }


        private void GetAlbums(List<rControl> items)
        {
            if (currentMusic == null)
            {
                foreach (Album Album in ListAlbum())
                {
                    items.Add(new rControl { Type = rControlType.Label, Text = Album.Label });
                }
            }

            else
            {
                ShowSongs = Xbmc.AudioLibrary.GetSongsByAlbumAllFields(ListAlbum()[currentMusic.Value]._id);
                foreach (Song Song in ShowSongs)
                    items.Add(new rControl { Type = rControlType.Label, Text = Song.Label });
            }
        }

        /// <summary>
        /// Genres are not queried from the server; they are built from the genre field of every
        /// song.
        /// </summary>
        private void GetGenres(List<rControl> items)
        {
            if (currentMusic == null)
            {
                //Get the Genres
                List<Genres> AllGenres = ListGenres();

                // Each row shows the genre name and its song count separated by two tabs, for
                // example "Rock\t\t12".
                foreach (Genres genre in AllGenres)
                    items.Add(new rControl { Type = rControlType.Label, Text = genre.ToString() });
            }

            else
            {
                // ListGenres is rebuilt in first-seen song order, so currentMusic picks the same
                // genre only if the song order has not changed.
                ShowSongs = ListGetSongsByGenre(ListGenres()[currentMusic.Value].Name);
                foreach (Song Song in ShowSongs)
                {
                    items.Add(new rControl { Type = rControlType.Label, Text = Song.Label });
                }
            }
        }

        /// <summary>
        /// Builds the list by following the level fields from the outermost inward. Mediatype
        /// chooses Video or Music, and the sub-handlers go deeper from there.
        /// </summary>
        public rLayout GetState()
        {
            rControl list = new rControl { ID = "lst" };

            List<rControl> items = new List<rControl>();

            if (Mediatype == null)
            {
                foreach (String media in MediaTypes)
                    items.Add(new rControl { Type = rControlType.Label, Text = media });
            }

            else
            {
                switch (Mediatype)
                {
                    case 0:
                        UpdateVideo(items);
                        break;

                    case 1:
                        UpdateMusic(items);
                        break;
                }

            }

            // The whole children array is replaced, so the client sees only the rows for the
            // current level.
            list.Children = items.ToArray();

            //Display The Items
            rLayout layout = new rLayout();
            layout.Controls = new List<rControl>();
            layout.Controls.Add(list);


            return layout;
        }

        public object OnAction(string action, rExtras extras)
        {
            switch (action)
            {
                case "launch":
                    TaskActions.Start(XbmcBase.ExePath);
                    break;

                case "item":
                    if (Mediatype == null)
                    {
                        // If the extras carry no "item" value, row 0 is assumed.
                        Mediatype = extras.GetInt("item", 0);
                    }

                    else
                    {
                        switch (Mediatype)
                        {
                            case 0:
                                OnUpdateVideos(extras.GetInt("item", 0));
                                break;

                            case 1:
                                OnUpdateMusic(extras.GetInt("item", 0));
                                break;
                        }

                    }
                    break;

                // Back clears only the innermost level that is set, so the order of these checks
                // matters. For example, in Music > Album > songs, the first Back clears
                // currentMusic, the second clears musictype, and the third clears Mediatype.
                case "back":
                    if (currentSeason != null)
                    {
                        currentSeason = null;

                    }

                    else if (currentShow != null)
                    {
                        currentShow = null;

                    }

                    else if (currentMusic != null)
                    {
                        currentMusic = null;

                    }

                    else if (type != null)
                    {
                        type = null;

                    }

                    else if (musictype != null)
                    {
                        musictype = null;

                    }

                    else if (Mediatype != null)
                    {
                        Mediatype = null;
                    }


                    break;
            }
            return null;
        }

        /// <summary>
        /// The first tap chooses the category. Later taps either play the item or go one level
        /// deeper into TV shows.
        /// </summary>
        private void OnUpdateVideos(int Item)
        {
            if (type == null)
            {
                type = Item;
            }

            else
            {
                if (type == 0)
                {
                    // PlayMovie is given the item's _id, and music videos below use the same call.
                    Xbmc.Control.PlayMovie(ListMovies()[Item]._id,version);
                    
                }

                else if (type == 2)
                {
                    Xbmc.Control.PlayMovie(ListMusicVideos()[Item]._id,version);
                }
                else
                {
                    if (currentShow == null)
                    {
                        // The show's _id is stored rather than the row index, because ListSeason
                        // and PlayEpisode need the id.
                        currentShow = ListTVShows()[Item]._id;

                    }

                    else
                    {
                        if (currentSeason == null)
                        {
                            ListSeason();
                            // The season number is stored rather than the row index; ListEpisode
                            // and PlayEpisode take it together with the show id.
                            currentSeason = ListSeason()[Item]._Season;
                        }

                        else
                        {
                            int id = ListEpisode()[Item]._id;
                            // Plays the episode using the show id, the season number and the
                            // episode's own _id.
                            Xbmc.Control.PlayEpisode(currentShow.Value, currentSeason.Value, id,version);


                        }
                    }
                }
            }
        }
        /// <summary>
        /// The first tap chooses artist, album or genre, the second chooses an entry, and the third
        /// plays a song from ShowSongs.
        /// </summary>
        private void OnUpdateMusic(int Item)
        {
            if (musictype == null)
            {
                musictype = Item;
            }

            else
            {
                if (currentMusic == null)
                {
                    currentMusic = Item;
                }
                else
                {
                    // Item indexes the songs cached by the last GetState, so it matches the rows
                    // the user actually saw.
                    Xbmc.Control.PlaySong(ShowSongs[Item]._id,version);
                }
            }
        }


        /// <summary>
        /// The audio and video players are checked independently, so if both report as active, both
        /// are toggled.
        /// </summary>
        private void BTNPlayPause()
        {
            //Play or Pause audio
            if (Xbmc.Player.IsAudioPlayerActive())
            {
                Xbmc.AudioPlayer.PlayPause();
            }

            //Play or Pause Video
            if (Xbmc.Player.IsVideoPlayerActive())
            {
                Xbmc.VideoPlayer.PlayPause();
            }
        }

        private void BTNMute()
        {
            //Mute Audio
            if (Xbmc.Control.GetVolume(version) > 0)
            {
                Xbmc.Control.SetVolume(0,version);
            }

            else
            {
                Xbmc.Control.SetVolume(volume,version);

            }
        }

        private void BTNStop()
        {
            // Like play/pause, stop is sent to each player that reports as active.
            if (Xbmc.Player.IsAudioPlayerActive())
            {
                Xbmc.AudioPlayer.Stop();
            }

            //Stop Video
            if (Xbmc.Player.IsVideoPlayerActive())
            {
                Xbmc.VideoPlayer.Stop();
            }
        }



        private List<XbmcJson.TvShow> ListTVShows()
        {
            return Xbmc.VideoLibrary.GetTvShowsAllFields();
        }

        private List<XbmcJson.Season> ListSeason()
        {
            // The cast throws if currentShow is null, so this may only be called after a show is
            // chosen.
            return Xbmc.VideoLibrary.GetSeasonsAllFields((int)currentShow);
        }

        private List<XbmcJson.Episode> ListEpisode()
        {
            return Xbmc.VideoLibrary.GetEpisodesAllFields((int)currentShow, (int)currentSeason);
        }

        private List<XbmcJson.Movie> ListMovies()
        {
            return Xbmc.VideoLibrary.GetMoviesAllFields();
        }

        private List<XbmcJson.MusicVideo> ListMusicVideos()
        {
            return Xbmc.VideoLibrary.GetMusicVideosAllFields();
        }

        private List<XbmcJson.Artist> ListArtist()
        {
            return Xbmc.AudioLibrary.GetArtists();
        }

        private List<XbmcJson.Album> ListAlbum()
        {
            return Xbmc.AudioLibrary.GetAlbumsAllFields();
        }

        /// <summary>
        /// Fetches every song and keeps those whose genre string is exactly equal to the argument;
        /// matching is case-sensitive.
        /// </summary>
        private List<XbmcJson.Song> ListGetSongsByGenre(string genre)
        {
            List<XbmcJson.Song> AllSongs = Xbmc.AudioLibrary.GetSongsAllFields(version);
            List<XbmcJson.Song> GenreSongs = new List<XbmcJson.Song>();
            foreach (Song song in AllSongs)
            {
                if (song.Genre == genre)
                {
                    GenreSongs.Add(song);
                }
            }
            return GenreSongs;
        }

        /// <summary>
        /// Counts songs per genre. The first song of a genre adds an entry with Count 1, and each
        /// later song increments it. For example, three Rock songs give one entry with Count 3.
        /// </summary>
        private List<Genres> ListGenres()
        {
            List<Genres> DisplayGenres = new List<Genres>();
            foreach (Song Song in Xbmc.AudioLibrary.GetSongsAllFields(version))
            {
                Genres Genre = new Genres(Song.Genre);
                if (Genres.Contains(DisplayGenres, Genre.Name) == false)
                {
                    DisplayGenres.Add(Genre);
                }
                else
                {
                    // Update increments every entry with a matching name, but the Contains check
                    // keeps names unique, so only one entry changes.
                    Genres.Update(ref DisplayGenres, Genre.Name);
                }
            }
            return DisplayGenres;
        }

        public void OnActivated()
        {
            try
            {

                // Every exception is swallowed. If any step after the constructor fails, later
                // values such as version and volume keep their earlier values.
                Xbmc = new XbmcJson.XbmcConnection(XbmcBase.Ip, XbmcBase.Port, XbmcBase.User, XbmcBase.Password);
                version = Xbmc.JsonRpc.GetVersion();

                volume = Xbmc.Control.GetVolume(version);
            }

            catch { }

        }

        public bool IsConnected()
        {
            // Reads the connection object's status flag, so OnActivated must have assigned Xbmc
            // before this is called.
            return Xbmc.Status.IsConnected;
        }

        #region Classes

        /// <summary>
        /// A genre name with a running count of songs; each new instance starts at Count 1 for the
        /// song that created it.
        /// </summary>
        private class Genres
        {
            public Genres(String Name)
            {
                this.Name = Name;
            }

            public string Name;
            public int Count = 1;

            public override string ToString()
            {
                return Name + "\t\t" + Count;
            }

            public static bool Contains(List<Genres> g, String s)
            {
                foreach (var g1 in g)
                    if (g1.Name == s)
                        return true;

                return false;
            }

            /// <summary>
            /// Unlike the list overload, which needs an exact name match, this overload matches
            /// when s is a substring of the name.
            /// </summary>
            public static bool Contains(Genres g, String s)
            {
                if (g.Name.Contains(s))
                    return true;
                return false;
            }

            public static void Update(ref List<Genres> g, String s)
            {
                foreach (var g1 in g)
                    if (g1.Name == s)
                        g1.Count++;
            }
        }
        #endregion
    }
}

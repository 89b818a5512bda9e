/*
 * Wraps a single XbmcConnection to give a remote control two things: transport and volume
 * commands, and a browsable media library menu. Each playback command checks the connection, then
 * acts on the audio player, the video player, or both if both report active, and uses the generic
 * player only when neither does. Library browsing is a stack of menu states with Library at the
 * bottom. ListItem acts on a row of the current list and may push a state, ListBack pops one, and
 * every navigation rebuilds items through ListUpdate. Row indexes passed in therefore refer to the
 * list built by the previous update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using XbmcJson;

namespace RemoteServer.Remotes.XBMC
{
    public class XBMCController
    {
        /// <summary>
        /// Created once in the constructor and used by every command.
        /// </summary>
        XbmcConnection con;
        /// <summary>
        /// Cached at construction and passed to the volume, play and song-list calls; Volume,
        /// Position and Duration read the version again on each call instead.
        /// </summary>
        int version;

        /// <summary>
        /// Menu levels; Music, Movies and TV branch from Library, and the remaining states are
        /// deeper levels reached from these.
        /// </summary>
        enum State
        {
            Library,
            Music,
            Movies,
            TV,
            Seasons,
            Episodes,
            Artists,
            Albums,
            Genres,
            Songs,
            ArtistSongs,
            AlbumSongs
        }

        /// <summary>
        /// Navigation history: the top is the menu currently shown, and the bottom is always
        /// Library because ListBack never pops the last entry.
        /// </summary>
        Stack<State> state;
        /// <summary>
        /// Rows of the current menu, replaced wholesale on each ListUpdate; ListItem indexes into
        /// this list.
        /// </summary>
        List<XbmcListItem> items;

        /// <summary>
        /// Show chosen in the TV list, kept so the season and episode levels can query and play
        /// within that show; it is not cleared on ListBack or ListReset.
        /// </summary>
        int listShowID = 0;
        /// <summary>
        /// Holds the season number (Season._Season) taken from the chosen row, not a library id,
        /// and is passed with listShowID to fetch and play episodes.
        /// </summary>
        int listSeasonID = 0;

        /// <summary>
        /// Artist and album are remembered by display text, because the artist and album song
        /// queries take names rather than ids.
        /// </summary>
        string listArtist = "";
        string listAlbum = "";

        /// <summary>
        /// Order matters: the connection must exist before the version query, and the stack must
        /// hold Library before ListUpdate peeks at it, so the first list shows the three top-level
        /// entries.
        /// </summary>
        public XBMCController()
        {
            con = new XbmcConnection(XbmcAdvanced.Ip, XbmcAdvanced.Port, XbmcAdvanced.User, XbmcAdvanced.Password);
            version = GetVersion();

            state = new Stack<State>();
            state.Push(State.Library);
            ListUpdate();
        }

        public int Version
        {
            get { return version; }
        }

        public bool IsConnected
        {
            get { return con.Status.IsConnected; }
        }

        /// <summary>
        /// Asks the server each call; the constructor stores the result in the version field.
        /// </summary>
        public int GetVersion()
        {
            return con.JsonRpc.GetVersion();
        }

        /// <summary>
        /// Audio and video are checked and toggled independently, so both are toggled if both
        /// report active; the generic player is used only when neither reports active.
        /// </summary>
        public void PlayPause()
        {
            if (IsConnected)
            {
                //Fallback
                bool musicPlaying = con.Player.IsAudioPlayerActive();
                if (musicPlaying)
                    con.AudioPlayer.PlayPause();

                bool videoPlaying = con.Player.IsVideoPlayerActive();
                if (videoPlaying)
                    con.VideoPlayer.PlayPause();

                if (!musicPlaying && !videoPlaying)
                    con.Player.PlayPause();
            }
        }

        public void Mute()
        {
            if (IsConnected)
                con.Control.ToggleMute();
        }

        /// <summary>
        /// Reads the current level and writes it back 10 higher, so each press steps from a fresh
        /// read, for example 40 becomes 50.
        /// </summary>
        public void VolumeUp()
        {
            if (IsConnected)
                con.Control.SetVolume(con.Control.GetVolume(version) + 10, version);
        }

        public void VolumeDown()
        {
            if (IsConnected)
                con.Control.SetVolume(con.Control.GetVolume(version) - 10, version);
        }

        public void Stop()
        {
            if (IsConnected)
            {
                //Fallback
                bool musicPlaying = con.Player.IsAudioPlayerActive();
                bool videoPlaying = con.Player.IsVideoPlayerActive();

                if (musicPlaying)
                    con.AudioPlayer.Stop();
                if (videoPlaying)
                    con.VideoPlayer.Stop();

                if (!musicPlaying && !videoPlaying)
                    con.Player.Stop();
            }
        }

        public void SkipPrevious()
        {
            if (IsConnected)
            {
                //Fallback
                bool musicPlaying = con.Player.IsAudioPlayerActive();
                bool videoPlaying = con.Player.IsVideoPlayerActive();

                if (musicPlaying)
                    con.AudioPlayer.SkipPrevious();
                if (videoPlaying)
                    con.VideoPlayer.SkipPrevious();

                if (!musicPlaying && !videoPlaying)
                    con.Player.SkipPrevious();
            }
        }

        public void SkipNext()
        {
            if (IsConnected)
            {
                //Fallback
                bool musicPlaying = con.Player.IsAudioPlayerActive();
                bool videoPlaying = con.Player.IsVideoPlayerActive();

                if(musicPlaying)
                    con.AudioPlayer.SkipNext();
                if(videoPlaying)
                    con.VideoPlayer.SkipNext();

                if (!musicPlaying && !videoPlaying)
                    con.Player.SkipNext();
            }
        }

        public void Rewind()
        {
            if (IsConnected)
            {
                //Fallback
                bool musicPlaying = con.Player.IsAudioPlayerActive();
                bool videoPlaying = con.Player.IsVideoPlayerActive();

                if(musicPlaying)
                    con.AudioPlayer.Rewind();
                if(videoPlaying)
                    con.VideoPlayer.Rewind();

                if (!musicPlaying && !videoPlaying)
                    con.Player.Rewind();
            }
        }

        public void FastForward()
        {
            if (IsConnected)
            {
                //Fallback
                bool musicPlaying = con.Player.IsAudioPlayerActive();
                bool videoPlaying = con.Player.IsVideoPlayerActive();

                if(musicPlaying)
                    con.AudioPlayer.Forward();
                if(videoPlaying)
                    con.VideoPlayer.Forward();

                if (!musicPlaying && !videoPlaying)
                    con.Player.Forward();
            }
        }

        /// <summary>
        /// Acts only when the audio player is active; with video or nothing playing the call does
        /// nothing.
        /// </summary>
        public void Record()
        {
            if (IsConnected)
                if (con.Player.IsAudioPlayerActive())
                    con.AudioPlayer.Record();
        }

        /// <summary>
        /// Sends the method name "Input." plus the key, e.g. "Up" becomes "Input.Up". It returns
        /// true only when the reply is the string "OK", and false for null, a non-string reply, any
        /// other text, or no connection.
        /// </summary>
        public bool Key(string key)
        {
            if (IsConnected)
            {
                object data = con.Client.Invoke("Input." + key);

                return !(data == null || !(data is string) || ((string)data) != "OK");
            }
            else
                return false;
        }

        /// <summary>
        /// Label of the current playlist item for whichever player is active, checking audio first;
        /// with neither active it returns the generic player's current item, and "[Not Connected]"
        /// when offline.
        /// </summary>
        public string CurrentPlaying
        {
            get
            {
                if (IsConnected)
                {
                    if (con.Player.IsAudioPlayerActive())
                        return con.AudioPlaylist.GetCurrentItemAllFields().Label;
                    else if (con.Player.IsVideoPlayerActive())
                        return con.VideoPlaylist.GetCurrentItemAllFields().Label;
                    else if (!con.Player.IsVideoPlayerActive() && !con.Player.IsAudioPlayerActive())
                        return con.Player.GetCurrentItemAllFields();
                    else
                        return "[Not Playing]";
                }
                else
                    return "[Not Connected]";
            }
        }

        /// <summary>
        /// Null when disconnected or when neither the audio nor the video player is active; audio
        /// wins if both are.
        /// </summary>
        public PlaylistItem[] Playlist
        {
            get
            {
                if (IsConnected)
                {
                    if (con.Player.IsAudioPlayerActive())
                        return con.AudioPlaylist.GetItemsAllFields().ToArray();
                    else if (con.Player.IsVideoPlayerActive())
                        return con.VideoPlaylist.GetItemsAllFields().ToArray();
                }
                return null;
            }
        }

        public List<XbmcListItem> ListItems
        {
            get { return items; }
        }

        /// <summary>
        /// Any exception here, including an index outside items for a list level, resets to the
        /// Library menu. The action branches (Movies, Episodes, the three song lists) start
        /// playback but push no state, so the same list is rebuilt and stays on screen.
        /// </summary>
        public void ListItem(int index)
        {
            try
            {
                switch (state.Peek())
                {
                    case State.Library:
                        switch (index)
                        {
                            case 0:
                                state.Push(State.Music);
                                break;

                            case 1:
                                state.Push(State.Movies);
                                break;

                            case 2:
                                state.Push(State.TV);
                                break;

                            // Indexes beyond the three fixed entries return to the top menu.
                            default:
                                ListReset();
                                break;
                        }
                        break;

                    case State.Music:
                        switch (index)
                        {
                            case 0:
                                state.Push(State.Artists);
                                break;

                            case 1:
                                state.Push(State.Albums);
                                break;

                            case 2:
                                state.Push(State.Songs);
                                break;

                            default:
                                ListReset();
                                break;
                        }
                        break;
                    	
                    case State.Movies:
                        con.Control.PlayMovie(items[index].ID, version);
                        break;
                    
                    case State.TV:
                        // Stored before the push so the Seasons update that follows can query this
                        // show.
                        listShowID = items[index].ID;
                        state.Push(State.Seasons);
                        break;

                    case State.Seasons:
                        listSeasonID = items[index].ID;
                        state.Push(State.Episodes);
                        break;

                    case State.Episodes:
                        con.Control.PlayEpisode(listShowID, listSeasonID, items[index].ID, version);
                        break;

                    case State.Artists:
                        // The artist row is identified by its label, not its ID, for the song
                        // lookup.
                        listArtist = items[index].Text;
                        state.Push(State.ArtistSongs);
                        break;

                    case State.Albums:
                        listAlbum = items[index].Text;
                        state.Push(State.AlbumSongs);
                        break;

                    case State.Songs:
                        con.Control.PlaySong(items[index].ID, version);
                        break;

                    case State.ArtistSongs:
                        con.Control.PlaySong(items[index].ID, version);
                        break;

                    case State.AlbumSongs:
                        con.Control.PlaySong(items[index].ID, version);
                        break;
                }
            }
            catch(Exception)
            {
                ListReset();
            }

            // Runs after every path, including the reset from the catch, so items always matches
            // the state on top of the stack.
            ListUpdate();
        }

        /// <summary>
        /// Replaces the whole stack rather than popping, so any navigation depth returns to the
        /// Library list in one call.
        /// </summary>
        public void ListReset()
        {
            state = new Stack<State>();
            state.Push(State.Library);
            ListUpdate();
        }

        public void ListBack()
        {
            // Keeps Library on the stack; pressing back at the top menu just rebuilds the same
            // list.
            if (state.Count > 1)
                state.Pop();

            ListUpdate();
        }

        /// <summary>
        /// Builds items for the state on top of the stack; fixed menus are filled locally and the
        /// other states query the library. If a query throws, the exception message is appended as
        /// a row with ID 0 after any rows already added, so the error shows in the list instead of
        /// propagating.
        /// </summary>
        private void ListUpdate()
        {
            items = new List<XbmcListItem>();

            try
            {
                State current = state.Peek();
                switch (current)
                {
                    case State.Library:
                        items.Add(new XbmcListItem() { Text = "Music" });
                        items.Add(new XbmcListItem() { Text = "Movies" });
                        items.Add(new XbmcListItem() { Text = "TV" });
                        break;

                    case State.Music:
                        items.Add(new XbmcListItem() { Text = "Artists" });
                        items.Add(new XbmcListItem() { Text = "Albums" });
                        items.Add(new XbmcListItem() { Text = "Songs" });
                        break;

                    case State.Movies:
                        foreach (Movie m in con.VideoLibrary.GetMoviesAllFields())
                            items.Add(new XbmcListItem() { ID = m._id, Text = m.Label });
                        break;

					case State.TV:
                        foreach (TvShow t in con.VideoLibrary.GetTvShowsAllFields())
                            items.Add(new XbmcListItem() { ID = t._id, Text = t.Label });
                        break;

                    // The row ID here is the season number, which ListItem stores in listSeasonID
                    // for the episode query.
                    case State.Seasons:
                        foreach (Season s in con.VideoLibrary.GetSeasonsAllFields(listShowID))
                            items.Add(new XbmcListItem() { ID = s._Season, Text = s.Label });
                        break;

                    case State.Episodes:
                        foreach (Episode e in con.VideoLibrary.GetEpisodesAllFields(listShowID, listSeasonID))
                            items.Add(new XbmcListItem() { ID = e._id, Text = e.Label });
                        break;

                    case State.Artists:
                        foreach (Artist a in con.AudioLibrary.GetArtists())
                            items.Add(new XbmcListItem() { ID = a._id, Text = a.Label });
                        break;

                    case State.Albums:
                        foreach (Album a in con.AudioLibrary.GetAlbumsAllFields())
                            items.Add(new XbmcListItem() { ID = a._id, Text = a.Label });
                        break;

                    case State.Songs:
                        foreach (Song s in con.AudioLibrary.GetSongsAllFields(version))
                            items.Add(new XbmcListItem() { ID = s._id, Text = s.Label });
                        break;

                    case State.ArtistSongs:
						foreach (Song s in con.AudioLibrary.GetSongsByArtistNew(listArtist))
                            items.Add(new XbmcListItem() { ID = s._id, Text = s.Label });
                        break;

                    case State.AlbumSongs:
                        foreach (Song s in con.AudioLibrary.GetSongsByAlbumNew(listAlbum))
                            items.Add(new XbmcListItem() { ID = s._id, Text = s.Label });
                        break;
                }
            }
            catch(Exception ex)
            {
                items.Add(new XbmcListItem() { Text = ex.Message });
            }
        }

        /// <summary>
        /// Returns 0 when disconnected; the setter passes the value through and then reads the
        /// volume again, discarding the result.
        /// </summary>
        public int Volume
        {
            get 
            { 
                if(IsConnected)
                    return con.Control.GetVolume(con.JsonRpc.GetVersion());
                else
                    return 0;
            }
            set 
            {
                if (IsConnected)
                {
                    con.Control.SetVolume(value, con.JsonRpc.GetVersion());
                    con.Control.GetVolume(con.JsonRpc.GetVersion());
                }
            }
        }

        /// <summary>
        /// Audio and video times are reported only when the server version is 2. The generic player
        /// is used when neither player is active, and every other case, such as audio active on
        /// another version, gives zero.
        /// </summary>
        public TimeSpan Position
        {
            get 
            {
                int version = con.JsonRpc.GetVersion();

                if (IsConnected)
                {
                    if (con.Player.IsAudioPlayerActive() && version == 2)
                        return new TimeSpan(0, 0, con.AudioPlayer.GetTimePlayedSeconds());
                    if (con.Player.IsVideoPlayerActive() && version == 2)
                        return new TimeSpan(0, 0, con.VideoPlayer.GetTimePlayedSeconds());
                    if (!con.Player.IsVideoPlayerActive() && !con.Player.IsAudioPlayerActive())
                        return new TimeSpan(0, 0, con.Player.GetTimePlayedSeconds());
                }

                return TimeSpan.Zero;
            }
            // Audio and video seek to whole seconds (the fraction is truncated by the int cast).
            // The generic player instead gets the position as a fraction of the total length, e.g.
            // 90 s of a 360 s item sends 0.25.
            set
            {
                if (IsConnected)
                {
                    if (con.Player.IsAudioPlayerActive())
                        con.AudioPlayer.SeekTime((int)value.TotalSeconds);
                    if (con.Player.IsVideoPlayerActive())
                        con.VideoPlayer.SeekTime((int)value.TotalSeconds);
                    if (!con.Player.IsVideoPlayerActive() && !con.Player.IsAudioPlayerActive())
                        con.Player.SeekTime(value.TotalSeconds / con.Player.GetTimeTotalSeconds());
                }
            }
        }

        /// <summary>
        /// Follows the same branching as the Position getter: version 2 is required for the audio
        /// and video totals, the generic player is used when neither is active, and zero otherwise.
        /// </summary>
        public TimeSpan Duration
        {
            get 
            {
                if (IsConnected)
                {
                    int version = con.JsonRpc.GetVersion();

                    if (version == 2 && con.Player.IsAudioPlayerActive())
                        return new TimeSpan(0, 0, con.AudioPlayer.GetTimeTotalSeconds());
                    if (version == 2 && con.Player.IsVideoPlayerActive())
                        return new TimeSpan(0, 0, con.VideoPlayer.GetTimeTotalSeconds());
                    if (!con.Player.IsVideoPlayerActive() && !con.Player.IsAudioPlayerActive())
                        return new TimeSpan(0, 0, con.Player.GetTimeTotalSeconds());
                }

                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Formats a second count as a TimeSpan string, e.g. 3723 gives "01:02:03".
        /// </summary>
        public string GetTotalSecondsString(int total)
        {
            return new TimeSpan(0, 0, total).ToString();
        }

        /// <summary>
        /// Reads colon-separated parts with the last part as seconds, each earlier part weighted by
        /// a further power of 60. For example, "1:02:03" gives 1*3600 + 2*60 + 3 = 3723. A part
        /// that fails to parse adds nothing but still keeps its position in the weighting, and an
        /// empty string gives 0.
        /// </summary>
        public int GetTotalSeconds(string s)
        {
            int seconds = 0;

            string[] time = s.Split(':');

            for (int i = 0; i < time.Length; i++)
            {
                int j;
                if (Int32.TryParse(time[i], out j))
                    seconds += (int)(j * Math.Pow(60, (time.Length - i - 1)));
            }

            return seconds;
        }
    }

    /// <summary>
    /// One menu row. ID holds a movie, show, episode, artist, album or song id, or a season number,
    /// depending on the list; it stays 0 for the fixed menu entries and error rows.
    /// </summary>
    public class XbmcListItem
    {
        public int ID { get; set; }
        public string Text { get; set; }
    }
}

// Stand-in for iTunes' COM application object (iTunesInterop.iTunesApp): a small player in memory
// over the library in ComData.txt (playlists of tracks). The calls really change what it plays, its
// state, volume and position (which runs on while playing); each change is logged. Every object
// attaches to the one running player, which keeps its state for the life of the server.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using iTunesInterop;

namespace Stubs.Com
{
    public class iTunesStandIn : iTunesApp, IITSource, IITPlaylistCollection
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static List<Playlist> playlists;
        private static Track track;
        private static int volume = 50, position;
        private static ITPlayerState state = ITPlayerState.ITPlayerStateStopped;
        private static Stopwatch clock = Stopwatch.StartNew();

        public iTunesStandIn()
        {
            if (playlists != null)
                return;
            playlists = new List<Playlist>();
            int id = 0;
            foreach (var record in ComData.Records())
            {
                if (record[0] == "playlist")
                {
                    playlists.Add(new Playlist(this, ++id, record[1]));
                }
                else if (record[0] == "track")
                {
                    var playlist = playlists.Last();
                    playlist.Items.Add(new Track(playlist, ++id, record[1], record[2], int.Parse(record[3])));
                }
            }
            track = playlists[0].Items[0];
        }

        public void PlayPause()
        {
            if (state == ITPlayerState.ITPlayerStatePlaying)
                this.Pause();
            else
                this.Play();
        }

        public void Play()
        {
            this.Set(track, this.PlayerPosition, ITPlayerState.ITPlayerStatePlaying);
        }

        public void Resume()
        {
            this.Play();
        }

        public void Pause()
        {
            this.Set(track, this.PlayerPosition, ITPlayerState.ITPlayerStateStopped);
        }

        public void Stop()
        {
            this.Set(track, 0, ITPlayerState.ITPlayerStateStopped);
        }

        public void NextTrack()
        {
            this.Move(1);
        }

        public void PreviousTrack()
        {
            this.Move(-1);
        }

        /// <summary>
        /// FastForward and Rewind change only the state here, and PlayerPosition then holds still,
        /// because only the playing state adds the clock's time; in iTunes the position moves while
        /// it scans.
        /// </summary>
        public void FastForward()
        {
            this.Set(track, this.PlayerPosition, ITPlayerState.ITPlayerStateFastForward);
        }

        public void Rewind()
        {
            this.Set(track, this.PlayerPosition, ITPlayerState.ITPlayerStateRewind);
        }

        /// <summary>
        /// This only writes a log line; iTunes opens its store's home page.
        /// </summary>
        public void GotoMusicStoreHomePage()
        {
            logger.Info("music store: there is none here");
        }

        /// <summary>
        /// This stops playback and logs, but the process and all the static state stay, so the next
        /// object finds the same player; iTunes itself exits.
        /// </summary>
        public void Quit()
        {
            this.Stop();
            logger.Info("quit");
        }

        public int SoundVolume
        {
            get { return volume; }
            set
            {
                volume = System.Math.Max(0, System.Math.Min(100, value));
                logger.Info("volume {0}", volume);
            }
        }

        public int PlayerPosition
        {
            get { return System.Math.Min(track.Duration, position + (state == ITPlayerState.ITPlayerStatePlaying ? (int)clock.Elapsed.TotalSeconds : 0)); }
            set { this.Set(track, System.Math.Max(0, System.Math.Min(track.Duration, value)), state); }
        }

        public ITPlayerState PlayerState
        {
            get { return state; }
        }

        public IITTrack CurrentTrack
        {
            get { return track; }
        }

        public IITPlaylist CurrentPlaylist
        {
            get { return track.Playlist; }
        }

        public IITSource LibrarySource
        {
            get { return this; }
        }

        public IITPlaylistCollection Playlists
        {
            get { return this; }
        }

        public IEnumerator GetEnumerator()
        {
            return playlists.GetEnumerator();
        }

        private void Move(int step)
        {
            var items = track.Playlist.Items;
            this.Set(items[(items.IndexOf(track) + step + items.Count) % items.Count], 0, state);
        }

        private void Set(Track track, int position, ITPlayerState state)
        {
            iTunesStandIn.track = track;
            iTunesStandIn.position = position;
            iTunesStandIn.state = state;
            clock.Restart();
            logger.Info("{0}: {1} - {2} ({3}) at {4}s, {5}", track.Playlist.Name, track.Name, track.Artist, track.trackID, position, state);
        }

        private class Playlist : IITPlaylist, IITTrackCollection
        {
            public iTunesStandIn App;
            public List<Track> Items = new List<Track>();

            public Playlist(iTunesStandIn app, int id, string name)
            {
                this.App = app;
                this.playlistID = id;
                this.Name = name;
            }

            public string Name { get; set; }

            public int playlistID { get; private set; }

            public void PlayFirstTrack()
            {
                this.App.Set(this.Items[0], 0, ITPlayerState.ITPlayerStatePlaying);
            }

            public IITTrackCollection Tracks
            {
                get { return this; }
            }

            public int Count
            {
                get { return this.Items.Count; }
            }

            /// <summary>
            /// Counted from 1, as the player's collections are.
            /// </summary>
            public IITTrack this[int index]
            {
                get { return this.Items[index - 1]; }
            }

            public IEnumerator GetEnumerator()
            {
                return this.Items.GetEnumerator();
            }
        }

        private class Track : IITTrack
        {
            public Playlist Playlist;

            public Track(Playlist playlist, int id, string name, string artist, int duration)
            {
                this.Playlist = playlist;
                this.trackID = id;
                this.Name = name;
                this.Artist = artist;
                this.Duration = duration;
            }

            public string Name { get; set; }

            public int trackID { get; private set; }

            public string Artist { get; set; }

            public int Duration { get; private set; }

            public void Play()
            {
                this.Playlist.App.Set(this, 0, ITPlayerState.ITPlayerStatePlaying);
            }
        }
    }
}

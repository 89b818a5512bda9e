// Stand-in for iTunes' COM application object (iTunesInterop.iTunesApp): a small player in memory
// over the library in ComData.txt (playlists of tracks). The calls really change what it plays, its
// state, volume and position; each change is logged.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using iTunesInterop;

namespace Stubs.Com
{
    public class iTunesStandIn : iTunesApp, IITSource, IITPlaylistCollection
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private List<Playlist> playlists = new List<Playlist>();
        private Track track;
        private int volume = 50, position;
        private ITPlayerState state = ITPlayerState.ITPlayerStateStopped;

        public iTunesStandIn()
        {
            int id = 0;
            foreach (var record in ComData.Records())
            {
                if (record[0] == "playlist")
                {
                    this.playlists.Add(new Playlist(this, ++id, record[1]));
                }
                else if (record[0] == "track")
                {
                    var playlist = this.playlists.Last();
                    playlist.Items.Add(new Track(playlist, ++id, record[1], record[2], int.Parse(record[3])));
                }
            }
            this.track = this.playlists[0].Items[0];
        }

        public void PlayPause()
        {
            if (this.state == ITPlayerState.ITPlayerStatePlaying)
                this.Pause();
            else
                this.Play();
        }

        public void Play()
        {
            this.Set(this.track, this.position, ITPlayerState.ITPlayerStatePlaying);
        }

        public void Resume()
        {
            this.Play();
        }

        public void Pause()
        {
            this.Set(this.track, this.position, ITPlayerState.ITPlayerStateStopped);
        }

        public void Stop()
        {
            this.Set(this.track, 0, ITPlayerState.ITPlayerStateStopped);
        }

        public void NextTrack()
        {
            this.Move(1);
        }

        public void PreviousTrack()
        {
            this.Move(-1);
        }

        public void FastForward()
        {
            this.Set(this.track, this.position, ITPlayerState.ITPlayerStateFastForward);
        }

        public void Rewind()
        {
            this.Set(this.track, this.position, ITPlayerState.ITPlayerStateRewind);
        }

        public void GotoMusicStoreHomePage()
        {
            logger.Info("music store: there is none here");
        }

        public void Quit()
        {
            this.Stop();
            logger.Info("quit");
        }

        public int SoundVolume
        {
            get { return this.volume; }
            set
            {
                this.volume = System.Math.Max(0, System.Math.Min(100, value));
                logger.Info("volume {0}", this.volume);
            }
        }

        public int PlayerPosition
        {
            get { return this.position; }
            set { this.Set(this.track, System.Math.Max(0, System.Math.Min(this.track.Duration, value)), this.state); }
        }

        public ITPlayerState PlayerState
        {
            get { return this.state; }
        }

        public IITTrack CurrentTrack
        {
            get { return this.track; }
        }

        public IITPlaylist CurrentPlaylist
        {
            get { return this.track.Playlist; }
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
            return this.playlists.GetEnumerator();
        }

        private void Move(int step)
        {
            var items = this.track.Playlist.Items;
            this.Set(items[(items.IndexOf(this.track) + step + items.Count) % items.Count], 0, this.state);
        }

        private void Set(Track track, int position, ITPlayerState state)
        {
            this.track = track;
            this.position = position;
            this.state = state;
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

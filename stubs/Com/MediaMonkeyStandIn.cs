// Stand-in for MediaMonkey's COM application object (MediaMonkeyInterop.SDBApplication): a small
// player in memory whose now-playing list is the library in ComData.txt. The calls really change
// the song, play and pause, volume, position and ratings; each change is logged. It has no SQL engine.
using System;
using System.Collections.Generic;
using MediaMonkeyInterop;

namespace Stubs.Com
{
    public class MediaMonkeyStandIn : SDBApplication, SDBPlayer, SDBSongList, SDBDatabase
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private List<Song> songs = new List<Song>();
        private int index, time;
        private double volume = 0.5;
        private bool playing, paused;

        public MediaMonkeyStandIn()
        {
            foreach (var record in ComData.Records())
            {
                if (record[0] == "track")
                    this.songs.Add(new Song(this.songs.Count + 1, record[1], record[2], int.Parse(record[3]) * 1000));
            }
        }

        public SDBPlayer Player
        {
            get { return this; }
        }

        public SDBDatabase Database
        {
            get { return this; }
        }

        public object OpenSQL(string sql)
        {
            throw new NotSupportedException("The MediaMonkey stand-in has no database engine: " + sql);
        }

        public void Play()
        {
            this.Set(this.index, this.time, true, false);
        }

        /// <summary>
        /// Pauses a playing song, and resumes a paused one.
        /// </summary>
        public void Pause()
        {
            this.Set(this.index, this.time, this.playing, this.playing && !this.paused);
        }

        public void Stop()
        {
            this.Set(this.index, 0, false, false);
        }

        public void Next()
        {
            this.Set((this.index + 1) % this.songs.Count, 0, this.playing, this.paused);
        }

        public void Previous()
        {
            this.Set((this.index + this.songs.Count - 1) % this.songs.Count, 0, this.playing, this.paused);
        }

        public bool isPlaying
        {
            get { return this.playing; }
        }

        public bool isPaused
        {
            get { return this.paused; }
        }

        public double Volume
        {
            get { return this.volume; }
            set
            {
                this.volume = Math.Max(0, Math.Min(1, value));
                logger.Info("volume {0}", this.volume);
            }
        }

        public int PlaybackTime
        {
            get { return this.time; }
            set { this.Set(this.index, Math.Max(0, Math.Min(this.CurrentSongLength, value)), this.playing, this.paused); }
        }

        public int CurrentSongLength
        {
            get { return this.songs[this.index].Length; }
        }

        /// <summary>
        /// Setting it plays that song of the list from its start.
        /// </summary>
        public int CurrentSongIndex
        {
            get { return this.index; }
            set { this.Set(value, 0, true, false); }
        }

        public SDBSongData CurrentSong
        {
            get { return this.songs[this.index]; }
        }

        public SDBSongList CurrentPlaylist
        {
            get { return this; }
        }

        public int Count
        {
            get { return this.songs.Count; }
        }

        public SDBSongData this[int index]
        {
            get { return this.songs[index]; }
        }

        private void Set(int index, int time, bool playing, bool paused)
        {
            this.index = index;
            this.time = time;
            this.playing = playing;
            this.paused = paused;
            var song = this.songs[index];
            logger.Info("song {0}: {1} - {2} at {3}ms, {4}", song.SongID, song.Title, song.ArtistName, time, playing ? (paused ? "paused" : "playing") : "stopped");
        }

        private class Song : SDBSongData
        {
            public int Length;

            public Song(int id, string title, string artist, int length)
            {
                this.SongID = id;
                this.Title = title;
                this.ArtistName = artist;
                this.Length = length;
            }

            public int SongID { get; private set; }

            public string Title { get; private set; }

            public string ArtistName { get; private set; }

            public int Rating { get; set; }

            public void UpdateDB()
            {
                logger.Info("song {0} stored: {1}, rating {2}", this.SongID, this.Title, this.Rating);
            }
        }
    }
}

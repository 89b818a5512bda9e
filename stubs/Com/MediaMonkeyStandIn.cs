// Stand-in for MediaMonkey's COM application object (MediaMonkeyInterop.SDBApplication): a small
// player in memory whose now-playing list is the library in ComData.txt. The calls really change
// the song, play and pause, volume, position and ratings; each change is logged. It has no SQL engine.
// Every object attaches to the one running player, which keeps its state for the life of the server.
// A test may close the program (Running), after which its player cannot be reached.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MediaMonkeyInterop;

namespace Stubs.Com
{
    public class MediaMonkeyStandIn : SDBApplication, SDBPlayer, SDBSongList, SDBDatabase
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static List<Song> songs;
        private static int index, time;
        private static double volume = 0.5;
        private static bool playing, paused;

        /// <summary>
        /// Set to false, the program is closed: its player can no longer be reached.
        /// </summary>
        public static bool Running = true;

        public MediaMonkeyStandIn()
        {
            if (songs != null)
                return;
            songs = new List<Song>();
            foreach (var record in ComData.Records())
            {
                if (record[0] == "track")
                    songs.Add(new Song(songs.Count + 1, record[1], record[2], int.Parse(record[3]) * 1000));
            }
        }

        public SDBPlayer Player
        {
            get
            {
                if (!Running)
                    throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
                return this;
            }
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
            this.Set(index, time, true, false);
        }

        /// <summary>
        /// Pauses a playing song, and resumes a paused one.
        /// </summary>
        public void Pause()
        {
            this.Set(index, time, playing, playing && !paused);
        }

        public void Stop()
        {
            this.Set(index, 0, false, false);
        }

        public void Next()
        {
            this.Set((index + 1) % songs.Count, 0, playing, paused);
        }

        public void Previous()
        {
            this.Set((index + songs.Count - 1) % songs.Count, 0, playing, paused);
        }

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isPaused
        {
            get { return paused; }
        }

        public double Volume
        {
            get { return volume; }
            set
            {
                volume = Math.Max(0, Math.Min(1, value));
                logger.Info("volume {0}", volume);
            }
        }

        public int PlaybackTime
        {
            get { return time; }
            set { this.Set(index, Math.Max(0, Math.Min(this.CurrentSongLength, value)), playing, paused); }
        }

        public int CurrentSongLength
        {
            get { return songs[index].Length; }
        }

        /// <summary>
        /// Setting it plays that song of the list from its start.
        /// </summary>
        public int CurrentSongIndex
        {
            get { return index; }
            set { this.Set(value, 0, true, false); }
        }

        public SDBSongData CurrentSong
        {
            get { return songs[index]; }
        }

        public SDBSongList CurrentPlaylist
        {
            get { return this; }
        }

        public int Count
        {
            get { return songs.Count; }
        }

        public SDBSongData this[int index]
        {
            get { return songs[index]; }
        }

        private void Set(int index, int time, bool playing, bool paused)
        {
            var song = songs[index];
            MediaMonkeyStandIn.index = index;
            MediaMonkeyStandIn.time = time;
            MediaMonkeyStandIn.playing = playing;
            MediaMonkeyStandIn.paused = paused;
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

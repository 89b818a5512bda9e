using System.Runtime.InteropServices;

namespace MediaMonkeyInterop
{
    /// <summary>
    /// The player's application object, with the members MediaMonkeyRemote calls. There is no type
    /// library here: `new SDBApplication()` creates the class that stands in for the player
    /// (stubs/Com).
    /// </summary>
    [ComImport, Guid("df243f8d-00ef-483a-99a1-c6221bdd7144"), CoClass(typeof(Stubs.Com.MediaMonkeyStandIn))]
    public interface SDBApplication
    {
        SDBPlayer Player { get; }
        SDBDatabase Database { get; }
    }

    /// <summary>
    /// Volume runs from 0 to 1; PlaybackTime and CurrentSongLength are in the same unit, so the
    /// position bar can use one against the other.
    /// </summary>
    public interface SDBPlayer
    {
        void Play();
        void Pause();
        void Stop();
        void Next();
        void Previous();
        bool isPlaying { get; }
        bool isPaused { get; }
        double Volume { get; set; }
        int PlaybackTime { get; set; }
        int CurrentSongLength { get; }
        int CurrentSongIndex { get; set; }
        SDBSongData CurrentSong { get; }
        SDBSongList CurrentPlaylist { get; }
    }

    /// <summary>
    /// The songs of a list, indexed from 0.
    /// </summary>
    public interface SDBSongList
    {
        int Count { get; }
        SDBSongData this[int index] { get; }
    }

    /// <summary>
    /// Rating runs from 0 to 100; UpdateDB stores the changed fields in the library.
    /// </summary>
    public interface SDBSongData
    {
        int SongID { get; }
        string Title { get; }
        string ArtistName { get; }
        int Rating { get; set; }
        void UpdateDB();
    }

    /// <summary>
    /// OpenSQL runs a query on the library and gives its rows as a cursor (EOF, ValueByIndex, Next).
    /// </summary>
    public interface SDBDatabase
    {
        object OpenSQL(string sql);
    }
}

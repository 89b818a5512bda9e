using System.Collections;
using System.Runtime.InteropServices;

namespace iTunesInterop
{
    /// <summary>
    /// The player's application object, with the members iTunesController calls. There is no type
    /// library here: `new iTunesApp()` creates the class that stands in for the player (stubs/Com).
    /// </summary>
    [ComImport, Guid("a853249c-9be3-4603-bb25-9d611242469f"), CoClass(typeof(Stubs.Com.iTunesStandIn))]
    public interface iTunesApp
    {
        void PlayPause();
        void Play();
        void Resume();
        void Pause();
        void Stop();
        void NextTrack();
        void PreviousTrack();
        void FastForward();
        void Rewind();
        void GotoMusicStoreHomePage();
        void Quit();
        int SoundVolume { get; set; }
        int PlayerPosition { get; set; }
        ITPlayerState PlayerState { get; }
        IITTrack CurrentTrack { get; }
        IITPlaylist CurrentPlaylist { get; }
        IITSource LibrarySource { get; }
    }

    /// <summary>
    /// What tracks, playlists and sources have in common; the callers read only the members of the
    /// interfaces deriving from it.
    /// </summary>
    public interface IITObject
    {
    }

    public interface IITSource : IITObject
    {
        IITPlaylistCollection Playlists { get; }
    }

    /// <summary>
    /// Enumerated for the playlists in the source's order.
    /// </summary>
    public interface IITPlaylistCollection : IEnumerable
    {
    }
}

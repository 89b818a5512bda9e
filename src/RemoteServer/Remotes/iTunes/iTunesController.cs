/*
 * Wraps one iTunes COM application object, created in the constructor, behind methods that mostly
 * catch every exception, so a remote command rarely throws. Playback commands pass straight
 * through to the app. Queries return false, null, an empty list or placeholder state when a call
 * fails. Playlists and tracks are chosen by their position in the order their collections
 * enumerate, which is the same order the remote uses to build its lists. GetState also replaces
 * the app object when the RPC server is reported unavailable while an iTunes process is still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTunesInterop;

namespace RemoteServer.Remotes.iTunes {
    class iTunesController {

        /// <summary>
        /// Only GetState replaces this object after it is created, and only after an RPC failure,
        /// so every other method keeps using the first instance.
        /// </summary>
        iTunesApp app;
        /// <summary>
        /// The volume before muting, which unmuting restores.
        /// </summary>
        int unmutedVolume;

        public iTunesController() {
            app = new iTunesApp();
        }

        public void TogglePlay() {
            try { app.PlayPause(); }
            catch (Exception) { }
        }

        public void Play() {
            try { app.Play(); }
            catch (Exception) { }
        }

        public void Resume() {
            try { app.Resume(); }
            catch (Exception) { }
        }

        public void Pause() {
            try { app.Pause(); }
            catch (Exception) { }
        }

        public void Stop() {
            try { app.Stop(); }
            catch (Exception) { }
        }

        public void Next() {
            try { app.NextTrack(); }
            catch (Exception) { }
        }

        public void Previous() {
            try { app.PreviousTrack(); }
            catch (Exception) { }
        }

        public void FastForward() {
            try { app.FastForward(); }
            catch (Exception) { }
        }

        public void Rewind() {
            try { app.Rewind(); }
            catch (Exception) { }
        }

        public void MusicStore() {
            try { app.GotoMusicStoreHomePage(); }
            catch (Exception) { }
        }

        public void Quit() {
            try { app.Quit(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Alternates between muting and restoring: at volume 40 it saves 40 and sets 0, and the
        /// next call sets 40 again. If the volume is already 0 before any mute, the saved value is
        /// still the field's default 0, so nothing changes.
        /// </summary>
        public void ToggleMute() {
            try {
                if (app.SoundVolume > 0) {
                    unmutedVolume = app.SoundVolume;
                    app.SoundVolume = 0;
                } else app.SoundVolume = unmutedVolume;
            } catch (Exception) { }
        }

        public void SetVolume(int volume) {
            try { app.SoundVolume = volume; }
            catch (Exception) { }
        }

        public void SetPosition(int position) {
            try { app.PlayerPosition = position; }
            catch (Exception) { }
        }

        /// <summary>
        /// Treats a failed COM call the same as having no playlist, so callers can test this before
        /// reading CurrentPlaylist.
        /// </summary>
        public bool PlaylistAvailable {
            get {
                try { return app.CurrentPlaylist != null; }
                catch (Exception) { return false; }
            }
        }

        public bool TrackAvailable {
            get {
                try { return app.CurrentTrack != null; }
                catch (Exception) { return false; }
            }
        }

        public IITTrack CurrentTrack {
            get {
                try { return app.CurrentTrack; }
                catch (Exception) { return null; }
            }
        }

        public IITPlaylist CurrentPlaylist {
            get {
                try { return app.CurrentPlaylist; }
                catch (Exception) { return null; }
            }
        }

        public List<IITPlaylist> GetPlaylists() {
            List<IITPlaylist> playlists = new List<IITPlaylist>();
            try {
                foreach (IITPlaylist playlist in app.LibrarySource.Playlists) playlists.Add(playlist);
            } catch (Exception) { }
            return playlists;
        }

        /// <summary>
        /// Tracks are matched by trackID and not by reference, because each COM call can return a
        /// different wrapper for the same track. The result is false when nothing is playing or a
        /// call fails.
        /// </summary>
        public bool IsCurrentTrack(IITTrack track) {
            try { if (app.CurrentTrack != null)
                    return track.trackID == app.CurrentTrack.trackID;
            } catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Counts along the library's playlists until it reaches position i. Because c++ compares
        /// before it increments, i = 0 picks the first playlist and i = 2 the third. A negative or
        /// too-large index matches nothing and plays nothing.
        /// </summary>
        public void SetPlaylist(int i) {
            try {
                    int c = 0;
                    foreach (IITPlaylist playlist in app.LibrarySource.Playlists) {
                        if (i == c++) { 
                            playlist.PlayFirstTrack();
                            break;
                        }
                    }
            } catch (Exception) { }
        }

        /// <summary>
        /// The tracks of the current playlist in play order; empty when there is none.
        /// </summary>
        public List<IITTrack> GetTracks() {
            List<IITTrack> tracks = new List<IITTrack>();
            try {
                foreach (IITTrack track in app.CurrentPlaylist.Tracks) tracks.Add(track);
            } catch (Exception) { }
            return tracks;
        }

        /// <summary>
        /// Plays the track at this index of GetTracks' order; an index out of range does nothing.
        /// </summary>
        public void SetTrack(int i) {
            List<IITTrack> tracks = GetTracks();
            try { if (i >= 0 && i < tracks.Count) tracks[i].Play(); }
            catch (Exception) { }
        }

        public void SetPlaylistItem(int i) {
            SetTrack(i);
        }

        /// <summary>
        /// Track names in GetTracks' order, for the popup list whose item index is passed back to
        /// SetPlaylistItem.
        /// </summary>
        public string[] GetPlaylist() {
            return GetTracks().Select(t => t.Name).ToArray();
        }

        public bool IsCurrentPlaylist(IITPlaylist playlist) {
            try {
                if (app.CurrentPlaylist != null)
                    return playlist.playlistID == app.CurrentPlaylist.playlistID;
            } catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Fills in placeholders first, so a failure part-way through still returns a usable state:
        /// duration 100, position 0, volume 0, stopped, and the "unavailable" text.
        /// </summary>
        public iTunesState GetState() {
            iTunesState state = new iTunesState();
            state.Duration = 100;
            state.Position = 0;
            state.Track = "[iTunes Unavailable]";
            state.Volume = 0;
            state.State = ITPlayerState.ITPlayerStateStopped;
            try {
                // With no current track, the duration and position keep their placeholder values;
                // only the text changes to show that nothing is playing.
                if (app.CurrentTrack != null) {
                    state.Duration = app.CurrentTrack.Duration;
                    state.Position = app.PlayerPosition;
                    state.Track = app.CurrentTrack.Name + " - " + app.CurrentTrack.Artist;
                } else {
                    state.Track = "[Not Playing]";
                }
                state.State = app.PlayerState;
                state.Volume = app.SoundVolume;
            } catch (Exception e) { // In case iTunes crashes
                // A new app object is created only when both tests pass: the message names the
                // unavailable RPC server and at least one process called iTunes is running. The
                // next poll then talks to the restarted instance.
                if (e.Message.Contains("The RPC server is unavailable")
                    && Extensibility.Actions.TaskActions.GetTasksByProcessName("iTunes").Length > 0)
                    app = new iTunesApp();
            }
            return state;
        }

    }

    /// <summary>
    /// Snapshot of the player that GetState returns. Its fields are public and filled in directly.
    /// </summary>
    public class iTunesState {
        public string Track;
        public int Position, Duration;
        public ITPlayerState State;
        public int Volume;
        /// <summary>
        /// Two snapshots are equal when all five fields match. For any other object it falls back
        /// to base.Equals, which is reference equality.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj != null && obj is iTunesState) {
                iTunesState s = (iTunesState)obj;
                return Track == s.Track && Position == s.Position && Duration == s.Duration && State == s.State && Volume == s.Volume;
            }
            return base.Equals(obj);
        }
    }

}

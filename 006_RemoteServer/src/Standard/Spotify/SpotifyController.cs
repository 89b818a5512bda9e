using System;
using RemoteServer.Extensibility.Actions;

namespace Standard.Spotify
{
    /// <summary>
    /// Drives the Spotify desktop program through its main window: WM_APPCOMMAND media commands,
    /// and the playing "Artist – Track" read from the window title ("Spotify - Artist – Track").
    /// </summary>
    public class SpotifyController
    {
        private const int WM_APPCOMMAND = 0x0319;
        private const string TitlePrefix = "Spotify - ";

        private InteropController window = new InteropController("SpotifyMainWindow", "Spotify");

        /// <summary>
        /// The playing track as the window title shows it; null when Spotify is not running.
        /// </summary>
        public SpotifyInfo GetInfo()
        {
            IntPtr handle = this.window.Handle;
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            var info = new SpotifyInfo();
            string title = TaskActions.GetWindowText(handle);
            if (title.StartsWith(TitlePrefix))
            {
                string[] parts = title.Substring(TitlePrefix.Length).Split(new[] { " \u2013 " }, 2, StringSplitOptions.None);
                info.Artist = parts[0];
                info.Track = parts.Length > 1 ? parts[1] : null;
                info.IsPlaying = true;
            }
            return info;
        }

        public void Play()
        {
            SpotifyInfo info = this.GetInfo();
            if (info != null && !info.IsPlaying)
            {
                this.Send(SpotifyCommand.PlayPause);
            }
        }

        public void Pause()
        {
            SpotifyInfo info = this.GetInfo();
            if (info != null && info.IsPlaying)
            {
                this.Send(SpotifyCommand.PlayPause);
            }
        }

        public void PlayPause()
        {
            this.Send(SpotifyCommand.PlayPause);
        }

        public void Next()
        {
            this.Send(SpotifyCommand.NextTrack);
        }

        public void Previous()
        {
            this.Send(SpotifyCommand.PreviousTrack);
        }

        public void Stop()
        {
            this.Send(SpotifyCommand.Stop);
        }

        public void VolumeUp()
        {
            this.Send(SpotifyCommand.VolumeUp);
        }

        public void VolumeDown()
        {
            this.Send(SpotifyCommand.VolumeDown);
        }

        public void Mute()
        {
            this.Send(SpotifyCommand.Mute);
        }

        private void Send(SpotifyCommand command)
        {
            this.window.Send(WM_APPCOMMAND, 0, (int)command);
        }
    }
}

/*
 * Wraps an InteropController bound to the player's window. Each command method sends message 273
 * with its own command code and a zero parameter, and GetInfo reads the window's text into a
 * GOMPlayerInfo. GOMPlayerInfo compares by value so GOMPlayer's poll can tell when the text has
 * changed.
 */
using System;
using System.Windows.Forms;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Client;

namespace RemoteServer.Remotes.GOMPlayer
{
    public class GOMPlayerController
    {
        private InteropController interop;

        public GOMPlayerController()
        {
            interop = new InteropController("GomPlayer1.x", null);
        }

        public void PlayPause()
        {
            interop.Send(273, 32780, 0);
        }

        public void Stop()
        {
            interop.Send(273, 32774, 0);
        }

        public void Next()
        {
            interop.Send(273, 32922, 0);
        }

        public void Previous()
        {
            interop.Send(273, 32921, 0);
        }

        public void VolumeUp()
        {
            interop.Send(273, 32788, 0);
        }

        public void VolumeDown()
        {
            interop.Send(273, 32787, 0);
        }

        public void VolumeMute()
        {
            interop.Send(273, 32790, 0);
        }

        /// <summary>
        /// Lets callers send any command code through the same message as the named methods.
        /// </summary>
        public void Send(int code)
        {
            interop.Send(273, code, 0);
        }

        public GOMPlayerInfo GetInfo()
        {
            GOMPlayerInfo info = new GOMPlayerInfo();
            info.Content = Native.GetWindowText(interop.Handle);

            // An empty or null title becomes "[Not Playing]", matching the label's starting text;
            // State is set to Playing in every case.
            if (String.IsNullOrEmpty(info.Content))
            {
                info.Content = "[Not Playing]";
            }

            info.State = GOMPlayerState.Playing;
            return info;
        }
    }

    public class GOMPlayerInfo
    {
        public String Content { get; set; }
        public GOMPlayerState State { get; set; }

        public GOMPlayerInfo()
        {
            Content = "";
            State = GOMPlayerState.Stopped;
        }

        /// <summary>
        /// Two snapshots are equal when both Content and State match; any other object falls back
        /// to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is GOMPlayerInfo)
            {
                GOMPlayerInfo info = (GOMPlayerInfo)obj;
                return (info.Content == Content && info.State == State);
            }

            return base.Equals(obj);
        }
    }
}

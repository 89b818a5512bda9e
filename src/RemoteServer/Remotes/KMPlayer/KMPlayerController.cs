/*
 * Controls KMPlayer by sending command ids with message 273, the Windows WM_COMMAND message, to
 * the window an InteropController resolves once at construction. GetInfo reads that window's title
 * and asks for its playback state with message 1024, producing a KMPlayerInfo snapshot. PlayPause
 * ties the two together by choosing play or pause from that snapshot. KMPlayerInfo's value
 * equality is what lets a poller detect a change between two snapshots.
 */
using System;
using System.Windows.Forms;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Client;

namespace RemoteServer.Remotes.KMPlayer
{
    /// <summary>
    /// Drives the player through the Winamp-style command ids named below, each sent with message
    /// 273.
    /// </summary>
    public class KMPlayerController
    {
        /// <summary>
        /// Command ids in Winamp's numbering; each public command method below passes one of them
        /// with message 273.
        /// </summary>
        private const int WA_NOTHING = 0;        
        private const int WINAMP_OPTIONS_PREFS = 40012;
        private const int WINAMP_OPTIONS_AOT = 40019;
        private const int WINAMP_FILE_PLAY = 40029;
        private const int WINAMP_OPTIONS_EQ = 40036;
        private const int WINAMP_OPTIONS_PLEDIT = 40040;
        private const int WINAMP_HELP_ABOUT = 40041;
        private const int WA_PREVTRACK = 40044;
        private const int WA_PLAY = 40045;
        private const int WA_PAUSE = 40046;
        private const int WA_STOP = 40047;
        private const int WA_NEXTTRACK = 40048;
        private const int WA_VOLUMEUP = 40058;
        private const int WA_VOLUMEDOWN = 40059;
        private const int WINAMP_FFWD5S = 40060;
        private const int WINAMP_REW5S = 40061;
        private const int WINAMP_BUTTON1_SHIFT = 40144;
        private const int WINAMP_BUTTON4_SHIFT = 40147;
        private const int WINAMP_BUTTON5_SHIFT = 40148;
        private const int WINAMP_BUTTON1_CTRL = 40154;
        private const int WINAMP_BUTTON2_CTRL = 40155;
        private const int WINAMP_BUTTON4_CTRL = 40157;
        private const int WINAMP_BUTTON5_CTRL = 40158;
        private const int WINAMP_FILE_DIR = 40187;
        private const int ID_MAIN_PLAY_AUDIOCD1 = 40323;
        private const int ID_MAIN_PLAY_AUDIOCD2 = 40323;
        private const int ID_MAIN_PLAY_AUDIOCD3 = 40323;
        private const int ID_MAIN_PLAY_AUDIOCD4 = 40323;

        /// <summary>
        /// Set once in the constructor; its Handle serves both the command sends and GetInfo's
        /// title and state reads.
        /// </summary>
        private InteropController interop;

        public KMPlayerController()
        {
            // Commands target the window InteropController resolves from "Winamp v1.x", not a
            // KMPlayer-specific name.
            interop = new InteropController("Winamp v1.x", null);
        }

        public void Play()
        {
            interop.Send(273, WA_PLAY, 0);            
        }

        public void PauseUnpause()
        {
            // WA_PAUSE is sent both to pause and to resume.
            interop.Send(273, WA_PAUSE, 0);            
        }

        public void PlayPause()
        {
            // Only a Playing state sends pause; Paused and Stopped both take Play. For example, a
            // reply of 3 (Paused) sends 40045 rather than 40046.
            if (GetInfo().State != KMPlayerState.Playing)
            {
                Play();
                return;
            }

            PauseUnpause();            
        }

        public void Stop()
        {
            interop.Send(273, WA_STOP, 0); 
        }

        public void Next()
        {
            interop.Send(273, WA_NEXTTRACK, 0);            
        }

        public void Previous()
        {
            interop.Send(273, WA_PREVTRACK, 0);            
        }

        public void VolumeUp()
        {
            interop.Send(273, WA_VOLUMEUP, 0);            
        }

        public void VolumeDown()
        {
            interop.Send(273, WA_VOLUMEDOWN, 0);
        }

        public KMPlayerInfo GetInfo()
        {
            // A fresh instance is made on every call, so comparing two snapshots relies on the
            // Equals override below rather than on reference identity.
            KMPlayerInfo info = new KMPlayerInfo();
            // Also read by PlayPause, so each toggle costs one window-title read.
            info.Content = Native.GetWindowText(interop.Handle);

            if (String.IsNullOrEmpty(info.Content))
            {
                info.Content = "[Not Playing]";
            }

            // Winamp's IPC_ISPLAYING (WM_USER with 104) answers 1 playing, 3 paused, 0 stopped.
            int playing = Native.SendMessage(interop.Handle, 1024, 0, 104);
            // Any reply other than 1 or 3, such as 0, maps to Stopped.
            info.State = playing == 1 ? KMPlayerState.Playing : playing == 3 ? KMPlayerState.Paused : KMPlayerState.Stopped;
            return info;
        }
    }

    /// <summary>
    /// Snapshot of the window title and playback state taken by one GetInfo call.
    /// </summary>
    public class KMPlayerInfo
    {
        public String Content { get; set; }
        public KMPlayerState State { get; set; }

        public KMPlayerInfo()
        {
            Content = "";
            State = KMPlayerState.Stopped;
        }

        /// <summary>
        /// Ordinal value equality on Content and State; any other type falls back to reference
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is KMPlayerInfo)
            {
                KMPlayerInfo info = (KMPlayerInfo)obj;
                return (info.Content == Content && info.State == State);
            }

            // Only a null argument or a non-KMPlayerInfo object reaches this call. Base equality
            // compares references, so the result is false in both cases.
            return base.Equals(obj);
        }
    }
}

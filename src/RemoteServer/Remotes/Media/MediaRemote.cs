/*
 * Maps a fixed set of media commands from the remote client onto configured keystrokes. GetLayout
 * describes a grid of three button rows, binds the phone's volume keys and lists named actions,
 * and each of these carries a command string that OnAction later receives. OnAction lowercases
 * that string and sends the matching KeySeq setting through KeyboardActions.KeyStroke, so layout
 * strings and switch labels must agree once lowercased.
 */
using System;
using System.Collections.Generic;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.Media
{
    /// <summary>
    /// Provides a general media remote.
    /// </summary>
    [Remote("Media", Description = "General media remote.", Author = "Zenvodor", Icon = "Standard.Media.Icon.png")]
    public class MediaRemote : RemoteBase
    {
        #region Settings

        /// <summary>
        /// Gets the key for toggling play/pause.
        /// </summary>
        [Setting("Key Play/Pause", IsOptional = false)]
        public static KeySeq KeyPlayPause = "";

        /// <summary>
        /// Gets the key for stopping playback.
        /// </summary>
        [Setting("Key Stop", IsOptional = false)]
        public static KeySeq KeyStop = "";

        /// <summary>
        /// Gets the key for next track.
        /// </summary>
        [Setting("Key Next Track", IsOptional = false)]
        public static KeySeq KeyNext = "";

        /// <summary>
        /// Gets the key for previous track.
        /// </summary>
        [Setting("Key Previous Track", IsOptional = false)]
        public static KeySeq KeyPrev = "";

        /// <summary>
        /// Gets the key for pressing volume down.
        /// </summary>
        [Setting("Key Volume Down", IsOptional = false)]
        public static KeySeq KeyVDown = "";

        /// <summary>
        /// Gets the key muting the volume.
        /// </summary>
        [Setting("Key Volume Mute", IsOptional = false)]
        public static KeySeq KeyMute = "";

        /// <summary>
        /// Gets the key for pressing volume up.
        /// </summary>
        [Setting("Key Volume Up", IsOptional = false)]
        public static KeySeq KeyVUp = "";

        #endregion

        #region remote

        /// <summary>
        /// Gets the layout for this server.
        /// </summary>
        public override rLayout GetLayout()
        {
            var layout = new rLayout();

            // The phone's hardware volume keys send the same command strings as the on-screen
            // volume buttons, so both paths reach the same cases in OnAction.
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            // Three rows: volume down/mute/up, then previous/next, then stop and play/pause. Each
            // OnClick string is already lowercase, so it matches a switch label directly.
            layout.Default = new rControl()
            {
                Type = rControlType.Grid,
                Children = new rControl[]
            { 
                new rControl() 
                { 
                    Type=rControlType.Row, Children = new rControl[]
                    {
                        new rControl() {Type = rControlType.Button, Icon = rIcon.VolumeDown, OnClick="volume down"},
                        new rControl() {Type = rControlType.Button, Icon = rIcon.VolumeMute, OnClick = "volume mute"},
                        new rControl() {Type = rControlType.Button, Icon = rIcon.VolumeUp, OnClick = "volume up"}
                    }
                },



                new rControl() 
                { 
                    Type=rControlType.Row, Children = new rControl[]
                    {
                        new rControl() {Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous"},
                        new rControl() {Type = rControlType.Button, Icon = rIcon.Next, OnClick="next"}
                    }
                },

                new rControl() 
                { 
                    Type=rControlType.Row, Children = new rControl[]
                    {
                        new rControl() {Type = rControlType.Button, Icon = rIcon.Stop, OnClick = "stop"},
                        new rControl() {Type = rControlType.Button, Icon = rIcon.PlayPause, OnClick="play/pause"}
                    }
                }
            }
            };

            // Action names are title case but still match, because OnAction lowercases its input:
            // "Volume Down" becomes "volume down". "Play/Pause" and "Play Pause" are both listed
            // and land on the same case.
            layout.Actions = new List<rAction>();
            layout.Actions.Add("Volume Down");
            layout.Actions.Add("Volume Mute");
            layout.Actions.Add("Volume Up");
            layout.Actions.Add("Previous");
            layout.Actions.Add("Next");
            layout.Actions.Add("Stop");
            layout.Actions.Add("Play/Pause");
            layout.Actions.Add("Play Pause");

            return layout;
        }

        #endregion

        #region handlers
        /// <summary>
        /// Fires when an action was performed on this remote.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            // ToLower makes matching case-insensitive, and a null action would throw here. A
            // string with no case, such as "volume" alone, falls through and sends no key.
            switch (action.ToLower())
            {
                case "volume up":
                    KeyboardActions.KeyStroke(KeyVUp);
                    break;

                case "volume down":
                    KeyboardActions.KeyStroke(KeyVDown);
                    break;

                // Both spellings of the play/pause command share one keystroke.
                case "play pause":
                case "play/pause":
                    KeyboardActions.KeyStroke(KeyPlayPause);
                    break;

                case "stop":
                    KeyboardActions.KeyStroke(KeyStop);
                    break;

                case "volume mute":
                    KeyboardActions.KeyStroke(KeyMute);
                    break;

                case "next":
                    KeyboardActions.KeyStroke(KeyNext);
                    break;

                case "previous":
                    KeyboardActions.KeyStroke(KeyPrev);
                    break;
            }

            // No command produces a value, so the caller always gets null.
            return null;
        }

        #endregion
    }
}

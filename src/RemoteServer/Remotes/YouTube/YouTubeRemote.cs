/*
 * Turns remote-control commands into keystrokes for YouTube, or opens the YouTube site. GetLayout
 * describes the buttons and the named actions, and each one carries an action string. OnAction
 * lowercases that string and either launches the site or sends one of the configurable key
 * sequences. The key fields are static, so all instances share the same settings, and each starts
 * as an empty sequence until it is set. OnActivated only puts up a label.
 */
using System.Collections.Generic;
using RemoteServer.Extensibility;
using Actions = RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.YouTube
{
    [RemoteAttribute("YouTube", "YouTube remote control.", "Zenvodor", "Standard.YouTube.Icon.png")]
    public class YouTubeRemote : RemoteBase
    {
        /// <summary>
        /// Each Setting pairs a display label with a flag. The field it marks is the key sequence
        /// that OnAction sends for that command, so changing a setting changes what the matching
        /// button types.
        /// </summary>
        [Setting("Key Play/Pause", false)]
        public static KeySeq KeyPlayPause = "";
        [Setting("Key Fullscreen", false)]
        public static KeySeq KeyFullscreen = "";
        [Setting("Key Next Track", false)]
        public static KeySeq KeyNext = "";
        public static KeySeq KeyNext2;
        [Setting("Key Previous Track", false)]
        public static KeySeq KeyPrev = "";
        public static KeySeq KeyPrev2;
        [Setting("Key Fast Forward", false)]
        public static KeySeq KeyFF = "";
        [Setting("Key Rewind", false)]
        public static KeySeq KeyRWD = "";


        [Setting("Key Volume Down", false)]
        public static KeySeq KeyVDown = "";
        [Setting("Key Volume Up", false)]
        public static KeySeq KeyVUp = "";

        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();
            // These handler strings are the same values the buttons below use as OnClick.
            layout.OnLaunch = "launch";
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            layout.Color = "red";
            // There are four rows: volume, seek, skip, then ESC with fullscreen and play/pause.
            layout.Default = new rControl()
            {
                Type = rControlType.Grid,
                Children = new rControl[] {
                    new rControl() {Type=rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl(){ Type = rControlType.Button, Icon =rIcon.VolumeDown, OnClick="volume down"},
                            new rControl(){ Type = rControlType.Button, Icon =rIcon.VolumeUp, OnClick="volume up"}
                        }
                    },
                
                    new rControl() {Type=rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl(){ Type = rControlType.Button, Icon = rIcon.Rewind, OnClick="rewind"},
                            new rControl(){ Type = rControlType.Button, Icon = rIcon.FastForward,OnClick="fast forward"}
                        }
                    },
                    new rControl() {Type=rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl(){ Type = rControlType.Button, Icon = rIcon.Previous,OnClick="previous"},
                            new rControl(){ Type = rControlType.Button, Icon = rIcon.Next, OnClick="next"}
                        }
                    },
                    new rControl() {Type=rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl(){ Type = rControlType.Button, Text="ESC", OnClick="esc"},
                            new rControl(){ Type = rControlType.Button, Icon = rIcon.Fullscreen, OnClick="fullscreen"},
                            new rControl(){ Type=rControlType.Button, Icon=rIcon.PlayPause, OnClick="play/pause"}
                        }
                    }
                }
            };
            // Each action name, once lowercased by OnAction, matches a switch case. For example,
            // "Fast Forward" becomes "fast forward". No named action maps to "esc", so only the
            // ESC button sends it.
            layout.Actions = new List<rAction>();
            // The string literals become rAction through an implicit conversion. Both "Play/Pause"
            // and "Play Pause" are listed.
            layout.Actions.AddRange(new rAction[] { "Launch", "Volume Down", "Volume Up", "Rewind", "Fast Forward", "Previous", "Next", "Fullscreen", "Play/Pause", "Play Pause" });
            return layout;
        }

        public override void OnActivated()
        {
            // On activation, a label asks the user to give YouTube focus.
            ChangeState(new rControl()
            {
                Type = rControlType.Label,
                Text = "Ensure that YouTube has focus!",
            });
        }

        public override object OnAction(string action, rExtras extras)
        {
            // Lowercasing lets layout names such as "Volume Up" and handler strings such as
            // "volume up" reach the same case. An action that matches no case falls through the
            // switch and does nothing.
            switch (action.ToLower())
            {
            case "launch":
                // Launch is the only case that opens an address instead of sending a keystroke.
                Actions.TaskActions.Launch("http://www.youtube.com/");
                break;

            case "volume up":
                Actions.KeyboardActions.KeyStroke(KeyVUp);
                break;

            case "volume down":
                Actions.KeyboardActions.KeyStroke(KeyVDown);
                break;

            case "rewind":
                Actions.KeyboardActions.KeyStroke(KeyRWD);
                break;

            case "fast forward":
                Actions.KeyboardActions.KeyStroke(KeyFF);
                break;

            case "previous":
                Actions.KeyboardActions.KeyStroke(KeyPrev);
                break;

            case "next":
                Actions.KeyboardActions.KeyStroke(KeyNext);
                break;

            case "esc":
                // Escape is a fixed virtual key, not a setting, so this button's output cannot be
                // changed through the settings.
                Actions.KeyboardActions.KeyStroke(Actions.VKC.VK_ESCAPE);
                break;

            case "fullscreen":
                Actions.KeyboardActions.KeyStroke(KeyFullscreen);
                break;

            // Both spellings from the action list lowercase to one of these two labels and send
            // the same Play/Pause sequence.
            case "play pause": case "play/pause":
                Actions.KeyboardActions.KeyStroke(KeyPlayPause);
                break;
            }

            // Every action, matched or not, returns null, so callers get no result value from this
            // remote.
            return null;
        }


    }
}

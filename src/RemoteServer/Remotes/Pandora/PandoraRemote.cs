/*
 * Defines a remote that publishes a button layout for Pandora and turns each incoming action name
 * into either a launch or a configured keystroke. GetLayout ties the launch event, the volume
 * events and each button to action strings. OnAction lowercases the name and matches it in a
 * switch. The settings are static fields, so every instance shares them, and each keystroke sends
 * whatever sequence the matching setting holds when the action runs.
 */
using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using Actions = RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.Pandora
{
    [Remote("Pandora", "Pandora remote.", "Zenvodor", "Standard.Pandora.Icon.png")]
    public class PandoraRemote : RemoteBase
    {
        /// <summary>
        /// Starts at index 0, which is "Desktop". In OnAction, only the "Desktop" value allows the
        /// window switch.
        /// </summary>
        [Setting("Desktop/Browser", false)]                    public static StringEnum Interface = new StringEnum(0, new[] { "Desktop", "Browser" });
        [Setting("Key Play/Pause", false)]                     public static KeySeq     KeyPlayPause = "";
        [Setting("Key Next Track", false)]                     public static KeySeq     KeyNext = "";
        [Setting("Key Volume Down", false)]                    public static KeySeq     KeyVDown = "";
        [Setting("Key Volume Up", false)]                      public static KeySeq     KeyVUp = "";
        [Setting("Thumbs Up", false)]                          public static KeySeq     ThumbUp = "";
        [Setting("Thumbs Down", false)]                        public static KeySeq     ThumbDown = "";
        /// <summary>
        /// Defaults to false, so no window switch happens until this setting is turned on.
        /// </summary>
        [Setting("Switch to", false)]                          public static bool       SwitchTo;

        public override rLayout GetLayout()
        {
            var layout = new rLayout();
            layout.OnLaunch = "launch";
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";
            layout.Default = new rControl {
                Type = rControlType.Column,
                Children = new[] {
                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon=rIcon.VolumeDown, OnClick="volume down" },
                        new rControl { Type = rControlType.Button, Icon=rIcon.VolumeUp, OnClick="volume up" },
                    } },
                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon=rIcon.ThumbsUp, OnClick="thumbs up" },
                        new rControl { Type = rControlType.Button, Icon=rIcon.ThumbsDown, OnClick="thumbs down" },
                    } },
                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon=rIcon.Next, OnClick="next" },
                        new rControl { Type = rControlType.Button, Icon=rIcon.Play, OnClick="play/pause" },
                    } },
                },
            };
            // Both "Play Pause" and "Play/Pause" are listed. OnAction handles them in one case, so
            // either name sends KeyPlayPause.
            layout.Actions = new List<rAction> { "Volume Down", "Volume Up", "Thumbs Up", "Thumbs Down", "Next", "Play/Pause", "Play Pause" };

            return layout;
        }


        public override object OnAction(string action, rExtras extras)
        {
            // This check runs before the switch for every action, including "launch" and names the
            // switch does not match. It needs both the "Desktop" interface and SwitchTo.
            if (Interface.CurrentValue == @"Desktop" && SwitchTo)
            {
                Actions.TaskActions.SwitchToWait("ApolloRuntimeContentWindow", @"Pandora");
            }

            // Lowercasing lets the capitalised names from layout.Actions, such as "Thumbs Up",
            // match these cases. A name that matches no case does nothing.
            switch (action.ToLower())
            {
            case "launch":
                Actions.TaskActions.Launch("http://www.pandora.com/");
                break;

            case "volume up":
                Actions.KeyboardActions.KeyStroke(KeyVUp);
                break;

            case "volume down":
                Actions.KeyboardActions.KeyStroke(KeyVDown);
                break;

            case "play pause": case "play/pause":
                Actions.KeyboardActions.KeyStroke(KeyPlayPause);
                break;

            case "next":
                Actions.KeyboardActions.KeyStroke(KeyNext);
                break;

            case "thumbs up":
                Actions.KeyboardActions.KeyStroke(ThumbUp);
                break;

            case "thumbs down":
                Actions.KeyboardActions.KeyStroke(ThumbDown);
                break;
            }

            // Returns null for every action.
            return null;
        }
    }
}

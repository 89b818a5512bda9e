/*
 * Drives a web player in a browser window by pressing its keyboard shortcuts. GetLayout gives
 * buttons OnClick names that OnAction receives. OnAction lowercases the name, brings forward the
 * first window whose title contains the match text, then presses the shortcut stored under that
 * name in Keys. OnPollStatus copies any matching window title into the "info" label, and
 * OnActivated shows a reminder that the player must have focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Client;
using System.Threading;
using RemoteServer.Extensibility;

namespace Browsers
{
    [Remote("Google Music", "Google Music remote.", "Unified Intents", "Standard.GoogleMusic.Icon.png")]
    public class GoogleMusic : RemoteBase
    {
        /// <summary>
        /// Passed unchanged to TaskActions.Launch by the launch action.
        /// </summary>
        [Setting("The page that launch opens.")]
        public static string Url = "https://play.google.com/music/listen";

        /// <summary>
        /// The page's own shortcut keys, by action.
        /// </summary>
        private static readonly Dictionary<string, KeySeq> Keys = new Dictionary<string, KeySeq>
        {
            { "play pause", "SPACE" }, { "next", "RIGHT" }, { "previous", "LEFT" },
            { "seek forward", "shift+RIGHT" }, { "seek backward", "shift+LEFT" },
            { "volume up", "PLUS" }, { "volume down", "MINUS" }, { "search", "OEM_2" },
            { "shuffle", "S" }, { "repeat", "R" }, { "thumbs up", "alt+PLUS" }, { "thumbs down", "alt+MINUS" },
            { "up", "UP" }, { "down", "DOWN" }, { "select", "ENTER" }, { "home", "HOME" }, { "close", "ctrl+W" }
        };

        /// <summary>
        /// Builds a new layout on each call; its OnClick values and Actions use the lowercase names
        /// OnAction checks, and any name other than "launch" that is not a key of Keys only brings
        /// the window forward.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            // These three names also drive the layout's launch and volume hooks, so each must stay
            // either a key of Keys or, for launch, the special case in OnAction.
            layout.OnLaunch = "launch";
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            // The first row holds only the "info" label that OnPollStatus updates; the five rows
            // below hold three buttons each.
            layout.Default = new rControl
            {
                Type = rControlType.Grid,
                Children = new[] {

                    new rControl { Type = rControlType.Row, Weight = 0, Children = new [] {
                        new rControl { Type = rControlType.Label, ID="info" }
                    } },

                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon = rIcon.VolumeDown, OnClick = "volume down" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.Search, OnClick = "search" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.VolumeUp, OnClick = "volume up" },
                    }
                    },

                    new rControl { Type = rControlType.Row, Children = new[] {
                                        new rControl { Type = rControlType.Button, Icon = rIcon.Rewind, OnClick = "seek backward" },
                                        new rControl { Type = rControlType.Button, Icon = rIcon.Up, OnClick = "up" },
                                        new rControl { Type = rControlType.Button, Icon = rIcon.FastForward, OnClick = "seek forward" }
                                    }
                    },

                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.Select, OnClick = "select" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next" }
                    }
                    },

                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon = rIcon.ThumbsDown, OnClick = "thumbs down" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.Down, OnClick = "down" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.ThumbsUp, OnClick = "thumbs up" }
                    }
                    },

                    new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon = rIcon.Repeat, OnClick = "repeat" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.PlayPause, OnClick = "play pause" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.Shuffle, OnClick = "shuffle" }
                    }
                    }
                
                
                }

            };

            // "instant" has no button and no Keys entry, so running it only switches to the player
            // window.
            layout.Actions = new List<rAction>();
            layout.Actions.AddRange(new rAction[] {
                "launch", "close",
                "play pause", "previous", "next", "seek forward", "seek backward",
                "search", "up", "down", "instant",
                "shuffle", "repeat",
                "select", "home", "volume down", "volume up",
                "thumbs down", "thumbs up"
            });

            return layout;
        }

        public override void OnActivated()
        {
            base.ChangeState(new rControl[] { new rControl { Type = rControlType.Text, Text = "Ensure that Google Music has focus!" } });
        }

        public override void OnPollStatus()
        {
            // Each window whose title contains the match text gets its own ChangeState call, so
            // with several matches the last one scanned is sent last; with none, nothing is sent.
            foreach (WinTask task in TaskActions.GetTasks())
            {
                string title = task.Title;

                if (title.Contains("Google Play Music"))
                {
                    base.ChangeState(new rControl[] { new rControl { ID = "info", Text = title } });
                }
            }

            // Blocks the calling thread for one second after the scan, so back-to-back calls on
            // one thread run at least a second apart.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Launch opens the page; the other actions bring its browser window forward and press the
        /// page's key. Names match in any case; "instant" has no key and only switches.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            // Lowercasing makes names match in any case; a null action throws here.
            var name = action.ToLower();
            // Launch returns before the window lookup, so it never presses a key.
            if (name == "launch")
            {
                TaskActions.Launch(Url);
                return null;
            }

            // Only the first matching window is used; if none matches, focus is not changed before
            // the keystroke below.
            var task = TaskActions.GetTasks().FirstOrDefault(t => t.Title.Contains("Google Play Music"));
            if (task != null)
            {
                TaskActions.SwitchTo(task.Handle);
            }

            KeySeq keys;
            // The switch above comes first so the shortcut is pressed after the page's window is
            // brought forward; a name with no entry sends no keys.
            if (Keys.TryGetValue(name, out keys))
            {
                KeyboardActions.KeyStroke(keys);
            }
            // Search does two things: it presses its Keys entry above and then calls
            // Host.RunAction with "@keyboard" for this remote.
            if (name == "search")
            {
                this.Host.RunAction(this, "@keyboard");
            }
            return null;
        }
    }
}

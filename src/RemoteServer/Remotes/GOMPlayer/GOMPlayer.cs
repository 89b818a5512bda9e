/*
 * Controls a desktop media player through a GOMPlayerController created in OnActivated, which
 * OnAction, GetState and OnPollStatus all use, so activation has to come before any of them.
 * Buttons in GetLayout carry action names that OnAction lowercases and either routes to a named
 * controller method or forwards as a raw command code through Send. OnPollStatus compares each
 * fresh GOMPlayerInfo with the last one seen and calls ChangeState only when it differs, while
 * GetState reports the current window text as the "info" label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Client;
using System.Threading;
using System.IO;
using System.Net.Sockets;

namespace RemoteServer.Remotes.GOMPlayer
{
    [Remote("GOM Player", "GOM Player remote control.", "Zenvodor", "Standard.GOMPlayer.Icon.png")]
    public class GOMPlayer : RemoteBase
    {
        /// <summary>
        /// Read only by OnLaunch; as a static field it is shared by all instances.
        /// </summary>
        [Setting("The Path to GOMPlayer executable.", false)]
        public static string ExePath = @"C:\\Program Files (x86)\\GRETECH\\GomPlayer\\GOM.EXE";

        /// <summary>
        /// Null until OnActivated runs; GetState, a poll, or any action other than launch before
        /// then throws a null reference exception.
        /// </summary>
        private GOMPlayerController controller;
        /// <summary>
        /// Last snapshot that caused a state change; null makes the next poll report.
        /// </summary>
        private GOMPlayerInfo lastInfo;

        protected void OnLaunch()
        {
            TaskActions.Start(ExePath);
        }

        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            // Pause and resume both map to the toggle action, so each sends the same play-pause
            // command.
            layout.OnLaunch = "launch";
            layout.OnPause = "play pause";
            layout.OnResume = "play pause";

            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            // The "info" label starts with the same "[Not Playing]" text that GetInfo substitutes
            // for an empty window title.
            layout.Default = new rControl { Type = rControlType.Grid, Children = new[] {
                new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { ID = "info", Type = rControlType.Label, TextAlign = rTextAlign.Center, Text = "[Not Playing]" }
                    }
                },
                new rControl { Type = rControlType.Row, Children = new[] {
                        new rControl { Type = rControlType.Button, Icon = rIcon.VolumeDown, OnClick = "volume down" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.VolumeMute, OnClick = "volume mute" },
                        new rControl { Type = rControlType.Button, Icon = rIcon.VolumeUp, OnClick = "volume up" },
                    }
                },
                new rControl { Type = rControlType.Row, Children = new[] {
                    new rControl { Type = rControlType.Button, Text = "-10s", OnClick = "back" },
                    new rControl { Type = rControlType.Button, Text = "Subtitles", OnClick = "subs" },
                    new rControl { Type = rControlType.Button, Text = "+10s", OnClick = "forward" }
                }
},
                new rControl { Type = rControlType.Row, Children = new[] {
                    new rControl { Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous" },
                    new rControl { Type = rControlType.Button, Icon = rIcon.Fullscreen, OnClick = "fullscreen" },
                    new rControl { Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next" }
                }
}

,
new rControl { Type = rControlType.Row, Children = new[] {
                    new rControl { Type = rControlType.Button, Icon = rIcon.Stop, OnClick = "stop" },
                    new rControl { Type = rControlType.Button, Icon = 24, OnClick = "restart" },
                    new rControl { Type = rControlType.Button, ID="p", Icon = rIcon.PlayPause, OnClick = "play pause" }
                }
}


                
            } };

            layout.Actions = new List<rAction>();
            // These names are title case while the cases in OnAction are lowercase; the ToLower
            // call there makes them match.
            layout.Actions.AddRange(new rAction[] { "Volume Down", "Volume Mute", "Volume Up", "Previous", "Next", "Stop", "Play Pause", "Launch" , "Back", "Forward", "Subs", "Fullscreen", "Restart" });

            return layout;
        }

        public override rLayout GetState()
        {
            // Reads the window text on each call rather than reusing lastInfo, so the text is
            // current even between polls.
            GOMPlayerInfo info = controller.GetInfo();

            rLayout layout = new rLayout();
            layout.Controls = new List<rControl>();
            layout.Controls.Add(new rControl { ID = "info", Text = info.Content });

            return layout;
        }

        public override object OnAction(string action, rExtras extras)
        {
            // An action name with no matching case does nothing and still returns null.
            switch (action.ToLower())
            {
                case "launch":
                    OnLaunch();
                    break;
                case "play pause":
                    controller.PlayPause();
                    break;
                case "stop":
                    controller.Stop();
                    break;
                case "volume down":
                    controller.VolumeDown();
                    break;
                case "volume up":
                    controller.VolumeUp();
                    break;
                case "volume mute":
                    controller.VolumeMute();
                    break;
                case "next":
                    controller.Next();
                    break;
                case "previous":
                    controller.Previous();
                    break;
                // This and the next four cases have no named controller method and pass their
                // codes straight to Send, which wraps each in the same message the named methods
                // use.
                case "back":
                    controller.Send(32776);
                    break;
                case "forward":
                    controller.Send(32777);
                    break;
                case "fullscreen":
                    controller.Send(33108);
                    break;
                case "restart":
                    controller.Send(32784);
                    break;
                case "subs":
                    controller.Send(32809);
                    break;
            }

            return null;
        }

        public override void OnActivated()
        {
            controller = new GOMPlayerController();
            // Clearing lastInfo makes the first poll after activation always call ChangeState.
            lastInfo = null;

            base.OnActivated();
        }

        public override void OnPollStatus()
        {
            var info = controller.GetInfo();

            if (info != null)
            {
                // Equals compares Content and State, and GetInfo always sets State to Playing, so
                // in practice only a change in window text triggers an update.
                if (lastInfo == null || !info.Equals(lastInfo))
                {
                    ChangeState();
                    lastInfo = info;
                }
            }

            // Half-second pause after each check, so consecutive calls on one thread are at least
            // that far apart.
            Thread.Sleep(500);
        }
    }
}

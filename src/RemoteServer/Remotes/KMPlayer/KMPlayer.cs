/*
 * Exposes KMPlayer as a remote whose buttons and action names are routed through a
 * KMPlayerController that sends commands to the player's window. OnActivated must run first, since
 * it creates the controller that GetState, OnAction and OnPollStatus use. Each poll reads the
 * window title and playback state, and calls ChangeState only when they differ from the last
 * pushed snapshot. GetState turns the current title into the "info" label.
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

namespace RemoteServer.Remotes.KMPlayer
{
    [Remote("KMPlayer", "KMPlayer remote control.", "Zenvodor", "Standard.KMPlayer.Icon.png")]
    public class KMPlayer : RemoteBase
    {
        [Setting("The Path to KMPlayer executable.", false)]
        public static string ExePath = @"C:\\The KMPlayer\\KMPlayer.exe";

        /// <summary>
        /// Created in OnActivated; GetState and OnPollStatus dereference it, so both need
        /// activation to have run first.
        /// </summary>
        private KMPlayerController controller;
        /// <summary>
        /// Snapshot that each poll compares against; null means nothing has been pushed since
        /// activation.
        /// </summary>
        private KMPlayerInfo lastInfo;

        /// <summary>
        /// Starts the executable at ExePath as the setting holds it at call time, so a changed
        /// setting takes effect on the next launch.
        /// </summary>
        protected void OnLaunch()
        {
            TaskActions.Start(ExePath);
        }

        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            layout.OnLaunch = "launch";
            // Pause and resume both route to "play pause", which checks the player's current state
            // through GetInfo, so neither forces a direction: a pause request while the player is
            // stopped starts playback.
            layout.OnPause = "play pause";
            layout.OnResume = "play pause";

            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            // The label's starting text equals GetInfo's placeholder for an empty title.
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
                    new rControl { Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous" },
                    new rControl { Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next" }
                }
}

,
new rControl { Type = rControlType.Row, Children = new[] {
                    new rControl { Type = rControlType.Button, Icon = rIcon.Stop, OnClick = "stop" },
                    new rControl { Type = rControlType.Button, ID="p", Icon = rIcon.PlayPause, OnClick = "play pause" }
                }
}


                
            } };

            layout.Actions = new List<rAction>();
            // Title-cased names, whereas the layout buttons use lower case.
            layout.Actions.AddRange(new rAction[] { "Volume Down", "Volume Mute", "Volume Up", "Previous", "Next", "Stop", "Play Pause", "Launch" });
            return layout;
        }

        public override rLayout GetState()
        {
            // GetInfo never leaves Content null or empty, so the label always gets either the
            // window title or "[Not Playing]".
            KMPlayerInfo info = controller.GetInfo();

            rLayout layout = new rLayout();
            layout.Controls = new List<rControl>();
            layout.Controls.Add(new rControl { ID = "info", Text = info.Content });

            return layout;
        }

        public override object OnAction(string action, rExtras extras)
        {
            // Lowercasing lets the title-cased Actions names and the lower-case button names reach
            // the same case, for example "Play Pause" becomes "play pause". Names with no case
            // fall through, and every action returns null.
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
                case "next":
                    controller.Next();
                    break;
                case "previous":
                    controller.Previous();
                    break;
            }

            return null;
        }

        public override void OnActivated()
        {
            controller = new KMPlayerController();
            // Clearing this forces a push on the first poll after activation, even for an
            // unchanged title.
            lastInfo = null;

            base.OnActivated();
        }

        public override void OnPollStatus()
        {
            var info = controller.GetInfo();

            if (info != null)
            {
                // Refresh the device only on change; a null lastInfo means nothing has been pushed
                // yet.
                if (lastInfo == null || !info.Equals(lastInfo))
                {
                    // Equals compares both title and state, so a change from Playing to Paused
                    // under an unchanged title still differs and triggers a push.
                    ChangeState();
                    // Stored only after the push, so the next poll compares against what was last
                    // sent.
                    lastInfo = info;
                }
            }

            // Limits title polling to about two reads per second.
            Thread.Sleep(500);
        }
    }
}

/*
 * Defines a remote that drives XBMC through a web handler. GetLayout describes the fixed player
 * screen and the action names the client may send; the handler turns those names into player
 * commands and builds partial state updates. The remote keeps no player state of its own, and
 * every override forwards to the single handler created in the constructor. OnActivated has to run
 * before anything other than launch takes effect, because that is where the handler opens its
 * controller. After each action and each status poll the remote calls ChangeState so the client
 * picks up the handler's new state, and each poll then pauses for one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteServer.Remotes.XBMC
{
    [RemoteServer.Extensibility.Remote("XBMC (Web)", "XBMC remote using web interface.", "Zenvodor", "XBMC.Icon.png")]
    public class XBMCRemote : XbmcBase
    {
        /// <summary>
        /// The one handler owns the controller connection and the seek, volume and playlist flags.
        /// All overrides below delegate to it, so those flags persist across calls for the life of
        /// this remote.
        /// </summary>
        private global::XBMC.XbmcWebHandler xbmcweb;

        /// <summary>
        /// Only the handler is created here; no connection is attempted until OnActivated.
        /// </summary>
        public XBMCRemote()
        {
            xbmcweb = new global::XBMC.XbmcWebHandler();
        }

        /// <summary>
        /// Builds a new layout on each call. The On* hooks name the actions the client sends for
        /// launch, pause, resume and the hardware volume keys. The handler lowercases actions
        /// before matching, so these hooks, the title-cased Actions entries and the lowercase
        /// OnClick names all reach the same cases. For example, the Actions entry "Play/Pause"
        /// becomes "play/pause" and lands on the same toggle as the play button.
        /// </summary>
        public override RemoteServer.Extensibility.rLayout GetLayout()
        {
            // OnResume sends "play", which the handler forwards as a toggle only while its polled
            // playing flag is false. Resuming a player that is already advancing therefore does
            // nothing.
            var layout = new RemoteServer.Extensibility.rLayout
            {
                OnLaunch = "launch",
                OnPause = "pause",
                OnResume = "play",
                OnVolumeDown = "volume down",
                OnVolumeUp = "volume up",
                Actions = new List<Extensibility.rAction>()
                {
                    "Launch",
                    "Play",
                    "Pause",
                    "Play/Pause",
                    "Play Pause",
                    "Volume Up",
                    "Volume Down",
                    "Volume Mute",
                    "Up",
                    "Left",
                    "Down",
                    "Right",
                    "Select",
                    "Stop",
                    "Previous",
                    "Next",
                    "Rewind",
                    "Fast Forward",
                    "Back"
                },
                Default = new RemoteServer.Extensibility.rControl
                {
                    Type = RemoteServer.Extensibility.rControlType.Tabs,
                    Text = "Player",
                    Children = new[]
                    {
                        new RemoteServer.Extensibility.rControl
                        {
                            // The rows with Weight 0 hold the status line and the two sliders; the
                            // button rows leave Weight unset.
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Weight = 0,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    // The IDs "tit", "pos", "vol" and "tim" are the keys GetState
                                    // uses for its partial updates. Clicking this title sends
                                    // "playlist", which makes the next state carry the playlist
                                    // popup.
                                    ID = "tit",
                                    Type = RemoteServer.Extensibility.rControlType.Text,
                                    TextAlign = RemoteServer.Extensibility.rTextAlign.Center,
                                    OnClick = "playlist",
                                    Text = "Not currently playing"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Weight = 0,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    // This 0..100 range holds only until the first state update,
                                    // which resets ProgressMax to the duration in whole seconds
                                    // and Progress to the position in seconds; a two-minute track
                                    // gives ProgressMax 120. Dragging sends pos_start, then
                                    // pos_prog with each value, then pos_stop, and only pos_stop
                                    // actually seeks.
                                    ID = "pos",
                                    Type = RemoteServer.Extensibility.rControlType.Slider,
                                    ProgressMax = 100,
                                    Progress = 0,
                                    Text = "Position",
                                    OnStart = "pos_start",
                                    OnProgress = "pos_prog",
                                    OnStop = "pos_stop"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Weight = 0,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    // Unlike the position slider, this one has no OnProgress
                                    // action. The volume is therefore sent to the player only
                                    // once, from the "progress" extra of vol_stop. GetState leaves
                                    // the slider alone between vol_start and vol_stop and only
                                    // ever sets its Progress, so this 0..100 range is kept.
                                    ID = "vol",
                                    Type = RemoteServer.Extensibility.rControlType.Slider,
                                    ProgressMax = 100,
                                    Progress = 0,
                                    Text = "Volume",
                                    OnStart = "vol_start",
                                    OnStop = "vol_stop"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Weight = 0,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    // Shows position and duration once state arrives, and shows
                                    // the seek target while the position slider is held.
                                    ID = "tim",
                                    Type = RemoteServer.Extensibility.rControlType.Text,
                                    TextAlign = RemoteServer.Extensibility.rTextAlign.Center,
                                    Text = "NaN/NaN"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    // The four button rows below form a grid, with the directional
                                    // keys and select/back in the middle column and transport
                                    // controls at the sides. The middle-column names go to the
                                    // handler's Key call; the others go to dedicated controller
                                    // commands.
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Stop,
                                    OnClick = "stop"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Up,
                                    OnClick = "up"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Play,
                                    OnClick = "play/pause"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Left,
                                    OnClick = "left"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Select,
                                    OnClick = "select"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Right,
                                    OnClick = "right"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Previous,
                                    OnClick = "previous"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Down,
                                    OnClick = "down"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Next,
                                    OnClick = "next"
                                }
                            }
                        },
                        new RemoteServer.Extensibility.rControl
                        {
                            Type = RemoteServer.Extensibility.rControlType.Row,
                            Children = new[]
                            {
                                new RemoteServer.Extensibility.rControl
                                {
                                    // "fast forward" contains a space so that it matches both the
                                    // handler's case and the Actions entry "Fast Forward" after
                                    // lowercasing.
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Rewind,
                                    OnClick = "rewind"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.Back,
                                    OnClick = "back"
                                },
                                new RemoteServer.Extensibility.rControl
                                {
                                    Type = RemoteServer.Extensibility.rControlType.Button,
                                    Icon = RemoteServer.Extensibility.rIcon.FastForward,
                                    OnClick = "fast forward"
                                }
                            }
                        }
                    }
                }
            };

            return layout;
        }

        public override RemoteServer.Extensibility.rLayout GetState()
        {
            // Returns the handler's partial update, or null while no controller is connected.
            return xbmcweb.GetState();
        }

        /// <summary>
        /// Every action is followed by ChangeState, so the client sees its effect (a new volume, or
        /// the playlist popup) without waiting for the next poll. Always returns null.
        /// </summary>
        public override object OnAction(string action, RemoteServer.Extensibility.rExtras extras)
        {
            xbmcweb.OnAction(action, extras);
            base.ChangeState();
            return null;
        }

        public override void OnActivated()
        {
            // A fresh controller is created on each activation. If creating it throws, the
            // handler's exception propagates from here; a controller that merely reports no
            // connection leads to the alert below instead.
            xbmcweb.OnActivated();
            if (!xbmcweb.IsConnected())
            {
                base.ChangeState(new[]{
                    new RemoteServer.Extensibility.rControl
                    {
                        // An alert control with a single OK button whose text tells the user to
                        // start XBMC and enable HTTP control.
                        Type = RemoteServer.Extensibility.rControlType.Alert,
                        Title = "XBMC Connection",
                        Text = "A connection to XBMC could not be established. We recommend version 11.0.\n\n1. Make sure XBMC is running on your computer.\n\n2. Allow control of XBMC via HTTP in XBMC > System > Network. Unified Remote is pre-configured to use port 8080 and no password.",
                        Children = new RemoteServer.Extensibility.rControl[]
                        {
                            new RemoteServer.Extensibility.rControl
                            {
                                Type = RemoteServer.Extensibility.rControlType.Button,
                                Text = "OK"
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Updates the handler's playing flag from the position, pushes the new state, then blocks
        /// for a second. That pause sets both the poll interval and the window over which the
        /// playing check compares positions.
        /// </summary>
        public override void OnPollStatus()
        {
            xbmcweb.OnPollStatus();
            base.ChangeState();
            System.Threading.Thread.Sleep(1000);
        }
    }
}

/*
 * Drives Windows Media Center from the remote by turning action names into keystrokes. GetLayout
 * builds the button grid and the action list shown to the client, and each button carries an
 * action string. OnAction receives those strings, lowercases them, and maps each one to a static
 * KeySeq setting, which it passes to KeyboardActions.KeyStroke. For every action except launch, it
 * first calls TaskActions.SwitchToWait for the Media Center window when SwitchTo is true. Launch
 * skips the switch and starts ExePath instead. All settings are static fields, so every instance
 * of the remote shares the same key choices.
 */
using System;
using System.Collections.Generic;
using RemoteServer;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Extensions;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.MediaCenter
{
    /// <summary>
    /// The Remote attribute gives this remote its display name, description, author and embedded
    /// icon resource name; the class overrides RemoteBase's GetLayout and OnAction.
    /// </summary>
    [Remote("Windows Media Center", "Windows Media Center remote control.", "Zenvodor", "Standard.MediaCenter.Icon.png")]
    public class MediaCenterRemote : RemoteBase
    {
        /// <summary>
        /// Kept with the %SystemRoot% token unexpanded; nothing in this class expands it before the
        /// launch action hands it to TaskActions.Start.
        /// </summary>
        [Setting("The Path to the Windows Media Center executable.")]
        public static string ExePath = @"%SystemRoot%\ehome\ehshell.exe";
        /// <summary>
        /// Each KeySeq field below is assigned a string literal, so KeySeq converts from string.
        /// OnAction sends the field whose Setting matches the incoming action, so changing a
        /// default changes the key Media Center receives for that button.
        /// </summary>
        [Setting("Key Play")]
        public static KeySeq KeyPlay = "PLAY";
        [Setting("Key Pause")]
        public static KeySeq KeyPause = "PAUSE";
        [Setting("Key Stop")]
        public static KeySeq KeyStop = "STOP";
        /// <summary>
        /// Next and previous track default to the plain FAST_FORWARD and REWIND names; KeyFF and
        /// KeyRWD below use the same names with a leading caret.
        /// </summary>
        [Setting("Key Next Track")]
        public static KeySeq KeyNext = "FAST_FORWARD";
        [Setting("Key Previous Track")]
        public static KeySeq KeyPrev = "REWIND";
        [Setting("Key Fast Forward")]
        public static KeySeq KeyFF = "^FAST_FORWARD";
        [Setting("Key Rewind")]
        public static KeySeq KeyRWD = "^REWIND";
        [Setting("Key Volume Down")]
        public static KeySeq KeyVDown = "VOLUME_DOWN";
        [Setting("Key Volume Mute")]
        public static KeySeq KeyMute = "VOLUME_MUTE";
        [Setting("Key Volume Up")]
        public static KeySeq KeyVUp = "VOLUME_UP";
        [Setting("Key Up")]
        public static KeySeq KeyUp = "UP";
        [Setting("Key Down")]
        public static KeySeq KeyDown = "DOWN";
        [Setting("Key Left")]
        public static KeySeq KeyLeft = "LEFT";
        [Setting("Key Right")]
        public static KeySeq KeyRight = "RIGHT";
        [Setting("Key Select")]
        public static KeySeq KeySelect = "RETURN";
        [Setting("Key Back")]
        public static KeySeq KeyBack = "ESC";
        /// <summary>
        /// Sent for the "big green" action, which the layout puts on the button with the Guide
        /// icon.
        /// </summary>
        [Setting("Key Big Green")]
        public static KeySeq KeyBigGreen = "EHOME_CONTEXT_CHANNELGUIDE";
        /// <summary>
        /// Previous channel sends PAGE_DOWN and next channel sends PAGE_UP by default.
        /// </summary>
        [Setting("Key Previous Channel")]
        public static KeySeq KeyPrevChannel = "PAGE_DOWN";
        [Setting("Key Next Channel")]
        public static KeySeq KeyNextChannel = "PAGE_UP";
        [Setting("Key Record")]
        public static KeySeq KeyRecord = "CONTEXT_CONTENTRECORD";
        /// <summary>
        /// When true, OnAction switches to Media Center before every action except launch,
        /// including action names it does not recognise.
        /// </summary>
        [Setting("Switch to")]
        public static bool SwitchTo = true;

        /// <summary>
        /// Builds a new layout on each call: five hook actions, a row of six columns with three
        /// buttons each, and an action list. Every string here must match a case in OnAction once
        /// lowercased, or pressing it sends no key.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();
            // "launch" is the only action OnAction handles before the window switch. OnResume
            // sends "resume", which OnAction treats the same as "play".
            layout.OnLaunch = "launch";
            layout.OnPause = "pause";
            layout.OnResume = "resume";
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            // The outer row holds the columns from left to right; within each column the buttons
            // run top to bottom.
            layout.Default = new rControl()
            {
                Type = rControlType.Row,
                Children = new rControl[] {
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                // Each button's OnClick string is the action passed to OnAction
                                // when the button is pressed.
                                Type = rControlType.Button,
                                Icon = rIcon.VolumeDown,
                                OnClick = "volume down"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.VolumeMute,
                                OnClick = "volume mute"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.VolumeUp,
                                OnClick = "volume up"
                            },   
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Pause,
                                OnClick = "pause"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Up,
                                OnClick = "up"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Play,
                                OnClick = "play"
                            }
                        }
                    },            
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Left,
                                OnClick = "left"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Select,
                                OnClick = "select"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Right,
                                OnClick = "right"
                            }
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Stop,
                                OnClick = "stop"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Down,
                                OnClick = "down"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Back,
                                OnClick = "back"
                            }
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                // The middle button shows the Guide icon but sends "big green",
                                // which maps to KeyBigGreen.
                                Type = rControlType.Button,
                                Icon = rIcon.Previous,
                                OnClick = "previous"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Guide,
                                OnClick = "big green"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Next,
                                OnClick = "next"
                            }
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                // These OnClick values are capitalised, unlike the ones above;
                                // they still match because OnAction lowercases the action before
                                // comparing.
                                Type = rControlType.Button,
                                Icon = rIcon.ChannelPrevious,
                                OnClick = "Previous Channel"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Record,
                                OnClick = "Record"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.ChannelNext,
                                OnClick = "Next Channel"
                            }
                        }
                    }
                }
            };

            // Repeats the button actions in title case; OnAction's lowercasing makes "Volume Down"
            // match "volume down". "launch" is not listed here and is reached only through
            // OnLaunch.
            layout.Actions = new List<rAction>();
            layout.Actions.Add("Volume Down");
            layout.Actions.Add("Volume Mute");
            layout.Actions.Add("Volume Up");
            layout.Actions.Add("Pause");
            layout.Actions.Add("Up");
            layout.Actions.Add("Play");
            layout.Actions.Add("Left");
            layout.Actions.Add("Select");
            layout.Actions.Add("Right");
            layout.Actions.Add("Stop");
            layout.Actions.Add("Down");
            layout.Actions.Add("Back");
            layout.Actions.Add("Previous");
            layout.Actions.Add("Big Green");
            layout.Actions.Add("Next");
            layout.Actions.Add("Record");
            layout.Actions.Add("Previous Channel");
            layout.Actions.Add("Next Channel");
            return layout;
        }       

        /// <summary>
        /// Lowercases the action twice, once for the launch check and once for the switch, so
        /// matching ignores case. A null action throws at the first ToLower. It returns null on
        /// every path.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            // Checked before the SwitchTo step, so starting the program never triggers a window
            // switch or a keystroke.
            if (action.ToLower() == "launch")
            {
                TaskActions.Start(ExePath);
                return null;
            }

            // Runs for every other action, known or not, so an unrecognised name can still bring
            // Media Center forward without sending a key.
            if (SwitchTo)
            {
                TaskActions.SwitchToWait("eHome Render Window", "Windows Media Center");
            }

            // Each case sends the current value of one static KeySeq field, so a setting changed
            // at run time takes effect on the next press.
            switch (action.ToLower())
            {
                case "volume up":
                    KeyboardActions.KeyStroke(KeyVUp);
                    break;
                case "volume down":
                    KeyboardActions.KeyStroke(KeyVDown);
                    break;
                case "previous":
                    KeyboardActions.KeyStroke(KeyPrev);
                    break;
                case "next":
                    KeyboardActions.KeyStroke(KeyNext);
                    break;
                // "resume" shares the play key; the layout's OnResume hook sends "resume", so
                // resuming presses KeyPlay.
                case "resume":
                case "play":
                    KeyboardActions.KeyStroke(KeyPlay);
                    break;
                case "pause":
                    KeyboardActions.KeyStroke(KeyPause);
                    break;
                case "stop":
                    KeyboardActions.KeyStroke(KeyStop);
                    break;
                case "volume mute":
                    KeyboardActions.KeyStroke(KeyMute);
                    break;
                case "up":
                    KeyboardActions.KeyStroke(KeyUp);
                    break;
                case "down":
                    KeyboardActions.KeyStroke(KeyDown);
                    break;
                case "left":
                    KeyboardActions.KeyStroke(KeyLeft);
                    break;
                case "right":
                    KeyboardActions.KeyStroke(KeyRight);
                    break;
                case "select":
                    KeyboardActions.KeyStroke(KeySelect);
                    break;
                case "back":
                    KeyboardActions.KeyStroke(KeyBack);
                    break;
                case "big green":
                    KeyboardActions.KeyStroke(KeyBigGreen);
                    break;
                case "record":
                    KeyboardActions.KeyStroke(KeyRecord);
                    break;
                // Matches the lowercased "Previous Channel" from the layout, which is why the
                // capitalised OnClick values above still work.
                case "previous channel":
                    KeyboardActions.KeyStroke(KeyPrevChannel);
                    break;
                case "next channel":
                    KeyboardActions.KeyStroke(KeyNextChannel);
                    break;
                // Unknown actions send nothing, but the window switch above has already run.
                default:
                    break;
            }

            return null;
        }
    }
}

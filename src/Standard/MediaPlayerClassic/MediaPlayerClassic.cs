/*
 * Controls MPC-HC by sending command ids to its main window and reading back the window's volume
 * trackbar and title. GetLayout describes a title label, a volume slider and a button grid. For
 * most actions, OnAction lowercases the name, looks up the chosen StringEnum setting's Current
 * index in KeyCodes, and hands that code to Command, which finds the window by class name and
 * sends the code. GetState and OnPollStatus share lastVolume and lastTitle: GetState refreshes
 * them and reports them through the "vol" and "info" controls, and OnPollStatus compares fresh
 * readings against them every half second to decide when to call ChangeState. The play/pause case
 * also reads lastTitle to choose between the configured toggle and a fixed Play code.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RemoteServer;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Extensions;
using RemoteServer.Extensibility.Automate;

namespace Standard.MediaPlayerClassic
{
    /// <summary>
    /// The Remote attribute gives this remote its display name, description, author and embedded
    /// icon resource name.
    /// </summary>
    [Remote("Media Player Classic", "MPC HC remote control.", "Zenvodor", "Standard.MediaPlayerClassic.Icon.png")]
    public class MediaPlayerClassic : RemoteBase
    {
        /// <summary>
        /// The two defaults differ in both the folder variable and the file name. ExePath starts as
        /// the 32-bit one, and OnAction falls back to the 64-bit one only when starting ExePath
        /// throws.
        /// </summary>
        private const string ExePathDefault32 = @"%programfiles(x86)%\MPC-HC\mpc-hc.exe";
        private const string ExePathDefault64 = @"%ProgramW6432%\MPC-HC\mpc-hc64.exe";

        /// <summary>
        /// Editable setting; environment tokens stay unexpanded here and are passed as written to
        /// TaskActions.Start.
        /// </summary>
        [Setting("The Path to MediaPlayerClassic exe.")]
        public static string ExePath = ExePathDefault32;

        /// <summary>
        /// Command ids kept in parallel with KeyNames: KeyCodes[i] is the code for KeyNames[i].
        /// Both arrays must keep the same 29 entries in the same order, because the indices given
        /// to the StringEnum settings below refer to these positions.
        /// </summary>
        static int[] KeyCodes = { 
                                                887,  // Play
                                                888,  // Pause
                                                889,  // Play/Pause
                                                890,  // Stop
                                                891,  // Step Frame
                                                892,  // Step Frame Cancel
                                                897,  // Seek Key Backwards
                                                898,  // Seek Key Forwards
                                                899,  // Seek Backwards Small
                                                900,  // Seek Forwards Small
                                                901,  // Seek Backwards Medium
                                                902,  // Seek Forwards Medium
                                                903,  // Seek Backwards Large
                                                904,  // Seek Forwards Large
                                                907,  // Volume Up
                                                908,  // Volume Down
                                                909,  // Volume Mute
                                                830,  // Full Screen
                                                928,  // NavigateMenu Left
                                                929,  // NavigateMenu Right
                                                930,  // NavigateMenu Up
                                                931,  // NavigateMenu Down
                                                932,  // NavigateMenu Activate
                                                933,  // NavigateMenu Back
                                                935,  // NavigateMenu Leave
                                                894,  // Decrease Play Rate
                                                895,  // Increase Play Rate
                                                922,  // Skip Forwards
                                                921   // Skip Backwards
                                              };
        /// <summary>
        /// The choices offered by each StringEnum setting. OnAction indexes KeyCodes with a
        /// setting's Current, so inserting, removing or reordering a name without the same change
        /// in KeyCodes makes that setting send a different command.
        /// </summary>
        static string[] KeyNames = { 
                                                    "Play",
                                                    "Pause",
                                                    "Play/Pause",
                                                    "Stop",
                                                    "Step Frame",
                                                    "Step Frame Cancel",
                                                    "Seek Key Backwards",
                                                    "Seek Key Forwards",
                                                    "Seek Backwards Small",
                                                    "Seek Forwards Small",
                                                    "Seek Backwards Medium",
                                                    "Seek Forwards Medium",
                                                    "Seek Backwards Large",
                                                    "Seek Forwards Large",
                                                    "Volume Up",
                                                    "Volume Down",
                                                    "Volume Mute",
                                                    "Full Screen",
                                                    "Navigate Menu Left",
                                                    "Navigate Menu Right",
                                                    "Navigate Menu Up",
                                                    "Navigate Menu Down",
                                                    "Navigate Menu Activate",
                                                    "Navigate Menu Back",
                                                    "Navigate Menu Leave",
                                                    "Decrease Play Rate",
                                                    "Increase Play Rate",
                                                    "Skip Forwards",
                                                    "Skip Backwards"
                                               };

        /// <summary>
        /// Each setting is built from an index into KeyNames and the KeyNames list itself, and
        /// OnAction reads its Current.
        /// </summary>
        [Setting("Pause")]
        public static StringEnum Pause = new StringEnum(1, KeyNames);

        /// <summary>
        /// When Current is 14, KeyNames[14] is "Volume Up" and KeyCodes[14] is 907, so the volume
        /// up action sends 907.
        /// </summary>
        [Setting("Volume Up")]
        public static StringEnum VolumeUp = new StringEnum(14, KeyNames);

        [Setting("Volume Down")]
        public static StringEnum VolumeDown = new StringEnum(15, KeyNames);

        /// <summary>
        /// Index 17 is Full Screen, whose code 830 sits out of numeric order in KeyCodes; the
        /// position, not the value, decides the lookup.
        /// </summary>
        [Setting("Full Screen")]
        public static StringEnum FullScreen = new StringEnum(17, KeyNames);

        /// <summary>
        /// Indices 18 to 23 are the six Navigate Menu entries, each sent by the matching arrow,
        /// select or back button.
        /// </summary>
        [Setting("Menu Left")]
        public static StringEnum MenuLeft = new StringEnum(18, KeyNames);

        [Setting("Menu Right")]
        public static StringEnum MenuRight = new StringEnum(19, KeyNames);

        [Setting("Menu Up")]
        public static StringEnum MenuUp = new StringEnum(20, KeyNames);

        [Setting("Menu Down")]
        public static StringEnum MenuDown = new StringEnum(21, KeyNames);

        [Setting("Menu Activate")]
        public static StringEnum MenuActivate = new StringEnum(22, KeyNames);

        [Setting("Menu Back")]
        public static StringEnum MenuBack = new StringEnum(23, KeyNames);

        [Setting("Play/Pause")]
        public static StringEnum PlayPause = new StringEnum(2, KeyNames);

        [Setting("Stop")]
        public static StringEnum Stop = new StringEnum(3, KeyNames);

        /// <summary>
        /// The increase and decrease rate settings back the fast forward and rewind buttons in
        /// OnAction, at indices 26 and 25.
        /// </summary>
        [Setting("Increase Rate")]
        public static StringEnum IncRate = new StringEnum(26, KeyNames);

        [Setting("Decrease Rate")]
        public static StringEnum DecRate = new StringEnum(25, KeyNames);

        /// <summary>
        /// Skip forward and backward back the next and previous buttons; index 27 holds 922 and
        /// index 28 holds 921.
        /// </summary>
        [Setting("Skip Forward")]
        public static StringEnum Forward = new StringEnum(27, KeyNames);

        [Setting("Skip Backward")]
        public static StringEnum Backward = new StringEnum(28, KeyNames);

        /// <summary>
        /// Index 24 is Navigate Menu Leave, which the home button sends.
        /// </summary>
        [Setting("Menu Leave")]
        public static StringEnum MenuLeave = new StringEnum(24, KeyNames);

        /// <summary>
        /// Set by GetState and compared by OnPollStatus. The starting 50 equals the slider's
        /// initial Progress in GetLayout. lastTitle is also read by the play/pause case in
        /// OnAction.
        /// </summary>
        private int lastVolume = 50;
        private string lastTitle = "";        

        /// <summary>
        /// Builds the layout anew on each call. The label "info" and the slider "vol" are the IDs
        /// that GetState later fills, and every OnClick string must match an OnAction case after
        /// lowercasing.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();
            layout.OnLaunch = "launch";
            layout.OnPause = "pause";
            layout.OnResume = "play";
            // OnResume sends "play", which OnAction turns into the fixed Play code rather than the
            // configured toggle.
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";

            layout.Default = new rControl()
            {
                Type = rControlType.Row,
                Children = new rControl[] {
                    new rControl()
                    {
                        // The label and slider columns set Weight to 0; the button columns leave
                        // Weight unset.
                        Type = rControlType.Column,
                        Weight = 0,
                        Children = new rControl[] {
                            new rControl()
                            {
                                ID = "info",
                                Type = rControlType.Label,
                                TextAlign = rTextAlign.Center
                            }
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Weight = 0,
                        Children = new rControl[] {
                            new rControl()
                            {
                                // The slider has ProgressMax 100 and starts at Progress 50. Its
                                // OnStop action "vol_stop" reaches OnVolumeChange, which reads the
                                // position from extras under "progress".
                                ID = "vol",
                                Type = rControlType.Slider,
                                Text = "Volume",
                                Progress = 50,
                                ProgressMax = 100,
                                OnStop = "vol_stop"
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
                                Icon = rIcon.Up,
                                OnClick = "up"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.PlayPause,
                                OnClick = "play/pause"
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
                                Icon = rIcon.Previous,
                                OnClick = "previous"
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
                                // Rewind and fast forward go through the DecRate and IncRate
                                // settings, which start at the play-rate entries 25 and 26.
                                Type = rControlType.Button,
                                Icon = rIcon.Rewind,
                                OnClick = "rewind"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Back,
                                OnClick = "back"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.FastForward,
                                OnClick = "fast forward"
                            }
                        }
                    },  
                    new rControl()
                    {
                        Type = rControlType.Column,
                        Children = new rControl[] {
                            new rControl()
                            {
                                // The last column has only two buttons; home goes through the
                                // MenuLeave setting.
                                Type = rControlType.Button,
                                Icon = rIcon.Home,
                                OnClick = "home"
                            },
                            new rControl()
                            {
                                Type = rControlType.Button,
                                Icon = rIcon.Fullscreen,
                                OnClick = "fullscreen"
                            }
                        }
                    },
                }
            };

            // Lists both "Play/Pause" and "Play Pause", which OnAction handles as one case.
            // "Launch" appears here as well as in OnLaunch.
            layout.Actions = new List<rAction>();
            layout.Actions.Add("Launch");
            layout.Actions.Add("Fullscreen");
            layout.Actions.Add("Up");
            layout.Actions.Add("Down");
            layout.Actions.Add("Left");
            layout.Actions.Add("Right");
            layout.Actions.Add("Back");
            layout.Actions.Add("Select");
            layout.Actions.Add("Play/Pause");
            layout.Actions.Add("Play Pause");
            layout.Actions.Add("Stop");
            layout.Actions.Add("Fast Forward");
            layout.Actions.Add("Rewind");
            layout.Actions.Add("Previous");
            layout.Actions.Add("Next");
            layout.Actions.Add("Home");
            layout.Actions.Add("Volume Up");
            layout.Actions.Add("Volume Down");
            layout.Actions.Add("Play");
            layout.Actions.Add("Pause");

            return layout;
        }

        /// <summary>
        /// Reads the live volume and title and stores them in lastVolume and lastTitle. It then
        /// returns a partial layout holding only the "vol" Progress and the "info" Text, keyed by
        /// the IDs from GetLayout.
        /// </summary>
        public override rLayout GetState()
        {
            lastVolume = GetVolume();
            lastTitle = GetTitle();
            rLayout state = new rLayout();
            state.Controls = new List<rControl>();
            state.Controls.Add(new rControl() { ID = "vol", Progress = lastVolume });
            state.Controls.Add(new rControl() { ID = "info", Text = lastTitle});
            return state;
        }

        /// <summary>
        /// Matches the lowercased action, so a null action throws at ToLower. Most cases index
        /// KeyCodes with a setting's Current, and a Current outside 0 to 28 would throw
        /// IndexOutOfRangeException. It returns null on every path.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    try
                    {
                        // If starting ExePath throws, the catch tries the 64-bit default. An
                        // exception from that second start is not caught and leaves OnAction.
                        TaskActions.Start(ExePath);
                    }
                    catch
                    {
                        TaskActions.Start(ExePathDefault64);
                    }
                    break;
                case "fullscreen":
                    Command(KeyCodes[FullScreen.Current]);
                    break;
                case "up":
                    Command(KeyCodes[MenuUp.Current]);
                    break;
                case "down":
                    Command(KeyCodes[MenuDown.Current]);
                    break;
                case "left":
                    Command(KeyCodes[MenuLeft.Current]);
                    break;
                case "right":
                    Command(KeyCodes[MenuRight.Current]);
                    break;
                case "back":
                    Command(KeyCodes[MenuBack.Current]);
                    break;
                case "select":
                    Command(KeyCodes[MenuActivate.Current]);
                    break;
                case "play pause":
                case "play/pause":
                    // When the cached title is exactly the bare program name, the fixed code 887
                    // (Play in KeyCodes) is sent; any other title uses the PlayPause setting. The
                    // test uses lastTitle from the last GetState, not a fresh read.
                    if (lastTitle == "Media Player Classic Home Cinema") Command(887);
                    else Command(KeyCodes[PlayPause.Current]);
                    break;
                case "stop":
                    Command(KeyCodes[Stop.Current]);
                    break;
                case "fast forward":
                    Command(KeyCodes[IncRate.Current]);
                    break;
                case "rewind":
                    Command(KeyCodes[DecRate.Current]);
                    break;
                case "next":
                    Command(KeyCodes[Forward.Current]);
                    break;
                case "previous":
                    Command(KeyCodes[Backward.Current]);
                    break;
                case "home":
                    Command(KeyCodes[MenuLeave.Current]);
                    break;
                case "volume up":
                    Command(KeyCodes[VolumeUp.Current]);
                    break;
                case "volume down":
                    Command(KeyCodes[VolumeDown.Current]);
                    break;
                case "pause":
                    // pause and play send the fixed codes 888 and 887, positions 1 and 0 in
                    // KeyCodes, whatever the settings hold.
                    Command(888);
                    break;
                case "play":
                    Command(887);
                    break;     
                case "vol_stop":
                    // Sent by the slider's OnStop. The action string is passed along, but
                    // OnVolumeChange uses only extras.
                    OnVolumeChange(action, extras);
                    break;
                // Unrecognised actions do nothing.
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Finds the window of class MediaPlayerClassicW, searches it for a window of class
        /// msctls_trackbar32, and sets that trackbar to the "progress" extra, with 0 as the
        /// fallback given to GetInt. A slider stopped at 75 sets the position to 75.
        /// </summary>
        private void OnVolumeChange(string action, rExtras extras)
        {
            IntPtr trackbar = Utility.FindWindowByClassName(Native.FindWindow("MediaPlayerClassicW", null), "msctls_trackbar32");
            Tracker.SetPosition(trackbar, extras.GetInt("progress", 0));
        }

        private void Command(int id)
        {            
            // Looks up the window by class on every call rather than caching the handle. It then
            // sends message 273 with the command id as wParam and a zero lParam, for example 907
            // for volume up.
            IntPtr hWnd = Native.FindWindow("MediaPlayerClassicW", null);
            Native.SendMessage(hWnd, 273, (IntPtr)id, IntPtr.Zero);
        }

        /// <summary>
        /// Reads back the trackbar that OnVolumeChange writes; GetState reports the value as the
        /// "vol" slider's Progress.
        /// </summary>
        private int GetVolume()
        {
            IntPtr trackbar = Utility.FindWindowByClassName(Native.FindWindow("MediaPlayerClassicW", null), "msctls_trackbar32");
            return Tracker.GetPosition(trackbar);
        }

        /// <summary>
        /// Turns the player window's caption into the text for the "info" label.
        /// </summary>
        private string GetTitle()
        {
            string title = TaskActions.GetWindowText(Native.FindWindow("MediaPlayerClassicW", null));
            // A null or empty caption gives "[Not Playing]".
            if (string.IsNullOrEmpty(title)) return "[Not Playing]";
            else
            {
                // For "clip.mp4 - Media Player Classic Home Cinema" the index is 8, so Remove(8)
                // leaves "clip.mp4". A caption of just "Media Player Classic Home Cinema" has no
                // leading " - " and comes back unchanged, which is the value the play/pause case
                // tests for.
                int hyphenIndex = title.IndexOf(" - Media Player Classic Home Cinema");
                if (hyphenIndex > -1) return title.Remove(hyphenIndex);
                else return title;
            }
        }

        /// <summary>
        /// Each call compares live readings with the values cached by GetState, calls ChangeState
        /// on any difference, then sleeps 500 ms on the calling thread. The || short-circuits, so
        /// the title is read only when the volume is unchanged. lastVolume and lastTitle change
        /// only in GetState, so a difference stays visible to later polls until GetState runs
        /// again.
        /// </summary>
        public override void OnPollStatus()
        {
            if (GetVolume() != lastVolume || GetTitle() != lastTitle) ChangeState();
            Thread.Sleep(500);
        }
    }
}

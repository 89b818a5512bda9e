/*
 * Turns named button presses from a remote client into simulated key strokes for a media center
 * application. GetLayout describes the client screen: five tabs of three buttons, hooks for
 * launch, pause, resume and volume, and a list of named actions; each button's OnClick string
 * comes back later as the action passed to OnAction. OnAction lower-cases that name, starts the
 * executable for launch, and otherwise may bring the window forward before sending the key
 * sequence stored in the matching setting. All settings are static fields, so every instance of
 * the remote reads and shares the same values.
 */
using System;
using System.Collections.Generic;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.XBMC
{
    /// <summary>
    /// Remote driven entirely by simulated key presses; it needs no network connection to the
    /// application, only its window in the foreground.
    /// </summary>
    [Remote("XBMC (Keyboard)", "XBMC remote using key shortcuts.", "Zenvodor", "XBMC.Icon.png")]
    public class XBMCKeyboardRemote : RemoteBase
    {
        /// <summary>
        /// Started as-is by the "launch" action; an empty or wrong path only shows up when launch
        /// is pressed.
        /// </summary>
        [Setting("The Path to XMBC executable.")]
        public static string ExePath = "";

        /// <summary>
        /// Play, pause and play/pause all send this one sequence, so the remote cannot force a
        /// state, only toggle it.
        /// </summary>
        [Setting("Key Play/Pause")]
        public static KeySeq KeyPlayPause = "";

        /// <summary>
        /// Like every key field here, this is a KeySeq assigned from a string literal through an
        /// implicit conversion, and it stays an empty sequence until the user sets it.
        /// </summary>
        [Setting("Key Stop")]
        public static KeySeq KeyStop = "";

        /// <summary>
        /// Sent for the "next" action, which the fourth tab places to the right of Down.
        /// </summary>
        [Setting("Key Next")]
        public static KeySeq KeyNext = "";

        /// <summary>
        /// Sent for the "previous" action, placed to the left of Down on the fourth tab.
        /// </summary>
        [Setting("Key Previous")]
        public static KeySeq KeyPrev = "";

        /// <summary>
        /// Reached from the first tab's right button, the "Volume Up" action, and the layout's
        /// OnVolumeUp hook, since all three use the name "volume up".
        /// </summary>
        [Setting("Key Volume Up")]
        public static KeySeq KeyVUp = "";

        /// <summary>
        /// Reached from the first tab's left button, the "Volume Down" action, and the OnVolumeDown
        /// hook.
        /// </summary>
        [Setting("Key Volume Down")]
        public static KeySeq KeyVDown = "";

        /// <summary>
        /// Sent for "fast forward"; the layout places it on the fifth tab, to the right of Back.
        /// </summary>
        [Setting("Key Fast Forward")]
        public static KeySeq KeyFF = "";

        /// <summary>
        /// Sent for "rewind", which OnAction matches through the field named KeyREV.
        /// </summary>
        [Setting("Key Rewind")]
        public static KeySeq KeyREV = "";

        /// <summary>
        /// Unlike the two volume keys, mute has no layout hook, so only the first tab's middle
        /// button or the "Volume Mute" action sends it.
        /// </summary>
        [Setting("Key Mute")]
        public static KeySeq KeyMute = "";

        /// <summary>
        /// The four direction keys are spread across tabs two to four so the buttons form a cross
        /// around Select: Up sits above it on tab two and Down below it on tab four.
        /// </summary>
        [Setting("Key Up")]
        public static KeySeq KeyUp = "";

        [Setting("Key Down")]
        public static KeySeq KeyDown = "";

        /// <summary>
        /// Left and Right flank Select on the third tab.
        /// </summary>
        [Setting("Key Left")]
        public static KeySeq KeyLeft = "";

        [Setting("Key Right")]
        public static KeySeq KeyRight = "";

        /// <summary>
        /// Sent for the "select" action, not for any action named "enter".
        /// </summary>
        [Setting("Key Activate")]
        public static KeySeq KeyEnter = "";

        /// <summary>
        /// Sent for "back", the middle button of the fifth tab.
        /// </summary>
        [Setting("Key Back")]
        public static KeySeq KeyBack = "";

        /// <summary>
        /// When true, every action except launch first brings the "XBMC" window forward so the key
        /// lands there.
        /// </summary>
        [Setting("Switch to")]
        public static bool SwitchTo = true;

        /// <summary>
        /// Buttons are laid out in rows of three per panel; each OnClick string must match a case
        /// label in OnAction after lower-casing.
        /// </summary>
        public override rLayout GetLayout()
        {
            // OnPause and OnResume map to "pause" and "play", which both send the play/pause
            // toggle.
            rLayout layout = new rLayout()
            {
                OnLaunch = "launch",
                OnPause = "pause",
                OnResume = "play",
                OnVolumeDown = "volume down",
                OnVolumeUp = "volume up",

                Default = new rControl() { Type = rControlType.Tabs,
                    Children = new rControl[]{

                        new rControl(){Type = rControlType.Tab, 
                            Children = new rControl[]{
                                new rControl(){Type = rControlType.Button, Icon = rIcon.VolumeDown, OnClick = "volume down"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.VolumeMute, OnClick = "volume mute"},    
                                new rControl(){Type = rControlType.Button, Icon = rIcon.VolumeUp, OnClick = "volume up"},
                            }
                        },

                        new rControl(){Type = rControlType.Tab, 
                            Children = new rControl[]{
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Stop, OnClick = "stop"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Up, OnClick = "up"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.PlayPause, OnClick = "play/pause"}
                            }
                        },

                        new rControl(){Type = rControlType.Tab, 
                            Children = new rControl[]{
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Left, OnClick = "left"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Select, OnClick = "select"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Right, OnClick = "right"}
                            }
                        },

                        new rControl(){Type = rControlType.Tab, 
                            Children = new rControl[]{
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Down, OnClick = "down"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next"},
                            }
                        },

                        new rControl(){Type = rControlType.Tab, 
                            Children = new rControl[]{
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Rewind, OnClick = "rewind"},
                                new rControl(){Type = rControlType.Button, Icon = rIcon.Back, OnClick = "back"},    
                                new rControl(){Type = rControlType.Button, Icon = rIcon.FastForward, OnClick = "fast forward"},
                            }
                        },

                    }                    
                },

                Actions = new List<rAction>()
                {
					"Launch",
					
                    "Play",
                    "Pause",
                    "Play/Pause",
                    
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

}
            };

            // The Actions entries are mixed-case strings converted to rAction; they still reach
            // the right case because OnAction lower-cases them, so "Fast Forward" becomes "fast
            // forward".
            return layout;
        }

        /// <summary>
        /// Action names are matched case-insensitively; an unknown name does nothing and still
        /// returns null.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
			// Launch is handled before the window switch, since the window may not exist yet.
			if(action.ToLower() == "launch")
			{
				// ExePath is passed unchanged, so relative paths depend on the server's working
				// directory.
				TaskActions.Start(ExePath);
				// No key is sent for launch, and SwitchTo is never consulted on this path.
				return null;
			}
			
			// The switch happens before the key stroke so the keys reach the application rather
			// than whatever window has focus.
			if (XBMCKeyboardRemote.SwitchTo)
				TaskActions.SwitchToWait("XBMC", "XBMC");

            // Lower-casing means "Play/Pause", "PLAY/PAUSE" and "play/pause" all reach the same
            // case. A name with no case sends nothing, but when SwitchTo is true the window has
            // already been brought forward by then. A null action throws at the earlier ToLower
            // call, before launch is checked.
            switch(action.ToLower())
            { 
                // The OnVolumeUp hook and the first tab's right button also arrive here, because
                // both use this exact string.
                case "volume up":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyVUp);
                break;

                case "volume mute":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyMute);
                break;

                case "volume down":                   
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyVDown);
                break;

                // The play/pause button on the second tab lands here.
                case "play/pause":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyPlayPause);
                break;

                // The OnResume hook sends "play", so resuming from the client presses the same
                // toggle key as play/pause.
                case "play":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyPlayPause);
                break;

                // The OnPause hook sends "pause", which also lands on the toggle key. If playback
                // is already paused, this resumes it.
                case "pause":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyPlayPause);
                break;

                // Stop is the left button of the second tab, next to Up.
                case "stop":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyStop);
                break;

                case "fast forward":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyFF);
                break;

                case "rewind":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyREV);
                break;

                case "next":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyNext);
                break;

                case "previous":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyPrev);
                break;

                case "up":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyUp);
                break;

                case "down":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyDown);
                break;

                case "left":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyLeft);
                break;

                case "right":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyRight);
                break;

                // The select button sits in the middle of the third tab, between Left and Right.
                case "select":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyEnter);
                break;

                case "back":
                    KeyboardActions.KeyStroke(XBMCKeyboardRemote.KeyBack);
                break;
            }

            // Every path returns null, including unmatched names, so a caller cannot tell whether
            // a key was sent.
            return null;
        }
    }
}

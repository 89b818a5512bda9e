/*
 * Exposes a remote for the Opera browser: GetLayout describes a five-row grid of buttons and a
 * list of invokable actions, and OnAction turns each action name into one keystroke sent through
 * KeyboardActions. Button clicks and the volume hooks carry lowercase action names, and OnAction
 * lowers every incoming name before matching, so the capitalised entries in the action list reach
 * the same cases. The public static fields hold the launch path, the focus option and one key
 * sequence per action; every instance shares them and reads them on each call.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System.Collections.Generic;
using System;

namespace Browsers
{
    /// <summary>
    /// Registers the remote's display name, description, a vendor string and the embedded resource
    /// name of its icon.
    /// </summary>
    [Remote("Opera", "Opera browser remote.", "Zenvodor", "Standard.Browsers.opera.png")]
    public class Opera : RemoteBase
	{
        /// <summary>
        /// Read only by the launch action, which hands it to TaskActions.Start as is.
        /// </summary>
        [Setting("Launch Path", false)]
        public static string Path = "";

        /// <summary>
        /// When true, every action except launch first waits to switch to the window of class
        /// OperaWindowClass, so the keystroke goes to Opera rather than to whatever window has
        /// focus.
        /// </summary>
        [Setting("Switch to", false)]
        public static bool SwitchTo = false;

        /// <summary>
        /// Each KeySeq below is built from its string by an implicit conversion and is sent by
        /// exactly one case of OnAction; editing a string changes only the shortcut sent, not the
        /// action name.
        /// </summary>
        public static KeySeq KeyScrollUp = "ctrl+shift+up";

        public static KeySeq KeyScrollDown = "ctrl+shift+down";

        public static KeySeq KeyRefresh = "f5";

        public static KeySeq KeyBack = "alt+left";

        /// <summary>
        /// Sent by the forward case.
        /// </summary>
        public static KeySeq KeyFor = "alt+right";

        public static KeySeq KeyZNormal = "ctrl+0";

        public static KeySeq KeyHome = "alt+home";

        public static KeySeq KeySearch = "ctrl+k";

        public static KeySeq KeyZIn = "ctrl+plus";

        public static KeySeq KeyZOut = "ctrl+minus";

        public static KeySeq KeyPrevTab = "ctrl+shift+tab";

        public static KeySeq KeyNextTab = "ctrl+tab";

        public static KeySeq KeyNewTab = "ctrl+t";

        public static KeySeq KeyAdd = "ctrl+l";

        public static KeySeq KeyCloseTab = "ctrl+f4";

        /// <summary>
        /// Builds a new layout on each call; every OnClick and hook name here must equal a
        /// lowercase case label in OnAction, or the button sends nothing.
        /// </summary>
        public override rLayout GetLayout()
        {
            // The volume hooks are mapped to scrolling, so volume-up and volume-down events scroll
            // the page instead of changing the volume.
            rLayout layout = new rLayout()
            {
                OnLaunch = "launch",
                OnVolumeDown = "scroll down",
                OnVolumeUp = "scroll up",
                Color = "red",

                Default = new rControl
                {
                    Type = rControlType.Grid,
                    Children = new[]
                {
                    new rControl() { Type = rControlType.Row,
                        Children = new[]
                        {
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Back, OnClick="back"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.CloseTab, OnClick="close tab"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Forward, OnClick="forward"},
                        }
                    },
                    new rControl() { Type = rControlType.Row,
                        Children = new[]
                        {
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.PreviousTab, OnClick="previous tab"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.NewTab, OnClick="new tab"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.NextTab, OnClick="next tab"},
                        }
                    },
                    new rControl() { Type = rControlType.Row,
                        Children = new[]
                        {
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.WebAddress, OnClick="address"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Home, OnClick="home"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Search, OnClick="search"},
                        }
                    },
                    new rControl() { Type = rControlType.Row,
                        Children = new[]
                        {
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.ZoomOut, OnClick="zoom out"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.ZoomNormal, OnClick="zoom normal"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.ZoomIn, OnClick="zoom in"},
                        }
                    },
                    new rControl() { Type = rControlType.Row,
                        Children = new[]
                        {
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Down, OnClick="scroll down"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Refresh, OnClick="refresh"},
                            new rControl(){Type= rControlType.Button,  Icon = rIcon.Up, OnClick="scroll up"},
                        }
                    },
                }
                },
                Actions = new List<rAction>()
            };

            // Sixteen names, one for each switch case plus launch; "Zoom In" is lowered to "zoom
            // in" in OnAction and so reaches that case.
            layout.Actions.Add("Back");
            layout.Actions.Add("Close Tab");
            layout.Actions.Add("Forward");
            layout.Actions.Add("Next Tab");
            layout.Actions.Add("Previous Tab");
            layout.Actions.Add("New Tab");
            layout.Actions.Add("Address");
            layout.Actions.Add("Home");
            layout.Actions.Add("Search");
            layout.Actions.Add("Zoom In");
            layout.Actions.Add("Zoom Out");
            layout.Actions.Add("Zoom Normal");
            layout.Actions.Add("Scroll Down");
            layout.Actions.Add("Scroll Up");
            layout.Actions.Add("Refresh");
            layout.Actions.Add("Launch");


            return layout;
        }

        public override object OnAction(string action, rExtras extras)
        {
            // Lowering once here makes every comparison below case-insensitive, including the
            // launch check.
            var name = action.ToLower();
            // Launch returns before the SwitchTo step, so starting the browser never waits on an
            // existing Opera window.
            if (name == "launch")
            {
                TaskActions.Start(Path); return null;
            }

            // This runs for every name other than launch, even one that no case matches; when
            // SwitchTo is false the keystroke goes to whichever window is in the foreground.
            if (SwitchTo) { TaskActions.SwitchToWait("OperaWindowClass", null); }

            switch (name)
            {
                case "back":
                    // Each case reads its public static field at call time, so a sequence
                    // reassigned at runtime takes effect on the next action.
                    KeyboardActions.KeyStroke(KeyBack);
                    break;
                case "forward":
                    KeyboardActions.KeyStroke(KeyFor);
                    break;
                case "close tab":
                    KeyboardActions.KeyStroke(KeyCloseTab);
                    break;
                case "new tab":
                    KeyboardActions.KeyStroke(KeyNewTab);
                    break;
                case "next tab":
                    KeyboardActions.KeyStroke(KeyNextTab);
                    break;
                case "previous tab":
                    KeyboardActions.KeyStroke(KeyPrevTab);
                    break;
                case "address":
                    KeyboardActions.KeyStroke(KeyAdd);
                    // After the shortcut is sent, the host is asked to run its @keyboard action
                    // for this remote; search does the same.
                    this.Host.RunAction(this, "@keyboard");
                    break;
                case "home":
                    KeyboardActions.KeyStroke(KeyHome);
                    break;
                case "search":
                    KeyboardActions.KeyStroke(KeySearch);
                    this.Host.RunAction(this, "@keyboard");
                    break;
                case "zoom out":
                    KeyboardActions.KeyStroke(KeyZOut);
                    break;
                case "zoom normal":
                    KeyboardActions.KeyStroke(KeyZNormal);
                    break;
                case "zoom in":
                    KeyboardActions.KeyStroke(KeyZIn);
                    break;
                case "refresh":
                    KeyboardActions.KeyStroke(KeyRefresh);
                    break;
                case "scroll up":
                    KeyboardActions.KeyStroke(KeyScrollUp);
                    break;
                case "scroll down":
                    KeyboardActions.KeyStroke(KeyScrollDown);
                    break;
            }
            // Every action, matched or not, returns null, so nothing is reported back to the
            // caller.
            return null;
        }
    }
}

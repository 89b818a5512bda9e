/*
 * Two stateless remotes each build a button layout for the client and turn incoming action strings
 * into Windows messages. JRiverMediaCentre maps each action to a numeric command id plus a
 * parameter, then sends it to the window it looks up by the class name "MJFrame". MonitorRemote
 * broadcasts a monitor-power system command to every top-level window. In both remotes, GetLayout
 * supplies the strings that later come back to OnAction. So each button OnClick value and each
 * listed action name only has an effect if it lowercases to a case label there.
 */
using System.Runtime.InteropServices;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;


namespace Standard.JRiverMediaCentre
{
    #region J River Media Centre

    [RemoteAttribute("J River", "J River media center remote.", "Zenvodor", "Standard.JRiverMediaCentre.Icon.png")]
    public class JRiverMediaCentre : RemoteBase
    {
        /// <summary>
        /// Builds a four-row grid of paired icon buttons. The volume and pause/resume hooks reuse
        /// the buttons' action strings, so they go through the same switch in OnAction.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            layout.OnVolumeUp = "volume up";
            layout.OnVolumeDown = "volume down";

            // OnResume sends "play" rather than "play/pause", so resuming sends the explicit play
            // command instead of the toggle.
            layout.OnPause = "pause";
            layout.OnResume = "play";

            layout.Default = new rControl
            {
                Type = rControlType.Grid,
                Children = new []
                {
                    new rControl
                    {
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl { Type = rControlType.Button, Icon=rIcon.Previous, OnClick = "previous" },
                            new rControl { Type = rControlType.Button, Icon=rIcon.Next, OnClick = "next" }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl { Type = rControlType.Button, Icon=rIcon.Rewind, OnClick = "rewind" },
                            new rControl { Type = rControlType.Button, Icon=rIcon.FastForward, OnClick = "fast forward" }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl { Type = rControlType.Button, Icon=rIcon.Home, OnClick = "home" },
                            new rControl { Type = rControlType.Button, Icon=rIcon.Fullscreen, OnClick = "fullscreen" }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl { Type = rControlType.Button, Icon=rIcon.Stop, OnClick = "stop" },
                            new rControl { Type = rControlType.Button, Icon=rIcon.Play, OnClick = "play/pause" }
                        }
                    },
                }
            };

            // OnAction lowercases the incoming string before matching, so these title-case names
            // reach the lowercase case labels; for example, "Fast Forward" becomes "fast forward".
            layout.Actions = new System.Collections.Generic.List<rAction>();
            layout.Actions.Add("Play");
            layout.Actions.Add("Pause");
            layout.Actions.Add("Play/Pause");
            layout.Actions.Add("Play Pause");
            layout.Actions.Add("Previous");
            layout.Actions.Add("Next");
            layout.Actions.Add("Rewind");
            layout.Actions.Add("Fast Forward");
            layout.Actions.Add("Home");
            layout.Actions.Add("Fullscreen");
            layout.Actions.Add("Stop");
            layout.Actions.Add("Launch");
            layout.Actions.Add("Volume Up");
            layout.Actions.Add("Volume Down");

            return layout;
        }

        public override object OnAction(string action, rExtras extras)
        {
            // ToLower throws on a null action. Any string without a case label falls through,
            // sends nothing and still returns null.
            switch (action.ToLower())
            {
                case "play": Command(10001, 0); break;
                // The second argument goes unchanged into the message's second parameter. The
                // volume cases pass 5 and pause passes 1, where the other cases pass 0.
                case "volume up": Command(10018, 5); break;
                case "volume down": Command(10019, 5); break;
                case "fullscreen": Command(22001, 0); break;
                case "home": Command(22020, 0); break;
                // Both spellings share one command, so either form of the toggle name behaves the
                // same.
                case "play pause":
                case "play/pause": Command(10000, 0); break;
                case "stop": Command(10002, 0); break;
                case "fast forward": Command(10008, 0); break;
                case "rewind": Command(10009, 0); break;
                case "next": Command(10003, 0); break;
                case "previous": Command(10004, 0); break;
                case "pause": Command(10022, 1); break;
            }
            return null;
        }

        /// <summary>
        /// The window is looked up again on every call rather than cached. The command id is sent
        /// as the message's first parameter and param as the second.
        /// </summary>
        private void Command(int id, int param)
        {
            var hWnd = Native.FindWindow("MJFrame", null);
            Native.SendMessage(hWnd, 33768, id, param);
        }
    }

    #endregion
}

namespace Standard.Monitor
{
    #region Monitor

    /// <summary>
    /// Like the player remote, this remote keeps no state. Each recognised action posts one message
    /// and returns at once.
    /// </summary>
    [RemoteAttribute("Monitor", "Control your monitor power.", "Zenvodor", "Standard.Monitor.Icon.png")]
    public class MonitorRemote : RemoteBase
    {
        /// <summary>
        /// PostMessage queues the message and returns without waiting for any window to handle it,
        /// so OnAction does not block on the display change.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(int hWnd, uint Msg, int wParam, int lParam);

        const int WM_SYSCOMMAND = 0x112;
        const int SC_MONITORPOWER = 0xF170;
        /// <summary>
        /// The broadcast handle sends the system command to every top-level window rather than to
        /// one chosen window.
        /// </summary>
        const int HWND_BROADCAST = 0xFFFF;

        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();
            layout.Default = new rControl
            {
                Type = rControlType.Grid,
                Children = new[]
                {
                    new rControl { Type = rControlType.Row, Children = new rControl[] {
                        new rControl { Type = rControlType.Button, Text="Turn On", Color="green", OnClick="turn on" }
                    } },
                    new rControl { Type = rControlType.Row, Children = new rControl[] {
                        new rControl { Type = rControlType.Button, Text="Turn Off", Color="red", OnClick="turn off" }
                    } },
                    new rControl { Type = rControlType.Row, Children = new rControl[] {
                        new rControl { Type = rControlType.Button, Text="Standby", OnClick="low power" }
                    } }
                }
            };

            layout.Actions = new System.Collections.Generic.List<rAction>();
            // After OnAction lowercases them, these names match the buttons' OnClick values. The
            // "Standby" button sends "low power", not "standby".
            layout.Actions.AddRange(new rAction[] {"Turn On", "Turn Off", "Low Power"});

            return layout;
        }

        public override object OnAction(string action, rExtras extras)
        {
            // The three cases differ only in lParam: -1 for "turn on", 1 for "low power" and 2 for
            // "turn off". Unknown actions post nothing.
            switch (action.ToLower())
            {
                case "turn on":
                    PostMessage(HWND_BROADCAST, WM_SYSCOMMAND, SC_MONITORPOWER, -1); 
                    break;
                case "low power":
                    PostMessage(HWND_BROADCAST, WM_SYSCOMMAND, SC_MONITORPOWER, 1);
                    break;
                case "turn off":
                    PostMessage(HWND_BROADCAST, WM_SYSCOMMAND, SC_MONITORPOWER, 2);
                    break;
            }
            return null;
        }
    }

    #endregion
}

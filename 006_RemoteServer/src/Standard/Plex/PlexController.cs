using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;


namespace Standard.Plex
{
    /// <summary>
    /// Plex remote driven by a keyboard-style layout. No OnAction is defined in this class; it
    /// supplies only the layout.
    /// </summary>
    [RemoteAttribute("Plex (Keyboard)", "Plex remote using keyboard shortcuts.", "Zenvodor", "Standard.Plex.Icon.png")]
    public class PlexKbRemote : RemoteBase
    {
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            layout.OnLaunch = "launch";
            layout.OnPause = "pause";
            layout.OnResume = "play";

            layout.Color = "yellow";

            // Two tabs: Main holds navigation and Play holds transport. Each OnClick string is the
            // action name delivered when the button is pressed.
            layout.Default = new rControl
            {
                ID = "tabs",
                Type = rc.TABS,
                OnChange = "refresh",
                Children = new []
                {
                    new rControl
                    {
                        Type = rc.TAB,
                        Text = "Main",
                        Children = new[]
                        {
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.BACK, OnClick = "back" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.UP, OnClick = "up" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.PLAY, OnClick = "play current" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.LEFT, OnClick = "left" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.ENTER, OnClick = "select" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.RIGHT, OnClick = "right" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_BACKWARD, OnClick = "previous" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.DOWN, OnClick = "down" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_FORWARD, OnClick = "next" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Text="", OnClick = "page up" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.HOME, OnClick = "home" },
                                    new rControl { Type = rc.IMAGEBUTTON, Text="", OnClick = "page down" }
                                }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rc.TAB,
                        Text = "Play",
                        Children = new[]
                        {
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new rControl[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.FAST_REWIND, OnClick = "rewind" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.FAST_FORWARD, OnClick = "forward" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new rControl[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_BACKWARD, OnClick = "previous" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_FORWARD, OnClick = "next" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new rControl[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.STOP, OnClick = "stop" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.PLAY, OnClick = "play pause" }
                                }
                            }
                        }
                    }
                }
            };

            layout.Actions = new System.Collections.Generic.List<rAction>();
            // Title-case names offered as the remote's actions.
            layout.Actions.AddRange(new rAction[]{"Page Up", "Page Down", "Up", "Down", "Left", "Right", "Select", "Play Pause", "Launch", "Previous", "Next", "Back", "Home", "Rewind", "Forward", "Stop"});

            return layout;
        }
    }

    /// <summary>
    /// Web-interface Plex remote. Every command is an HTTP GET to the Plex server, routed to the
    /// player host held in Player.
    /// </summary>
    [RemoteAttribute("Plex", "Advanced Plex remote using web interface.", "Zenvodor", "Standard.Plex.Icon.png")]
    public class PlexRemote : RemoteBase
    {
        /// <summary>
        /// The settings are static, so every instance shares them. A player chosen in one instance
        /// applies to all of them.
        /// </summary>
        [SettingAttribute("The Plex server host address.", false)]
        public static string ServerHost = "127.0.0.1";
        [SettingAttribute("The Plex server host port.", false)]
        public static int ServerPort = 32400;
        [SettingAttribute("The Plex player host address.", false)]
        public static string Player = "";

        /// <summary>
        /// Players holds hosts and Names holds display names. They are filled in the same order, so
        /// one index picks both.
        /// </summary>
        private List<string> Players = new List<string>();
        private List<string> Names = new List<string>();

        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            layout.OnLaunch = "launch";
            layout.OnPause = "pause";
            layout.OnResume = "play";

            layout.Color = "yellow";

            layout.Default = new rControl
            {
                ID = "tabs",
                Type = rc.TABS,
                OnChange = "refresh",
                Children = new[]
                {
                    new rControl
                    {
                        Type = rc.TAB,
                        Text = "Main",
                        Children = new[]
                        {
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Text="PgUp", OnClick = "page up" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.UP, OnClick = "up" },
                                    new rControl { Type = rc.IMAGEBUTTON, Text="PgDown", OnClick = "page down" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.LEFT, OnClick = "left" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.ENTER, OnClick = "select" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.RIGHT, OnClick = "right" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_BACKWARD, OnClick = "previous" },
                                    new rControl { Type = rc.IMAGEBUTTON, Color="grey", Icon=icon.DOWN, OnClick = "down" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_FORWARD, OnClick = "next" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Text="Menu", OnClick = "menu" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.BACK, OnClick = "back" },
                                    new rControl { Type = rc.IMAGEBUTTON, Text="OSD", OnClick = "osd" }
                                }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rc.TAB,
                        Text = "Play",
                        Children = new[]
                        {
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Text="-15 sec", OnClick = "step back" },
                                    new rControl { Type = rc.IMAGEBUTTON, Text="+30 sec", OnClick = "step forward" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Text="-10 min", OnClick = "big step back" },
                                    new rControl { Type = rc.IMAGEBUTTON, Text="+10 min", OnClick = "big step forward" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new rControl[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_BACKWARD, OnClick = "previous" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.SKIP_FORWARD, OnClick = "next" }
                                }
                            },
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new rControl[]
                                {
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.STOP, OnClick = "stop" },
                                    new rControl { Type = rc.IMAGEBUTTON, Icon=icon.PLAY, OnClick = "play pause" }
                                }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rc.TAB,
                        Text = "Players",
                        Children = new[]
                        {
                            new rControl
                            {
                                Type = rc.LINEAR,
                                Children = new rControl[]
                                {
                                    new rControl
                                    {
                                        // This ID is the target of the ChangeState at the end of
                                        // UpdatePlayers. Renaming one without the other leaves the
                                        // list unfilled. OnAction reads the tapped position from
                                        // the extras key "index".
                                        ID = "players",
                                        Type = rc.LISTVIEW,
                                        OnItem = "select player"
                                    }
                                }
                            }
                        }
                    }
                }
            };

            layout.Actions = new System.Collections.Generic.List<rAction>();
            layout.Actions.AddRange(new rAction[] { "Page Up", "Page Down", "Up", "Down", "Left", "Right", "Select", "Play Pause", "Launch", "Previous", "Next", "Menu", "OSD", "Back", "Rewind", "Forward", "Stop" });

            return layout;
        }

        public string url(string controller, string action)
        {
            return "http://" + ServerHost + ":" + ServerPort + "/system/players/" + Player + "/" + controller + "/" + action;
        }

        public string send(string controller, string action)
        {
            string target = url(controller, action);
            return send(target);
        }

        /// <summary>
        /// Every exception is swallowed and null is returned: a malformed URL, a refused
        /// connection, or an HTTP error status (DownloadString throws on these). Callers take null
        /// to mean the server could not be reached.
        /// </summary>
        public string send(string url)
        {
            try
            {
                WebClient client = new WebClient();
                return client.DownloadString(url);
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Matching ignores case through ToLower. Response bodies are discarded, so a failed
        /// command is silent. An unmatched action falls through.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    // Each launch path is tried on its own. A failure starting the first is
                    // swallowed, so the second is still attempted.
                    try { TaskActions.Start(@"%programfiles(x86)%\Plex Home Theater\Plex Home Theater.exe"); } catch { }
                    try { TaskActions.Start(@"%programfiles(x86)%\Plex\Plex Media Center\Plex.exe"); } catch { }
                    break;
                case "up": send("navigation", "moveUp"); break;
                case "down": send("navigation", "moveDown"); break;
                case "left": send("navigation", "moveLeft"); break;
                case "right": send("navigation", "moveRight"); break;
                case "page up": send("navigation", "pageUp"); break;
                case "page down": send("navigation", "pageDown"); break;
                case "select": send("navigation", "select"); break;
                case "back": send("navigation", "back"); break;
                case "menu": send("navigation", "contextMenu"); break;
                case "osd": send("navigation", "toggleOSD"); break;

                        case "play": send("playback", "play"); break;
                        case "pause": send("playback", "pause"); break;
                        case "play pause": send("playback", "play"); break;
                        case "stop": send("playback", "stop"); break;
                        case "big step back": send("playback", "bigStepBack"); break;
                        case "big step forward": send("playback", "bigStepForward"); break;
                        case "step back": send("playback", "stepBack"); break;
                        case "step forward": send("playback", "stepForward"); break;
                        case "next": send("playback", "skipNext"); break;
                        case "previous": send("playback", "skipPrevious"); break;
                        
                        // Raised from the Players tab list, not from a button.
                        case "select player":
                            OnPlayerSelected(extras.GetInt("index", 0));
                        break;
            }

            return null;
        }


        /// <summary>
        /// Only an index below the current count is applied; otherwise nothing changes. The status
        /// text shows the chosen name, and later commands go to that host.
        /// </summary>
        public void OnPlayerSelected(int index)
        {
            if (Players.Count > index)
            {
                // Update Status Text
                ChangeState(new rControl { Type = rc.STATUS, Text = Names[index] });

                Player = Players[index];
            }
        }

        /// <summary>
        /// Rebuilds the player list from the server's /clients response. The lists are replaced
        /// rather than cleared, so hosts from an earlier call never linger.
        /// </summary>
        public void UpdatePlayers()
        {
            List<rControl> players = new List<rControl>();
            Players = new List<string>();
            Names = new List<string>();

            // Uses the raw URL overload because /clients does not sit under a player path.
            string clientXML = send("http://" + ServerHost + ":" + ServerPort + "/clients");
            if (clientXML != null)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With a null resolver, LoadXml does not fetch external DTDs or entities that
                    // the response references.
                    doc.XmlResolver = null;
                    doc.LoadXml(clientXML);

                    // Get root
                    XmlElement root = doc.DocumentElement;

                    // Loop over all <Server> elements
                    foreach (XmlElement e in root.GetElementsByTagName("Server"))
                    {
                        // GetAttribute returns "" when an attribute is absent. A server without a
                        // host still gets an entry, with an empty host.
                        string name = e.GetAttribute("name");
                        string host = e.GetAttribute("host");

                        // Select first one
                        if (Player == "")
                        {
                            // Reached only while Player is empty. The first server sets Player, so
                            // later servers in the same loop are listed but not chosen.
                            ChangeState(new rControl { Type = rc.STATUS, Text = name });
                            Player = host;
                        }

                        // Add to menu
                        string t = name + "\n" + host;
                        // Name above host, e.g. "Den\nden-pc".
                        players.Add(new rControl { Type = rc.ITEM, Text = t });
                        Players.Add(host);
                        Names.Add(name);
                    }
                }
                catch
                {
                    // If parsing fails partway, entries already read stay in Players, Names and
                    // the menu, and this item is added after them.
                    players.Add(new rControl { Type = rc.ITEM, Text = "Could not get players..." });
                }
            }
            else
            {
                // send returned null, so the server could not be reached at all.
                players.Add(new rControl { Type = rc.ITEM, Text = "Could not find server..." });
            }

            // Replaces the children of the "players" list with the items built above. Exactly one
            // such update happens per call, failures included.
            ChangeState(new rLayout { Controls = new List<rControl> { new rControl { ID = "players", Children = players.ToArray() } } });
        }

        /// <summary>
        /// Probes /clients first, so an unreachable server shows setup help instead of an empty
        /// list. A reachable server leads to a second request inside UpdatePlayers.
        /// </summary>
        public override void OnActivated()
        {
            string response = send("http://" + ServerHost + ":" + ServerPort + "/clients");
            if (response == null)
            {
                ChangeState(new rControl
                {
                    Type = rc.ALERT,
                    Title = "Plex Connection",
                    Text = "A connection to Plex could not be established.We recommend using the latest version of Plex.\n\n1. Make sure Plex is running on your computer.\n\n2. Enable remote controlling in Preferences > System > Services > Allow control of Plex/HT via HTTP.\n\nYou may have to restart Plex after enabling the remote controlling for the changes to take effect.",
                    Children = new[]
                    {
                        new rControl { Type = rc.BUTTON, Text="OK", }
                    }
                });
            }
            else
            {
                // Update Players
                UpdatePlayers();
            }
        }
    }
}

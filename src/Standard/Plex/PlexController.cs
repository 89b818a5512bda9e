/*
 * Two remotes for the same media program turn named actions into commands. PlexKbRemote brings the
 * program's window forward and presses a configurable key for each action. PlexRemote sends HTTP
 * GET requests to ServerHost:ServerPort, aimed at the host held in the static Player field. In
 * both, GetLayout attaches names to buttons, the list and the launch, pause and resume hooks, and
 * those names come back later as the action string that OnAction lowercases and matches in a
 * switch. On activation PlexRemote probes /clients, UpdatePlayers parses the reply into the
 * Players and Names lists, and a tap on the list sends "select player" with an index that
 * OnPlayerSelected looks up in both lists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;


namespace Standard.Plex
{
    /// <summary>
    /// Plex remote driven by keyboard shortcuts, pressed in the Plex window.
    /// </summary>
    [RemoteAttribute("Plex (Keyboard)", "Plex remote using keyboard shortcuts.", "Zenvodor", "Standard.Plex.Icon.png")]
    public class PlexKbRemote : RemoteBase
    {
        /// <summary>
        /// Each key is a static setting, so all instances share it. OnAction reads these fields on
        /// every call, so a changed setting takes effect on the next press without rebuilding the
        /// layout.
        /// </summary>
        [Setting("Key Up", false)]                             public static KeySeq     KeyUp = "UP";
        [Setting("Key Down", false)]                           public static KeySeq     KeyDown = "DOWN";
        [Setting("Key Left", false)]                           public static KeySeq     KeyLeft = "LEFT";
        [Setting("Key Right", false)]                          public static KeySeq     KeyRight = "RIGHT";
        [Setting("Key Page Up", false)]                        public static KeySeq     KeyPageUp = "PAGE_UP";
        [Setting("Key Page Down", false)]                      public static KeySeq     KeyPageDown = "PAGE_DOWN";
        [Setting("Key Select", false)]                         public static KeySeq     KeySelect = "ENTER";
        [Setting("Key Back", false)]                           public static KeySeq     KeyBack = "ESC";
        [Setting("Key Home", false)]                           public static KeySeq     KeyHome = "HOME";
        /// <summary>
        /// Play and Play/Pause are separate keys. The resume hook and the "play current" button
        /// press KeyPlay, while the pause hook and the "play pause" button press KeyPlayPause.
        /// </summary>
        [Setting("Key Play", false)]                           public static KeySeq     KeyPlay = "P";
        [Setting("Key Play/Pause", false)]                     public static KeySeq     KeyPlayPause = "SPACE";
        [Setting("Key Stop", false)]                           public static KeySeq     KeyStop = "X";
        /// <summary>
        /// Previous and Next default to the comma and period keys, shown here by their key names.
        /// </summary>
        [Setting("Key Previous", false)]                       public static KeySeq     KeyPrevious = "OEM_COMMA";
        [Setting("Key Next", false)]                           public static KeySeq     KeyNext = "OEM_PERIOD";
        [Setting("Key Rewind", false)]                         public static KeySeq     KeyRewind = "R";
        [Setting("Key Forward", false)]                        public static KeySeq     KeyForward = "F";

        /// <summary>
        /// Builds the layout fresh on each call. Nothing in it depends on instance state, so
        /// repeated calls give the same tree.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();

            // These three hook names must match cases in OnAction. "launch" starts the program,
            // "pause" presses KeyPlayPause and "play" presses KeyPlay.
            layout.OnLaunch = "launch";
            layout.OnPause = "pause";
            layout.OnResume = "play";

            // The same colour is used by PlexRemote, so both remotes look alike in the list of
            // remotes.
            layout.Color = "yellow";

            // Two tabs: Main holds navigation and Play holds transport. Each OnClick string is the
            // action name delivered when the button is pressed.
            layout.Default = new rControl
            {
                ID = "tabs",
                Type = rControlType.Tabs,
                OnChange = "refresh",
                Children = new []
                {
                    new rControl
                    {
                        // First tab, a 3x4 grid of navigation buttons. Each button's OnClick
                        // string is one of the lowercase cases in OnAction.
                        Type = rControlType.Tab,
                        Text = "Main",
                        Children = new[]
                        {
                            new rControl
                            {
                                // Top row: back, up and play current. "play current" shares its
                                // key with the resume hook's "play".
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Back, OnClick = "back" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Up, OnClick = "up" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Play, OnClick = "play current" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Left, OnClick = "left" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Select, OnClick = "select" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Right, OnClick = "right" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Previous, OnClick = "previous" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Down, OnClick = "down" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Next, OnClick = "next" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Text="", OnClick = "page up" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Home, OnClick = "home" },
                                    new rControl { Type = rControlType.Button, Text="", OnClick = "page down" }
                                }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Tab,
                        Text = "Play",
                        Children = new[]
                        {
                            new rControl
                            {
                                // Play tab rows hold two buttons each, so this tab has no centre
                                // column.
                                Type = rControlType.Row,
                                Children = new rControl[]
                                {
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Rewind, OnClick = "rewind" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.FastForward, OnClick = "forward" }
                                }
                            },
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
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Stop, OnClick = "stop" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Play, OnClick = "play pause" }
                                }
                            }
                        }
                    }
                }
            };

            // A new list replaces any actions the layout might already hold.
            layout.Actions = new System.Collections.Generic.List<rAction>();
            // Title-case names offered as the remote's actions.
            layout.Actions.AddRange(new rAction[]{"Page Up", "Page Down", "Up", "Down", "Left", "Right", "Select", "Play Pause", "Launch", "Previous", "Next", "Back", "Home", "Rewind", "Forward", "Stop"});

            // The caller takes ownership of the returned layout. No field keeps a reference to it.
            return layout;
        }

        /// <summary>
        /// Launch starts Plex (either program, as PlexRemote does); every other action brings the window of a
        /// running Plex forward and presses its key.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            // Lowercasing lets the title-case names in layout.Actions reach the lowercase cases
            // below, for example "Page Up" becomes "page up".
            action = action.ToLower();
            // Launch returns before the window lookup below, so launching never brings an existing
            // window forward or presses a key.
            if (action == "launch")
            {
                // Both paths are tried in turn with no check between them. If both programs are
                // installed, both are started.
                try { TaskActions.Start(@"%programfiles(x86)%\Plex Home Theater\Plex Home Theater.exe"); } catch { }
                // The second path is still attempted when the first throws, because each start has
                // its own try.
                try { TaskActions.Start(@"%programfiles(x86)%\Plex\Plex Media Center\Plex.exe"); } catch { }
                // null is the only result OnAction returns, for every action.
                return null;
            }
            // The names are checked in this order, so when both processes run, "Plex Home Theater"
            // is the window brought forward.
            foreach (string name in new[] { "Plex Home Theater", "Plex" })
            {
                // Only a running process counts. If neither name matches, no window is switched
                // and the keystroke goes to whatever window has focus.
                if (TaskActions.GetTasksByProcessName(name).Length > 0)
                {
                    TaskActions.SwitchToWait(name);
                    // Breaking here brings at most one window forward per action.
                    break;
                }
            }
            // An action with no case here, such as the tab change's "refresh", has already
            // switched the window but presses no key.
            switch (action)
            {
                case "up": KeyboardActions.KeyStroke(KeyUp); break;
                case "down": KeyboardActions.KeyStroke(KeyDown); break;
                case "left": KeyboardActions.KeyStroke(KeyLeft); break;
                case "right": KeyboardActions.KeyStroke(KeyRight); break;
                case "page up": KeyboardActions.KeyStroke(KeyPageUp); break;
                case "page down": KeyboardActions.KeyStroke(KeyPageDown); break;
                case "select": KeyboardActions.KeyStroke(KeySelect); break;
                case "back": KeyboardActions.KeyStroke(KeyBack); break;
                case "home": KeyboardActions.KeyStroke(KeyHome); break;
                // Two names share one key: "play" from the resume hook and "play current" from the
                // Main tab button.
                case "play": case "play current": KeyboardActions.KeyStroke(KeyPlay); break;
                // "pause" from the pause hook and the "play pause" button press the same key,
                // KeyPlayPause.
                case "pause": case "play pause": KeyboardActions.KeyStroke(KeyPlayPause); break;
                case "stop": KeyboardActions.KeyStroke(KeyStop); break;
                case "previous": KeyboardActions.KeyStroke(KeyPrevious); break;
                case "next": KeyboardActions.KeyStroke(KeyNext); break;
                case "rewind": KeyboardActions.KeyStroke(KeyRewind); break;
                case "forward": KeyboardActions.KeyStroke(KeyForward); break;
            }
            return null;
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
        /// <summary>
        /// The port is joined into every request URL, both the per-player commands and /clients.
        /// </summary>
        [SettingAttribute("The Plex server host port.", false)]
        public static int ServerPort = 32400;
        /// <summary>
        /// Kept empty until a player is chosen. UpdatePlayers sets it to the first listed server's
        /// host only while it is still empty, and OnPlayerSelected overwrites it on each valid tap.
        /// </summary>
        [SettingAttribute("The Plex player host address.", false)]
        public static string Player = "";

        /// <summary>
        /// Players holds hosts and Names holds display names. They are filled in the same order, so
        /// one index picks both.
        /// </summary>
        private List<string> Players = new List<string>();
        /// <summary>
        /// These lists belong to one instance and hold only the latest UpdatePlayers result,
        /// whereas Player is shared by all instances.
        /// </summary>
        private List<string> Names = new List<string>();

        /// <summary>
        /// Same tab and hook structure as the keyboard remote, with a third tab that lists players.
        /// The list's contents are filled in later through ChangeState.
        /// </summary>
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
                Type = rControlType.Tabs,
                OnChange = "refresh",
                Children = new[]
                {
                    new rControl
                    {
                        // Main tab: page and arrow navigation plus menu, back and OSD. Each
                        // OnClick maps to a "navigation" command in OnAction.
                        Type = rControlType.Tab,
                        Text = "Main",
                        Children = new[]
                        {
                            new rControl
                            {
                                // Page up and page down carry text labels here instead of icons,
                                // around the up arrow.
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Text="PgUp", OnClick = "page up" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Up, OnClick = "up" },
                                    new rControl { Type = rControlType.Button, Text="PgDown", OnClick = "page down" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Left, OnClick = "left" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Select, OnClick = "select" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Right, OnClick = "right" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Previous, OnClick = "previous" },
                                    new rControl { Type = rControlType.Button, Color="grey", Icon=rIcon.Down, OnClick = "down" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Next, OnClick = "next" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Text="Menu", OnClick = "menu" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Back, OnClick = "back" },
                                    new rControl { Type = rControlType.Button, Text="OSD", OnClick = "osd" }
                                }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Tab,
                        Text = "Play",
                        Children = new[]
                        {
                            new rControl
                            {
                                // The labels are only text. This code sends no duration, just the
                                // stepBack and stepForward command names, so the real step length
                                // is up to the server.
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Text="-15 sec", OnClick = "step back" },
                                    new rControl { Type = rControlType.Button, Text="+30 sec", OnClick = "step forward" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[]
                                {
                                    new rControl { Type = rControlType.Button, Text="-10 min", OnClick = "big step back" },
                                    new rControl { Type = rControlType.Button, Text="+10 min", OnClick = "big step forward" }
                                }
                            },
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
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Stop, OnClick = "stop" },
                                    new rControl { Type = rControlType.Button, Icon=rIcon.Play, OnClick = "play pause" }
                                }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Tab,
                        Text = "Players",
                        Children = new[]
                        {
                            new rControl
                            {
                                // The only row of the Players tab, holding a single list whose
                                // items come from UpdatePlayers.
                                Type = rControlType.Row,
                                Children = new rControl[]
                                {
                                    new rControl
                                    {
                                        // This ID is the target of the ChangeState at the end of
                                        // UpdatePlayers. Renaming one without the other leaves the
                                        // list unfilled. OnAction reads the tapped position from
                                        // the extras key "index".
                                        ID = "players",
                                        Type = rControlType.List,
                                        OnItem = "select player"
                                    }
                                }
                            }
                        }
                    }
                }
            };

            layout.Actions = new System.Collections.Generic.List<rAction>();
            // Unlike the keyboard remote, this list has Menu and OSD and no Home. Each name
            // lowercases to a case in OnAction.
            layout.Actions.AddRange(new rAction[] { "Page Up", "Page Down", "Up", "Down", "Left", "Right", "Select", "Play Pause", "Launch", "Previous", "Next", "Menu", "OSD", "Back", "Rewind", "Forward", "Stop" });

            return layout;
        }

        /// <summary>
        /// Builds a per-player command URL by joining the static settings with no escaping. For
        /// example, with ServerPort 32400, Player "den-pc", controller "navigation" and action
        /// "moveUp", the path part is :32400/system/players/den-pc/navigation/moveUp.
        /// </summary>
        public string url(string controller, string action)
        {
            // Player is read at call time, so a selection made after the layout was built is used
            // by the very next command.
            return "http://" + ServerHost + ":" + ServerPort + "/system/players/" + Player + "/" + controller + "/" + action;
        }

        /// <summary>
        /// Builds the URL from the settings and hands it to the raw overload. It returns the
        /// response body, or null on any failure.
        /// </summary>
        public string send(string controller, string action)
        {
            return send(url(controller, action));
        }

        /// <summary>
        /// Every exception is swallowed and null is returned: a malformed URL, a refused
        /// connection, or an HTTP error status (DownloadString throws on these). Callers take null
        /// to mean the server could not be reached.
        /// </summary>
        public string send(string url)
        {
            // The try covers client creation as well as the request, so a failure at any step ends
            // in the null result.
            try
            {
                // A new client is made and disposed for each request, so calls share no connection
                // state.
                using (WebClient client = new WebClient())
                {
                    // DownloadString is synchronous: the calling action waits until the body
                    // arrives or an exception is thrown.
                    return client.DownloadString(url);
                }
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
            // Every case ends in break, and the return value is always null. Command results reach
            // the user only through the server's own screen.
            switch (action.ToLower())
            {
                // Launch makes no HTTP request, so it works even while the server is unreachable.
                case "launch":
                    // Each launch path is tried on its own. A failure starting the first is
                    // swallowed, so the second is still attempted.
                    try { TaskActions.Start(@"%programfiles(x86)%\Plex Home Theater\Plex Home Theater.exe"); } catch { }
                    try { TaskActions.Start(@"%programfiles(x86)%\Plex\Plex Media Center\Plex.exe"); } catch { }
                    break;
                // The cases from here to "osd" send "navigation" commands. The controller name is
                // the second-to-last segment of the URL built by url().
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

                        // The cases from here to "forward" send "playback" commands. "pause" from
                        // the pause hook and "play pause" from the button send the same pause
                        // command.
                        case "play": send("playback", "play"); break;
                        case "pause": send("playback", "pause"); break;
                        case "play pause": send("playback", "pause"); break;
                        case "stop": send("playback", "stop"); break;
                        case "big step back": send("playback", "bigStepBack"); break;
                        case "big step forward": send("playback", "bigStepForward"); break;
                        case "step back": send("playback", "stepBack"); break;
                        case "step forward": send("playback", "stepForward"); break;
                        case "next": send("playback", "skipNext"); break;
                        case "previous": send("playback", "skipPrevious"); break;
                        case "rewind": send("playback", "rewind"); break;
                        case "forward": send("playback", "fastForward"); break;
                        
                        // Raised from the Players tab list, not from a button.
                        case "select player":
                            // The index follows the order of items that UpdatePlayers added, which
                            // is the order of the Players and Names lists.
                            OnPlayerSelected(extras.GetInt("index", 0));
                        break;
            }

            // The response from send is not passed back, so callers of OnAction get null here as
            // well.
            return null;
        }


        /// <summary>
        /// Only an index below the current count is applied; otherwise nothing changes. The status
        /// text shows the chosen name, and later commands go to that host.
        /// </summary>
        public void OnPlayerSelected(int index)
        {
            // A tap on a placeholder item does nothing. "Could not find server..." is index 0
            // while Count is 0, and "Could not get players..." after two parsed servers is index 2
            // with Count 2, so 2 > 2 fails.
            if (Players.Count > index)
            {
                // Update Status Text
                ChangeState(new rControl { Type = rControlType.Status, Text = Names[index] });

                // Player is static, so every instance's later url() calls use this host, not just
                // this instance's.
                Player = Players[index];
            }
        }

        /// <summary>
        /// Rebuilds the player list from the server's /clients response. The lists are replaced
        /// rather than cleared, so hosts from an earlier call never linger.
        /// </summary>
        public void UpdatePlayers()
        {
            // Collects the list items locally. They reach the layout only through the single
            // ChangeState at the end.
            List<rControl> players = new List<rControl>();
            // Fresh lists are created before the request, so a failed request leaves both empty
            // and any later selection is ignored.
            Players = new List<string>();
            Names = new List<string>();

            // Uses the raw URL overload because /clients does not sit under a player path.
            string clientXML = send("http://" + ServerHost + ":" + ServerPort + "/clients");
            // A null body means the request failed. An empty or malformed body is not null and
            // instead reaches LoadXml, where the failure lands in the catch.
            if (clientXML != null)
            {
                try
                {
                    // A new document per call, so nothing from an earlier parse carries over.
                    XmlDocument doc = new XmlDocument();
                    // With a null resolver, LoadXml does not fetch external DTDs or entities that
                    // the response references.
                    doc.XmlResolver = null;
                    // LoadXml throws on malformed XML. Control then goes to the catch with nothing
                    // added, and only the failure item is shown.
                    doc.LoadXml(clientXML);

                    // Get root
                    XmlElement root = doc.DocumentElement;

                    // Loop over all <Server> elements
                    foreach (XmlElement e in root.GetElementsByTagName("Server"))
                    {
                        // GetAttribute returns "" when an attribute is absent. A server without a
                        // host still gets an entry, with an empty host.
                        string name = e.GetAttribute("name");
                        // Host and name are read before the Player check, so the status text and
                        // the chosen host come from the same element.
                        string host = e.GetAttribute("host");

                        // Select first one
                        if (Player == "")
                        {
                            // Reached only while Player is empty. The first server sets Player, so
                            // later servers in the same loop are listed but not chosen.
                            ChangeState(new rControl { Type = rControlType.Status, Text = name });
                            // A Player kept from settings or an earlier selection is never
                            // replaced here, even if that host is absent from the new list.
                            Player = host;
                        }

                        // Add to menu
                        string text = name + "\n" + host;
                        // Name above host, e.g. "Den\nden-pc".
                        players.Add(new rControl { Type = rControlType.ListItem, Text = text });
                        // Players and Names are added together and only after the item, so the
                        // three lists keep one order and one index picks matching entries in each.
                        Players.Add(host);
                        Names.Add(name);
                    }
                }
                catch
                {
                    // If parsing fails partway, entries already read stay in Players, Names and
                    // the menu, and this item is added after them.
                    players.Add(new rControl { Type = rControlType.ListItem, Text = "Could not get players..." });
                }
            }
            else
            {
                // send returned null, so the server could not be reached at all.
                players.Add(new rControl { Type = rControlType.ListItem, Text = "Could not find server..." });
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
            // The result is used only as a reachability test. The body is discarded, and
            // UpdatePlayers requests /clients again.
            string response = send("http://" + ServerHost + ":" + ServerPort + "/clients");
            // Null here covers every failure that send swallows, from a refused connection to an
            // HTTP error status.
            if (response == null)
            {
                // When the server cannot be reached, the alert is shown and UpdatePlayers is not
                // called, so Players, Names and the on-screen list stay as they were.
                ChangeState(new rControl
                {
                    Type = rControlType.Alert,
                    Title = "Plex Connection",
                    Text = "A connection to Plex could not be established.We recommend using the latest version of Plex.\n\n1. Make sure Plex is running on your computer.\n\n2. Enable remote controlling in Preferences > System > Services > Allow control of Plex/HT via HTTP.\n\nYou may have to restart Plex after enabling the remote controlling for the changes to take effect.",
                    Children = new[]
                    {
                        new rControl { Type = rControlType.Button, Text="OK", }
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

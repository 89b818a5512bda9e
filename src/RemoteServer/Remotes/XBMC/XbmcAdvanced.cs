/*
 * Drives a media player's web-interface controller from a two-tab phone remote: a Player tab with
 * title, seek and volume sliders, a time label and d-pad and transport buttons, and a Media tab
 * with a browsable list. GetLayout declares the controls once, and GetStatePlayer and GetState
 * later update them by their IDs, while OnPollStatus pushes the player part on each poll.
 * OnActivated has to run first, because it creates the controller that every other member checks
 * for null and connection. OnAction maps each layout action string to a controller call or key
 * stroke. The changingPos and changingVol flags it sets keep polling from moving a slider the user
 * is dragging.
 */
using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace RemoteServer.Remotes.XBMC
{
    [Remote("XBMC Advanced", "Advanced XBMC remote using web interface.", "Zenvodor", "XBMC.Icon.png")]
    public class XbmcAdvanced : RemoteBase
    {
        [Setting("The XBMC remote web interface password.")]
        public static string Password = "";

        [Setting("The XBMC remote web interface user name.")]
        public static string User = "xbmc";

        /// <summary>
        /// Port 80 with no password is the setup the connection-failure popup in OnActivated tells
        /// the user to expect.
        /// </summary>
        [Setting("The XBMC remote web interface host port.")]
        public static int Port = 80;

        [Setting("The XBMC remote web interface host address.")]
        public static string Ip = "127.0.0.1";

        /// <summary>
        /// Passed as is to TaskActions.Start by the "launch" action, including the
        /// %programfiles(x86)% environment-variable notation.
        /// </summary>
        [Setting("The Path to XMBC executable.")]
        public static string ExePath = @"%programfiles(x86)%\XBMC\XBMC.exe";

        /// <summary>
        /// When true, the six d-pad actions go out as local key strokes through KeyboardActions
        /// instead of through the controller's Key call.
        /// </summary>
        [Setting("Force use keyboard for navigation.")]
        public static bool UseKeyboard = false;

        //ADVANCED XBMC REMOTE

        private XBMCController xc;

        /// <summary>
        /// True from "pos_start" until "pos_stop". While set, GetStatePlayer leaves out the "pos"
        /// slider update and shows seekTime in the time label.
        /// </summary>
        private bool changingPos = false;
        /// <summary>
        /// True from "vol_start" until "vol_stop". While set, GetStatePlayer leaves out the "vol"
        /// update so polling does not pull the slider back under the user's finger.
        /// </summary>
        private bool changingVol = false;

        /// <summary>
        /// Time shown in the label while the position slider is dragged. It is set from the real
        /// position at "pos_start" and from the slider value at each "pos_prog".
        /// </summary>
        private TimeSpan seekTime;
        /// <summary>
        /// Set on each GetStatePlayer call by comparing the new position with the one from the
        /// previous call.
        /// </summary>
        private bool playing;

        /// <summary>
        /// Position read on the previous GetStatePlayer call, compared against currTime to tell
        /// whether playback moved between two calls.
        /// </summary>
        private TimeSpan lastTime;
        private TimeSpan currTime;

        #region Layout

        /// <summary>
        /// The IDs "tit", "pos", "vol", "tim" and "lst" are the keys that GetStatePlayer and
        /// GetState use to update these controls later. Every OnClick, OnStart, OnProgress, OnStop,
        /// OnItem and OnChange string arrives in OnAction as its action argument, so renaming one
        /// here needs the matching case string renamed there.
        /// </summary>
        public override rLayout GetLayout()
        {
            // OnLaunch sends "launch", which OnAction handles by starting ExePath before it checks
            // the connection.
            return new rLayout
            {
                OnLaunch = "launch",
                Default = new rControl
                {
                    ID = "tabs",
                    Type = rControlType.Tabs,
                    OnChange = "change",
                    Children = new[] 
                    {
                        //MAIN TAB
                        new rControl
                        {
                            // Rows with Weight = 0 hold the title, the sliders and the time label.
                            // The button rows that follow have no weight set.
                            Type = rControlType.Tab,
                            Text = "Player",
                            Children = new[]
                            {
                                new rControl
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            // Clicking the title sends "playlist", which opens a
                                            // popup listing the controller's playlist instead of
                                            // refreshing the whole state.
                                            ID = "tit",
                                            Type = rControlType.Label,
                                            TextAlign = rTextAlign.Center,
                                            OnClick = "playlist",
                                            Text = "Not currently playing",
                                        }
                                    }
                                },
                                new rControl
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            // The maximum of 100 only holds until the first state
                                            // update, which resets ProgressMax to the media
                                            // duration in whole seconds. The slider values that
                                            // come back are therefore seconds.
                                            ID = "pos",
                                            Type = rControlType.Slider,
                                            ProgressMax = 100,
                                            Progress = 0,
                                            Text = "Position",
                                            OnStart = "pos_start",
                                            OnProgress = "pos_prog",
                                            OnStop ="pos_stop"
                                        }
                                    }
                                },
                                new rControl
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            // Unlike the position slider, this range stays 0 to
                                            // 100, and OnAction passes the slider value straight
                                            // to the controller's Volume.
                                            ID = "vol",
                                            Type = rControlType.Slider,
                                            ProgressMax = 100,
                                            Progress = 0,
                                            Text = "Volume",
                                            OnStart = "vol_start",
                                            OnProgress = "vol_prog",
                                            OnStop ="vol_stop"
                                        }
                                    }
                                },
                                new rControl
                    	        {   
                    		        Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            // The placeholder text stays until the first
                                            // GetStatePlayer update replaces it with "position /
                                            // duration".
                                            ID = "tim",
                                            Type = rControlType.Label,
                                            TextAlign = rTextAlign.Center,
                                            Text = "NaN/NaN"
                                        }
                                    },
                    	        },
                                new rControl
                    	        {   
                    		        Type = rControlType.Row,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            // The d-pad buttons ("up", "left", "select", "right",
                                            // "down", "back") are mixed into these rows with the
                                            // transport buttons. OnAction routes all six through
                                            // the UseKeyboard switch.
                                            Type = rControlType.Button,
                                            Icon = rIcon.Stop,
                                            OnClick = "stop"
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Up,
                                            OnClick = "up"
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Pause,
                                            OnClick = "play/pause"
                                        }
                                    },
                    	        },
                                new rControl
                    	        {   
                    		        Type = rControlType.Row,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Left,
                                            OnClick = "left",
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Select,
                                            OnClick = "select",
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Right,
                                            OnClick = "right",
                                        }
                                    },
                    	        },
                                new rControl
                    	        {   
                    		        Type = rControlType.Row,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Previous,
                                            OnClick = "previous",
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Down,
                                            OnClick = "down",
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Next,
                                            OnClick = "next",
                                        }
                                    },
                    	        },
                                new rControl
                    	        {   
                    		        Type = rControlType.Row,
                                    Children = new[] 
                                    {
                                        new rControl 
                                        {
                                            // "fast forward" contains a space and has to match the
                                            // case label in OnAction exactly.
                                            Type = rControlType.Button,
                                            Icon = rIcon.Rewind,
                                            OnClick = "rewind"
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Back,
                                            OnClick = "back",
                                        },
                                        new rControl 
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.FastForward,
                                            OnClick = "fast forward"
                                        }
                                    },
                    	        }
                            },
                        },
                        //MEDIA TAB
                        new rControl
                        {
                            Type = rControlType.Tab,
                            Text = "Media",
                            Children = new[]
                            {
                                new rControl
                                {
                                    // This row has no Weight set, unlike the Back row below it,
                                    // which has Weight = 0.
                                    Type = rControlType.Row,
                                    Children = new[]
                                    {
                                        new rControl
                                        {
                                            // Choosing a row sends "list item". OnAction reads the
                                            // chosen row from the "item" extra, and GetState fills
                                            // the rows in the controller's ListItems order.
                                            ID = "lst",
                                            Type = rControlType.List,
                                            OnItem = "list item"
                                        }
                                    }
                                },
                                new rControl
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new[]
                                    {
                                        new rControl
                                        {
                                            // Sends "list back", which calls the controller's
                                            // ListBack and then refreshes the state, list
                                            // included.
                                            Type = rControlType.Button,
                                            Text = "Back",
                                            OnClick = "list back"
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds the full update: the player controls from GetStatePlayer plus a "lst" control
        /// whose children replace the list rows.
        /// </summary>
        public override rLayout GetState()
        {
            // GetStatePlayer makes the same null and connection check, so the layout it returns is
            // only expected to be non-null inside this branch.
            if (xc != null && xc.IsConnected)
            {
                //GET STATE PLAYING
                rLayout getStatePlayer = GetStatePlayer();

                //GET LISTED ITEMS
                List<rControl> listedItems = new List<rControl>();
                   
                // Only the text of each item is sent. Row order is kept, so the index of a row the
                // user picks lines up with the controller's ListItems.
                foreach (XbmcListItem listedItem in xc.ListItems)
                {
                    // A new ListItem control is built for each entry, so an empty ListItems gives
                    // "lst" an empty child array and clears the list.
                    listedItems.Add(new rControl
                    {
                        Type = rControlType.ListItem,
                        Text = listedItem.Text
                    });
                }
           
                //ADD ALL STATES
                getStatePlayer.Controls.Add(new rControl{ 
                    ID = "lst",
                    Children = listedItems.ToArray()
                });               

                return getStatePlayer;
            }
            // Returns null when there is no controller or it is disconnected, so no update is
            // sent.
            return null;
        }

        /// <summary>
        /// Reads title, duration, position and volume from the controller and packs them as updates
        /// keyed by control ID. It also advances lastTime and playing, so each call changes state
        /// that the next call depends on.
        /// </summary>
        private rLayout GetStatePlayer()
        {
            if (xc != null && xc.IsConnected)
            {
                // The new layout gets a fresh Controls list so that the Add calls below, and the
                // "lst" entry GetState appends, have a list to add to.
                rLayout returnLayout = new rLayout();
                returnLayout.Controls = new List<rControl>();

                // The title text is whatever the controller reports as CurrentPlaying.
                returnLayout.Controls.Add(new rControl
                {
                    ID = "tit",
                    Text = xc.CurrentPlaying
                });
                                
                //DURATION <<<<<
                TimeSpan duration = xc.Duration;
                //POSITION <<<<<<< IN CASE PLAYING WHEN FETCHED, BECOMES POSITION
                currTime = xc.Position;

                //CHECK IF PLAYING 
                //THIS IS NEEDED BECAUSE PAUSING MIGHT BECOME OTHER THAN ZERO IF MEDIA IS FETCHED BEFORE THE SESSION STARTED AS PLAYING
                //THEREFORE DISPLAYING POSITION FOR PAUSING MEDIA AS PLAYING...
                if (currTime != lastTime)
                {
                    // The position moved since the last call, so media counts as playing. For
                    // example, 00:01:10 after 00:01:09.
                    playing = true;
                }
                else
                {
                    // An unchanged position counts as not playing, even if the controller reports
                    // a nonzero position that was read before this session began.
                    playing = false;
                }

                // Stored last so that the next call compares against this call's reading. Moving
                // it above the comparison would make playing always false.
                lastTime = currTime;

                //DETECT IF CHANGING POSITION
                if (!changingPos)
                {
                    // Label format is "position / duration". For example, 00:01:30 of 01:00:00
                    // shows "00:01:30 / 01:00:00".
                    returnLayout.Controls.Add(new rControl
                    {
                        ID = "tim",
                        Text = currTime.ToString() + " / " + duration.ToString(),
                    });
                    // Both values are truncated to whole seconds. A 90-minute file gives
                    // ProgressMax 5400, and 2.7 seconds in gives Progress 2. These are the units
                    // "pos_prog" and "pos_stop" read back.
                    returnLayout.Controls.Add(new rControl
                    {
                        ID = "pos",
                        ProgressMax = (int)duration.TotalSeconds,
                        Progress = (int)currTime.TotalSeconds
                    });
                }
                else
                {
                    // While dragging, only the label changes, to the pending seekTime. No "pos"
                    // update is sent, so the slider stays where the user holds it.
                    returnLayout.Controls.Add(new rControl
                    {
                        ID = "tim",
                        Text = seekTime.ToString() + "/" + duration.ToString(),
                    });
                }

                //DETECT IF CHANGING VOLUME
                if (!changingVol)
                {
                    // Volume comes from the controller in the slider's 0 to 100 range, since
                    // OnAction writes slider values to it unchanged.
                    returnLayout.Controls.Add(new rControl
                    {
                        ID = "vol",
                        Progress = xc.Volume
                    });
                }
                
                // The caller receives player controls only. GetState adds the list.
                return returnLayout; 
            }
            return null; 
        }

        #endregion

        /// <summary>
        /// Connects when the remote becomes active and tells the user how to set up the media
        /// player if that fails.
        /// </summary>
        public override void OnActivated()
        {

            // An exception from the constructor is swallowed, and xc keeps its previous value:
            // null on first activation, or the earlier controller on later ones.
            try
            {
                xc = new XBMCController();
            }
            catch { }

            // A controller that was built but is not connected counts as a failure too, and shows
            // the same popup.
            if (xc == null || !xc.IsConnected)
            {
                ChangeState(new[]{ new rControl
                {
                    Type = rControlType.Popup,
                    Title = "XBMC Connection",
                    Text = "A connection to XBMC could not be established. We recommend version 12.0.\n\n1. Make sure XBMC is running on your computer.\n\n2. Allow remote control on 'this system' in System > Remote control.\n\n3. Enable web server in System > Webserver.\n\n4. Unified Remote is pre-configured to use port 80 and no password.\n\n5. To change Unified Remote configuration open Server Settings > Remotes > XBMC > Configure.",
                    Children = new[] 
                    {
                        new rControl
                        {
                            // The popup's only child is a plain OK button with no action string,
                            // so it just dismisses the popup.
                            Type = rControlType.Button,
                            Text = "OK",
                        }
                    }
                }});
            }

        }

        /// <summary>
        /// Sends only the player part of the state, not the list. Without a controller or
        /// connection, nothing is sent.
        /// </summary>
        public override void OnPollStatus()
        {
            if (xc != null && xc.IsConnected)
            {
                ChangeState(GetStatePlayer());
            }

            // The half-second sleep runs even without a connection, so each poll call takes at
            // least 500 ms.
            Thread.Sleep(500);

        }

        /// <summary>
        /// Carries out an action of the layout, then pushes the whole state (player and list). The
        /// d-pad goes as Input requests, or as arrow, Enter and Backspace keys when UseKeyboard is
        /// set. Slider values come in the "progress" extra, list rows in "item".
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            // "launch" does not return, so it falls through to the connection check. When
            // connected, it matches no case and ends in the final ChangeState.
            if (action == "launch")
            {
                TaskActions.Start(ExePath);
            }
            // Every action other than "launch" is ignored while disconnected, and nothing is
            // refreshed.
            if (xc == null || !xc.IsConnected)
            {
                return null;
            }
            // Read once for all the slider cases. A missing "progress" extra gives 0, so a
            // "pos_stop" without it seeks to the start and a "vol_stop" without it sets volume 0.
            int progress = extras.GetInt("progress", 0);
            // Actions that match no case still reach the ChangeState call after the switch.
            switch (action)
            {
                case "play/pause":
                    xc.PlayPause();
                    break;
                case "stop":
                    xc.Stop();
                    break;
                case "previous":
                    xc.SkipPrevious();
                    break;
                case "next":
                    xc.SkipNext();
                    break;
                case "rewind":
                    xc.Rewind();
                    break;
                case "fast forward":
                    xc.FastForward();
                    break;
                case "up":
                case "down":
                case "left":
                case "right":
                case "select":
                case "back":
                    if (UseKeyboard)
                    {
                        // The dictionary holds exactly the six action names of these case labels,
                        // so the lookup below always finds a key. It is rebuilt on each keyboard
                        // action.
                        var keys = new Dictionary<string, VKC> { { "up", VKC.VK_UP }, { "down", VKC.VK_DOWN },
                            { "left", VKC.VK_LEFT }, { "right", VKC.VK_RIGHT }, { "select", VKC.VK_RETURN }, { "back", VKC.VK_BACK } };
                        KeyboardActions.KeyStroke(keys[action]);
                    }
                    else
                    {
                        // Capitalizes the first letter for the controller's key name. For example,
                        // "left" becomes "Left" and "select" becomes "Select".
                        xc.Key(char.ToUpper(action[0]) + action.Substring(1));
                    }
                    break;
                case "pos_start":
                    changingPos = true;
                    // Starting the label from the real position means the time label does not jump
                    // to a stale seekTime at the start of a drag.
                    seekTime = xc.Position;
                    break;
                case "pos_prog":
                    // Only the displayed time changes while dragging, and no seek is sent. For
                    // example, progress 95 shows 00:01:35.
                    seekTime = TimeSpan.FromSeconds(progress);
                    break;
                case "pos_stop":
                    // The one seek happens on release, in whole seconds matching the ProgressMax
                    // set in GetStatePlayer. Clearing the flag afterwards lets polling resume
                    // slider updates.
                    xc.Position = TimeSpan.FromSeconds(progress);
                    changingPos = false;
                    break;
                case "vol_start":
                    changingVol = true;
                    break;
                case "vol_prog":
                    // Unlike position, volume is sent on every progress event, so it changes live
                    // during the drag.
                    xc.Volume = progress;
                    break;
                case "vol_stop":
                    xc.Volume = progress;
                    changingVol = false;
                    break;
                case "list item":
                    // A missing "item" extra selects index 0, the first row.
                    xc.ListItem(extras.GetInt("item", 0));
                    break;
                case "list back":
                    xc.ListBack();
                    break;
                case "playlist":
                    var items = new List<rControl>();
                    // A null Playlist is replaced by an empty array, so the popup then opens with
                    // no rows.
                    foreach (XbmcJson.PlaylistItem item in xc.Playlist ?? new XbmcJson.PlaylistItem[0])
                    {
                        items.Add(new rControl { Type = rControlType.ListItem, Text = item.Label });
                    }
                    // The popup gets ID "playlist" and one row per playlist item, in playlist
                    // order, showing each item's Label.
                    ChangeState(new rControl { ID = "playlist", Type = rControlType.Popup, Title = "Playlist", Children = items.ToArray() });
                    // Returns early, skipping the state refresh after the switch that every other
                    // action gets.
                    return null;
            }
            // Called with no arguments after every handled action, including "launch" when
            // connected and unknown action strings.
            ChangeState();
            return null;
        }


    }
}

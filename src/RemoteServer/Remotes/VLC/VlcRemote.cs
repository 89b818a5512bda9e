/*
 * Drives a VLC instance through VlcController from a remote layout with two tabs: a player with
 * title, seek slider and buttons, and a playlist browser. OnAction maps each action string sent by
 * the controls onto a controller call. OnActivated must run first, because it creates the
 * controller that most other members use, and it shows a help popup when an empty probe request
 * gets no reply. OnPollStatus calls Update every half second, and GetState turns the latest status
 * into control updates. The pos and sliding fields keep the slider still while the user drags it,
 * and playlistlevel holds the nested playlist path that PlaylistsItem builds on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RemoteServer.Extensibility;
using Standard.VLC;
using System.Threading;

namespace RemoteServer.Remotes.VLC
{
    [Remote("VLC (Web)", "VLC remote using web interface.", "Zenvodor", "Standard.VLC.Icon.png")]
    public class VlcRemote : VlcBase
    {
        /// <summary>
        /// Created anew in OnActivated and used unchecked by GetState, OnPollStatus and most
        /// actions, so those must not run before activation.
        /// </summary>
        private VlcController vlc;
        /// <summary>
        /// Last slider value sent to, or received from, the seek control, in the same units as the
        /// status Time. UpdateLayout sends a new seek value only when Time differs from it, and
        /// OnPosProg overwrites it with the dragged value.
        /// </summary>
        private int pos;
        /// <summary>
        /// True between pos_start and pos_stop; while it is set, UpdateLayout leaves the seek
        /// slider out so state updates do not move the thumb during a drag.
        /// </summary>
        private bool sliding = false;
     
        /// <summary>
        /// Path of nested playlists from the root down to the level shown, whose last entry is the
        /// visible level. Null means not loaded yet: OnActivated resets it and PlaylistsItem fills
        /// it on first use.
        /// </summary>
        private List<VlcPlaylist> playlistlevel;

        [Setting("The VLC remote web interface host address.")]
        public static string BaseUrl = "127.0.0.1";
        [Setting("The VLC remote web interface host port.")]
        public static int BasePort = 8080;
        /// <summary>
        /// The default matches the password named in the connection help popup of OnActivated.
        /// </summary>
        [Setting("The VLC remote web interface password.")]
        public static string Password = "vlcremote";

        /// <summary>
        /// Describes the static control tree; the controls with an ID (tabs, title, seek, p,
        /// playlists) are the ones later state updates address, each carrying only that ID and the
        /// changed properties.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();
            layout.OnLaunch = "launch";
            // Both pause and resume map to the same toggle action, so each flips the play state
            // rather than setting it.
            layout.OnPause = "play/pause";
            layout.OnResume = "play/pause";
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";
            layout.Color = "orange";
            // Changing tabs sends refresh, which redraws the playlist view through
            // PlaylistsItem(-1) and loads the root playlist the first time.
            layout.Default = new rControl
            {
                ID = "tabs",
                Type = rControlType.Tabs,
                OnChange = "refresh",
                Children = new[] {
                    new rControl
                    {
                        Type = rControlType.Tab,
                        Text = "Player",
                        Children = new[] {
                            new rControl
                            {
                                Type = rControlType.Row,
                                Weight = 0,
                                Children = new[] {
                                    new rControl
                                    {
                                        ID = "title",
                                        Text = "Connecting...",
                                        Type = rControlType.Text
                                    }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Weight = 0,
                                Children = new[] {
                                    new rControl
                                    {
                                        // ProgressMax 100 is only the starting value; UpdateLayout
                                        // replaces it with the media length, and the drag actions
                                        // report the thumb value in those units.
                                        ID = "seek",
                                        Text = "Position",
                                        Type = rControlType.Slider,
                                        Progress = 0, ProgressMax = 100,
                                        OnStart = "pos_start",
                                        OnProgress = "pos_prog",
                                        OnStop = "pos_stop"
                                    }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[] {
                                    new rControl { Type = rControlType.Button, Icon = rIcon.VolumeDown, OnClick = "volume down" },
                                    new rControl { Type = rControlType.Button, Icon = rIcon.VolumeMute, OnClick = "volume mute" },
                                    new rControl { Type = rControlType.Button, Icon = rIcon.VolumeUp, OnClick = "volume up" }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[] {
                                    new rControl { Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous" },
                                    new rControl { Type = rControlType.Button, Icon = rIcon.Details, OnClick = "fullscreen" },
                                    new rControl { Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next" },
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[] {
                                    new rControl { Type = rControlType.Button, Text = "-10s", OnClick = "Jump Back"},
                                    new rControl { Type = rControlType.Button, Text = "+10s", OnClick = "Jump Forward" },

                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[] {
                                    new rControl { Type = rControlType.Button, Icon = rIcon.Stop, OnClick = "stop" },
                                    new rControl { Type = rControlType.Button, Icon = rIcon.Play, OnClick = "play/pause", ID = "p" }
                              }
                            }
                        }
                    },
                    new rControl
                    {
                        Type = rControlType.Tab,
                        Text = "Playlists",
                        Children = new[] {
                            new rControl
                            {
                                Type = rControlType.Row,
                                Children = new[] {
                                    new rControl
                                    {
                                        // Starts empty; PlaylistsItem fills it, and a tap on a row
                                        // reports that row's index as the item extra.
                                        ID = "playlists",
                                        Type = rControlType.List,
                                        OnItem = "playlists item"
                                    }
                                }
                            },
                            new rControl
                            {
                                Type = rControlType.Row,
                                Weight = 0,
                                Children = new[] {
                                    new rControl
                                    {
                                        Type = rControlType.Button,
                                        Icon = rIcon.Previous,
                                        OnClick = "previous"
                                    },
                                    new rControl
                                    {
                                        Type = rControlType.NegOrPosButton,
                                        Text = "Back",
                                        OnClick = "playlists back"
                                    },
                                    new rControl
                                    {
                                        Type = rControlType.Button,
                                        Icon = rIcon.Next,
                                        OnClick = "next"
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // Strings convert to rAction here. OnAction lowercases every name it receives, so
            // these capitalised names reach the same cases as the lowercase ones the controls
            // send.
            layout.Actions = new List<rAction>();
            layout.Actions.AddRange(new rAction[] {
                "Fullscreen", "Volume Down", "Volume Up", "Previous", "Next", "Stop", "Play/Pause", "Play Pause", "Launch",
                "Jump Forward", "Jump Back"
            });
            return layout;
        }

        /// <summary>
        /// Matches on the lowercased name; unknown names fall through, and the result is always
        /// null.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    OnLaunch();
                    break;
                case "fullscreen":
                    vlc.ToggleFullscreen();
                    break;
                case "play pause":
                case "play/pause":
                    vlc.PlaylistPlayPause();
                    break;
                case "stop":
                    vlc.PlaylistStop();
                    break;
                case "playlists back":
                    // Pops one level but never the root, so Back on the top playlist just redraws
                    // it. The call below then shows whichever level is now last, or loads the root
                    // if nothing was loaded yet.
                    if (playlistlevel != null && playlistlevel.Count > 1)
                        playlistlevel.Remove(playlistlevel.Last());
                    PlaylistsItem(-1);
                    break;
                case "volume down":
                    vlc.VolumeDown();
                    break;
                case "volume mute":
                    vlc.VolumeMute();
                    break;
                case "volume up":
                    vlc.VolumeUp();
                    break;
                case "next":
                    vlc.PlaylistNext();
                    break;
                case "previous":
                    vlc.PlaylistPrevious();
                    break;
                case "pos_start":
                    OnPosStart();
                    break;
                case "refresh":
                    PlaylistsItem(-1);
                    break;
                case "pos_prog":
                    // Slider events carry the thumb value in the progress extra, defaulting to 0.
                    OnPosProg(extras.GetInt("progress", 0));
                    break;
                case "pos_stop":
                    OnPosStop(extras.GetInt("progress", 0));
                    break;
                case "playlists item":
                    // The item extra is the row index within the level currently shown.
                    PlaylistsItem(extras.GetInt("item", 0));
                    break;
                case "jump forward":
                    // Both jumps are passed the current time from the latest status; there is none
                    // while VLC does not answer, and then there is nothing to jump.
                    if (vlc.Status != null)
                        vlc.JumpForward(vlc.Status.Time);
                    break;
                case "jump back":
                    if (vlc.Status != null)
                        vlc.JumpBack(vlc.Status.Time);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns only the controls that change. Without a status from VLC the list stays empty
        /// and the client keeps what it shows.
        /// </summary>
        public override rLayout GetState()
        {
            rLayout state = new rLayout();
            state.Controls = new List<rControl>();

            if (vlc.Status != null)
            {
                UpdateLayout(state);
            }
            return state;
        }

        /// <summary>
        /// Adds updates for the play button icon, the title and, when allowed, the seek slider. It
        /// needs vlc.Status to be non-null, which GetState checks before calling it.
        /// </summary>
        private void UpdateLayout(rLayout layout)
        {
            // The button shows the action a tap would take: pause while playing, play in any other
            // state.
            layout.Controls.Add(new rControl
            {
                ID = "p",
                Icon = (vlc.Status.State == VlcState.Playing ? rIcon.Pause : rIcon.Play)
            });

            layout.Controls.Add(new rControl
            {
                ID = "title",
                Text = vlc.Status.Filename
            });

            if (!sliding)
            {
                // Sends the slider only when the time has moved since the last value. For example,
                // pos 42 and Time 42 send nothing. Setting pos afterwards keeps the next poll at
                // the same time quiet.
                if (pos != vlc.Status.Time)
                {
                    layout.Controls.Add(new rControl
                    {
                        ID = "seek",
                        Progress = vlc.Status.Time,
                        ProgressMax = vlc.Status.Length
                    });
                    pos = vlc.Status.Time;
                }
            }
        }

        private void OnPosStart()
        {
            sliding = true;
        }

        /// <summary>
        /// Records the dragged value in pos. Because sliding is still true, the state change that
        /// follows leaves the slider alone; after release, if the player's time differs from pos,
        /// the next state sends the real position.
        /// </summary>
        private void OnPosProg(int prog)
        {
            pos = prog;
            ChangeState();
        }

        private void OnPosStop(int prog)
        {
            // Cleared before seeking so the state built afterwards can move the slider again.
            sliding = false;
            // Read as doubles so the division below keeps its fraction.
            double len = vlc.Status == null ? 0 : vlc.Status.Length;
            double val = prog;

            // Progress uses the same units as Length, because ProgressMax was set to Length. For
            // example, a drop at 90 of 360 seeks to 25 percent. Without a length (VLC does not
            // answer, or a live stream) there is no position to seek to.
            if (len > 0)
            {
                // The cast truncates: a drop at 100 of 360 gives 27.77 and seeks to 27 percent.
                int perc = (int)((val / len) * 100);
                vlc.Seek(perc);
            }
            ChangeState();
         }

        /// <summary>
        /// Builds a fresh controller on each activation and forgets the playlist path, so the
        /// Playlists tab reloads from the root on its next use.
        /// </summary>
        public override void OnActivated()
        {
            vlc = new VlcController();
            playlistlevel = null;

            // An empty request serves as a connection probe. A null reply is taken to mean no
            // connection and shows a help popup with a single OK button; activation finishes
            // either way, and later calls still go to the same controller.
            if(vlc.Send(null, null, null) == null)
            {
                ChangeState(new[] {
                    new rControl {
                        Type = rControlType.Popup,
                        Title = "VLC Connection",
                        Text = 
@"A connection to VLC could not be established. We recommend VLC version 2.

1. Make sure VLC is running on your computer.

2. Enable web interface in VLC settings > Show all settings > Interface > Main interfaces.

3. VLC 2.1+ you MUST specify a password in Main interfaces > Lua > Lua HTTP > Password. Unified Remote is configured to use the password 'vlcremote'.

4. You can also specify a different IP address, port, or password in Unified Remote Server Settings > Remotes > VLC (Web) > Configure.

You may have to restart VLC after enabling the web interface for the changes to take effect.",
                        Children = new[] {
                            new rControl { Type = rControlType.NegOrPosButton, Text = "OK" }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Handles three cases. On first use it loads and shows the root playlist whatever the
        /// index. An index of -1 redraws the current level, and any other index either plays that
        /// entry or descends into it.
        /// </summary>
        private void PlaylistsItem(int index)
        {
            if (playlistlevel == null)
            {
                playlistlevel = new List<VlcPlaylist>();
                VlcPlaylist list = vlc.GetPlaylist();
                playlistlevel.Add(list);
                ChangeState(new[] { GetPlaylist(playlistlevel.Last()) });
                return;
            }
            else
            {
                if (index != -1)
                {
                    // An entry with a non-zero duration is played, and an entry with zero duration
                    // is opened as a nested playlist. The index is used as given, so it must be a
                    // row of the level currently shown.
                    if (playlistlevel.Last().playlist[index].duration != 0)
                    {
                        // Play receives the id with its plid_ prefix removed; for example, plid_12
                        // becomes 12.
                        vlc.Play(playlistlevel.Last().playlist[index].id.Replace("plid_", ""));
                    }
                    else
                    {
                        // Pushes the entry itself as a new level, so Back can return to its
                        // parent.
                        playlistlevel.Add(playlistlevel.Last().playlist[index]);
                        ChangeState(new[] { GetPlaylist(playlistlevel.Last()) });
                    }
                }
                else
                {
                    ChangeState(new[] { GetPlaylist(playlistlevel.Last()) });
                }
            }
        }

        /// <summary>
        /// Builds a list update for the playlists control with one row per entry in entry order, so
        /// row indexes match the indexes PlaylistsItem looks up.
        /// </summary>
        private rControl GetPlaylist(VlcPlaylist pl)
        {
            var items = new List<rControl>();
            foreach (var item in pl.playlist)
            {
                items.Add(new rControl { Type = rControlType.ListItem, Text = item.name });
            }

            return new rControl { ID = "playlists", Children = items.ToArray() };
        }

        /// <summary>
        /// Requests a state change only when Update returns true. It then blocks the calling thread
        /// for 500 ms, so repeated polls are at least half a second apart.
        /// </summary>
        public override void OnPollStatus()
        {
            if (vlc.Update())
                ChangeState();
            Thread.Sleep(500);
        }
    }
}

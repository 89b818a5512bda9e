/*
 * Bridges a remote-control client to a running MediaMonkey instance through its COM automation
 * object. GetLayout describes the screen once: a Player tab with an info label, volume and
 * position sliders, and transport and rating buttons, plus a Tracks tab. Each control names the
 * action string it sends, and OnAction lowercases that string and turns it into calls on
 * sdb.Player. OnPollStatus calls ChangeState about every 100 ms once sdb exists. GetState builds a
 * partial layout that holds only the controls whose Changing field's Set call returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility;
using MediaMonkeyInterop;
using RemoteServer.Extensibility.Actions;
using System.Threading;

namespace RemoteServer.Remotes.MediaMonkey
{
    [Remote("MediaMonkey", "MediaMonkey media remote", "Zenvodor", "MediaMonkey.Icon.png")]
    public class MediaMonkeyRemote : MediaMonkeyBase
    {
        /// <summary>
        /// Stays null if MediaMonkey was not running when OnActivated ran, and is replaced by the
        /// connect action. While it is null, GetState falls into its catch block and OnPollStatus
        /// skips ChangeState.
        /// </summary>
        private SDBApplication sdb;
        /// <summary>
        /// Each Changing field keeps the last value passed to its Set. GetState uses the boolean
        /// that Set returns to decide whether the matching control goes into the update.
        /// </summary>
        private Changing<int> pos = new Changing<int>(), max = new Changing<int>(), vol = new Changing<int>();
        private Changing<string> info = new Changing<string>();
        private Changing<bool> playing = new Changing<bool>();
        /// <summary>
        /// Holds the playlist index of the current song, so the Tracks list is rebuilt only when
        /// that index reports a change.
        /// </summary>
        private Changing<int> track = new Changing<int>();

        /// <summary>
        /// If the COM object cannot be created, the exception is swallowed and sdb stays null. The
        /// client can retry later by tapping the info label, which sends connect.
        /// </summary>
        public override void OnActivated()
        {
            try
            {
                // Connect to MediaMonkey Com object
                sdb = new SDBApplication();
            }
            catch
            {
                // Not running...
            }
        }


        public override rLayout GetLayout()
        {
            // The On* hooks map client-side events to the same action strings that OnAction
            // switches on. For example, the client's resume event arrives as "play".
            rLayout layout = new rLayout()
            {
                OnLaunch = "launch",
                
                OnPause = "pause",
                OnResume = "play",

                OnVolumeDown = "volume down",
                OnVolumeUp = "volume up",

                Default = new rControl()
                {
                    ID = "tabs",
                    Type = rControlType.Tabs,
                    OnChange = "refresh",

                    Children = new rControl[]
                    {
                        new rControl() // Main Tab
                        {
                            // Switching tabs sends "refresh", which pushes a fresh Tracks list
                            // through OnAction.
                            Type = rControlType.Tab,
                            Text = "Player",
                            Children = new rControl[]                   
                            {

                                new rControl() // Player
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new rControl[]
                                    {                                    
                                        new rControl() // Info
                                        {
                                            // Starts with a single space and is filled in by
                                            // GetState. Clicking it sends "connect" to recreate
                                            // the COM object.
                                            ID = "info",
                                            Type = rControlType.Label,
                                            Text = " ",

                                            TextAlign = rTextAlign.Center,

                                            OnClick = "connect"
                                        }
                                    }
                                },

                                new rControl() // Volume
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new rControl[]
                                    {
                                        new rControl() // Volume
                                        {
                                            // Range 0 to 100 matches GetState, which scales the
                                            // player's volume by 100, and vol_prog, which divides
                                            // by 100.
                                            ID = "vol",
                                            Type = rControlType.Slider,
                                            Text = "Volume",

                                            ProgressMax = 100,
                                            Progress = 0,
                                            OnProgress = "vol_prog",
                                        }
                                    }
                                },

                                new rControl() // Position
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new rControl[]
                                    {
                                        new rControl() // Position
                                        {
                                            // ProgressMax is overwritten by GetState with the song
                                            // length, so progress uses the same units as
                                            // PlaybackTime. Dragging sends pos_prog, which
                                            // OnAction does not handle. Only the release,
                                            // pos_stop, seeks.
                                            ID = "pos",
                                            Type = rControlType.Slider,
                                            Text = "Position",

                                            ProgressMax = 100,
                                            Progress = 0,
                                            OnProgress = "pos_prog",
                                            OnUp = "pos_stop"
                                        }
                                    }
                                },

                                new rControl() // Buttons
                                { 
                                    Type = rControlType.Row,
                                    Children = new rControl[]
                                    {
                                        new rControl()
                                        {
                                            // Only the play/pause button has an ID ("p"), because
                                            // it is the only button whose icon GetState changes.
                                            Type = rControlType.Button,
                                            Icon = rIcon.Previous,
                                            OnClick = "previous"
                                        },
                                        new rControl()
                                        {
                                            ID = "p",
                                            Type = rControlType.Button,
                                            Icon = rIcon.Play,
                                            OnClick = "play/pause"
                                        },
                                        new rControl()
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Next,
                                            OnClick = "next"
                                        }
                                    }
                                },

                                new rControl() // Buttons
                                { 
                                    Type = rControlType.Row,
                                    Children = new rControl[]
                                    {
                                        new rControl()
                                        {
                                            // Rating buttons step the current song's rating by 20
                                            // on a 0 to 100 scale.
                                            Type = rControlType.Button,
                                            Icon = rIcon.ThumbsDown,
                                            OnClick = "rate down"
                                        },
                                        new rControl()
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.Stop,
                                            OnClick = "stop"
                                        },
                                        new rControl()
                                        {
                                            Type = rControlType.Button,
                                            Icon = rIcon.ThumbsUp,
                                            OnClick = "rate up"
                                        }
                                    }
                                }
                            }
                        },

                        new rControl() // Tracks Tab
                        {
                            Type = rControlType.Tab,
                            Text = "Tracks",

                            Children = new rControl[]
                            {
                                new rControl()
                                {
                                    // The ID "tracks" lets GetTracks replace the children of this
                                    // list. Picking an item sends "track" with its index.
                                    ID = "tracks",
                                    Type = rControlType.List,
                                    OnItem = "track",
                                    Children = new rControl[]
                                    {
                                        new rControl()
                                        {
                                            // Placeholder shown until the first GetTracks result
                                            // arrives.
                                            Type = rControlType.ListItem,
                                            Text = "Loading"
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // OnAction lowercases these names before matching, so "Play/Pause" and "Play Pause"
            // both reach the same case, and "Volume Mute" reaches "volume mute".
            layout.Actions = new List<rAction>();
            layout.Actions.Add(new rAction() { Name = "Play" });
            layout.Actions.Add(new rAction() { Name = "Pause" });
            layout.Actions.Add(new rAction() { Name = "Play/Pause" });
            layout.Actions.Add(new rAction() { Name = "Play Pause" });
            layout.Actions.Add(new rAction() { Name = "Volume Up" });
            layout.Actions.Add(new rAction() { Name = "Volume Down" });
            layout.Actions.Add(new rAction() { Name = "Volume Mute" });
            layout.Actions.Add(new rAction() { Name = "Stop" });            
            layout.Actions.Add(new rAction() { Name = "Next" });
            layout.Actions.Add(new rAction() { Name = "Previous" });
            layout.Actions.Add(new rAction() { Name = "Launch" });

            return layout;
        }

        public override rLayout GetState()
        {
            // Only controls that changed are added, so an empty Controls list is a valid result
            // when nothing moved since the last poll.
            rLayout l = new rLayout();
            l.Controls = new List<rControl>();

            // If sdb is null or any call on the player throws, control jumps to the catch block,
            // which reports the player as not running.
            try
            {
                // Yields "Title - ArtistName" while a song is loaded, and "[Not Playing]" when
                // CurrentSong is null.
                if (info.Set(sdb.Player.CurrentSong == null ? "[Not Playing]" : sdb.Player.CurrentSong.Title + " - " + sdb.Player.CurrentSong.ArtistName))
                    l.Controls.Add(new rControl()
                    {
                        ID = "info",
                        Text = info
                    });

                // The non-short-circuit | makes both Set calls run. With || a true result from pos
                // would skip max.Set, and a new song length would not be recorded.
                if (pos.Set(sdb.Player.PlaybackTime) | max.Set(sdb.Player.CurrentSongLength))
                    l.Controls.Add(new rControl()
                    {
                        ID = "pos",
                        Progress = pos,
                        ProgressMax = max
                    });

                // Volume is a fraction, so 0.57 becomes 57. The int cast truncates, so 0.579 also
                // gives 57.
                if (vol.Set((int)(sdb.Player.Volume * 100)))
                    l.Controls.Add(new rControl()
                    {
                        ID = "vol",
                        Progress = vol
                    });

                // Counts as playing only when playback is active and not paused, so a paused song
                // shows the Play icon.
                if (playing.Set(sdb.Player.isPlaying && !sdb.Player.isPaused))
                    l.Controls.Add(new rControl()
                    {
                        ID = "p",
                        Icon = playing ? rIcon.Pause : rIcon.Play,
                    });

                // A new index resends the whole list, which moves the "> " marker to the current
                // song.
                if (track.Set(sdb.Player.CurrentSongIndex))
                {
                    l.Controls.Add(GetTracks());
                }
            }
            catch
            {

                // The fallback adds every control without checking Set, so the client receives a
                // full state in this path. The player just failed, so nothing is asked of it: the
                // position and volume are the last ones seen, and info and the play icon are
                // recorded, so that the next good poll sends the song and icon again.
                info.Set("[Not Running]");
                // Set is called only to record the values; its result is ignored here because this
                // path always sends every control.
                playing.Set(false);
                l.Controls.Add(new rControl()
                {
                    ID = "info",
                    Text = info
                });

                l.Controls.Add(new rControl()
                {
                    ID = "pos",
                    Progress = pos,
                    ProgressMax = max,
                });

                // Uses the Play icon directly, which matches the false value just recorded in
                // playing.
                l.Controls.Add(new rControl()
                {
                    ID = "p",
                    Icon = rIcon.Play,
                });

                l.Controls.Add(new rControl()
                {
                    ID = "vol",
                    Progress = vol
                });
            }
            return l;
        }

        /// <summary>
        /// Builds one list item per entry in the current playlist, with the title and artist on two
        /// lines. The entry whose SongID equals the current song's SongID gets a "&gt; " prefix, so
        /// "Song" by "Band" as the current song shows "&gt; Song\nBand". Only ID and Children are
        /// set, so the result replaces the items of the existing "tracks" control.
        /// </summary>
        private rControl GetTracks()
        {
            var list = new List<rControl>();
            for (int i = 0; i < sdb.Player.CurrentPlaylist.Count; i++)
            {
                var item = sdb.Player.CurrentPlaylist[i];
                // Matching is by SongID rather than by index, so every copy of the same song in
                // the playlist is marked.
                bool isCurrent = item.SongID == sdb.Player.CurrentSong.SongID;

                list.Add(new rControl()
                {
                    Type = rControlType.ListItem,
                    Text = (isCurrent ? "> " : "") + item.Title + "\n" + item.ArtistName
                });
            }

            return new rControl()
            {
                ID = "tracks",
                Children = list.ToArray()
            };
        }

        // When client send an action
        public override object OnAction(string action, rExtras extras)
        {
            // Handled before the switch and without touching sdb, so launching works even when no
            // COM object exists yet.
            if (action.ToLower() == "launch")
            {
                TaskActions.Start(ExePath);
                return null;
            }
 
            switch (action.ToLower())
            {
                case "connect":
                    // Creates a new COM object outside any try. GetState picks it up on the next
                    // poll.
                    sdb = new SDBApplication();
                    break;
                case "play":
                    sdb.Player.Play();
                    break;
                case "pause":
                    sdb.Player.Pause();
                    break;
                case "play/pause":
                case "play pause":
                    // Decides from isPlaying alone. A paused song still counts as playing here, so
                    // the button calls Pause again rather than Play.
                    if (sdb.Player.isPlaying)
                        sdb.Player.Pause();
                    else
                        sdb.Player.Play();

                    break;
                case "volume up":
                    // Steps of 0.1 equal 10 units on the 0 to 100 volume slider.
                    sdb.Player.Volume += 0.1;
                    break;
                case "volume down":
                    sdb.Player.Volume -= 0.1;
                    break;
                case "volume mute":
                    // Toggles between silent and full volume: 0 goes to 1, and any other level
                    // goes to 0. The previous level is not kept.
                    sdb.Player.Volume = (sdb.Player.Volume == 0 ? 1 : 0);
                    break;
                case "stop":
                    sdb.Player.Stop();
                    break;
                case "next":
                    sdb.Player.Next();
                    break;
                case "previous":
                    sdb.Player.Previous();
                    break;

                case "vol_prog":
                    // Dividing by 100d keeps the division in floating point: 45 becomes 0.45,
                    // where integer division would give 0.
                    sdb.Player.Volume = extras.GetInt("progress", 0) / 100d;
                    break;

                case "pos_stop":
                    // Sent on slider release. Progress is in the same units as CurrentSongLength,
                    // which GetState uses as the slider maximum.
                    sdb.Player.PlaybackTime = extras.GetInt("progress", 0);
                    break;
                case "playlist":
                    // Shows the current playlist as a popup, or an alert if it is empty. Picking
                    // an item comes back as playlist_item.
                    ChangeState(GetPlaylistDialog());
                    break;
                case "playlist_item":
                    sdb.Player.CurrentSongIndex = extras.GetInt("item", 0);
                    break;
                case "rate up":
                    // Clamped to 0 to 100, so a rating of 90 becomes 100. UpdateDB is then called
                    // to write the new rating to MediaMonkey's database.
                    sdb.Player.CurrentSong.Rating = Math.Min(100, sdb.Player.CurrentSong.Rating + 20);                    
                    sdb.Player.CurrentSong.UpdateDB();
                    break;
                case "rate down":
                    sdb.Player.CurrentSong.Rating = Math.Max(0, sdb.Player.CurrentSong.Rating - 20);
                    sdb.Player.CurrentSong.UpdateDB();
                    break;
                case "track":
                    // The list item index is used directly as the playlist index, which works
                    // because GetTracks builds one item per playlist entry in playlist order.
                    sdb.Player.CurrentSongIndex = extras.GetInt("item", 0);
                    break;
                case "refresh":
                    // Sends only the track list, not the whole state.
                    ChangeState(GetTracks());
                    break;
            }
            return null;
        }

        // 100ms
        public override void OnPollStatus()
        {
            // Skips ChangeState while there is no COM object. The sleep below still paces the
            // loop.
            if (sdb != null)
                ChangeState();

            Thread.Sleep(100);
        }

        // Dialogs
        private rControl GetPlaylistDialog()
        {
            // Each item shows only the title. The item index maps back to CurrentSongIndex through
            // playlist_item.
            var cp = sdb.Player.CurrentPlaylist;

            if (cp.Count > 0)
            {
                var l = new rControl()
                {
                    ID = "playlist",
                    Type = rControlType.Popup,
                    Title = "Current Playlist",

                    OnItem = "playlist_item",
                };

                var list = new List<rControl>();
                for (int i = 0; i < cp.Count; i++)
                {
                    list.Add(new rControl()
                    {
                        Type = rControlType.ListItem,
                        Text = cp[i].Title
                    });
                }

                l.Children = list.ToArray();
                return l;
            }
            else
            {
                return new rControl()
                {
                    Type = rControlType.Alert,
                    Text = "Playlist is empty..."
                };
            }
        }

        private rControl GetPlaylistsDialog()
        {
            // Reads a dynamic result set from MediaMonkey's database. Each loop pass reads column
            // 0 before calling Next, so every row up to EOF becomes one list item.
            dynamic q = sdb.Database.OpenSQL("Select PlaylistName from Playlists");

            var l = new rControl()
            {
                ID = "playlistselect",
                Type = rControlType.Popup,
                Title = "Playlists",

                OnItem = "playlists_item",
            };

            var list = new List<rControl>();
            while (!q.EOF)
            {
                string n = q.ValueByIndex(0).ToString();
                q.Next();

                list.Add(new rControl()
                {
                    Type = rControlType.ListItem,
                    Text = n
                });
            }

            l.Children = list.ToArray();
            return l;
        }

        /// <summary>
        /// Builds a popup with five fixed items, "Rating:1" through "Rating:5". Picking one sends
        /// rate_item.
        /// </summary>
        private rControl GetRatingDialog()
        {
            var l = new rControl()
            {
                ID = "rating",
                Type = rControlType.Popup,
                Title = "Rating",

                OnItem = "rate_item",
            };

            var list = new List<rControl>();
            for (int i = 1; i <= 5; i++)
            {
                list.Add(new rControl()
                {
                    Type = rControlType.ListItem,
                    Text = "Rating:" + i
                });
            }

            l.Children = list.ToArray();
            return l;
        }
    }
}

/*
 * Connects iTunes to the remote server. GetLayout describes a three-tab screen, and the rest of
 * the class relies on its control IDs and event names. OnAction maps those events, and the named
 * actions, onto an iTunesController. GetState turns the controller's player data into a list of
 * control updates. Each displayed value is kept in a Changing tracker, which is reset on
 * activation, and a control is added to the update only when its tracker's Set call returns true.
 * OnPollStatus drives these updates once the controller exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using iTunesInterop;

namespace RemoteServer.Remotes.iTunes
{
    [Remote("iTunes", "iTunes media remote", "Zenvodor", "iTunes.Icon.png")]
    public class iTunesRemote : iTunesBase
    {
        
        /// <summary>
        /// Null until OnActivated runs. OnPollStatus checks for this, and in GetState the null case
        /// falls into the catch.
        /// </summary>
        iTunesController controller;
        /// <summary>
        /// Track position and duration both feed the "pos" slider and are sent together.
        /// </summary>
        Changing<int> pos = new Changing<int>();
        Changing<int> max = new Changing<int>();
        Changing<int> vol = new Changing<int>();
        Changing<string> info = new Changing<string>();
        Changing<bool> playing = new Changing<bool>();
        /// <summary>
        /// These hold the current track and playlist IDs, not indexes, so the list controls are
        /// rebuilt only when the playing track or playlist changes.
        /// </summary>
        Changing<int> track = new Changing<int>();
        Changing<int> playlist = new Changing<int>();

        /// <summary>
        /// Creates a fresh controller and resets every tracker with it, so values stored during an
        /// earlier activation are not compared against.
        /// </summary>
        public override void OnActivated() {
            controller = new iTunesController();
            pos.Reset(); max.Reset(); vol.Reset(); info.Reset(); playing.Reset(); track.Reset(); playlist.Reset();
        }

        /// <summary>
        /// The IDs "info", "vol", "pos", "p", "playlists" and "tracks" are the ones GetState,
        /// GetTracks and GetPlaylists target. The OnClick, OnItem and OnProgress names are the
        /// cases of OnAction.
        /// </summary>
        public override rLayout GetLayout() {
            rLayout layout = new rLayout() {
                OnLaunch = "launch", OnPause = "pause", OnResume = "resume", OnVolumeDown = "volume down", OnVolumeUp = "volume up",
                Color = "blue",
                Default = new rControl() {
                    ID = "tabs", Type = rControlType.Tabs, OnChange = "refresh",
                    Children = new rControl[] {
                        new rControl() { Type = rControlType.Tab, Text = "Player", Children = new rControl[] {
                            new rControl() { Type = rControlType.Row, Weight = 0, Children = new rControl[] {
                                new rControl() { ID = "info", Type = rControlType.Label, Text = " ", TextAlign = rTextAlign.Center }
                            } },
                            new rControl() { Type = rControlType.Row, Weight = 0, Children = new rControl[] {
                                new rControl() { ID = "vol", Text = "Volume", Type = rControlType.Slider, OnProgress = "vol_prog", ProgressMax = 100, Progress = 0 }
                            } },
                            new rControl() { Type = rControlType.Row, Weight = 0, Children = new rControl[] {
                                new rControl() { ID = "pos", Text = "Position", Type = rControlType.Slider, OnProgress = "pos_prog", ProgressMax = 100, Progress = 0 }
                            } },
                            new rControl() { Type = rControlType.Row, Children = new rControl[] {
                                new rControl() { Type = rControlType.Button, OnClick = "previous", Icon = rIcon.Rewind },
                                new rControl() { ID = "p", Type = rControlType.Button, OnClick = "play/pause", Icon = rIcon.Play },
                                new rControl() { Type = rControlType.Button, OnClick = "next", Icon = rIcon.FastForward }
                            } },
                            new rControl() { Type = rControlType.Row, Children = new rControl[] {
                                new rControl() { Type = rControlType.Button, OnClick = "rewind", Icon = rIcon.Left },
                                new rControl() { Type = rControlType.Button, OnClick = "stop", Icon = rIcon.Stop },
                                new rControl() { Type = rControlType.Button, OnClick = "fast forward", Icon = rIcon.Right }
                            } },
                            new rControl() { Type = rControlType.Row, Children = new rControl[] {
                                new rControl() { Type = rControlType.Button, OnClick = "volume down", Icon = rIcon.VolumeDown },
                                new rControl() { Type = rControlType.Button, OnClick = "volume mute", Icon = rIcon.VolumeMute },
                                new rControl() { Type = rControlType.Button, OnClick = "volume up", Icon = rIcon.VolumeUp }
                            } },
                        } },
                        new rControl() { Type = rControlType.Tab, Text = "Playlists", Children = new rControl[] {
                            new rControl() { ID = "playlists", Type = rControlType.List, OnItem = "playlist", Children = new rControl[] {
                                new rControl() { Type = rControlType.ListItem, Text = "Loading" }
                            } }
                        } },
                        new rControl() { Type = rControlType.Tab, Text = "Tracks", Children = new rControl[] {
                            new rControl() { ID = "tracks", Type = rControlType.List, OnItem = "track", Children = new rControl[] {
                                new rControl() { Type = rControlType.ListItem, Text = "Loading" }
                            } }
                        } }
                    }
                },
                Actions = new List<rAction>() { "Play/Pause", "Play Pause", "Play", "Pause", "Stop", "Volume Mute", "Next", "Previous", "Fast Forward", "Rewind", "Volume Up", "Volume Down" , "Launch", "Resume" }
            };
            return layout;
        }

        public override rLayout GetState() {
            rLayout state = new rLayout();
            state.Controls = new List<rControl>();
            try {
                // Each line calls controller.GetState again, so every field comes from a new query
                // to iTunes.
                if (info.Set(controller.GetState().Track)) state.Controls.Add(new rControl() { ID = "info", Text = info });
                if (playing.Set(controller.GetState().State == ITPlayerState.ITPlayerStatePlaying)) state.Controls.Add(new rControl() { ID = "p", Icon = playing ? rIcon.Pause : rIcon.Play });
                if (vol.Set(controller.GetState().Volume)) state.Controls.Add(new rControl() { ID = "vol", Progress = vol });
                // The single | makes max.Set run even when pos.Set already returned true. For
                // example, when the position moves from 30 to 31 while the duration stays at 240,
                // the update carries both Progress 31 and ProgressMax 240.
                if (pos.Set(controller.GetState().Position) | max.Set(controller.GetState().Duration)) state.Controls.Add(new rControl() { ID = "pos", Progress = pos, ProgressMax = max });
                // The && stops CurrentTrack from being read when no track is available, and the
                // whole track list is sent only when the track ID's Set returns true.
                if (controller.TrackAvailable && track.Set(controller.CurrentTrack.trackID)) state.Controls.Add(GetTracks());
                if (controller.PlaylistAvailable && playlist.Set(controller.CurrentPlaylist.playlistID)) state.Controls.Add(GetPlaylists());
            } catch {
                if (info.Set("[Not Running - Press here to retry]")) state.Controls.Add(new rControl() { ID = "info", Text = info });
            }
            return state;
        }

        /// <summary>
        /// Items follow controller.GetTracks' order, so a tapped item's index is the same index
        /// SetTrack uses to pick the track to play.
        /// </summary>
        rControl GetTracks() {
            List<rControl> tracks = new List<rControl>();
            foreach (IITTrack current in controller.GetTracks()) {
                bool isCurrent = controller.IsCurrentTrack(current);
                // The "> " prefix marks the track that is playing, and the second line shows the
                // artist.
                tracks.Add(new rControl() { Type = rControlType.ListItem, Text = (isCurrent ? "> " : "") + current.Name + "\n" + current.Artist });
            }
            // Only ID and Children are set, so this replaces the items of the existing "tracks"
            // list.
            return new rControl() { ID = "tracks", Children = tracks.ToArray() };
        }

        rControl GetPlaylists() {
            List<rControl> playlists = new List<rControl>();
            // This uses the same library order that controller.SetPlaylist walks, so item indexes
            // line up with the playlist chosen.
            foreach (IITPlaylist current in controller.GetPlaylists()) {
                bool isCurrent = controller.IsCurrentPlaylist(current);
                playlists.Add(new rControl() { Type = rControlType.ListItem, Text = (isCurrent ? "> " : "") + current.Name + "\nTracks: " + current.Tracks.Count });
            }
            return new rControl() { ID = "playlists", Children = playlists.ToArray() };
        }

        public override object OnAction(string action, rExtras extras) {
            // Matching is case-insensitive. Names with no case fall through to the base
            // implementation, which also runs after every handled action.
            switch (action.ToLower()) {
                case "launch": OnLaunch(); break;
                case "play/pause": case "play pause": controller.TogglePlay(); break;
                case "play": controller.Play(); break;
                case "resume": controller.Resume(); break;
                case "pause": controller.Pause(); break;
                case "stop": controller.Stop(); break;
                case "volume mute": controller.ToggleMute(); break;
                case "next": controller.Next(); break;
                case "previous": controller.Previous(); break;
                case "fast forward": controller.FastForward(); break;
                case "rewind": controller.Rewind(); break;
                // Takes the current volume from a new snapshot and passes it on with 10 added, so
                // a volume of 40 becomes SetVolume(50).
                case "volume up": controller.SetVolume(controller.GetState().Volume += 10); break;
                case "volume down": controller.SetVolume(controller.GetState().Volume -= 10); break;
                // The slider reports its "progress" value, which is passed on unchanged as the
                // volume or the player position.
                case "vol_prog": controller.SetVolume(extras.GetInt("progress")); break;
                case "pos_prog": controller.SetPosition(extras.GetInt("progress")); break;
                case "list": ChangeState(GetPlaylistDialog());  break;
                case "list_item": controller.SetPlaylistItem(extras.GetInt("item")); break;
                case "playlist": controller.SetPlaylist(extras.GetInt("item")); break;
                case "track": controller.SetTrack(extras.GetInt("item")); break;
                // Rebuilds both lists without checking the track or playlist trackers.
                case "refresh": ChangeState(GetTracks(), GetPlaylists()); break;
            }
            return base.OnAction(action, extras);
        }

        public override void OnPollStatus() {
            // Skips polling until OnActivated has created the controller.
            if (controller != null) ChangeState();
            System.Threading.Thread.Sleep(100); // Low CPU Usage
        }

        /// <summary>
        /// Has three outcomes: a popup listing the current playlist's track names, an alert when
        /// that playlist has no tracks, or an alert when no playlist is available.
        /// </summary>
        rControl GetPlaylistDialog() {
            if (controller.PlaylistAvailable) {
                string[] playlist = controller.GetPlaylist();
                if (playlist.Length > 0) {
                    rControl list = new rControl() { ID = "playlist", Type = rControlType.Popup, Title = "Current Playlist", OnItem = "list_item" };
                    List<rControl> items = new List<rControl>();
                    foreach (string item in playlist)
                        items.Add(new rControl() { Type = rControlType.ListItem, Text = item });
                    list.Children = items.ToArray();
                    return list;
                }
                return new rControl() { Type = rControlType.Alert, Text = "Playlist is empty..." };
            }
            return new rControl() { Type = rControlType.Alert, Text = "Playlist not available..." }; 
        }
    }

}

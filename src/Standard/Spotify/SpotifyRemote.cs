/*
 * Controls Spotify through SpotifyController with a single-tab remote. GetLayout fixes the
 * controls and the action list, OnAction forwards each action name to a controller call, and
 * GetState shows artist and track and picks the play or pause icon. The controller is created in
 * the constructor. OnPollStatus reads the info every half second and requests a state change only
 * when the track name changes, remembering the info it last reported. SpotifyInfo carries the
 * reported player fields and compares all of them in Equals.
 */
using System;
using System.Collections.Generic;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System.Threading;

namespace Standard.Spotify
{
    [Remote("Spotify", "Spotify basic media remote control.", "Zenvodor", "Standard.Spotify.Icon.png")]
    public class SpotifyRemote : RemoteBase
    {
        /// <summary>
        /// The default holds a percent-wrapped environment variable; launch falls back to OldPath
        /// when starting this path throws.
        /// </summary>
        [Setting("The Path to the Spotify executable.")]
        public static string ExePath = @"%appdata%\Spotify\spotify.exe";

        /// <summary>
        /// Not a setting; it is read only as the fallback in launch.
        /// </summary>
        private static string OldPath = @"%programfiles(x86)%\Spotify\spotify.exe";

        /// <summary>
        /// Creating the controller here lets every member use spotify without a null check.
        /// </summary>
        public SpotifyRemote()
        {
            spotify = new SpotifyController();
        }

        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout();
            layout.OnLaunch = "launch";
            // Pause and resume map to separate actions, so each sets the state it names rather
            // than toggling.
            layout.OnPause = "pause";
            layout.OnResume = "play";
            layout.OnVolumeDown = "volume down";
            layout.OnVolumeUp = "volume up";
            layout.Color = "green";
            // A single tab with no ID; the info text and the play button p are the controls
            // GetState updates.
            layout.Default = new rControl
            {
                Type = rControlType.Tab,
                Children = new[] { new rControl
                        {
                            Type = rControlType.Row, Children = new[] {
                                new rControl {
                                    Type = rControlType.Text, ID = "info",
                                    TextAlign = rTextAlign.Center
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
                                new rControl { Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next" },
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
            };

            // Most names are added as rAction objects and Launch as a string; OnAction lowercases
            // whatever it receives, so case does not matter.
            layout.Actions = new List<rAction>();
            layout.Actions.Add(new rAction { Name = "Play" });
            layout.Actions.Add(new rAction { Name = "Pause" });
            layout.Actions.Add(new rAction { Name = "Play/Pause" });
            layout.Actions.Add(new rAction { Name = "Play Pause" });
            layout.Actions.Add(new rAction { Name = "Volume Down" });
            layout.Actions.Add(new rAction { Name = "Volume Up" });
            layout.Actions.Add(new rAction { Name = "Volume Mute" });
            layout.Actions.Add(new rAction { Name = "Next" });
            layout.Actions.Add(new rAction { Name = "Previous" });
            layout.Actions.Add(new rAction { Name = "Stop" });
            layout.Actions.Add("Launch");
            return layout;
        }

        public override rLayout GetState()
        {
            // A null reply is replaced by an empty info, which yields [Not Playing] and the play
            // icon.
            SpotifyInfo info = spotify.GetInfo() ?? new SpotifyInfo();

            rLayout state = new rLayout();
            state.Controls = new List<rControl>();

            string name = "[Not Playing]";
            // Both artist and track must be non-empty; if only one is known the text stays [Not
            // Playing]. For example, artist A and track B give A - B.
            if (!string.IsNullOrEmpty(info.Artist) && !string.IsNullOrEmpty(info.Track))
            {
                name = info.Artist + " - " + info.Track;
            }
            state.Controls.Add(new rControl
            {
                ID = "info",
                Text = name
            });
            state.Controls.Add(new rControl
            {
                ID = "p",
                Icon = (info.IsPlaying ? rIcon.Pause : rIcon.Play)
            });
            return state;
        }

        /// <summary>
        /// Lowercases the name, so Play/Pause and play/pause reach the same case; unknown names do
        /// nothing, and the result is always null.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    // Any exception from starting the configured path leads to one attempt with
                    // OldPath; an exception there leaves OnAction.
                    try
                    {
                        TaskActions.Start(ExePath);
                    }
                    catch
                    {
                        TaskActions.Start(OldPath);
                    }
                    break;
                case "play":
                    spotify.Play();
                    break;
                case "pause":
                    spotify.Pause();
                    break;
                case "play pause":
                case "play/pause":
                    spotify.PlayPause();
                    break;
                case "volume down":
                    spotify.VolumeDown();
                    break;
                case "volume up":
                    spotify.VolumeUp();
                    break;
                case "volume mute":
                    spotify.Mute();
                    break;
                case "next":
                    spotify.Next();
                    break;
                case "previous":
                    spotify.Previous();
                    break;
                case "stop":
                    spotify.Stop();
                    break;
            }
            return null;
        }

        public override void OnPollStatus()
        {
            // A null info is skipped and leaves lastInfo as it was.
            var info = spotify.GetInfo();
            if (info != null)
            {
                // if the track is different, send a new state.
                if (lastInfo == null || info.Track != lastInfo.Track)
                {
                    ChangeState();
                    // lastInfo changes only on a track change, so play, pause or volume changes
                    // alone do not cause a state change here; GetState still reads fresh info
                    // whenever it is called.
                    lastInfo = info;
                }
            }
            Thread.Sleep(500);
        }

        private SpotifyController spotify;
        /// <summary>
        /// Info from the last poll that caused a state change; null until the first non-null info
        /// arrives.
        /// </summary>
        private SpotifyInfo lastInfo;
    }

    /// <summary>
    /// A snapshot of player fields: GetState reads Artist, Track and IsPlaying, and OnPollStatus
    /// compares only Track.
    /// </summary>
    public class SpotifyInfo
    {
        public string Artist { get; set; }
        public string Track { get; set; }
        public bool IsPlaying { get; set; }
        public int Volume { get; set; }
        public int Position { get; set; }
        public bool Shuffle { get; set; }
        public bool Repeat { get; set; }
        public string Album { get; set; }

        /// <summary>
        /// Equal when all eight fields match. For any other object, including null, it falls back
        /// to reference equality, which is false in those cases.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is SpotifyInfo)
            {
                var cmp = (SpotifyInfo)obj;
                return cmp.Track == Track
                    && cmp.Artist == Artist
                    && cmp.IsPlaying == IsPlaying
                    && cmp.Shuffle == Shuffle
                    && cmp.Repeat == Repeat
                    && cmp.Position == Position
                    && cmp.Volume == Volume
                    && cmp.Album == Album;
            }
            return base.Equals(obj);
        }
    }
}

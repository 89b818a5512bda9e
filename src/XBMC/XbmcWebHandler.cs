/*
 * Keeps the connection to XBMC, turns remote actions into controller calls, and reports the
 * player's state as partial control updates keyed by layout IDs. OnActivated must run first, since
 * it is the only place the controller is created; until then every method does nothing except
 * launch. OnPollStatus and OnAction set flags that GetState reads. The position and volume flags
 * hold back server updates while a slider is dragged, and the playlist flag makes the next state
 * include the popup once.
 */
using System;
using System.Collections.Generic;

namespace XBMC
{
    internal class XbmcWebHandler
    {
        /// <summary>
        /// Null until OnActivated; every method checks it and its IsConnected before use.
        /// </summary>
        private RemoteServer.Remotes.XBMC.XBMCController xc;
        
        private TimeSpan seekTime;
        /// <summary>
        /// True between pos_start and pos_stop. During that time GetState stops sending "pos", so
        /// the client's drag is not overwritten, and shows seekTime in "tim" instead.
        /// </summary>
        private bool changingPos;
        private bool changingVol;

        public RemoteServer.Extensibility.rLayout GetState()
        {
            RemoteServer.Extensibility.rLayout layout = null;
            if (xc != null && xc.IsConnected)
            {
                layout = new RemoteServer.Extensibility.rLayout
                {
                    Controls = new List<RemoteServer.Extensibility.rControl>{
                        new RemoteServer.Extensibility.rControl
                        {
                            ID = "tit",
                            Text = xc.CurrentPlaying
                        }
                    }
                };

                if (!changingPos)
                {
                    layout.Controls.Add(new RemoteServer.Extensibility.rControl
                    {
                        ID = "tim",
                        Text = xc.Position + " / " + xc.Duration
                    });
                    // The casts truncate fractions: a duration of 95.7 s gives ProgressMax 95.
                    layout.Controls.Add(new RemoteServer.Extensibility.rControl
                    {
                        ID = "pos",
                        ProgressMax = (int)xc.Duration.TotalSeconds,
                        Progress = (int)xc.Position.TotalSeconds
                    });
                }
                else
                {
                    layout.Controls.Add(new RemoteServer.Extensibility.rControl
                    {
                        ID = "tim",
                        Text = seekTime.ToString() + "/" + xc.Duration.ToString()
                    });
                }

                if (!changingVol)
                {
                    layout.Controls.Add(new RemoteServer.Extensibility.rControl
                    {
                        ID = "vol",
                        Progress = xc.Volume
                    });
                }

                // "playlist" asks for the playlist dialog once, with the next state.
                if (!playlistShown)
                {
                    playlistShown = true;
                    var items = new List<RemoteServer.Extensibility.rControl>();
                    // A null playlist yields a popup with no items.
                    foreach (XbmcJson.PlaylistItem item in xc.Playlist ?? new XbmcJson.PlaylistItem[0])
                    {
                        items.Add(new RemoteServer.Extensibility.rControl { Type = RemoteServer.Extensibility.rControlType.ListItem, Text = item.Label });
                    }
                    layout.Controls.Add(new RemoteServer.Extensibility.rControl
                    {
                        ID = "playlist",
                        Type = RemoteServer.Extensibility.rControlType.Popup,
                        Title = "Playlist",
                        Children = items.ToArray()
                    });
                }
            }

            return layout;
        }

        /// <summary>
        /// Carries out an action of the XBMC (Web) layout; the Actions list's title-cased names
        /// are the same actions. Slider values come in the "progress" extra, in seconds for the
        /// position.
        /// </summary>
        public void OnAction(string action, RemoteServer.Extensibility.rExtras extras)
        {
            if (action == "launch" || action == "Launch")
            {
                RemoteServer.Extensibility.Actions.TaskActions.Start(RemoteServer.Remotes.XBMC.XbmcBase.ExePath);
            }
            if (xc == null || !xc.IsConnected)
            {
                return;
            }
            // A missing progress extra reads as 0, so pos_stop or vol_stop without one seeks to
            // the start or sets the volume to 0.
            int progress = extras.GetInt("progress", 0);
            switch (action.ToLower())
            {
                case "play":
                    // PlayPause toggles, so play and pause consult the polled playing flag to
                    // avoid flipping the wrong way. Right after activation the flag is false, so
                    // pause does nothing until a poll sees the position move.
                    if (!playing)
                        xc.PlayPause();
                    break;
                case "pause":
                    if (playing)
                        xc.PlayPause();
                    break;
                case "play/pause":
                case "play pause":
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
                case "volume up":
                    xc.VolumeUp();
                    break;
                case "volume down":
                    xc.VolumeDown();
                    break;
                case "volume mute":
                    xc.Mute();
                    break;
                case "up":
                case "down":
                case "left":
                case "right":
                case "select":
                case "back":
                    // Builds the key name from the action: "select" becomes "Select" and "back"
                    // becomes "Back".
                    xc.Key(char.ToUpper(action[0]) + action.Substring(1).ToLower());
                    break;
                case "playlist":
                    playlistShown = false;
                    break;
                case "pos_start":
                    changingPos = true;
                    // Seeds the seek time with the current position so "tim" shows a real value
                    // before the first pos_prog arrives.
                    seekTime = xc.Position;
                    break;
                case "pos_prog":
                    seekTime = TimeSpan.FromSeconds(progress);
                    break;
                case "pos_stop":
                    xc.Position = TimeSpan.FromSeconds(progress);
                    changingPos = false;
                    break;
                case "vol_start":
                    changingVol = true;
                    break;
                case "vol_stop":
                    xc.Volume = progress;
                    changingVol = false;
                    break;
            }
        }

        public void OnActivated()
        {
            try
            {
                // Any exception from creating or querying the controller is replaced by a generic
                // one, so callers see only the connection message.
                xc = new RemoteServer.Remotes.XBMC.XBMCController();
                if (xc.IsConnected)
                {
                    this.version = xc.GetVersion();
                }
            }
            catch
            {
                throw new Exception("Unable to connect to XBMC");
            }
        }

        public bool IsConnected()
        {
            return xc != null && xc.IsConnected;
        }

        double time;
        /// <summary>
        /// Starts true so that no popup is sent until the client asks for it with the playlist
        /// action.
        /// </summary>
        private bool playlistShown = true;
        int version;
        bool playing;
        
        public void OnPollStatus()
        {
            if (xc != null && xc.IsConnected)
            {
                // Playing means the position moved since the previous poll. With the one-second
                // poll, 12000 ms followed by 13000 ms reads as playing, while an unchanged 12000
                // ms reads as paused or stopped.
                if (time != xc.Position.TotalMilliseconds)
                {
                    playing = true;
                }
                else
                {
                    playing = false;
                }

                time = xc.Position.TotalMilliseconds;
            }
        }
    }
}

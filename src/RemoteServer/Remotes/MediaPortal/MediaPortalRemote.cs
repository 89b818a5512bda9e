/*
 * Drives MediaPortal from the remote client by turning command strings into configured keystrokes,
 * and also launches the program and runs a volume slider. GetLayout builds a grid with a slider on
 * top and binds launch, pause/resume and volume keys, while GetState reports the slider position
 * alone. OnAction lowercases each incoming command and then does one of three things: it starts
 * ExePath, sends one KeySeq setting through KeyboardActions.KeyStroke, or hands slider events to
 * OnVolumeChange. The slider never sets an absolute volume. Each progress event above or below the
 * midpoint sends one volume-up or volume-down keystroke, and releasing the slider triggers a state
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.MediaPortal
{
  /// <summary>
  /// Provides a simple remote for MediaPortal.
  /// </summary>
  [Remote("Media Portal", Description = "Media Portal remote", Author = "Zenvodor", Icon= "Standard.MediaPortal.Icon.png")]
  public class MediaPortalRemote : RemoteBase
  {
    #region Settings
    /// <summary>
    /// Gets the executable location.
    /// </summary>
    [Setting("The Path to MediaPortal executable.", IsOptional=false)]
    public static string ExePath = "";

    /// <summary>
    /// Gets the key to toggle fullscreen
    /// </summary>
    [Setting("Key Toggle Fullscreen", IsOptional=false)]
    public static KeySeq KeyFullscreen = "";
    
    /// <summary>
    /// Gets the key to move up.
    /// </summary>
    [Setting("Key Up", IsOptional=false)]
    public static KeySeq KeyUp = "";

    /// <summary>
    /// Gets the key to move down.
    /// </summary>
    [Setting("Key Down", IsOptional=false)]
    public static KeySeq KeyDown = "";

    /// <summary>
    /// Gets the key to move left.
    /// </summary>
    [Setting("Key Left", IsOptional=false)]
    public static KeySeq KeyLeft = "";

    /// <summary>
    /// Gets the key to move right.
    /// </summary>
    [Setting("Key Right", IsOptional=false)]
    public static KeySeq KeyRight = "";

    /// <summary>
    /// Gets the key to select.
    /// </summary>
    [Setting("Key Select", IsOptional=false)]
    public static KeySeq KeySelect = "";

    /// <summary>
    /// Gets the key to cancel.
    /// </summary>
    [Setting("Key Back", IsOptional=false)]
    public static KeySeq KeyBack = "";

    /// <summary>
    /// Gets the key to goto next track/page.
    /// </summary>
    [Setting("Key Next", IsOptional=false)]
    public static KeySeq KeyNext = "";

    /// <summary>
    /// Gets the key to goto previous track/page.
    /// </summary>
    [Setting("Key Previous", IsOptional=false)]
    public static KeySeq KeyPrevious = "";



    /// <summary>
    /// Gets the key for toggling play/pause.
    /// </summary>
    [Setting("Key Play/Pause", IsOptional=false)]
    public static KeySeq KeyPlayPause = "";

    /// <summary>
    /// Gets the key for stopping playback.
    /// </summary>
    [Setting("Key Stop", IsOptional=false)]
    public static KeySeq KeyStop = "";

    /// <summary>
    /// Gets the key for fast forwarding playback.
    /// </summary>
    [Setting("Key Fast Forward", IsOptional=false)]
    public static KeySeq KeyFastForward = "";

    /// <summary>
    /// Gets the key for rewinding playback.
    /// </summary>
    [Setting("Key Remind", IsOptional=false)]
    public static KeySeq KeyRewind = "";



    /// <summary>
    /// Gets the key to bring up the start menu.
    /// </summary>
    [Setting("Key Home Screen", IsOptional=false)]
    public static KeySeq KeyHome = "";

    /// <summary>
    /// Gets the key to bring up detailed info.
    /// </summary>
    [Setting("Key Info", IsOptional=false)]
    public static KeySeq KeyInfo = "";



    /// <summary>
    /// Gets the key for pressing volume up.
    /// </summary>
    [Setting("Key Volume Up", IsOptional = false)]
    public static KeySeq KeyVUp = "";

    /// <summary>
    /// Gets the key for pressing volume down.
    /// </summary>
    [Setting("Key Volume Down", IsOptional = false)]
    public static KeySeq KeyVDown = "";

    /// <summary>
    /// Gets the key for taking a screenshot.
    /// </summary>
    [Setting("Key Screenshot", IsOptional = false)]
    public static KeySeq KeyScreenshot = "";


    

    #endregion

    #region remote


    /// <summary>
    /// Gets the layout for this server.
    /// </summary>
    public override rLayout GetLayout()
    {
        var layout = new rLayout();



        // Launching the remote runs the "launch" case, which starts ExePath. Pause and resume both
        // map to "play/pause", so either event sends the same toggle key.
        layout.OnLaunch = "launch";
        layout.OnPause = "play/pause";
        layout.OnResume = "play/pause";
        // Hardware volume keys reuse the volume commands, so they send KeyVUp or KeyVDown.
        layout.OnVolumeDown = "volume down";
        layout.OnVolumeUp = "volume up";
        
        // Below the slider, five rows of three buttons form a navigation pad: stop/up/play-pause,
        // left/select/right, previous/down/next, rewind/back/fast forward, and
        // home/info/fullscreen.
        layout.Default = new rControl() { Type = rControlType.Grid,
            Children = new rControl[]
            { 
                new rControl() 
                { 
                    // The slider starts at 50 of 100, the same midpoint OnVolumeChange treats as
                    // neutral. Its start, progress and stop events arrive as vol_start, vol_prog
                    // and vol_stop.
                    Type = rControlType.Row, Weight= 0,
                        Children= new rControl[]
                        {
                            new rControl() { ID="vol", Type = rControlType.Slider, Text="Volume", Progress = 50, ProgressMax = 100, OnStart="vol_start", OnProgress="vol_prog", OnStop="vol_stop"}
                        }
                },
                
                new rControl() { Type=rControlType.Row, Children = new rControl[]
                    {
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Stop, OnClick = "stop"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Up, OnClick = "up"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.PlayPause, OnClick = "play/pause"}
                    }
                },
                
                new rControl() { Type=rControlType.Row, Children = new rControl[]
                    {
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Left, OnClick="left"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Select, OnClick="select"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Right, OnClick="right"}
                    }
                },
                
                new rControl() { Type=rControlType.Row, Children=new rControl[]
                    {
                        new rControl() { Type=rControlType.Button, Icon= rIcon.Previous, OnClick = "previous"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Down, OnClick = "down"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Next, OnClick = "next"}
                    }
                },

                new rControl() { Type=rControlType.Row, Children= new rControl[]
                    {
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Rewind, OnClick = "rewind"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.Back, OnClick = "back"},
                        new rControl() { Type=rControlType.Button, Icon = rIcon.FastForward, OnClick = "fast forward"}
                    }
                },
                
                new rControl() { Type=rControlType.Row, Children= new rControl[]
                    {
                        new rControl() { Type=rControlType.Button, Icon=rIcon.Home, OnClick="home"},
                        new rControl() { Type=rControlType.Button, Text = "Info", OnClick="info"},
                        new rControl() { Type=rControlType.Button, Icon=rIcon.Fullscreen, OnClick="fullscreen"}
                    }
                }
            }
        };

        // These names match the switch labels after lowercasing: "Fast Forward" becomes "fast
        // forward". Both "Play/Pause" and "Play Pause" are listed and share one case, and the
        // slider event names are not listed.
        layout.Actions = new List<rAction>();
        layout.Actions.Add("Stop");
        layout.Actions.Add("Up");
        layout.Actions.Add("Play/Pause");
        layout.Actions.Add("Play Pause");
        layout.Actions.Add("Left");
        layout.Actions.Add("Select");
        layout.Actions.Add("Right");
        layout.Actions.Add("Previous");
        layout.Actions.Add("Down");
        layout.Actions.Add("Next");
        layout.Actions.Add("Rewind");
        layout.Actions.Add("Fast Forward");
        layout.Actions.Add("Back");
        layout.Actions.Add("Launch");
        layout.Actions.Add("Volume Up");
        layout.Actions.Add("Volume Down");
        layout.Actions.Add("Home");
        layout.Actions.Add("Fullscreen");
        layout.Actions.Add("Screenshot");

        return layout;
    }

    /// <summary>
    /// Gets the state for this remote.
    /// </summary>
    public override rLayout GetState()
    {
        // Only the slider is reported. Its ID "vol" matches the layout control, and its progress
        // is back at 50, the point where OnVolumeChange sends no keystroke.
        var state = new rLayout();
        state.Controls = new List<rControl>();
        state.Controls.Add(new rControl() { ID = "vol", Progress=50});
        return state;
    }

    #endregion

    #region handlers
    /// <summary>
    /// Fires when an action was performed on this remote.
    /// </summary>
    public override object OnAction(string action, rExtras extras)
    {
        // ToLower makes matching case-insensitive, and a null action throws. Unknown strings fall
        // through with no effect, and null is returned.
        switch (action.ToLower())
        {
            case "launch":
                // Starts whatever path is stored in the ExePath setting.
                TaskActions.Start(ExePath);
                break;

            case "fullscreen":
                KeyboardActions.KeyStroke(KeyFullscreen);
                break;

            case "up":
                KeyboardActions.KeyStroke(KeyUp);
                break;

            case "down":
                KeyboardActions.KeyStroke(KeyDown);
                break;

            case "left":
                KeyboardActions.KeyStroke(KeyLeft);
                break;

            case "right":
                KeyboardActions.KeyStroke(KeyRight);
                break;

            case "back":
                KeyboardActions.KeyStroke(KeyBack);
                break;

            case "select":
                KeyboardActions.KeyStroke(KeySelect);
                break;

            case "play pause":
            case "play/pause":
                KeyboardActions.KeyStroke(KeyPlayPause);
                break;

            case "stop":
                KeyboardActions.KeyStroke(KeyStop);
                break;

            case "fast forward":
                KeyboardActions.KeyStroke(KeyFastForward);
                break;

            case "rewind":
                KeyboardActions.KeyStroke(KeyRewind);
                break;

            case "next":
                KeyboardActions.KeyStroke(KeyNext);
                break;

            case "previous":
                KeyboardActions.KeyStroke(KeyPrevious);
                break;

            case "home":
                KeyboardActions.KeyStroke(KeyHome);
                break;

            case "info":
                KeyboardActions.KeyStroke(KeyInfo);
                break;

            case "volume up":
                KeyboardActions.KeyStroke(KeyVUp);
                break;

            case "volume down":
                KeyboardActions.KeyStroke(KeyVDown);
                break;

            case "screenshot":
                KeyboardActions.KeyStroke(KeyScreenshot);
                break;

            // All three slider events go to OnVolumeChange with the original action string, not
            // the lowercased one.
            case "vol_start":
            case "vol_stop":
            case "vol_prog":
                OnVolumeChange(action, extras);
                break;
        }

        return null;
    }

    /// <summary>
    /// Handles the slider events. vol_prog sends one volume keystroke per event, based on which
    /// side of 50 the reported progress lies. vol_stop calls ChangeState, and vol_start has no case
    /// here, so it does nothing.
    /// </summary>
    private void OnVolumeChange(string action, rExtras extras)
    {
        // Lowercased again because OnAction passes the raw action string.
        switch (action.ToLower())
        {
            case "vol_prog":
                {
                    // A missing "progress" extra reads as 0 and so counts as a volume-down step.
                    int value = extras.GetInt("progress", 0);
                    // Progress 73 sends one KeyVUp, 20 sends one KeyVDown, and exactly 50 sends
                    // nothing. Distance from 50 does not matter, so 51 and 100 each give a single
                    // step.
                    if (value > 50)
                        KeyboardActions.KeyStroke(KeyVUp);
                    else if (value < 50)
                        KeyboardActions.KeyStroke(KeyVDown);
                    break;
                }
            case "vol_stop":
                {
                    // Calls ChangeState with no arguments when the slider is released. GetState
                    // above reports the slider at 50, the neutral position.
                    ChangeState();
                    break;
                }
        }
        
    }
    #endregion
  }
}

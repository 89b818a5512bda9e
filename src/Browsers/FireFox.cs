/*
 * Exposes a Firefox remote: GetLayout returns a red-coloured grid of fifteen buttons and a list of
 * named actions, and OnAction maps each action string to one keyboard shortcut. Incoming names are
 * lowercased before matching, so the capitalised action list and the lowercase button OnClick
 * values reach the same branches. Launch starts the configured program and returns at once. Every
 * other action can first switch to the Firefox window when SwitchTo is set. All configuration
 * lives in static fields shared by every instance.
 */
using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Browsers {
  [Remote("Firefox", "Mozilla Firefox browser remote.", "Zenvodor", "Standard.Browsers.firefox.png")]
  public class FireFox : RemoteBase {
    /// <summary>
    /// Passed to TaskActions.Start by the launch action; it is empty unless the Launch Path setting
    /// fills it in.
    /// </summary>
    [Setting("Launch Path")]
    public static string Path = "";
    /// <summary>
    /// Fixed shortcut strings converted implicitly to KeySeq, with one per action case in OnAction.
    /// </summary>
    public static KeySeq KeyScrollUp = "ctrl+shift+up";
    public static KeySeq KeyScrollDown = "ctrl+shift+down";
    public static KeySeq KeyRefresh = "f5";
    public static KeySeq KeyBack = "alt+left";
    public static KeySeq KeyFor = "alt+right";
    public static KeySeq KeyZNormal = "ctrl+0";
    public static KeySeq KeyHome = "alt+home";
    public static KeySeq KeySearch = "ctrl+k";
    public static KeySeq KeyZIn = "ctrl+plus";
    public static KeySeq KeyZOut = "ctrl+minus";
    public static KeySeq KeyPrevTab = "ctrl+shift+tab";
    public static KeySeq KeyNextTab = "ctrl+tab";
    public static KeySeq KeyNewTab = "ctrl+t";
    public static KeySeq KeyAdd = "ctrl+l";
    public static KeySeq KeyCloseTab = "ctrl+f4";
    /// <summary>
    /// Off by default; when on, each non-launch action first switches to the window named
    /// "firefox".
    /// </summary>
    [Setting("Switch to")]
    public static bool SwitchTo = false;

    /// <summary>
    /// Returns a newly built layout each time, so no state carries over between calls.
    /// </summary>
    public override rLayout GetLayout() {
      rLayout layout = new rLayout();

      // These three hooks reuse the same action strings as the buttons. Pressing volume down
      // scrolls down, because OnAction receives "scroll down" exactly as if that button had been
      // tapped.
      layout.OnLaunch = "launch";
      layout.OnVolumeDown = "scroll down";
      layout.OnVolumeUp = "scroll up";
      // Colour handed to the host with the layout; the Chrome remote leaves this unset.
      layout.Color = "red";

      // Five columns of three buttons in a single row, with mostly opposite actions at the top and
      // bottom of a column. Every OnClick value must equal a lowercase switch case in OnAction, or
      // the click silently does nothing.
      layout.Default = new rControl() {
        Type = rControlType.Row,
        Children = new rControl[] {
          new rControl() {
            Type = rControlType.Column,
            Children = new rControl[] {
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Back,
                OnClick = "back"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.CloseTab,
                OnClick = "close tab"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Forward,
                OnClick = "forward"
              }
            }
          },
          new rControl() {
            Type = rControlType.Column,
            Children = new rControl[] {
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.NextTab,
                OnClick = "next tab"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.NewTab,
                OnClick = "new tab"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.PreviousTab,
                OnClick = "previous tab"
              }
            }
          },
          new rControl() {
            Type = rControlType.Column,
            Children = new rControl[] {
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.WebAddress,
                OnClick = "address"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Home,
                OnClick = "home"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Search,
                OnClick = "search"
              }
            }
          },
          new rControl() {
            Type = rControlType.Column,
            Children = new rControl[] {
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.ZoomOut,
                OnClick = "zoom out"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.ZoomNormal,
                OnClick = "zoom normal"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.ZoomIn,
                OnClick = "zoom in"
              }
            }
          },
          new rControl() {
            Type = rControlType.Column,
            Children = new rControl[] {
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Down,
                OnClick = "scroll down"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Refresh,
                OnClick = "refresh"
              },
              new rControl() {
                Type = rControlType.Button,
                Icon = rIcon.Up,
                OnClick = "scroll up"
              }
            }
          }
        }
      };

      // Action names the host can list, converted from string to rAction. OnAction lowercases
      // them, so "Previous Tab" matches the case "previous tab".
      layout.Actions = new List<rAction>();
      layout.Actions.Add("Back");
      layout.Actions.Add("Close Tab");
      layout.Actions.Add("Forward");
      layout.Actions.Add("Next Tab");
      layout.Actions.Add("Previous Tab");
      layout.Actions.Add("New Tab");
      layout.Actions.Add("Address");
      layout.Actions.Add("Home");
      layout.Actions.Add("Search");
      layout.Actions.Add("Zoom In");
      layout.Actions.Add("Zoom Out");
      layout.Actions.Add("Zoom Normal");
      layout.Actions.Add("Scroll Down");
      layout.Actions.Add("Scroll Up");
      layout.Actions.Add("Refresh");
      layout.Actions.Add("Launch");

      return layout;
    }

    /// <summary>
    /// Throws on a null action at ToLower. Otherwise the result is null whether or not the name
    /// matched.
    /// </summary>
    public override object OnAction(string action, rExtras extras) {
      // Handled ahead of the window switch: launching starts Path and skips every keystroke below.
      if(action.ToLower() == "launch") {
        TaskActions.Start(Path);
        return null;
      }

      // Runs before the switch statement so the shortcut is typed into Firefox rather than the
      // window that had focus.
      if(SwitchTo) {
        TaskActions.SwitchToWait("firefox");
      }

      // Unrecognised names, such as an empty string, match no case and send nothing.
      switch(action.ToLower()) {
        case "back":
          KeyboardActions.KeyStroke(KeyBack);
          break;
        case "forward":
          KeyboardActions.KeyStroke(KeyFor);
          break;
        case "close tab":
          KeyboardActions.KeyStroke(KeyCloseTab);
          break;
        case "new tab":
          KeyboardActions.KeyStroke(KeyNewTab);
          break;
        case "next tab":
          KeyboardActions.KeyStroke(KeyNextTab);
          break;
        case "previous tab":
          KeyboardActions.KeyStroke(KeyPrevTab);
          break;
        // The address shortcut must go out before "@keyboard" runs on the host, so that the
        // address bar already has focus.
        case "address":
          KeyboardActions.KeyStroke(KeyAdd);
          base.Host.RunAction(this, "@keyboard");
          break;
        case "home":
          KeyboardActions.KeyStroke(KeyHome);
          break;
        // Search follows the same order as address: the shortcut first, then the host's
        // "@keyboard" action.
        case "search":
          KeyboardActions.KeyStroke(KeySearch);
          base.Host.RunAction(this, "@keyboard");
          break;
        case "zoom out":
          KeyboardActions.KeyStroke(KeyZOut);
          break;
        case "zoom normal":
          KeyboardActions.KeyStroke(KeyZNormal);
          break;
        case "zoom in":
          KeyboardActions.KeyStroke(KeyZIn);
          break;
        case "refresh":
          KeyboardActions.KeyStroke(KeyRefresh);
          break;
        case "scroll up":
          KeyboardActions.KeyStroke(KeyScrollUp);
          break;
        case "scroll down":
          KeyboardActions.KeyStroke(KeyScrollDown);
          break;
      }

      // Null is returned for every action.
      return null;
    }
  }
}

/*
 * Exposes a Chrome remote to the remote server: GetLayout describes a grid of buttons plus a list
 * of named actions, and OnAction turns each action name into one keyboard shortcut sent to the
 * desktop. Buttons and named actions both reach OnAction as strings, which it lowercases, so
 * "Close Tab" from the action list and "close tab" from a button take the same branch. The static
 * fields hold the launch path, one shortcut per action and whether to switch to the browser window
 * first, and every instance shares them.
 */
using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Browsers {
  [Remote("Chrome", "Google Chrome browser remote.", "Zenvodor", "Standard.Browsers.chrome.png")]
  public class Chrome : RemoteBase {
    /// <summary>
    /// Program path passed to TaskActions.Start by the launch action; it stays empty until the
    /// Launch Path setting supplies one.
    /// </summary>
    [Setting("Launch Path")]
    public static string Path = "";
    /// <summary>
    /// Shortcuts are plus-joined key names converted implicitly from string to KeySeq; each switch
    /// case in OnAction sends exactly one of them.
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
    /// When true, OnAction switches to the Chrome window before each non-launch action; it defaults
    /// to false, so keys go to whichever window already has focus.
    /// </summary>
    [Setting("Switch to")]
    public static bool SwitchTo = false;

    /// <summary>
    /// Builds a new layout object on every call; nothing is cached, so changes here apply the next
    /// time the host asks for the layout.
    /// </summary>
    public override rLayout GetLayout() {
      rLayout layout = new rLayout();

      // Launch and volume events map to the same lowercase strings OnAction matches, so the volume
      // keys scroll the page instead of changing volume.
      layout.OnLaunch = "launch";
      layout.OnVolumeDown = "scroll down";
      layout.OnVolumeUp = "scroll up";

      // One row of five columns, each stacking three buttons. Four columns put opposite actions at
      // their ends with a related one in the middle (back/close tab/forward, next/new/previous
      // tab, zoom out/normal/in, scroll down/refresh/up). Each OnClick must already be lowercase
      // and match a switch case, because OnAction lowercases only its input.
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

      // Named actions offered to the host, converted implicitly from string to rAction. Their
      // capitals do no harm: "Zoom In" is lowercased to "zoom in" before matching.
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
    /// A null action throws at the first ToLower call; any other string is handled or ignored.
    /// </summary>
    public override object OnAction(string action, rExtras extras) {
      // Launch is checked before the window switch and returns early: it only starts Path and
      // sends no shortcut.
      if(action.ToLower() == "launch") {
        TaskActions.Start(Path);
        return null;
      }

      // The switch comes first so the shortcut below lands in the browser rather than in the
      // previously focused window.
      if(SwitchTo) {
        TaskActions.SwitchToWait("chrome");
      }

      // Any name without a case here, including an empty string, falls through and does nothing.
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
        // Ctrl+L puts focus in the address bar before the host runs its "@keyboard" action, so the
        // two calls must stay in this order.
        case "address":
          KeyboardActions.KeyStroke(KeyAdd);
          base.Host.RunAction(this, "@keyboard");
          break;
        case "home":
          KeyboardActions.KeyStroke(KeyHome);
          break;
        // Same two-step order as address: the search shortcut goes out first, then "@keyboard"
        // runs.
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
      // Every path returns null; the result carries nothing.
      return null;
    }
  }
}

/*
 * Exposes an Internet Explorer remote with the same fifteen-button layout and action names as the
 * other browser remotes, coloured blue. Unlike those remotes, every shortcut here is a Setting
 * with an empty default, so the keys sent depend entirely on what the settings supply. OnAction
 * lowercases the incoming name, starts Path for launch, optionally switches windows first, and
 * then sends the one shortcut that matches. All fields are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Browsers {
  [Remote("Internet Explorer", "Internet Explorer browser remote.", "Zenvodor", "Standard.Browsers.ie.png")]
  public class IE : RemoteBase {
    /// <summary>
    /// Passed to TaskActions.Start when the launch action arrives; it is empty until configured.
    /// </summary>
    [Setting("Launch Path")]
    public static string Path = "";
    /// <summary>
    /// Each shortcut defaults to an empty string converted to KeySeq. Until its setting is filled
    /// in, the matching switch case passes that empty sequence to KeyStroke.
    /// </summary>
    [Setting("Key Scroll up")]
    public static KeySeq KeyScrollUp = "";
    [Setting("Key Scroll down")]
    public static KeySeq KeyScrollDown = "";
    [Setting("Key Refresh")]
    public static KeySeq KeyRefresh = "";
    [Setting("Key Back")]
    public static KeySeq KeyBack = "";
    /// <summary>
    /// Used by the "forward" case; the short field name is kept as it is in the other browser
    /// remotes.
    /// </summary>
    [Setting("Key Forward")]
    public static KeySeq KeyFor = "";
    [Setting("Key Zoom Normal")]
    public static KeySeq KeyZNormal = "";
    [Setting("Key Home")]
    public static KeySeq KeyHome = "";
    [Setting("Key Search")]
    public static KeySeq KeySearch = "";
    [Setting("Key Zoom In")]
    public static KeySeq KeyZIn = "";
    [Setting("Key Zoom Out")]
    public static KeySeq KeyZOut = "";
    [Setting("Key Previous Tab")]
    public static KeySeq KeyPrevTab = "";
    [Setting("Key Next Tab")]
    public static KeySeq KeyNextTab = "";
    [Setting("Key New Tab")]
    public static KeySeq KeyNewTab = "";
    [Setting("Key Address")]
    public static KeySeq KeyAdd = "";
    [Setting("Key Close Tab")]
    public static KeySeq KeyCloseTab = "";
    /// <summary>
    /// When true, each non-launch action first calls SwitchToWait with the "IEFrame" and null
    /// arguments.
    /// </summary>
    [Setting("Switch to")]
    public static bool SwitchTo = false;

    /// <summary>
    /// Rebuilds the layout on every call, with nothing cached between calls.
    /// </summary>
    public override rLayout GetLayout() {
      rLayout layout = new rLayout();

      // Launch and volume events reuse the button action strings, so volume up arrives at OnAction
      // as "scroll up".
      layout.OnLaunch = "launch";
      layout.OnVolumeDown = "scroll down";
      layout.OnVolumeUp = "scroll up";
      // Colour passed to the host with this layout.
      layout.Color = "blue";

      // One row of five three-button columns. Each OnClick is a lowercase string that must match a
      // case in OnAction, since only the incoming action is lowercased there.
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

      // Names listed to the host, converted implicitly to rAction. "Close Tab", for example,
      // lowercases to "close tab" and matches that case.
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
    /// A null action throws at ToLower. Any other value returns null, whether or not a case
    /// matched.
    /// </summary>
    public override object OnAction(string action, rExtras extras) {
      // Launch returns before the window switch and sends no shortcut.
      if(action.ToLower() == "launch") {
        TaskActions.Start(Path);
        return null;
      }

      if(SwitchTo) {
        // Unlike the other browser remotes, this calls the two-argument overload with "IEFrame"
        // and null. It runs before the switch so the shortcut reaches that window.
        TaskActions.SwitchToWait("IEFrame", null);
      }

      // Names with no case here, including an empty string, do nothing.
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
        // The address shortcut runs before "@keyboard"; with KeyAdd still empty, only the host
        // action has any effect.
        case "address":
          KeyboardActions.KeyStroke(KeyAdd);
          base.Host.RunAction(this, "@keyboard");
          break;
        case "home":
          KeyboardActions.KeyStroke(KeyHome);
          break;
        // Search uses the same two steps in the same order as address: shortcut, then "@keyboard".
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

      // Every action ends here with null.
      return null;
    }
  }
}

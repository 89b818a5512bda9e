using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Browsers {
  /// <summary>
  /// Registers the class as a remote with a display name, a description and an icon image name.
  /// </summary>
  [Remote("Chrome", "Google Chrome browser remote.", "Zenvodor", "Standard.Browsers.chrome.png")]
  public class Chrome : RemoteBase {
    /// <summary>
    /// Exposed in the remote's settings under this label.
    /// </summary>
    [Setting("Launch Path")]
    public static string Path;
    public static KeySeq KeyScrollUp;
    public static KeySeq KeyScrollDown;
    public static KeySeq KeyRefresh;
    public static KeySeq KeyBack;
    public static KeySeq KeyFor;
    public static KeySeq KeyZNormal;
    public static KeySeq KeyHome;
    public static KeySeq KeySearch;
    public static KeySeq KeyZIn;
    public static KeySeq KeyZOut;
    public static KeySeq KeyPrevTab;
    public static KeySeq KeyNextTab;
    public static KeySeq KeyNewTab;
    public static KeySeq KeyAdd;
    public static KeySeq KeyCloseTab;
    /// <summary>
    /// Off by default, so keystrokes go to whichever window has focus unless the user turns this
    /// on.
    /// </summary>
    [Setting("Switch to")]
    public static bool SwitchTo = false;

    public override rLayout GetLayout() {
      rLayout ret = new rLayout();

      // The remote's volume keys are routed to scrolling, so a page can be scrolled without
      // touching the grid.
      ret.OnLaunch = "launch";
      ret.OnVolumeDown = "scroll down";
      ret.OnVolumeUp = "scroll up";

      // A horizontal row of five vertical columns, each holding three buttons.
      ret.Default = new rControl() {
        Type = (SByte)rControlType.StackPanelH,
        Children = new rControl[] {
          new rControl() {
            // Back and forward sit at the ends of this column, with close tab between them.
            Type = (SByte)rControlType.StackPanelV,
            Children = new rControl[] {
              new rControl() {
                // Each OnClick value is an action name from the list below, in lower case.
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.NavBack,
                OnClick = "back"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.CloseTab,
                OnClick = "close tab"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.NavNext,
                OnClick = "forward"
              }
            }
          },
          new rControl() {
            Type = (SByte)rControlType.StackPanelV,
            Children = new rControl[] {
              new rControl() {
                // Next tab is above previous tab, with new tab in the middle.
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.NextTab,
                OnClick = "next tab"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.NewTab,
                OnClick = "new tab"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.PreviousTab,
                OnClick = "previous tab"
              }
            }
          },
          new rControl() {
            Type = (SByte)rControlType.StackPanelV,
            Children = new rControl[] {
              new rControl() {
                // Address, home and search.
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.WebAddress,
                OnClick = "address"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.Home,
                OnClick = "home"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.Search,
                OnClick = "search"
              }
            }
          },
          new rControl() {
            Type = (SByte)rControlType.StackPanelV,
            Children = new rControl[] {
              new rControl() {
                // Zoom out is on top and zoom in at the bottom, with reset between them.
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.ZoomOut,
                OnClick = "zoom out"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.ZoomDefault,
                OnClick = "zoom normal"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.ZoomIn,
                OnClick = "zoom in"
              }
            }
          },
          new rControl() {
            Type = (SByte)rControlType.StackPanelV,
            Children = new rControl[] {
              new rControl() {
                // Scroll down is placed above scroll up in this column.
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.ArrowDown,
                OnClick = "scroll down"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.Refresh,
                OnClick = "refresh"
              },
              new rControl() {
                Type = (SByte)rControlType.Button,
                Icon = (SByte)rControlIcon.ArrowUp,
                OnClick = "scroll up"
              }
            }
          }
        }
      };

      // The same fifteen actions as the buttons, in title case, plus Launch, which has no button.
      ret.Actions = new List<rAction>();
      ret.Actions.Add("Back");
      ret.Actions.Add("Close Tab");
      ret.Actions.Add("Forward");
      ret.Actions.Add("Next Tab");
      ret.Actions.Add("Previous Tab");
      ret.Actions.Add("New Tab");
      ret.Actions.Add("Address");
      ret.Actions.Add("Home");
      ret.Actions.Add("Search");
      ret.Actions.Add("Zoom In");
      ret.Actions.Add("Zoom Out");
      ret.Actions.Add("Zoom Normal");
      ret.Actions.Add("Scroll Down");
      ret.Actions.Add("Scroll Up");
      ret.Actions.Add("Refresh");
      ret.Actions.Add("Launch");

      return ret;
    }
  }
}

/*
 * Serves a file-browser remote: it builds the client's screen of header buttons and a list, turns
 * client actions into calls on an ExplorerController, and sends back the refreshed list or a
 * popup. The controller owns the current folder, its listing and the back history, while this
 * class only renders controller.Current and routes into it by index. A long press stores the
 * item's path in the path field, and the six-entry popup that follows acts on that stored path, so
 * the dialog event only makes sense after a long press. Copy and Cut only remember a source path,
 * and Paste moves or copies it into the stored target.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using rA = RemoteServer.Extensibility.rAction;
using rC = RemoteServer.Extensibility.rControl;

namespace RemoteServer.Remotes.Explorer
{
  public abstract class ExplorerBase : RemoteBase
  {
    /// <summary>
    /// These static settings are shared by every explorer remote: ExplorerController reads the
    /// three filters while listing a folder, and GetState reads ShowIcons.
    /// </summary>
    [Setting("Show extensions.", false)]
    public static bool ShowExtensions = false;
    [Setting("Show hidden files.", false)]
    public static bool ShowHidden = false;
    [Setting("Show system files.", false)]
    public static bool ShowSystem = false;
    [Setting("Show icons.", false)]
    public static bool ShowIcons = true;

    /// <summary>
    /// Holds all navigation state, one controller per remote instance.
    /// </summary>
    protected ExplorerController controller;
    /// <summary>
    /// path is the item chosen by the last long press and the target of the dialog actions;
    /// fileToCopy and fileToMove are pending paste sources, null when none is pending.
    /// </summary>
    protected string path, fileToCopy, fileToMove;

    public ExplorerBase()
    {
      controller = new ExplorerController();
      // A file opened through the controller first puts a status text on the client, and the
      // handler's true result lets the launch go ahead.
      controller.OpenFile += controller_OpenFile;
    }

    public override void OnActivated()
    {
      // Rescans the current folder, which is the home view at first; this also fills
      // controller.Current before GetState reads it.
      controller.Refresh();
    }

    public override rLayout GetLayout()
    {
      rLayout layout = new rLayout();
      // The OnClick and OnItem strings in this layout name the cases handled in OnAction, so
      // renaming one side breaks the control.
      layout.OnLaunch = "launch";

      layout.Default = new rC()
      {
        Type = rControlType.Grid,
        Children = new rC[]
        {
          new rC()
          {
            Type = rControlType.Row, Weight = 0,
            Children = new rC[]
            {
              new rC()
              {
                Type = rControlType.Button, Icon = rIcon.Left, OnClick = "back"
              },
              new rC()
              {
                Type = rControlType.Button, Icon = rIcon.FolderUp, OnClick = "goto"
              },
              new rC()
              {
                Type = rControlType.Button, Icon = rIcon.Up, OnClick = "up"
              },
              new rC()
              {
                Type = rControlType.Button, Icon = rIcon.Home, OnClick = "home"
              },
              new rC()
              {
                Type = rControlType.Button, Icon = rIcon.Location, OnClick = "refresh"
              }
            }
          },
          new rC()
          {
            Type = rControlType.Row,
            Children = new rC[]
            {
              new rC()
              {
                // ID "lst" is the control that GetState and GetLoading refill; short and long taps
                // send the row index, which OnListEvent checks against controller.Current.
                ID = "lst", Type = rControlType.List, OnItem = "item", OnLong = "long",
                Children = new rC[]
                {
                  new rC()
                  {
                    Type = rControlType.Label, Text = "Loading..."
                  }
                }
              }
            }
          }
        }
      };

      layout.Actions = new List<rA>();
      // The "Set" action reaches OnAction lowercased as "set" and navigates to its path extra.
      layout.Actions.Add("Set");

      return layout;
    }
    
    public override rLayout GetState()
    {
      rC list = new rC() { ID = "lst" };
      List<rC> buttons = new List<rC>();

      // Rows are emitted in controller.Current order, so a row index from the client is an index
      // into Current.
      foreach (ExplorerItem i in controller.Current)
      {
        rC button = new rC() { Type = rControlType.Label, Text = i.Name };
        if (ShowIcons)
          button.Icon = i.Icon;
        buttons.Add(button);
      }

      list.Children = buttons.ToArray();

      return new rLayout()
      {
        Controls = new List<rC>() { list }
      };
    }

    public override object OnAction(string action, rExtras extras)
    {
      // Matching is case-insensitive, and every action, handled or not, is also passed to
      // base.OnAction, whose result is returned.
      switch (action.ToLower())
      {
        case "launch":
          {
            OnLaunch();
            break;
          }
        case "goto":
          {
            // Opens the text box popup, whose OK button comes back as goto_ok with the typed text.
            ChangeState(GetGoto());
            break;
          }
        case "back":
          {
            controller.NavigateBack();
            ChangeState();
            break;
          }
        case "up":
          {
            controller.NavigateUp();
            ChangeState();
            break;
          }
        case "home":
          {
            controller.NavigateHome();
            ChangeState();
            break;
          }
        case "refresh":
          {
            controller.Refresh();
            ChangeState();
            break;
          }
        case "item":
          {
            OnListEvent(extras.GetInt("item"), false);
            break;
          }
        case "long":
          {
            OnListEvent(extras.GetInt("item"), true);
            break;
          }
        case "dialog":
          {
            OnDialogEvent(extras.GetInt("item"));
            break;
          }
        case "goto_ok":
          {
            OnGotoEvent(extras.GetStr("text", ""));
            break;
          }
        case "set":
          {
            OnGotoEvent(extras.GetStr("path"));
            break;
          }
      }

      return base.OnAction(action, extras);
    }

    private void OnListEvent(int item, bool itemLong)
    {
      // An out-of-range index, for example from a list that changed after the client drew it, is
      // ignored.
      if (item < 0 || item >= controller.Current.Length)
        return;

      if (!itemLong)
      {
        // Navigate runs synchronously, so a folder is already listed or a file already started
        // before the loading placeholder and then the new state are sent.
        controller.Navigate(item);
        ChangeState(GetLoading());
        ChangeState();
      }
      else
      {
        // Remembered for OnDialogEvent, because the popup's item indices only mean something
        // together with this path.
        path = controller.Current[item].Path;
        ChangeState(GetItemDialog(path));
      }
    }

    private void OnDialogEvent(int item)
    {
      // Indices follow the label order in GetItemDialog: 0 Details, 1 Open, 2 Copy, 3 Cut, 4
      // Paste, 5 Delete; reordering the labels changes what each tap does.
      switch (item)
      {
        case 0:
          {
            ChangeState(GetItemDetails(path));
            break;
          }
        case 1:
          {
            controller.Navigate(path);
            ChangeState();
            break;
          }
        case 2:
          {
            // Copy and Cut only record the source, and no state is sent until Paste.
            fileToCopy = path;
            break;
          }
        case 3:
          {
            fileToMove = path;
            break;
          }
        case 4:
          {
            try
            {
              // A pending move wins over a pending copy, and only the one used is cleared.
              if (fileToMove != null)
              {
                // Pasting onto a file means pasting into its folder, so the last separator segment
                // is dropped; this rewrites the path field as well.
                if (File.Exists(path))
                  path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));

                // The source's last segment, separator included, is appended: moving C:\a\x.txt
                // onto C:\b gives C:\b\x.txt, and onto the file C:\b\y.doc it also gives
                // C:\b\x.txt.
                File.Move(fileToMove, path + fileToMove.Substring(fileToMove.LastIndexOf(Path.DirectorySeparatorChar)));
                fileToMove = null;
              }
              else if (fileToCopy != null)
              {
                if (File.Exists(path))
                  path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));

                File.Copy(fileToCopy, path + fileToCopy.Substring(fileToCopy.LastIndexOf(Path.DirectorySeparatorChar)));
                fileToCopy = null;
              }

              controller.Refresh();
              ChangeState();
            }
            catch (Exception ex)
            {
              // A file-system failure is shown as text instead of the list, and because the
              // clearing line is skipped, the pending source stays set.
              ChangeState(new rC()
              {
                Type = rControlType.Text,
                Text = ex.Message
              });
            }

            break;
          }
        case 5:
          {
            try
            {
              // A folder is deleted recursively with all its contents, and anything that is not an
              // existing folder is handled as a file.
              if (Directory.Exists(path))
                Directory.Delete(path, true);
              else
                File.Delete(path);
              controller.Refresh();
              ChangeState();
            }
            catch (Exception ex)
            {
              ChangeState(new rC()
              {
                Type = rControlType.Text,
                Text = ex.Message
              });
            }

            break;
          }
      }
    }

    private void OnGotoEvent(string text)
    {
      // A path to a file starts that file rather than listing it, as ExplorerController.Navigate
      // decides.
      controller.Navigate(text);
      ChangeState();
    }

    private rC GetItemDialog(string path)
    {
      // Only the popup title depends on the kind, and the six actions are the same for files and
      // folders.
      bool folder = Directory.Exists(path);

      rC dialog = new rC()
      {
        ID = "dialog",
        Type = rControlType.Popup,
        Title = (folder ? "Folder" : "File"),
        OnItem = "dialog",
        Children = new rC[]
        {
          new rC()
          {
            Type = rControlType.Label, Text = "Details"
          },
          new rC()
          {
            Type = rControlType.Label, Text = "Open"
          },
          new rC()
          {
            Type = rControlType.Label, Text = "Copy"
          },
          new rC()
          {
            Type = rControlType.Label, Text = "Cut"
          },
          new rC()
          {
            Type = rControlType.Label, Text = "Paste"
          },
          new rC()
          {
            Type = rControlType.Label, Text = "Delete"
          }
        }
      };

      return dialog;
    }

    private rC GetGoto()
    {
      rC dialog = new rC()
      {
        ID = "goto",
        Type = rControlType.TextBox,
        Title = "Goto",
        OnClick = "goto_ok",
        Children = new rC[]
        {
          new rC()
          {
            Type = rControlType.Button, Text = "OK", Sign = 1, OnClick = "goto_ok"
          },
          new rC()
          {
            Type = rControlType.Button, Text = "Cancel", Sign = -1
          }
        }
      };

      return dialog;
    }

    private rC GetItemDetails(string path)
    {
      rC dialog = new rC()
      {
        ID = "details",
        Type = rControlType.Popup,
        Title = "Details",
        Children = new rC[]
        {
          new rC()
          {
            Type = rControlType.Button, Text = "OK", Sign = 1
          }
        }
      };

      // A path that is neither a folder nor a file leaves the popup with only its title and OK
      // button.
      if (Directory.Exists(path))
      {
        DirectoryInfo directory = new DirectoryInfo(path);
        // Counts cover only direct children, and a root folder has no parent, so its Location line
        // is left out.
        dialog.Text =
          "Name: " + directory.Name + "\n" +
          (directory.Parent != null ? "Location: " + directory.Parent.FullName + "\n" : "") +
          "Files: " + directory.GetFiles().Length + "\n" +
          "Folders: " + directory.GetDirectories().Length + "\n" +
          "Created: " + directory.CreationTime;
      }
      else if (File.Exists(path))
      {
        FileInfo file = new FileInfo(path);
        // Size is the file length in bytes.
        dialog.Text =
          "Name: " + file.Name + "\n" +
          "Location: " + file.Directory.FullName + "\n" +
          "Size: " + file.Length + " B\n" +
          "Created: " + file.CreationTime + "\n" +
          "Modified: " + file.LastWriteTime + "\n" +
          "Accessed: " + file.LastAccessTime;
      }

      return dialog;
    }

    private rC GetLoading()
    {
      // Targets the same "lst" control as GetState and replaces its rows with a single
      // placeholder.
      rC list = new rC() { ID = "lst" };
      list.Children = new rC[]
      {
        new rC()
        {
          Type = rControlType.Label, Text = "Loading..."
        }
      };

      return list;
    }

    private bool controller_OpenFile(FileInfo file)
    {
      // Returning true lets the controller go on to start the file; returning false would cancel
      // the launch.
      ChangeState(new rC() { Type = rControlType.Text, Text = "Opening " + file.Name + "..." });
      return true;
    }

    protected void OnLaunch()
    {
      // Runs when the client sends "launch", the action set as the layout's OnLaunch.
      TaskActions.Start("explorer.exe");
    }
  }
}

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
using rE = RemoteServer.Extensibility.rControl.rControlType;

namespace RemoteServer.Remotes.Explorer
{
  public abstract class ExplorerBase : RemoteBase
  {
    [Setting("Show extensions.", false)]
    public static bool ShowExtensions = false;
    [Setting("Show hidden files.", false)]
    public static bool ShowHidden = false;
    [Setting("Show system files.", false)]
    public static bool ShowSystem = false;
    [Setting("Show icons.", false)]
    public static bool ShowIcons = true;

    protected ExplorerController controller;
    protected string path, fileToCopy, fileToMove;

    public ExplorerBase()
    {
      controller = new ExplorerController();
      controller.OpenFile += controller_OpenFile;
    }

    public override void OnActivated()
    {
      controller.Refresh();
    }

    public override rLayout GetLayout()
    {
      rLayout layout = new rLayout();
      layout.OnLaunch = "launch";

      layout.Default = new rC()
      {
        Type = rE.TYPE_SET,
        Children = new rC[]
        {
          new rC()
          {
            Type = rE.TYPE_ROW, Weight = 0,
            Children = new rC[]
            {
              new rC()
              {
                Type = rE.TYPE_BUTTON, Icon = rE.ICON_ARROW_LEFT, OnClick = "back"
              },
              new rC()
              {
                Type = rE.TYPE_BUTTON, Icon = rE.ICON_FOLDER_UP, OnClick = "goto"
              },
              new rC()
              {
                Type = rE.TYPE_BUTTON, Icon = rE.ICON_CHEVRON_UP, OnClick = "up"
              },
              new rC()
              {
                Type = rE.TYPE_BUTTON, Icon = rE.ICON_HOME, OnClick = "home"
              },
              new rC()
              {
                Type = rE.TYPE_BUTTON, Icon = rE.ICON_LOCATION, OnClick = "refresh"
              }
            }
          },
          new rC()
          {
            Type = rE.TYPE_ROW,
            Children = new rC[]
            {
              new rC()
              {
                ID = "lst", Type = rE.TYPE_LIST, OnItem = "item", OnLong = "long",
                Children = new rC[]
                {
                  new rC()
                  {
                    Type = rE.TYPE_LABEL, Text = "Loading..."
                  }
                }
              }
            }
          }
        }
      };

      layout.Actions = new List<rA>();
      layout.Actions.Add("Set");

      return layout;
    }
    
    public override rLayout GetState()
    {
      rC list = new rC() { ID = "lst" };
      List<rC> buttons = new List<rC>();

      foreach (ExplorerItem i in controller.Current)
      {
        rC button = new rC() { Type = rE.TYPE_LABEL, Text = i.Name };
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
      switch (action.ToLower())
      {
        case "launch":
          {
            OnLaunch();
            break;
          }
        case "goto":
          {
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
      if (item < 0 || item >= controller.Current.Length)
        return;

      if (!itemLong)
      {
        controller.Navigate(item);
        ChangeState(GetLoading());
        ChangeState();
      }
      else
      {
        path = controller.Current[item].Path;
        ChangeState(GetItemDialog(path));
      }
    }

    private void OnDialogEvent(int item)
    {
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
              if (fileToMove != null)
              {
                if (File.Exists(path))
                  path = path.Remove(path.LastIndexOf("\\"));

                File.Move(fileToMove, path + fileToMove.Substring(fileToMove.LastIndexOf("\\")));
                fileToMove = null;
              }
              else if (fileToCopy != null)
              {
                if (File.Exists(path))
                  path = path.Remove(path.LastIndexOf("\\"));

                File.Copy(fileToCopy, path + fileToCopy.Substring(fileToCopy.LastIndexOf("\\")));
                fileToCopy = null;
              }

              ChangeState();
            }
            catch (Exception ex)
            {
              ChangeState(new rC()
              {
                Type = rE.TYPE_NOTIFICATION,
                Text = ex.Message
              });
            }

            break;
          }
        case 5:
          {
            try
            {
              File.Delete(path);
              ChangeState();
            }
            catch (Exception ex)
            {
              ChangeState(new rC()
              {
                Type = rE.TYPE_NOTIFICATION,
                Text = ex.Message
              });
            }

            break;
          }
      }
    }

    private void OnGotoEvent(string text)
    {
      controller.Navigate(text);
      ChangeState();
    }

    private rC GetItemDialog(string path)
    {
      bool folder = Directory.Exists(path);

      rC dialog = new rC()
      {
        ID = "dialog",
        Type = rE.TYPE_DIALOG,
        Title = (folder ? "Folder" : "File"),
        OnItem = "dialog",
        Children = new rC[]
        {
          new rC()
          {
            Type = rE.TYPE_LABEL, Text = "Details"
          },
          new rC()
          {
            Type = rE.TYPE_LABEL, Text = "Open"
          },
          new rC()
          {
            Type = rE.TYPE_LABEL, Text = "Copy"
          },
          new rC()
          {
            Type = rE.TYPE_LABEL, Text = "Cut"
          },
          new rC()
          {
            Type = rE.TYPE_LABEL, Text = "Paste"
          },
          new rC()
          {
            Type = rE.TYPE_LABEL, Text = "Delete"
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
        Type = rE.TYPE_TEXT_INPUT,
        Title = "Goto",
        OnClick = "goto_ok",
        Children = new rC[]
        {
          new rC()
          {
            Type = rE.TYPE_BUTTON, Text = "OK", Sign = 1, OnClick = "goto_ok"
          },
          new rC()
          {
            Type = rE.TYPE_BUTTON, Text = "Cancel", Sign = -1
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
        Type = rE.TYPE_DIALOG,
        Title = "Details",
        Children = new rC[]
        {
          new rC()
          {
            Type = rE.TYPE_BUTTON, Text = "OK", Sign = 1
          }
        }
      };

      if (Directory.Exists(path))
      {
        DirectoryInfo directory = new DirectoryInfo(path);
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
      rC list = new rC() { ID = "lst" };
      list.Children = new rC[]
      {
        new rC()
        {
          Type = rE.TYPE_LABEL, Text = "Loading..."
        }
      };

      return list;
    }

    private bool controller_OpenFile(FileInfo arg)
    {
      ChangeState(new rC() { Type = rE.TYPE_NOTIFICATION, Text = "Opening " + arg.Name + "..." });
      return true;
    }

    protected void OnLaunch()
    {
      TaskActions.Start("explorer.exe");
    }
  }
}

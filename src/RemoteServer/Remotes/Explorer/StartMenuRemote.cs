/*
 * Presents the Start menu as one merged tree drawn from several root folders. The position inside
 * the tree is a stack of folder names. Each listing joins that stack into a relative path, looks
 * it up under every root and merges what exists, dropping duplicates through ExplorerItem.Equals.
 * Folders carry a null path, which is how GetState labels them and how OnAction decides to push a
 * folder name rather than start a program. The listing is rebuilt on every call, so a tapped index
 * is resolved against a fresh GetItems in the same order the client was shown.
 */
using RemoteServer.Extensibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using rC = RemoteServer.Extensibility.rControl;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.Explorer
{
  [Remote("Start", "Start Menu", "Zenvodor", "Standard.Explorer.StartMenu.Icon.png")]
  public class StartMenuRemote : RemoteBase
  {
    private const int CSIDL_COMMON_STARTMENU = 0x0016;
    [DllImport("shell32.dll")]
    private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] System.Text.StringBuilder lpszPath, int nFolder, bool fCreate);

    private List<string> pinned = new List<string>();
    private List<string> roots = new List<string>();
    /// <summary>
    /// The top is the deepest folder, and reversing gives root-to-leaf order, so pushing
    /// Accessories and then System Tools yields Accessories\System Tools.
    /// </summary>
    private Stack<string> path = new Stack<string>();

    public StartMenuRemote()
    {
      // Root order matters for duplicates, because a file found under an earlier root is the one
      // kept.
      roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu));
      roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu));
      // Derived from the per-user path by replacing the user name with "Default".
      roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu).Replace(Environment.UserName, "Default"));
      roots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\StartMenu"));
      // A special folder the system lacks comes as "" (Mono has no start menu): leave it out.
      roots.RemoveAll(String.IsNullOrEmpty);
    }

    private string GetSpecialFolderPath(int csidl)
    {
      StringBuilder builder = new StringBuilder(260);
      SHGetSpecialFolderPath(IntPtr.Zero, builder, csidl, false);
      return builder.ToString();
    }

    public List<ExplorerItem> GetItems()
    {
      // With an empty stack the joined string is empty, and Path.Combine then returns each root
      // unchanged.
      string current = String.Join("\\", path.Reverse().ToArray());

      List<ExplorerItem> items = new List<ExplorerItem>();
      List<ExplorerItem> dirs = new List<ExplorerItem>();
      List<ExplorerItem> files = new List<ExplorerItem>();

      foreach (string root in roots)
      {
        string fullPath = Path.Combine(root, current);
        DirectoryInfo directory = new DirectoryInfo(fullPath);

        if (directory.Exists)
        {
          foreach (DirectoryInfo d in directory.GetDirectories())
          {
            // A null path marks a folder, and entries with the same name under different roots
            // merge into one.
            ExplorerItem dir = new ExplorerItem(d.Name, null, rIcon.Folder);

            if (!dirs.Contains(dir) && IsVisible(d))
              dirs.Add(dir);
          }

          foreach (FileInfo f in directory.GetFiles())
          {
            // The extension is not shown, so Notepad.lnk appears as Notepad, and files with the
            // same shown name or the same path under different roots are listed once.
            ExplorerItem file = new ExplorerItem(Path.GetFileNameWithoutExtension(f.Name), f.FullName, rIcon.File);

            if (!files.Contains(file) && IsVisible(f))
              files.Add(file);
          }
        }
      }

      // Programs are listed before folders, each group sorted by name.
      files.Sort();
      items.AddRange(files);

      dirs.Sort();
      items.AddRange(dirs);

      return items;
    }

    public bool IsVisible(FileSystemInfo fsi)
    {
      // Hidden and system entries are always left out, and no setting changes this here.
      if (fsi.Attributes.HasFlag(FileAttributes.Hidden) || fsi.Attributes.HasFlag(FileAttributes.System))
        return false;

      return true;
    }

    public override rLayout GetLayout()
    {
      return new rLayout()
      {
        OnLaunch = "launch",
        Default = new rC()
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
                  // A tap sends the row index, which OnAction maps through GetItems; long presses
                  // have no case here and go only to base.OnAction.
                  ID = "lst", Type = rControlType.List, OnItem = "item", OnLong = "long",
                  Children = new rC[]
                  {
                    new rC()
                    {
                      Type = rControlType.Label, Text = "Loading"
                    }
                  }
                }
              }
            }
          }
        }
      };
    }

    public override rLayout GetState()
    {
      List<rC> buttons = new List<rC>();

      foreach (ExplorerItem item in GetItems())
      {
        // The second text line labels the row by its kind.
        if (item.Path == null)
          buttons.Add(new rC() { Type = rControlType.Label, Text = item.Name + "\n" + "Folder", Icon = item.Icon });
        else
          buttons.Add(new rC() { Type = rControlType.Label, Text = item.Name + "\n" + "Program", Icon = item.Icon });
      }

      rC list = new rC() { ID = "lst" };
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
        case "item":
          {
            int item = extras.GetInt("item");
            // The list is rebuilt so that the index refers to the order the client was shown, as
            // long as nothing changed on disk in between.
            List<ExplorerItem> items = GetItems();

            if (item < 0 || item >= items.Count)
              break;

            ExplorerItem selected = items[item];

            // A folder is entered by pushing its name, and a program is started by its full path.
            if (selected.Path == null)
              path.Push(selected.Name);
            else
              Process.Start(selected.Path);

            ChangeState();

            break;
          }
        case "home":
          {
            path.Clear();
            ChangeState();

            break;
          }
        case "back":
          {
            // Going back at the top level does nothing but redraw.
            if (path.Count > 0)
              path.Pop();
            ChangeState();

            break;
          }
        case "refresh":
          {
            // GetItems rescans on every call, so resending the state is enough to refresh.
            ChangeState();
            break;
          }
      }

      // Every action, handled or not, is also passed to base.OnAction, whose result is returned.
      return base.OnAction(action, extras);
    }
  }
}

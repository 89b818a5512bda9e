/*
 * Keeps the state of one file browser: the folder being shown (null for the home view), its
 * listing as ExplorerItems, and a back history of earlier folders. Every public navigation call
 * ends in the private Navigate(path, back). That method either starts a file through Process.Start
 * after asking OpenFile subscribers, or lists a folder and makes it current. Forward moves push
 * the previous folder onto the history, while Back and Refresh pass back=true and add nothing. The
 * home view is built from Home when it is set, and otherwise from drives and favorites according
 * to FileManagerRemote's settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using RemoteServer.Extensibility;

namespace RemoteServer.Remotes.Explorer
{
  public class ExplorerController
  {
    /// <summary>
    /// Raised before a file is started; a false result cancels the launch, and with several
    /// handlers only the last one's result counts.
    /// </summary>
    public event Func<FileInfo, bool> OpenFile;
    /// <summary>
    /// When set, the home view is the merged, name-sorted contents of these folders instead of
    /// drives and favorites.
    /// </summary>
    public string[] Home { get; set; }

    /// <summary>
    /// Filled only by navigation, so the first Refresh is what fills it.
    /// </summary>
    private ExplorerItem[] items;
    private string currPath;
    private List<string> history;

    public ExplorerController()
    {
      history = new List<string>();

      currPath = null;
    }

    /// <summary>
    /// Returns a copy, so callers can't change the stored listing.
    /// </summary>
    public ExplorerItem[] Current { get { return items.ToArray(); } }
    public string Path { get { return currPath; } }

    public void Refresh()
    {
      // back is true so that refreshing doesn't push the current folder onto the history again.
      Navigate(currPath, true);
    }

    public void Navigate(int i)
    {
      ExplorerItem[] current = Current;

      if (i < 0 || i >= current.Length)
        return;

      // Uses the same snapshot that was bounds-checked.
      Navigate(current[i].Path, false);
    }

    public void Navigate(string path)
    {
      Navigate(path, false);
    }

    public void NavigateHome()
    {
      // A null path selects the home view in GetDirectory.
      Navigate(null, false);
    }

    public void NavigateUp()
    {
      // The home view has nothing above it, and at a drive root Parent is null, so in both cases
      // nothing changes.
      if (currPath == null)
        return;

      DirectoryInfo directory = new DirectoryInfo(currPath);

      if (directory.Parent != null)
        Navigate(directory.Parent.FullName);
    }

    public void NavigateBack()
    {
      if (history.Count > 0)
      {
        // The history works as a stack: the last entry is the folder left most recently, and it is
        // null when that was the home view.
        string path = history[history.Count - 1];

        history.RemoveAt(history.Count - 1);
        Navigate(path, true);
      }
    }

    private void Navigate(string path, bool back)
    {
      // File.Exists is false for null, so the home view takes the folder branch; opening a file
      // changes neither currPath nor the history.
      if (File.Exists(path))
      {
        FileInfo file = new FileInfo(path);

        if (OpenFile == null || OpenFile(file))
        {
          ProcessStartInfo startInfo = new ProcessStartInfo(path);
          // The started program runs in the file's own folder.
          startInfo.WorkingDirectory = file.Directory.FullName;

          Process.Start(startInfo);
        }
      }
      else
      {
        // Stores the folder being left before currPath is overwritten.
        if (!back)
          history.Add(currPath);

        items = GetDirectory(path);
        currPath = path;
      }
    }

    private ExplorerItem[] GetHomeDirectory()
    {
      List<ExplorerItem> items = new List<ExplorerItem>();

      if (Home == null)
      {
        if (FileManagerRemote.ShowDrives)
        {
          DriveInfo[] drives = DriveInfo.GetDrives();

          foreach (DriveInfo drive in drives)
          {
            // A drive that throws while being queried is skipped without affecting the others.
            try
            {
              if (drive.IsReady)
              {
                // An unlabelled volume shows as "Local Disk", and drive "C:\" becomes "C:", giving
                // for example "Local Disk (C:)".
                string name = String.IsNullOrEmpty(drive.VolumeLabel) ? "Local Disk" : drive.VolumeLabel;
                string d = drive.Name.Length >= 2 ? drive.Name.Substring(0, 2) : drive.Name;
                string path = drive.RootDirectory.FullName;
                items.Add(new ExplorerItem(name + " (" + d + ")", path, rIcon.Disk));
              }
            }
            catch { }
          }
        }

        if (FileManagerRemote.ShowFavorites)
        {
          items.Add(new ExplorerItem("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), rIcon.Heart));
          items.Add(new ExplorerItem("Personal", Environment.GetFolderPath(Environment.SpecialFolder.Personal), rIcon.Heart));

          // Each ;-separated entry is either name|path or a bare path named after its last folder,
          // so "Work|D:\Work;E:\Music" adds Work and Music; entries with a missing folder or more
          // than one | are skipped.
          foreach (string f in FileManagerRemote.Favorites.Split(';'))
          {
            string[] options = f.Split('|');

            if (options.Length == 2)
            {
              if (Directory.Exists(options[1]))
                items.Add(new ExplorerItem(options[0], options[1], rIcon.Heart));
            }
            else if (options.Length == 1)
            {
              if (Directory.Exists(options[0]))
                items.Add(new ExplorerItem(new DirectoryInfo(options[0]).Name, options[0], rIcon.Heart));
            }
          }
        }
      }
      else
        items.AddRange(GetDirectory(Home));

      return items.ToArray();
    }

    private ExplorerItem[] GetDirectory(string[] paths)
    {
      List<ExplorerItem> items = new List<ExplorerItem>();

      foreach (string path in paths)
      {
        foreach (ExplorerItem item in GetDirectory(path))
          items.Add(item);
      }

      // Unlike a single folder, the merged list is sorted by name only, so folders and files
      // interleave.
      items.Sort();

      return items.ToArray();
    }

    private ExplorerItem[] GetDirectory(string path)
    {
      if (path == null)
        return GetHomeDirectory();

      // Expands variables such as %USERPROFILE% before the path is read.
      path = Environment.ExpandEnvironmentVariables(path);

      List<ExplorerItem> items = new List<ExplorerItem>();

      try
      {
        DirectoryInfo info = new DirectoryInfo(path);

        // Folders come first and then files, each ordered by name, and folder names get a trailing
        // "/".
        foreach (DirectoryInfo directory in info.GetDirectories().OrderBy(x => x.Name))
          if(ValidAttributes(directory.Attributes))
            items.Add(new ExplorerItem(directory.Name + "/", directory.FullName, rIcon.Folder));
        foreach (FileInfo file in info.GetFiles().OrderBy(x => x.Name))
        {
          if (ValidAttributes(file.Attributes))
          {
            string name = file.Name;

            // With extensions hidden, report.txt is shown as report while the item keeps its full
            // path.
            if (!ExplorerBase.ShowExtensions && !string.IsNullOrEmpty(file.Extension))
            {
              int i = name.LastIndexOf(file.Extension);

              if (i > -1)
                name = name.Remove(i);
            }

            items.Add(new ExplorerItem(name, file.FullName, rIcon.File));
          }
        }
      }
      catch
      {
        // Any failure, such as a missing folder or denied access, yields a single message row with
        // an empty path and no icon.
        items.Add(new ExplorerItem("Can't open specified path.", "", null));
      }

      return items.ToArray();
    }

    private bool ValidAttributes(FileAttributes attributes)
    {
      // Hidden items pass only when ShowHidden is on and system items only when ShowSystem is on,
      // so an item with both flags needs both settings.
      return (ExplorerBase.ShowHidden || !attributes.HasFlag(FileAttributes.Hidden)) && (ExplorerBase.ShowSystem || !attributes.HasFlag(FileAttributes.System));
    }
  }
}

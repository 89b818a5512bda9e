/*
 * Registers the file-browser remote with its ExplorerBase behaviour and adds the settings that
 * ExplorerController reads when it builds the home view from drives and favorites.
 */
using RemoteServer.Extensibility;
using System.Drawing;
using System.IO;

namespace RemoteServer.Remotes.Explorer
{
  [Remote("File Manager", "Remote file system manager.", "Zenvodor", "Standard.Explorer.FileManager.Icon.png")]
  public class FileManagerRemote : ExplorerBase
  {
    [Setting("My favorite folders (<name1>|<path1>;<name2>|<path2>;...", false)]
    public static string Favorites = "";
    [Setting("Show drives.", false)]
    public static bool ShowDrives = true;
    [Setting("Show favorites.", false)]
    public static bool ShowFavorites = true;
  }
}

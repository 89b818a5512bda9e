/*
 * One row of a listing, holding a display name, a full path (null marks a Start menu folder) and
 * an optional icon code; items sort by Name.
 */
using System;

namespace RemoteServer.Remotes.Explorer
{
  public class ExplorerItem : IComparable
  {
    public string Path, Name;
    public sbyte? Icon;

    public ExplorerItem(string name, string path, sbyte? icon)
    {
      Path = path;
      Name = name;
      Icon = icon;
    }

    public int CompareTo(object obj)
    {
      if (obj is ExplorerItem)
      {
        ExplorerItem item = (ExplorerItem)obj;
        return Name.CompareTo(item.Name);
      }

      return 0;
    }

    public override bool Equals(object obj)
    {
      if (obj is ExplorerItem)
      {
        ExplorerItem item = (ExplorerItem)obj;

        // When all four fields are set, a matching name or a matching path is enough; otherwise
        // both must match, so two folder entries with null paths are equal when their names are.
        if (item.Name != null && item.Path != null && Name != null && Path != null)
          return item.Name == Name || item.Path == Path;

        return item.Name == Name && item.Path == Path;
      }

      return base.Equals(obj);
    }
  }
}

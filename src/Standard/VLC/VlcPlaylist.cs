/*
 * Builds a tree of playlist nodes from XML whose root element is named root. Each item child
 * becomes a node carrying its id, name and optional duration, and items nested in items become
 * deeper children. Any other root element yields an empty playlist.
 */
using System.Collections.Generic;
using System.Xml;

namespace Standard.VLC
{
    public class VlcPlaylist
    {
        public string id;
        public string name;
        public long duration;

        public List<VlcPlaylist> playlist = new List<VlcPlaylist>();

        internal static VlcPlaylist Parse(System.IO.Stream stream)
        {
            VlcPlaylist pl = new VlcPlaylist();
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops loading from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(stream);
            XmlElement root = doc.DocumentElement;
            if (root != null && root.Name == "root")
                ParsePlaylist(root, pl);
            return pl;
        }

        private static void ParsePlaylist(XmlElement element, VlcPlaylist parent)
        {
            XmlNodeList list = element.ChildNodes;

            foreach (XmlNode node in list)
            {
                if (node.LocalName == "item")
                {
                    VlcPlaylist child = new VlcPlaylist();
                    // The id and name attributes must be present, or a NullReferenceException is
                    // thrown. Duration stays 0 when absent, and when present it must parse as a
                    // long.
                    child.id = node.Attributes["id"].Value;
                    child.name = node.Attributes["name"].Value;
                    if (node.Attributes["duration"] != null)
                        child.duration = long.Parse(node.Attributes["duration"].Value);
                    // Only item children are followed, so items nested under other element names
                    // are ignored.
                    ParsePlaylist((XmlElement)node, child);
                    parent.playlist.Add(child);
                }
            }
        }
    }
}

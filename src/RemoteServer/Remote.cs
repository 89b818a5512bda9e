using System;
using System.Linq;
using RemoteServer.Extensibility;

namespace RemoteServer
{
    /// <summary>
    /// A registered remote: its metadata, its settings, and what makes its instances (a Type, or
    /// the one instance itself).
    /// </summary>
    public class Remote
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public RemoteAttribute Attribute { get; set; }
        public object Object { get; set; }
        public RemoteSetting[] Settings { get; set; }
        public string Guid { get; set; }
        public string Source { get; set; }
        public byte[] Icon { get; set; }
        public bool Service { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// False when the ID is listed in MainSettings.DisabledRemotes (separated by ';').
        /// </summary>
        public bool Enabled
        {
            get
            {
                return !MainSettings.DisabledRemotes.Split(';').Any(id => id.Trim().EqualsIgnoreCase(this.ID));
            }
        }
    }
}

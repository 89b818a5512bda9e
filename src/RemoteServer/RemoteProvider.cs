/*
 * Keeps a registry of remotes keyed by an ID built as author plus "." plus name. The registry is
 * filled from assembly files, XML definitions, assemblies or single instances. Each source becomes
 * a Remote record carrying metadata from its RemoteAttribute, settings found on public static
 * fields marked with SettingAttribute, an icon and a Guid derived from the ID. Every record passes
 * through the private Add(Remote, bool), which loads stored setting values into the static fields
 * before storing the record and replaces an existing entry only when reload is true. Callers then
 * look remotes up by ID, resolve loose IDs with Find, create instances with Create, and persist
 * settings with SaveSettings or SaveAllSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using RemoteServer.Extensibility;

namespace RemoteServer
{
    /// <summary>
    /// Remote provider
    /// </summary>
    public class RemoteProvider : IEnumerable<Remote>
    {
        /// <summary>
        /// Remote logger
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Remote dictionary
        /// </summary>
        private Dictionary<string, Remote> remotes;
        /// <summary>
        /// File system watcher
        /// </summary>
        private FileSystemWatcher fsWatcher;

        /// <summary>
        /// Initializes server remote provider
        /// </summary>
        public RemoteProvider()
        {
            // Keys use the default comparison, so lookups are case-sensitive; Find supplies the
            // looser matching.
            this.remotes = new Dictionary<string, Remote>();
            this.InitilizeFileSystemWatcher();
        }
        
        /// <summary>
        /// Gets remote by ID
        /// </summary>
        /// <param name="id">Remote ID</param>
        /// <returns>Remote</returns>
        public Remote this[string id]
        {
            // A missing ID logs a warning and yields null instead of throwing, while a null ID
            // still throws from the dictionary lookup.
            get
            {
                if (this.Contains(id))
                {
                    return this.remotes[id];
                }

                logger.Warn("Could not find remote: " + id);
                return null;
            }
        }
        /// <summary>
        /// Remote count
        /// </summary>
        public int Count
        {
            get
            {
                return this.remotes.Count;
            }
        }

        /// <summary>
        /// Checks if a remote is loaded by ID
        /// </summary>
        /// <param name="id">Remote ID</param>
        /// <returns></returns>
        public bool Contains(string id)
        {
            return this.remotes.ContainsKey(id);
        }

        /// <summary>
        /// Ignore case find of a remote
        /// </summary>
        /// <param name="id">Remote ID</param>
        /// <returns>Remote ID</returns>
        public string Find(string id)
        {
            // Matching runs from strictest to loosest: exact key, then the whole ID ignoring case,
            // then the ID with a "Core." prefix, then any ID containing the text. For "volume"
            // with a remote "Core.Volume" loaded, the exact and case-insensitive passes fail and
            // the "Core." pass returns "Core.Volume".
            if (!this.Contains(id))
            {
                foreach (Remote remote in this)
                {
                    if (remote.ID.EqualsIgnoreCase(id))
                    {
                        return remote.ID;
                    }
                }

                foreach (Remote remote in this)
                {
                    if (remote.ID.EqualsIgnoreCase("Core." + id))
                    {
                        return remote.ID;
                    }
                }

                // Among several partial matches, the one met first in dictionary enumeration order
                // wins.
                foreach (Remote remote in this)
                {
                    if (remote.ID.ContainsIgnoreCase(id))
                    {
                        return remote.ID;
                    }
                }
            }

            // Reached both on an exact key hit and when nothing matches, so callers get the input
            // back unchanged and must still check it with Contains or the indexer.
            return id;
        }
        
        /// <summary>
        /// Adds a remote or replaces it when reloading
        /// </summary>
        private void Add(Remote remote, bool reload)
        {
            // A new ID is always accepted; an existing one is overwritten only when reload is
            // true, otherwise the first registration stays.
            if (!this.Contains(remote.ID) || reload)
            {
                // Settings are loaded before the record is stored, which writes saved values into
                // the remote's static fields even when it replaces an earlier entry.
                this.LoadSettings(remote);

                // Assigning through the indexer on a present key avoids the ArgumentException that
                // Dictionary.Add throws for duplicates.
                if (this.Contains(remote.ID))
                {
                    this.remotes[remote.ID] = remote;
                }
                else
                {
                    this.remotes.Add(remote.ID, remote);
                }
            }
            else
            {
                logger.Info("Remote already added: " + remote.ID);
            }
        }

        /// <summary>
        /// Attempts to add all remote assembly files from a directory
        /// </summary>
        /// <param name="directory">Search directory</param>
        /// <param name="recursive">Recursive search</param>
        public void Add(string directory, bool recursive, bool reload)
        {
            // A missing directory is ignored without any log entry.
            if (!Directory.Exists(directory))
            {
                return;
            }

            var di = new DirectoryInfo(directory);
            // Only files directly in this directory are read here; subdirectories are handled by
            // the recursive call below.
            var files = di.GetFiles();

            foreach (var fi in files)
            {
                try
                {
                    // Extensions are compared exactly, so ".DLL" or ".XML" files are not picked
                    // up, and the extensibility assembly is skipped by name.
                    if (fi.Extension == ".dll" && fi.Name != "RemoteServer.Extensibility.dll")
                    {
                        var assembly = Assembly.LoadFrom(fi.FullName);
                        this.Add(assembly, reload);
                    }
                    else if (fi.Extension == ".xml")
                    {
                        // Each XML file becomes a CustomRemote, and only one whose Load returns
                        // true is registered; its static type selects the CustomRemote overload of
                        // Add.
                        var remote = new CustomRemote(fi.FullName);
                        if (remote.Load())
                        {
                            this.Add(remote, reload);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged and the loop moves on to the next file.
                    logger.WarnException("Could not load remote: " + fi.FullName, ex);
                }
            }

            if (recursive)
            {
                var subs = di.GetDirectories();

                foreach (var sub in subs)
                {
                    // Passes true so the whole tree below is searched, not just one level.
                    this.Add(sub.FullName, true, reload);
                }
            }
        }

        /// <summary>
        /// Adds all remotes in an assembly
        /// </summary>
        /// <param name="assembly">Assembly</param>
        public void Add(Assembly assembly, bool reload)
        {
            try
            {
                // Only public types are examined; an exception here is logged below and skips the
                // whole assembly.
                var types = assembly.GetExportedTypes();

                foreach (var type in types)
                {
                    try
                    {
                        // Abstract types and types not implementing IRemote are skipped without
                        // logging; a candidate without RemoteAttribute is skipped with a warning.
                        if (type.IsAbstract)
                        {
                            continue;
                        }

                        var interfaces = type.GetInterfaces();
                        if (!interfaces.Contains(typeof(IRemote)))
                        {
                            continue;
                        }

                        var attribute = GetRemoteAttribute(type);
                        if (attribute == null)
                        {
                            logger.Warn("Remote meta data missing: " + type.Name);
                            continue;
                        }

                        // For Author "Core" and Name "Volume" the ID is "Core.Volume".
                        var id = this.GetRemoteID(attribute.Author, attribute.Name);

                        // Object holds the Type rather than an instance, so GetRemoteInstance
                        // constructs a new object on every call and LoadSettings also applies the
                        // type-name keyed legacy settings.
                        var remote = new Remote()
                        {
                            ID = id,
                            Name = attribute.Name,
                            Description = attribute.Description,
                            Author = attribute.Author,
                            Attribute = attribute,
                            Object = type,
                            Settings = GetRemoteSettings(type),
                            Guid = GenerateGuid(id),
                            Source = assembly.Location,
                            Icon = GetRemoteIcon(type, attribute.Icon),
                            Service = attribute.Service,
                            Hidden = attribute.Hidden
                        };

                        this.Add(remote, reload);
                    }
                    catch (Exception ex2)
                    {
                        // Errors are caught per type, so one failing remote does not stop the rest
                        // of the assembly from loading.
                        logger.WarnException("Exception occured will loading remote: '" + type.Name + "'", ex2);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not load remote: " + assembly.FullName, ex);
            }
        }

        /// <summary>
        /// Adds an IRemote explictily
        /// </summary>
        /// <param name="remote"></param>
        public void Add(IRemote remote, bool reload)
        {
            // Metadata and settings are read from the instance's runtime type.
            var attribute = GetRemoteAttribute(remote);
            if (attribute == null)
            {
                logger.Warn("Remote meta data missing: " + remote);
                return;
            }

            var id = this.GetRemoteID(attribute.Author, attribute.Name);

            // Object holds this very instance, so every later GetRemoteInstance call for its ID
            // returns the same object rather than a new one.
            var r = new Remote()
            {
                ID = id,
                Name = attribute.Name,
                Description = attribute.Description,
                Author = attribute.Author,
                Attribute = attribute,
                Object = remote,
                Settings = GetRemoteSettings(remote),
                Guid = GenerateGuid(id),
                Source = "Explicit",
                Icon = GetRemoteIcon(remote, attribute.Icon),
                Service = attribute.Service,
                Hidden = attribute.Hidden
            };

            this.Add(r, reload);
        }

        /// <summary>
        /// Adds a CustomRemote explicitly 
        /// </summary>
        /// <param name="remote"></param>
        public void Add(CustomRemote remote, bool reload)
        {
            // Metadata comes from the CustomRemote's own Attribute, not from reflection over its
            // class.
            var attribute = remote.Attribute;
            if (attribute == null)
            {
                logger.Warn("Remote meta data missing: " + remote.Path);
                return;
            }

            var id = this.GetRemoteID(attribute.Author, attribute.Name);

            // Source records the definition file path, while settings are still looked up on the
            // CustomRemote's runtime type.
            var r = new Remote()
            {
                ID = id,
                Name = attribute.Name,
                Description = attribute.Description,
                Author = attribute.Author,
                Attribute = attribute,
                Object = remote,
                Settings = GetRemoteSettings(remote),
                Guid = GenerateGuid(id),
                Source = remote.Path,
                Icon = GetRemoteIcon(remote, attribute.Icon),
                Service = attribute.Service,
                Hidden = attribute.Hidden
            };

            this.Add(r, reload);
        }

        /// <summary>
        /// Gets remote ID
        /// </summary>
        /// <param name="remote"></param>
        /// <returns></returns>
        public static string GetRemoteID(IRemote remote)
        {
            // Both branches build the same Author.Name form used as dictionary keys; custom
            // remotes carry their attribute directly, others are read by reflection.
            if (remote is CustomRemote)
            {
                var attribute = (remote as CustomRemote).Attribute;
                return attribute.Author + "." + attribute.Name;
            }
            else
            {
                var attribute = GetRemoteAttribute(remote);
                return attribute.Author + "." + attribute.Name;
            }
        }

        private static RemoteAttribute GetRemoteAttribute(IRemote remote)
        {
            return GetRemoteAttribute(remote.GetType());
        }

        private static RemoteAttribute GetRemoteAttribute(Type type)
        {
            // Inherit is false, so a RemoteAttribute on a base class is not seen and only one
            // declared on the type itself counts.
            var attributes = type.GetCustomAttributes(typeof(RemoteAttribute), false);

            if (attributes.Length == 0)
            {
                return null;
            }

            return attributes.First() as RemoteAttribute;
        }

        /// <summary>
        /// Gets remote settings
        /// </summary>
        /// <param name="remote"></param>
        /// <returns></returns>
        private static RemoteSetting[] GetRemoteSettings(IRemote remote)
        {
            return GetRemoteSettings(remote.GetType());
        }

        /// <summary>
        /// Gets remote settings
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static RemoteSetting[] GetRemoteSettings(Type type)
        {
            var list = new List<RemoteSetting>();

            // FlattenHierarchy combined with Static also returns public static fields declared on
            // base classes.
            var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            foreach (var field in fields)
            {
                var attributes = field.GetCustomAttributes(typeof(SettingAttribute), true);

                if (attributes.Length > 0)
                {
                    // A field holding null at discovery time is skipped, so it never gets a stored
                    // value loaded or saved.
                    if (field.GetValue(null) == null)
                    {
                        logger.Warn("Ignoring null setting '" + field.Name + "' in remote '" + type.Name + "'");
                        continue;
                    }

                    var attribute = (SettingAttribute)attributes[0];

                    // DefaultValue is whatever the field holds at the moment of discovery, and it
                    // becomes the fallback when no stored value exists.
                    list.Add(new RemoteSetting()
                        {
                            Key = field.Name,
                            Description = attribute.Description,
                            DefaultValue = field.GetValue(null),
                            Field = field
                        });
                }
            }

            return list.ToArray();
        }

        private static byte[] GetRemoteIcon(IRemote remote, string name)
        {
            return GetRemoteIcon(remote.GetType(), name);
        }

        private static byte[] GetRemoteIcon(Type type, string name)
        {
            // No icon name means no icon and no warning.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // Assembly resource
            var assembly = Assembly.GetAssembly(type);
            // Embedded resource
            var data = GetIconResource(assembly, name);

            // File resource
            if (data == null)
            {
                data = Utility.GetImageBytes(name);
            }

            // System.Drawing.SystemIcons resource
            if (data == null)
            {
                data = Utility.GetIconImageBytes(name);
            }

            // Each source is tried only when the previous one returned null; a name found nowhere
            // is logged and null is returned.
            if (data == null)
            {
                logger.Warn("Could not find icon: " + name);
            }

            return data;
        }

        private static byte[] GetIconResource(Assembly assembly, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            try
            {
                if (assembly != null)
                {
                    var manifestNames = assembly.GetManifestResourceNames();
                    
                    foreach (var manifestName in manifestNames)
                    {
                        // The resource name must match exactly, including case and any namespace
                        // prefix.
                        if (manifestName == name)
                        {
                            using (var manifestStream = assembly.GetManifestResourceStream(manifestName))
                            {
                                using (var reader = new BinaryReader(manifestStream))
                                {
                                    // The whole stream is read in one call, with its length cast
                                    // to int.
                                    return reader.ReadBytes((int)manifestStream.Length);
                                }
                            }
                        }
                    }

                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // Any exception while reading resources is treated as no icon, letting
                // GetRemoteIcon fall through to the file and system-icon lookups.
                return null;
            }
        }

        /// <summary>
        /// Creates an instance of a registered remote (null when there is none)
        /// </summary>
        public IRemote Create(string id)
        {
            // Resolves through GetRemoteInstance, which reads Providers.Remotes rather than this
            // object's dictionary directly.
            return GetRemoteInstance(id);
        }

        public static IRemote GetRemoteInstance(string id)
        {
            // The ID must match exactly, so loose names should go through Find first; an unknown
            // ID yields null.
            var r = Providers.Remotes[id];

            if (r == null)
            {
                return null;
            }

            IRemote remote = null;

            // remote.Object is already an instance
            if (r.Object is IRemote)
            {
                remote = (IRemote)r.Object;
            }
            else // remote.Object is a Type
            {
                try
                {
                    // Needs a public parameterless constructor; a missing or throwing constructor
                    // is logged and gives null. If Object is neither an IRemote nor a Type, the as
                    // cast yields null and CreateInstance throws, which is caught the same way.
                    remote = Activator.CreateInstance(r.Object as Type) as IRemote;
                }
                catch (Exception ex)
                {
                    logger.WarnException("Could not create instance of remote: " + id, ex);
                    return null;
                }
            }

            return remote;
        }

        /// <summary>
        /// Loads remote settings from provider
        /// </summary>
        /// <param name="remote">BaseRemote remote</param>
        public void LoadSettingsLegacy(Remote remote)
        {
            foreach (var setting in remote.Settings)
            {
                // Legacy keys use the type's full name, so a type MyNamespace.Volume with setting
                // Step reads "MyNamespace.Volume_Step".
                var name = (remote.Object as Type).FullName + "_" + setting.Key;
                // The stored value goes into the setting record only; the static field is not
                // written here.
                setting.Value = Providers.Settings.GetQualified(name, setting.DefaultValue);
            }
        }

        /// <summary>
        /// Loads remote settings from provider
        /// </summary>
        /// <param name="remote">BaseRemote remote</param>
        public void LoadSettings(Remote remote)
        {
            // Legacy
            if (remote.Object is Type)
            {
                // Only type-backed remotes have legacy keys, since the key needs the Type's
                // FullName; the ID-keyed loop below runs afterwards and assigns Value again.
                this.LoadSettingsLegacy(remote);
            }

            foreach (var setting in remote.Settings)
            {
                var name = remote.ID + "_" + setting.Key;
                // The key is the ID plus "_" plus the field name, for example "Core.Volume_Step",
                // and DefaultValue is returned when nothing is stored.
                setting.Value = Providers.Settings.GetQualified(name, setting.DefaultValue);
                // Writing the static field makes the value visible to every instance of the
                // remote's type at once.
                setting.Field.SetValue(null, setting.Value);
            }
        }

        /// <summary>
        /// Loads settings for all remotes
        /// </summary>
        public void LoadAllSettings()
        {
            // Loading neither adds nor removes dictionary entries, so enumerating the values
            // during it is allowed.
            foreach (var remote in this)
            {
                this.LoadSettings(remote);
            }
        }

        /// <summary>
        /// Saves remote settings to provider
        /// </summary>
        /// <param name="remote">BaseRemote remote</param>
        public void SaveSettings(Remote remote)
        {
            foreach (var setting in remote.Settings)
            {
                var name = remote.ID + "_" + setting.Key;
                // The live field value is read back first, so changes made since loading are
                // captured.
                setting.Value = setting.Field.GetValue(null);

                // Both operands are typed object, so this is a reference comparison.
                if (setting.Value != setting.DefaultValue)
                {
                    Providers.Settings.PutQualified(name, setting.Value);
                }
            }
        }

        /// <summary>
        /// Saves settings for all remotes
        /// </summary>
        public void SaveAllSettings()
        {
            foreach (var remote in this)
            {
                this.SaveSettings(remote);
            }
        }

        public void InitilizeFileSystemWatcher()
        {
        }
        void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    break;

                case WatcherChangeTypes.Deleted:
                    break;

                case WatcherChangeTypes.Changed:
                case WatcherChangeTypes.Created | WatcherChangeTypes.Deleted:
                    break;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A System.Collections.Generic.IEnumerator&lt;Remote&gt; that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<Remote> GetEnumerator()
        {
            // Enumerates the dictionary values in the dictionary's own order; adding remotes
            // during enumeration throws InvalidOperationException.
            return this.remotes.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An System.Collections.IEnumerator object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.remotes.Values.GetEnumerator();
        }

        /// <summary>
        /// Creates a SHA-256 hash of a string
        /// </summary>
        /// <param name="s">Input string</param>
        private static string GenerateGuid(string s)
        {
            // Only the ID is passed in, so nothing but author and name feeds the Guid.
            return Cryptography.GetSHA256(s);
        }

        /// <summary>
        /// Gets the remote id
        /// </summary>
        /// <param name="author">Author</param>
        /// <param name="name">Name</param>
        /// <returns>Remote ID</returns>
        private string GetRemoteID(string author, string name)
        {
            // Uses the same Author.Name form as the static GetRemoteID, so IDs from either path
            // agree.
            return author + "." + name;
        }
    }
}

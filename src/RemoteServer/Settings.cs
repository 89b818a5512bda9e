/*
 * Keeps settings as text by key in one static dictionary guarded by a single lock. The typed
 * getters convert the stored text back to the type of the default they are given. Every put
 * rewrites the whole file named by the last Load. SettingsProvider and the shared Providers
 * instances read and write this same store, so remote settings share its key space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RemoteServer.Extensibility;

namespace RemoteServer
{
    /// <summary>
    /// The settings store: typed values by key, kept in memory and, once Load has named a file,
    /// saved to that file (a list of Setting2 records as XML) on every change.
    /// </summary>
    public static class Settings
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly object lockObject = new object();
        private static Dictionary<string, Setting2> values = new Dictionary<string, Setting2>();
        private static string file;

        public static void Load(string path)
        {
            lock (lockObject)
            {
                file = path;
                // The store is cleared even when the file does not exist, so Load also resets it.
                // A file that fails to deserialize throws out of Load, leaving the store empty but
                // the file still set.
                values.Clear();
                if (File.Exists(path))
                {
                    using (var stream = File.OpenRead(path))
                    {
                        var list = (List<Setting2>)Serializer.Deserialize(stream);
                        foreach (var setting in list)
                        {
                            // When the file holds duplicate keys, the last one wins.
                            values[setting.Key] = setting;
                        }
                    }
                }
            }
        }

        public static bool GetBool(string key, bool def)
        {
            // The cast relies on GetValue returning a value of the default's type.
            return (bool)GetValue(key, def);
        }

        public static void PutBool(string key, bool value)
        {
            PutValue(key, value);
        }

        public static int GetInt(string key, int def)
        {
            return (int)GetValue(key, def);
        }

        public static void PutInt(string key, int value)
        {
            PutValue(key, value);
        }

        public static string GetString(string key, string def)
        {
            return (string)GetValue(key, def);
        }

        public static void PutString(string key, string value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// The stored value converted to the type of the default, or the default when the key is
        /// missing or its text does not convert.
        /// </summary>
        public static object GetValue(string key, object def)
        {
            Setting2 setting;
            lock (lockObject)
            {
                // Only the lookup is locked; the conversion below works on the record already
                // read.
                if (!values.TryGetValue(key, out setting))
                {
                    return def;
                }
            }
            try
            {
                // With a null or string default, the raw text is returned without conversion.
                if (def == null || def is string)
                {
                    return setting.Value;
                }
                var type = def.GetType();
                if (def is StringEnum)
                {
                    return ((StringEnum)def).Parse(setting.Value);
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, setting.Value, true);
                }
                if (type.IsPrimitive)
                {
                    // Invariant culture matches how PutValue writes numbers, so "1.5" reads back
                    // as 1.5 whatever the machine's locale. Text that does not convert, such as
                    // "abc" for an int default, is logged and the default is returned.
                    return Convert.ChangeType(setting.Value, type, System.Globalization.CultureInfo.InvariantCulture);
                }
                // Any other type is built through a constructor that takes the stored string.
                return Activator.CreateInstance(type, setting.Value);
            }
            catch (Exception ex)
            {
                logger.WarnException("Invalid value for setting '" + key + "': " + setting.Value, ex);
                return def;
            }
        }

        public static void PutValue(string key, object value)
        {
            lock (lockObject)
            {
                // Values are stored as invariant-culture text. The save runs while the lock is
                // still held, so concurrent puts cannot interleave their writes.
                values[key] = new Setting2
                {
                    Key = key,
                    Value = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
                    Type = GetSettingType(value)
                };
                Save();
            }
        }

        private static SettingType2 GetSettingType(object value)
        {
            if (value is int) return SettingType2.Int;
            if (value is bool) return SettingType2.Bool;
            if (value is string) return SettingType2.String;
            if (value is Enum || value is StringEnum) return SettingType2.Enum;
            // Any other non-null value, a double for example, is tagged Keys.
            return value == null ? SettingType2.None : SettingType2.Keys;
        }

        private static void Save()
        {
            // Until Load has named a file, values live only in memory.
            if (file == null)
            {
                return;
            }
            try
            {
                using (var stream = File.Create(file))
                {
                    // Sorting by key makes the file's order independent of insertion order.
                    Serializer.Serialize(stream, values.Values.OrderBy(s => s.Key).ToList());
                }
            }
            catch (Exception ex)
            {
                // A failed save is only logged; the value in memory stays changed.
                logger.WarnException("Could not save settings: " + file, ex);
            }
        }

        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            // A new XmlSerializer is built on every use.
            get { return new System.Xml.Serialization.XmlSerializer(typeof(List<Setting2>)); }
        }
    }

    /// <summary>
    /// The settings of the remotes, stored under qualified names ("Author.Name_Field").
    /// </summary>
    public class SettingsProvider
    {
        public object GetQualified(string name, object defaultValue)
        {
            return Settings.GetValue(name, defaultValue);
        }

        public void PutQualified(string name, object value)
        {
            Settings.PutValue(name, value);
        }
    }

    public static class Providers
    {
        public static readonly RemoteProvider Remotes = new RemoteProvider();
        public static readonly SettingsProvider Settings = new SettingsProvider();
    }

    public static class Keys
    {
        /// <summary>
        /// A new random key of 32 hex digits.
        /// </summary>
        public static string GenerateKey()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}

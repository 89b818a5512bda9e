/*
 * Attributes that mark a class as a remote and its static fields as user settings. RemoteSetting
 * pairs such a field with its key, description, default and current value.
 */
using System;
using System.Reflection;

namespace RemoteServer.Extensibility
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RemoteAttribute : Attribute
    {
        /// <summary>
        /// Leaves Description, Author and Icon null.
        /// </summary>
        public RemoteAttribute(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// FriendlyName, Hidden and Service can be set only through named arguments, because no
        /// constructor takes them.
        /// </summary>
        public RemoteAttribute(string name, string description, string author, string icon = null)
        {
            this.Name = name;
            this.Description = description;
            this.Author = author;
            this.Icon = icon;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Icon { get; set; }
        public string FriendlyName { get; set; }
        public bool Hidden { get; set; }
        public bool Service { get; set; }
    }

    /// <summary>
    /// Marks a public static field of a remote as a setting the user can change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SettingAttribute : Attribute
    {
        public SettingAttribute(string description, bool canWrite = true)
        {
            this.Description = description;
            this.CanWrite = canWrite;
            // Every setting starts optional. The named argument IsOptional = false is the only way
            // to make one required.
            this.IsOptional = true;
        }

        public string Description { get; set; }
        public bool CanWrite { get; set; }
        public bool IsOptional { get; set; }
    }

    public class RemoteSetting
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public object DefaultValue { get; set; }
        public object Value { get; set; }
        public FieldInfo Field { get; set; }
    }
}

/*
 * Classes of the message protocol between server and remotes. An rPacket carries a handshake, a
 * remote list, layouts or an action to run, and layouts nest controls, themes and actions. Every
 * value-type field is nullable, so an absent value can be told apart from zero or false. rAction
 * builds actions fluently, and rExtras reads their extras by case-insensitive key or by position,
 * falling back to defaults.
 */
using System.Collections.Generic;

namespace RemoteServer.Extensibility
{
    /// <summary>
    /// One message of the packet protocol. Only the fields that are set go on the wire.
    /// </summary>
    public class rPacket
    {
        public sbyte? Action;
        public sbyte? Response;
        public string Source;
        public string Destination;
        public string Session;
        public int? Version;
        public string Password;
        public sbyte? Security;
        public bool? KeepAlive;
        public int? Hash;
        public string ID;
        public rCapabilities Capabilities;
        public rRemotes Remotes;
        public rLayout Layout;
        public List<rLayout> Layouts;
        public rAction Run;
    }

    public class rCapabilities
    {
        public bool? Actions;
        public bool? Grid;
        public bool? Sync;
        public bool? Fast;
    }

    public class rRemotes
    {
        public int? Hash;
        public rRemote[] Remotes;
    }

    public class rRemote
    {
        public string ID;
        public string Name;
        public string Description;
        public string Author;
        public string FriendlyName;
        public string Guid;
        public string Source;
        public bool? Hidden;
        public byte[] Icon;
    }

    public class rLayout
    {
        public string ID;
        public int? Hash;
        public string Error;
        public sbyte? Orientation;
        public bool? NoScroll;
        public rControl Default;
        public List<rControl> Controls;
        public List<rAction> Actions;
        public rTheme Light;
        public rTheme Dark;
        public string Color;
        public string LightColor;
        public string DarkColor;
        public rAction OnLaunch;
        public rAction OnPause;
        public rAction OnResume;
        public rAction OnVolumeUp;
        public rAction OnVolumeDown;
    }

    public class rControl
    {
        public string ID;
        public sbyte? Type;
        public string Text;
        public string Title;
        public string Hint;
        public sbyte? Icon;
        public byte[] Image;
        public sbyte? Sign;
        public bool? Checked;
        public bool? MultiLine;
        public int? Progress;
        public int? ProgressMax;
        public int? Index;
        public int? Item;
        public sbyte? TextAlign;
        public sbyte? Scroll;
        public sbyte? Visibility;
        public sbyte? Size;
        /// <summary>
        /// Several sizes come in pairs: the sbyte field holds -128..127, and the matching ...32
        /// field is an int.
        /// </summary>
        public int? Size32;
        public sbyte? Weight;
        public int? Weight32;
        public sbyte? Width;
        public int? Width32;
        public sbyte? Height;
        public int? Height32;
        public sbyte? Margin;
        public int? Margin32;
        public sbyte? MarginLeft;
        public sbyte? MarginTop;
        public sbyte? MarginRight;
        public sbyte? MarginBottom;
        public sbyte? Padding;
        public int? Padding32;
        public bool? AlignLeft;
        public bool? AlignTop;
        public bool? AlignRight;
        public bool? AlignBottom;
        public bool? CenterHorizontal;
        public bool? CenterVertical;
        public int? X;
        public int? Y;
        public int? W;
        public int? H;
        public int? R;
        public rTheme Light;
        public rTheme Dark;
        public string Color;
        public string LightColor;
        public string DarkColor;
        /// <summary>
        /// Controls nest: a container lists its child controls here, each an rControl of its own.
        /// </summary>
        public rControl[] Children;
        public rAction OnAction;
        public rAction OnCancel;
        public rAction OnChange;
        public rAction OnClick;
        public rAction OnDone;
        public rAction OnDoubleTap;
        public rAction OnDown;
        public rAction OnFlick;
        public rAction OnHold;
        public rAction OnItem;
        public rAction OnLong;
        public rAction OnMultiTap;
        public rAction OnProgress;
        public rAction OnStart;
        public rAction OnStop;
        public rAction OnTap;
        public rAction OnTouchDelta;
        public rAction OnTouchAbs;
        public rAction OnTouchEnd;
        public rAction OnTouchStart;
        public rAction OnTouchSize;
        public rAction OnUp;
    }

    public class rTheme
    {
        public string Normal;
        public string Active;
        public string Focus;
        public string Color;
        public string TextColor;
        public string BackColorStart;
        public string BackColorEnd;
        public string ButtonColorStart;
        public string ButtonColorEnd;
        public string ButtonBorderColor;
        public string ToggledColorStart;
        public string ToggledColorEnd;
        public int? ButtonBorder;
        public int? ButtonCorners;
    }

    /// <summary>
    /// A named action, the remote it is meant for, and its extras.
    /// </summary>
    public class rAction
    {
        public string Name;
        public string Target;
        public rExtras Extras;

        public rAction()
        {
        }

        public rAction(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Lets a string be assigned where an rAction is expected, e.g. OnClick = "next". A null
        /// string gives a null action rather than an action with no name.
        /// </summary>
        public static implicit operator rAction(string name)
        {
            return name == null ? null : new rAction(name);
        }

        public rAction Put(string key, string value)
        {
            // Extras are created on the first Put, so an action with no extras keeps Extras null.
            if (this.Extras == null)
            {
                this.Extras = new rExtras();
            }
            this.Extras.Values.Add(new rExtra { Key = key, Value = value });
            // Returning this allows chaining. For example, new rAction("seek").Put("pos",
            // "5").Put(true) holds (pos, "5") and then (null, "True").
            return this;
        }

        public rAction Put(string value)
        {
            // A value without a key can be read back only by position, because Find skips null
            // keys.
            return this.Put(null, value);
        }

        public rAction Put(int value)
        {
            return this.Put(null, value.ToString());
        }

        public rAction Put(bool value)
        {
            // bool.ToString gives "True" or "False", and GetBool parses either back regardless of
            // case.
            return this.Put(null, value.ToString());
        }
    }

    public class rExtra
    {
        public string Key;
        public string Value;
    }

    /// <summary>
    /// The extras of an action, read by key (in any case) or by position.
    /// </summary>
    public class rExtras : IEnumerable<rExtra>
    {
        /// <summary>
        /// Values may be set to null from outside. Length, Find and the enumerator treat null as
        /// empty.
        /// </summary>
        public List<rExtra> Values = new List<rExtra>();

        public static rExtras Empty
        {
            // Returns a new instance on every call, so adding to it never affects another caller's
            // extras.
            get { return new rExtras(); }
        }

        public int Length
        {
            get { return this.Values == null ? 0 : this.Values.Count; }
        }

        public string GetStr(string key, string def = null)
        {
            var extra = this.Find(key);
            return extra == null ? def : extra.Value;
        }

        public string GetStr(int index, string def = null)
        {
            // An out-of-range index gives def: with two extras, GetStr(2) and GetStr(-1) both
            // return def.
            return index >= 0 && index < this.Length ? this.Values[index].Value : def;
        }

        public int GetInt(string key, int def = 0)
        {
            int value;
            // A missing key and an unparsable value both give def. For example, "12" gives 12, and
            // "abc" gives 0 with the default def.
            return int.TryParse(this.GetStr(key), out value) ? value : def;
        }

        public bool GetBool(string key)
        {
            bool value;
            // Returns false unless the value parses and is true. "True" and "true" give true,
            // while a missing key, "yes" or "1" give false.
            return bool.TryParse(this.GetStr(key), out value) && value;
        }

        private rExtra Find(string key)
        {
            if (this.Values == null)
            {
                return null;
            }
            // The first extra whose key matches ignoring case wins, so GetStr("A") finds an extra
            // added as "a". A null key argument matches nothing.
            return this.Values.Find(e => e.Key != null && e.Key.EqualsIgnoreCase(key));
        }

        public IEnumerator<rExtra> GetEnumerator()
        {
            return (this.Values ?? new List<rExtra>()).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}

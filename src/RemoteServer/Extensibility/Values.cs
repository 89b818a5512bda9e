using System;
using System.Collections.Generic;

namespace RemoteServer.Extensibility
{
    /// <summary>
    /// A key sequence setting, written as text ("ctrl+shift+up", "VOLUME_UP").
    /// </summary>
    public class KeySeq
    {
        public KeySeq()
        {
        }

        public KeySeq(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }

        public static implicit operator KeySeq(string text)
        {
            return text == null ? null : new KeySeq(text);
        }

        public override string ToString()
        {
            return this.Text;
        }
    }

    /// <summary>
    /// A choice among named values, kept as the index of the current one.
    /// </summary>
    public class StringEnum
    {
        public StringEnum(int current, string[] values)
        {
            this.Current = current;
            this.Values = values;
        }

        public int Current { get; set; }

        public string[] Values { get; private set; }

        public string CurrentValue
        {
            get { return this.Values[this.Current]; }
        }

        /// <summary>
        /// The same choices with the named one current (by name in any case).
        /// </summary>
        public StringEnum Parse(string value)
        {
            var index = Array.FindIndex(this.Values, v => v.EqualsIgnoreCase(value));
            if (index < 0)
            {
                throw new FormatException("Not one of " + string.Join(", ", this.Values) + ": " + value);
            }
            return new StringEnum(index, this.Values);
        }

        public override string ToString()
        {
            return this.CurrentValue;
        }
    }

    /// <summary>
    /// A value that tells whether setting it changed it.
    /// </summary>
    public class Changing<T>
    {
        private T value;
        private bool isSet;

        /// <summary>
        /// Stores the value; true when it differs from the last one (or none was set).
        /// </summary>
        public bool Set(T value)
        {
            var changed = !this.isSet || !EqualityComparer<T>.Default.Equals(this.value, value);
            this.value = value;
            this.isSet = true;
            return changed;
        }

        /// <summary>
        /// Forgets the last value, so the next Set reports a change.
        /// </summary>
        public void Reset()
        {
            this.isSet = false;
        }

        public static implicit operator T(Changing<T> changing)
        {
            return changing.value;
        }
    }
}

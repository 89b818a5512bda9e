/*
 * Turns an object graph into a sequence of IWriter calls by reflecting over public instance fields
 * only; properties are not written. Serialize wraps the root in WriteStart and WriteEnd.
 * WriteFields and WriteValue then recurse into each other for nested objects and lists, giving
 * every value its position among its non-null siblings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RemoteServer.Objects
{
    /// <summary>
    /// Writes an object's public fields that are set, by name, through an IWriter: nested objects
    /// as dictionaries, arrays and lists of objects as arrays.
    /// </summary>
    public class ObjectsSerializer
    {
        private IWriter writer;

        public ObjectsSerializer(IWriter writer)
        {
            this.writer = writer;
        }

        public void Serialize(object obj)
        {
            this.writer.WriteStart();
            this.WriteFields(obj);
            this.writer.WriteEnd();
        }

        private void WriteFields(object obj)
        {
            // Null fields are dropped before positions are counted. With fields A, B = null and C,
            // A is First and C is Last.
            var values = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => new KeyValuePair<string, object>(f.Name, f.GetValue(obj)))
                .Where(kv => kv.Value != null)
                .ToList();
            for (int i = 0; i < values.Count; i++)
            {
                this.WriteValue(values[i].Key, values[i].Value, GetPosition(i, values.Count));
            }
        }

        private void WriteValue(string name, object value, WriterPosition pos)
        {
            // byte[] is tested before IList because a byte array also implements IList. In the
            // other order it would be written as an array of numbers instead of as binary.
            if (value is int) this.writer.Write(name, (int)value, pos);
            else if (value is bool) this.writer.Write(name, (bool)value, pos);
            else if (value is string) this.writer.Write(name, (string)value, pos);
            else if (value is byte[]) this.writer.Write(name, (byte[])value, pos);
            else if (value is sbyte) this.writer.Write(name, (sbyte)value, pos);
            else if (value is double) this.writer.Write(name, (double)value, pos);
            else if (value is IList)
            {
                // Null items are left out, and every item is written under the list's name, which
                // array-aware writers drop.
                var items = ((IList)value).Cast<object>().Where(o => o != null).ToList();
                this.writer.WriteStartArray(name, pos);
                for (int i = 0; i < items.Count; i++)
                {
                    this.WriteValue(name, items[i], GetPosition(i, items.Count));
                }
                this.writer.WriteEndArray(name);
            }
            else
            {
                // Anything not matched above is written as a dictionary of its own public fields,
                // including number types other than int, sbyte and double. The graph must have no
                // cycles, because nothing tracks the objects already visited.
                this.writer.WriteStartDictionary(name, pos);
                this.WriteFields(value);
                this.writer.WriteEndDictionary(name);
            }
        }

        private static WriterPosition GetPosition(int index, int count)
        {
            // Index 0 is checked first, so a lone value is First and never Last.
            if (index == 0)
            {
                return WriterPosition.First;
            }
            return index == count - 1 ? WriterPosition.Last : WriterPosition.Middle;
        }
    }

    /// <summary>
    /// One value read by an IReader: a dictionary or an array holds its Children.
    /// </summary>
    public class ReaderElement
    {
        public string Name { get; set; }
        public ReaderTypes Type { get; set; }
        public object Value { get; set; }
        public ReaderElement[] Children { get; set; }
    }
}

/*
 * Builds typed objects from a ReaderElement tree by reflection, for any IReader such as the binary
 * or JSON one. Deserialize reads only the first element and converts it to the requested type.
 * Dictionaries become new instances whose public fields are matched to children by name, arrays
 * become arrays or generic lists, and plain values are converted with Convert.ChangeType.
 */
using NLog;
using System;
using System.Collections;
using System.Reflection;

namespace RemoteServer.Objects
{
    public class ObjectsDeserializer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private IReader reader;

        public ObjectsDeserializer(IReader reader)
        {
            this.reader = reader;
        }

        public T Deserialize<T>()
        {
            ReaderElement root = this.reader.Read();
            return (T)this.ConvertElementToObject(root, typeof(T));
        }

        private object ConvertElementToObject(ReaderElement e, Type t)
        {
            // Any non-dictionary element, whether the root or an array item, is converted to t or
            // to the type inside Nullable; for example, a double 3.0 requested as int? becomes 3.
            if (e.Type != ReaderTypes.Dictionary)
            {
                // An array element that is a plain value (an int, a string...) is that value.
                return Convert.ChangeType(e.Value, Nullable.GetUnderlyingType(t) ?? t);
            }

            // Requires a public parameterless constructor on t.
            object result = Activator.CreateInstance(t);

            foreach (ReaderElement child in e.Children)
            {
                FieldInfo field = null;
                try
                {
                    // Only public fields are matched, by exact case-sensitive name, and properties
                    // are never set. A lookup that throws is treated like a missing field.
                    field = t.GetField(child.Name);
                }
                catch (Exception)
                {
                }

                // Unknown names are logged at trace level and skipped, so extra data does not fail
                // the call, and fields with no matching child keep their defaults.
                if (field == null)
                {
                    logger.Trace("Missing field '" + child.Name + "'");
                    continue;
                }

                switch (child.Type)
                {
                    // For integer fields Convert.ChangeType rounds a fractional number to even, so
                    // 2.5 stored into an int field gives 2.
                    case ReaderTypes.Int:
                    case ReaderTypes.Number:
                        // A JSON number carries no type of its own: it takes the field's (sbyte, int...).
                        field.SetValue(result, Convert.ChangeType(child.Value, Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType));
                        break;

                    case ReaderTypes.String:
                    case ReaderTypes.Bool:
                    case ReaderTypes.Binary:
                    case ReaderTypes.Byte:
                        // Stored without conversion, so the field type must already match the
                        // value read, such as sbyte for a Byte element and byte[] for Binary.
                        field.SetValue(result, child.Value);
                        break;

                    case ReaderTypes.Dictionary:
                        field.SetValue(result, ConvertElementToObject(child, field.FieldType));
                        break;

                    case ReaderTypes.Array:
                        // Array fields get an array of exactly the right length, with each item
                        // converted to the element type.
                        if (field.FieldType.IsArray)
                        {
                            Type type = field.FieldType.GetElementType();
                            Array array = Array.CreateInstance(type, child.Children.Length);
                            for (int i = 0; i < child.Children.Length; i++)
                            {
                                array.SetValue(this.ConvertElementToObject(child.Children[i], type), i);
                            }
                            field.SetValue(result, array);
                        }
                        else
                        {
                            // Any other target is created and used as a non-generic IList whose
                            // item type is its first generic argument; for example, List<int> is
                            // filled with ints.
                            IList list = (IList)Activator.CreateInstance(field.FieldType);
                            foreach (ReaderElement c in child.Children)
                            {
                                list.Add(ConvertElementToObject(c, field.FieldType.GetGenericArguments()[0]));
                            }
                            field.SetValue(result, list);
                        }
                        break;
                }
            }
            return result;
        }
    }
}

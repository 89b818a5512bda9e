/*
 * Converts between the program's element model and JSON text through Json.NET. JsonObjectsWriter
 * receives the calls an ObjectsSerializer makes and turns each named value into a property, or
 * into a bare item when it is inside an array. JsonObjectsReader walks the token stream
 * recursively and builds a ReaderElement tree. StringStream is a MemoryStream that returns
 * everything written to it as text, so a writer can fill it and the caller can read the result
 * once the writer is disposed. WriterPosition is accepted by every write but never changes the
 * output here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace RemoteServer.Objects.JSON
{
    /// <summary>
    /// Writes the serializer's output as JSON: dictionaries as objects, binary as base64.
    /// </summary>
    public class JsonObjectsWriter : IWriter
    {
        /// <summary>
        /// Wraps a StreamWriter it creates around the caller's stream. Dispose only flushes it and
        /// closes neither, so the stream stays usable afterwards.
        /// </summary>
        private JsonTextWriter writer;
        private bool ignoreBinary;

        public JsonObjectsWriter(Stream stream, bool compact, bool ignoreBinary)
        {
            // UTF8Encoding(false) leaves out the byte order mark, so the first byte in the stream
            // is the JSON itself.
            this.writer = new JsonTextWriter(new StreamWriter(stream, new UTF8Encoding(false)));
            this.writer.Formatting = compact ? Formatting.None : Formatting.Indented;
            this.ignoreBinary = ignoreBinary;
        }

        public void WriteStart()
        {
            this.writer.WriteStartObject();
        }

        public void WriteEnd()
        {
            this.writer.WriteEndObject();
        }

        public void WriteStartDictionary(string name, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteStartObject();
        }

        public void WriteEndDictionary(string name)
        {
            this.writer.WriteEndObject();
        }

        public void WriteStartArray(string name, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteStartArray();
        }

        public void WriteEndArray(string name)
        {
            this.writer.WriteEndArray();
        }

        public void Write(string name, int value, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteValue(value);
        }

        public void Write(string name, bool value, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteValue(value);
        }

        public void Write(string name, string value, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteValue(value);
        }

        /// <summary>
        /// With ignoreBinary set nothing is written, not even the property name, so the field is
        /// simply absent from the JSON.
        /// </summary>
        public void Write(string name, byte[] value, WriterPosition pos)
        {
            if (!this.ignoreBinary)
            {
                this.WriteName(name);
                this.writer.WriteValue(Convert.ToBase64String(value));
            }
        }

        public void Write(string name, sbyte value, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteValue(value);
        }

        public void Write(string name, double value, WriterPosition pos)
        {
            this.WriteName(name);
            this.writer.WriteValue(value);
        }

        /// <summary>
        /// Items of an array are written without their name.
        /// </summary>
        private void WriteName(string name)
        {
            // Inside an array Json.NET is in the Array write state, where a property name would be
            // invalid. Array items therefore arrive with the array's own name, and that name is
            // dropped here.
            if (this.writer.WriteState != WriteState.Array)
            {
                this.writer.WritePropertyName(name);
            }
        }

        public void Dispose()
        {
            this.writer.Flush();
        }
    }

    /// <summary>
    /// Reads JSON into elements: objects as dictionaries, whole numbers as Int, other numbers as
    /// Number.
    /// </summary>
    public class JsonObjectsReader : IReader
    {
        private JsonTextReader reader;

        public JsonObjectsReader(Stream stream)
        {
            this.reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8));
        }

        public ReaderElement Read()
        {
            // Read moves to the first token of the next value. ReadValue then consumes that value
            // whole and leaves the reader on its last token.
            return this.reader.Read() ? this.ReadValue("Root") : null;
        }

        public ReaderElement[] ReadAll()
        {
            var elements = new List<ReaderElement>();
            ReaderElement element;
            while ((element = this.Read()) != null)
            {
                elements.Add(element);
            }
            return elements.ToArray();
        }

        private ReaderElement ReadValue(string name)
        {
            // The raw token value is kept for scalars. For objects and arrays it is null.
            var element = new ReaderElement { Name = name, Value = this.reader.Value };
            var children = new List<ReaderElement>();
            switch (this.reader.TokenType)
            {
                case JsonToken.StartObject:
                    element.Type = ReaderTypes.Dictionary;
                    // The loop ends at the first token that is not a property name, which in
                    // well-formed JSON is the EndObject. After each nested ReadValue the reader
                    // sits on that value's last token, so the next Read lands on the following
                    // property name.
                    while (this.reader.Read() && this.reader.TokenType == JsonToken.PropertyName)
                    {
                        var childName = (string)this.reader.Value;
                        this.reader.Read();
                        children.Add(this.ReadValue(childName));
                    }
                    break;
                case JsonToken.StartArray:
                    element.Type = ReaderTypes.Array;
                    while (this.reader.Read() && this.reader.TokenType != JsonToken.EndArray)
                    {
                        // Array items have no names of their own, so each one gets the array's
                        // name, mirroring how the writer drops them.
                        children.Add(this.ReadValue(name));
                    }
                    break;
                case JsonToken.Integer:
                    element.Type = ReaderTypes.Int;
                    // Json.NET reads whole numbers as 64-bit values. Convert.ToInt32 throws an
                    // OverflowException for anything outside the int range, for example
                    // 3000000000.
                    element.Value = Convert.ToInt32(this.reader.Value);
                    break;
                case JsonToken.Float:
                    element.Type = ReaderTypes.Number;
                    element.Value = Convert.ToDouble(this.reader.Value);
                    break;
                case JsonToken.Boolean:
                    element.Type = ReaderTypes.Bool;
                    break;
                // Strings and every other token, such as null, are typed String and keep their raw
                // token value.
                default:
                    element.Type = ReaderTypes.String;
                    break;
            }
            // Scalars get an empty array, never null, so callers can walk Children without a null
            // check.
            element.Children = children.ToArray();
            return element;
        }

        public void Dispose()
        {
            this.reader.Close();
        }
    }

    /// <summary>
    /// A memory stream that is read from or written to as a string.
    /// </summary>
    public class StringStream : MemoryStream
    {
        private Encoding encoding;

        public StringStream(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public StringStream(string value)
            : base(Encoding.UTF8.GetBytes(value))
        {
            this.encoding = Encoding.UTF8;
        }

        public override string ToString()
        {
            // ToArray copies the whole buffer regardless of Position, so the text includes
            // everything written so far.
            return this.encoding.GetString(this.ToArray());
        }
    }
}

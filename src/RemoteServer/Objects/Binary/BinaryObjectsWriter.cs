/*
 * Emits the binary token format that BinaryObjectsReader reads, acting as the IWriter that
 * ObjectsSerializer drives. Each call writes a token byte, then a zero-terminated UTF-8 name, then
 * the value. Containers are closed by a bare END token, so start and end calls must be balanced
 * for the reader to rebuild the tree. The WriterPosition argument is accepted but not written.
 */
using System;
using System.IO;
using System.Text;

namespace RemoteServer.Objects.Binary
{
    public class BinaryObjectsWriter : IWriter, IDisposable
    {
        protected Stream stream;
        protected BinaryWriter writer;

        public BinaryObjectsWriter(Stream stream)
        {
            this.stream = stream;
            this.writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// The root token carries no name; the reader labels it Root.
        /// </summary>
        public void WriteStart()
        {
            this.writer.Write((byte)Token.ROOT);
        }

        public void WriteEnd()
        {
            this.writer.Write((byte)Token.END);
        }

        public void WriteStartDictionary(string name, WriterPosition pos)
        {
            this.writer.Write((byte)Token.DICTIONARY);
            this.WriteString(name);
        }

        public void WriteStartArray(string name, WriterPosition pos)
        {
            this.writer.Write((byte)Token.ARRAY);
            this.WriteString(name);
        }

        /// <summary>
        /// Dictionaries and arrays end with the same END byte and the name is not written, so only
        /// nesting ties an end to its start.
        /// </summary>
        public void WriteEndDictionary(string name)
        {
            this.WriteEnd();
        }

        public void WriteEndArray(string name)
        {
            this.WriteEnd();
        }

        public void Write(string name, int value, WriterPosition pos)
        {
            this.writer.Write((byte)Token.INTEGER);
            this.WriteString(name);
            this.WriteInt(value);
        }

        public void Write(string name, bool value, WriterPosition pos)
        {
            this.writer.Write((byte)Token.BOOLEAN);
            this.WriteString(name);
            this.writer.Write(value);
        }

        public void Write(string name, string value, WriterPosition pos)
        {
            this.writer.Write((byte)Token.STRING);
            this.WriteString(name);
            this.WriteString(value);
        }

        public void Write(string name, byte[] value, WriterPosition pos)
        {
            this.writer.Write((byte)Token.BINARY);
            this.WriteString(name);
            // The length prefix is a big-endian four-byte int, which ReadBinary checks before it
            // reads the bytes.
            this.WriteInt(value.Length);
            this.writer.Write(value);
        }

        public void Write(string name, sbyte value, WriterPosition pos)
        {
            this.writer.Write((byte)Token.BYTE);
            this.WriteString(name);
            this.writer.Write(value);
        }

        public void Write(string name, double value, WriterPosition pos)
        {
            this.writer.Write((byte)Token.NUMBER);
            this.WriteString(name);
            this.writer.Write(value);
        }

        /// <summary>
        /// A null string writes only the terminator, so it reads back as an empty string.
        /// </summary>
        private void WriteString(string value)
        {
            if (value != null)
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                this.writer.Write(bytes);
            }
            this.writer.Write((byte)0);
        }

        /// <summary>
        /// Example: 1 becomes 00 00 00 01 regardless of host order.
        /// </summary>
        private void WriteInt(int value)
        {
            this.writer.Write(Utility.EnsureByteOrder(BitConverter.GetBytes(value)));
        }

        public void Dispose()
        {
            if (this.writer != null)
            {
                this.writer.Dispose();
            }
        }
    }
}

/*
 * Defines a disposable writer contract that writes named values of six types, inside start and end
 * calls for the whole output, for dictionaries and for arrays.
 */
using System;

namespace RemoteServer.Objects
{
    public interface IWriter : IDisposable
    {
        void WriteStart();
        void WriteEnd();

        /// <summary>
        /// Dictionary and array start calls take a position, but their matching end calls take only
        /// the name.
        /// </summary>
        void WriteStartDictionary(string name, WriterPosition pos);
        void WriteEndDictionary(string name);

        void WriteStartArray(string name, WriterPosition pos);
        void WriteEndArray(string name);

        void Write(string name, int value, WriterPosition pos);
        void Write(string name, bool value, WriterPosition pos);
        void Write(string name, string value, WriterPosition pos);
        void Write(string name, byte[] value, WriterPosition pos);
        void Write(string name, sbyte value, WriterPosition pos);

        // Use with Number
        void Write(string name, double value, WriterPosition pos);
    }

    /// <summary>
    /// Each value or container start says whether its item comes first, in the middle or last.
    /// </summary>
    public enum WriterPosition
    {
        First,
        Middle,
        Last
    }
}

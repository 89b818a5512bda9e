/*
 * Defines a disposable reader contract that returns elements one at a time or all at once, plus an
 * enumeration of eight value kinds.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Objects
{
    public interface IReader : IDisposable
    {
        ReaderElement[] ReadAll();
        ReaderElement Read();
    }

    public enum ReaderTypes
    {
        Int,
        String,
        Bool,
        Array,
        Dictionary,
        Binary,
        Byte,
        Number
    }
}

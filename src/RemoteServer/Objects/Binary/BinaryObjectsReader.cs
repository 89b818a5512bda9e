/*
 * Parses the binary format written by BinaryObjectsWriter into a tree of ReaderElement nodes.
 * Every element starts with a one-byte token, followed by a zero-terminated UTF-8 name and, for
 * values, the payload. Dictionaries, arrays and the root hold children that ReadAll collects until
 * an END token, which Read signals by returning null. Stream and decoding failures are thrown
 * again as ObjectsException. Utility supplies the big-endian conversion shared with the writer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RemoteServer.Objects.Binary
{
    public class BinaryObjectsReader : IReader, IDisposable
    {
        protected Stream stream;
        protected BinaryReader reader;
        public string Name;
        public Object Value;

        public BinaryObjectsReader(Stream stream)
        {
            this.stream = stream;
            this.reader = new BinaryReader(stream);
        }

        /// <summary>
        /// Collects sibling elements until END. The END byte is consumed, so the caller continues
        /// after the container; a stream that ends before END surfaces as ObjectsException from
        /// Read.
        /// </summary>
        public ReaderElement[] ReadAll()
        {
            List<ReaderElement> elements = new List<ReaderElement>();
            while (true)
            {
                ReaderElement element = this.Read();
                if (element == null)
                {
                    break;
                }
                elements.Add(element);
            }
            return elements.ToArray();
        }

        public ReaderElement Read()
        {
            try
            {
                Token token = (Token)this.reader.ReadByte();
                switch (token)
                {
                    // The root token has no name in the data; the name Root is supplied here, and
                    // its children run to the matching END.
                    case Token.ROOT:
                        return new ReaderElement()
                        {
                            Name = "Root",
                            Type = ReaderTypes.Dictionary,
                            Children = ReadAll(),
                        };

                    case Token.DICTIONARY:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Dictionary,
                            Children = ReadAll(),
                        };

                    case Token.ARRAY:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Array,
                            Children = ReadAll(),
                        };

                    // Integers are four bytes in big-endian order, read through ReadInt.
                    case Token.INTEGER:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Int,
                            Value = ReadInt(),
                        };

                    // BinaryReader reads one byte, and any nonzero value counts as true.
                    case Token.BOOLEAN:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Bool,
                            Value = this.reader.ReadBoolean(),
                        };

                    case Token.STRING:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.String,
                            Value = ReadString(),
                        };

                    case Token.BINARY:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Binary,
                            Value = ReadBinary(),
                        };

                    // Stored as one signed byte, so the value is an sbyte, not a byte.
                    case Token.BYTE:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Byte,
                            Value = this.reader.ReadSByte(),
                        };

                    // Doubles use BinaryReader's eight-byte little-endian layout, unlike the
                    // big-endian integers.
                    case Token.NUMBER:
                        return new ReaderElement()
                        {
                            Name = ReadString(),
                            Type = ReaderTypes.Number,
                            Value = this.reader.ReadDouble(),
                        };

                    // END closes the current container; returning null is what stops ReadAll.
                    case Token.END:
                        return null;

                    // A byte that matches no known token stops the parse.
                    default:
                        throw ObjectsException.UnknownToken();
                }
            }
            catch (EndOfStreamException ex)
            {
                throw ObjectsException.EndOfStream(ex);
            }
            catch (IOException ex)
            {
                throw ObjectsException.UnknownIO(ex);
            }
        }

        /// <summary>
        /// Reads bytes up to a zero terminator, which is consumed but not returned. A name or value
        /// therefore cannot contain a zero byte, and an empty string is just the terminator.
        /// </summary>
        private string ReadString()
        {
            try
            {
                List<byte> bytes = new List<byte>();
                byte b = 0;
                while (true)
                {
                    b = this.reader.ReadByte();
                    if (b == 0)
                    {
                        break;
                    }
                    bytes.Add(b);
                }
                return Encoding.UTF8.GetString(bytes.ToArray());
            }
            catch (EndOfStreamException ex)
            {
                throw ObjectsException.EndOfStream(ex);
            }
            catch (IOException ex)
            {
                throw ObjectsException.UnknownIO(ex);
            }
            catch (DecoderFallbackException ex)
            {
                throw ObjectsException.String(ex);
            }
        }

        /// <summary>
        /// Example: the bytes 00 00 01 00 read as 256 on any machine, since EnsureByteOrder first
        /// puts them into the host's order.
        /// </summary>
        private int ReadInt()
        {
            return BitConverter.ToInt32(Utility.EnsureByteOrder(this.reader.ReadBytes(4)), 0);
        }

        private byte[] ReadBinary()
        {
            // A negative length, or one longer than what remains of a seekable stream, is rejected
            // as end of stream before any allocation; Read catches it and turns it into
            // ObjectsException.
            int length = ReadInt();
            if (length < 0 || (this.stream.CanSeek && length > this.stream.Length - this.stream.Position))
            {
                throw new EndOfStreamException();
            }
            return this.reader.ReadBytes(length);
        }

        public void Dispose()
        {
            if (this.reader != null)
            {
                this.reader.Dispose();
            }
        }
    }

    /// <summary>
    /// Converts between host order and the big-endian order used in the data; the same reversal
    /// works in both directions.
    /// </summary>
    internal static class Utility
    {
        public static byte[] EnsureByteOrder(byte[] bytes)
        {
            // Reverses in place, so the array passed in is changed as well as returned.
            if (BitConverter.IsLittleEndian)
            {
                return ReverseBytes(bytes);
            }
            return bytes;
        }

        public static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;
            int highCtr = inArray.Length - 1;

            // Swaps bytes from both ends toward the middle; with an odd length the center byte
            // stays put, so 1 2 3 becomes 3 2 1.
            for (int ctr = 0; ctr < inArray.Length / 2; ctr++)
            {
                temp = inArray[ctr];
                inArray[ctr] = inArray[highCtr];
                inArray[highCtr] = temp;
                highCtr -= 1;
            }
            return inArray;
        }
    }
}

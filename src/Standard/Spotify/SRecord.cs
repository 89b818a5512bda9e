/*
 * Parses a tag-driven binary layout into a tree of records, each remembering the stream offsets
 * where it began and ended. SFile.Read skips a fixed header, then reads tag bytes that start
 * blocks, close or drop groups, or end the file, and finally reads the file's id and name strings.
 * SBlock.Read dispatches each tag byte to the reader for a string, number, string list or nested
 * array. Lengths and counts come from the variable-length numbers decoded by SNumber.Read. All
 * readers advance one shared BinaryReader, so they must run in stream order, and each leaves the
 * reader just past what it consumed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Standard.Spotify
{
    /// <summary>
    /// Begin and End are absolute offsets in the reader's stream, and End is the position just
    /// after the record.
    /// </summary>
    class SRecord
    {
        public long Begin;
        public long End;
    }

    class SBlock : SRecord
    {
        public byte Start;
        public List<SRecord> Records;

        /// <summary>
        /// Reads tag bytes until tag 0x78 or any unlisted tag, consuming that terminating byte too.
        /// The first tag byte read is kept in Start.
        /// </summary>
        public static SBlock Read(BinaryReader br)
        {
            PositionWatcher pw = new PositionWatcher(br);
            SBlock block = new SBlock();
            block.Records = new List<SRecord>();
            bool first = true;
            while (true)
            {
                // Reaching end of stream here throws EndOfStreamException rather than ending the
                // block.
                byte b = br.ReadByte();
                if (first)
                {
                    block.Start = b;
                    first = false;
                }
                switch (b)
                {
                    case 0x01:
                    case 0x09:
                        block.Records.Add(SString.Read(br)); break;
                    case 0x04:
                    case 0x14:
                        block.Records.Add(SArray.Read(br)); break;
                    case 0x08:
                    case 0x10:
                        block.Records.Add(SNumber.Read(br)); break;
                    case 0x0D:
                        block.Records.Add(SStringArray.Read(br)); break;
                    case 0x11:
                    case 0x29:
                        block.Records.Add(SString.Read(br)); break;
                    case 0x18:
                    case 0x38:
                    case 0x40:
                    case 0x48:
                    case 0x50:
                    case 0x58:
                    // These tags are followed by one byte, which is read and discarded. Tags 0x0F
                    // and 0x15 carry nothing.
                    case 0x60: br.ReadByte(); break;
                    case 0x0F:
                    case 0x15: break;
                    case 0x78:
                        block.Begin = pw.Begin;
                        block.End = pw.End();
                        return block;
                    case 0x80:
                        // Tag 0x80 is followed by two bytes, which are skipped.
                        br.ReadBytes(2);
                        break;
                    // Any unlisted tag ends the block just as 0x78 does. The tag byte is already
                    // consumed, so the caller resumes at the following byte.
                    default:
                        block.Begin = pw.Begin;
                        block.End = pw.End();
                        return block;
                }
            }
        }
        public override string ToString()
        {
            return string.Format("{0:X2}", Start) + " Block[" + Records.Count + "]";
        }
    }

    class SpotifyReaderException : Exception
    {
        public SBlock Block { get; set; }
        public long Position { get; set; }
        public byte Byte { get; set; }
    }
    class SString : SRecord
    {
        public int Length;
        public byte[] Buffer;

        public string AsHex { get { return SReader.BytesToHex(Buffer); } }
        public string AsText { get { return Encoding.UTF8.GetString(Buffer); } }
        public string AsURI { get { return SReader.GetUri(Buffer); } }

        public static SString Read(BinaryReader br)
        {
            PositionWatcher pw = new PositionWatcher(br);
            // Strings are length-prefixed: a variable-length number gives the byte count, then
            // that many bytes follow. ReadBytes returns fewer bytes at end of stream, so Length
            // can exceed Buffer.Length.
            int len = (int)SNumber.Read(br).Value;
            byte[] buf = br.ReadBytes(len);
            return new SString() { Length = len, Buffer = buf, Begin = pw.Begin, End = pw.End() };
        }
        public override string ToString()
        {
            // The bytes are shown as UTF-8 text when none is a control byte below 0x20, and
            // otherwise as a base-62 id. An empty buffer counts as text and gives an empty string.
            bool isText = true;
            foreach (byte b in Buffer)
            {
                if (b < 0x20)
                {
                    isText = false;
                    break;
                }
            }
            if (isText) return AsText;
            else return AsURI;
        }
    }
    class SStringArray : SRecord
    {
        public SString[] Items;
        public static SStringArray Read(BinaryReader br)
        {
            PositionWatcher pw = new PositionWatcher(br);
            List<SString> items = new List<SString>();
            // Integer division of the leading number by 8 gives the string count, so 24 gives 3
            // strings and 7 gives none.
            long count = SNumber.Read(br).Value / 8;
            for (long i = 0; i < count; i++)
            {
                items.Add(SString.Read(br));
            }
            return new SStringArray() { Items = items.ToArray(), Begin = pw.Begin, End = pw.End() };
        }
        public override string ToString()
        {
            return "String[" + Items.Length + "]";
        }
    }
    class SNumber : SRecord
    {
        public long Value;
        public static SNumber Read(BinaryReader br)
        {
            PositionWatcher pw = new PositionWatcher(br);
            // Little-endian base-128: each byte adds its low 7 bits at the next 7-bit position,
            // and a set high bit means another byte follows. For example, 0x96 0x01 gives 0x16 +
            // (1 << 7) = 150, and a single 0x05 gives 5.
            ulong ret = 0;
            int shift = 0;
            while (true)
            {
                byte b = br.ReadByte();
                ret |= (ulong)(b & 0x7f) << shift;
                if ((b & 0x80) == 0)
                    break;
                shift += 7;
            }
            return new SNumber() { Value = (long)ret, Begin = pw.Begin, End = pw.End() };
        }
        public override string ToString()
        {
            return Value.ToString();
        }
    }
    class SArray : SRecord
    {
        public SBlock[] Items;
        public static SArray Read(BinaryReader br)
        {
            PositionWatcher pw = new PositionWatcher(br);
            List<SBlock> blocks = new List<SBlock>();
            // Collects blocks while the next byte is 0x01, peeking without consuming it.
            // SBlock.Read then reads that 0x01 as its first tag, so each item begins with a string
            // record. PeekChar returns -1 at end of stream, which stops the loop.
            while (br.PeekChar() == 0x01)
            {
                blocks.Add(SBlock.Read(br));
            }
            return new SArray() { Items = blocks.ToArray(), Begin = pw.Begin, End = pw.End() };
        }
        public override string ToString()
        {
            return "Array[" + Items.Length + "]";
        }
    }

    class SFile : SRecord
    {
        public string ID;
        public string Name;

        public List<SGroup> Groups;
        public static SFile Read(BinaryReader br)
        {
            PositionWatcher pw = new PositionWatcher(br);
            // Skips an 88-byte header, which is not interpreted.
            br.ReadBytes(88);

            SFile file = new SFile();
            file.Groups = new List<SGroup>();

            var blocks = new List<SBlock>();
            bool end = false;
            while (!end)
            {
                // Blocks accumulate in the current list until a tag closes them into a group.
                // Unlisted tags are skipped silently, and reaching end of stream before 0x78
                // throws EndOfStreamException.
                byte b = br.ReadByte();

                switch (b)
                {
                    case 0x01:
                    case 0x02:
                    case 0x04:
                    case 0x14:
                        // The tag byte is consumed here, so the block's Start is the byte after
                        // it.
                        blocks.Add(SBlock.Read(br));
                        break;

                    case 0x03: break;
                    case 0x54:
                        // 0x54 closes the current group and opens a new one that starts with a
                        // block read immediately.
                        file.Groups.Add(new SGroup() { Blocks = blocks });
                        blocks = new List<SBlock>();
                        blocks.Add(SBlock.Read(br));
                        break;
                    case 0xc4:
                        file.Groups.Add(new SGroup() { Blocks = blocks });
                        blocks = new List<SBlock>();
                        break;
                    case 0xf4:
                        // 0xf4 discards the blocks gathered since the last group boundary without
                        // adding a group.
                        blocks = new List<SBlock>();
                        break;
                    case 0x78:
                        // 0x78 closes the last group, even an empty one, and ends the tag loop.
                        file.Groups.Add(new SGroup() { Blocks = blocks });
                        end = true;
                        break;
                }
            }

            // After the groups come two skipped bytes, the id string rendered in base 62, one
            // skipped byte, and the name as UTF-8 text.
            br.ReadBytes(2);
            var id = SString.Read(br);
            file.ID = id.AsURI;
            br.ReadByte();
            var name = SString.Read(br);
            file.Name = name.AsText;
            file.Begin = pw.Begin;
            file.End = pw.End();
            return file;
        }

        public override string ToString()
        {
            return "Groups[" + Groups.Count + "]";
        }
    }

    class SGroup : SRecord
    {
        public List<SBlock> Blocks;

        public override string ToString()
        {
            return "Group[" + Blocks.Count + "]";
        }
    }


    /// <summary>
    /// Records the stream position on construction so a reader can later store its span. Begin is
    /// that position, and End returns wherever the stream is when it is called.
    /// </summary>
    class PositionWatcher
    {
        BinaryReader br;
        long begin;
        public long Begin { get { return begin; } }
        public PositionWatcher(BinaryReader br)
        {
            this.br = br;
            begin = br.BaseStream.Position;
        }
        public long End()
        {
            return br.BaseStream.Position;
        }
    }
}

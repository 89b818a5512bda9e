/*
 * Loads a chunked binary file into memory, strips the chunk framing and hands the joined payload
 * to the SFile parser. It also offers helpers that turn raw byte fields into hex text, base-62
 * identifiers and integers. Read returns the joined payload through its out parameter and parses
 * it from offset zero. GetUri and ToHex use BaseConverterUtil to move between the 22-digit base-62
 * form and the 32-digit hex form of a 16-byte value.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Standard.Spotify
{
    class SReader
    {
        public static SFile Read(string filename)
        {
            byte[] buffer;
            return Read(filename, out buffer);
        }
        public static SFile Read(string filename, out byte[] buffer)
        {
            using (var ms = new MemoryStream())
            {
                using (var br = new BinaryReader(File.OpenRead(filename)))
                {
                    // The first chunk has no length prefix and is at most 8192 bytes. Every later
                    // chunk is preceded by a 16-bit little-endian length, read at the bottom of
                    // the loop, and those prefixes are not copied into the payload. For example, a
                    // longer file yields 8192 bytes, then a length, then that many more bytes.
                    short chunkLength = (short)Math.Min(8192, br.BaseStream.Length);
                    while (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        byte[] inArray = br.ReadBytes(chunkLength);
                        ms.Write(inArray, 0, inArray.Length);
                        // Stops when a chunk ends exactly at end of file, since reading a length
                        // there would throw EndOfStreamException.
                        if (br.BaseStream.Position == br.BaseStream.Length)
                            break;
                        chunkLength = br.ReadInt16();
                    }
                }
                ms.Flush();
                buffer = ms.ToArray();
                // Rewinds so SFile.Read starts at the first payload byte. The ASCII encoding is
                // what BinaryReader.PeekChar uses while the records are parsed.
                ms.Seek(0, SeekOrigin.Begin);
                using (var br = new BinaryReader(ms, Encoding.ASCII))
                    return SFile.Read(br);
            }
        }
        /// <summary>
        /// Decodes the bytes as a base-128 number with the first byte least significant, using only
        /// the low 7 bits of each byte. Each byte's two nibbles give 4 bits each, and the top bit
        /// of the high nibble is dropped. The 7-bit groups are then reversed and read most
        /// significant bit first. For example, 96 01 gives groups 0010110 and 0000001, reversed to
        /// 0000001 0010110 = 128 + 22 = 150, the same value SNumber.Read gives.
        /// </summary>
        public static long GetNumber(byte[] ba)
        {
            string str = BytesToHex(ba).Replace(" ", "").Trim().ToLower();
            if (str.Length % 2 != 0)
                return -1;
            List<bool[]> bits = new List<bool[]>();
            for (int i = 0; i < str.Length; i++)
            {
                string allChars = "0123456789abcdef";
                byte b0 = (byte)allChars.IndexOf(str[i++]);
                byte b1 = (byte)"0123456789abcdef".IndexOf(str[i]);
                bits.Add(GetBits(b0).Skip(1).Concat(GetBits(b1)).ToArray());
            }
            bits.Reverse();
            List<bool> allBits = new List<bool>();
            foreach (bool[] b in bits)
                allBits.AddRange(b);
            long ret = 0;
            for (int i = 0; i < allBits.Count; i++)
                ret += (long)Math.Pow(2, i) * Convert.ToInt16(allBits[allBits.Count - i - 1]);
            return ret;
        }
        /// <summary>
        /// Returns the low four bits of the byte, most significant first. BitArray index 0 is the
        /// least significant bit, hence the loop from 3 down to 0.
        /// </summary>
        static List<bool> GetBits(byte b)   // go big endian always; it is more intuitive
        {
            List<bool> bits = new List<bool>();
            System.Collections.BitArray ba = new System.Collections.BitArray(new byte[] { b });
            for (int i = 3; i >= 0; i--)
                bits.Add(ba[i]);

            return bits;
        }
        public static string GetUri(byte[] ba)
        {
            // Renders the bytes as a 22-character, case-sensitive base-62 string by way of their
            // hex text.
            return ToBase62(BytesToHex(ba));
        }

        private static string BytesToString(byte[] buf)
        {
            return Encoding.ASCII.GetString(buf);
        }
        public static string BytesToHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString().ToUpper();
        }
        /// <summary>
        /// Pads to 32 hex digits, that is 16 bytes, because the base conversion drops leading
        /// zeros.
        /// </summary>
        static string ToHex(string base62)
        {
            string hex = BaseConverterUtil.Convert(base62, 62, 16);
            if (hex.Length >= 32)
                return hex;
            else
                return new string('0', 32 - hex.Length) + hex;
        }
        static string ToBase62(string hex)
        {
            string base62 = BaseConverterUtil.Convert(hex, 16, 62);
            // 22 base-62 digits is the shortest width that holds any 128-bit value (62^21 is below
            // 2^128 and 62^22 is above), so a 16-byte id always pads to the same length. A longer
            // result is returned unpadded.
            if (base62.Length >= 22)
                return base62;
            else
                return new string('0', 22 - base62.Length) + base62;
        }
    }
}

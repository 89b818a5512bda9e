/*
 * Converts between packets and the bytes carried inside a frame, and between host and network
 * (big-endian) byte order. A packet becomes one flag byte plus its binary serialization, encrypted
 * when asked. The reverse reads the flag, decrypts if it is 1 and deserializes. Serialization,
 * encryption and deserialization failures are logged and give null.
 */
using NLog;
using RemoteServer.Extensibility;
using RemoteServer.Objects.Binary;
using System;
using System.Linq;

namespace RemoteServer.Sockets
{
    using BinaryObjects = RemoteServer.Objects.Binary.BinaryObjects;

    public static class SocketUtility
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static byte[] EnsureNetworkByteOrder(byte[] bytes)
        {
            // Reverses in place and returns the same array, so the caller's array changes too; a
            // big-endian host gets it back untouched.
            if (BitConverter.IsLittleEndian)
                return ReverseBytes(bytes);

            return bytes;
        }

        public static byte[] FromNetworkByteOrder(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
                return ReverseBytes(bytes);

            return bytes;
        }

        public static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;
            Int32 highCtr = inArray.Length - 1;

            // Swaps bytes from both ends toward the middle, so 01 02 03 04 becomes 04 03 02 01; in
            // an odd length the middle byte stays.
            for (Int32 ctr = 0; ctr < inArray.Length / 2; ctr++)
            {
                temp = inArray[ctr];
                inArray[ctr] = inArray[highCtr];
                inArray[highCtr] = temp;
                highCtr -= 1;
            }
            return inArray;
        }

        /// <summary>
        /// Output is one flag byte (1 = encrypted, 0 = plain) followed by the body. Returns null
        /// when serialization or encryption fails.
        /// </summary>
        public static byte[] PacketToBytes(rPacket packet, bool encrypt)
        {
            byte[] data = null;
            try
            {
                data = BinaryObjects.ToBytes(packet);
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not serialize packet", ex);
            }

            // A failed serialization skips both steps and returns null.
            if (data != null)
            {
                if (encrypt)
                {
                    try
                    {
                        data = Cryptography.GetEncryptedBytes(data);
                    }
                    catch (Exception ex)
                    {
                        // Nothing is sent rather than the plain bytes flagged as encrypted.
                        logger.WarnException("Could not encrypt packet", ex);
                        return null;
                    }
                }

                // A 5-byte body becomes 6 bytes, the first being 1 or 0.
                data = new byte[] { (byte)(encrypt ? 1 : 0) }.Concat(data).ToArray();
            }

            return data;
        }

        public static rPacket BytesToPacket(byte[] bytes)
        {
            // Needs at least one byte; any flag other than 1 is read as plain.
            var encrypted = (bytes[0] == 1);
            var data = bytes.Skip(1).ToArray();

            if (encrypted)
            {
                try
                {
                    data = Cryptography.GetDecryptedBytes(data);
                }
                catch (Exception ex)
                {
                    // On failure the bytes stay as received and deserialization is still
                    // attempted, which then yields a packet or null.
                    logger.WarnException("Could not decrypt packet", ex);
                }
            }

            rPacket packet = null;
            try
            {
                packet = BinaryObjects.FromBytes<rPacket>(data);
            }
            catch (Exception ex)
            {
                logger.WarnException("Could not deserialize packet", ex);
            }

            return packet;
        }
    }
}

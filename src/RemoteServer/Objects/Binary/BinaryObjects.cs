/*
 * Converts objects to and from the binary token format by pairing ObjectsSerializer with
 * BinaryObjectsWriter, and ObjectsDeserializer with BinaryObjectsReader, over an in-memory stream.
 */
using System;
using System.IO;
using System.Linq;

namespace RemoteServer.Objects.Binary
{
    public class BinaryObjects
    {
        public static byte[] ToBytes(Object obj)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (BinaryObjectsWriter writer = new BinaryObjectsWriter(memory))
                {
                    ObjectsSerializer serializer = new ObjectsSerializer(writer);
                    serializer.Serialize(obj);
                }
                // Read only after the writer is disposed, so buffered bytes are flushed;
                // MemoryStream.ToArray still works after the stream is closed.
                return memory.ToArray();
            }
        }

        public static T FromBytes<T>(byte[] bytes)
        {
            // Not disposed here, because disposing the reader closes its underlying stream.
            MemoryStream memory = new MemoryStream(bytes);
            using (BinaryObjectsReader reader = new BinaryObjectsReader(memory))
            {
                ObjectsDeserializer deserializer = new ObjectsDeserializer(reader);
                return deserializer.Deserialize<T>();  
            }
        }
    }
}

/*
 * Converts objects to and from JSON text by pairing ObjectsSerializer with JsonObjectsWriter, and
 * ObjectsDeserializer with JsonObjectsReader, over a StringStream. The shorter overloads fill in
 * UTF-8 and pass false for compact and ignoreBinary before calling the four-argument form.
 */
using System;
using System.Text;

namespace RemoteServer.Objects.JSON
{
    public class JsonObjects
    {
        public static string ToJson(Object obj)
        {
            return ToJson(obj, false, false);
        }

        public static string ToJson(Object obj, bool compact, bool ignoreBinary)
        {
            return ToJson(obj, Encoding.UTF8, compact, ignoreBinary);
        }

        public static string ToJson(Object obj, Encoding encoding)
        {
            return ToJson(obj, encoding, false, false);
        }

        public static string ToJson(Object obj, Encoding encoding, bool compact, bool ignoreBinary)
        {
            using (StringStream stream = new StringStream(encoding))
            {
                using (JsonObjectsWriter writer = new JsonObjectsWriter(stream, compact, ignoreBinary))
                {
                    ObjectsSerializer serializer = new ObjectsSerializer(writer);
                    serializer.Serialize(obj);
                }
                // Read after the writer has been disposed, while the stream is still open.
                return stream.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            return FromJson<T>(json, Encoding.UTF8);
        }

        public static T FromJson<T>(string json, Encoding encoding)
        {
            StringStream stream = new StringStream(json);

            using (JsonObjectsReader reader = new JsonObjectsReader(stream))
            {
                ObjectsDeserializer deserializer = new ObjectsDeserializer(reader);
                return deserializer.Deserialize<T>();
            }
        }
    }
}

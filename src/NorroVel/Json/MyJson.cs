/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, passing through an
 * in-memory stream in both directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace NorroVel.Json
{
    public static class MyJSON
    {
        public static T Deserialize<T>(string body)
        {
            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            {
                // The writer's buffer must be flushed and the stream rewound, or the serializer
                // would read from the end and find nothing.
                writer.Write(body);
                writer.Flush();
                stream.Position = 0;

                var serializer = new DataContractJsonSerializer(typeof(T));
                // Malformed JSON makes ReadObject throw, and nothing here catches it.
                return (T) serializer.ReadObject(stream);
            }
        }

        public static string Serialize<T>(T item)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(stream, item);

                // Decodes with UTF-8, the encoding the serializer writes.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}

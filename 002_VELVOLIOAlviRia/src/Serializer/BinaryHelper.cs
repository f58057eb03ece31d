/*
 * Serializes objects with BinaryFormatter, either to Base64 strings (ObjectToString and
 * StringToObject) or to raw byte arrays (Serialize and Deserialize). Each pair reads back only
 * what its partner wrote, and the types involved must be marked serializable.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace VELVOLIO.AlviRia.Serializer
{
    public class BinaryHelper
    {
        public static string ObjectToString<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                var bFormatter = new BinaryFormatter();
                bFormatter.Serialize(stream, value);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// The new() constraint only restricts T; the instance comes from the formatter, not from a
        /// constructor call.
        /// </summary>
        public static T StringToObject<T>(string strValue) where T : new()
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(strValue)))
            {
                var bFormatter = new BinaryFormatter();
                return (T)bFormatter.Deserialize(stream);
            }
        }

        public static byte[] Serialize(object o)
        {
            if (o == null)
            {
                // Null input yields null, which Deserialize maps back to default(T).
                return null;
            }

            BinaryFormatter binaryFormatter = new BinaryFormatter();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                binaryFormatter.Serialize(memoryStream, o);
                byte[] objectDataAsStream = memoryStream.ToArray();
                return objectDataAsStream;
            }
        }

        public static T Deserialize<T>(byte[] stream)
        {
            if (stream == null)
                return default(T);

            BinaryFormatter binaryFormatter = new BinaryFormatter();
            using (var memoryStream = new MemoryStream(stream))
            {
                // If the stored object is of another type, this cast throws InvalidCastException.
                T result = (T)binaryFormatter.Deserialize(memoryStream);
                return result;
            }
        }
    }
}

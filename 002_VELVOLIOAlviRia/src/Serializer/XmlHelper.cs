/*
 * Converts objects to XML text and back with XmlSerializer, using the value's runtime type when
 * writing and T when reading.
 */
using System.IO;
using System.Xml.Serialization;

namespace VELVOLIO.AlviRia.Serializer
{
    public class XmlHelper
    {
        public static string ObjectToString<T>(T value)
        {
            // value.GetType() throws for a null value.
            XmlSerializer xm = new XmlSerializer(value.GetType());
            MemoryStream mem = new MemoryStream();
            xm.Serialize(mem, value);
            // Rewinds the stream so the reader starts at the beginning of the XML the serializer
            // just wrote.
            mem.Position = 0;
            StreamReader sr = new StreamReader(mem);
            var xmlString = sr.ReadToEnd();
            mem.Dispose();
            sr.Dispose();
            return xmlString;
        }

        public static T StringToObject<T>(string xmlStr) where T : new()
        {
            XmlSerializer xm = new XmlSerializer(typeof(T));
            byte[] bb = System.Text.Encoding.UTF8.GetBytes(xmlStr);
            var mem = new MemoryStream(bb);
            var result = (T)xm.Deserialize(mem);
            mem.Dispose();
            return result;
        }
    }
}

/*
 * Converts objects to and from JSON with Newtonsoft.Json. Serialization omits null members and
 * writes DateTime values as UTC. Deserialization works by generic or runtime type and can map JSON
 * names to properties through their Display attribute. The encrypted variants pass the JSON text
 * through ClientEncryption, so EncryptStringToObject reads back what ObjectToEncryptString wrote.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Reflection;

namespace VELVOLIO.AlviRia.Serializer
{
    public class JsonHelper
    {
        public static string ObjectToString<T>(T value)
        {
            return ObjectToString(value, null);
        }

        public static string ObjectToString<T>(T value, DefaultContractResolver contractResolver)
        {
            using StringWriter stringWriter = new StringWriter();
            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Null members are left out, so when read back they keep whatever value the target
                // type's constructor gives them.
                serializer.NullValueHandling = NullValueHandling.Ignore;
                // DateTime values are converted to UTC when writing; the reading methods leave
                // zone handling at its default.
                serializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                if (contractResolver != null)
                    serializer.ContractResolver = contractResolver;
                serializer.Serialize(writer, value);
            }
            // This reads the text after the inner using closes, so the JsonTextWriter has already
            // flushed; StringWriter still returns its text once closed.
            return stringWriter.ToString();
        }

        public static string ObjectToEncryptString<T>(T value)
        {
            // A null value serializes as the text null, so the encryption step never sees an empty
            // string.
            var jsonString = ObjectToString(value);
            var ce = new Security.ClientEncryption();
            var encryptedString = ce.EncryptText(jsonString);
            return encryptedString;
        }

        public static T StringToObject<T>(string json)
        {
            return StringToObject<T>(json, null);
        }

        public static T StringToObjectByDispalyAttribute<T>(string json)
        {
            return StringToObject<T>(json, new DisplayAttributeContractResolver());
        }

        static T StringToObject<T>(string json, DefaultContractResolver contractResolver)
        {
            using (StringReader stringReader = new StringReader(json))
            {
                using (JsonTextReader reader = new JsonTextReader(stringReader))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    if (contractResolver != null)
                        serializer.ContractResolver = contractResolver;
                    return serializer.Deserialize<T>(reader);
                }
            }
        }

        public static object StringToObject(string json, Type targetType)
        {
            return StringToObject(json, targetType, null);
        }

        public static object StringToObjectByDispalyAttribute(string json, Type targetType)
        {
            return StringToObject(json, targetType, new DisplayAttributeContractResolver());
        }
        static object StringToObject(string json, Type targetType, DefaultContractResolver contractResolver)
        {
            using (StringReader stringReader = new StringReader(json))
            {
                using (JsonTextReader reader = new JsonTextReader(stringReader))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    if (contractResolver != null)
                        serializer.ContractResolver = contractResolver;
                    return serializer.Deserialize(reader, targetType);
                }
            }
        }

        public static object EncryptStringToObject(string jsonEncrypt, Type targetType)
        {
            var ce = new Security.ClientEncryption();
            // DecryptText returns null on any failure, and a null string then makes the
            // StringReader constructor throw ArgumentNullException.
            var decryptString = ce.DecryptText(jsonEncrypt);
            return StringToObject(decryptString, targetType, null);
        }

    }

    /// <summary>
    /// Renames each serialized property to the Name of its DisplayAttribute, for both reading and
    /// writing with this resolver.
    /// </summary>
    class DisplayAttributeContractResolver : DefaultContractResolver
    {
        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var props = base.CreateProperties(type, memberSerialization);
            foreach (var prop in props)
            {
                // The lookup uses the name the base resolver produced, so members renamed by
                // JsonProperty or backed by fields are not found and keep their names.
                var p = type.GetProperty(prop.PropertyName);
                if (p == null) continue;
                var att = p.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
                if (att != null)
                    prop.PropertyName = att.Name;
            }
            return props;
        }
    }
}

/*
 * A named parameter list for exports. Each ExportParameter pairs a name with an untyped value, and
 * ExportParameters adds lookup, typed reading and duplicate-checked adding.
 */
using VELVOLIO.AlviRia.Core;
using System.Collections.Generic;
using System.Linq;

namespace VELVOLIO.AlviRia
{
    public class ExportParameter
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ExportParameters : List<ExportParameter>
    {
        /// <summary>
        /// Matches names ignoring case, and a missing or null value gives default(T). Values whose
        /// type is named JObject or JArray are turned into text and parsed into T; anything else
        /// goes through TryConvert.
        /// </summary>
        public T GetValue<T>(string name)
        {
            var p = this.SingleOrDefault(o => o.Name.ToLower() == name.ToLower());

            if (p == null || p.Value == null)
                return default(T);
            else
            {
                if (p.Value.GetType().Name == "JObject" || p.Value.GetType().Name == "JArray")
                {
                    return Serializer.JsonHelper.StringToObject<T>(p.Value.ToString());
                }
                else
                    return (T)TypeConverterHelper.TryConvert<T>(p.Value);
            }
        }

        public ExportParameter Add(string name, object value)
        {
            var p = this.SingleOrDefault(o => o.Name.ToLower() == name.ToLower());
            if (p != null)
                throw new System.Exception("已重覆:" + name);

            var p1 = new ExportParameter() { Name = name, Value = value };
            base.Add(p1);
            return p1;
        }

        public ExportParameter this[string name]
        {
            // Unlike GetValue and Add, this lookup is case-sensitive, so "id" does not find a
            // parameter named "Id".
            get { return this.SingleOrDefault(o => o.Name == name); }
        }
    }
}

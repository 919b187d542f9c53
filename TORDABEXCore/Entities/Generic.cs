using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace TORDABEX.Core.Entities
{
    /// <summary>
    /// A JSON object as a dictionary: nested objects are Generic, arrays List&lt;object&gt;.
    /// </summary>
    public class Generic : Dictionary<string, object>
    {
        public static Generic FromFile(string path)
        {
            return FromFile(path, null);
        }

        /// <summary>
        /// Reads the JSON object in path; a missing file gives defaultText's content, or an empty
        /// Generic when defaultText is empty.
        /// </summary>
        public static Generic FromFile(string path, string defaultText)
        {
            string texto = File.Exists(path) ? File.ReadAllText(path) : defaultText;
            if (string.IsNullOrWhiteSpace(texto)) return new Generic();
            return (Generic)Convert(JToken.Parse(texto));
        }

        public object Get(string key, object defaultValue)
        {
            object value;
            return TryGetValue(key, out value) ? value : defaultValue;
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Generic g = new Generic();
                    foreach (JProperty p in ((JObject)token).Properties())
                        g[p.Name] = Convert(p.Value);
                    return g;
                case JTokenType.Array:
                    List<object> lista = new List<object>();
                    foreach (JToken t in (JArray)token)
                        lista.Add(Convert(t));
                    return lista;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}

// Stand-in for the Facebook SDK's JSON helper (Facebook.MiniJSON), on Newtonsoft.Json: objects come back as
// Dictionary<string, object>, arrays as List<object>, integers as long, other numbers as double.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>Null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                    return ToObject(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var dictionary = new Dictionary<string, object>();
                    foreach (JProperty p in o.Properties()) dictionary[p.Name] = ToObject(p.Value);
                    return dictionary;
                case JArray a:
                    return a.Select(ToObject).ToList();
                case JValue v when v.Type == JTokenType.Integer:
                    return v.Value is System.Numerics.BigInteger b ? (object)(double)b : System.Convert.ToInt64(v.Value);
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }
    }
}

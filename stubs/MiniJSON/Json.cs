// Stand-in for the MiniJSON plug-in (MiniJSON.Json): reading and writing handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    /// <summary>
    /// Parses JSON through Newtonsoft.Json into dictionaries, lists, numbers, strings, bools and
    /// null, and gives null for empty or unparsable text. It writes values back by building a
    /// JToken tree, which is written without indentation and with non-ASCII characters escaped.
    /// </summary>
    public static class Json
    {
        // Dictionary<string,object>, List<object>, long, double, string, bool or null; null when the text is not JSON.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (!reader.Read()) return null;
                    return FromToken(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties()) dict[p.Name] = FromToken(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken t in (JArray)token) list.Add(FromToken(t));
                    return list;
                case JTokenType.Integer:
                    object v = ((JValue)token).Value;
                    // An integer too large for long becomes a double here, whereas MiniJSON's own
                    // parser reads a number with no decimal point through long.TryParse and gives
                    // 0 when that fails.
                    if (v is System.Numerics.BigInteger) return (double)(System.Numerics.BigInteger)v;
                    return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        public static string Serialize(object obj)
        {
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = Formatting.None, StringEscapeHandling = StringEscapeHandling.EscapeNonAscii })
                ToToken(obj).WriteTo(w);
            return sw.ToString();
        }

        private static JToken ToToken(object value)
        {
            if (value == null) return JValue.CreateNull();
            if (value is string) return new JValue((string)value);
            if (value is bool) return new JValue((bool)value);
            if (value is char) return new JValue(value.ToString());
            if (value is IDictionary)
            {
                var obj = new JObject();
                foreach (DictionaryEntry e in (IDictionary)value) obj[e.Key.ToString()] = ToToken(e.Value);
                return obj;
            }
            if (value is IList)
            {
                var arr = new JArray();
                foreach (object item in (IList)value) arr.Add(ToToken(item));
                return arr;
            }
            if (value is float) return new JValue((object)value);
            if (value is double || value is decimal) return new JValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
                return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is ulong) return new JValue((ulong)value);
            return new JValue(value.ToString());
        }
    }
}

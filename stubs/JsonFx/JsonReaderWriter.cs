// Stand-in for the JsonFx 1.x plug-in (JsonFx.Json.JsonReader / JsonWriter): reading and writing handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    /// <summary>
    /// Reads JSON text into Newtonsoft.Json JTokens and maps them onto a requested .NET type. It
    /// also writes .NET values by turning them into a JToken tree that is written without
    /// indentation. JsonFxMapper does both mappings by reflection over public fields and read/write
    /// properties, and it caches each type's member list in one static dictionary under a lock. The
    /// reader accepts multiple top-level values, so each Deserialize call takes the next value and
    /// gives null once the input is used up. Newtonsoft parse errors and other mapping exceptions
    /// are wrapped in JsonDeserializationException, while the mapper's own
    /// JsonSerializationException passes through unchanged.
    /// </summary>
    public class JsonReader
    {
        private readonly Newtonsoft.Json.JsonTextReader reader;
        private readonly JsonReaderSettings settings;

        public JsonReader(string input) : this(new StringReader(input ?? string.Empty), null) { }
        public JsonReader(string input, JsonReaderSettings settings) : this(new StringReader(input ?? string.Empty), settings) { }
        public JsonReader(Stream input) : this(new StreamReader(input, Encoding.UTF8, true), null) { }
        public JsonReader(TextReader input) : this(input, null) { }

        public JsonReader(TextReader input, JsonReaderSettings settings)
        {
            this.settings = settings ?? new JsonReaderSettings();
            reader = new Newtonsoft.Json.JsonTextReader(input);
            reader.DateParseHandling = DateParseHandling.None;
            reader.FloatParseHandling = FloatParseHandling.Double;
            reader.SupportMultipleContent = true;
        }

        public object Deserialize()
        {
            return Deserialize(typeof(object));
        }

        public T Deserialize<T>()
        {
            object value = Deserialize(typeof(T));
            return value == null ? default(T) : (T)value;
        }

        public object Deserialize(Type type)
        {
            JToken token;
            try
            {
                if (!reader.Read()) return null;
                token = JToken.ReadFrom(reader);
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
            try
            {
                return JsonFxMapper.FromToken(token, type ?? typeof(object), settings.TypeHintName);
            }
            catch (JsonSerializationException) { throw; }
            catch (Exception e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
        }
    }

    public class JsonWriter : IDisposable
    {
        private TextWriter output;
        private readonly bool ownsOutput;

        public JsonWriter(string outputFileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(outputFileName));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            output = new StreamWriter(outputFileName, false, new UTF8Encoding(false));
            ownsOutput = true;
        }

        public JsonWriter(StringBuilder output)
        {
            this.output = new StringWriter(output, CultureInfo.InvariantCulture);
        }

        public JsonWriter(TextWriter output)
        {
            this.output = output;
        }

        public JsonWriter(Stream output)
        {
            this.output = new StreamWriter(output, new UTF8Encoding(false));
            ownsOutput = true;
        }

        public void Write(object value)
        {
            using (var w = new JsonTextWriter(output) { CloseOutput = false, Formatting = Formatting.None })
            {
                JsonFxMapper.ToToken(value, 0).WriteTo(w);
            }
            output.Flush();
        }

        public static string Serialize(object value)
        {
            var sb = new StringBuilder();
            using (var writer = new JsonWriter(sb))
                writer.Write(value);
            return sb.ToString();
        }

        public void Dispose()
        {
            if (output == null) return;
            output.Flush();
            if (ownsOutput) output.Dispose();
            output = null;
        }
    }

    // The JsonFx 1.x rules: public fields and public read/write properties, [JsonIgnore] skips, [JsonName] renames,
    // [JsonSpecifiedProperty("X")] writes the member only while member X is true; untyped JSON becomes
    // Dictionary<string,object>, object[], int/long/double, string, bool, null.
    internal static class JsonFxMapper
    {
        private const int MaxDepth = 64;
        private const BindingFlags Inst = BindingFlags.Public | BindingFlags.Instance;

        private class Member
        {
            public string jsonName;
            public FieldInfo fieldInfo;
            public PropertyInfo property;
            public string specifiedName;
            public Type Type { get { return fieldInfo != null ? fieldInfo.FieldType : property.PropertyType; } }
            public object Get(object o) { return fieldInfo != null ? fieldInfo.GetValue(o) : property.GetValue(o, null); }
            public void Set(object o, object v) { if (fieldInfo != null) fieldInfo.SetValue(o, v); else property.SetValue(o, v, null); }
        }

        private static readonly Dictionary<Type, List<Member>> membersCache = new Dictionary<Type, List<Member>>();

        private static List<Member> GetMembers(Type type)
        {
            lock (membersCache)
            {
                List<Member> list;
                if (membersCache.TryGetValue(type, out list)) return list;
                list = new List<Member>();
                foreach (PropertyInfo p in type.GetProperties(Inst))
                {
                    if (p.GetIndexParameters().Length > 0 || !p.CanRead || !p.CanWrite) continue;
                    if (p.GetGetMethod() == null || p.GetSetMethod() == null || IsIgnored(p)) continue;
                    list.Add(MakeMember(p, null, p));
                }
                foreach (FieldInfo f in type.GetFields(Inst))
                {
                    if (f.IsInitOnly || IsIgnored(f)) continue;
                    list.Add(MakeMember(f, f, null));
                }
                membersCache[type] = list;
                return list;
            }
        }

        private static bool IsIgnored(MemberInfo m)
        {
            return m.IsDefined(typeof(JsonIgnoreAttribute), true) || m.IsDefined(typeof(System.Xml.Serialization.XmlIgnoreAttribute), true);
        }

        private static Member MakeMember(MemberInfo mi, FieldInfo f, PropertyInfo p)
        {
            var m = new Member { fieldInfo = f, property = p, jsonName = mi.Name };
            var name = (JsonNameAttribute)Attribute.GetCustomAttribute(mi, typeof(JsonNameAttribute), true);
            if (name != null && !string.IsNullOrEmpty(name.Name)) m.jsonName = name.Name;
            var spec = (JsonSpecifiedPropertyAttribute)Attribute.GetCustomAttribute(mi, typeof(JsonSpecifiedPropertyAttribute), true);
            if (spec != null) m.specifiedName = spec.SpecifiedProperty;
            return m;
        }

        private static object GetNamedMember(object o, string name)
        {
            Type t = o.GetType();
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo p = t.GetProperty(name, any);
            if (p != null && p.CanRead && p.GetIndexParameters().Length == 0) return p.GetValue(o, null);
            FieldInfo f = t.GetField(name, any);
            if (f != null) return f.GetValue(o);
            return null;
        }

        private static void SetNamedMember(object o, string name, object value)
        {
            Type t = o.GetType();
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo p = t.GetProperty(name, any);
            if (p != null && p.CanWrite && p.PropertyType == typeof(bool)) { p.SetValue(o, value, null); return; }
            FieldInfo f = t.GetField(name, any);
            if (f != null && f.FieldType == typeof(bool) && !f.IsInitOnly) f.SetValue(o, value);
        }

        // ---- writing ----

        public static JToken ToToken(object value, int depth)
        {
            if (depth > MaxDepth) throw new JsonSerializationException("The maximum depth of " + MaxDepth + " was exceeded. Check for cycles in the object graph.");
            if (value == null || value is DBNull) return JValue.CreateNull();
            Type type = value.GetType();
            if (value is string) return new JValue((string)value);
            if (value is char) return new JValue(value.ToString());
            if (value is bool) return new JValue((bool)value);
            if (type.IsEnum) return new JValue(EnumName((Enum)value));
            if (value is float) return new JValue((object)value);
            if (value is double) return new JValue((double)value);
            if (value is decimal) return new JValue((decimal)value);
            if (value is ulong) return new JValue((ulong)value);
            if (type.IsPrimitive) return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is DateTime) return new JValue(WriteDate((DateTime)value));
            if (value is DateTimeOffset) return new JValue(((DateTimeOffset)value).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture));
            if (value is Guid || value is TimeSpan || value is Uri || value is Version) return new JValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (value is IDictionary)
            {
                var obj = new JObject();
                foreach (DictionaryEntry e in (IDictionary)value)
                    obj[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = ToToken(e.Value, depth + 1);
                return obj;
            }
            if (value is IEnumerable)
            {
                var arr = new JArray();
                foreach (object item in (IEnumerable)value) arr.Add(ToToken(item, depth + 1));
                return arr;
            }
            var jo = new JObject();
            foreach (Member m in GetMembers(type))
            {
                if (m.specifiedName != null)
                {
                    object spec = GetNamedMember(value, m.specifiedName);
                    if (spec is bool && !(bool)spec) continue;
                }
                jo[m.jsonName] = ToToken(m.Get(value), depth + 1);
            }
            return jo;
        }

        private static string EnumName(Enum value)
        {
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name == null) return value.ToString();
            FieldInfo f = type.GetField(name);
            var jn = f == null ? null : (JsonNameAttribute)Attribute.GetCustomAttribute(f, typeof(JsonNameAttribute));
            return jn != null && !string.IsNullOrEmpty(jn.Name) ? jn.Name : name;
        }

        private static string WriteDate(DateTime d)
        {
            if (d.Kind == DateTimeKind.Unspecified) d = DateTime.SpecifyKind(d, DateTimeKind.Local);
            return d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture);
        }

        // ---- reading ----

        public static object FromToken(JToken token, Type type, string typeHintName)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

            Type under = Nullable.GetUnderlyingType(type);
            if (under != null) type = under;

            if (type == typeof(object)) return Untyped(token);
            if (typeof(JToken).IsAssignableFrom(type)) return token;

            if (token.Type == JTokenType.Object)
            {
                var jo = (JObject)token;
                if (typeof(IDictionary).IsAssignableFrom(type) || IsGenericDictionary(type)) return ReadDictionary(jo, type, typeHintName);
                return ReadObject(jo, type, typeHintName);
            }
            if (token.Type == JTokenType.Array)
            {
                if (type == typeof(string)) return token.ToString(Formatting.None);
                return ReadArray((JArray)token, type, typeHintName);
            }
            return ReadScalar((JValue)token, type, typeHintName);
        }

        private static object Untyped(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties()) dict[p.Name] = Untyped(p.Value);
                    return dict;
                case JTokenType.Array:
                    var arr = (JArray)token;
                    var result = new object[arr.Count];
                    for (int i = 0; i < arr.Count; i++) result[i] = Untyped(arr[i]);
                    return result;
                case JTokenType.Integer:
                    object v = ((JValue)token).Value;
                    if (v is System.Numerics.BigInteger) return (double)(System.Numerics.BigInteger)v;
                    long l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
                    return l;
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static bool IsGenericDictionary(Type type)
        {
            if (!type.IsGenericType) return false;
            Type def = type.GetGenericTypeDefinition();
            return def == typeof(IDictionary<,>) || def == typeof(Dictionary<,>) || def == typeof(SortedDictionary<,>) || def == typeof(IReadOnlyDictionary<,>);
        }

        private static object ReadDictionary(JObject jo, Type type, string hint)
        {
            Type keyType = typeof(string), valueType = typeof(object);
            Type concrete = type;
            Type gi = FindGenericInterface(type, typeof(IDictionary<,>));
            if (gi != null) { keyType = gi.GetGenericArguments()[0]; valueType = gi.GetGenericArguments()[1]; }
            else if (type.IsGenericType) { keyType = type.GetGenericArguments()[0]; valueType = type.GetGenericArguments()[1]; }
            if (type.IsInterface || type.IsAbstract) concrete = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
            var dict = (IDictionary)Activator.CreateInstance(concrete, true);
            foreach (JProperty p in jo.Properties())
            {
                object key = keyType == typeof(string) || keyType == typeof(object) ? p.Name : ReadScalar(new JValue(p.Name), keyType, hint);
                dict[key] = FromToken(p.Value, valueType, hint);
            }
            return dict;
        }

        private static Type FindGenericInterface(Type type, Type generic)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == generic) return type;
            foreach (Type i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == generic) return i;
            return null;
        }

        private static object ReadArray(JArray arr, Type type, string hint)
        {
            if (type.IsArray)
            {
                Type et = type.GetElementType();
                Array a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(FromToken(arr[i], et, hint), i);
                return a;
            }
            Type itemType = typeof(object);
            Type gi = FindGenericInterface(type, typeof(IEnumerable<>));
            if (gi != null) itemType = gi.GetGenericArguments()[0];
            Type concrete = type;
            if (type.IsInterface || type.IsAbstract) concrete = typeof(List<>).MakeGenericType(itemType);
            object list = Activator.CreateInstance(concrete, true);
            if (list is IList)
            {
                foreach (JToken t in arr) ((IList)list).Add(FromToken(t, itemType, hint));
                return list;
            }
            MethodInfo add = concrete.GetMethod("Add", new Type[] { itemType });
            if (add == null) throw new JsonSerializationException("Cannot fill " + type.FullName + " from a JSON array.");
            foreach (JToken t in arr) add.Invoke(list, new object[] { FromToken(t, itemType, hint) });
            return list;
        }

        private static object ReadObject(JObject jo, Type type, string hint)
        {
            if (!string.IsNullOrEmpty(hint))
            {
                JToken th;
                if (jo.TryGetValue(hint, out th) && th.Type == JTokenType.String)
                {
                    Type hinted = FindType((string)th);
                    if (hinted != null && type.IsAssignableFrom(hinted)) type = hinted;
                }
            }
            if (type.IsInterface || type.IsAbstract || type.IsPrimitive || type == typeof(string))
                throw new JsonSerializationException("Cannot fill " + type.FullName + " from a JSON object.");
            object obj = Activator.CreateInstance(type, true);
            List<Member> members = GetMembers(type);
            foreach (JProperty p in jo.Properties())
            {
                Member m = FindMember(members, p.Name);
                if (m == null) continue;
                m.Set(obj, FromToken(p.Value, m.Type, hint));
                if (m.specifiedName != null) SetNamedMember(obj, m.specifiedName, true);
            }
            return obj;
        }

        private static Member FindMember(List<Member> members, string name)
        {
            foreach (Member m in members) if (m.jsonName == name) return m;
            foreach (Member m in members) if (string.Equals(m.jsonName, name, StringComparison.OrdinalIgnoreCase)) return m;
            return null;
        }

        private static Type FindType(string name)
        {
            Type t = Type.GetType(name, false);
            if (t != null) return t;
            string shortName = name.Split(',')[0].Trim();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(shortName, false);
                if (t != null) return t;
            }
            return null;
        }

        private static object ReadScalar(JValue v, Type type, string hint)
        {
            object raw = v.Value;
            if (type.IsEnum)
            {
                if (v.Type == JTokenType.String)
                {
                    string s = ((string)raw).Trim();
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        var jn = (JsonNameAttribute)Attribute.GetCustomAttribute(f, typeof(JsonNameAttribute));
                        if (jn != null && jn.Name == s) return f.GetValue(null);
                    }
                    long n;
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return Enum.ToObject(type, n);
                    return Enum.Parse(type, s, true);
                }
                return Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                if (raw is bool) return (bool)raw ? "true" : "false";
                return Convert.ToString(raw, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                if (raw is string)
                {
                    string s = ((string)raw).Trim();
                    if (s == "1") return true;
                    if (s == "0" || s == "") return false;
                    return bool.Parse(s);
                }
                return Convert.ToBoolean(raw, CultureInfo.InvariantCulture);
            }
            if (type == typeof(DateTime))
            {
                if (raw is string)
                {
                    DateTime d = DateTime.Parse((string)raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
                }
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(raw, CultureInfo.InvariantCulture)).ToLocalTime();
            }
            if (type == typeof(Guid)) return new Guid(Convert.ToString(raw, CultureInfo.InvariantCulture));
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (type == typeof(Uri)) return new Uri(Convert.ToString(raw, CultureInfo.InvariantCulture), UriKind.RelativeOrAbsolute);
            if (type == typeof(char)) { string s = Convert.ToString(raw, CultureInfo.InvariantCulture); return s.Length > 0 ? s[0] : '\0'; }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (raw is string)
                {
                    string s = ((string)raw).Trim();
                    if (s.Length == 0) return Activator.CreateInstance(type);
                    if (type == typeof(float)) return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                    if (type == typeof(double)) return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                    if (type == typeof(decimal)) return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                    raw = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (raw is System.Numerics.BigInteger) raw = (double)(System.Numerics.BigInteger)raw;
                if (raw is double && type != typeof(float) && type != typeof(double) && type != typeof(decimal))
                    raw = Math.Truncate((double)raw);
                return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || FindGenericInterface(type, typeof(IEnumerable<>)) != null)
                return ReadArray(new JArray(v), type, hint);
            if (raw != null && type.IsInstanceOfType(raw)) return raw;
            throw new JsonSerializationException("Cannot convert JSON value " + v.ToString(Formatting.None) + " to " + type.FullName + ".");
        }
    }
}

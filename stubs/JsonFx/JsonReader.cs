// Stand-in for JsonFx.Json's JsonReader and JsonReaderSettings: Newtonsoft.Json parses the text, then the values fill the game's types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using NJ = Newtonsoft.Json;

namespace JsonFx.Json
{
    /// <summary>
    /// This stub has only these two settings. JsonFx's JsonReaderSettings has more, such as
    /// AllowNullValueTypes, which nothing here has a counterpart for.
    /// </summary>
    public class JsonReaderSettings
    {
        public bool AllowUnquotedObjectKeys { get; set; }
        public string TypeHintName { get; set; }
    }

    public class JsonReader
    {
        private sealed class JsonObject : List<KeyValuePair<string, object>> { }

        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> settersByType = new Dictionary<Type, Dictionary<string, MemberInfo>>();
        private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

        private readonly string input;
        private readonly JsonReaderSettings settings;

        /// <summary>
        /// Only string input is accepted here, unlike JsonFx's JsonReader, which can also read from
        /// a TextReader or a Stream.
        /// </summary>
        public JsonReader(string input) : this(input, null) { }

        public JsonReader(string input, JsonReaderSettings settings)
        {
            this.input = input;
            this.settings = settings ?? new JsonReaderSettings();
        }

        public static T Deserialize<T>(string value) => new JsonReader(value).Deserialize<T>();

        public T Deserialize<T>()
        {
            object result = Deserialize(typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public object Deserialize() => Deserialize((Type)null);

        public object Deserialize(Type type)
        {
            return Convert(Parse(), type);
        }

        // The game reads the items of the array untyped (objects as Dictionary<string, object>) and casts the result to object[].
        public object DeserializeArray<T>()
        {
            object root = Parse();
            if (!(root is List<object> list)) return Untyped(root);
            object[] items = new object[list.Count];
            for (int i = 0; i < items.Length; i++) items[i] = Untyped(list[i]);
            return items;
        }

        private object Parse()
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            using (var reader = new NJ.JsonTextReader(new StringReader(input)))
            {
                reader.DateParseHandling = NJ.DateParseHandling.None;
                reader.FloatParseHandling = NJ.FloatParseHandling.Double;
                reader.MaxDepth = 512;
                if (!Next(reader, false)) return null;
                object value = ReadValue(reader);
                if (Next(reader, false)) throw new NJ.JsonReaderException("Unexpected text after the JSON value at " + reader.Path);
                return value;
            }
        }

        private static bool Next(NJ.JsonTextReader reader, bool required)
        {
            while (reader.Read())
                if (reader.TokenType != NJ.JsonToken.Comment) return true;
            if (required) throw new NJ.JsonReaderException("Unexpected end of JSON input");
            return false;
        }

        private object ReadValue(NJ.JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case NJ.JsonToken.StartObject:
                    var obj = new JsonObject();
                    while (Next(reader, true) && reader.TokenType != NJ.JsonToken.EndObject)
                    {
                        string name = (string)reader.Value;
                        if (reader.QuoteChar == '\0' && !settings.AllowUnquotedObjectKeys)
                            throw new NJ.JsonReaderException("Unquoted object key '" + name + "' at " + reader.Path);
                        Next(reader, true);
                        obj.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
                    }
                    return obj;
                case NJ.JsonToken.StartArray:
                    var list = new List<object>();
                    while (Next(reader, true) && reader.TokenType != NJ.JsonToken.EndArray)
                        list.Add(ReadValue(reader));
                    return list;
                case NJ.JsonToken.Integer:
                case NJ.JsonToken.Float:
                case NJ.JsonToken.String:
                case NJ.JsonToken.Boolean:
                    return reader.Value;
                case NJ.JsonToken.Null:
                case NJ.JsonToken.Undefined:
                    return null;
                default:
                    throw new NJ.JsonReaderException("Unexpected JSON token " + reader.TokenType + " at " + reader.Path);
            }
        }

        private object Untyped(object node)
        {
            if (node is JsonObject obj)
            {
                Type hinted = HintedType(obj);
                if (hinted != null) return ToObject(obj, hinted);
                var dict = new Dictionary<string, object>();
                foreach (var pair in obj) dict[pair.Key] = Untyped(pair.Value);
                return dict;
            }
            if (node is List<object> list)
            {
                object[] items = new object[list.Count];
                for (int i = 0; i < items.Length; i++) items[i] = Untyped(list[i]);
                return CommonArray(items);
            }
            if (node is long n) return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
            if (node is BigInteger big) return (double)big;
            return node;
        }

        // An untyped array whose items all have one type becomes an array of that type (T[]), else object[].
        private static Array CommonArray(object[] items)
        {
            Type common = null;
            bool hasNull = false;
            foreach (object item in items)
            {
                if (item == null) { hasNull = true; continue; }
                if (common == null) common = item.GetType();
                else if (common != item.GetType()) return items;
            }
            if (common == null || common == typeof(object) || (hasNull && common.IsValueType)) return items;
            Array typed = Array.CreateInstance(common, items.Length);
            for (int i = 0; i < items.Length; i++) typed.SetValue(items[i], i);
            return typed;
        }

        private object Convert(object node, Type type)
        {
            if (type == null || type == typeof(object)) return Untyped(node);
            Type underlying = Nullable.GetUnderlyingType(type);
            if (node == null) return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null) type = underlying;
            if (node is JsonObject obj) return ToObject(obj, type);
            if (node is List<object> list) return ToCollection(list, type);
            return ToScalar(node, type);
        }

        private object ToObject(JsonObject obj, Type type)
        {
            Type hinted = HintedType(obj);
            if (hinted != null && type.IsAssignableFrom(hinted)) type = hinted;
            if (type == typeof(object)) return Untyped(obj);

            Type[] kv = GenericArgs(type, typeof(IDictionary<,>));
            if (kv == null && (typeof(IDictionary).IsAssignableFrom(type) || type.IsInterface && type.IsAssignableFrom(typeof(Hashtable))))
            {
                IDictionary table = type.IsInterface || type.IsAbstract ? new Hashtable() : (IDictionary)Create(type);
                foreach (var pair in obj) table[pair.Key] = Untyped(pair.Value);
                return table;
            }
            if (kv != null)
            {
                Type concrete = type.IsInterface || type.IsAbstract ? typeof(Dictionary<,>).MakeGenericType(kv) : type;
                object dict = Create(concrete);
                MethodInfo add = concrete.GetMethod("set_Item", new[] { kv[0], kv[1] });
                foreach (var pair in obj)
                    add.Invoke(dict, new[] { ToScalar(pair.Key, kv[0]), Convert(pair.Value, kv[1]) });
                return dict;
            }
            if (type.IsInterface || type.IsAbstract)
                throw new NJ.JsonSerializationException("Cannot create an instance of " + type.FullName + " from a JSON object");

            object result = Create(type);
            Dictionary<string, MemberInfo> setters = Setters(type);
            foreach (var pair in obj)
            {
                if (hinted != null && pair.Key == settings.TypeHintName) continue;
                if (!setters.TryGetValue(pair.Key, out MemberInfo member)) continue;
                if (member is FieldInfo field) field.SetValue(result, Convert(pair.Value, field.FieldType));
                else
                {
                    var prop = (PropertyInfo)member;
                    prop.SetValue(result, Convert(pair.Value, prop.PropertyType));
                }
            }
            return result;
        }

        private object ToCollection(List<object> list, Type type)
        {
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, list.Count);
                for (int i = 0; i < list.Count; i++) array.SetValue(Convert(list[i], element), i);
                return array;
            }
            Type[] args = GenericArgs(type, typeof(IEnumerable<>));
            if (args == null)
            {
                if (!typeof(IEnumerable).IsAssignableFrom(type) || type == typeof(string))
                    throw new NJ.JsonSerializationException("Cannot read a JSON array into " + type.FullName);
                var arrayList = new ArrayList(list.Count);
                foreach (object item in list) arrayList.Add(Untyped(item));
                if (type.IsAssignableFrom(typeof(ArrayList))) return arrayList;
                var other = (IList)Create(type);
                foreach (object item in arrayList) other.Add(item);
                return other;
            }
            Type concrete = type.IsInterface || type.IsAbstract ? typeof(List<>).MakeGenericType(args) : type;
            object collection = Create(concrete);
            MethodInfo add = concrete.GetMethod("Add", new[] { args[0] });
            if (add == null) throw new NJ.JsonSerializationException("Cannot add items to " + type.FullName);
            foreach (object item in list) add.Invoke(collection, new[] { Convert(item, args[0]) });
            return collection;
        }

        private static object ToScalar(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;
            if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
            CultureInfo inv = CultureInfo.InvariantCulture;
            string text = value as string;
            if (type == typeof(string))
                return value is bool b ? (b ? "true" : "false") : System.Convert.ToString(value, inv);
            if (type.IsEnum)
            {
                if (text != null) return Enum.Parse(type, text.Trim(), true);
                return Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), inv));
            }
            if (value is BigInteger big) value = (decimal)big;
            if (text != null)
            {
                if (type == typeof(DateTime)) return DateTime.Parse(text, inv, DateTimeStyles.RoundtripKind);
                if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, inv);
                if (type == typeof(Guid)) return new Guid(text);
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, inv);
                if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                if (type == typeof(char) && text.Length == 1) return text[0];
                if (type == typeof(bool)) return bool.Parse(text.Trim());
            }
            if (type == typeof(bool) && !(value is bool)) return System.Convert.ToDouble(value, inv) != 0;
            return System.Convert.ChangeType(value, type, inv);
        }

        private Type HintedType(JsonObject obj)
        {
            string hint = settings.TypeHintName;
            if (string.IsNullOrEmpty(hint)) return null;
            foreach (var pair in obj)
                if (pair.Key == hint && pair.Value is string name) return ResolveType(name);
            return null;
        }

        private static Type ResolveType(string name)
        {
            lock (typesByName)
            {
                if (typesByName.TryGetValue(name, out Type known)) return known;
                Type found = Type.GetType(name, false);
                if (found == null)
                {
                    string bare = name.Split(',')[0].Trim();
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        if ((found = assembly.GetType(bare, false)) != null) break;
                }
                if (found != null) typesByName[name] = found;
                return found;
            }
        }

        private static Type[] GenericArgs(Type type, Type openInterface)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == openInterface) return type.GetGenericArguments();
            foreach (Type face in type.GetInterfaces())
                if (face.IsGenericType && face.GetGenericTypeDefinition() == openInterface) return face.GetGenericArguments();
            return null;
        }

        private static object Create(Type type) => Activator.CreateInstance(type, true);

        // Public instance fields (not readonly) and public properties with a public setter, as JsonFx fills them.
        private static Dictionary<string, MemberInfo> Setters(Type type)
        {
            lock (settersByType)
            {
                if (settersByType.TryGetValue(type, out var known)) return known;
                var members = new Dictionary<string, MemberInfo>();
                foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (prop.GetSetMethod() != null && prop.GetIndexParameters().Length == 0) members.TryAdd(prop.Name, prop);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (!field.IsInitOnly) members.TryAdd(field.Name, field);
                settersByType[type] = members;
                return members;
            }
        }
    }
}

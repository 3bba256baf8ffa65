// Stand-in for JsonFx.Json's JsonWriter: walks the game's objects (public fields and settable properties, enums by name) and writes them with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using NJ = Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        private const int MaxDepth = 100;
        private static readonly Dictionary<Type, MemberInfo[]> gettersByType = new Dictionary<Type, MemberInfo[]>();

        public static string Serialize(object data)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new NJ.JsonTextWriter(text))
            {
                writer.Formatting = NJ.Formatting.None;
                Write(writer, data, 0);
            }
            return text.ToString();
        }

        private static void Write(NJ.JsonWriter writer, object value, int depth)
        {
            if (depth > MaxDepth) throw new InvalidOperationException("JsonWriter: the object graph is too deep (a cycle?)");
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (value)
            {
                case null: writer.WriteNull(); return;
                case string s: writer.WriteValue(s); return;
                case Enum e: writer.WriteValue(e.ToString()); return;
                case bool b: writer.WriteValue(b); return;
                case char c: writer.WriteValue(c.ToString()); return;
                case float f: if (float.IsNaN(f) || float.IsInfinity(f)) writer.WriteNull(); else writer.WriteValue(f); return;
                case double d: if (double.IsNaN(d) || double.IsInfinity(d)) writer.WriteNull(); else writer.WriteValue(d); return;
                case decimal m: writer.WriteValue(m); return;
                case DateTime t: writer.WriteValue(t.ToString("o", inv)); return;
                case DateTimeOffset o: writer.WriteValue(o.ToString("o", inv)); return;
                case Guid g: writer.WriteValue(g.ToString()); return;
                case TimeSpan span: writer.WriteValue(span.ToString("c", inv)); return;
                case Uri uri: writer.WriteValue(uri.OriginalString); return;
                case IDictionary dict:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        writer.WritePropertyName(System.Convert.ToString(entry.Key, inv));
                        Write(writer, entry.Value, depth + 1);
                    }
                    writer.WriteEndObject();
                    return;
                case IEnumerable items:
                    writer.WriteStartArray();
                    foreach (object item in items) Write(writer, item, depth + 1);
                    writer.WriteEndArray();
                    return;
            }
            if (value.GetType().IsPrimitive) { writer.WriteValue(value); return; }
            writer.WriteStartObject();
            // Unlike JsonFx's JsonWriter, which skips members marked JsonIgnore and writes members
            // marked JsonName under that name, this stub reads no attributes and writes every
            // member it collects under its own member name.
            foreach (MemberInfo member in Getters(value.GetType()))
            {
                writer.WritePropertyName(member.Name);
                Write(writer, member is FieldInfo field ? field.GetValue(value) : ((PropertyInfo)member).GetValue(value), depth + 1);
            }
            writer.WriteEndObject();
        }

        // Public properties that can be read and set (all readable ones for anonymous types), then public instance fields.
        private static MemberInfo[] Getters(Type type)
        {
            lock (gettersByType)
            {
                if (gettersByType.TryGetValue(type, out var known)) return known;
                bool anonymous = type.IsDefined(typeof(CompilerGeneratedAttribute), false) && type.Name.Contains("AnonymousType");
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (prop.GetGetMethod() != null && prop.GetIndexParameters().Length == 0 && (anonymous || prop.GetSetMethod() != null) && names.Add(prop.Name))
                        members.Add(prop);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (names.Add(field.Name)) members.Add(field);
                known = members.ToArray();
                gettersByType[type] = known;
                return known;
            }
        }
    }
}

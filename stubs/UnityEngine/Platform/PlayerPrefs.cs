// Stand-in for the Unity engine: PlayerPrefs kept in a text file (one "kind<TAB>key<TAB>value" line per entry).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;
        static string filePath = "PlayerPrefs.txt";

        public static string FilePath
        {
            get { return filePath; }
            set { lock (gate) { filePath = value; values = null; } }
        }

        public static void Reload() { lock (gate) values = null; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { if (Values.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (gate) { Values.Clear(); Write(); } }
        public static void Save() { lock (gate) Write(); }

        static T Get<T>(string key, T defaultValue)
        {
            lock (gate) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        static void Set(string key, object value)
        {
            // Every set and every delete rewrites the whole file at once, while Unity keeps
            // changes in memory until Save or until the application quits.
            lock (gate) { Values[key] = value; Write(); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) values = Read();
                return values;
            }
        }

        static Dictionary<string, object> Read()
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(filePath)) return result;
            foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), text = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i": if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) result[key] = i; break;
                    case "f": if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) result[key] = f; break;
                    case "s": result[key] = text; break;
                }
            }
            return result;
        }

        static void Write()
        {
            var sb = new StringBuilder();
            foreach (var pair in Values)
            {
                string kind, text;
                if (pair.Value is int i) { kind = "i"; text = i.ToString(CultureInfo.InvariantCulture); }
                else if (pair.Value is float f) { kind = "f"; text = f.ToString("R", CultureInfo.InvariantCulture); }
                else { kind = "s"; text = (string)pair.Value; }
                sb.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            string temp = filePath + ".tmp";
            File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
            File.Move(temp, filePath, true);
        }

        static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int k = 0; k < s.Length; k++)
            {
                char c = s[k];
                if (c != '\\' || k + 1 == s.Length) { sb.Append(c); continue; }
                char n = s[++k];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }
    }
}

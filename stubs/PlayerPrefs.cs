// Stand-in for Unity's UnityEngine.PlayerPrefs: values kept in memory, read lazily from a text file and written on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string filePath;
        static Dictionary<string, object> values;

        // The file (one "type<TAB>key<TAB>value" line per entry, type i/s); setting it makes the next access reload.
        public static string path
        {
            get => filePath ??= "playerprefs.txt";
            set { filePath = value; values = null; }
        }

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static void DeleteAll() => Values.Clear();

        /// <summary>
        /// Values stay in memory until Save writes them, while Unity also writes them to disk by
        /// itself when the application quits.
        /// </summary>
        public static void Save()
        {
            var text = new StringBuilder();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "i" : "s";
                text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t')
                    .Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, text.ToString());
        }

        static Dictionary<string, object> Values => values ??= Load();

        static Dictionary<string, object> Load()
        {
            var loaded = new Dictionary<string, object>();
            if (!File.Exists(path)) return loaded;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), value = Unescape(parts[2]);
                loaded[key] = parts[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture) : value;
            }
            return loaded;
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { result.Append(s[i]); continue; }
                char c = s[++i];
                result.Append(c switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => c });
            }
            return result.ToString();
        }
    }
}

// Stand-in for Unity's PlayerPrefs: typed key/value settings kept in the file "PlayerPrefs.txt" in the current working
// folder, read on first use and written back on every change (and on Save), so settings last between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) { Load(); }
                return values;
            }
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) { Save(); }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        /// <summary>
        /// Unity keeps changes in memory and writes them to disk only on Save or when the
        /// application quits; here every Set, DeleteKey and DeleteAll rewrites the whole file at
        /// once.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        // One line per key: type letter (s, i, f), tab, escaped key, tab, escaped value.
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string text = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)
                    : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            File.WriteAllText(FileName, sb.ToString());
        }

        static void Load()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FileName)) { return; }
            foreach (string line in File.ReadAllLines(FileName))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) { continue; }
                string key = Unescape(parts[1]);
                string text = Unescape(parts[2]);
                if (parts[0] == "i") { values[key] = int.Parse(text, CultureInfo.InvariantCulture); }
                else if (parts[0] == "f") { values[key] = float.Parse(text, CultureInfo.InvariantCulture); }
                else { values[key] = text; }
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in a text file (PLAYERPREFS_PATH, else ./playerprefs.txt), one key per line. Not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // A line is "<kind> <escaped key> <value>"; kind is i (int), f (float) or s (string).
        static Dictionary<string, KeyValuePair<char, string>> s_values;

        static string FilePath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                return string.IsNullOrEmpty(p) ? "playerprefs.txt" : p;
            }
        }

        // Host-only (tests): forget what is loaded and read the file again (e.g. after the path changed).
        public static void Reload() { s_values = null; }

        static Dictionary<string, KeyValuePair<char, string>> Values
        {
            get
            {
                if (s_values == null) Load();
                return s_values;
            }
        }

        static void Load()
        {
            s_values = new Dictionary<string, KeyValuePair<char, string>>();
            string path = FilePath;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Length < 3 || line[1] != ' ') continue;
                int space = line.IndexOf(' ', 2);
                if (space < 0) continue;
                string key = Unescape(line.Substring(2, space - 2));
                s_values[key] = new KeyValuePair<char, string>(line[0], Unescape(line.Substring(space + 1)));
            }
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> e in Values)
            {
                sb.Append(e.Value.Key).Append(' ').Append(Escape(e.Key)).Append(' ').Append(Escape(e.Value.Value)).Append('\n');
            }
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, sb.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("PlayerPrefs could not be saved: " + e.Message);
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace(" ", "\\s").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 's' ? ' ' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        static void Set(string key, char kind, string value)
        {
            Values[key] = new KeyValuePair<char, string>(kind, value);
            // Every set rewrites the whole file at once. Unity keeps changes in memory until Save
            // is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }

        public static int GetInt(string key, int defaultValue)
        {
            KeyValuePair<char, string> v;
            if (Values.TryGetValue(key, out v) && v.Key == 'i' && int.TryParse(v.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            KeyValuePair<char, string> v;
            if (Values.TryGetValue(key, out v) && v.Key == 'f' && float.TryParse(v.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            return defaultValue;
        }
    }
}

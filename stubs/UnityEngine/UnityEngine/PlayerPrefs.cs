// Stand-in for Unity's PlayerPrefs (UnityEngine): key/value settings persisted as a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;
        static readonly object s_Lock = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_Values = Load(path);
                    s_LoadedFrom = path;
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }

        static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                Save();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                var sb = new StringBuilder("{\n");
                bool first = true;
                foreach (var kv in s_Values)
                {
                    if (!first) sb.Append(",\n");
                    first = false;
                    sb.Append("  ").Append(Quote(kv.Key)).Append(": {\"type\": ");
                    switch (kv.Value)
                    {
                        case int i: sb.Append("\"int\", \"value\": ").Append(i.ToString(CultureInfo.InvariantCulture)); break;
                        case float f: sb.Append("\"float\", \"value\": ").Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                        default: sb.Append("\"string\", \"value\": ").Append(Quote((string)kv.Value)); break;
                    }
                    sb.Append('}');
                }
                sb.Append("\n}\n");
                try
                {
                    string path = s_LoadedFrom ?? FilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path + ".tmp", sb.ToString());
                    if (File.Exists(path)) File.Delete(path);
                    File.Move(path + ".tmp", path);
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message); }
            }
        }

        static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        // reads the file written by Save: { "key": {"type": "...", "value": ...}, ... }
        static Dictionary<string, object> Load(string path)
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(path)) return result;
            try
            {
                string s = File.ReadAllText(path);
                int i = 0;
                Skip(s, ref i); Expect(s, ref i, '{');
                while (true)
                {
                    Skip(s, ref i);
                    if (s[i] == '}') break;
                    string key = ReadString(s, ref i);
                    Skip(s, ref i); Expect(s, ref i, ':');
                    Skip(s, ref i); Expect(s, ref i, '{');
                    string type = null; object raw = null;
                    while (true)
                    {
                        Skip(s, ref i);
                        if (s[i] == '}') { i++; break; }
                        string name = ReadString(s, ref i);
                        Skip(s, ref i); Expect(s, ref i, ':'); Skip(s, ref i);
                        object val = s[i] == '"' ? (object)ReadString(s, ref i) : ReadNumber(s, ref i);
                        if (name == "type") type = val as string; else if (name == "value") raw = val;
                        Skip(s, ref i);
                        if (s[i] == ',') i++;
                    }
                    if (type == "int") result[key] = int.Parse((string)raw, CultureInfo.InvariantCulture);
                    else if (type == "float") result[key] = float.Parse((string)raw, CultureInfo.InvariantCulture);
                    else result[key] = raw as string ?? "";
                    Skip(s, ref i);
                    if (s[i] == ',') i++;
                }
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message); }
            return result;
        }
        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        static void Expect(string s, ref int i, char c) { if (s[i] != c) throw new FormatException("expected " + c); i++; }
        static string ReadNumber(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && "+-0123456789.eEINaninfity".IndexOf(s[i]) >= 0) i++;
            return s.Substring(start, i - start);
        }
        static string ReadString(string s, ref int i)
        {
            Expect(s, ref i, '"');
            var sb = new StringBuilder();
            while (s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            i++;
            return sb.ToString();
        }
    }
}

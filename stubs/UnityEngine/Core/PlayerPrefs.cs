// Stand-in for the Unity engine's PlayerPrefs, kept in persistentDataPath/PlayerPrefs.json, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_Path;

        // The file the values live in; settable by host/ or tests (default persistentDataPath/PlayerPrefs.json).
        public static string FilePath
        {
            get => s_Path ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            set { lock (s_Lock) { s_Path = value; s_Values = null; } }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                try
                {
                    var path = FilePath;
                    if (File.Exists(path))
                    {
                        using var doc = JsonDocument.Parse(File.ReadAllText(path));
                        foreach (var p in doc.RootElement.EnumerateObject())
                        {
                            var type = p.Value.GetProperty("type").GetString();
                            var v = p.Value.GetProperty("value");
                            switch (type)
                            {
                                case "int": s_Values[p.Name] = v.GetInt32(); break;
                                case "float": s_Values[p.Name] = v.GetSingle(); break;
                                default: s_Values[p.Name] = v.GetString(); break;
                            }
                        }
                    }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_Values;
            }
        }

        static void Set(string key, object value)
        {
            // Writes the file on every set, unlike Unity, which keeps changes in memory until Save
            // or quit.
            lock (s_Lock) { Values[key] = value; Write(); }
        }

        static void Write()
        {
            if (s_Values == null) return;
            try
            {
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using var ms = new MemoryStream();
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (var kv in s_Values)
                    {
                        w.WriteStartObject(kv.Key);
                        switch (kv.Value)
                        {
                            case int i: w.WriteString("type", "int"); w.WriteNumber("value", i); break;
                            case float f: w.WriteString("type", "float"); w.WriteNumber("value", f); break;
                            default: w.WriteString("type", "string"); w.WriteString("value", (string)kv.Value); break;
                        }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                var tmp = path + ".tmp";
                File.WriteAllBytes(tmp, ms.ToArray());
                File.Move(tmp, path, true);
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message); }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock) { if (Values.Remove(key)) Write(); }
        }


        public static void Save()
        {
            lock (s_Lock) Write();
        }

        // Forgets the loaded values so the next access reads the file again.
        internal static void Reset()
        {
            lock (s_Lock) s_Values = null;
        }
    }
}

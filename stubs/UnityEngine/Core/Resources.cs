// Stand-in for the Unity engine's Resources and TextAsset (objects registered in code, text files under dataPath/Resources), so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        string m_Text;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text)
        {
            m_Text = text ?? string.Empty;
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public string text => m_Text ??= Encoding.UTF8.GetString(m_Bytes);

        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        static string Norm(string path) => (path ?? string.Empty).Replace('\\', '/').Trim('/');

        // Makes obj loadable as Resources.Load(path) (host/ and tests put here what the game's Resources folders held).
        public static void Register(string path, Object obj) => s_Registered[Norm(path)] = obj;

        internal static void Reset() => s_Registered.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            var p = Norm(path);
            if (s_Registered.TryGetValue(p, out var o) && Object.IsAlive(o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            // Only text assets are read from disk; any other type loads only if it was registered,
            // where Unity would load it from a Resources folder.
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                var t = LoadTextFile(p);
                if (t != null) return t;
            }
            return null;
        }

        static TextAsset LoadTextFile(string p)
        {
            var baseDir = Path.Combine(Application.dataPath, "Resources");
            foreach (var ext in s_TextExtensions)
            {
                var f = Path.Combine(baseDir, p + ext);
                if (File.Exists(f))
                {
                    var asset = new TextAsset(File.ReadAllBytes(f));
                    asset.name = Path.GetFileName(p);
                    return asset;
                }
            }
            return null;
        }
    }

    public static class Caching
    {
        // The folder downloaded bundles are cached in (temporaryCachePath/Cache).
        public static string cachePath => Path.Combine(Application.temporaryCachePath, "Cache");

        public static bool CleanCache()
        {
            try
            {
                var dir = cachePath;
                if (Directory.Exists(dir))
                {
                    foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
                    foreach (var d in Directory.GetDirectories(dir)) Directory.Delete(d, true);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Caching.CleanCache: " + e.Message);
                return false;
            }
        }
    }

    public static class SystemInfo
    {
        static string s_DeviceId;


        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId != null) return s_DeviceId;
                string seed = null;
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    try { if (File.Exists(f)) { seed = File.ReadAllText(f).Trim(); break; } } catch (Exception) { }
                }
                seed ??= Environment.MachineName + "/" + Environment.UserName;
                var hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(seed));
                var sb = new StringBuilder();
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return s_DeviceId = sb.ToString();
            }
        }

        /// <summary>
        /// Gives the machine's name, where Unity gives the hardware model.
        /// </summary>
        public static string deviceModel => Environment.MachineName;

        public static string processorType
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                        foreach (var line in File.ReadAllLines("/proc/cpuinfo"))
                            if (line.StartsWith("model name"))
                                return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                catch (Exception) { }
                return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        // Megabytes of memory the process can use.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        // No graphics device: the engine's name for that.
        public static string graphicsDeviceName => "Null Device";
    }
}

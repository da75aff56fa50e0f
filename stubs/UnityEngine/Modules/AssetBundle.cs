// Stand-in for the Unity engine's AssetBundle, its load requests, AssetBundleManifest and Hash128, so the game's scripts run outside the engine; a bundle opens only from a file that exists, and holds the assets and scenes registered for its name (or its path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly uint m_U0, m_U1, m_U2, m_U3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_U0 = u32_0; m_U1 = u32_1; m_U2 = u32_2; m_U3 = u32_3; }

        public static Hash128 Compute(string data)
        {
            byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(data ?? string.Empty));
            return new Hash128(BitConverter.ToUInt32(h, 0), BitConverter.ToUInt32(h, 4), BitConverter.ToUInt32(h, 8), BitConverter.ToUInt32(h, 12));
        }

        // 32 hex digits, each 32-bit part written low byte first.
        public override string ToString()
        {
            var sb = new StringBuilder(32);
            foreach (uint u in new[] { m_U0, m_U1, m_U2, m_U3 })
                for (int b = 0; b < 4; b++) sb.Append(((u >> (8 * b)) & 0xFF).ToString("x2"));
            return sb.ToString();
        }

        public bool Equals(Hash128 other) => m_U0 == other.m_U0 && m_U1 == other.m_U1 && m_U2 == other.m_U2 && m_U3 == other.m_U3;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(m_U0, m_U1, m_U2, m_U3);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        sealed class Contents
        {
            public readonly List<Object> assets = new List<Object>();
            public readonly List<string> scenes = new List<string>();
        }

        static readonly Dictionary<string, Contents> s_Registered = new Dictionary<string, Contents>(StringComparer.OrdinalIgnoreCase);
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        Contents m_Contents;
        bool m_Unloaded;

        AssetBundle() { }

        // Declares what the bundle file of that name holds: assets (found by their names) and scene paths.
        // A path declares one file only (bundles of one name in several folders, e.g. each set's manifest).
        public static void Register(string bundleName, string[] scenePaths, params Object[] assets)
        {
            bundleName = Key(bundleName);
            if (!s_Registered.TryGetValue(bundleName, out var c)) s_Registered[bundleName] = c = new Contents();
            if (assets != null) foreach (var a in assets) if (a != null && !c.assets.Contains(a)) c.assets.Add(a);
            if (scenePaths != null) foreach (var p in scenePaths) if (!string.IsNullOrEmpty(p) && !c.scenes.Contains(p)) c.scenes.Add(p);
        }

        public static void Unregister(string bundleName) => s_Registered.Remove(Key(bundleName));

        static string Key(string bundleName) => bundleName.IndexOfAny(new[] { '/', '\\' }) >= 0 ? Path.GetFullPath(bundleName) : bundleName;

        // ---- opening ----
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            // crc and offset are ignored here, unlike Unity, which checks the CRC when it is not
            // zero and starts reading at the offset.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            string name = Path.GetFileName(path);
            foreach (var b in s_Loaded)
                if (string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            if (!s_Registered.TryGetValue(Path.GetFullPath(path), out var c) && !s_Registered.TryGetValue(name, out c)) c = new Contents();
            var bundle = new AssetBundle { name = name, m_Contents = c };
            s_Loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => LoadFromFileAsync(path, 0u, 0ul);

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var r = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path, crc, offset) };
            // The request completes before it is returned, unlike Unity, which loads over later
            // frames.
            r.Complete();
            return r;
        }


        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The argument is ignored here; Unity also destroys the objects loaded from the bundle
            // when it is true.
            m_Unloaded = true;
            s_Loaded.Remove(this);
        }

        // ---- contents ----

        public string[] GetAllScenePaths() => m_Contents.scenes.ToArray();


        Object Find(string name, Type type)
        {
            if (m_Unloaded || name == null) return null;
            string wanted = Path.GetFileNameWithoutExtension(name.Replace('\\', '/'));
            foreach (var a in m_Contents.assets)
                if (a != null && type.IsInstanceOfType(a) && (string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.name, wanted, StringComparison.OrdinalIgnoreCase)))
                    return a;
            return null;
        }

        public Object LoadAsset(string name, Type type) => Find(name, type ?? typeof(Object));

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var asset = LoadAsset(name, type);
            var r = new AssetBundleRequest { asset = asset };
            r.Complete();
            return r;
        }
    }

    // The build's list of bundles with their hashes and dependencies.
    public class AssetBundleManifest : Object
    {
        sealed class Entry
        {
            public string[] deps;
        }

        readonly Dictionary<string, Entry> m_Bundles = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        public AssetBundleManifest() { name = "AssetBundleManifest"; }

        public void Add(string assetBundleName, Hash128 hash, params string[] directDependencies)
        {
            m_Bundles[assetBundleName] = new Entry { deps = directDependencies ?? new string[0] };
        }




        public string[] GetDirectDependencies(string assetBundleName) => m_Bundles.TryGetValue(assetBundleName, out var e) ? (string[])e.deps.Clone() : new string[0];

        // Every bundle reached through dependencies, each once.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var stack = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (stack.Count > 0)
            {
                string d = stack.Pop();
                if (string.Equals(d, assetBundleName, StringComparison.OrdinalIgnoreCase) || result.Contains(d)) continue;
                result.Add(d);
                foreach (var dd in GetDirectDependencies(d)) stack.Push(dd);
            }
            return result.ToArray();
        }
    }
}

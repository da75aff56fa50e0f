// Stand-in for the Unity engine's Application (paths on this machine, quit flag, platform facts, log event), so the game's scripts run outside the engine.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_DataPath, s_PersistentDataPath, s_StreamingAssetsPath, s_TemporaryCachePath;

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in log handler: " + e);
            }
        }

        public static string productName { get; set; } = Env("UNITY_PRODUCT_NAME") ?? "Game";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;

        static string Env(string name)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        static string Ensure(string path)
        {
            try { Directory.CreateDirectory(path); } catch (Exception) { }
            return path.Replace('\\', '/');
        }

        // <folder of the running program>/Data, or UNITY_DATA_PATH.
        public static string dataPath
        {
            get => s_DataPath ??= Ensure(Env("UNITY_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            set => s_DataPath = value == null ? null : Ensure(value);
        }

        public static string streamingAssetsPath
        {
            get => s_StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets").Replace('\\', '/');
            set => s_StreamingAssetsPath = value;
        }

        // $XDG_DATA_HOME (or ~/.local/share)/<product>, or UNITY_PERSISTENT_DATA_PATH.
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath != null) return s_PersistentDataPath;
                var p = Env("UNITY_PERSISTENT_DATA_PATH");
                if (p == null)
                {
                    // Unity's own player on Linux uses $XDG_CONFIG_HOME (or
                    // ~/.config)/unity3d/<company>/<product> instead.
                    var baseDir = Env("XDG_DATA_HOME") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
                    p = Path.Combine(baseDir, productName);
                }
                return s_PersistentDataPath = Ensure(p);
            }
            set => s_PersistentDataPath = value == null ? null : Ensure(value);
        }

        public static string temporaryCachePath
        {
            get
            {
                if (s_TemporaryCachePath != null) return s_TemporaryCachePath;
                var p = Env("UNITY_CACHE_PATH") ?? Path.Combine(Env("XDG_CACHE_HOME") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache"), productName);
                return s_TemporaryCachePath = Ensure(p);
            }
            set => s_TemporaryCachePath = value == null ? null : Ensure(value);
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            EngineLoop.s_ExitCode = exitCode;
            EngineLoop.s_QuitRequested = true;
        }

        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// This only writes the address to the log, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }
}

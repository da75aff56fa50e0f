// Stand-in for the Unity engine's Debug (console logging with severity, asserts; line drawing is a no-op), so the game's scripts run outside the engine.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        public static bool isDebugBuild { get; set; } = Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") == "1";

        // When false, lines still reach Application.logMessageReceived but are not written to the console.
        public static bool writeToConsole { get; set; } = true;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            message ??= "Null";
            if (writeToConsole)
            {
                lock (s_Lock)
                {
                    switch (type)
                    {
                        case LogType.Log: Console.Out.WriteLine(message); Console.Out.Flush(); break;
                        case LogType.Warning: Console.Error.WriteLine("Warning: " + message); break;
                        case LogType.Error: Console.Error.WriteLine("Error: " + message); break;
                        case LogType.Assert: Console.Error.WriteLine("Assertion failed: " + message); break;
                        case LogType.Exception:
                            Console.Error.WriteLine("Exception: " + message);
                            if (!string.IsNullOrEmpty(stackTrace)) Console.Error.WriteLine(stackTrace);
                            break;
                    }
                }
            }
            Application.RaiseLog(message, stackTrace ?? string.Empty, type);
        }

        static string Str(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Str(message), null);
        /// <summary>
        /// The context argument is ignored here; the engine uses it to highlight the object in the
        /// editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, Str(message), null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Str(message), null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, Str(message), null);
        public static void LogError(object message, Object context) => Write(LogType.Error, Str(message), null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, Format(format, args), null);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        static string Format(string format, object[] args)
        {
            if (format == null) return "Null";
            if (args == null || args.Length == 0) return format;
            try { return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args); }
            catch (FormatException) { return format; }
        }

        /// <summary>
        /// The engine pauses the editor here; this stub only logs a warning.
        /// </summary>
        public static void Break() => Write(LogType.Warning, "Debug.Break called (no editor to pause).", null);

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}

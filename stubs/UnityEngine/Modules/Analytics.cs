// Stand-in for the Unity engine's Analytics and RemoteSettings, so the game's scripts run outside the engine; events are logged and accepted, and remote settings hold no values, so every lookup gives the caller's default.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4,
        TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7
    }

    public static class Analytics
    {
        public static bool enabled { get; set; } = true;

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            var sb = new StringBuilder("Analytics event '").Append(customEventName).Append('\'');
            if (eventData != null && eventData.Count > 0)
            {
                sb.Append(':');
                foreach (var kv in eventData) sb.Append(' ').Append(kv.Key).Append('=').Append(kv.Value);
            }
            Debug.Log(sb.ToString());
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult FlushEvents() => enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
    }
}

namespace UnityEngine
{
    // Settings fetched from the analytics service; there is no service, so none are held.
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        public static float GetFloat(string key, float defaultValue = 0f) => defaultValue;
        public static bool GetBool(string key, bool defaultValue = false) => defaultValue;
    }
}

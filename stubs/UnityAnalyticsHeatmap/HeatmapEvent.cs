// Stand-in for Unity's analytics heatmap event sender (UnityAnalyticsHeatmap.HeatmapEvent), so the game's heatmap events are recorded outside the engine.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace UnityAnalyticsHeatmap
{
    /// <summary>Sends heatmap points as "Heatmap.&lt;name&gt;" custom analytics events, and keeps them in Sent.</summary>
    public static class HeatmapEvent
    {
        public class Record
        {
            public string eventName;
            public Dictionary<string, object> data;
        }

        public const int MaxRecorded = 10000;

        private static readonly List<Record> s_Sent = new List<Record>();

        /// <summary>A point with its time and rotation about the y axis.</summary>
        public static AnalyticsResult SendYRot(string eventName, Vector3 v, float time, float rotation, Dictionary<string, object> options = null)
        {
            Dictionary<string, object> data = options != null ? new Dictionary<string, object>(options) : new Dictionary<string, object>();
            data["x"] = v.x;
            data["y"] = v.y;
            data["z"] = v.z;
            data["t"] = time;
            data["rx"] = 0f;
            data["ry"] = rotation;
            data["rz"] = 0f;
            string name = "Heatmap." + eventName;
            s_Sent.Add(new Record { eventName = name, data = data });
            if (s_Sent.Count > MaxRecorded) s_Sent.RemoveRange(0, s_Sent.Count - MaxRecorded);
            return Analytics.CustomEvent(name, data);
        }
    }
}

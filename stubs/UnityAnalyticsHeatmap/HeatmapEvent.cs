// Stand-in for Unity's analytics heatmap event sender (UnityAnalyticsHeatmap.HeatmapEvent), so the game's heatmap events go to the analytics stand-in outside the engine.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace UnityAnalyticsHeatmap
{
    /// <summary>Sends heatmap points as "Heatmap.&lt;name&gt;" custom analytics events.</summary>
    public static class HeatmapEvent
    {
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
            return Analytics.CustomEvent(name, data);
        }
    }
}

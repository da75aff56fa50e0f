// Stand-in for the Unity engine's QualitySettings and its enums, so the game's scripts run outside the engine.
using System;

namespace UnityEngine
{
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    // The game's four levels (Low, Medium, High, and Advanced where its own per-field options apply).
    // Choosing a level loads that level's values; setting a field afterwards changes only the running values.
    public sealed class QualitySettings
    {
        sealed class Level
        {
            public string name;
            public ShadowQuality shadows;
            public ShadowResolution shadowResolution;
            public float shadowDistance;
            public int shadowCascades;
            public int pixelLightCount;
            public float lodBias;
            public int masterTextureLimit;
            public AnisotropicFiltering anisotropicFiltering;
        }

        /// <summary>
        /// The levels are fixed here; in Unity their names and values come from the project's
        /// quality settings.
        /// </summary>
        static readonly Level[] levels =
        {
            new Level { name = "Low", shadows = ShadowQuality.Disable, shadowResolution = ShadowResolution.Low, shadowDistance = 20f, shadowCascades = 1, pixelLightCount = 0, lodBias = 0.4f, masterTextureLimit = 1, anisotropicFiltering = AnisotropicFiltering.Disable },
            new Level { name = "Medium", shadows = ShadowQuality.HardOnly, shadowResolution = ShadowResolution.Medium, shadowDistance = 40f, shadowCascades = 2, pixelLightCount = 1, lodBias = 0.7f, masterTextureLimit = 0, anisotropicFiltering = AnisotropicFiltering.Enable },
            new Level { name = "High", shadows = ShadowQuality.All, shadowResolution = ShadowResolution.High, shadowDistance = 70f, shadowCascades = 2, pixelLightCount = 2, lodBias = 1f, masterTextureLimit = 0, anisotropicFiltering = AnisotropicFiltering.Enable },
            new Level { name = "Advanced", shadows = ShadowQuality.All, shadowResolution = ShadowResolution.VeryHigh, shadowDistance = 150f, shadowCascades = 4, pixelLightCount = 4, lodBias = 2f, masterTextureLimit = 0, anisotropicFiltering = AnisotropicFiltering.ForceEnable },
        };

        static int s_Level = -1;

        static QualitySettings() { SetQualityLevel(2, true); }

        public static string[] names
        {
            get
            {
                string[] n = new string[levels.Length];
                for (int i = 0; i < levels.Length; i++) n[i] = levels[i].name;
                return n;
            }
        }

        public static int GetQualityLevel() { return s_Level; }
        /// <summary>
        /// applyExpensiveChanges is ignored here, unlike Unity, where it decides whether expensive
        /// changes such as anti-aliasing are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            index = Mathf.Clamp(index, 0, levels.Length - 1);
            Level l = levels[index];
            s_Level = index;
            shadows = l.shadows;
            shadowResolution = l.shadowResolution;
            shadowProjection = ShadowProjection.StableFit;
            shadowDistance = l.shadowDistance;
            shadowNearPlaneOffset = 3f;
            shadowCascades = l.shadowCascades;
            pixelLightCount = l.pixelLightCount;
            lodBias = l.lodBias;
            masterTextureLimit = l.masterTextureLimit;
            anisotropicFiltering = l.anisotropicFiltering;
        }

        public static ShadowQuality shadows { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static ShadowProjection shadowProjection { get; set; }
        public static float shadowDistance { get; set; }
        public static float shadowNearPlaneOffset { get; set; }
        public static int shadowCascades { get; set; }
        public static int pixelLightCount { get; set; }
        public static float lodBias { get; set; }
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }
}

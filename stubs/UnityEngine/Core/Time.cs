// Stand-in for the Unity engine's Time (game, scaled, unscaled, fixed and real time, advanced by EngineLoop), so the game's scripts run outside the engine.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Counts from when this class is initialized, not from the start of the game as in Unity.
        /// </summary>
        static readonly Stopwatch s_Real = Stopwatch.StartNew();
        static float s_TimeScale = 1f;
        internal static bool s_InFixedStep;
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_FixedUnscaledTime;
        internal static float s_LevelLoadTime, s_SmoothDeltaTime = 1f / 60f;
        internal static int s_FrameCount;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float smoothDeltaTime => s_SmoothDeltaTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static int frameCount => s_FrameCount;
        public static float realtimeSinceStartup => (float)s_Real.Elapsed.TotalSeconds;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            s_InFixedStep = false;
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_FixedUnscaledTime = 0f;
            s_LevelLoadTime = 0f;
            s_SmoothDeltaTime = 1f / 60f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }
    }
}

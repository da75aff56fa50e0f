// Stand-in for the Unity engine's Random, so the game's scripts run outside the engine.
using System;

namespace UnityEngine
{
    // One shared generator (System.Random), seeded from the clock until InitState or seed sets it.
    public sealed class Random
    {
        static readonly object gate = new object();
        static int s_Seed = Environment.TickCount;
        static System.Random rng = new System.Random(s_Seed);

        public static void InitState(int seed)
        {
            lock (gate) { s_Seed = seed; rng = new System.Random(seed); }
        }

        // 0..1, both ends included.
        public static float value { get { lock (gate) return (float)(rng.Next() / (double)(int.MaxValue - 1)); } }

        // Both ends included.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // max excluded; when max < min the range runs (max, min]; when they are equal, min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (gate)
            {
                if (max > min) return (int)(min + (long)(rng.NextDouble() * ((long)max - min)));
                return (int)(min - (long)(rng.NextDouble() * ((long)min - max)));
            }
        }
    }
}

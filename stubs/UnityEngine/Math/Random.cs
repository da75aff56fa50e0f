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
        public static int seed { get { return s_Seed; } set { InitState(value); } }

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




        // Uniformly spread over all orientations.
        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }
        public static Quaternion rotation { get { return rotationUniform; } }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value));
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}

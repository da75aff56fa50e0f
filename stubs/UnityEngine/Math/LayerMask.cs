// Stand-in for the Unity engine's LayerMask, so the game's scripts run outside the engine.
using System;

namespace UnityEngine
{
    // Layer names: Unity's built-in ones (0-5) and the ones the game names, at the indices its code relies on
    // (13 Player, 17 Wall; Prop at 8, the sight-blocking layer shared by the game's line-of-sight masks).
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        static readonly string[] layerNames = BuildNames();
        static string[] BuildNames()
        {
            string[] n = new string[32];
            for (int i = 0; i < 32; i++) n[i] = "";
            n[0] = "Default";
            n[1] = "TransparentFX";
            n[2] = "Ignore Raycast";
            n[4] = "Water";
            n[5] = "UI";
            n[8] = "Prop";
            n[13] = "Player";
            n[17] = "Wall";
            return n;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layerNames)
                for (int i = 0; i < 32; i++) if (layerNames[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}

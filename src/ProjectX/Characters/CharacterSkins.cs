/*
 * Holds one name-to-material dictionary per skin. FinishSkinSetup, called after the dictionaries
 * are filled, copies skin 0's material into every other skin for each key that skin lacks.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ProjectX.Characters 
{
    /// <summary>
    /// Dictionary of character skin materials
    /// </summary>
    public class CharacterSkins
    {
        public Dictionary<string, Material>[] skins;
        
        public CharacterSkins(int numSkins)
        {
            skins = new Dictionary<string, Material>[numSkins];
            
            for (int i = 0; i < numSkins; i++)
            {
                skins[i] = new Dictionary<string, Material>();
            }
        }

        public void FinishSkinSetup()
        {
            if (skins.Length > 1)
            {
                foreach (KeyValuePair<string, Material> skinKVP in skins[0]) // default skin, always 0
                {
                    for (int i = 1; i < skins.Length; i++)
                    {
                        // For example, if skin 0 has Body and Hair and skin 2 has only Hair, skin
                        // 2 gains skin 0's Body material and keeps its own Hair.
                        if (!skins[i].ContainsKey(skinKVP.Key)) // this skin doesn't contain this
                        {
                            skins[i].Add(skinKVP.Key, skinKVP.Value);// add it as a default material
                        }
                    }
                }  
            }
        }
    }
}

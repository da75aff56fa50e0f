/*
 * Maps an archetype and a skin index to a set of colours. GetSkinColourData matches the
 * archetype's int value and returns the colour set at that index, or null.
 */
using ProjectX.Characters;

using UnityEngine;

[CreateAssetMenu(fileName = "SkinColourConfig", menuName = "SELDELOR/CharacterLoadout/SkinColourConfig", order = 1)]
public class SkinColourConfig : ScriptableObject
{
    [SerializeField]
    public ArchetypeSkinData[] archetypeSkinData;
    
    [System.Serializable]
    public class SkinColourData
    {
        public Color[] colours;
    }

    [System.Serializable]
    public class ArchetypeSkinData
    {
        public int characterType;
        public SkinColourData[] skinData;
    }

    public SkinColourData GetSkinColourData(CharacterType characterType, int skinIndex)
    {
        int type = (int)characterType;

        for(int i = 0; i < archetypeSkinData.Length; i++)
        {
            if(archetypeSkinData[i].characterType == type)
            {
                if (archetypeSkinData[i].skinData.Length > 0)
                {
                    if(skinIndex < archetypeSkinData[i].skinData.Length)
                    {
                        return archetypeSkinData[i].skinData[skinIndex];
                    }
                }

                // Only the first entry for a type is searched. If that entry has two skins,
                // skinIndex 2 returns null even if a later entry for the same type has a third.
                break;
            }
        }

        return null;
    }
}

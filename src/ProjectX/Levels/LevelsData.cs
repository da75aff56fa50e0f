/*
 * Lists per-level settings as a Unity asset. Each LevelData entry ties a LevelType to a disabled
 * flag, the range at which a quarry counts as near, the asset bundle and asset name to load the
 * level from, and a localisation token for its name. The list is public and unsorted. Choosing
 * levels, skipping disabled ones and matching entries by type are left to the code that reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectX.Levels
{
    [Serializable]
    public class LevelData
    {
        [Tooltip("The type of level this data is to be used for.")]
        [SerializeField]
        protected LevelType levelType;
        [Tooltip("If enabled this level will be used in game."), SerializeField]
        protected bool disabled;
        [Tooltip("The range on the level at which a quarry will be considered \"Near\".")]
        [SerializeField]
        protected float quarryNearRange;
        [Tooltip("The name of the Asset Bundle this level should be loaded from."), SerializeField]
        protected string assetBundleName;
        [Tooltip("The name of the asset in the Asset Bundle."), SerializeField]
        protected string assetName;
        [Tooltip("The Localisation token for this level."), SerializeField]
        protected string nameToken;

        public LevelType LevelType { get { return levelType; } }
        public bool Disabled { get { return disabled; } }
        public float QuarryNearRange { get { return quarryNearRange; } }
        public string AssetBundleName { get { return assetBundleName; } }
        public string AssetName { get { return assetName; } }
        public string NameToken { get { return nameToken; } }
    }
    
    [CreateAssetMenu( fileName = "LevelsData", menuName = "ProjectX/Levels/LevelsData", order = 1)]
    public class LevelsData : ScriptableObject
    {
        public List<LevelData> levelData;
    }
}

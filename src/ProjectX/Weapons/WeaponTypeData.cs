/*
 * Per-weapon-type settings from a WeaponsData asset: which type and WeaponSet the entry applies
 * to, the hands it needs, an enable flag, where its asset is loaded from, and optional per-type
 * timing values. Fields are serialized and read only through the getters in the Accessors region.
 */
using UnityEngine;

namespace ProjectX.Weapons
{
    /// <summary>
    /// Weapon Type Data referenced by the WeaponsData ScriptableObject.
    /// </summary>
    [System.Serializable]
    public class WeaponTypeData
    {
        [SerializeField]
        [Tooltip("The type of weapon this data is to be used for.")]
        protected WeaponType weaponType;

        /// <summary>
        /// Same enum type as WeaponSetData.WeaponSet.
        /// </summary>
        [Tooltip("The weapon set for this weapon.")]
        [SerializeField]
        protected WeaponSet weaponSet;

        [SerializeField]
        [Tooltip("How many hands a player needs to use for this weapon.")]
        protected WeaponHands weaponHands;

        [SerializeField]
        [Tooltip("If enabled this weapon will be used in game.")]
        protected bool disabled;

        /// <summary>
        /// assetBundleName and assetName together name the weapon's asset; both are plain strings
        /// with no check here, so an empty or misspelled value reaches the code that reads them
        /// unchanged.
        /// </summary>
        [SerializeField]
        [Tooltip("The name of the Asset Bundle this weapon should be loaded from.")]
        protected string assetBundleName;

        [Tooltip("The name of the asset in the Asset Bundle.")]
        [SerializeField]
        protected string assetName;


        /// <summary>
        /// The four floats below mirror the same-named values in WeaponSetData; this flag is stored
        /// beside them, and the choice of which values apply is left to the code that reads this
        /// class.
        /// </summary>
        [SerializeField]
        [Tooltip("Used to override default weapon set data for this weapon.")]
        protected bool overrideSetData;

        [Tooltip("The distance in meters where targets must be within to make an attack to kill with this weapon from any angle.")]
        [SerializeField]
        protected float killRange;

        [SerializeField]
        [Tooltip("The length of the attack animation for this weapon type.")]
        protected float attackAnimLength;

        [SerializeField]
        [Tooltip("The length of the death animation for this weapon type.")]
        protected float deathAnimLength;

        [SerializeField]
        [Tooltip("The time to hide weapon after attack anim starts for this weapon type.")]
        protected float attackHideWeaponTime;

        #region Accessors

        public WeaponType WeaponType { get { return weaponType; } }
        public WeaponSet WeaponSet { get { return weaponSet; } }
        public WeaponHands WeaponHands { get { return weaponHands; } }
        public bool Disabled { get { return disabled; } }
        public string AssetBundleName { get { return assetBundleName; } }
        public string AssetName { get { return assetName; } }
        public bool OverrideSetData { get { return overrideSetData; } }
        public float KillRange { get { return killRange; } }
        public float AttackAnimLength { get { return attackAnimLength; } }
        public float DeathAnimLength { get { return deathAnimLength; } }
        public float AttackHideWeaponTime { get { return attackHideWeaponTime; } }

        #endregion
    }
}

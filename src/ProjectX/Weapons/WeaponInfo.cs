using UnityEngine;

namespace ProjectX.Weapons
{
    /// <summary>
    /// Class to identify the weapon object.
    /// </summary>
    public class WeaponInfo : MonoBehaviour
    {
        /// <summary>
        /// Serialized but private, so it is set in the Inspector and read-only from code.
        /// </summary>
        [SerializeField]
        private WeaponType weaponType;

        public WeaponType WeaponType { get { return weaponType; } }
    }
}

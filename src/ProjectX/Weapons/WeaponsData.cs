using System.Collections.Generic;
using UnityEngine;

namespace ProjectX.Weapons
{
    /// <summary>
    /// Class of weapon data to be read by the weapon database class.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponData", menuName = "ProjectX/Weapons/WeaponData", order = 1)]
    public class WeaponsData : ScriptableObject
    {
        /// <summary>
        /// Both lists are authored in the Inspector on the asset made from the menu entry above.
        /// </summary>
        public List<WeaponTypeData> weaponTypeData;
        public List<WeaponSetData> weaponSetData;
    }
}

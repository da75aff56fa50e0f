using UnityEngine;

namespace ProjectX.Weapons
{
	/// <summary>
	/// Weapon sets for describing pickup player weapons
	/// </summary>
	public enum WeaponSet
	{
		None = 0,
		Bludgeon,
		Shooting,
		Slashing,
		Stabbing,
		Fistycuffs,
		/// <summary>
		/// Total is 6, counting None, and is not a weapon set.
		/// </summary>
		Total
	}
}

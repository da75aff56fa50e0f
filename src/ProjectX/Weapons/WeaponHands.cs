/*
 * Weapon grip count; One is explicitly zero, so it is the default.
 */
using UnityEngine;

namespace ProjectX.Weapons
{
	public enum WeaponHands
	{
		One = 0,
		Two
	};
}

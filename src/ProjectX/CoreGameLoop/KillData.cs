using UnityEngine;

namespace ProjectX.CoreGameLoop {
	/// <summary>
	/// Details on an individual kill action and what caused it.
	/// </summary>
	public struct KillData {

		/// <summary>
		/// Player ID of the killer.
		/// </summary>
		public uint killerID;
		/// <summary>
		/// Player ID of the deceased player.
		/// </summary>
		public uint deceasedID;
		/// <summary>
		/// The weapon the killer used to cause the death. Some death types don't have a weapon, such as player disconnect.
		/// </summary>
		public Weapons.WeaponType weaponType;
		/// <summary>
		/// The general type of kill action, which normally would break down to where the kill point reward value comes from.
		/// </summary>
		public KillType killType;
		/// <summary>
		/// Bonuses (if any) applied to the kill that convey situational challenge for the killer.
		/// </summary>
		public KillBonus killBonus;
		/// <summary>
		/// Indicates whether the killer did a stealth take down and a riposte animation played.
		/// </summary>
		public bool isRiposte;
		/// <summary>
		/// Indicates whether the kill resulted in an arrest. This can happen when enemies are knocked out instead of killed.
		/// </summary>
		public bool arrested;
		/// <summary>
		/// Indicates whether the killer was disguised at the time.
		/// </summary>
		public bool killerDisguised;
		/// <summary>
		/// Indicates whether a guard was in range.
		/// </summary>
		public bool guardNearby;
		/// <summary>
		/// Indicates whether the victim was revealed at the time.
		/// </summary>
		public bool victimRevealed;
		/// <summary>
		/// Indicates if there's a kill multiplier based on the power of the killer.
		/// </summary>
		public float exposureMod;
		/// <summary>
		/// The weapon upgrade rank of the weapon the killer used, if applicable.
		/// </summary>
		public int weaponRank;

		/// <summary>
		/// Reverses questionable or situational rewards (quarry and hunter) to the level they would be for a non-quarry kill.
		/// Used for providing a 'quarry off' estimation for the UI. Not bulletproof.
		/// </summary>
		internal void ClearQuarryOnlyBonuses () {
			// Without a RewardManager instance the exposure modifier keeps its current value, so
			// the estimate may still include the killer's power multiplier.
			if (RewardManager.Instance != null) {
				this.exposureMod = RewardManager.Instance.GetDefaultExposureModifier();
			}
			// Only the exposure modifier and the bonuses are reset; kill type, riposte and the
			// other flags stay as recorded. This mutates the struct in place, so calling it on a
			// copy leaves the original unchanged.
			this.killBonus = KillBonus.None;
		}
	}
}

using UnityEngine;
using ProjectX.CoreGameLoop;

namespace ProjectX.CoreGameLoop
{
	/// <summary>
	/// Reasons the player might spawn in jail
	/// </summary>
	public enum PenaltyAction
	{
		/// <summary>
		/// There is no None member, so the default value of this enum is InnocentKill.
		/// </summary>
		InnocentKill,
		Arrest,
	};
}

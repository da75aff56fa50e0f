using System;

namespace ProjectX.CoreGameLoop
{
	/// <summary>
	/// Bonus reasons that may apply to a kill
	/// </summary>
	[Flags]
	public enum KillBonus
	{
		None = 0x00,
		KillStreak = 0x01,
		Hidden = 0x02,
		Exposed = 0x04,
		Ability = 0x08,
		/// <summary>
		/// All is the OR of the four bits: 0x01|0x02|0x04|0x08 = 0x0f. Update it whenever a bit is
		/// added.
		/// </summary>
		All = 0x0f
	};
}

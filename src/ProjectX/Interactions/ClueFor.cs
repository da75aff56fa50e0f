/*
 * Flags clue audiences; All, being -1, has every bit set.
 */
using System;

namespace ProjectX.Interactions
{
	[Flags]
	public enum ClueFor
	{
		None = 0x0000,
		Quarry = 0x0001,
		Hunter = 0x0002,
		All = -1
	};
}

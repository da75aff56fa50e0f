/*
 * Formats for displaying statistics; None is zero, the default enum value.
 */
using UnityEngine;

namespace ProjectX.UI
{
	public enum StatisticDisplayType
	{
		None,
		Default,
		AveragePerGame,
		Minutes
	}
}

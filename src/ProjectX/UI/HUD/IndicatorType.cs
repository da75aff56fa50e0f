/*
 * Kinds of HUD indicators grouped by source; Total is twelve, one past RevealedInnocent.
 */
using UnityEngine;

namespace ProjectX.UI.HUD
{
	public enum IndicatorType
	{
		None,

		Clue,

		Whim_Own,
		Whim_Quarry,

		Guard,

		Hullabaloo_Generator,
		Hullabaloo_Target,

		ExposedQuarry,
		ExposedHunter,

		RevealedQuarry,
		RevealedHunter,
		RevealedInnocent,

		Total
	};
}

/*
 * Identifies gameplay hints; Total is eleven, one past Arrested's value of ten.
 */
namespace ProjectX.Hints
{
	public enum HintType
	{
		None,
		FirstEntry,
		SuccessfulKill,
		LowScoringWeapon,
		FullExposure,
		InnocentKill,
		VignetteNotUsed,
		KilledByHunter,
		HonourRejoinWarning,
		StunnedByQuarry,
		Arrested,
		Total
	};
}

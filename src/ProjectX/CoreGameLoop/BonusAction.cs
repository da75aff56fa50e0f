/*
 * Names kill-related score bonuses; Total equals three, the member count.
 */
namespace ProjectX.CoreGameLoop
{
	public enum BonusAction
	{
		None,

		HunterKill,
		Humiliation,

		Total
	};
}

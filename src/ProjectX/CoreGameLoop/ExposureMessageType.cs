/*
 * Tags exposure messages; Count equals five, the number of members before it.
 */
namespace ProjectX.CoreGameLoop
{
	public enum ExposureMessageType
	{
		None,

		UpdateExposureVal,
		ShowExposedQuarry,
		ShowExposedHunter,
		HideExposedPlayer,

		Count
	};
}

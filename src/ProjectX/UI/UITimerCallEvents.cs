/*
 * Timer callbacks for round-end warnings; Total, three, counts preceding members.
 */
namespace ProjectX.UI
{
	public enum UITimerCallEvents
	{
		None,
		RoundEnd60s,
		RoundEnd10s,
		Total
	};
}

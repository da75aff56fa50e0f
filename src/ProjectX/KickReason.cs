/*
 * Reasons for a kick; TOTAL is 7, the count before it.
 */
namespace ProjectX
{
	public enum KickReason
	{
		NONE,
		INNOCENT,
		CASH,
		VOTE,
		LAG,
		BAN,
		FAILED,
		TOTAL
	}
}

/*
 * Outcome codes for leaderboard requests; Failed is zero, the default value.
 */
namespace EasySteamLeaderboard
{
	public enum ESL_ResultCode
	{
		Failed,
		Success,
		DoesNotExist,
		TimedOut,
		SteamworksNotInitialized,
	}
}

// Stand-in for the Easy Steam Leaderboard library's leaderboard panel; the game's filter buttons name its filter kinds.
using UnityEngine;

public class ESL_LeaderboardUI : MonoBehaviour
{
	public enum LeaderboardFilter
	{
		Global,
		Friends,
		AroundUser,
	}
}

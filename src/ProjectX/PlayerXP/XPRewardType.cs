namespace ProjectX.PlayerXP
{
 public enum XPRewardType
		{
				None,
				/// <summary>
				/// Because None is 0, Rank1 to Rank8 equal their placing, 1 to 8.
				/// </summary>
				Rank1, // 1st Place
				Rank2, // 2nd Place
				Rank3, // 3rd Place
				Rank4, // 4th Place
				Rank5, // 5th Place
				Rank6, // 6th Place
				Rank7, // 7th Place
				Rank8, // 8th Place

				FirstGameOfDay,
				FirstWinOfDay,
				ConsecutiveMatch,

				MostKills, // LocalLeaderboard
				MostStuns,
		};
}

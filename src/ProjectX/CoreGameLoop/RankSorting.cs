using SELDELOR.Utils;
using System;
using System.Collections.Generic;

using ProjectX.Player;

namespace ProjectX.CoreGameLoop
{
    public class RankSorting
    {
        #region -- Static Members --
        public static RankSorter rankSorter = new RankSorter();
        #endregion

        public class RankSorter : IComparer<uint>
        {
            public int Compare(uint a, uint b)
            {
				// If either manager is missing, every pair compares equal, so sorting leaves no
				// meaningful order.
				if (RewardManager.Instance != null && GameStatsManager.Instance != null)
				{
					// ID 0 marks an empty slot and always sorts after any real player.
					if (a == 0 && b == 0){
                        return 0;
					}else if(a == 0 && b != 0){
                        return 1;
					}else if(a != 0 && b == 0){
                        return -1;
					}

					int aScore = RewardManager.Instance.GetScoreForPlayer(a);
					int aKills = GameStatsManager.Instance.GetPlayerKills(a);
					int aDeaths = GameStatsManager.Instance.GetPlayerDeaths(a);
					int aStuns = GameStatsManager.Instance.GetPlayerHunterStuns(a);

					int bScore = RewardManager.Instance.GetScoreForPlayer(b);
					int bKills = GameStatsManager.Instance.GetPlayerKills(b);
					int bDeaths = GameStatsManager.Instance.GetPlayerDeaths(b);
					int bStuns = GameStatsManager.Instance.GetPlayerHunterStuns(b);

					if (aScore < bScore) return 1;
					if (aScore > bScore) return -1;

					if (aKills < bKills) return 1;
					if (aKills > bKills) return -1;

					if (aStuns < bStuns) return 1;
					if (aStuns > bStuns) return -1;

					// Deaths are different because more deaths is worse
					if (aDeaths > bDeaths) return 1;
					if (aDeaths < bDeaths) return -1;

					// The last tie-break on ID gives distinct players a strict order, so rank
					// stays stable when all stats match. For example, IDs 3 and 7 with equal stats
					// always rank 3 first.
					if (a > b) return 1;
					if (a < b) return -1;
				}

                return 0;
            }
        }

        /// <summary>
        /// Returns a player rank - 1 is the best.
        /// FailedToObtainRank means that the player ID is not among the connected players.
        /// </summary>
        public const int FailedToObtainRank = -1;
        public const uint FailedToObtainPlayerID = 0;
        /// <summary>
        /// Sorts a fresh copy of the connected IDs on every call, so the cost is a full sort each
        /// time.
        /// </summary>
        public static int GetPlayerRank(uint playerID)
        {
            List<uint> players = new List<uint>(PlayerManager.Instance.ConnectedPlayerIDs);
            if (!players.Contains(playerID))
                return FailedToObtainRank;

            players.Sort(rankSorter);
            int index = players.FindIndex(x => x == playerID);

            // Converts the zero-based index to a one-based rank, so the leader gets 1.
            return index + 1;
        }

        /// <summary>
        /// Gets player that has a given rank.
        /// Rank value should be higher or equal to 0 and lower than the number of connected players.
        /// </summary>
        /// <returns>Player ID</returns>
        public static uint GetPlayerByRank(int rank)
        {
            List<uint> players = new List<uint>(PlayerManager.Instance.ConnectedPlayerIDs);
            // Here rank is a zero-based index into the sorted list, so 0 returns the leader.
            if (rank < 0 || rank >= players.Count)
                return FailedToObtainPlayerID;

            players.Sort(rankSorter);

            return players[rank];
        }
    }
}

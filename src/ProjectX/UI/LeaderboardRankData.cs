/*
 * Asset listing leaderboard rank bands, each pairing a rankRange value with a display colour.
 */
namespace ProjectX.UI
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "LeaderboardRankData", menuName = "ProjectX/Frontend/LeaderboardRankData", order = 1)]
    public class LeaderboardRankData : ScriptableObject
    {
        public LeaderboardRankDataElement[] leaderboardRanks;
    }

    [System.Serializable]
    public class LeaderboardRankDataElement
    {
        /// <summary>
        /// Range limits only inspector editing, to values from 0 to 1000.
        /// </summary>
        [Range(0, 1000)]
        public int rankRange;
        public Color rankColour;
    }
}

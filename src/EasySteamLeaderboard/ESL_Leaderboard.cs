/*
 * Plain data holders for one leaderboard's downloaded entries, for a single entry, and for an
 * upload result, each holder carrying a result code beside its data.
 */
using System.Collections.Generic;

namespace EasySteamLeaderboard
{
    /// <summary>
    /// Holds the data of a leaderboard
    /// </summary>
    public class ESL_Leaderboard
    {
        public string ID;
        public List<ESL_LeaderboardEntry> GlobalEntries;
        public List<ESL_LeaderboardEntry> FriendsEntries;
        public ESL_LeaderboardEntry SteamUserEntry;

        public ESL_ResultCode resultCode;
    }

    /// <summary>
    /// Represents a leaderboard entry
    /// </summary>
    public class ESL_LeaderboardEntry
    {
        public string PlayerName;
        /// <summary>
        /// Score is held as a string and goes to the UI as given; only GlobalRank is numeric.
        /// </summary>
        public string Score;
        public int GlobalRank;

        public ESL_LeaderboardEntry() { }

        public ESL_LeaderboardEntry(string name, string score, int rank)
        {
            PlayerName = name;
            Score = score;
            GlobalRank = rank;
        }

        /// <summary>
        /// Copies the three fields into a new object and throws NullReferenceException if entry is
        /// null.
        /// </summary>
        public ESL_LeaderboardEntry(ESL_LeaderboardEntry entry)
        {
            PlayerName = entry.PlayerName;
            Score = entry.Score;
            GlobalRank = entry.GlobalRank;
        }
    }

    /// <summary>
    /// Holds information of leaderboard uploading result.
    /// </summary>
    public class ESL_UploadResult
    {
        /// <summary>
        /// The entry as it stood after the upload, paired with the code for that upload.
        /// </summary>
        public ESL_LeaderboardEntry updatedEntry;
        public ESL_ResultCode resultCode;
    }
}

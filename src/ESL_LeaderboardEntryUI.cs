/*
 * Fills three UI Text labels for one leaderboard row, taking values from an ESL_LeaderboardEntry,
 * from raw values, or showing placeholder dashes.
 */
using UnityEngine;
using UnityEngine.UI;
using EasySteamLeaderboard;

public class ESL_LeaderboardEntryUI : MonoBehaviour
{
    public Text RankText;
    public Text PlayerNameText;
    public Text ScoreText;

    public void Initialize(ESL_LeaderboardEntry entry)
    {
        // A null entry clears the row through Reset instead of throwing on the field reads below.
        if (entry == null)
        {
            Reset();
        }
        else
        {
            PlayerNameText.text = entry.PlayerName;
            RankText.text = entry.GlobalRank.ToString();
            ScoreText.text = entry.Score;
        }
    }

    public void Initialize(string pname, int rank, string score)
    {
        PlayerNameText.text = pname;
        RankText.text = rank.ToString();
        ScoreText.text = score;
    }

    public void Reset()
    {
        RankText.text = "-";
        PlayerNameText.text = "-";
        ScoreText.text = "-";
    }
}

namespace ProjectX.Player
{
    /// <summary>
    /// Plain data holder; its fields are public and carry no validation, so callers keep counts
    /// non-negative and stage consistent with isDishonoured.
    /// </summary>
    public class PlayerHonourData
    {
        public ulong steamID;          // the steam id to match this player to in the list of players in the match

        public int innocentKills;      // number of times the player has killed an innocent
        public bool isDishonoured;     // is the player dishonoured
        public int stage;              // the stage of dishonour. increases with time
        public float stunTimeLeft;     // how long are they still stunned for
        public bool lastKillInnocent;  // used to flag  whether the last player killed by this player was innocent
    }
}

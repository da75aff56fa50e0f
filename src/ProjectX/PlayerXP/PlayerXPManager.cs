using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BrareBex.Achievements;
using ProjectX.Audio;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.Player;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using Steamworks;

namespace ProjectX.PlayerXP
{
    /// <summary>
    /// Builds the cumulative XP-per-level table and awards XP to the local player's Steam player_xp
    /// stat for match results.
    /// </summary>
    public class PlayerXPManager : SELDELOR.Utils.Singleton<PlayerXPManager>
    {
        public bool debug;

        [Header("XP for Player Levels")]
        [SerializeField]
        private AnimationCurve xpToNextLevelCurve;

        [SerializeField]
        private int roundTo = 1000;

        [SerializeField]
        [Tooltip("If this is changed update the Max value for the steam works statistic - player_xp")]
        private int maxLevel = 999;

        [Header("XP Rewards")]
        [SerializeField]
        private XPRewardData rewardData;

        [SerializeField]
        [Header("Misc")]
        private bool gainXPInPrivateGames;

        private List<int> xpToUnlockLevel = new List<int>();
        private Coroutine updateXPAwardsCR;

        // last know player level from server - set initially from steam api
        private int cachedPlayerLevel = -1;

        public bool GainXPInPrivateGames { get { return gainXPInPrivateGames; } }

        private static bool playedQuickPlay = false;
        /// <summary>
        /// Static, so it survives scene loads. Once true, every later match in the session earns
        /// ConsecutiveMatch.
        /// </summary>
        public static bool PlayedQuickPlay { set { playedQuickPlay = value; } }

        private static CCommand set_XP;
        #region public methods

        private void Awake()
        {
            DontDestroyOnLoad(this);
            Init();
            InitialiseConCommands();
        }

        protected override void OnDestroy()
        {
            if (updateXPAwardsCR != null)
                StopCoroutine(updateXPAwardsCR);

            updateXPAwardsCR = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Index equals level, and each value is the total XP needed to reach that level. Indices 0
        /// and 1 are both 0, so the list holds maxLevel + 1 entries.
        /// </summary>
        private void Init()
        {
            xpToUnlockLevel.Clear();
            xpToUnlockLevel.Capacity = maxLevel + 2;
            xpToUnlockLevel.Add(0); // level 0 - just so the indexing works out
            xpToUnlockLevel.Add(0); // level 1

            int xpToNextLevel = 0;
            int startingXP = 0;
            for(int i=1; i<maxLevel; ++i)
            {
                // get XP required for level and round to 1 sf
                xpToNextLevel = Mathf.RoundToInt(xpToNextLevelCurve.Evaluate(i)/ roundTo) * roundTo;

                if (debug)
                    Debug.LogFormat("Level {0} startingXP {1} XPToNextLevel {2}, total", i, startingXP, xpToNextLevel);

                // and just add it to the total XP
                startingXP += xpToNextLevel;

                xpToUnlockLevel.Add(startingXP);
            }
            // just a failsafe - xp is stored as an int which will roll round at 2^31 to a -ve number
            if (startingXP > int.MaxValue)
            {
                Debug.LogError("PlayerXPManager::Awake invalid setup for player levels and XP, Total XP is too high");
            }
        }

        private void InitialiseConCommands()
        {
            if (Debug.isDebugBuild)
            {
                set_XP = new CCommand("set_XP", "set a player XP - has to be higher than current XP", "set_XP <value>", CCommandFlags.RequireArgs);
                set_XP.CommandExecuted += CCSetXP;
            }
        }

        public int GetPlayerLevel()
        {
            // we can get it directly if its not cached already, this will be updated after lobby events so it remains correct thought the game
            int xp;
            // The Steam stat is read only while nothing is cached.
            if (cachedPlayerLevel == -1 && AchievementsManager.Instance.GetStatisticValue(Statistics.player_xp, out xp))
            {
                cachedPlayerLevel = GetPlayerLevel(xp);
            }

            if (cachedPlayerLevel > -1)
                return cachedPlayerLevel;

            Debug.LogWarning("PlayerXPManager::GetPlayerLevel failed to get a valid level for the player");
            return 0;
        }

        /// <summary>
        /// Tries to set the XP for the player locally on their client - players XP should go through the server !
        /// </summary>
        /// <param name="xpToAdd">XP to add to the players total</param>
        /// <param name="newXP">XP amount after we have added</param>
        /// <returns></returns>
        public bool AddPlayerXP(int xpToAdd, out int newXP)
        {
            newXP = 0;
            int curXP;
            if(AchievementsManager.Instance.GetStatisticValue(Statistics.player_xp, out curXP))
            {
                // we want to cap the XP to the max xp allowed otherwise we get the exception "xp doesn't reflect latest achievement request"
                // e.g. set max xp to 1000, get 100 from a game as you level up, life is happy!
            
                // now get 100xp in a new game, if we feed back the xp of 1100 we will get the error
                int maxPlayerXp = GetMaxXP() - curXP;
                xpToAdd = Math.Min(xpToAdd, maxPlayerXp);
            }

            // as soon as we set this it gets send direct to Steam stats, does not require call to upload
            // we dont disconnect from the game between matches so the steam client should be able to call steam stats direct
            // we dont want to call upload as it will call request global stats that then changes the player rank to local, which we dont currently want to show
            if (AchievementsManager.Instance.AddToStatistic(Statistics.player_xp, xpToAdd))
            {
                // then get the total XP
                AchievementsManager.Instance.GetStatisticValue(Statistics.player_xp, out newXP);
               
                // now we need to know if we have leveled up, cached values only get set on app start
                int newLevel = GetPlayerLevel(newXP);
                // Also true the first time, while the cached level is still -1.
                if (cachedPlayerLevel != newLevel)
                {
                    // we have leveled up!
                    cachedPlayerLevel = newLevel;

                    if (LobbyNetworkManager.Instance != null)
                    {
                        // only update the server if we are in a lobby - must not be on the main menu
                        LobbyNetworkManager.Instance.ClientSetPlayerLevel();
                    }
                }

                return true;
            }

            return false;
        }

        public int GetXpForGameReward(XPRewardType rewardType)
        {
            for (int i=0; i<rewardData.rewards.Count; ++i)
            {
                if (rewardData.rewards[i].type == rewardType)
                    return rewardData.rewards[i].value;
            }

            Debug.LogWarningFormat("PlayerXPManager::GetXpForGameReward no reward found for type {0}", rewardType.ToString());
            return 0;
        }

        public XPReward GetXPRewardInfo(XPRewardType rewardType)
        {
            for (int i = 0; i < rewardData.rewards.Count; ++i)
            {
                if (rewardData.rewards[i].type == rewardType)
                    return rewardData.rewards[i];
            }

            Debug.LogWarningFormat("PlayerXPManager::GetXPRewardInfo no reward found for type {0}", rewardType.ToString());
            return null;
        }

        public void IncPlayersXPForReward(XPRewardType rewardType)
        {
            int xp = GetXpForGameReward(rewardType);
            int newXP;
            if(xp > 0)
            {
                if(AddPlayerXP(xp, out newXP))
                    Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.XPAward), rewardType, newXP);
            }
        }

        public void IncPlayersXPForRank(int rank)
        {
            if (rank < 1 || rank > 8)
            {
                Debug.LogWarningFormat("PlayerXPManager::GetXPRewardTypeForGameRank Rank {0} is not valid should be in the range 1-8", rank);
                return;
            }
            // Relies on XPRewardType values 1 to 8 being the placing rewards.
            IncPlayersXPForReward((XPRewardType)rank);
        }

        /// <summary>
        /// Returns the highest level whose threshold is at or below xp. With thresholds 0, 0, 1000,
        /// 3000, an xp of 500 gives level 1 and an xp of 1000 gives level 2.
        /// </summary>
        public int GetPlayerLevel(int xp)
        {
            for (int i = 1; i < maxLevel+1; ++i)
            {
                if (xp < xpToUnlockLevel[i])
                {
                    return i - 1;   // -1 as we use the 0 indexed list
                }
            }

            return maxLevel;
        }        

        public int GetXPToUnlockLevel(int level)
        {
            if (level < 1 || level > maxLevel)
            {
                Debug.LogWarningFormat("PlayerXPManager::getXPToUnlockLevel level {0} is not valid should be in the range 1-{1}", level, maxLevel);
                return 0;
            }

            return xpToUnlockLevel[level];
        }
     
        public void StartUpdatePlayerXP(float rewardDelay)
        {
            // Unless private games are enabled, XP is only given in quick-play games.
            if (!gainXPInPrivateGames)
            {
                if (UNetManager.Instance == null || UNetManager.Instance.IsQuickPlayGame() == false)
                {
                    return;
                }
            }

            // Restarting cancels any reward sequence still waiting on its delay, so one match
            // never pays out twice at once.
            if (updateXPAwardsCR != null)
                StopCoroutine(updateXPAwardsCR);

            updateXPAwardsCR = StartCoroutine(UpdatePlayerXP(rewardDelay));
        }

        #endregion public methods

        #region private methods

        private IEnumerator UpdatePlayerXP(float rewardDelay)
        {
            var gsm = GameStatsManager.Instance;
            var localPlayerID = PlayerManager.Instance.LocalPlayerID;

            int curXP;
            
            AchievementsManager.Instance.GetStatisticValue(Statistics.player_xp, out curXP);

            // need to update the UI several times per frame, so set the reward to none and display the prev XP, to reset the UI
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.XPAward), XPRewardType.None, curXP);

            yield return new WaitForSeconds(rewardDelay);

            var rank = RankSorting.GetPlayerRank(localPlayerID);
            IncPlayersXPForRank(rank);

            if (gsm != null)
            {
                if (gsm.GetPlayerIDForMostKills(false) == localPlayerID)
                {
                    IncPlayersXPForReward(XPRewardType.MostKills);
                }
                if (gsm.GetPlayerIDForMostStuns(false) == localPlayerID)
                {
                    IncPlayersXPForReward(XPRewardType.MostStuns);
                }
            }

            //get current Steam time
            uint SteamServerTime = SteamUtils.GetServerRealTime();
            //get time of last steam game played and last steam win
            System.DateTime dateNow = DateTimeUtils.UnixTimeToDateTime(SteamServerTime).Date;
            

            uint winnerID = RewardManager.Instance.GetPlayerWithHighestScore();
            if (localPlayerID == winnerID)
            {
                System.DateTime lastWinDate = GetSteamStatAsDateTime(Statistics.date_last_win).Date;
                // Only the calendar dates are compared, so any later day counts, even one second
                // after midnight.
                if ((dateNow - lastWinDate).Days > 0)
                {
                    // first game of the day
                    IncPlayersXPForReward(XPRewardType.FirstWinOfDay);
                    // The Steam stat is an int, so the uint server time is cast down to fit.
                    AchievementsManager.Instance.SetStatistic(Statistics.date_last_win, (int)SteamServerTime);
                }
            }
            System.DateTime dateLastPlay = GetSteamStatAsDateTime(Statistics.date_last_play).Date;
            if ((dateNow - dateLastPlay).Days > 0)
            {
                IncPlayersXPForReward(XPRewardType.FirstGameOfDay);
                AchievementsManager.Instance.SetStatistic(Statistics.date_last_play, (int)SteamServerTime);
            }

            if (playedQuickPlay)
            {
                IncPlayersXPForReward(XPRewardType.ConsecutiveMatch);
            }
            // Set after the check, so the first match of a session does not count as consecutive.
            playedQuickPlay = true;

            updateXPAwardsCR = null;
        }

        private DateTime GetSteamStatAsDateTime(Statistics statType)
        {
            int result;
            AchievementsManager.Instance.GetStatisticValue(statType, out result);
            return DateTimeUtils.UnixTimeToDateTime((uint)result);
        }

        #endregion private methods

        private bool CCSetXP(string[] args)
        {
            if (AchievementsManager.Instance == null)
            {
                UConsole.LogErr("set_XP - Error; AchievementsManager is null.");
                return false;
            }

            if (args.Length == 1)
            {
                int value;
                bool parsed = Int32.TryParse(args[0], out value);

                if (parsed == false)
                {
                    UConsole.LogErr("set_XP - Error; argument 1 could not be parsed as an integer.");
                    return false;
                }

                // get the current XP first
                int curXP;

                AchievementsManager.Instance.GetStatisticValue(Statistics.player_xp, out curXP);

                // make consistent with the number of kills we can set
                if (curXP >= value)
                {
                    UConsole.LogErr("set_XP - trying top set XP to the same or less than it is currently");
                    return false;
                }

                // and then add enough to get to the amount we want
                int newXP;
                AddPlayerXP(value - curXP, out newXP);
                return true;
            }

            UConsole.LogErr("set_XP - Error; Did you give 1 arguments?");
            return false;
        }

        // just returns the XP that the player requires to reach the maximum level
        public int GetMaxXP()
        {
            // Before Init has run, the table is too short to index maxLevel, and 0 is returned
            // instead.
            if(maxLevel >= xpToUnlockLevel.Count)
            {
                Debug.LogErrorFormat("PlayerXPManager::GetMaxXP - xpToUnlockLevel has not been set up yet");
                return 0;
            }

            return xpToUnlockLevel[maxLevel];
        }
    }
}

using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using SELDELOR.Utils;

namespace BrareBex.Achievements
{
    /// <summary>
    /// In this class we fulfill the requests from the AchievementsManager, for example to Store the Statistics.
    /// </summary>
    public class AchievementsSteamInterface : IAchievementsInterface
    {
        public static bool debug = false;
        private CGameID gameID;
        protected Callback<UserStatsReceived_t> userStatisticsRecieved;
        protected Callback<UserStatsStored_t> userStatisticsStored;
        protected Callback<UserAchievementStored_t> userAchievementsStored;
        /// <summary>
        /// False until the first stats callback has been processed. Display names are copied from
        /// Steam only on that first pass.
        /// </summary>
        private bool receivedInitialStats;

        /// <summary>
        /// Whether or not the interface thinks the statistics will need refreshing; this comes from this side because the achievementMgr doesn't really know when things change.
        /// </summary>
        private bool statisticsDirty;
        public bool StatisticsDirty { get { return statisticsDirty; } }

        private bool requestedStatistics;
        public bool RequestedStatistics { get { return requestedStatistics; } }

        private bool statisticsValid;
        public bool StatisticsValid { get { return statisticsValid; } }

        /// <summary>
        /// Called by the AchievementsManager to mark the statistics as needing to be stored.
        /// </summary>
        public void SetStatisticsDirty()
        {
            statisticsDirty = true;
        }



        public void Initialise()
        {
            // Callbacks are kept in fields because Steamworks.NET stops dispatching a Callback
            // once it is garbage collected.
            gameID = new CGameID(SteamUtils.GetAppID());

            userStatisticsRecieved = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            userStatisticsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            userAchievementsStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            statisticsDirty = false;
            requestedStatistics = false;
        }


        public bool CheckIfBackendInitialised()
        {
            if (!SteamManager.Initialized)
                return false;

            return true;
        }


        public void StoreStatistics(List<Statistic> statistics)
        {
            if (debug) Debug.Log("AchievementsSteamInterface::StoreStatistics - Beginning store.");

            foreach (Statistic statistic in statistics)
            {
                if (debug) Debug.Log(string.Format("AchievementsSteamInterface::StoreStatistics - Storing statistic '{0}' as an integer with value {1}", statistic.Name, statistic.Value));
                SteamUserStats.SetStat(statistic.Name, statistic.Value);
            }

            bool success = SteamUserStats.StoreStats();
            // The dirty flag is left set on failure so the manager retries next frame. StoreStats
            // returning true only means the upload was queued. The outcome arrives in
            // OnUserStatsStored.
            statisticsDirty = !success;            
        }


        /// <summary>
        /// Requests the current Statistics and Achievements for the user on the Steam backend.
        /// </summary>
        public void GetCurrentStatistics()
        {
            if (!SteamManager.Initialized)
            {
                // Marked as requested so Update stops retrying while Steam is down.
                requestedStatistics = true;
                return;
            }
            bool requested = SteamUserStats.RequestCurrentStats();
            // If the request is refused this stays false, and Update asks again next frame.
            requestedStatistics = requested;
        }


        /// <summary>
        /// Sets the given achievement as gained.
        /// </summary>
        public void UnlockAchievement(Achievement achievement)
        {
            // Only sets the achievement locally in the Steam client. It is uploaded by the next
            // StoreStats.
            SteamUserStats.SetAchievement(achievement.ID);
        }


        #region Callbacks
        /// <summary>
        /// Called when we've recieved information from the SteamAPI.
        /// </summary>
        /// <param name="pCallback"></param>
        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogError("SteamManager not initialised");
                return;
            }

            // If this is our current stats update it
            if ((ulong)gameID == pCallback.m_nGameID)
            {
                if (pCallback.m_eResult == EResult.k_EResultOK)
                {
                    if (debug) Debug.Log("Received stats and achievements from Steam\n");

                    // Set before the values are copied. This unblocks Update and the statistic
                    // calls.
                    statisticsValid = true;

                    // achievements
                    foreach (Achievement ach in AchievementsManager.Instance.AchievementData.data)
                    {
                        bool status = false;
                        if (SteamUserStats.GetAchievement(ach.ID, out status))
                        {
                            // Set human-readable data from steam, only the first time stats are received.
                            if (!receivedInitialStats)
                            {
                                if (debug) Debug.Log(string.Format("AchievementsSteamInterface::OnUserStatsReceived - setting up data for {0}", ach.ID));
                                ach.Name = SteamUserStats.GetAchievementDisplayAttribute(ach.ID, "name");
                                ach.CompleteDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.ID, "desc");
                            }

                            // Achieved status
                            ach.Achieved = status;
                            if (debug) Debug.Log(string.Format("Successfully retrieved achievement '{0}'; achieved={1}", ach.ID, ach.Achieved));
                        }
                        else
                        {
                            Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.ID + "\nIs it registered in the Steam Partner site?");
                        }
                    }

                    //stats
                    foreach (Statistic stat in AchievementsManager.Instance.StatisticData.data)
                    {
                        // Get Stat value
                        int tempInt = 0;
                        if (SteamUserStats.GetStat(stat.Name, out tempInt))
                        {
                            // Writes into the database object, not the working data.
                            stat.Value = tempInt;
                            if (debug) Debug.Log(string.Format("Successfully retrieved int stat '{0}'; value={1}", stat.Name, tempInt));
                        }
                        else
                        {
                            Debug.LogWarning("SteamUserStats.GetStat failed for Statistic " + stat.Name + ". Is it registered in the Steam Partner site?");
                        }
                    }

                    // Updates trigger flags to match the loaded values without unlocking
                    // achievements. Update does that only when stats are dirty.
                    AchievementsManager.Instance.EvaluateTriggers();
                }
                else
                {
                    Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
                }
            }

            // Set even when the callback failed or was for another game, so display data may never
            // be fetched.
            if (!receivedInitialStats)
            {
                receivedInitialStats = true;
            }
        }


        private void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)gameID == pCallback.m_nGameID)
            {
                if (pCallback.m_eResult == EResult.k_EResultOK)
                {
                    if (debug) Debug.Log("StoreStats - success");
                }
                else if (pCallback.m_eResult == EResult.k_EResultInvalidParam)
                {
                    // Steam has reverted the invalid stats, so the local values are re-read by
                    // simulating a successful receive.
                    Debug.LogWarning("StoreStats - some failed to validate");
                    // One or more stats we set broke a constraint. They've been reverted,
                    // and we should re-iterate the values now to keep in sync.
                    UserStatsReceived_t callback;
                    callback = new UserStatsReceived_t();
                    callback.m_eResult = EResult.k_EResultOK;
                    callback.m_nGameID = (ulong)gameID;
                    OnUserStatsReceived(callback);
                }
                else
                {
                    if (debug) Debug.LogWarning("StoreStats - failed, " + pCallback.m_eResult);
                }
            }
        }


        private void OnAchievementStored(UserAchievementStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)gameID == pCallback.m_nGameID)
            {
                // Zero max progress marks a full unlock rather than a progress notification.
                if (pCallback.m_nMaxProgress == 0)
                {
                    if (debug) Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
                }
                else
                {
                    if (debug) Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
                }
            }
        }
        #endregion


        public void ResetAllStats(bool achievementsToo)
        {
            SteamUserStats.ResetAllStats(achievementsToo);
            // The reset takes effect immediately. The re-request brings the local state back in
            // line through OnUserStatsReceived.
            SteamUserStats.RequestCurrentStats();
        }
    }
}

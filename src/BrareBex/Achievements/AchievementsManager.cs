using System.Collections.Generic;
using UnityEngine;
using SELDELOR.Utils;

namespace BrareBex.Achievements
{
    /// <summary>
    /// The AchievementsManager keeps track of achievement and statistic state, and communicates with the achievements backend to get and store the correct achievements and statistics information.
    /// </summary>
    public class AchievementsManager : Singleton<AchievementsManager>
    {
        /// <summary>
        /// Global switch for verbose logging across the manager.
        /// </summary>
        public static bool debug = false;

        private IAchievementsInterface achievementManager;

        /// <summary>
        /// A database of the achievements in the game.
        /// </summary>
        [SerializeField]
        private AchievementDatabase achievementData;


        /// <summary>
        /// A database of triggers used to determine if achievements have been achieved.
        /// </summary>
        [SerializeField]
        private TriggerDatabase triggerData;


        /// <summary>
        /// A database of the statistics in the game.
        /// </summary>
        [SerializeField]
        private StatisticDatabase statisticData;


        /// <summary>
        /// The Category database containing Statistic names
        /// </summary>
        [SerializeField]
        private StatisticCategoryDatabase statisticCategoryDatabase;

        public AchievementDatabase AchievementData { get { return achievementData; } }
        public StatisticDatabase StatisticData { get { return statisticData; } }

        /// <summary>
        /// The internal representation of player achievement state, that has been successfully set in Steam. This is important in case something occurs after setting an achievement, but before it repers back from Steam Server; at which point it will check this data to see if the achievement is already metged.
        /// </summary>
        private AchievementsWorkingData workingData = new AchievementsWorkingData();
        /// <summary>
        /// Working data is the value source used by trigger and statistic checks.
        /// </summary>
        public AchievementsWorkingData WorkingData { get { return workingData; } }

        #region Achievement and Statistic State Requests

        /// <summary>
        /// Only blocks updates that are not forced. Blocked additions are discarded, not queued.
        /// </summary>
        private bool statisticTrackingEnabled = true;

        /// <summary>
        /// Allows statistical tracking to be blocked, in the case of invincibility (or something else). This method *DOES NOT* buffer statistical tracking, it is intended for something relatively unimportant that the player shouldn't get stats from.
        /// </summary>
        /// <param name="enabled">Should stats be added or not?</param>
        public void EnableStatTracking(bool enabled)
        {
            statisticTrackingEnabled = enabled;
        }
        #endregion


        // Debug console commands
        private static CCommand add_statistic;
        private static CCommand unlock_achievement;
        private static CCommand view_statistics;
        private static CCommand view_achievements;
        private static CCommand reset_achievementsmanager;


        void Awake()
        {
            // Keeps this one manager alive across scene loads, so the registered callbacks and
            // stats survive.
            DontDestroyOnLoad(this);
        }


        void Start()
        {
            if (debug) Debug.Log("AchievementManager::Start - using Steam for achievements.");
            // Created before the init check. If Steam is not up, Start returns early and
            // achievementManager stays set but uninitialised, and Update then returns at its own
            // check.
            achievementManager = new AchievementsSteamInterface();

            if (!achievementManager.CheckIfBackendInitialised())
            {
                Debug.LogWarning("AchievementManager::Start - achievements backend is not initialised; cannot proceed");
                return;
            }

            // Working data must be ready before the backend callbacks arrive and write into it.
            WorkingData.Initialise();

            LoadInDatabases();
            // Registers the Steam callbacks. Without this, stats are never received and
            // StatisticsValid stays false.
            achievementManager.Initialise();

            // Commands are only registered once the backend is available.
            InitialiseConCommands();
        }


        private void Update()
        {
            if (!achievementManager.CheckIfBackendInitialised()) return;

            // Retried every frame until the request is accepted.
            if (!achievementManager.RequestedStatistics)
            {
                if (debug) Debug.LogError("AchievementsManager - sRequesting Stats");
                achievementManager.GetCurrentStatistics();
            }

            // Nothing is evaluated or stored until the first successful stats callback, which
            // stops default zeros from overwriting server values.
            if (!achievementManager.StatisticsValid) return;

            if (achievementManager.StatisticsDirty)
            {
                // Triggers are evaluated first, because achievements read the Triggered flags they
                // set.
                bool hasUnlockedTrigger = EvaluateTriggers();

                if (hasUnlockedTrigger)
                {
                    EvaluateAchievements();
                }

                if (debug) Debug.Log("AchievementsManager::Update - Storing statistics");
                // Stores the database values, not the working data. StoreStatistics clears the
                // dirty flag only if StoreStats succeeds, so a failure retries next frame.
                achievementManager.StoreStatistics(statisticData.data);
            }
        }


        private void InitialiseConCommands()
        {
            {
                // Console commands only exist in debug builds.
                if (Debug.isDebugBuild)
                {
                    add_statistic = new CCommand("add_statistic", "Adds to a given statistic in the AchievementsManager with a given value.", "add_statistic <statistic_name> <value>", CCommandFlags.RequireArgs);
                    add_statistic.CommandExecuted += CCAddStatistic;
                    unlock_achievement = new CCommand("unlock_achievement", "Unlocks a given achievement.", "unlock_achievement <achievement_name>", CCommandFlags.RequireArgs);
                    unlock_achievement.CommandExecuted += CCSetAchievement;
                    view_statistics = new CCommand("view_statistics", "Prints out a list of all statistics, and their current values", "view_statistics", CCommandFlags.None);
                    view_statistics.CommandExecuted += CCViewStatistics;
                    view_achievements = new CCommand("view_achievements", "Prints out a list of all achievements, and whether they're unlocked", "view_achievements", CCommandFlags.None);
                    view_achievements.CommandExecuted += CCViewAchievements;
                    reset_achievementsmanager = new CCommand("reset_achievementsmanager", "Locks all achievements and resets all statistics back to 0", "reset_achievementsmanager", CCommandFlags.None);
                    reset_achievementsmanager.CommandExecuted += CCResetAchievementsManager;
                }
            }
        }


        /// <param name="args">1st argument should be the STATISTIC ENUM VALUE (from AchievementsStatsID.cs); the 2nd argument should be an integer value to be added to the stat.</param>
        bool CCAddStatistic(string[] args)
        {
            // Exactly two arguments are needed. The value can be negative, which lowers the
            // statistic.
            if (args.Length == 2)
            {
                // The first argument is an AchievementStat enum value; i.e., STAT_DEATHS
                Statistics type = Statistics.None;
                try
                {
                    type = (Statistics)System.Enum.Parse(typeof(Statistics), args[0]);
                }
                catch
                {
                    UConsole.LogErr("add_statistic - Error; argument 1 could not be parsed as a statistic type.");
                    return false;
                }

                // The second argument should be an integer.
                int val = 0;
                bool isInt = int.TryParse(args[1], out val);

                if (!isInt)
                {
                    UConsole.LogErr("add_statistic - Error; argument 2 could not be parsed as an integer.");
                    return false;
                }
                // Forced so it works even while tracking is disabled.
                AddToStatistic(type, val, true);
                return true;
            }
            else
            {
                UConsole.LogErr("add_statistic - Error; Did you give 2 arguments?");
                return false;
            }
        }


        /// <summary>
        /// Manually unlocks a given achievement, and displays a message if the achievement is disabled.
        /// </summary>
        bool CCSetAchievement(string[] args)
        {
            if (args.Length == 1)
            {
                // The first argument is an Achievement enum value; i.e., ACH_ASTRONAUT
                Achievements achievementID = Achievements.None;
                try
                {
                    achievementID = (Achievements)System.Enum.Parse(typeof(Achievements), args[0]);
                }
                catch
                {
                    UConsole.LogErr("set_achievement - Error; argument 1 could not be parsed as an achievement type.");
                    return false;
                }

                // An enum value with no database entry only logs an error, yet the command still
                // reports success.
                UnlockAchievement(achievementID);

                return true;
            }
            else
            {
                UConsole.LogErr("set_achievement - Error; Did you give 1 argument?");
                return false;
            }
        }


        bool CCViewStatistics(string[] args)
        {
            UConsole.Log("Statistics Values:");
            for (int i = 0; i < this.statisticData.data.Count; i++)
            {
                UConsole.Log(string.Format("{0}\t- {1}", this.statisticData.data[i].Name, this.statisticData.data[i].Value));
            }
            return true;
        }


        bool CCViewAchievements(string[] args)
        {
            UConsole.Log("Achievements:");
            for (int i = 0; i < this.achievementData.data.Count; ++i)
            {
                UConsole.Log(string.Format("({0}){1}\t- {2}", this.achievementData.data[i].ID, this.achievementData.data[i].Name, this.achievementData.data[i].Achieved ? "Unlocked" : "Locked"));
            }
            return true;
        }


        bool CCResetAchievementsManager(string[] args)
        {
            UConsole.Log("Reseting AchievementsManager...");
            // Also resets achievements. Release builds are blocked inside ResetAllStatistics.
            ResetAllStatistics(true);

            return true;
        }


        /// <summary>
        /// Unlocks any achievements that have been triggered. This does not need to be called when by driectly unlocking an achievement.
        /// AN: this assumes that achievements don't exist without triggers, but that is a developer error and will never happen.
        /// </summary>
        void EvaluateAchievements()
        {
            if (debug) Debug.Log("Evaluating achievements");
            // Reset for every achievement. A trigger name that cannot be found does not block
            // unlocking, since only found and untriggered triggers set unlock to false.
            bool unlock = true;

            foreach (Achievement achievement in achievementData.data)
            {
                if (achievement.Achieved)
                    continue;

                unlock = true;
                int defaultTriggerCount = 0;

                // Developer error that achievements exist with no triggers!
                if (achievement.Triggers.Count == 0)
                {
                    // An achievement with no triggers can never unlock through evaluation.
                    unlock = false;
                }
                else if (achievement.Triggers.Count > 0)
                {
                    // At this point all triggers must be triggered for the achievement to unlock
                    // Count any Default Triggers so they can be removed from the list afterwards.
                    foreach (string t in achievement.Triggers)
                    {
                        if (t == Trigger.DefaultName)
                        {
                            defaultTriggerCount++;
                        }
                        else
                        {
                            Trigger trig = triggerData.FindWithName(t);
                            if (trig != null && trig.Triggered == false)
                            {
                                unlock = false;
                            }
                        }
                    }
                }

                // Default placeholder triggers are stripped from the serialized list here, which
                // changes the asset's data during play.
                if (defaultTriggerCount > 0)
                {
                    // Remove the Default Triggers from the list.
                    for (int i = 0; i < defaultTriggerCount; i++)
                        achievement.Triggers.Remove(Trigger.DefaultName);
                }

                if (unlock)
                {
                    // Unlocking can cascade to sub-achievements that are still in the loop. The
                    // Achieved check skips them later.
                    UnlockAchievement(achievement);
                }
            }
        }


        /// <summary>
        /// Unlocks any triggers that have crossed their trigger value line, and locks triggered ones whose statistic has dropped below it again.
        /// A trigger gets unlocked when the statistic it's connected to reaches its trigger value.
        /// Returns true if any trigger has been unlocked.
        /// </summary>
        public bool EvaluateTriggers()
        {
            if (debug) Debug.Log("AchievementsManager - Evaluating triggers");
            bool unlocked = false;
            foreach (Trigger trigger in triggerData.data)
            {
                // Triggers whose statistic is not found are ignored.
                Statistic stat = statisticData.FindWithName(trigger.Statistic);

                if (stat != null)
                {
                    if (trigger.Triggered == true)
                    {
                        // Lock the trigger again if the statistic has dropped below its trigger value.
                        if (workingData.GetStatistic(stat) < trigger.TriggerValue)
                        {
                            trigger.Triggered = false;
                        }
                    }
                    else
                    {
                        // Inclusive threshold. With TriggerValue 10, a statistic of 10 fires the
                        // trigger.
                        if (workingData.GetStatistic(stat) >= trigger.TriggerValue)
                        {
                            // Only new transitions to triggered count. Relocking never causes
                            // achievement evaluation.
                            unlocked = true;
                            trigger.Triggered = true;
                        }
                    }
                }
            }

            return unlocked;
        }

        #region Achievement Requests

        /// <summary>
        /// Called from the game whenever its necessary to unlock an achievement. 
        /// </summary>
        /// <param name="achievementType">achievementType is the name of the achievement as taken from the Enum AchType</param>
        public void UnlockAchievement(Achievements achievementType)
        {
            // Matches the database entry by ID equal to the enum name, taking the first match.
            string typeStr = achievementType.ToString();
            for (int i = 0; i < achievementData.data.Count; i++)
            {
                if (achievementData.data[i].ID == typeStr)
                {
                    UnlockAchievement(achievementData.data[i]);
                    return;
                }
            }

            Debug.LogError(string.Format("AchievementsManager::UnlockAchievement - Failed to unlock achievement with type '{0}'", achievementType));
        }


        /// <summary>
        /// Used within AchievementsManager; unlocks an achievement.
        /// </summary>
        /// <param name="achievement">The Achievement to unlock</param>
        void UnlockAchievement(Achievement achievement)
        {
            if (debug) Debug.Log(string.Format("AchievementManager::UnlockAchievement - Unlocking {0} ({1})", achievement.ID, achievement.Name));

            // Bails out before any state changes, so an unlock made while Steam is down is lost.
            if (!achievementManager.CheckIfBackendInitialised()) return;

            // Set locally first, so a repeat evaluation skips it before Steam confirms.
            achievement.Achieved = true;

            achievementManager.UnlockAchievement(achievement);
            // Marks the stats dirty so Update calls StoreStatistics, which commits the achievement
            // to Steam.
            achievementManager.SetStatisticsDirty();

            // Evaluate subAchievements
            if (achievement.SubAchievements.Count > 0)
            {
                for (int i = 0; i < achievement.SubAchievements.Count; i++)
                {
                    // Sub-achievements are looked up by display name, not ID. A cycle between
                    // achievements would recurse without end, because already-achieved entries are
                    // not skipped here.
                    Achievement subAch = achievementData.FindWithName(achievement.SubAchievements[i]);
                    if (subAch != null)
                    {
                        UnlockAchievement(subAch);
                    }
                }
            }
        }


        /// <param name="statisticType">statisticType is the name of the statistic as taken from the Enum StatTypes</param>
        /// <param name="valueToAdd">The value to add to the current statistic value</param>
        public bool AddToStatistic(Statistics statisticType, int valueToAdd, bool forceUpdate = false)
        {
            return UpdateStatistic(statisticType, valueToAdd, true, forceUpdate);
        }
        /// <param name="statisticType">statisticType is the name of the statistic as taken from the Enum StatTypes</param>
        /// <param name="value">The value to set directly for a statistic</param>
        public bool SetStatistic(Statistics statisticType, int value, bool forceUpdate = false)
        {
            return UpdateStatistic(statisticType, value, false, forceUpdate);
        }


        /// <summary>
        /// Updates the given statistic; it can update the stat by incrementing it, or by overwriting it if we're not incrementing. This does not update the trigger or achievement sstate, but it does send an event on stat change.
        /// Note: if this returns false, it means there's no Statistic matching this AchievementManager's Statistic database.
        /// </summary>
        /// <param name="statisticType">The enum value of the Statistic to use</param>
        /// <param name="value">The new statistic value</param>
        /// <param name="increment">Should the stat be incremented, or entirely overwritten? True means incremented, false means overwritten</param>
        public bool UpdateStatistic(Statistics statisticType, int value, bool increment, bool forceUpdate = false)
        {
            // forceUpdate bypasses only the tracking switch, not the backend or validity checks.
            if (!statisticTrackingEnabled && !forceUpdate)
            {
                return false;
            }

            if (!achievementManager.CheckIfBackendInitialised())
            {
                return false;
            }

            if (!achievementManager.StatisticsValid)
            {
                Debug.LogError("AchievementManager error: statistics not valid when trying to add to statistic");
                return false;
            }

            string statName = statisticType.ToString();
            bool isFound = false;
            Statistic stat = statisticData.FindWithName(statName);

            if (stat != null)
            {
                // When setting a value that is already current, the update is skipped, so no dirty
                // flag or event is raised. An increment always proceeds, even by 0.
                if (increment || (!increment && workingData.GetStatistic(stat) != value))
                {
                    int newValue;

                    if (increment)
                        newValue = workingData.IncrementStatistic(stat, value);
                    else
                        newValue = workingData.SetStatistic(stat, value);

                    achievementManager.SetStatisticsDirty();

                    // New Value Set, so send an event that the Statistic was Updated.
                    Opsive.ThirdPersonController.EventHandler.ExecuteEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.StatisticUpdated), stat.StatisticType, newValue);

                    if (debug) Debug.Log(string.Format("AchievementsManager::updateStatistic - Statistic '{0}' is now set to {1}", statName, workingData.GetStatistic(stat)));
                }
                // A found statistic returns true even when the set was skipped as unchanged.
                isFound = true;
            }
            else
            {
                Debug.LogError("AchievementsManager error: no statistic with the name \"" + statName + "\" exists.");
            }

            return isFound;
        }


        /// <summary>
        /// Retrieves the integer value of a given Statistic.
        /// </summary>
        /// <param name="statisticType">The enum value of the Statistic to retreive.</param>
        /// <param name="value">The recieving int variable; note that this variable's value may be irrelevant if false is returned.</param>
        /// <returns>True if the given statistic value was retrieved, false otherwise.</returns>
        public bool GetStatisticValue(Statistics statisticType, out int value)
        {
            // Zero on every failure path.
            value = 0;

            if (!achievementManager.CheckIfBackendInitialised())
            {
                return false;
            }

            if (!achievementManager.StatisticsValid)
            {
                Debug.LogError("AchievementManager error: statistics not valid when trying to get statistic value");
                return false;
            }

            string statName = statisticType.ToString();
            bool isFound = false;
            Statistic stat = statisticData.FindWithName(statName);

            if (stat != null)
            {
                value = workingData.GetStatistic(stat);
                isFound = true;
            }
            else
            {
                Debug.LogError("AchievementsManager error: no statistic with the name \"" + statName + "\" exists.");
            }

            return isFound;
        }


        public bool AddToCategory(string categoryName, int valueToAdd)
        {
            if (!achievementManager.CheckIfBackendInitialised())
            {
                return false;
            }

            if (!achievementManager.StatisticsValid)
            {
                Debug.Log("AchievementManager error: statistics not valid when trying to add to statistic");
                return false;
            }

            bool isFound = false;
            StatisticCategory cat = statisticCategoryDatabase.FindWithName(categoryName);

            if (cat != null)
            {
                // Each statistic name in the category is looked up and incremented without a null
                // check. isFound becomes true once the category has any entries.
                foreach (string statisticName in cat.Statistics)
                {
                    Statistic stat = statisticData.FindWithName(statisticName);
                    workingData.IncrementStatistic(stat, valueToAdd);
                    achievementManager.SetStatisticsDirty();
                    isFound = true;
                }

                if (!isFound)
                {
                    Debug.Log("AchievementsManager error: no statistics found in category '" + categoryName + "'");
                }
                else
                {
                    Debug.Log("New value added to statistics in category '" + categoryName + "'");
                }
            }
            else
            {
                Debug.LogError("AchievementsManager error: no category with the name \"" + categoryName + "\" exists.");
            }

            return isFound;
        }

        #endregion

        #region Timer Request

        /// <summary>
        /// No effect.
        /// </summary>
        public void AddToTimers(int timeChange)
        {

        }

        /// <summary>
        /// Always logs not found.
        /// </summary>
        public void SetTimer(string timerName, bool state = true)
        {
            Debug.Log("AchievementsManager error: the statistic, \"" + timerName + "\", was not found in 'SetTimer'.");
        }

        #endregion


        void LoadInDatabases()
        {
        }


        /// <summary>
        /// Clears all the statistics and achievements from Steam. Should only be done in development, never available in the release build.
        /// </summary>
        void ResetAllStatistics(bool achievementsToo)
        {
            // Runtime guard, in addition to the debug-only console command.
            if (!Debug.isDebugBuild)
            {
                Debug.LogWarning("AchievementsManager::ResetAllStatistics - Attempted to clear all statistics on a release build!");
                return;
            }
            Debug.Log(string.Format("AchievementsManager::ResetAllStatistics - Clearing all statistics from the backend. Achievements too = {0}", achievementsToo));
            // Clears on the server, then requests fresh stats. The received callback reloads local
            // values.
            achievementManager.ResetAllStats(achievementsToo);

            Opsive.ThirdPersonController.EventHandler.ExecuteEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.RefreshAllStatLeaderboards));
        }


        /// <summary>
        /// Determines whether an achievement has been unlocked or not.
        /// </summary>
        /// <param name="achievementType">The achievement's Achievements (enum) ID.</param>
        /// <returns>True iff the given achievement has been unlocked; false if the achievement can't be found or hasn't been unlocked.</returns>
        public bool IsUnlocked(Achievements achievementType)
        {
            // Returns false while the backend is down, even for achievements that were unlocked
            // earlier.
            if (achievementManager.CheckIfBackendInitialised())
            {
                string typeStr = achievementType.ToString();
                for (int i = 0; i < achievementData.data.Count; i++)
                {
                    Achievement ach = achievementData.data[i];

                    if (ach != null && ach.ID == typeStr)
                    {
                        return ach.Achieved;
                    }
                }
            }

            return false;
        }
    }
}

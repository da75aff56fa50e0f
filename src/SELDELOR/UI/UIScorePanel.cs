using UnityEngine;
using System.Collections.Generic;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using SELDELOR.Utils;
using ProjectX;
using ProjectX.Player;
using ProjectX.CoreGameLoop;


namespace SELDELOR.UI
{
    /// <summary>
    /// Controls the In Game Score board, showing the players on the current game. Updates the KDA/HunterStuns/Ping Ect.
    /// </summary>
    public class UIScorePanel : MonoBehaviour
    {
        private static bool debug = false;

        private List <UIScorePanelRow> scorePanelRows;
        [SerializeField] private Color unselectedTextColour = default;
        [SerializeField] private Color unselectedBarColour = default;
        [SerializeField] private Color selectedTextColour = default;
        [SerializeField] private Color selectedBarColour = default;
        [SerializeField] private bool playScorePanelAudio = false;


        #region Event Functions
        private void Awake()
        {
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ClearScorePanel), ClearScorePanel);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), OnScoreChanged);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.KillsChanged), OnKillsChanged);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.DeathsChanged), OnDeathsChanged);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.HunterStunsChanged), OnHunterStunsChanged);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.PingChanged), OnPingChanged);
            EventHandler.RegisterEvent<uint, int>(Events.GetEventIDString(EventID.LevelChanged), OnLevelChanged);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.ScoreRemoved), OnScoreRemoved);
            EventHandler.RegisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);

            // Rows are found once in Awake, so rows added under this object later are never used.
            scorePanelRows = new List<UIScorePanelRow> (GetComponentsInChildren<UIScorePanelRow>());

            foreach(UIScorePanelRow scorePanelRow in scorePanelRows)
            {
                // Every row starts unused so that rows are handed out only through
                // AddScorePanelRow.
                scorePanelRow.Disable(unselectedTextColour, unselectedBarColour);
            }
        }


        private void OnDestroy()
        {
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ClearScorePanel), ClearScorePanel);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), OnScoreChanged);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.KillsChanged), OnKillsChanged);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.DeathsChanged), OnDeathsChanged);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.HunterStunsChanged), OnHunterStunsChanged);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.PingChanged), OnPingChanged);
            EventHandler.UnregisterEvent<uint, int>(Events.GetEventIDString(EventID.LevelChanged), OnLevelChanged);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.ScoreRemoved), OnScoreRemoved);
            EventHandler.UnregisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
        }


        private void Start()
        {
            // Sent in Start, after every Awake has registered, so listeners can resend current
            // stats now that the handlers exist.
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ScorePanelReady));
        }

        private void OnEnable()
        {
            if (playScorePanelAudio)
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_INGAMESCOREIN, gameObject);
        }

        private void OnDisable()
        {
            if (playScorePanelAudio)
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_INGAMESCOREOUT, gameObject);
        }
        #endregion

        #region Networking

        private void PlayerConnected(uint playerID)
        {
            // Only players that already have a row get a name refresh; a new player gets a row
            // from its first stat event instead.
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            if(panelRow != null)
            {
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.RequestPlayerNameUpdate), playerID);
            }
        }

        #endregion


        /// <summary>
        /// Adds a score panel row for the player that doesn't already have one
        /// </summary>
        /// <param name="playerID"> Player to add the panel row for </param>
        /// <param name="panelRow"> Panel row added, if successfull </param>
        /// <returns> If the player was added or not </returns>
        private bool AddScorePanelRow(uint playerID, out UIScorePanelRow panelRow)
        {
            // Rows are a fixed pool; once every row is used, more players are silently not shown
            // unless debug logging is on.
            panelRow = GetUnusedRow();

            // Row found.  Copy the current values into the row.
            if (panelRow != null)
            {
                string playerName = LobbyNetworkManager.Instance.GetPlayerName(playerID);
                bool isBot = LobbyNetworkManager.Instance.GetPlayerIsBot(playerID);
                // Bots keep level 0 because their level is never queried.
                int playerLevel = 0;
                if (!isBot)
                {
                    playerLevel = LobbyNetworkManager.Instance.GetPlayerLevel(playerID);
                }
                // Stats start at zero and the triggering change handler sets the real value
                // straight after.
                panelRow.SetupRow(playerID, playerName, 0, 0, 0, 0, playerLevel, isBot);

                // Change the colours if it is the local player
                if (playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
                {
                    panelRow.SetBarColour(selectedBarColour);
                    panelRow.SetTextElementsColour(selectedTextColour);
                }
            }
            else
            {
                if (debug)
                    Debug.LogError("UIScorePanel - Could not find unused row.");
                return false;
            }

            return true;
        }


        #region Update Panels

        private void OnScoreChanged(uint playerID, int score)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            if(panelRow == null)
            {
                // Score, kills, deaths and stuns may create a row, while ping, level, name and
                // removal only update an existing one.
                if (!AddScorePanelRow(playerID, out panelRow))
                    return;
            }

            panelRow.UpdateScore(score);
            // Re-sorted on every ranked stat change so the row moves as soon as its value changes.
            UpdateRankOrdering(panelRow);
        }


        private void OnKillsChanged(uint playerID, int killsValue)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so create one
            if (panelRow == null)
            {
                if (!AddScorePanelRow(playerID, out panelRow))
                    return;
            }

            panelRow.UpdateKills(killsValue);
            UpdateRankOrdering(panelRow);
        }


        private void OnDeathsChanged(uint playerID, int deathsValue)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so create one
            if (panelRow == null)
            {
                if (!AddScorePanelRow(playerID, out panelRow))
                    return;
            }

            panelRow.UpdateDeaths(deathsValue);
            UpdateRankOrdering(panelRow);
        }


        private void OnHunterStunsChanged(uint playerID, int stunsValue)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so create one
            if (panelRow == null)
            {
                if (!AddScorePanelRow(playerID, out panelRow))
                    return;
            }

            panelRow.UpdateHunterStuns(stunsValue);
            UpdateRankOrdering(panelRow);
        }


        private void OnPingChanged(uint playerID, int pingValue)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so can't update
            if (panelRow == null)
            {
                // Ping for a player without a row is dropped, not buffered, and is only shown
                // after the next ping event.
                return;
            }

            panelRow.UpdatePing(pingValue);
        }


        private void OnLevelChanged(uint playerID, int levelValue)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so can't update
            if (panelRow == null)
            {
                return;
            }

            panelRow.UpdateLevel(levelValue);
        }


        private void OnPlayerNameSet(uint playerID, string playerName)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so can't update
            if (panelRow == null)
            {
                return;
            }

            panelRow.SetRowName(playerName);

            // The bot flag is refreshed together with the name, since name updates arrive after
            // the row was created.
            bool isBot = LobbyNetworkManager.Instance.GetPlayerIsBot(playerID);
            panelRow.UpdateIsBot(isBot);
        }


        private void OnScoreRemoved(uint playerID)
        {
            UIScorePanelRow panelRow = GetRowForPlayer(playerID);

            // No associated row was found if panelRow is null, so can't disable the row.
            if (panelRow == null)
            {
                return;
            }

            // Disable clears the player ID before the re-sort, so the freed row is ranked as an
            // empty slot.
            panelRow.Disable(unselectedTextColour, unselectedBarColour);
            UpdateRankOrdering(panelRow);
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Returns the row that is controling the given player, or null if there is none
        /// </summary>
        private UIScorePanelRow GetRowForPlayer(uint playerID)
        {
            for(int i = 0; i < scorePanelRows.Count; i++)
            {
                // The IsUsed test keeps free rows, whose ID is the unused value, from matching a
                // lookup for that value.
                if (scorePanelRows[i].IsUsed() && scorePanelRows[i].AssociatedPlayerID == playerID)
                {
                    return scorePanelRows[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Returns a panel row that is not being used.  Returns null if there are no free rows
        /// </summary>
        private UIScorePanelRow GetUnusedRow()
        {
            for(int i = 0; i < scorePanelRows.Count; i++)
            {
                // Unlike GetRowForPlayer, this checks for destroyed entries in the pool.
                if (scorePanelRows[i] != null && !scorePanelRows[i].IsUsed())
                {
                    return scorePanelRows[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Disables all of the score rows that are currently being used
        /// </summary>
        private void ClearScorePanel()
        {
            for(int i = 0; i < scorePanelRows.Count; i++)
            {
                if(scorePanelRows[i].IsUsed())
                {
                    scorePanelRows[i].Disable(unselectedTextColour, unselectedBarColour);
                }
            }
        }


        /// <summary>
        /// Updates the ranking of the scoreboard, sorting it based on the player's values
        /// </summary>
        /// <param name="panelRow"></param>
        private void UpdateRankOrdering(UIScorePanelRow panelRow)
        {
            if (panelRow == null)
            {
                Debug.LogError("UIScorePanel - panelRow given is null");
                return;
            }


            List<uint> playerIDs = new List<uint>();

            // Create list of playerIDs
            for(int i = 0; i < scorePanelRows.Count; i++)
            {
                // Unused rows are included, so the sorted list is as long as the pool and each
                // index lines up with a sibling slot.
                playerIDs.Add(scorePanelRows[i].AssociatedPlayerID);
            }

            // Sort the player id list
            playerIDs.Sort(RankSorting.rankSorter);

            // Update the sibling indexes to sort the scoreboard
            int changedRowIndex = playerIDs.IndexOf(panelRow.AssociatedPlayerID);
            // Only the changed row is moved; the others shift around it, which keeps the order
            // right when one value changes at a time.
            panelRow.transform.SetSiblingIndex(changedRowIndex);

            // Update the ranking
            for(int i = 0; i < scorePanelRows.Count; i++)
            {
                // Free rows get no rank, and the rank shown is the position in the sorted list
                // plus one.
                if(scorePanelRows[i].IsUsed() == false)
                {
                    continue;
                }

                // IndexOf returns the first match, so two rows sharing an ID would both get the
                // same rank.
                int panelRank = playerIDs.IndexOf(scorePanelRows[i].AssociatedPlayerID);
                scorePanelRows[i].UpdateRank(panelRank + 1);
            }
        }

        #endregion

    }
}

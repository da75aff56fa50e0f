/*
 * Runs the end-of-match results phase on the server. EnterState freezes players, NPCs and guards,
 * disables the camera, shows the game-over panel, optionally sends each player their rank, submits
 * rating changes for human Steam players in rank order and hides the HUD, then records the start
 * time. GetNextState uses that time to start the game-over fade once after GameOverFadeDuration
 * and to move to GameShowWinner after GameOverDuration. Players connecting or disconnecting are
 * ignored in this state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BehaviorDesigner.Runtime;
using ProjectX;
using SELDELOR.Utils;
using SELDELOR.AI;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.UI;
using ProjectX.Player;
using ProjectX.CoreGameLoop;
using ProjectX.Ratings;

namespace ProjectX.CoreGameLoop
{
    public class GameOver : IGameState
    {
        public static bool debug = false;

        /// <summary>
        /// Time.time when EnterState ran; both thresholds in GetNextState are measured from it.
        /// </summary>
        float gameOverStartTime;
        /// <summary>
        /// Set by StartFade so the fade is sent once per entry; EnterState clears it.
        /// </summary>
        bool fadeDone;
        
        public GameOver ()
        {
        }

        //////////////////
        // IGameState methods
        //////////////////
        #region IGameState Methods
        public void EnterState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Enter"); }

            FreezePlayers();
            FreezeNPCs();
            FreezeGuards();
            DisableCamera();

            ShowGameOverPanel();
            // Copied into a new list so sorting does not reorder PlayerManager's own list; after
            // the sort index 0 is rank 1, as ShowRank sends i + 1.
            List<uint> sortedPlayers = new List<uint>(PlayerManager.Instance.ConnectedPlayerIDs);
            sortedPlayers.Sort(RankSorting.rankSorter);

            if (EndGameManager.Instance.GameOverShowRank)
            {
                ShowRank(sortedPlayers);
            }

            // Ratings are applied only when all four managers exist and the season recorded at
            // server start is 0 or more.
            if (PlayerRatingManager.Instance != null && LobbyNetworkManager.Instance != null && PlayerManager.Instance != null && RewardManager.Instance != null && LobbyNetworkManager.Instance.ActiveSeasonOnServerStart >= 0)
            {
                List<PlayerRatingManager.SteamPlayerAndScore> sortedSteamPlayers = new List<PlayerRatingManager.SteamPlayerAndScore>();

                for (int i = 0; i < sortedPlayers.Count; ++i)
                {
                    XPlayer player = PlayerManager.Instance.GetPlayerByNetId(sortedPlayers[i]);
                    // AI players and IDs with no player object are left out of the rating list.
                    if (player == null || player.IsAIControlled)
                        continue;

                    LobbyPlayerData lobbyPlayerData = LobbyNetworkManager.Instance.GetPlayerData(player.connectionToClient.connectionId);
                    // Players without lobby data or with a Steam ID of 0 or less are skipped too;
                    // the kept entries stay in rank order.
                    if (lobbyPlayerData == null || lobbyPlayerData.PlayerSteamID <= 0)
                        continue;

                    PlayerRatingManager.SteamPlayerAndScore playerSteamIDAndScore = new PlayerRatingManager.SteamPlayerAndScore()
                    {
                        playerSteamID = lobbyPlayerData.PlayerSteamID,
                        score = RewardManager.Instance.GetScoreForPlayer(player.PlayerID)
                    };

                    sortedSteamPlayers.Add(playerSteamIDAndScore);
                }

                // A rating change needs at least two qualifying players. Example: four connected,
                // two of them AI and one without a Steam ID, leaves one entry, so nothing is
                // applied.
                if (sortedSteamPlayers.Count > 1)
                {
                    PlayerRatingManager.Instance.ApplyRatingChanges(sortedSteamPlayers, LobbyNetworkManager.Instance.ActiveSeasonOnServerStart);
                }
            }

            HideHUD();

            gameOverStartTime = Time.time;
            fadeDone = false;
        }

        public void ExitState()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Exit"); }
        }

        public void Terminate()
        {
        }

        public void UpdateState(float deltaTime)
        {
        }

        public GameState GetNextState()
        {
            if (!fadeDone)
            {
                // The call that starts the fade returns GameOver, so GameShowWinner comes no
                // sooner than the next call. Example: with a fade duration of 3 and a duration of
                // 5, the fade is sent about 3 seconds in and the switch happens at 5.
                if ((Time.time - gameOverStartTime) >= EndGameManager.Instance.GameOverFadeDuration)
                {
                    StartFade();
                    return GameState.GameOver;
                }
            }

            if ((Time.time - gameOverStartTime) >= EndGameManager.Instance.GameOverDuration)
            {
                return GameState.GameShowWinner;
            }

            return GameState.GameOver;
        }
        /// <summary>
        /// A player is connecting to the game server while we are in this state
        /// </summary>
        /// <param name="playerID"></param>
        public void PlayerConnectedDuringState(uint playerID)
        {
        }

        /// <summary>
        /// Player lost connection while we are in this state
        /// </summary>
        /// <param name="playerID"></param>
        public void PlayerDisconnectedDuringState(uint playerID)
        {
        }
        #endregion

        //////////////////
        // Private methods
        //////////////////
        #region Private Methods
        void FreezePlayers()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Freeze Players"); }
            PlayerManager.Instance.FreezeAllPlayers();
        }

        void FreezeNPCs()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Freeze NPCs"); }
            NPCManager.Instance.FreezeAllNPCs();
        }

        void FreezeGuards()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Freeze Guards"); }
            GuardManager.Instance.FreezeAllGuards();
        }

        void DisableCamera()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Disable Camera"); }
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameDisableCamera);
        }

        void StartFade()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, string.Format("[Game State] Game Over - Start Fade - Wait Time: {0}" ,EndGameManager.Instance.GameOverFadeWait)); }
            UINetworkManager.Instance.ServerGameOverFade();
            fadeDone = true;
        }

        void ShowGameOverPanel()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Show Game Over Panel"); }

            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameShowGameOver);

            // Besides the UI event above, each connected player with a valid connection gets its
            // own GameOver message.
            List<uint> playerIDs = PlayerManager.Instance.ConnectedPlayerIDs;

            for (int i = 0; i < playerIDs.Count; ++i)
            {
                XPlayer p = PlayerManager.Instance.GetPlayerByNetId(playerIDs[i]);

                if (p != null && p.HasValidConnectionToClient)
                {
                    var msg = new MessageNetworkManager.NetworkMsgManagerMessage();
                    msg.messageType = NetworkMessageType.GameOver;
                    NetworkServer.SendToClient(p.connectionToClient.connectionId, (short)MessageNetworkManager.MessageType.NetworkMsgManagerMessage, msg);
                }
            }
        }

        void ShowRank(List<uint> sortedPlayerIDs)
        {
            for(int i = 0; i < sortedPlayerIDs.Count; ++i)
            {
                XPlayer p = PlayerManager.Instance.GetPlayerByNetId(sortedPlayerIDs[i]);

                // Players that are missing or have no valid connection get no message but still
                // use up a rank number, so ranks follow sorted position, not a count of messages
                // sent.
                if (p != null && p.HasValidConnectionToClient)
                {
                    var msg = new MessageNetworkManager.NetworkMsgManagerIntMessage();
                    msg.messageType = NetworkMessageType.EndGame;
                    msg.value = i + 1;
                    NetworkServer.SendToClient(p.connectionToClient.connectionId, (short)MessageNetworkManager.MessageType.NetworkMsgManagerIntMessage, msg);
                }
            }
        }

        void ShowWinner()
        {
        }

        void HideHUD()
        {
            if (debug) { DebugLog.Log(EndGameManager.Instance, "[Game State] Game Over - Hide HUD"); }
            UINetworkManager.Instance.ServerExecuteUIEvent(EventID.EndGameHideHUD);
        }

        #endregion
    }
}

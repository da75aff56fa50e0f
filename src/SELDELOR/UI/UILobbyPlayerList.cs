namespace SELDELOR.UI
{
    using System.Collections.Generic;

    using Opsive.ThirdPersonController;
    using ProjectX;
    using ProjectX.Player;
    using ServerConfigList;

    using UnityEngine;
    using UnityEngine.Networking;

    using Utils;

    using Events = ProjectX.EventSystem.Events;
    using EventSystem = ProjectX.EventSystem;

    public class UILobbyPlayerList : MonoBehaviour
    {
        private int numOfBots;
        private List<UILobbyPlayerElement> lobbyPlayerList = new List<UILobbyPlayerElement>();

        private void Start()
        {
            // Element slots come from the children present at Start; the list never grows later,
            // so the child count caps how many players and bots can be shown.
            this.lobbyPlayerList = new List<UILobbyPlayerElement>(this.GetComponentsInChildren<UILobbyPlayerElement>());

            foreach (UILobbyPlayerElement player in this.lobbyPlayerList)
            {
                player.Clear();
            }

            // The listener is registered before the config request below, so the refresh that
            // PlayerDataChanged triggers reaches PlayerListUpdate.
            EventHandler.RegisterEvent<List<LobbyPlayerData>>(Events.GetEventIDString(EventSystem.EventID.PlayerDataListChanged), this.PlayerListUpdate);

            // On the server the config is already local, so it is applied at once; clients must
            // wait for the ServerConfigSynced event.
            if (NetworkServer.active == true)
            {
                this.OnCurrentServerConfigReceived();
            }
            else
            {
                EventHandler.RegisterEvent(Events.GetEventIDString(EventSystem.EventID.ServerConfigSynced), this.OnCurrentServerConfigReceived);

                if (LobbyNetworkManager.Instance != null)
                {
                    // Asks for a player list push now, so the slots fill before the config
                    // arrives; bots are then built with numOfBots still zero.
                    LobbyNetworkManager.Instance.PlayerDataChanged();
                }
            }
        }

        public void OnDestroy()
        {
            EventHandler.UnregisterEvent<List<LobbyPlayerData>>(Events.GetEventIDString(EventSystem.EventID.PlayerDataListChanged), this.PlayerListUpdate);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventSystem.EventID.ServerConfigSynced), this.OnCurrentServerConfigReceived);
        }

        /// <summary>
        /// Whenever the Player List is updated, this method will handle the update
        /// and maintain the order of the Lobby Player List
        /// </summary>
        private void PlayerListUpdate(List<LobbyPlayerData> playerList)
        {
            // Bot data is read from PlayerManager further down, so the whole update is skipped
            // until it exists.
            if (PlayerManager.Instance == null)
            {
                return;
            }

            // Bots are cleared first so their slots become unused and can go to real players; they
            // are added back at the end.
            this.ClearAllBots();

            foreach (LobbyPlayerData data in playerList)
            {
                // Find Player, if there is no player create a new element
                int index = this.lobbyPlayerList.FindIndex(x => x.IsUnused() == false && x.AssociatedNetID == data.netId.Value && x.IsBot == false);
                if (index < 0)
                {
                    this.AddPlayer(data);
                    continue;
                }

                // Check data exists and update it
                if (this.lobbyPlayerList[index].PlayerReady != data.IsReady ||
                    this.lobbyPlayerList[index].PlayerName != data.PlayerName ||
                    this.lobbyPlayerList[index].PlayerLevel != data.PlayerLevel)
                {
                    this.UpdateElement(this.lobbyPlayerList[index], data);
                }
            }

            // Find players that have disconnected but not removed
            List<int> removeIDList = new List<int>();
            foreach (UILobbyPlayerElement playerElement in this.lobbyPlayerList)
            {
                if (playerElement.IsUnused() == true)
                {
                    continue;
                }

                // Bot elements never match here because of the IsBot check, so only real players
                // missing from the incoming list are marked for removal.
                int index = playerList.FindIndex(x => x.netId.Value == playerElement.AssociatedNetID && playerElement.IsBot == false);
                if (index == -1)
                {
                    removeIDList.Add((int)playerElement.AssociatedNetID);
                }
            }

            // Remove all Players that have disconnected but have not been removed
            foreach (int removeID in removeIDList)
            {
                // Index of the slot just after the removed player; FindIndex gives -1 when nothing
                // matches, so this yields 0 in that case.
                int index = 1 + this.lobbyPlayerList.FindIndex(x => x.IsBot == false && x.IsUnused() == false && (int)x.AssociatedNetID == removeID);
                this.RemovePlayer(removeID);

                // Move all elements back the index position
                while (index < this.lobbyPlayerList.Count && this.lobbyPlayerList[index].IsUnused() == false &&
                    this.lobbyPlayerList[index].IsBot == false)
                {
                    // Copy writes this element into the one before it, then this one is cleared,
                    // so the blank slot moves one step down each pass.
                    this.lobbyPlayerList[index].Copy(this.lobbyPlayerList[index - 1]);
                    this.lobbyPlayerList[index].Clear();

                    index++;
                }
            }

            // Handle Bots, Create them only after all players have been parsed
            bool botsAdded = false;
            // Bots known to PlayerManager take priority; only IDs that also have an entry in
            // thePlayers are shown.
            if (PlayerManager.Instance != null && PlayerManager.Instance.BotIDs != null && PlayerManager.Instance.BotIDs.Count > 0)
            {
                for (int i = 0; i < PlayerManager.Instance.BotIDs.Count; i++)
                {
                    uint botID = PlayerManager.Instance.BotIDs[i];
                    if (PlayerManager.Instance.thePlayers.ContainsKey(botID) == false)
                    {
                        continue;
                    }

                    botsAdded = true;
                    string botName = string.Empty;
                    // A non-XBotPlayer entry still takes a slot, just with an empty name.
                    XBotPlayer bot = PlayerManager.Instance.thePlayers[botID] as XBotPlayer;
                    if (bot != null)
                    {
                        botName = bot.DisplayName;
                    }

                    this.AddBot((int)botID, botName);
                }
            }

            // No bots found in the PlayerManager, build Bots locally
            if (botsAdded == false)
            {
                int offset = 0;
                for (int i = 0; i < this.numOfBots; i++)
                {
                    offset = i + 1;
                    this.AddBot(offset);
                }
            }
        }

        /// <summary>
        /// Once we have received the current server config, we can then update
        /// the amounts of bots and players we can have
        /// </summary>
        private void OnCurrentServerConfigReceived()
        {
            // Assumes ServerConfigManager and its current config already exist when this runs.
            ServerConfig config = ServerConfigManager.Instance.CurrentServerConfig;

            this.numOfBots = config.numberOfBots;

            if (LobbyNetworkManager.Instance != null)
            {
                // Forces a list refresh so the new bot count is applied right away.
                LobbyNetworkManager.Instance.PlayerDataChanged();
            }
        }

        /// <summary>
        /// Setup an open element with the data provided
        /// </summary>
        private void AddPlayer(LobbyPlayerData data)
        {
            // Takes the first free slot in child order. If all slots are in use, the player is
            // logged and dropped.
            UILobbyPlayerElement element = this.GetUnusedElement();
            if (element == null)
            {
                UnityEngine.Debug.LogError("UILobbyPlayerList - Failed to find an unused lobbyPlayerPrefab!");
                return;
            }

            element.Setup(data);
        }

        /// <summary>
        /// Set a unused element to act like a bot, using the provided information
        /// </summary>
        private void AddBot(int botID, string botName = null)
        {
            // Unlike players, a bot with no free slot is dropped silently, so real players are
            // never pushed out by bots.
            UILobbyPlayerElement element = this.GetUnusedElement();
            if (element == null)
            {
                return;
            }

            element.SetupBot(botID, botName);
        }

        private void ClearAllBots()
        {
            for (int i = 0; i < this.lobbyPlayerList.Count; i++)
            {
                if (this.lobbyPlayerList[i].IsBot == true)
                {
                    this.lobbyPlayerList[i].Clear();
                }
            }
        }

        /// <summary>
        /// Update element to reflect new information
        /// </summary>
        public void UpdateElement(UILobbyPlayerElement element, LobbyPlayerData data)
        {
            element.Setup(data);
        }

        /// <summary>
        /// Get unused element
        /// </summary>
        private UILobbyPlayerElement GetUnusedElement()
        {
            // Returns null when every slot is taken.
            return this.lobbyPlayerList.Find(x => x.IsUnused() == true);
        }

        /// <summary>
        /// Clear the element relating to the netID
        /// </summary>
        public void RemovePlayer(int netID)
        {
            // Only real players are matched, so a bot that shares the same numeric ID is left
            // untouched.
            int index = this.lobbyPlayerList.FindIndex(x => (long)x.AssociatedNetID == netID && x.IsBot == false);
            if (index >= 0)
            {
                this.lobbyPlayerList[index].Clear();
            }
        }
    }
}

/*
 * Keeps each player's score and ranked weapon list (the RFK) for a networked match, and turns
 * resolved kills, stuns, humiliations and arrests into score changes. The server owns both
 * dictionaries. At game start it zeroes scores and deals each connected player a shuffled weapon
 * ranking. For each resolved event it prices the kill from the weapon's rank, an exposure modifier
 * and kill-bonus flags, adds the result without letting the total drop below zero, and moves the
 * used weapon to the bottom of that player's ranking. Each score change is raised as a local event
 * and pushed to clients by RPC, while late joiners get existing scores through a direct network
 * message; pure clients mirror scores and keep only their own ranking. Game-phase handlers are
 * subscribed in OnGameStart and dropped in OnGameEnd, so those two calls must alternate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.Weapons;
using ProjectX.Player;
using ProjectX.Abilities;
using ProjectX.EventSystem;
using ProjectX.Networking;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ServerConfigList;
using Gamelogic.Extensions.Algorithms;

namespace ProjectX.CoreGameLoop
{
	/// <summary>
	/// There is a single scene instance, reached through Instance. Its [Server] methods are meant
	/// for the server or host. Its ClientRpc methods run on every client, including the host's own
	/// client, which is why each RPC body returns early when NetworkServer.active is true.
	/// </summary>
	public class RewardManager : NetworkBehaviour
	{
		#region fields

		/// <summary>
		/// Selects how a kill's exposure modifier combines with the weapon's rank reward in
		/// GetWeaponExposureScore. None, or any other value, leaves the weapon reward unchanged and
		/// makes GetModifierForExposureValue log an error and return 0.
		/// </summary>
		public enum ExposureScoreTypes
		{
			None = -1,
			MultiplyWeapon = 0,
			AddWeapon = 1,
		}

		/// <summary>
		/// When true, the server and client paths write trace logs for score, RFK and connection
		/// changes; being static, it covers every instance at once.
		/// </summary>
		public static bool debug;
        /// <summary>
        /// Set in Awake; the static Instance accessor returns whichever instance woke last.
        /// </summary>
        private static RewardManager instance;
		public const int MaxStars = 5;
        /// <summary>
        /// Value given by SetPlayerStartingScore, both when a player becomes ready for stats during
        /// a game and when one joins while no game is running.
        /// </summary>
        private const int startingScore = 0;

        [Tooltip("The number of points that will be awarded for a successful humiliation.")]
        [SerializeField]
        private int humiliationBonus = 3;
        [Tooltip("The type of calculation used with the exposure")]
        [SerializeField]
        private ExposureScoreTypes exposureScoreCalculation = ExposureScoreTypes.AddWeapon;
        [Tooltip("The score modifiers used to multiply the score based on the exposure value")]
        [SerializeField]
        private List<RewardModifier> exposureModifiers = new List<RewardModifier>();
        [Tooltip("The score modifiers used to add to the score based on the exposure value")]
        [SerializeField]
        private List<RewardModifier> exposureAdditives = new List<RewardModifier>();
        /// <summary>
        /// Lazily filled cache behind AllKillBonuses.
        /// </summary>
        private KillBonus[] _allKillBonuses;
        private bool allowDoubleKO;
        private bool registeredClientMessageHandlers;
        private CCommand printScores;
        private CCommand setScore;
        private CCommand fakeWeaponUse;
        private CCommand printRFK;

        /// <summary>
        /// Current score per player network ID. On the server this is the authority for all
        /// players; on pure clients it is a mirror written only by ClientScoreChanged,
        /// RpcClearScores and RpcPlayerDisconnected.
        /// </summary>
        private Dictionary<uint, int> scores = new Dictionary<uint, int>(8);
        /// <summary>
        /// Ranked weapon sets per player, where index 0 is the best-paying rank. The server holds
        /// an entry for each player dealt a ranking; a pure client holds only what SetLocalRFK
        /// stores for its own player.
        /// </summary>
        private Dictionary<uint, List<WeaponSet>> playerRFKs = new Dictionary<uint, List<WeaponSet>>(8);
        #endregion

        #region properties
        public static RewardManager Instance { get { return instance; } }
        /// <summary>
        /// Bound by name to the double_KO debug toggle in Awake and OnDestroy, so the property name
        /// must stay in step with the string passed there.
        /// </summary>
        public bool AllowDoubleKO { get { return allowDoubleKO; } set { allowDoubleKO = value; } }
        public KillBonus[] AllKillBonuses
        {
            get
            {
                if (_allKillBonuses == null)
                {
                    _allKillBonuses = (KillBonus[])System.Enum.GetValues(typeof(KillBonus));
                    // Enum.GetValues returns the values sorted by unsigned magnitude, so the
                    // resize drops the numerically largest KillBonus member. The array is built
                    // once, and the same instance is handed to every caller, so edits a caller
                    // makes to it persist.
                    System.Array.Resize<KillBonus>(ref _allKillBonuses, _allKillBonuses.Length - 1);
                }

                return _allKillBonuses;
            }
        }

        internal ExposureScoreTypes ExposureScoreCalculation { get { return exposureScoreCalculation; } set { exposureScoreCalculation = value; } }
        #endregion

        #region monobehaviour methods

        private void Awake()
		{
			instance = this;
            // Only GameStart and ScorePanelReady are subscribed while idle; the in-game handlers
            // wait for OnGameStart to add them.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ScorePanelReady), OnScorePanelReady);

            DebugManager.Instance.RegisterToggle("double_KO", this, "AllowDoubleKO");
        }

        private void OnDestroy()
		{
            // Both the idle-phase and the game-phase handlers are unregistered whichever phase is
            // active, so destroying the object mid-game leaves no game handler pointing at it.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.UnregisterEvent<uint, List<WeaponSet>>(Events.GetEventIDString(EventID.RFKChanged), SetLocalRFK);

            if (printRFK != null)
                printRFK.Unregister();

            if (printScores != null)
                printScores.Unregister();

            if (setScore != null)
                setScore.Unregister();

            if (fakeWeaponUse != null)
                fakeWeaponUse.Unregister();

            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ScorePanelReady), OnScorePanelReady);
            EventHandler.UnregisterEvent<uint, uint>(Events.GetEventIDString(EventID.HumiliationResolved), OnHumiliationResolved);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), SetPlayerStartingScore);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
            DebugManager.Instance.RemoveToggle("double_KO", this, "AllowDoubleKO");

            // The network handler is removed only when OnStartClient registered it and the network
            // manager still exists.
            if (registeredClientMessageHandlers && UNetManager.Instance != null)
            {
                NetworkClient client = UNetManager.Instance.client;

                if (client != null)
                {
                    client.UnregisterHandler((short)NetworkMessageID.RewardManagerCommunication);
                    registeredClientMessageHandlers = false;
                }
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // The host skips the RFKChanged subscription because its server side already holds
            // every player's list in playerRFKs, and SetLocalRFK refuses to run on the host. The
            // score message handler below is registered on host and pure clients alike; on the
            // host, ClientScoreChanged returns at once.
            if (!NetworkServer.active)
            {
                if (debug)
                    DebugLog.Log(this, "RewardManager::OnStartClient - Registering for relevant events.");

                EventHandler.RegisterEvent<uint, List<WeaponSet>>(Events.GetEventIDString(EventID.RFKChanged), SetLocalRFK);
            }

            //  Networking
            NetworkClient client = UNetManager.Instance.client;

            if (client != null)
            {
                client.RegisterHandler((short)NetworkMessageID.RewardManagerCommunication, RecievedRewardManagerData);
                registeredClientMessageHandlers = true;
            }
        }

        /// <summary>
        /// Scores and rankings are wiped before any player is dealt new ones, so entries from a
        /// previous game cannot leak into the duplicate check below.
        /// </summary>
        [Server]
        private void OnGameStart()
        {
            if (debug)
                DebugLog.Log(this, string.Format("RewardManager::StartGame - starting new game with {0} players.", PlayerManager.Instance.ConnectedPlayerIDs.Count));

            ServerClearScores();
            playerRFKs.Clear();

            for (int index = 0; index < PlayerManager.Instance.ConnectedPlayerIDs.Count; ++index)
            {
                uint playerID = PlayerManager.Instance.ConnectedPlayerIDs[index];

                // Because scores was just cleared, a hit here can only mean the connected list
                // names the same ID twice. The repeat is skipped, since playerRFKs.Add would
                // otherwise throw on the existing key.
                if (scores.ContainsKey(playerID))
                {
                    Debug.LogErrorFormat("RewardManager::StartGame - availablePlayers list contains duplicate entries of id {0}.", playerID);
                    continue;
                }

                // Force adding player and null out the slot.
                ServerSetScore(playerID, 0);
                // ServerSetScore has already created the score entry and told clients 0. The
                // ranking must be stored before SendRFKUpdateToClient, which reads
                // playerRFKs[playerID] directly.
                playerRFKs.Add(playerID, GenerateRandomRFKList());
                SendRFKUpdateToClient(playerID);
            }

            // This handler swaps itself out for the game-phase handlers, so a second GameStart
            // before GameEnd is ignored, and only OnGameEnd re-arms it.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
            EventHandler.RegisterEvent<uint, uint>(Events.GetEventIDString(EventID.HumiliationResolved), OnHumiliationResolved);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), SetPlayerStartingScore);
        }

        private void Start()
        {
            //  Start the console commands
            InitialiseCCommands();
            // InitialiseCCommands reads NetworkServer.active and NetworkClient.active, so the
            // commands created depend on the role this process has when Start runs.
            Reparent();
        }

        private void InitialiseCCommands()
        {
            if (Debug.isDebugBuild)
            {
                string helpDescription;
                string usageDescription;

                // The help text follows the role. A host accepts an optional ID, a dedicated
                // server requires one, and a pure client takes none; CCPrintRFK enforces the same
                // rules.
                if (NetworkServer.active)
                {
                    if (NetworkClient.active)
                    {
                        helpDescription = "Prints the RFK table for the supplied player ID or local player if no ID supplied.";
                        usageDescription = "print_rfk 26 OR print_rfk";
                    }
                    else
                    {
                        helpDescription = "Prints the RFK table for the supplied player ID.";
                        usageDescription = "print_rfk 26";
                    }
                }
                else
                {
                    helpDescription = "Prints the RFK table for the local player.";
                    usageDescription = "print_rfk";
                }

                printRFK = new CCommand("print_rfk", helpDescription, usageDescription);
                printRFK.CommandExecuted += CCPrintRFK;

                // Score and ranking edits are offered only where the authoritative dictionaries
                // live.
                if (NetworkServer.active)
                {
                    setScore = new CCommand("set_score", "Sets the supplied player's current score.", "set_score PLAYER_ID SCORE e.g. set_score 115 20");
                    setScore.CommandExecuted += CCSetScore;

                    fakeWeaponUse = new CCommand("fake_weapon_use", "Fakes the use of a player's (or all player's) current weapon to send it to the bottom of their RFK", "fake_weapon_use or fake_weapon_use PLAYER_ID");
                    fakeWeaponUse.CommandExecuted += CCFakeWeaponUse;
                }
            }

            // print_scores is created on any server, outside the debug-build check that gates the
            // other commands.
            if (NetworkServer.active)
            {
                printScores = new CCommand("print_scores", "Print out each player's current score.");
                printScores.CommandExecuted += CCPrintScores;
            }
        }

        /// <summary>
        /// Moves this object to sit beside the GameManager under the same parent; without a
        /// GameManager it stays where it is.
        /// </summary>
        private void Reparent()
        {
            if (GameManager.Instance != null)
            {
                this.transform.parent = GameManager.Instance.transform.parent;
            }
        }

        /// <summary>
        /// Clears the server's scores and tells the local score panel to clear, then asks clients
        /// to do the same.
        /// </summary>
        [Server]
        private void ServerClearScores()
        {
            scores.Clear();

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ClearScorePanel));
            RpcClearScores();
        }

        /// <summary>
        /// Runs on every client. The host returns because ServerClearScores has already cleared its
        /// dictionary and panel.
        /// </summary>
        [ClientRpc]
        private void RpcClearScores()
        {
            if (NetworkServer.active)
            {
                // This RPC is for clients, ignore for host.
                return;
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ClearScorePanel));
            scores.Clear();
        }

        /// <summary>
        /// Mirrors OnGameStart's subscriptions: it drops every game-phase handler and re-arms
        /// GameStart. Scores and rankings are kept, so queries made after the game still see the
        /// final values until the next OnGameStart clears them.
        /// </summary>
        [Server]
        private void OnGameEnd()
        {
            // Clean Up on game end.
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
            EventHandler.UnregisterEvent<uint, uint>(Events.GetEventIDString(EventID.HumiliationResolved), OnHumiliationResolved);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToInitStats), SetPlayerStartingScore);

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        /// <summary>
        /// Handler for the direct message that PlayerConnected sends to a new client. It feeds the
        /// same path as RpcScoreChanged, so on the host it does nothing.
        /// </summary>
        private void RecievedRewardManagerData(NetworkMessage msg)
        {
            var message = msg.ReadMessage<NetworkRewardMessage>();
            ClientScoreChanged(message.playerID, message.score);
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that edits it changes the
        /// player's ranking; returns null when the player has no ranking yet.
        /// </summary>
        public List<WeaponSet> GetRFKForPlayer(uint playerID)
        {
            List<WeaponSet> outRFK;
            if (playerRFKs.TryGetValue(playerID, out outRFK))
            {
                return outRFK;
            }
            return null;
        }

        /// <summary>
        /// Gives the zero-based rank of the weapon's set in the player's list, or -1 when the type
        /// maps to no set or the player has no list.
        /// </summary>
        public int GetRankForWeapon(uint playerID, WeaponType weaponType)
        {
            WeaponSet weaponSet = WeaponManager.Instance.GetWeaponSet(weaponType);
            if (weaponSet != WeaponSet.None)
            {
                return GetRankForWeapon(playerID, weaponSet);
            }
            Debug.LogErrorFormat("RewardManager::GetRankForWeapon - Failed to get weapon set for {0}.", weaponType.ToString());
            return -1;
        }

        public int GetRankForWeapon(uint playerID, WeaponSet weaponSet)
        {
            List<WeaponSet> searchCache;
            if (playerRFKs.TryGetValue(playerID, out searchCache))
            {
                // IndexOf returns -1 when the set is absent, for example a category that was
                // disabled in the server config when the list was dealt.
                return searchCache.IndexOf(weaponSet);
            }
            Debug.LogErrorFormat("RewardManager::GetRankForWeapon - player {0} does not appear to have been given an RFK table.", playerID);
            return -1;
        }

        /// <summary>
        /// Replays ScoreChanged for each connected player that already has a score, so a panel
        /// created after scores were set still shows them. Players without an entry are skipped
        /// rather than shown as 0.
        /// </summary>
        private void OnScorePanelReady()
        {
            List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;

            for (int index = 0; index < connectedPlayerIDs.Count; ++index)
            {
                if (scores.ContainsKey(connectedPlayerIDs[index]))
                {
                    if (debug)
                        DebugLog.Log(this, string.Format("RewardManager::OnScorePanelReady - score present for player {0}.", connectedPlayerIDs[index]));
                    EventHandler.ExecuteEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), connectedPlayerIDs[index], scores[connectedPlayerIDs[index]]);
                }
            }
        }

        /// <summary>
        /// Gets the reward (number of stars) for the supplied weapon category. Valid for victims too.
        /// </summary>
        /// <param name="playerID">The player we want to get the score for.</param>
        /// <param name="weaponType">The weapon type we want to get the score for.</param>
        /// <returns>The reward (number of stars) or 0 if there was an error.</returns>
        public int GetRewardForWeapon(uint playerID, WeaponType weaponType)
        {
            // WeaponType.None returns 0 without logging; only a type that maps to no set is
            // logged.
            if (weaponType != WeaponType.None)
            {
                WeaponSet weaponSet = WeaponManager.Instance.GetWeaponSet(weaponType);
                if (weaponSet != WeaponSet.None)
                {
                    return GetRewardForWeapon(playerID, weaponSet);
                }
                Debug.LogErrorFormat("RewardManager::GetRewardForWeaponType - Failed to get weapon set for {0}.", weaponType.ToString());
            }
            return 0;
        }

        /// <summary>
        /// The reward depends only on where the set sits in the player's ranking: rank 0 pays
        /// weaponReward1st, rank 1 pays weaponReward2nd, and so on. For example, in [Shooting,
        /// Bludgeon, Slashing] Bludgeon sits at index 1 and pays weaponReward2nd. Every failure
        /// path logs and leaves score at 0.
        /// </summary>
        public int GetRewardForWeapon(uint playerID, WeaponSet weaponSet)
        {
            int score = 0;

            List<WeaponSet> searchCache;
            if (playerRFKs.TryGetValue(playerID, out searchCache))
            {
                int index = searchCache.IndexOf(weaponSet);

                if (index != -1)
                {
                    if (ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null)
                    {
                        // Generated lists hold at most five sets, one per config flag, so indices
                        // 0 to 4 cover them. A longer list stored through SetLocalRFK falls to the
                        // default case and pays 0.
                        switch (index)
                        {
                            case 0:
                                score = ServerConfigManager.Instance.CurrentServerConfig.weaponReward1st;
                                break;
                            case 1:
                                score = ServerConfigManager.Instance.CurrentServerConfig.weaponReward2nd;
                                break;
                            case 2:
                                score = ServerConfigManager.Instance.CurrentServerConfig.weaponReward3rd;
                                break;
                            case 3:
                                score = ServerConfigManager.Instance.CurrentServerConfig.weaponReward4th;
                                break;
                            case 4:
                                score = ServerConfigManager.Instance.CurrentServerConfig.weaponReward5th;
                                break;
                            default:
                                Debug.LogErrorFormat("RewardManager::GetRewardForWeaponCategory - {0} was at index {1} in player {2}'s RFK table. There should only be up to 5 slots.", weaponSet.ToString(), index, playerID);
                                break;
                        }
                    }
                    else
                    {
                        Debug.LogError("RewardManager::GetRewardForWeaponCategory - ServerConfigManager Instance is NULL!");
                    }
                }
                else
                {
                    Debug.LogErrorFormat("RewardManager::GetRewardForWeaponCategory - player {0} does not have an entry in their RFK table for {1}.", playerID, weaponSet.ToString());
                }
            }
            else
            {
                Debug.LogErrorFormat("RewardManager::GetRewardForWeaponCategory - player {0} does not appear to have been given an RFK table.", playerID);
            }

            return score;
        }

        /// <summary>
        /// Gets the score (number of stars) for the supplied bonus.
        /// </summary>
        public int GetRewardFor(BonusAction bonusType, uint playerID = 0)
        {
            // The hunter-kill bonus is read from the current server config with no null check, so
            // ServerConfigManager must be initialised before this runs. Any other action logs and
            // returns 0.
            switch (bonusType)
            {
                case BonusAction.HunterKill:
                    return ServerConfigManager.Instance.CurrentServerConfig.hunterKillBonus;
                case BonusAction.Humiliation:
                    return humiliationBonus;
                default:
                    Debug.LogErrorFormat("RewardManager::GetRewardFor - BonusAction {0} not handled!", bonusType.ToString());
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Gets the score (number of stars) for the supplied kill bonus.
        /// </summary>
        public int GetRewardForKillBonus(KillBonus bonusType)
        {
            // Maps a single KillBonus value. A combined flag value matches no case and returns 0,
            // so use GetTotalRewardForKillBonus for combinations.
            switch (bonusType)
            {
                case KillBonus.KillStreak:
                    return ServerConfigManager.Instance.CurrentServerConfig.killStreakBonus;
                case KillBonus.Hidden:
                    return ServerConfigManager.Instance.CurrentServerConfig.hiddenKillBonus;
                case KillBonus.Exposed:
                    return ServerConfigManager.Instance.CurrentServerConfig.exposedKillBonus;
                case KillBonus.Ability:
                    return ServerConfigManager.Instance.CurrentServerConfig.abilityKillBonus;
                default:
                    Debug.LogErrorFormat("RewardManager::GetRewardForKillBonus - bonusType {0} not handled!", bonusType.ToString());
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Gets the total possible score for the given kill bonus.
        /// </summary>
        public int GetTotalRewardForKillBonus(KillBonus bonusType)
        {
            // Treats bonusType as flags and adds the config value for each of the four flags that
            // is set. For example, KillStreak combined with Hidden returns killStreakBonus plus
            // hiddenKillBonus, and a value with none of those bits set returns 0.
            int score = 0;

            if ((bonusType & KillBonus.KillStreak) == KillBonus.KillStreak)
            {
                score += ServerConfigManager.Instance.CurrentServerConfig.killStreakBonus;
            }

            if ((bonusType & KillBonus.Hidden) == KillBonus.Hidden)
            {
                score += ServerConfigManager.Instance.CurrentServerConfig.hiddenKillBonus;
            }

            if ((bonusType & KillBonus.Exposed) == KillBonus.Exposed)
            {
                score += ServerConfigManager.Instance.CurrentServerConfig.exposedKillBonus;
            }

            if ((bonusType & KillBonus.Ability) == KillBonus.Ability)
            {
                score += ServerConfigManager.Instance.CurrentServerConfig.abilityKillBonus;
            }

            return score;
        }

        /// <summary>
        /// Gets the penalty for the supplied penalty type.
        /// </summary>
        public int GetPenaltyFor(PenaltyAction penaltyType)
        {
            // Callers negate the result before passing it to ServerIncrementScore, so a positive
            // value here subtracts points. A result of 0 makes that call return without touching
            // the score or sending anything.
            switch (penaltyType)
            {
                case PenaltyAction.InnocentKill:
                    return 0;
                case PenaltyAction.Arrest:
                    return 0;
                default:
                    Debug.LogErrorFormat("RewardManager::GetPenaltyFor - PenaltyAction {0} not handled!", penaltyType.ToString());
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Unknown IDs read as 0, which makes the aggregate helpers below count players without an
        /// entry as zero-score players.
        /// </summary>
        public int GetScoreForPlayer(uint playerID)
        {
            int playerStars;
            if (scores.TryGetValue(playerID, out playerStars))
            {
                return playerStars;
            }
            return 0;
        }

        internal List<int> GetScoreValues()
        {
            // Builds a fresh list, so callers can sort or edit it. Its order follows the
            // dictionary's enumeration and it carries no player IDs.
            List<int> returnList = new List<int>(scores.Count);
            returnList.AddRange(scores.Values);
            return returnList;
        }

        public uint GetPlayerWithHighestScore()
        {
            // Prefers the rank order kept by RankSorting, and an ID of 0 is taken as failure. The
            // fallback scan uses a strict greater-than, so on ties it keeps the first player met;
            // it returns 0 if scores is empty.
            uint playerID = RankSorting.GetPlayerByRank(0);

            if (playerID == 0)
            {
                int highestScoreSoFar = int.MinValue;
                Debug.LogWarning("RewardManager::GetPlayerWithHighestScore - Failed to find rank via RankSorting.");

                foreach (KeyValuePair<uint, int> score in scores)
                {
                    if (score.Value > highestScoreSoFar)
                    {
                        playerID = score.Key;
                        highestScoreSoFar = score.Value;
                    }
                }
            }

            return playerID;
        }

        public float GetAverageScore()
        {
            // Averages over connected players, not over scores entries; for example, scores of 3,
            // 0 and 6 give 3.0. With nobody connected it returns 0 instead of dividing by zero.
            float score = 0.0f;
            List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            if (connectedPlayerIDs.Count > 0)
            {
                for (int index = 0; index < connectedPlayerIDs.Count; ++index)
                {
                    score += (int)GetScoreForPlayer(connectedPlayerIDs[index]);
                }
                score /= connectedPlayerIDs.Count;
            }
            return score;
        }

        /// <summary>
        /// Takes the minimum over connected players, with missing entries counting as 0; returns 0
        /// when nobody is connected.
        /// </summary>
        public int GetMinimumScore()
        {
            List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            if (connectedPlayerIDs.Count > 0)
            {
                int score = int.MaxValue;
                for (int index = 0; index < connectedPlayerIDs.Count; ++index)
                {
                    int compScore = GetScoreForPlayer(connectedPlayerIDs[index]);
                    if (compScore < score)
                    {
                        score = compScore;
                    }
                }
                return score;
            }
            return 0;
        }

        /// <summary>
        /// Finds the smallest absolute gap between this player's score and any other connected
        /// player's. With 5 for this player and 2 and 9 for the others, the gaps are 3 and 4,
        /// giving 3. Fewer than two connected players returns 0.
        /// </summary>
        public int GetMinimumScoreDiff(uint playerID)
        {
            int score = GetScoreForPlayer(playerID);
            List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            if (connectedPlayerIDs.Count > 1)
            {
                int minDiff = int.MaxValue;
                for (int index = 0; index < connectedPlayerIDs.Count; ++index)
                {
                    if (connectedPlayerIDs[index] == playerID)
                        continue;
                    int compScore = GetScoreForPlayer(connectedPlayerIDs[index]);
                    int diff = Mathf.Abs(score - compScore);
                    if (diff < minDiff)
                    {
                        minDiff = diff;
                    }
                }
                return minDiff;
            }
            return 0;
        }

        /// <summary>
        /// Walks the players the same way as GetMinimumScoreDiff but keeps the largest gap; the 5,
        /// 2, 9 example gives 4.
        /// </summary>
        public int GetMaximumScoreDiff(uint playerID)
        {
            int score = GetScoreForPlayer(playerID);
            List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            if (connectedPlayerIDs.Count > 1)
            {
                int maxDiff = int.MinValue;
                for (int index = 0; index < connectedPlayerIDs.Count; ++index)
                {
                    if (connectedPlayerIDs[index] == playerID)
                        continue;
                    int compScore = GetScoreForPlayer(connectedPlayerIDs[index]);
                    int diff = Mathf.Abs(score - compScore);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                    }
                }
                return maxDiff;
            }
            return 0;
        }

        public int GetMaximumScore()
        {
            List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            if (connectedPlayerIDs.Count > 0)
            {
                // Starting at int.MinValue lets the first connected player's score, whatever it
                // is, become the running maximum.
                int score = int.MinValue;

                for (int index = 0; index < connectedPlayerIDs.Count; ++index)
                {
                    int compScore = GetScoreForPlayer(connectedPlayerIDs[index]);
                    if (compScore > score)
                    {
                        score = compScore;
                    }
                }
                return score;
            }
            return 0;
        }

        /// <summary>
        /// Pure-client receiver for RFKChanged. It accepts the local player's ID or 0, stores the
        /// list by reference in place of any earlier one, and raises LocalPlayerRFKChanged for
        /// listeners on this client.
        /// </summary>
        [Client]
        private void SetLocalRFK(uint playerID, List<WeaponSet> newRFK)
        {
            if (NetworkServer.active)
            {
                Debug.LogError("RewardManager::SetLocalRFK - Called on host! This should be a client-side ONLY function.");
                return;
            }
            if (playerID != 0 && playerID != PlayerManager.Instance.LocalPlayerID)
            {
                Debug.LogErrorFormat("RewardManager::SetLocalRFK - Called for non-local player ({0})! Local player is {1}.", playerID, PlayerManager.Instance.LocalPlayerID);
                return;
            }

            if (playerRFKs.ContainsKey(playerID))
            {
                playerRFKs[playerID] = newRFK;
            }
            else
            {
                playerRFKs.Add(playerID, newRFK);
            }

            if (debug)
            {
                DebugLog.Log(this, string.Format("This client ({0}) has a new local rfk: ", PlayerManager.Instance.LocalPlayerID));
                for (int i = 0; i < newRFK.Count; ++i)
                {
                    DebugLog.Log(this, string.Format("{0} - {1}", i + 1, newRFK[i].ToString()));
                }
            }

            EventHandler.ExecuteEvent<List<WeaponSet>>(Events.GetEventIDString(EventID.LocalPlayerRFKChanged), newRFK);
        }

        [Server]
        private void PlayerConnected(uint connectedID)
        {
            if (debug)
                DebugLog.Log(this, string.Format("RewardManager::PlayerConnected - Player {0} being added to Reward Manager.", connectedID));

            if (scores.ContainsKey(connectedID))
            {
                Debug.LogErrorFormat("RewardManager::OnPlayerConnected - Player {0} was already present in the scores dictionary? Duplicate?", connectedID);
                return;
            }

            // A player who joins while no game is running gets the starting score at once. During
            // a game the score is left to the PlayerReadyToInitStats event, which calls
            // SetPlayerStartingScore.
            if (GameManager.Instance == null || !GameManager.Instance.IsGameRunning())
            {
                SetPlayerStartingScore(connectedID);
            }

            // A fresh ranking is dealt even mid-game, then announced so the new client can receive
            // it.
            playerRFKs.Add(connectedID, GenerateRandomRFKList());
            SendRFKUpdateToClient(connectedID);

            XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(connectedID);

            if (xPlayer != null && xPlayer.HasValidConnectionToClient)
            {
                // Only manually send the scores to the client if we do not run the
                // GameStatsManager. Otherwise we have to wait for it to update first
                // as all the clients reset their scores.
                // This is less efficient network wise but more predictable locally.

                List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
                GameStatsManager gsm = GameStatsManager.Instance;

                for (int index = 0; index < connectedPlayerIDs.Count; ++index)
                {
                    // When a GameStatsManager exists, players it holds no stats for are left out
                    // of the sync.
                    if (gsm != null && !gsm.HasStatsForPlayerID(connectedPlayerIDs[index]))
                        continue;

                    if (connectedPlayerIDs[index] != connectedID)
                    {
                        // No need to send the score to the player we are currently sync'ing.
                        NetworkRewardMessage message = new NetworkRewardMessage();
                        message.playerID = connectedPlayerIDs[index];
                        // A player without a score entry is sent with score left at its default of
                        // 0.
                        if (scores.ContainsKey(connectedPlayerIDs[index]))
                            message.score = scores[connectedPlayerIDs[index]];

                        if (debug)
                        {
                            Debug.LogFormat("GameStatsManager::PlayerConnected - Send Reward Message, {0}, {1}", connectedID, message.score);
                        }

                        // The message goes only to the new client's connection, since everyone
                        // else already has these scores from earlier RPCs.
                        NetworkServer.SendToClient(xPlayer.connectionToClient.connectionId, (short)NetworkMessageID.RewardManagerCommunication, message);
                    }
                }
            }
        }

        [Server]
        private void SetPlayerStartingScore(uint playerID)
        {
            ServerSetScore(playerID, startingScore);
        }

        [Server]
        private void PlayerDisconnected(uint disconnectedID)
        {
            if (debug)
                DebugLog.Log(this, string.Format("RewardManager::PlayerConnected - Player {0} being removed from Reward Manager.", disconnectedID));

            playerRFKs.Remove(disconnectedID);
            ServerPlayerDisconnected(disconnectedID);
        }

        [Server]
        private void SendRFKUpdateToClient(uint playerID)
        {
            if (debug)
                DebugLog.Log(this, string.Format("RewardManager::SendRFKUpdateToClient - sending RFK updated events to player {0}.", playerID));

            // The player's list must already be in playerRFKs, or this indexer throws.
            EventHandler.ExecuteEvent<uint, List<WeaponSet>>(Events.GetEventIDString(EventID.RFKChanged), playerID, playerRFKs[playerID]);

            // The host's own player also needs LocalPlayerRFKChanged raised here, because the host
            // never subscribes SetLocalRFK.
            if (NetworkClient.active && playerID == PlayerManager.Instance.LocalPlayerID)
            {
                // Don't forget about the host.
                EventHandler.ExecuteEvent<List<WeaponSet>>(Events.GetEventIDString(EventID.LocalPlayerRFKChanged), playerRFKs[playerID]);
            }
        }

        [Server]
        private List<WeaponSet> GenerateRandomRFKList()
        {
            // One set is added per category enabled in the server config, in a fixed order, and
            // the list is then shuffled in place. With every category disabled the list is empty,
            // and each reward lookup for that player logs and pays 0.
            List<WeaponSet> outRFK = new List<WeaponSet>(6);
            ServerConfig serverConfig = ServerConfigManager.Instance.CurrentServerConfig;
            if (serverConfig.Bludgeon)
            {
                outRFK.Add(WeaponSet.Bludgeon);
            }
            if (serverConfig.Slashing)
            {
                outRFK.Add(WeaponSet.Slashing);
            }
            if (serverConfig.Piercing)
            {
                outRFK.Add(WeaponSet.Stabbing);
            }
            if (serverConfig.Shooting)
            {
                outRFK.Add(WeaponSet.Shooting);
            }
            if (serverConfig.Fistycuffs)
            {
                outRFK.Add(WeaponSet.Fistycuffs);
            }

            outRFK.Shuffle();
            return outRFK;
        }

        [Server]
        private void OnPlayerArrested(uint playerID)
        {
            // Subtracts the arrest penalty; see GetPenaltyFor for what a zero penalty does.
            ServerIncrementScore(playerID, -GetPenaltyFor(PenaltyAction.Arrest));
        }

        [Server]
        private void OnKillResolved(KillData killData)
        {
            // Routes each kill type to its handler; death-trigger kills change neither score nor
            // ranking.
            switch (killData.killType)
            {
                case KillType.KILL_QUARRY:
                    HandleQuarryKill(killData);
                    break;
                case KillType.KILL_HUNTER:
                    HandleHunterKill(killData);
                    break;
                case KillType.KILL_INNOCENT:
                    HandleInnocentKill(killData);
                    break;
                case KillType.KILL_SUICIDE:
                    HandleSuicide(killData);
                    break;
                case KillType.KILL_SELFDEFENSE:
                    HandleSelfDefense(killData);
                    break;
                case KillType.KILL_DEATH_TRIGGER:
                    break;
                default:
                    Debug.LogErrorFormat("RewardManager::OnKillResolved - KillType {0} is not yet being handled!", killData.killType.ToString());
                    break;
            }
        }

        [Server]
        private void OnStunResolved(KillData killData)
        {
            // Only hunter stuns score, and they are paid exactly like a hunter kill; any other
            // type is logged.
            switch (killData.killType)
            {
                case KillType.KILL_HUNTER:
                    HandleHunterKill(killData);
                    break;
                default:
                    Debug.LogErrorFormat("RewardManager::OnStunResolved - KillType {0} is not yet being handled!", killData.killType.ToString());
                    break;
            }
        }

        /// <summary>
        /// Handles the reward logic for a quarry kill bonus.
        /// </summary>
        [Server]
        private void HandleQuarryKill(KillData killData)
        {
            WeaponSet killWeapon = WeaponManager.Instance.GetWeaponSet(killData.weaponType);
            if (!killData.arrested)
            {
                // The reward is read before HandleUsedWeapon reorders the list, so the kill pays
                // at the rank the weapon held before this use.
                int score = GetRewardForWeapon(killData.killerID, killWeapon);
                // Combines the rank reward with the kill's exposure modifier and bonus flags; see
                // GetTotalScore for a worked value.
                int awardedScore = Instance.GetTotalScore(score, killData.exposureMod, killData.killBonus);

                if (debug)
                    DebugLog.Log(this, string.Format("Player {0} is being awarded {1} stars for a quarry kill with a {2} ({3}).", killData.killerID, awardedScore, killData.weaponType.ToString(), killWeapon.ToString()));

                ServerIncrementScore(killData.killerID, awardedScore);
            }
            else
            {
                if (debug)
                    DebugLog.Log(this, string.Format("Quarry Kill - Player {0} was not awarded any points because they were arrested", killData.killerID));
            }

            // This runs for arrested killers too, so the weapon still drops to the bottom even
            // though no points were given.
            HandleUsedWeapon(killData.killerID, killWeapon);
        }

        [Server]
        private void HandleHunterKill(KillData killData)
        {
            // Pays a flat bonus whatever the weapon, and unlike a quarry kill leaves the ranking
            // untouched.
            if (!killData.arrested)
            {
                int awardedScore = GetRewardFor(BonusAction.HunterKill);
                ServerIncrementScore(killData.killerID, awardedScore);
            }
            else
            {
                if (debug)
                    DebugLog.Log(this, string.Format("Hunter Kill - Player {0} was not awarded any points because they were arrested", killData.killerID));
            }
        }

        [Server]
        private void OnHumiliationResolved(uint playerID, uint victimID)
        {
            // The bonus is broadcast in the kill message and then added to the score. If the
            // player object cannot be found, only the message is skipped and the score is still
            // awarded.
            int bonus = GetRewardFor(BonusAction.Humiliation);

            //  Produce a message for this kill event
            XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(playerID);

            if (xPlayer != null)
            {
                MessageNetworkManager.NetworkMsgManagerKillMessage message = new MessageNetworkManager.NetworkMsgManagerKillMessage();

                //  Basic message type
                message.messageType = NetworkMessageType.Humiliate;

                //  Other values
                message.baseKillValue = bonus;
                message.bonus = KillBonus.None;
                message.killType = KillType.NONE;
                message.killer = playerID;
                message.victim = victimID;

                XHumiliate xHumil = xPlayer.GetComponent<XHumiliate>();

                if (xHumil != null)
                {
                    // Without an XHumiliate component, hunterNearby keeps its default value.
                    message.hunterNearby = xHumil.HunterNearby;
                }

                PlayerManager.Instance.SafeSendToAll((short)FavourNetworkMsgType.Kill, message);
            }

            ServerIncrementScore(playerID, bonus);
        }

        [Server]
        private void HandleSuicide(KillData killData)
        {
            // Logs the deceased ID and changes no score or ranking.
            Debug.LogErrorFormat("RewardManager::HandleSuicide - suicides should not be possible? Something has gone wrong. deceasedID = {0}.", killData.deceasedID);
        }

        [Server]
        private void HandleSelfDefense(KillData killData)
        {
            // A self-defense kill changes no score or ranking.
            if (debug)
                Debug.Log("RewardManager::HandleSelfDefense - Self-defense kill, no points awarded.");
        }

        /// <summary>
        /// This is only really here because a innocent kill will have some penalties due to the item lock breaking.
        /// </summary>
        [Server]
        private void HandleInnocentKill(KillData killData)
        {
            ServerIncrementScore(killData.killerID, -GetPenaltyFor(PenaltyAction.InnocentKill));
        }

        /// <summary>
        /// It's just easier to handle the RFK logic here.
        /// </summary>
        [Server]
        private void HandleUsedWeapon(uint playerID, WeaponSet category)
        {
            List<WeaponSet> playerRFK;
            if (playerRFKs.TryGetValue(playerID, out playerRFK))
            {
                int index = playerRFK.IndexOf(category);
                if (index != -1)
                {
                    if (index == playerRFK.Count - 1)
                    {
                        // Already at the end, don't change order or update client.
                        return;
                    }

                    // Removal comes before the append so the set appears exactly once in the list.
                    playerRFK.RemoveAt(index);
                    playerRFK.Add(category);

                    playerRFKs[playerID] = playerRFK;

                    SendRFKUpdateToClient(playerID);
                }
                else
                {
                    Debug.LogErrorFormat("RewardManager::HandleUsedWeapon - player {0} does not have an entry in their RFK table for {1}.", playerID, category.ToString());
                }
            }
            else
            {
                Debug.LogErrorFormat("RewardManager::HandleUsedWeapon - player {0} does not appear to have been given an RFK table.", playerID);
            }
        }

        [Server]
        private void ServerSetScore(uint playerID, int score)
        {
            // Overwrites without clamping, unlike ServerIncrementScore, and creates the entry for
            // an unknown ID, which OnGameStart relies on. The local event and the client RPC both
            // carry the new value.
            if (scores.ContainsKey(playerID)) scores[playerID] = score;
            else scores.Add(playerID, score);

            if (debug) 
                DebugLog.Log(this, string.Format("RewardManager::ServerSetScore - player {0}'s score is now {1}.", playerID, scores[playerID]));

            EventHandler.ExecuteEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), playerID, score);

            RpcScoreChanged(playerID, score);
        }

        [Server]
        private void ServerIncrementScore(uint playerID, int change)
        {
            // A zero change returns before any event or RPC, so listeners hear nothing for it.
            if (change == 0) // do nothing
                return;
            // An unknown player starts from the change itself. The total is then clamped at zero,
            // so a score of 2 with a change of -5 ends at 0.
            if (scores.ContainsKey(playerID)) scores[playerID] += change;
            else scores.Add(playerID, change);

            if (scores[playerID] < 0)
                scores[playerID] = 0;

            if (debug) 
                DebugLog.Log(this, string.Format("RewardManager::SeverIncrementScore - player {0}'s score is now {1}.", playerID, scores[playerID]));

            EventHandler.ExecuteEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), playerID, scores[playerID]);

            RpcScoreChanged(playerID, scores[playerID]);
        }

        [ClientRpc]
        private void RpcScoreChanged(uint playerID, int score)
        {
            // Clients share one path with the join-time message from PlayerConnected.
            ClientScoreChanged(playerID, score);
        }

        [Client]
        private void ClientScoreChanged(uint playerID, int score)
        {
            // The dictionary write below is skipped too, because ServerSetScore and
            // ServerIncrementScore have already updated the host's copy.
            if (NetworkServer.active)
            {
                // This is a client-only RPC - host will execute event locally.
                return;
            }
            if (scores.ContainsKey(playerID)) scores[playerID] = score;
            else scores.Add(playerID, score);

            if (debug) 
                DebugLog.Log(this, string.Format("RewardManager::RpcScoreChanged - player {0}'s score is now {1}.", playerID, scores[playerID]));

            EventHandler.ExecuteEvent<uint, int>(Events.GetEventIDString(EventID.ScoreChanged), playerID, score);
        }

        [Server]
        private void ServerPlayerDisconnected(uint playerID)
        {
            // Drops the score and tells the local panel to remove that row, then tells clients to
            // do the same.
            scores.Remove(playerID);

            EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.ScoreRemoved), playerID);

            RpcPlayerDisconnected(playerID);
        }

        [ClientRpc]
        private void RpcPlayerDisconnected(uint playerID)
        {
            if (NetworkServer.active)
            {
                // This RPC is for clients only - host will execute locally.
                return;
            }
            scores.Remove(playerID);
            EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.ScoreRemoved), playerID);
        }

        private bool CCPrintRFK(string[] args)
        {
            // These checks enforce the role rules set up in InitialiseCCommands: at most one
            // argument, an ID required on a dedicated server, none allowed on a pure client, and
            // optional on the host.
            if (args.Length > 1)
            {
                UConsole.LogErr("print_rfk expects no more than one argument.");
                return false;
            }

            if (NetworkServer.active && !NetworkClient.active) // Called on dedicated server.
            {
                if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
                {
                    UConsole.LogErr("print_rfk requires a player ID when used on dedicated servers.");
                    return false;
                }
            }

            if (!NetworkServer.active && NetworkClient.active) // Called on client.
            {
                if (args.Length == 1 && !string.IsNullOrEmpty(args[0]))
                {
                    UConsole.LogErr("print_rfk cannot be used with a player ID when used on clients.");
                    return false;
                }
            }

            // Get the player
            uint playerID;
            // An empty first argument counts as no argument, which means the local player.
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                playerID = PlayerManager.Instance.LocalPlayerID;
            }
            else
            {
                if (!uint.TryParse(args[0], out playerID))
                {
                    UConsole.LogErr(args[0] + " is not a valid player ID.");
                    return false;
                }
            }

            List<WeaponSet> playerRFK;
            // Before a game starts, or for an ID without a ranking, there is nothing to print.
            if (!playerRFKs.TryGetValue(playerID, out playerRFK))
            {
                UConsole.LogErr(playerID + " is not a valid player ID or game has not yet started - no RFK present for this ID.");
                return false;
            }

            // success log the RFK for the player.
            for (int i = 0; i < playerRFK.Count; ++i)
            {
                // Ranks print from 1, each with the stars GetRewardForWeapon would pay at that
                // rank.
                UConsole.Log(string.Format("{0} - {1} - Stars: {2}", i + 1, playerRFK[i].ToString(), GetRewardForWeapon(playerID, playerRFK[i])));
            }
            return true;
        }

        private bool CCPrintScores(string[] args)
        {
            // success log scores
            string output = string.Empty;
            // Each score goes to the in-game console, and the whole list is also written as one
            // Unity log entry.
            foreach (KeyValuePair<uint, int> score in scores)
            {
                string line = string.Format("Player {0}'s score is {1}.", score.Key, score.Value);
                UConsole.Log(line);
                output += line + "\n";
            }
            Debug.Log(output);
            return true;
        }

        /// <summary>
        /// Requires an existing player ID and a non-negative integer. The value goes through
        /// ServerSetScore, so clients and the score panel update as they would for any other
        /// change.
        /// </summary>
        private bool CCSetScore(string[] args)
        {
            // validate arg count
            if (args.Length != 2)
            {
                UConsole.LogWarn("set_score expects exactly 2 arguments.");
                return false;
            }

            // validate player exists
            uint playerID;
            if (!uint.TryParse(args[0], out playerID))
            {
                UConsole.LogWarn("First argument must be a player ID.");
                return false;
            }
            XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(playerID);
            if (xPlayer == null)
            {
                UConsole.LogWarn("No player with ID " + playerID);
                return false;
            }

            int score;
            if (!int.TryParse(args[1], out score))
            {
                UConsole.LogWarn("Second argument must be a valid score.");
                return false;
            }

            // validate score
            if (score < 0)
            {
                UConsole.LogWarn("Second argument must be a valid score.");
                return false;
            }

            // success log player's score and set it.
            UConsole.Log(string.Format("Player {0}'s score set to {1}.", playerID, score));
            ServerSetScore(playerID, score);

            return true;
        }

        private bool CCFakeWeaponUse(string[] args)
        {
            List<uint> playersToLose = null;
            // With no argument the command applies to every connected player. An argument that is
            // not a valid ID leaves the list empty, and the command then fails.
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                playersToLose = PlayerManager.Instance.ConnectedPlayerIDs;
            }
            else
            {
                playersToLose = new List<uint>(1);
                uint playerID;
                if (uint.TryParse(args[0], out playerID))
                    playersToLose.Add(playerID);
            }

            if (playersToLose == null || playersToLose.Count == 0)
            {
                return false;
            }

            foreach (uint playerID in playersToLose)
            {
                XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(playerID);
                    
                // Unity's object truth test also rejects players whose objects have been
                // destroyed.
                if (xPlayer)
                {
                    PlayerWeapons xPlayerWeapons = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerWeapons>(xPlayer.gameObject);
                    if (xPlayerWeapons && xPlayerWeapons.CurrentWeaponSet != WeaponSet.None)
                    {
                        // Moves the player's current set to the bottom as if they had just killed
                        // with it, sending the RFK update unless it was already last.
                        HandleUsedWeapon(playerID, xPlayerWeapons.CurrentWeaponSet);   
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Computes the weapon reward after the exposure modifier, then adds the summed kill
        /// bonuses. In AddWeapon mode, a weaponScore of 3, a modifier of 2 and a Hidden bonus give
        /// 5 plus hiddenKillBonus.
        /// </summary>
        internal int GetTotalScore(int weaponScore, float exposureMofidier, KillBonus bonuses)
        {
            int score = 0;

            score = GetWeaponExposureScore(weaponScore, exposureMofidier);

            if (bonuses != KillBonus.None)
            {
                score += GetTotalRewardForKillBonus(bonuses);
            }

            return score;
        }

        internal int GetWeaponExposureScore(int weaponScore, float exposureMofidier)
        {
            // MultiplyWeapon floors the product, so 3 × 1.5 = 4.5 gives 4. AddWeapon truncates the
            // modifier toward zero before adding, so 3 + 2.7 gives 5 and 3 + (-1.5) gives 2. Any
            // other mode returns the weapon score unchanged.
            int score = weaponScore;

            switch (exposureScoreCalculation)
            {
                case ExposureScoreTypes.MultiplyWeapon:
                    score = Mathf.FloorToInt(weaponScore * exposureMofidier);
                    break;

                case ExposureScoreTypes.AddWeapon:
                    score = weaponScore + (int)exposureMofidier;
                    break;

                default:
                    break;
            }

            return score;
        }

        internal float GetModifierForExposureValue(float exposureVal)
        {
            // Turns a raw exposure value into the modifier for the current mode by looking it up
            // in the matching band list.
            switch (exposureScoreCalculation)
            {
                case ExposureScoreTypes.MultiplyWeapon:
                    return GetMultiplierForExposureValue(exposureVal);

                case ExposureScoreTypes.AddWeapon:
                    return GetAdditiveForExposureValue(exposureVal);

                default:
                    DebugLog.LogError(this, string.Format("Unhandled Exposure Score Calculation {0}", exposureScoreCalculation));
                    break;
            }

            return 0.0f;
        }

        internal float GetDefaultExposureModifier()
        {
            // Returns the identity for the current mode: 1 leaves a product unchanged and 0 leaves
            // a sum unchanged, so passing it to GetWeaponExposureScore returns the plain weapon
            // score. None also gets 0, which that method ignores.
            if (exposureScoreCalculation == ExposureScoreTypes.MultiplyWeapon)
            {
                return 1.0f;
            }

            return 0.0f;
        }

        internal float GetMultiplierForExposureValue(float exposureVal)
        {
            RewardModifier multiplier = GetModifierForValue(exposureVal, exposureModifiers);

            if (multiplier != null)
            {
                return multiplier.ModifierValue;
            }

            // An exposure value outside every band multiplies by 1.
            return 1f;
        }

        internal float GetAdditiveForExposureValue(float exposureVal)
        {
            RewardModifier adder = GetModifierForValue(exposureVal, exposureAdditives);

            if (adder != null)
            {
                return adder.ModifierValue;
            }

            // An exposure value outside every band adds 0.
            return 0f;
        }

        internal RewardModifier GetModifierForValue(float compareVal, List<RewardModifier> rewardModifiers)
        {
            // A linear scan returns the first band where MinCompareVal <= value < MaxCompareVal.
            // With bands [0, 0.5) and [0.5, 1), a value of 0.5 matches the second band, while 1.0
            // matches neither and returns null.
            for (int i = 0; i < rewardModifiers.Count; i++)
            {
                RewardModifier modifier = rewardModifiers[i];

                if (compareVal >= modifier.MinCompareVal && compareVal < modifier.MaxCompareVal)
                {
                    return modifier;
                }
            }

            return null;
        }

        public int GetTotalScoreForMessage(NetworkMessageType messageType, params object[] values)
        {
            // Recomputes the points a kill message stands for, reading values by position: index 2
            // is the base kill value, 3 the KillBonus and 10 the exposure modifier. Each must be
            // boxed as exactly int, KillBonus and float, or the unboxing cast throws, and the
            // array needs at least eleven entries.
            if (messageType == NetworkMessageType.QuarryKill ||
                messageType == NetworkMessageType.KilledByHunter ||
                messageType == NetworkMessageType.BeenCounteredByHunter)
            {
                if (values == null)
                {
                    DebugLog.LogError(this, "RewardManager::GetTotalScoreForMessage no values passed for kill message");
                    return 0;
                }
                
                int baseKillVal = (int)values[2];
                KillBonus bonus = (KillBonus)values[3];
                float exposureMod = (float)values[10];
                int totalScore = Instance.GetTotalScore(baseKillVal, exposureMod, bonus);

                return totalScore;
            }
            else if (messageType == NetworkMessageType.HunterKill ||
                    messageType == NetworkMessageType.KilledByQuarry ||
                    messageType == NetworkMessageType.BeenCounteredByQuarry)
            {
                // Hunter-side and countered messages pay the flat hunter-kill bonus, whatever
                // their weapon or exposure.
                return Instance.GetRewardFor(BonusAction.HunterKill);   
            }
            else if (messageType == NetworkMessageType.Humiliate)
            {
                return Instance.GetRewardFor(BonusAction.Humiliation);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Wire form of one player's score for the join-time sync. The int score is cast to uint
        /// for packed encoding and cast back on read; in C#'s default unchecked context the cast
        /// keeps the bits, so the value read equals the value written.
        /// </summary>
        public class NetworkRewardMessage : MessageBase
        {
            public uint playerID;
            public int score;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WritePackedUInt32(playerID);
                writer.WritePackedUInt32((uint) score);
            }

            public override void Deserialize(NetworkReader reader)
            {
                playerID = reader.ReadPackedUInt32();
                score = (int) reader.ReadPackedUInt32();
            }
        }
        #endregion

    }
}

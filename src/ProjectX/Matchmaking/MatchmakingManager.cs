/*
 * Finds and joins a multiplayer game by scoring discovered servers with a fuzzy rule set, and
 * hosts a new game when a public search finds nothing. A search sets the name filter, password and
 * fuzzy variable sets, starts a timeout, and tells the ServerList to gather Steam and LAN servers.
 * Each ServerListUpdated call schedules a short delayed pass that sorts servers by
 * MatchCompatibility and takes the first one that passes every filter. Joining either goes
 * straight to ConnectToServer or first asks the server to reserve slots for the Steam lobby, with
 * a connection timeout running meanwhile. The three coroutine fields double as state flags: a
 * non-null field means that stage is running, and several methods check them before they start or
 * stop work.
 */
using SELDELOR.AI.FuzzyLogic;
using SELDELOR.SteamLobby;
using SELDELOR.SteamNet;
using SELDELOR.UI;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Networking;
using ProjectX.Ratings;
using ProjectX.UI;
using ServerConfigList;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.Matchmaking
{
    /// <summary>
    /// Lives for the whole session as a singleton. It also registers with DebugManager as
    /// "match_debug".
    /// </summary>
    public class MatchmakingManager : Singleton<MatchmakingManager> , DebugManager.IDebugBasic
    {
        internal const string EMPTY_LAN_PASSWORD = "ThisIsAMbGLANGame";

        /// <summary>
        /// Variable-set names given to ServerSortSet.ChangeVariableSet. Public searches use one and
        /// name/password searches use the other.
        /// </summary>
        internal const string PUBLIC_SEARCH_SET = "Public";
        internal const string PRIVATE_SEARCH_SET = "Private";

        /// <summary>
        /// Output-set names given to ServerSortSet.ChangeOutputSet. Public searches use "Rank" and
        /// private searches use "Default".
        /// </summary>
        internal const string RANK_OUTPUT_SET = "Rank";
        internal const string DEFAULT_OUTPUT_SET = "Default";

        /// <summary>
        /// RankDif value used when the server reports a rating but the local player's rating is
        /// still unknown. It is far larger than any real rating gap, so such servers score as a
        /// poor rank match.
        /// </summary>
        internal const float RATING_NOT_FOUND_DIFF = 100000000;
        /// <summary>
        /// Floor for the deviation that shapes the RankDif membership functions. Remote settings
        /// can replace this value through minRankDeviation.
        /// </summary>
        internal const float RATING_MIN_DEV = 100;

        [SerializeField]
        private bool debug  = false;

        /// <summary>
        /// When true, non-LAN servers are asked to reserve slots before the client connects.
        /// </summary>
        private bool useReservation;

        private FuzzyRuleSet serverSortSet;

        /// <summary>
        /// Collects the discovered servers. A search clears its old data before gathering starts
        /// again.
        /// </summary>
        private ServerList serverList = new ServerList();

        /// <summary>
        /// Last Steam/LAN choice, reused by RestartSearch. Forced to false when there is no team
        /// lobby.
        /// </summary>
        private bool searchSteam = true;
        /// <summary>
        /// Delay in seconds between a list update and the join attempt, so that a burst of updates
        /// is handled in one pass.
        /// </summary>
        private const float LIST_UPDATED_STALL = 0.25f;
        /// <summary>
        /// Seconds a failed server stays excluded from matching.
        /// </summary>
        private const float FAILED_CONNECTION_EXPIRY = 60f;
        private List<ServerDetails> failedToConnect = new List<ServerDetails>();

        /// <summary>
        /// All three values are in seconds: search length before giving up, wait for a reservation
        /// reply, and how long each loading-screen message is shown.
        /// </summary>
        private float serverSearchTimeOut = 10f;
        private float serverConnectTimeOut = 20f;
        private float loadingScreenWait = 4f;

        /// <summary>
        /// connectingServer is the server being reserved or joined. connectServerWhenReady is a
        /// server kept for ConnectToPendingServer.
        /// </summary>
        private ServerDetails connectingServer;
        private ServerDetails connectServerWhenReady;

        /// <summary>
        /// A non-null value means that coroutine is running. The fields are cleared when the
        /// coroutine is stopped or finishes.
        /// </summary>
        private IEnumerator searchTimeOutCoroutine;
        private IEnumerator connectTimeOutCoroutine;
        private IEnumerator serverListUpdatedCoroutine;
        private bool searchLan;
        /// <summary>
        /// True for public searches, so a search that times out hosts a new game instead of
        /// reporting failure.
        /// </summary>
        private bool createServerIfNoMatch;
        /// <summary>
        /// True if Quickplay games server names need to match the default to be valid 
        /// </summary>
        [Tooltip("True if Quickplay games server names need to match the default to be valid ")]
        [SerializeField]
        private bool quickplayNameMatch;

        /// <summary>
        /// A server is only joined when its MatchCompatibility is strictly greater than this value.
        /// With the default of 2, a score of exactly 2 is rejected.
        /// </summary>
        [SerializeField]
        private float minMatchCompatibility = 2f;

        /// <summary>
        /// Local player's season data, kept so it can be re-read when the active season arrives
        /// later.
        /// </summary>
        private PlayerSeasonData localPlayerRatingData;
        /// <summary>
        /// Both start at -1, meaning unknown. Negative values are treated as missing by the rank
        /// scoring and the deviation clamp.
        /// </summary>
        private float rating = -1f;
        private float deviation = -1f;
        private float minRankDeviation = RATING_MIN_DEV;

        public ServerList CompleteServerList { get { return serverList; } }
        public float ServerSearchTimeOut { get { return serverSearchTimeOut; } set { serverSearchTimeOut = value; } }

        internal ServerDetails ConnectingServer
        {
            get { return connectingServer; }
            // Only a real change is logged and stored, so setting the same server twice logs
            // nothing.
            set
            {
                if (connectingServer != value)
                {
                    if (debug)
                    {
                        if (value != null)
                        {
                            DebugLog.Log(this, string.Format("connectingServer changed to:{0}:{1}:{2}", value.serverName, value.serverIP, value.serverPort));
                        }
                        else
                        {
                            DebugLog.Log(this, "connectingServer changed to null");
                        }
                    }
                    connectingServer = value;
                }
            }
        }

        public FuzzyRuleSet ServerSortSet
        {
            get
            {
                // Looks up the FuzzyRuleSet on this GameObject the first time it is needed. The
                // lookup repeats while none is found.
                if(serverSortSet == null)
                {
                    serverSortSet = this.gameObject.GetComponent<FuzzyRuleSet>();
                }
                return serverSortSet;
            }
        }

        public bool DebugEnabled
        {
            get { return debug; }
            set { debug = value; }
        }
        
        public bool FuzzyDebug
        {
            get { return FuzzyRuleSet.DebugEnabled; }
            set { FuzzyRuleSet.DebugEnabled = value; }
        }

        public bool FuzzyRuleDebug
        {
            get { return FuzzyRule.DebugEnabled; }
            set { FuzzyRule.DebugEnabled = value; }
        }

        public bool UseReservation
        {
            get { return useReservation; }
            set { useReservation = value; }
        }

        public bool DebugReservation
        {
            get { return SteamReservationMessage.messageDebug; }
            set { SteamReservationMessage.messageDebug = value; }
        }

        public ServerDetails ConnectServerWhenReady
        {
            get { return connectServerWhenReady; }
            set { connectServerWhenReady = value; }
        }

        public bool QuickplayNameMatch { get { return quickplayNameMatch; } }

        /// <summary>
        /// Subscribes to rating events before anything can request data, and registers the debug
        /// toggles under their command names.
        /// </summary>
        protected void Awake()
        {
            // Keeps the manager, and the searches and coroutines it runs, alive across scene
            // loads.
            DontDestroyOnLoad(this);
            EventHandler.RegisterEvent<ulong, PlayerSeasonData>(Events.GetEventIDString(EventID.PlayerSeasonDataFetched), OnPlayerSeasonDataFetched);
            EventHandler.RegisterEvent<int>(Events.GetEventIDString(EventID.ActiveSeasonFetched), OnActiveSeasonFetched);

            SetUpRemoteSettings();

            DebugManager.Instance.RegisterDebugger("match_debug", this);
            // These toggles refer to the FuzzyDebug and FuzzyRuleDebug properties by string name,
            // not by a compiled reference.
            DebugManager.Instance.RegisterToggle("fuzzy_debug", this, "FuzzyDebug");
            DebugManager.Instance.RegisterToggle("fuzzy_rule_debug", this, "FuzzyRuleDebug");
        }
        
        /// <summary>
        /// Requests the local player's season data. The result comes back through
        /// OnPlayerSeasonDataFetched rather than as a return value.
        /// </summary>
        private void Start()
        {
            if(SteamManager.Initialized && PlayerRatingManager.Instance != null)
            {
                PlayerRatingManager.Instance.LoadPlayerSeasonDataAsync(SteamUser.GetSteamID().m_SteamID);
            }
        }

        void SetUpRemoteSettings()
        {
            RemoteSettings.Updated += HandleRemoteUpdate;
        }

        /// <summary>
        /// Runs on each RemoteSettings update. It falls back to RATING_MIN_DEV when the key is
        /// absent.
        /// </summary>
        void HandleRemoteUpdate()
        {
            minRankDeviation = RemoteSettings.GetFloat("MinRankDeviation", RATING_MIN_DEV);
        }

        /// <summary>
        /// Unregisters the same handlers registered in Awake, so the event system holds no stale
        /// delegates after destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            EventHandler.UnregisterEvent<ulong, PlayerSeasonData>(Events.GetEventIDString(EventID.PlayerSeasonDataFetched), OnPlayerSeasonDataFetched);
            EventHandler.UnregisterEvent<int>(Events.GetEventIDString(EventID.ActiveSeasonFetched), OnActiveSeasonFetched);
            base.OnDestroy();
        }

        /// <summary>
        /// The season and the player data can arrive in either order, so the stored data is
        /// re-applied once the season is known.
        /// </summary>
        private void OnActiveSeasonFetched(int season)
        {
            if(FuzzyDebug)
            {
                Debug.LogFormat("MatchmakingManager::OnActiveSeasonFetched - Currently active season is {0}", season);
            }
            UpdateRatingFromSeasonData(localPlayerRatingData);
        }

        /// <summary>
        /// Season data for other players is ignored. Only the local Steam ID updates the
        /// matchmaking rating.
        /// </summary>
        private void OnPlayerSeasonDataFetched(ulong arg1, PlayerSeasonData arg2)
        {
            if (SteamUser.GetSteamID().m_SteamID == arg1)
            {
                localPlayerRatingData = arg2;
                UpdateRatingFromSeasonData(localPlayerRatingData);
            }
        }

        /// <summary>
        /// Copies the current season's rating and deviation into the fields used for scoring. If
        /// the data or the season is missing, the old values stay in place.
        /// </summary>
        private void UpdateRatingFromSeasonData(PlayerSeasonData ratingData)
        {
            if(PlayerRatingManager.Instance == null)
            {
                Debug.LogError("MatchmakingManager::UpdateRatingFromSeasonData - Failed to update rating as PlayerRatingManager is null!");
                return;
            }

            int currentSeason = PlayerRatingManager.Instance.ActiveSeason;
            if (ratingData == null || currentSeason < 0)
            {
                return;
            }

            // Adds an empty entry for a season the player has no record of yet, which changes the
            // passed data object.
            if(!ratingData.Seasons.HasSeasonData(currentSeason))
            {
                ratingData.Seasons.AddNewSeasonData(currentSeason);
            }

            SeasonData currentSeasonData = ratingData.Seasons.GetSeasonData(currentSeason);

            // The new values only affect the RankDif membership functions at the next search,
            // through UpdateVariableForDeviation.
            rating = currentSeasonData.Rating;
            deviation = currentSeasonData.RatingDeviation;
        }

        #region searching
        /// <summary>
        /// Public quickplay: clears the name filter and password, scores servers by rank, searches
        /// both Steam and LAN, and hosts a game on timeout.
        /// </summary>
        public void StartLookingForPublicGames()
        {
            UNetManager.Instance.NameFilter = string.Empty;
            UNetManager.Instance.SetPassword(string.Empty);
            XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.Searching);
            createServerIfNoMatch = true;
            ServerSortSet.ChangeVariableSet(PUBLIC_SEARCH_SET);
            ServerSortSet.ChangeOutputSet(RANK_OUTPUT_SET);
            UpdateVariableForDeviation(ServerSortSet);
            StartLookingForMatches(true, true);
        }

        /// <summary>
        /// Starts a new search with the previous Steam/LAN choice, then runs an immediate join
        /// attempt on whatever is already listed. StartLookingForMatches clears
        /// connectTimeOutCoroutine, which lets that ServerListUpdated call get past its guard.
        /// </summary>
        void RestartSearch()
        {
            StartLookingForMatches(searchSteam, searchLan);
            ServerListUpdated();
        }

        /// <summary>
        /// Common start for every search. It resets any pending connection and timeout, starts a
        /// fresh search timeout, clears old server data, then starts gathering.
        /// </summary>
        void StartLookingForMatches(bool useSteam, bool useLan)
        {
            if (DebugEnabled)
            {
                DebugLog.Log(this, string.Format("StartLookingForMatches - Steam: {0}, Lan: {1}", useSteam, useLan));
            }

            searchSteam = useSteam;
            searchLan = useLan;
            ConnectingServer = null;

            if (connectTimeOutCoroutine != null)
            {
                StopCoroutine(connectTimeOutCoroutine);
                connectTimeOutCoroutine = null;
            }

            if (searchTimeOutCoroutine != null)
            {
                StopCoroutine(searchTimeOutCoroutine);
                searchTimeOutCoroutine = null;
            }

            // Without a team lobby, Steam search is skipped even when the caller asked for it.
            if (SteamManager.LobbyManager == null || SteamManager.LobbyManager.TeamLobby == null)
            {
                searchSteam = false;
            }

            if (DebugEnabled)
            {
                DebugLog.Log(this, "StartLookingForMatches - Starting Time Out ...");
            }

            searchTimeOutCoroutine = SearchTimedOut(serverSearchTimeOut);
            StartCoroutine(searchTimeOutCoroutine);

            if (DebugEnabled)
            {
                DebugLog.Log(this, "StartLookingForMatches - Clearing Old Data ...");
            }
            serverList.ClearOldData();

            if (DebugEnabled)
            {
                DebugLog.Log(this, "StartLookingForMatches - Starting to Get Servers ...");
            }


            serverList.StartGettingServers(searchSteam, searchLan);
        }

        /// <summary>
        /// Private search by server name and password. It reports failure on timeout instead of
        /// creating a server. LAN is always searched, and Steam only when searchOnline is true.
        /// </summary>
        public void StartLookingForMatches(string serverName, string serverPassword, bool searchOnline = true)
        {
            UNetManager.Instance.NameFilter = serverName;
            UNetManager.Instance.SetPassword(serverPassword);
            createServerIfNoMatch = false;
            XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.Searching);
            ServerSortSet.ChangeVariableSet(PRIVATE_SEARCH_SET);
            ServerSortSet.ChangeOutputSet(DEFAULT_OUTPUT_SET);
            UpdateVariableForDeviation(ServerSortSet);
            StartLookingForMatches(searchOnline, true);
        }

        /// <summary>
        /// After the timeout, gathering stops and the search either hosts or reports failure, each
        /// after showing its loading message for loadingScreenWait seconds.
        /// </summary>
        IEnumerator SearchTimedOut(float searchTimeOut)
        {
            yield return new WaitForSeconds(searchTimeOut);
            if (DebugEnabled)
            {
                Debug.LogFormat("SearchTimedOut");
            }
            StopSearchingForServers();

            // searchTimeOutCoroutine is still set during this wait, so SearchIsRunning keeps
            // returning true until CreateAServer clears it.
            if (createServerIfNoMatch)
            {
                XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.CreatingGame);
                yield return new WaitForSeconds(loadingScreenWait);
                if (DebugEnabled)
                {
                    Debug.LogFormat("SearchTimedOut - No Match, Creating New Server ...");
                }
                CreateAServer();
            }
            else
            {
                XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.FailedToFind);
                yield return new WaitForSeconds(loadingScreenWait);

                XUILoadingScreenManager.Instance.EndUILoadingScreen(true);
                // Cleared only after the failure message has been shown.
                searchTimeOutCoroutine = null;

                if (DebugEnabled)
                {
                    Debug.LogFormat("SearchTimedOut - No Match, Failed to Find a Server to Join");
                }
            }
        }

        /// <summary>
        /// Cancels any scheduled join attempt as well as the list gathering.
        /// </summary>
        void StopSearchingForServers()
        {
            if (serverListUpdatedCoroutine != null)
            {
                StopCoroutine(serverListUpdatedCoroutine);
                serverListUpdatedCoroutine = null;
            }

            serverList.StopGettingServers();

        }

        /// <summary>
        /// Sends GiveUpReservations to the server being reserved, with the lobby ID and member
        /// count, and can mark that server as failed. Nothing happens when no server is being
        /// connected.
        /// </summary>
        void CancelPendingConnection(bool addServerToFailList)
        {
            if (ConnectingServer != null)
            {
                //Send NetworkMessageToServer to cancel reservation
                SteamLobbyData lobby = SteamManager.LobbyManager.TeamLobby;
                SteamReservationMessage reservationRequest = new SteamReservationMessage(lobby.LobbyID.m_SteamID, lobby.MemberCount(), 
                        SteamReservationMessage.MessageTypes.GiveUpReservations);
                XSteamNetworkManager.SendMessage(connectingServer.serverID, reservationRequest);

                if (addServerToFailList)
                {
                    ServerFailed(connectingServer);
                }
                ConnectingServer = null;
            }
        }

        #endregion
        /// <summary>
        /// Stops whichever stages are active. A pending connection is cancelled without marking its
        /// server as failed.
        /// </summary>
        internal void CancelCurrentSearches()
        {
            if (searchTimeOutCoroutine != null)
            {
                StopSearchingForServers();
                StopCoroutine(searchTimeOutCoroutine);
                searchTimeOutCoroutine = null;
            }

            if (connectTimeOutCoroutine != null)
            {
                CancelPendingConnection(false);
                StopCoroutine(connectTimeOutCoroutine);
                connectTimeOutCoroutine = null;
            }

        }

        /// <summary>
        /// True while either the search timeout or the connection timeout is pending.
        /// </summary>
        internal bool SearchIsRunning()
        {
            if (searchTimeOutCoroutine != null || connectTimeOutCoroutine != null)
            {
                return true;
            }
            return false;
        }

        #region Server Creation

        /// <summary>
        /// Hosts a listen server from the default config with a random level and the default port.
        /// StartServer is raised through the event system rather than called directly.
        /// </summary>
        void CreateAServer()
        {
            ServerConfig serverSettings = ServerConfigManager.Instance.DefaultConfig;
            // The default config object becomes the current config and is then changed in place.
            ServerConfigManager.Instance.CurrentServerConfig = serverSettings;

            serverSettings.map = serverSettings.GetRandomLevel();
            serverSettings.serverPort = ServerConfigManager.Instance.DefaultServerPort;

            if (DebugEnabled)
            {
                Debug.LogFormat("Matchmaking::CreateAServer - Map: {0}, Port: {1}", serverSettings.map, serverSettings.serverPort);
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StartServer), ServerType.Listen);

            searchTimeOutCoroutine = null;
        }

        #endregion
        #region Connect To Server Handling

        /// <summary>
        /// Fires when no reservation reply arrives in time. The server is marked as failed so the
        /// restarted search skips it for FAILED_CONNECTION_EXPIRY seconds.
        /// </summary>
        IEnumerator ServerConnectionTimedOut(float timeOut)
        {
            yield return new WaitForSeconds(timeOut);
            if (DebugEnabled)
            {
                DebugLog.Log(this, "ServerConnectionTimedOut");
            }
            //Send Message to Server to cancel slot reservation
            CancelPendingConnection(true);

            XUILoadingScreenManager.Instance.EndUILoadingScreen(true);

            RestartSearch();

        }

        #endregion
        #region Handling CallBacks

        /// <summary>
        /// Reply to a reservation request. Stopping the timeout first keeps it from also cancelling
        /// and restarting the search.
        /// </summary>
        internal void ServerConnectionReserved(bool slotReserved)
        {
            //Stop Timeout Couroutine
            if (connectTimeOutCoroutine != null)
            {
                StopCoroutine(connectTimeOutCoroutine);
                connectTimeOutCoroutine = null;
            }

            if (DebugEnabled)
            {
                DebugLog.Log(this, "ServerConnectionReserved");
            }

            // Connects only if the slot was granted and a target is still set. Otherwise the
            // target is marked failed and the search starts again.
            if (slotReserved && connectingServer != null)
            {
                ConnectToServer(connectingServer);
            }
            else
            {
                ServerFailed(connectingServer);
                RestartSearch();
            }
        }

        /// <summary>
        /// Records when the server failed, so ServerInFailedList can expire the entry. Null is
        /// ignored.
        /// </summary>
        void ServerFailed(ServerDetails failedServer)
        {
            if (failedServer != null)
            {
                failedServer.lastConnectionAttempt = DateTime.UtcNow;
                failedToConnect.Add(failedServer);
            }
        }

        /// <summary>
        /// Matches on ipAddress and serverName together. Entries older than
        /// FAILED_CONNECTION_EXPIRY are pruned while scanning: an entry from 61 seconds ago is
        /// removed, while one from 30 seconds ago still blocks the server.
        /// </summary>
        bool ServerInFailedList(ServerDetails checkServer)
        {
            DateTime checkTime = DateTime.UtcNow - TimeSpan.FromSeconds(FAILED_CONNECTION_EXPIRY);
            // Walks backwards so removing an entry does not shift the entries still to be checked.
            for (int i = failedToConnect.Count - 1; i >= 0; i--)
            {
                ServerDetails possibleFail = failedToConnect[i];
                if (possibleFail.lastConnectionAttempt < checkTime)
                {
                    failedToConnect.Remove(possibleFail);
                }
                else if (possibleFail.ipAddress == checkServer.ipAddress && possibleFail.serverName == checkServer.serverName)
                {
                    return true;
                }
            }
            return false;
        }

        internal void ServerListUpdated()
        {
            if (DebugEnabled)
            {
                DebugLog.Log(this, "ServerListUpdated enter");
            }

            // Only one join attempt is scheduled at a time, and none while a reservation is
            // pending. Updates in between are covered by the attempt that is already scheduled.
            if (serverListUpdatedCoroutine == null && connectTimeOutCoroutine == null)
            {
                serverListUpdatedCoroutine = AttemptJoinServerAfterListUpdate(LIST_UPDATED_STALL);
                StartCoroutine(serverListUpdatedCoroutine);
            }
        }

        /// <summary>
        /// Takes a snapshot of the combined list, sorts it best-first and picks the first server
        /// that is not recently failed, not full, whose password matches, and whose score clears
        /// minMatchCompatibility.
        /// </summary>
        private IEnumerator AttemptJoinServerAfterListUpdate(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (DebugEnabled)
            {
                DebugLog.Log(this, "AttemptJoinServerAfterListUpdate");
            }

            List<ServerDetails> combinedServerList = serverList.CombinedServerList.Values.ToList();

            SortServerList(combinedServerList);
            ServerDetails possibleServer = null;
            // A non-empty password is passed through SSTCryptographer.Encrypt with the UNetManager
            // XORKey so it can be compared with each server's stored password.
            string currentPassword = UNetManager.Instance.GetPassword();
            if(currentPassword != null && !string.IsNullOrEmpty(currentPassword))
            {
                currentPassword = SSTCryptographer.Encrypt(currentPassword, UNetManager.Instance.XORKey, true);
            }

            for (int i = 0; i < combinedServerList.Count && possibleServer == null; i++)
            {
                ServerDetails compareServer = combinedServerList[i];

                if (ServerInFailedList(compareServer))
                {
                    continue;
                }

                // Skips servers where the human count has reached the player limit.
                if(compareServer.numberOfHumans >= compareServer.numberOfPlayers)
                {
                    continue;
                }

                string serverPass = compareServer.serverPassword;

                //this replaces empty spaces with colons
                if (serverPass != null && !string.IsNullOrEmpty(serverPass))
                {
                    serverPass = serverPass.Replace(' ', ':');
                }

                // When both passwords are null or empty this comparison fails unless both sides
                // hold the same value. An empty search password only matches servers whose
                // password is also empty, and null only matches null.
                if(currentPassword == serverPass)
                {
                    if(compareServer.MatchCompatibility > minMatchCompatibility)
                    {
                        possibleServer = compareServer;
                    }
                    else if(DebugEnabled)
                    {
                        Debug.LogFormat("MatchmakingManager::AttemptJoinServerAfterListUpdate - Current Server {0}:{1} - Match Compat too Low - MatchCompatibility: {2}, MinMC: {3}", 
                            compareServer.serverName, 
                            compareServer.serverIP, 
                            compareServer.MatchCompatibility, 
                            minMatchCompatibility);
                    }
                }
            }

            // A match ends the search stage. Either a reservation stage with its own timeout
            // begins, or the client connects directly.
            if (possibleServer != null)
            {
                if (searchTimeOutCoroutine != null)
                {
                    StopCoroutine(searchTimeOutCoroutine);
                    searchTimeOutCoroutine = null;
                }

                serverList.StopGettingServers();

                if (DebugEnabled)
                {
                    Debug.LogFormat("MatchmakingManager::AttemptJoinServerAfterListUpdate {0}:{1} MatchCompatibility: {2}", possibleServer.serverName, possibleServer.serverIP, possibleServer.MatchCompatibility);
                }

                // LAN servers, and all servers when reservations are off, skip the reservation
                // round trip.
                if (possibleServer.typeOfServer != ServerType.Lan && useReservation)
                {
                    ConnectingServer = possibleServer;

                    //Start Timeout countdown
                    if (connectTimeOutCoroutine != null)
                    {
                        StopCoroutine(connectTimeOutCoroutine);
                        connectTimeOutCoroutine = null;
                    }

                    connectTimeOutCoroutine = ServerConnectionTimedOut(serverConnectTimeOut);
                    StartCoroutine(connectTimeOutCoroutine);

                    //Send NetworkMessageToServer to reserver slot
                    SteamLobbyData lobby = SteamManager.LobbyManager.TeamLobby;
                    SteamReservationMessage reservationRequest = new SteamReservationMessage(lobby.LobbyID.m_SteamID, lobby.MemberCount(), 
                        SteamReservationMessage.MessageTypes.RequestReservation);
                    XSteamNetworkManager.SendMessage(possibleServer.serverID, reservationRequest);
                }
                else
                {
                    ConnectToServer(possibleServer);
                }
                
            }
            else
            {
                // With no match, the internet list is refreshed. Later list updates trigger
                // another attempt until the search timeout fires.
                RefreshInternetServerList();
            }
            // Cleared last, so a ServerListUpdated call during this pass cannot schedule a second
            // one.
            serverListUpdatedCoroutine = null;
        }

        /// <summary>
        /// Marks the server as the connection target, advertises and records the join, configures
        /// UNetManager, then raises StartClient with the server type.
        /// </summary>
        internal void ConnectToServer(ServerDetails connectServer)
        {
            if (DebugEnabled)
            {
                DebugLog.Log(this, "ConnectToServer");
            }
            ConnectingServer = connectServer;
            connectServer.HostChanging = false;
            connectServer.AdvertiseGame(); //Advertise to steam we are glad to have you
            connectServer.ServerJoined();

            SetUpUNetManagerForServer(connectServer);

            //Signal to everyone that we are Joining
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StartClient), connectServer.typeOfServer);
        }

        internal void SetUpUNetManagerForServer(ServerDetails connectServer)
        {
            if (DebugEnabled)
            {
                DebugLog.Log(this, string.Format("SetUpUNetManagerForServer - Name: {0}, IP: {1}, Port: {2}, Type: {3}, Level: {4}", 
                    connectServer.serverName, connectServer.serverIP, connectServer.serverPort, connectServer.typeOfServer, connectServer.level));
            }
            
            // Configuration is applied only while no client exists. When a client already exists,
            // address, port, game type and level are left unchanged.
            if (UNetManager.Instance != null && UNetManager.Instance.client == null)
            {
                UNetManager.Instance.networkAddress = connectServer.serverIP;
                UNetManager.Instance.networkPort = connectServer.serverPort;
                // Server types other than the three listed leave GameType unchanged.
                switch (connectServer.typeOfServer)
                {
                    case ServerType.Lan:
                        UNetManager.Instance.GameType = CreatedGameType.LanClient;
                        break;
                    case ServerType.Dedicated:
                        UNetManager.Instance.GameType = CreatedGameType.DedicatedClient;
                        break;
                    case ServerType.Listen:
                        UNetManager.Instance.GameType = CreatedGameType.ListenClient;
                        break;
                }

                // UNetManager sets level for server when it starts, client now does it here
                if (DebugEnabled)
                {
                    DebugLog.Log(this, string.Format("SetUpUNetManagerForServer setting Next Level {0} for server {1}", connectServer.level, connectServer.ToString()));
                }
                LevelManager.Instance.SetNextLevel(connectServer.level, true);
            }
        }

        internal void RefreshInternetServerList()
        {
            serverList.UpdateInternetServers(ServerType.All);
        }

        #endregion
        #region Server Sorting

        /// <summary>
        /// Scores unscored servers and orders the list by MatchCompatibility, highest first.
        /// </summary>
        private void SortServerList(List<ServerDetails> serverList)
        {

            if (DebugEnabled)
            {
                Debug.Log("MatchmakingManager::SortServerList");
            }
            // List.Sort never calls the comparer for a single item, so that item is scored here.
            // Otherwise it would keep a negative score and fail the minMatchCompatibility check.
            if (serverList.Count == 1)
            {
                ServerDetails possibleServer = serverList[0];
                if (possibleServer.MatchCompatibility < 0f)
                {
                    SetSortDataForServer(possibleServer, ServerSortSet);
                }
            }
            else
            {
                serverList.Sort(CompareServers);
            }
        }

        /// <summary>
        /// Loads each fuzzy input the rule set defines from the server details, evaluates the set
        /// and stores the result as MatchCompatibility. Inputs the rule set lacks are skipped.
        /// </summary>
        private void SetSortDataForServer(ServerDetails x, FuzzyRuleSet sortSet)
        {
            if (FuzzyDebug)
            {
                Debug.LogFormat("MatchmakingManager::SetSortDataForServer {0}:{1}", x.serverName, x.serverIP);
            }

            if (FuzzyDebug)
            {
                Debug.LogFormat("MatchmakingManager::SetSortDataForServer Ping:{0}", x.lastPing);
            }

            FuzzyVariable var = sortSet.GetVariableForName("Ping");
            
            if (var != null)
            {
                // A negative ping is scored as 9000, so unmeasured servers count as very slow.
                if(x.lastPing < 0f)
                {
                    var.SetValue( 9000f);
                }
                else
                {
                    var.SetValue( x.lastPing);
                }
            }

            if (FuzzyDebug)
            {
                Debug.LogFormat("MatchmakingManager::SetSortDataForServer Players:{0}", x.numberOfHumans);
            }

            var = sortSet.GetVariableForName("Players");
            if (var != null)
            {
                var.SetValue( x.numberOfHumans);
            }

            if (FuzzyDebug)
            {
                Debug.LogFormat("MatchmakingManager::SetSortDataForServer Friends:{0}", x.numberOfFriends);
            }

            var = sortSet.GetVariableForName("Friends");
            if (var != null)
            {
                var.SetValue( x.numberOfFriends);
            }

            var = sortSet.GetVariableForName("ServerType");
            if (var != null)
            {
                // Dedicated servers score 1 and all other types score 0.
                if (x.typeOfServer == ServerType.Dedicated)
                {
                    if (FuzzyDebug)
                    {
                        Debug.LogFormat("MatchmakingManager::SetSortDataForServer ServerType:{0}", 1);
                    }
                    var.SetValue( 1);
                }
                else
                {
                    if (FuzzyDebug)
                    {
                        Debug.LogFormat("MatchmakingManager::SetSortDataForServer ServerType:{0}", 0);
                    }
                    var.SetValue( 0);
                }
            }

            var = sortSet.GetVariableForName("GameStatus");
            if (var != null)
            {
                int stat = x.inGame ? 1 : 0;
                if (FuzzyDebug)
                {
                    Debug.LogFormat("MatchmakingManager::SetSortDataForServer inGame:{0}", stat);
                }
                var.SetValue(stat);
            }

            // Rank gap: a local rating of 1500 against a server rating of 1620 gives 120. An
            // unrated server gives 0, and a rated server with an unknown local rating gives
            // RATING_NOT_FOUND_DIFF.
            var = sortSet.GetVariableForName("RankDif");
            if (var != null)
            {
                float ratingDif = 0;
                if (x.rating >= 0)
                {
                    if (rating >= 0)
                    {
                        ratingDif = Mathf.Abs(rating - x.rating);
                    }
                    else
                    {
                        ratingDif = RATING_NOT_FOUND_DIFF;
                    }
                }
                
                if (FuzzyDebug)
                {
                    Debug.LogFormat("MatchmakingManager::SetSortDataForServer server Rating {0} current Rating: {2} rating diff : {1}", 
                        x.rating,
                        ratingDif,
                        rating);
                }

                var.SetValue(ratingDif);
            }


            float result = sortSet.GetResult();

            if (FuzzyDebug)
            {
                Debug.LogFormat("MatchmakingManager::SetSortDataForServer {0}:{1} result : {2}", x.serverName, x.serverIP, result);
            }

            x.MatchCompatibility = result;
        }

        /// <summary>
        /// Scales the RankDif membership functions to the player's deviation, clamped to at least
        /// minRankDeviation. A deviation of 60 with the default floor becomes 100, giving Great
        /// {0,100}, Good {0,100,200} and Bad {100,200}.
        /// </summary>
        private void UpdateVariableForDeviation(FuzzyRuleSet sortSet)
        {
            FuzzyVariable var = sortSet.GetVariableForName("RankDif");
            if (var != null)
            {
                // deviation is -1 until season data arrives, so the floor is used until then.
                float useDeviation = deviation;

                if(useDeviation < minRankDeviation)
                {
                    useDeviation = minRankDeviation;
                }

                var.AdjustMembershipFunction("Great", new float[] {0f, useDeviation});
                var.AdjustMembershipFunction("Good", new float[] {0f, useDeviation, useDeviation*2});
                var.AdjustMembershipFunction("Bad", new float[] {useDeviation, useDeviation*2});
            }
        }

        /// <summary>
        /// Comparer for List.Sort. It scores either server on first use, since a negative score
        /// means not yet scored, and negates the result so higher compatibility comes first.
        /// </summary>
        private int CompareServers(ServerDetails x, ServerDetails y)
        {
            if (x.MatchCompatibility < 0f)
            {
                SetSortDataForServer(x, ServerSortSet);
            }

            if (y.MatchCompatibility < 0f)
            {
                SetSortDataForServer(y, ServerSortSet);
            }

            return -1 * x.MatchCompatibility.CompareTo(y.MatchCompatibility);
        }

        #endregion

        /// <summary>
        /// Shows the creation-failure message for loadingScreenWait seconds, then closes the
        /// loading screen.
        /// </summary>
        public void FailedToCreateGame()
        {
            StartCoroutine(FailedToCreateGameCR());
        }

        IEnumerator FailedToCreateGameCR()
        {
            XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.FailedToCreate);
            yield return new WaitForSeconds(loadingScreenWait);

            XUILoadingScreenManager.Instance.EndUILoadingScreen(true);
        }
        #region External Static

        /// <summary>
        /// Static passthrough so callers can stop advertising without an instance.
        /// </summary>
        internal static void StopAdvertisingGame()
        {
            SteamServerDetails.StopAdvertisingGame();
        }

        /// <summary>
        /// returns true if and ongoing search timed out and caused our client to connect to the server we are hosting, returns false if 
        /// the search timedout but no earlier serer was found
        /// </summary>
        /// <returns></returns>
        internal bool ConnectToPendingServer()
        {
            // Acts on the stored server once, then clears it. A server flagged
            // StartServerWhenReady raises StartServer instead of being joined.
            ServerDetails serverDetails = ConnectServerWhenReady;
            if (serverDetails != null)
            {
                if (serverDetails.StartServerWhenReady)
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StartServer), serverDetails.typeOfServer);
                }
                else
                {
                    ConnectToServer(serverDetails);
                }
                ConnectServerWhenReady = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from Total and, when quickplay name matching is off, XOR toggles the NameSame
        /// bits. The rule that is returned then differs from Total only by those bits.
        /// </summary>
        internal global::ServerConfigList.ServerConfig.ConfigCompareTypes GetQuickPlayRule()
        {
            ServerConfig.ConfigCompareTypes checkTypes = ServerConfig.ConfigCompareTypes.Total;

            if(!quickplayNameMatch)
            {
                checkTypes ^= ServerConfig.ConfigCompareTypes.NameSame;
            }
            return checkTypes;
        }

        #endregion
    }
}

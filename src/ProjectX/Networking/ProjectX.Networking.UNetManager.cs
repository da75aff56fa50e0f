/*
 * Extends Unity's UNet NetworkManager to host or join arcade, listen, dedicated, LAN and relay
 * games. CreateGame or JoinServer chooses the role, and StartGame launches it. On the server, each
 * new connection is held as a WaitingConnection until two things have arrived: its client details,
 * which ClientDetailsReceived checks against lobby reservations and capacity, and its add-player
 * request. The player is then spawned after a short delay, or queued until
 * SetGameReadyForPlayersToConnect(true). Player and mode changes flow into UpdateBroadcastData,
 * which rebuilds the LAN discovery string and flags Steam server data for refresh. ShutDownNetwork
 * is the shared teardown used by errors, disconnects, kicks, quitting and destruction, and it
 * returns early once the network is inactive.
 */
namespace ProjectX.Networking
{
	using SELDELOR.UI;
	using SELDELOR.Utils;
	using Open.Nat;
	using ProjectX.Console;
	using ProjectX.CoreGameLoop;
	using ProjectX.EventSystem;
	using ProjectX.Hints;
	using ProjectX.Interactions;
	using ProjectX.Levels;
	using ProjectX.Matchmaking;
	using ProjectX.Player;
	using ProjectX.Ragdoll;
	using ProjectX.UI;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Net;
	using System.Text.RegularExpressions;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Networking;
	using UnityEngine.Networking.Match;
	using UnityEngine.Networking.Types;
	using UnityEngine.SceneManagement;
	using UnityEngine.UI;
	using EventHandler = Opsive.ThirdPersonController.EventHandler;
	using UISceneManager = SELDELOR.UI.SceneManagement.UISceneManager;
	using VersionNumber = BrareBex.Utils.VersionNumber;

	/// <summary>
	/// NetworkManager class that all Multiplayer Networked projects can use.
	/// </summary>
	public class UNetManager : NetworkManager
	{
		#region Constants
		private static float statsUpdateTime = 1f;		// Update stats once per second.
		private const float SPAWN_DELAY = 1.0f;         // used for delays between connections joining so there are no blocking of resources
		#endregion

		#region Member Variables
		/// <summary>
		/// Cached singleton reference, filled lazily by the Instance getter on first request.
		/// </summary>
		protected static UNetManager instance = null;

		public bool debug = false;                  // Used in the editor to debug behaviours easily
		public bool debugPacketStats = false;
		public bool debugOutputStats = false;
		public bool debugDrawStats = false;
		public GameObject playerNetInfo = null;

		/// <summary>
		/// Raised only while CleanupGameSingletons runs, so the Instance getter does not search the
		/// scene while other singletons are terminating.
		/// </summary>
		public static bool gameIsQuitting = false;
		/// <summary>
		/// Set in OnApplicationQuit; from then on Instance returns null, so late callers get null
		/// instead of a scene search.
		/// </summary>
		public static bool applicationIsQuitting = false;
		/// <summary>
		/// Set only at the end of ShutDownNetwork for dedicated servers. While true,
		/// ShutDownNetwork returns early and ReloadOfflineSceneIfNetworkInactive treats the network
		/// as down. Nothing in this class sets it back to false.
		/// </summary>
		public static bool hasShutdownNetwork = false;

		public NetDiscovery netDiscovery = null;
		/// <summary>
		/// Handle of the time-sync loop on a pure client, kept so OnClientConnect can stop the
		/// previous loop before starting a new one.
		/// </summary>
		private Coroutine ServerInfoRequestCoroutine = null;

		[Tooltip("Nat Helper to allow ports to be forwarded")]
		[SerializeField]
		private NATTraversal.NATHelper natHelper = null;

		/// <summary>
		/// Added to Network.time by SyncedNetTime. It is written through NetTimeOffset and reset to
		/// 0 when the server starts or the client sync loop ends.
		/// </summary>
		private double netTimeOffset = 0;

		/// <summary>
		/// -1 means no rating. SetServerRating stores a rounded average here and ShutDownNetwork
		/// resets it to -1; the value travels in the LAN broadcast string.
		/// </summary>
		private int averageServerRating = -1;

		/// <summary>
		/// True from a successful command-line connect until FinishLoading runs; Init resets it.
		/// </summary>
		private bool _isLoadingDirect = false;

		// Internet check at launch
		private bool hadInternetConnectionAtLaunch = false;

		#region Kick Properties
		/// <summary>
		/// Recorded by ClientKickSelf before shutting down, so the reason survives teardown and can
		/// be read back; ResetLastKickReason clears both values.
		/// </summary>
		private KickReason lastKickReason = KickReason.NONE;
		private int lastKickBanMinutes = 0;
		#endregion // Kick Properties

		public int gameModeOverride = 0;
		public ulong customSteamID = 0;

		#region Stats Properties
		//Text for displaying server logs.
		float statsCurrentTime = 0;
		/// <summary>
		/// Incremented by UpdateStats each time a one-second interval elapses while continuous
		/// updates are off.
		/// </summary>
		int statsCurrentStep = 0;
		public TextMeshProUGUI netPacketsSendRateStatsText = null;
		public TextMeshProUGUI netPacketsReceiveRateStatsText = null;
		public TextMeshProUGUI netLostPacketsStatsText = null;
		public TextMeshProUGUI netMessagesStatsText = null;
		public GameObject netStatsObj = null;
		/// <summary>
		/// Drives the visibility of the four packet-stat text objects and the stats panel in
		/// UpdateStats.
		/// </summary>
		private bool showStats = false;
		private bool outputStats = false;
		/// <summary>
		/// Set by UpdateBroadcastData after it stops discovery to push new data.
		/// UpdateRestartBroadcasting restarts the broadcast on a later frame and clears it, and
		/// StartDiscoveryBroadcasting holds off while it is set.
		/// </summary>
		private bool restartBroadcasting = false;
		#endregion

		/// <summary>
		/// Created on the first command-line connect and reused for later server detail queries.
		/// </summary>
		private SteamServerList startSteamServerList;

		[SerializeField][Tooltip("Name Used for Quickplay Games")]
		private string quickplayDefaultName = "MurderousPursuits";
		[SerializeField][Tooltip("Used on the Lan broadcast string to identify the server is for our game")]
		private string lanIdentifierName = "MurderousPursuits";

		/// <summary>
		/// Seconds between time-sync requests sent by UpdateServerInfoRequest on a pure client.
		/// </summary>
		private float netTimeUpdateFrequency = 10;      // how often to check for an update to network time offset

		/// <summary>
		/// Last networkSceneName seen by CheckClientScene, so the scene check only runs on frames
		/// where the name changed.
		/// </summary>
		private string lastNetworkSceneName = string.Empty;

		/// <summary>
		/// Looked up lazily by the NetworkManagerHUD property.
		/// </summary>
		protected NetworkManagerHUD m_NetworkManagerHUD = null;

		/// <summary>
		/// When true, OnClientConnect disables the NetworkManagerHUD on this object after
		/// connecting.
		/// </summary>
		public bool hideHUDOnConnect = true;

		/// <summary>
		/// The first three prefabs are network-spawned in OnServerSceneChanged when their singleton
		/// is missing; the hints prefab is instantiated locally by FinishLoading instead.
		/// </summary>
		public LobbyNetworkManager managerPrefab;
		public TimerNetworkManager timerManagerPrefab;
		public ProjectXRagdollManager ragdollManagerPrefab;
		public HintManager hintsManagerPrefab;

		// Player reservation
		private List<LobbyReservation> lobbyReservations = new List<LobbyReservation>();
		/// <summary>
		/// Connections seen by OnServerConnect but not yet finalised. Each entry waits until both
		/// its approval from ClientDetailsReceived and its player controller ID from
		/// OnServerAddPlayer are known.
		/// </summary>
		private List<WaitingConnection> queuedConnections = new List<WaitingConnection>();

		/// <summary>
		/// ShutDownNetwork only asks the matchmaker to destroy a match when this holds a real ID
		/// set by a successful creation.
		/// </summary>
		private ulong matchNetID = ulong.MaxValue;       // The match network ID of this server
		/// <summary>
		/// Set by CreateGame and JoinServer; JoinRelay sends it when joining.
		/// </summary>
		private string matchPassword = string.Empty;	// password used for authroising incoming players on Relay matches

		/// <summary>
		/// Empty means NameFilter falls back to the quick-play default name.
		/// </summary>
		public string nameFilter = string.Empty;

		public KeyCode toggleHUDKey = KeyCode.F7;

		/// <summary>
		/// When true, UpdateStats treats every frame as an update; when false it waits for
		/// statsUpdateTime.
		/// </summary>
		bool continuousUpdates = true;

		/// <summary>
		/// Relay match to join, set by JoinServer for relay clients; ulong.MaxValue makes JoinRelay
		/// do nothing.
		/// </summary>
		private ulong relayNetworkId = ulong.MaxValue;

		private bool gameAdvertise;         // used on create games
		private int gameEloScore;           // used on create games
		private string gameName;                 // The name used for match server games
		private string gamePassword;
		/// <summary>
		/// Resolved once in CreateGame. Which address is used for networkAddress and broadcasts
		/// depends on GameType.
		/// </summary>
		private string gamePrivateAddress;
		private string gamePublicAddress;
		private uint gameSize;              // The maximum number of players allowed in a match
		/// <summary>
		/// Game mode number shared through broadcast data; set by CreateGame or SetGameMode.
		/// </summary>
		private int gameMode;
		/// <summary>
		/// Matchmaker domain, taken from the build number in CreateGame and also sent by JoinRelay,
		/// so relay matches are only visible to the same build.
		/// </summary>
		private int gameDomain;

		/// <summary>
		/// The three parts are joined in order by the XORKey property, which is the key for
		/// password encryption in CreateGame and for decrypting secpass on the command line.
		/// </summary>
		public string XORKey1 = "The";
		public string XORKey2 = "Project";
		public string XORKey3 = "X";

		public string splashScreenName = "Splash";

		/// <summary>
		/// Gate for spawning: while false, finalised connections wait in waitingToJoin.
		/// SetGameReadyForPlayersToConnect sets it, and OnStopServer clears it.
		/// </summary>
		private bool readyToAcceptConnections = false;
		/// <summary>
		/// Keeps the ready message to a single console line even if readiness toggles several
		/// times.
		/// </summary>
		private bool hasLoggedReadyToConnect = false;

		/// <summary>
		/// FIFO of connections that were fully approved before the game was ready;
		/// DequeueWaitingPlayers drains them in arrival order.
		/// </summary>
		private Queue<WaitingConnection> waitingToJoin = new Queue<WaitingConnection>(32);

		/// <summary>
		/// Role chosen by CreateServer or JoinServer. StartGame dispatches on it, and the Is*
		/// properties read it.
		/// </summary>
		public CreatedGameType GameType { get; set; }

		/// <summary>
		/// WaitForSeconds(SPAWN_DELAY) created once in Start and reused by every
		/// DelayedConnectAndSpawn.
		/// </summary>
		private YieldInstruction spawnWait;

		#region CCommands
		/// <summary>
		/// Debug-build console commands created by InitialiseConCommands. They are static, so they
		/// are shared across manager instances.
		/// </summary>
		private static CCommand net_simulator;
		private static CCommand net_simulator_latency;
		private static CCommand net_simulator_packet_loss;
		private static CCommand unet_debug;
		#endregion
		#endregion

		#region Properties
		/// <summary>
		/// Returns null once the application is quitting. Otherwise the first use finds the object
		/// tagged UNetManager and caches its component. The search is skipped while gameIsQuitting
		/// is set, and an error is logged when nothing is found.
		/// </summary>
		public static UNetManager Instance
		{
			get
			{
				if (applicationIsQuitting)
				{
					return null;
				}

				if (instance == null && !gameIsQuitting)
				{
					GameObject managerObj = GameObject.FindGameObjectWithTag("UNetManager");
					if (managerObj)
					{
						instance = managerObj.GetComponent<UNetManager>();
					}

					if (instance == null)
					{

						Debug.LogError("An instance of UNetManager is needed in the scene, but there isnt one.");
					}
				}

				// return the value to the caller
				return instance;
			}
		}

		public string QuickplayDefaultName
		{
			get
			{
				return quickplayDefaultName;
			}
		}

		public string LanIdentifierName
		{
			get
			{
				return lanIdentifierName;
			}
		}

		/// <summary>
		/// Write-only; the offset is read only through SyncedNetTime.
		/// </summary>
		internal double NetTimeOffset
		{
			set
			{
				netTimeOffset = value;
			}
		}

		/// <summary>
		/// Use instead of NetworkManager.time
		/// </summary>
		internal double SyncedNetTime
		{
			get
			{
				// Example: Network.time 100.0 with an offset of 2.5 gives 102.5. The offset is
				// reset to 0 when a server starts.
				return Network.time + netTimeOffset;
			}
		}

		public bool IsArcadeMode
		{
			get
			{
				return GameType == CreatedGameType.Arcade;
			}
		}

		public bool IsDedicatedServer
		{
			get
			{
				// Covers both internet and LAN dedicated servers; ShutDownNetwork uses it to
				// decide whether to latch hasShutdownNetwork.
				return GameType == CreatedGameType.DedicatedServer || GameType == CreatedGameType.DedicatedServerLAN;
			}
		}

		public bool IsListenServer
		{
			get
			{
				return GameType == CreatedGameType.ListenHost;
			}
		}

		public bool IsLanServer
		{
			get
			{
				return GameType == CreatedGameType.LanHost;
			}
		}

		public bool IsLan
		{
			get
			{
				// True for LAN host and LAN client only; dedicated LAN servers are not included.
				return GameType == CreatedGameType.LanClient || GameType == CreatedGameType.LanHost;
			}
		}

		public bool IsLoadingDirect
		{
			get
			{
				return _isLoadingDirect;
			}
		}

		/// <summary>
		/// Returns true if the game was able to make a https request on launch, that is checked against 'https://www.google.com'
		/// </summary>
		public bool HadInternetConnectionAtLaunch
		{
			get
			{
				return hadInternetConnectionAtLaunch;
			}
		}

		public string MatchPassword {
			get
			{
				return matchPassword;
			}
			set
			{
				matchPassword = value;
			}
		}

		public string NameFilter
		{
			get
			{
				// An unset filter yields QuickplayDefaultName, so reading this never returns an
				// empty string.
				if(nameFilter == string.Empty)
				{
					return QuickplayDefaultName;
				}

				return nameFilter;
			}

			set
			{
				nameFilter = value;
			}
		}

		public KickReason LastKickReason
		{
			get
			{
				return lastKickReason;
			}
		}

		public int LastKickBanMinutes
		{
			get
			{
				return lastKickBanMinutes;
			}
		}

		/// <summary>
		/// Clears the reason and ban length recorded by ClientKickSelf.
		/// </summary>
		public void ResetLastKickReason()
		{
			lastKickReason = KickReason.NONE;
			lastKickBanMinutes = 0;
		}

		protected NetworkManagerHUD NetworkManagerHUD
		{
			get
			{
				if (m_NetworkManagerHUD == null)
				{
					m_NetworkManagerHUD = gameObject.GetComponent<NetworkManagerHUD>();
				}

				return m_NetworkManagerHUD;
			}
		}

		public string XORKey
		{
			get
			{
				// Changing any of the three parts changes the key used both to encrypt and to
				// decrypt passwords.
				return XORKey1 + XORKey2 + XORKey3;
			}
		}

		public ServerType DefaultServerType()
		{
			// Reports LAN regardless of the current GameType.
			return ServerType.Lan;
		}
		#endregion

		#region MonoBehaviour Functions
		void Start()
		{
			// The internet check runs as a coroutine alongside Init without blocking it. spawnWait
			// must exist before any spawn coroutine runs.
			StartCoroutine(CheckInternetConnection());
			spawnWait = new WaitForSeconds(SPAWN_DELAY);
			Init();
		}

		void Init()
		{
			// A level still left at SetInScripting is forced to Fatal, so UNet logs only fatal
			// errors unless configured otherwise.
			if(logLevel == LogFilter.FilterLevel.SetInScripting)
			{
				logLevel = LogFilter.FilterLevel.Fatal;
			}

			_isLoadingDirect = false;

			// Parses command-line connect options and then loads the splash scene, because this is
			// the first call.
			AttemptGameJoinOrChange(true);

			if(!debug)
			{
				// The unet_debug command-line switch enables debug logging when the inspector flag
				// is off.
				debug = CommandLine.Instance.HasParam("unet_debug");
			}

			InitialiseConCommands();
			InitSimulator();
			SetUpNatHelper();
	
			// Registered here and removed in OnDestroy; whenever this event is raised on a server,
			// the broadcast data is rebuilt.
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ServerDataNeedsUpdated), ServerBroadcastDetailsNeedUpdated);
		}

		/// <summary>
		/// A null current config passes. A config that lacks a name or password passes only if its
		/// comparison with the default contains every flag of the quick-play rule. Example: a
		/// requirement of 0b0110 with a configType of 0b0100 ANDs to 0b0100, which is not equal to
		/// the requirement, so validation fails.
		/// </summary>
		static bool ValidateServerConfig()
		{
			//make sure the settings are valid for the scene we are starting
			var currentServerConf = ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig;
			if(currentServerConf != null)
			{ 
				if(string.IsNullOrEmpty(currentServerConf.serverName) || string.IsNullOrEmpty(currentServerConf.password))
				{
					ServerConfigList.ServerConfig defaultConfig = ServerConfigList.ServerConfigManager.Instance.DefaultConfig;
					ServerConfigList.ServerConfig.ConfigCompareTypes configType = ServerConfigList.ServerConfig.CompareSettings(currentServerConf, defaultConfig);
					ServerConfigList.ServerConfig.ConfigCompareTypes requirement = MatchmakingManager.Instance.GetQuickPlayRule();
					if((configType & requirement) != requirement)
					{
						Debug.LogError("Servers must have a server name and password if they do not use the standard gameplay settings");
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// If the helper is already connected, the callback runs immediately instead of being
		/// subscribed. The facilitator coroutine is started in both cases.
		/// </summary>
		void SetUpNatHelper()
		{
			if (natHelper != null)
			{
				if (natHelper.isConnectedToFacilitator)
				{
					OnDoneConnectingToFacilitator(natHelper.guid);
				}
				else
				{
					natHelper.OnDoneConnectingToFacilitator += OnDoneConnectingToFacilitator;
				}
				StartCoroutine(natHelper.connectToNATFacilitator());
			}
			else
            {
				Debug.LogError("UNetManager::SetUpNatHelper - nat helper is null.");
			}
		}

		internal void SetServerRating(float serverAverage)
		{
			if (serverAverage != averageServerRating)
			{
				// The average is stored rounded to the nearest int, so 3.6 becomes 4. Broadcasts
				// are refreshed only while a server is running.
				averageServerRating = Mathf.RoundToInt(serverAverage);
				if (NetworkServer.active)
				{
					UpdateBroadcastData();
				}
			}
		}

		/// <summary>
		/// Needed as stopping the host, doesn't call the callbacks to cancel the ports so we have to make sure to cancel it ourselves.
		/// </summary>
		void CancelForwardedPorts()
		{
			Debug.Log("UnetManager::CancelForwardedPorts - Removing all port mappings.");
			if (natHelper != null)
			{
				natHelper.RemoveAllPortMappings();
			}
		}

		void ForwardPorts()
		{
			// Maps the game port and both neighbours on both protocols; for port 7777 this
			// requests 7776, 7777 and 7778. Each result is logged by PortOpeningCallBack.
			if (natHelper != null && natHelper.portForwardingEnabled)
			{
				Debug.LogFormat("UNetManager::ForwardPorts - attempting to forward ports {0}-{1}...", networkPort - 1, networkPort + 1);
				natHelper.mapPort(networkPort - 1, 0, int.MaxValue, NATTraversal.Protocol.Both, "MurderousPursuits", PortOpeningCallBack);
				natHelper.mapPort(networkPort, 0, int.MaxValue, NATTraversal.Protocol.Both, "MurderousPursuits", PortOpeningCallBack);
				natHelper.mapPort(networkPort + 1, 0, int.MaxValue, NATTraversal.Protocol.Both, "MurderousPursuits", PortOpeningCallBack);
				LogNatHelperInfo();
			}
			else
			{
				Debug.Log("UNetManager::ForwardPorts - port forwarding not enabled.");
			}
		}

		/// <summary>
		/// Invoked when the server tries to connect to and register with a NAT facilitator.
		/// </summary>
		/// <param name="guid">Internally assigned to this server.</param>
		public virtual void OnDoneConnectingToFacilitator(ulong guid)
		{
			// On failure, the log names the port range that would need manual opening, from
			// networkPort - 1 to networkPort + 1.
			if (natHelper.hasFailedToConnectToFacilitator)
			{
				Debug.LogErrorFormat("UNetManager::OnDoneConnectingToFacilitator - Failed to connect to NAT facilitator (guid = {0}). You may need to manually open ports (default ports required are {1}-{2}).", guid, networkPort - 1, networkPort + 1);
			}
			else
			{
				Debug.Log("UNetManager::OnDoneConnectingToFacilitator - Should be connected to NAT facilitator");
			}
			LogNatHelperInfo();
		}

		void InitialiseConCommands()
		{
			// In release builds the commands are not created, and the static fields are left as
			// they are.
			if (!Debug.isDebugBuild)
			{
				return;
			}

			net_simulator = new CCommand("net_simulator", "Toggles Network Simulator on / off", "net_simulator", CCommandFlags.None);
			net_simulator.CommandExecuted += CCNetSimulator;

			net_simulator_latency = new CCommand("net_simulator_latency", "Sets Network Simulator Latency", "net_simulator_latency 50", CCommandFlags.RequireArgs);
			net_simulator_latency.CommandExecuted += CCNetSimulatorLatency;

			net_simulator_packet_loss = new CCommand("net_simulator_packet_loss", "Sets Network Simulator Packet Loss %", "net_simulator_packet_loss 5", CCommandFlags.RequireArgs);
			net_simulator_packet_loss.CommandExecuted += CCNetSimulatorPacketLoss;

			unet_debug = new CCommand("unet_debug", "Toggles debugging on the UNetManager", "unet_debug", CCommandFlags.None);
			unet_debug.CommandExecuted += CCUNetDebug;
		}

		void UnregisterConCommands()
		{
			// The null checks cover the case where InitialiseConCommands did not create the
			// commands.
			if (Debug.isDebugBuild)
			{
				if (net_simulator != null)
				{
					net_simulator.Unregister();
				}

				if (net_simulator_latency != null)
				{
					net_simulator_latency.Unregister();
				}

				if (net_simulator_packet_loss != null)
				{
					net_simulator_packet_loss.Unregister();
				}
			}
		}

		void ToggleStats()
		{
			showStats = !showStats;
		}

		void ToggleStatsOutputLogging()
		{
			outputStats = !outputStats;
		}

		void ToggleStatsContinuousUpdate()
		{
			continuousUpdates = !continuousUpdates;
		}

		void OutputServerStats()
		{
			// Prints server details only for dedicated and listen hosts.
			if(GameType == CreatedGameType.DedicatedServer || GameType == CreatedGameType.DedicatedServerLAN || GameType == CreatedGameType.ListenHost)
			{
				OutputServerDetailsToConsole();
			}
		}

		bool CCNetSimulator(string[] args)
		{
			// Flips useSimulator, reports the new state and always returns true.
			useSimulator = !useSimulator;
			if (useSimulator)
			{
				UConsole.Log(string.Format("Net Simulator: ON"));
			}
			else
			{
				UConsole.Log(string.Format("Net Simulator: OFF"));
			}
			return true;
		}

		bool CCNetSimulatorLatency(string[] args)
		{
			uint latencyResult = 0;
			// Accepts whole numbers from 1 to 400 in args[0]. Example: 50 sets simulatedLatency to
			// 50, 0 or 500 logs a range error, and text logs the current value; both failures
			// return false.
			if (UInt32.TryParse(args[0], out latencyResult))
			{
				if (latencyResult >= 1 && latencyResult <= 400)
				{
					simulatedLatency = (int)latencyResult;
					UConsole.Log(string.Format("Net Simulator Latency: {0}", latencyResult));
					return true;
				}

				UConsole.LogErr("Net Simulator Latency Out of Range. [1 - 400]");
			}
			else
			{
				UConsole.LogErr(string.Format("Net Simulator Latency Invalid, Current: {0}", simulatedLatency));
			}

			return false;
		}

		bool CCNetSimulatorPacketLoss(string[] args)
		{
			float packetLossResult = 0f;
			// Accepts 0 to 20 percent, including fractions. Example: 2.5 is stored, while 25 is
			// rejected with a range error.
			if (float.TryParse(args[0], out packetLossResult))
			{
				if (packetLossResult >= 0 && packetLossResult <= 20)
				{
					packetLossPercentage = packetLossResult;
					UConsole.Log(string.Format("Net Simulator Packet Loss: {0}", packetLossResult));
					return true;
				}

				UConsole.LogErr("Net Simulator Packet Loss % Out of Range. [0 - 20]");
			}
			else
			{
				UConsole.LogErr(string.Format("Net Simulator Packet Loss % Invalid, Current: {0}", packetLossPercentage));
			}
			return false;
		}

		bool CCUNetDebug(string[] args)
		{
			debug = !debug;
			if (debug)
			{
				UConsole.Log(string.Format("UNet debug: ON"));
			}
			else
			{
				UConsole.Log(string.Format("UNet debug: OFF"));
			}
			return true;
		}

		void InitSimulator()
		{
			// Simulator settings come from GameConfig at startup, so a configured build runs with
			// latency and loss without console input.
			if(GameConfig.Instance != null)
			{
				if(GameConfig.Instance.useNetSimlator)
				{
					useSimulator = true;
					simulatedLatency = GameConfig.Instance.netSimulatorLatency;
					packetLossPercentage = (float)GameConfig.Instance.netSimulatorPacketLoss;
					DebugLog.LogWarning(this, String.Format("Net Simulator Enabled, Latency: {0}, Packet Loss: {1}", simulatedLatency, packetLossPercentage));
				}
			}
		}

		bool SetCustomSteamID(string[] args)
		{
			// Requires exactly one argument that parses as a ulong; on success it replaces
			// customSteamID.
			if (args.Length != 1)
			{
				UConsole.LogErr("Incorrect number of agumments.");
				return false;
			}

			ulong id = 0;
			if (!ulong.TryParse(args[0], out id))
			{
				UConsole.LogErr(string.Format("Could not parse {0} as a uint.", args[0]));
				return false;
			}

			customSteamID = id;
			UConsole.Log("New custom SteamID set.");
			return true;
		}

		void Update()
		{
			// Per frame: the HUD toggle, stat visibility, any pending broadcast restart, then the
			// client scene check.
			UpdateNetworkManagerHUD();
			UpdateStats();
			UpdateRestartBroadcasting();
			CheckClientScene();
		}

		void CheckClientScene()
		{
			if (lastNetworkSceneName != networkSceneName)
			{
				if (debug)
				{
					Debug.LogFormat("networkSceneName changed new: {0}, old:{1}", networkSceneName, lastNetworkSceneName);
				}
				lastNetworkSceneName = networkSceneName;
				// Only pure clients with a non-empty scene name are checked; the NetworkServer
				// check excludes hosts and dedicated servers.
				if (NetworkClient.active && !NetworkServer.active  && networkSceneName != string.Empty)
				{
					if(networkSceneName != LevelManager.Instance.CurrentLevel.ToString() || networkSceneName != LevelManager.Instance.GetNextLevel().ToString())
					{
						if (debug)
						{
							Debug.LogFormat("networkSceneName misMatch onlineScene: {0}, CurrentLevel:{1}", networkSceneName, LevelManager.Instance.CurrentLevel.ToString());
						}
						// Only a scene name that maps to a known level triggers recovery. A
						// connect attempt in progress is re-queued with the server's scene as its
						// level, and the network is shut down for reconnection, which keeps the
						// lobby. Without one, the player is sent to the main menu.
						LevelType levelAttempt = LevelManager.Instance.GetLevelFromSceneName(networkSceneName);
						if ( levelAttempt != LevelType.None)
						{ 
							//We have joined a server, but something has gone wrong and we are in the wrong scene (Example the Server has reset back to lobby, and we have joined the next level)
							//We should stop everything and then join that server properly
							if (MatchmakingManager.Instance.ConnectingServer != null) {
								MatchmakingManager.Instance.ConnectServerWhenReady = MatchmakingManager.Instance.ConnectingServer;
								MatchmakingManager.Instance.ConnectServerWhenReady.level = networkSceneName;

								ShutDownNetwork(false, true);
							} else {
								ShutDownNetwork(true, false);
							}
						}
					}
				}
			}
		}

		#endregion

		public override void OnStartServer()
		{
			if (debug)
			{
				Debug.Log("UNetManager::OnStartServer");
			}
			// Server messaging starts after the base setup. The time offset is zeroed so
			// SyncedNetTime equals Network.time on the server.
			base.OnStartServer();
			MessageNetworkManager.Instance.StartServerMessaging();
			NetTimeOffset = 0;
		}

		public override void OnStopServer()
		{
			if (debug)
			{
				Debug.Log("UNetManager::OnStopServer");
			}

			// Messaging stops before the base call. Afterwards game singletons are torn down and
			// the spawn gate is closed, discarding connections still waiting in waitingToJoin.
			MessageNetworkManager.Instance.StopServerMessaging();

			base.OnStopServer();

			CleanupGame();

			readyToAcceptConnections = false;
			waitingToJoin.Clear();
		}

		public override void OnStartClient(NetworkClient client)
		{
			if (debug)
			{
				Debug.Log("UNetManager::OnStartClient");
			}
			base.OnStartClient(client);

			MessageNetworkManager.Instance.StartClientMessaging();
		}

		public override void OnStopClient()
		{
			if (debug)
			{
				Debug.Log("UNetManager::OnStopClient");
			}

			// Besides stopping messaging, this shuts down Steam authentication and tears down the
			// game singletons, as OnStopServer does.
			MessageNetworkManager.Instance.StopClientMessaging();

			base.OnStopClient();

			if (SteamManager.Initialized)
			{
				if (SteamManager.GameAuthentication != null)
				{
					SteamManager.GameAuthentication.Shutdown();
				}
			}

			CleanupGame();
		}

		public override void OnClientConnect(NetworkConnection conn)
		{
			if (debug)
			{
				Debug.Log("UNetManager::OnClientConnect");
			}

			if (debug)
			{
				Debug.Log("OnClientConnect");
			}

			LevelManager.Instance.ClientStartGame();

			// 0 is sent when the player is not in a team lobby; ClientDetailsReceived treats lobby
			// 0 as having no reservation.
			ulong lobbyID = 0;

			if(SteamManager.LobbyManager != null && SteamManager.LobbyManager.TeamLobby != null)
			{
				lobbyID = SteamManager.LobbyManager.TeamLobby.LobbyID.m_SteamID;
			}

			MessageNetworkManager.Instance.SendClientDetailsMessage(lobbyID);

			if(hideHUDOnConnect)
			{
				NetworkManagerHUD hud = gameObject.GetComponent<NetworkManagerHUD>();
				if (hud)
				{
					hud.enabled = false;
				}
			}

			if(SteamManager.GameAuthentication != null)
			{ 
				SteamManager.GameAuthentication.RegisterNetworkHandlers();
			}
	
			if(!NetworkServer.active)
			{
				//The host is already given the time, so we only
				//want to start this coroutine on clients.
				if(ServerInfoRequestCoroutine != null)
				{
					StopCoroutine(ServerInfoRequestCoroutine);
					ServerInfoRequestCoroutine = null;
				}

				ServerInfoRequestCoroutine = StartCoroutine(UpdateServerInfoRequest(netTimeUpdateFrequency));
			}
		}

		public override void OnServerConnect(NetworkConnection conn)
		{
			if (debug)
			{
				Debug.Log("UNetManager::OnServerConnect Enter");
			}

			base.OnServerConnect(conn);

			// The connection is queued before the capacity check and removed again when full.
			// Example: with maxConnections 8 and numPlayers 8, the new connection is removed and
			// disconnected here.
			queuedConnections.Add(new WaitingConnection(conn, -1));

			if (numPlayers >= maxConnections)
			{
				if(debug)
				{
					Debug.LogFormat("OnServerConnect - Max Players [{0}] Reached, Disconnecting Player", maxConnections);
				}
				queuedConnections.Remove(GetQueuedEntryForCon(conn));
				conn.Disconnect();
			}
		}

		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (debug)
			{
				Debug.LogFormat("OnServerAddPlayer connectionID: {0}, playerControllerId: {1} ", conn.connectionId, playerControllerId);
			}

			// Capacity is checked again here because players may have joined since
			// OnServerConnect.
			if(!CanSpawnPlayerForConnection(conn))
			{
				KickConnection(conn);
				return;
			}

			if (debug)
			{
				Debug.LogFormat("Connection permitted, numPlayers = {0}, maxConnections = {1}", numPlayers, maxConnections);
			}
			// If ClientDetailsReceived has already approved the entry, it is finalised now;
			// otherwise only the controller ID is recorded, and ClientDetailsReceived finalises it
			// later.
			WaitingConnection wait = GetQueuedEntryForCon(conn);
			if (wait != null)
			{
				if (debug)
				{
					Debug.LogFormat("OnServerAddPlayer :: currentConnection!=null");
				}
				wait.playerControllerID = playerControllerId;
				if (wait.connectionApproved)
				{
					queuedConnections.Remove(wait);
					FinalConnection(wait);
				}
			}
			else
			{
				// With no queue entry, the connection is finalised directly, preferring the
				// server's own connection object with the same ID.
				NetworkConnection serverCon = GetServerConnectionForID(conn.connectionId);
				if (serverCon == null)
				{
					if (debug)
					{
						Debug.LogFormat("OnServerAddPlayer :: Using Incoming Connection");
					}
					wait = new WaitingConnection(conn, playerControllerId);
				}
				else
				{
					if (debug)
					{
						Debug.LogFormat("OnServerAddPlayer :: Using Stored Connection");
					}
					wait = new WaitingConnection(serverCon, playerControllerId);
				}
				FinalConnection(wait);
			}
		}

		void FinalConnection(WaitingConnection connectionToAdd)
		{
			if (debug)
			{
				Debug.LogFormat("FinalConnection :: enter");
			}

			// Ready games spawn after SPAWN_DELAY so joins are staggered; otherwise the entry
			// waits for SetGameReadyForPlayersToConnect.
			if (readyToAcceptConnections)
			{
				if (debug)
				{
					Debug.LogFormat("FinalConnection - readyToAcceptConnections");
				}

				StartCoroutine(DelayedConnectAndSpawn(connectionToAdd));
			}
			else
			{
				if (debug)
				{
					Debug.LogFormat("FinalConnection - not ready for connections yet, adding connection to the queue. address: {0}, connectionId: {1}, hostId: {2}, isConnected: {3}, isReady: {4}, playerControllers: {5}", connectionToAdd.connection.address, connectionToAdd.connection.connectionId, connectionToAdd.connection.hostId, connectionToAdd.connection.isConnected, connectionToAdd.connection.isReady, connectionToAdd.connection.playerControllers.Count);
				}
				waitingToJoin.Enqueue(connectionToAdd);
			}
		}

		IEnumerator DelayedConnectAndSpawn(WaitingConnection conn)
		{
			yield return spawnWait;
			ConnectAndSpawnPlayer(conn);
		}

		public void SetGameReadyForPlayersToConnect(bool ready)
		{
			if (debug)
			{
				Debug.LogFormat("UNetManager::GameReadyForPlayersToConnect - ready to start accepting player connections is: {0}", ready);
			}
			// Only a change of state acts. Switching to true drains every queued connection at
			// once, without the per-join delay used by FinalConnection.
			if (readyToAcceptConnections != ready)
			{
				readyToAcceptConnections = ready;
				if (readyToAcceptConnections)
				{
					if(!hasLoggedReadyToConnect)
					{
						UConsole.LogSuccess("Game Ready for players to connect");
						hasLoggedReadyToConnect = true;
					}

					DequeueWaitingPlayers();
				}
			}
		}

		void DequeueWaitingPlayers()
		{
			if (debug)
			{
				Debug.LogFormat("UNetManager::DequeueWaitingPlayers - There are {0} players in the queue waiting to join.", waitingToJoin.Count);
			}

			while (waitingToJoin.Count > 0)
			{
				ConnectAndSpawnPlayer(waitingToJoin.Dequeue());
			}
		}

		/// <summary>
		/// Reset to false by the dedicated, dedicated LAN, listen and LAN start paths before the
		/// server starts.
		/// </summary>
		bool hasResetBotNames = false;

		public void SetHasResetBotNames(bool hasReset)
		{
			if (debug)
			{
				Debug.LogFormat("UNetManager::SetHasResetBotNames: {0}", hasReset);
			}

			hasResetBotNames = hasReset;
		}

		public bool HasResetBotNames
		{
			get
			{
				return hasResetBotNames;
			}
		}

		/// <summary>
		/// -1 until SetSavedRandomBotNameSeed stores a seed; this class only stores and returns it.
		/// </summary>
		int savedRandomBotNameSeed = -1;

		public void SetSavedRandomBotNameSeed(int randomBotNameSeed)
		{
			if (debug)
			{
				Debug.LogFormat("UNetManager::SaveRandomBotNameSeed: {0}", randomBotNameSeed);
			}
			savedRandomBotNameSeed = randomBotNameSeed;
		}

		public int SavedRandomBotNameSeed
		{
			get
			{
				return savedRandomBotNameSeed;
			}
		}

		public int AverageServerRating
		{
			get
			{
				return averageServerRating;
			}
		}

		/// <summary>
		/// Overrides the base without calling it, so the base ready handling does not run here;
		/// players are added by ConnectAndSpawnPlayer instead.
		/// </summary>
		public override void OnServerReady(NetworkConnection conn)
		{
			if (debug)
			{
				Debug.LogFormat("OnServerReady isReady = {0}", conn.isReady);
			}
		}

		void ConnectAndSpawnPlayer(WaitingConnection connectionToAdd)
		{
			if (debug)
			{
				Debug.Log("UNetManager::ConnectAndSpawnPlayer");
			}

			NetworkConnection conn = connectionToAdd.connection;
			short playerControllerId = connectionToAdd.playerControllerID;

			// Readiness, address and capacity are checked again because a queued connection can
			// change state while it waits. Every failure path below kicks the connection.
			if(!readyToAcceptConnections)
			{
				Debug.LogErrorFormat("Trying to connect and spawn for connection {0} before we are ready!", conn.connectionId);
				return;
			}

			if(string.IsNullOrEmpty(connectionToAdd.connection.address))
			{
				Debug.LogError("UNetManager::ConnectAndSpawnPlayer - Attempting to add connection with empty address, kicking instead!");
				KickConnection(conn);
				return;
			}

			if(!CanSpawnPlayerForConnection(conn))
			{
				KickConnection(conn);
				return;
			}

			// Reseeds Unity's random generator from the tick count and passes the connection ID to
			// the spawn manager before picking a spawn location.
			UnityEngine.Random.InitState(System.Environment.TickCount);
			SpawnLocationManager.debugSpawnSequenceIndex = conn.connectionId;

			SpawnLocation spawnPos = SpawnLocationManager.GetSpawnLocation();
			GameObject player = null;

			if (spawnPos != null)
			{
				if (playerPrefab == null)
				{
					if (debug)
					{
						Debug.LogErrorFormat("Player prefab is Invalid. Disconnecting.");
					}
					KickConnection(conn);
					return;
				}

				player = (GameObject)Instantiate(playerPrefab, spawnPos.transform.position, spawnPos.transform.rotation);

				if (debug)
				{
					Debug.LogFormat("About to connect and spawn player. address: {0}, connectionId: {1}, hostId: {2}, isConnected: {3}, isReady: {4}, playerControllers: {5}", conn.address, conn.connectionId, conn.hostId, conn.isConnected, conn.isReady, conn.playerControllers.Count);
				}

				// Binds the new object to the connection under the requested controller ID.
				if (NetworkServer.AddPlayerForConnection(conn, player, playerControllerId))
				{
					if (debug)
					{
						Debug.LogFormat("UNetManager::ConnectAndSpawnPlayer - Added player for connection: {2} playerControllerId: {3}, we now have {0} / {1} players.", numPlayers, maxConnections, conn.connectionId, playerControllerId);
					}
				}
				else
				{
					if (debug)
					{
						Debug.LogErrorFormat("Failed to add player for this connection. Disconnecting.");
					}
					KickConnection(conn);
					return;
				}
			}
			else
			{
				Debug.LogError("Failed to find any spawn point, kicking player.");
				KickConnection(conn);
				return;
			}

			// Steam authentication for this connection begins only once its player exists.
			if (SteamManager.GameAuthentication != null)
			{
				SteamManager.GameAuthentication.RegisterNetworkHandlers();
				SteamManager.GameAuthentication.SendAuthServerBegin(connectionToAdd.connection);
			}

			//Set the new Lobby player data
			if (LobbyNetworkManager.Instance != null)
			{
				if (LobbyNetworkManager.Instance.lobbyPlayerDataPrefab != null)
				{
					// Existing lobby data for this connection ID is reused. Only newly created
					// data is network-spawned with the client's authority and tagged with the
					// connection ID.
					var lobbyData = LobbyNetworkManager.Instance.GetPlayerData(conn.connectionId);
					bool spawnPlayerData = false;
					if (lobbyData == null)
					{
						lobbyData = (LobbyPlayerData)Instantiate(LobbyNetworkManager.Instance.lobbyPlayerDataPrefab, Vector3.zero, Quaternion.identity);
						spawnPlayerData = true;
					}

					// The owner is set by PlayerID on both new and reused lobby data.
					ProjectX.Player.XPlayer xPlayer = player.GetComponent<ProjectX.Player.XPlayer>();
					if (xPlayer != null)
					{
						lobbyData.SetOwnerPlayerID(xPlayer.PlayerID);
					}
					else
					{
						Debug.LogErrorFormat(player, "UNETManager::ConnectAndSpawnPlayer - Failed to get XPlayer component from {0}. Could not set up LobbyPlayerData.", player.name);
					}

					if (spawnPlayerData)
					{
						NetworkServer.SpawnWithClientAuthority(lobbyData.gameObject, conn);
						lobbyData.ClientConnectionID = conn.connectionId;
					}
				}
			}
			else
			{
				Debug.LogError("LobbyNetworkManager.Instance is null");
			}
					
			// The player count has changed, so the broadcast and Steam server data are refreshed.
			UpdateBroadcastData();
		}
		
		private bool CanSpawnPlayerForConnection(NetworkConnection conn)
		{

			// Arcade always passes. A disconnected connection passes only if it is the host's
			// local client. One that already has a player passes whatever the count; otherwise a
			// free slot is needed. Example: with a maximum of 8, numPlayers 7 passes and 8 fails.
			if(IsArcadeMode)
			{
				return true;
			}

			if(conn.isConnected == false)
			{
				if(conn.address != "localClient")
				{ 
					return false;
				}
			}

			if (conn.playerControllers.Count > 0)
			{
				return true;
			}

			if (numPlayers < maxConnections)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Should be called on client to kick themself.
		/// </summary>
		public void ClientKickSelf(KickReason reason, int banMinutes = 0)
		{
			// Only pure clients go on; inactive clients and hosts just log a warning.
			if (!NetworkClient.active)
			{
				Debug.LogWarning("ClientKickSelf not called on a client.");
				return;
			}

			if (NetworkServer.active)
			{
				Debug.LogWarning("ClientKickSelf called on Host.");
				return;
			}
			
			if (debug)
			{
				Debug.LogFormat("Kicking client. Reason: {0}", reason.ToString());
			}
			
			// Stored before shutdown, so LastKickReason and LastKickBanMinutes still hold them
			// afterwards.
			lastKickReason = reason;
			lastKickBanMinutes = banMinutes;

			ShutDownNetwork();
		}
		
		void KickConnection(NetworkConnection conn)
		{
			// Steam authorisation and any pending queue entry are removed before the connection is
			// closed, so ClientDetailsReceived finds no entry for it afterwards.
			if (SteamManager.GameAuthentication != null)
			{
				SteamManager.GameAuthentication.RemoveAuthorisedPlayer(conn.connectionId);
			}
			queuedConnections.Remove(GetQueuedEntryForCon(conn));
			conn.Dispose();
			conn.Disconnect();
		}

		public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			if (debug)
			{
				Debug.Log("###OnServerRemovePlayer - remove player");
			}
			
			// XPlayer cleanup runs before the base removes the player object; the broadcast count
			// is refreshed afterwards.
			XPlayer xPlayer = player.gameObject.GetComponent<XPlayer>();
			if (xPlayer != null)
			{
				xPlayer.Remove();
			}

			base.OnServerRemovePlayer(conn, player);
			UpdateBroadcastData();
		}

		public override void OnServerError(NetworkConnection conn, int errorCode)
		{
			// Any server error tears down the whole network.
			base.OnServerError(conn, errorCode);
			if (debug)
			{
				Debug.LogFormat("Server error: {0}", errorCode);
			}

			ShutDownNetwork();
		}

		public override void OnClientError(NetworkConnection conn, int errorCode)
		{
			// Any client error tears down the whole network.
			base.OnClientError(conn, errorCode);
			if (debug)
			{
				Debug.LogFormat("Client error: {0}", errorCode);
			}

			ShutDownNetwork();
		}

		public override void OnClientDisconnect(NetworkConnection conn)
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnClientDisconnect");
			}
			
			base.OnClientDisconnect(conn);

			//fade to black 
			EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), 0.0f, FadeID.FadeAll);

			UILoadingScreenManager<XUILoadingScreenManager>.Instance.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);

			ReloadOfflineSceneIfNetworkInactive();

			MatchmakingManager.StopAdvertisingGame();

			ShutDownNetwork();
		}

		public override void OnClientSceneChanged(NetworkConnection conn)
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnClientSceneChanged");
			}
			
			base.OnClientSceneChanged(conn);
		}

		public override void OnDropConnection(bool success, string extendedInfo)
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnDropConnection");
			}
			
			base.OnDropConnection(success, extendedInfo);
		}

		public override void OnServerSceneChanged(string sceneName)
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnServerSceneChanged" + " - " + sceneName);
			}
			base.OnServerSceneChanged(sceneName);

			//Spawn Prefabs onto the server that should exist while a level is loaded.
			//only if they aren't already spawned.
			if (LobbyNetworkManager.Instance == null)
			{
				LobbyNetworkManager newManager = (LobbyNetworkManager)Instantiate(managerPrefab, Vector3.zero, Quaternion.identity);
				// The current server config is serialised to JSON into the lobby manager before it
				// is spawned.
				newManager.NetworkserverConfigJson = JsonUtility.ToJson(ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig);
				NetworkServer.Spawn(newManager.gameObject);
			}

			if (TimerNetworkManager.Instance == null)
			{
				TimerNetworkManager timerManager = (TimerNetworkManager)Instantiate(timerManagerPrefab, Vector3.zero, Quaternion.identity);
				NetworkServer.Spawn(timerManager.gameObject);
			}

			if (ProjectXRagdollManager.Instance == null)
			{
				ProjectXRagdollManager newManager = (ProjectXRagdollManager)Instantiate(ragdollManagerPrefab, Vector3.zero, Quaternion.identity);
				NetworkServer.Spawn(newManager.gameObject);
			}
		}
		#region Start

		/// <summary>
		/// Declared with the base method's name rather than overriding it. Calls through this class
		/// skip starting when a client is already active.
		/// </summary>
		public void StartClient()
		{
			if (debug)
			{
				Debug.Log("UNetManager::StartClient");
			}

			if (!NetworkClient.active)
			{
				base.StartClient();
			}
			else if (debug)
			{
				Debug.LogWarning("StartClient but client was already active");
			}
		}

		public override NetworkClient StartHost()
		{
			if (debug)
			{
				Debug.Log("UNetManager::StartHost");
			}

			// Ports are forwarded before hosting only when the level manager reports a listen
			// server; OnStopHost removes them again.
			if(LevelManager.Instance.ServerType == ServerType.Listen)
			{
				ForwardPorts();
			}
			return base.StartHost();
		}

		public override void OnStartHost()
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnStartHost");
			}
			
			base.OnStartHost();
		}

		public override void OnStopHost()
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnStopHost");
			}
			// Port mappings are removed before the base stop, because stopping the host does not
			// cancel them.
			CancelForwardedPorts();
			base.OnStopHost();
		}

		private void PortOpeningCallBack(Mapping mappingInfo, bool result)
		{
			SELDELOR.Utils.DebugLog.Log(this, String.Format("PortOpeningCallBack for PublicPort {0}, PrivatePort {1}, expires {2}, result {3}", mappingInfo.PublicPort, mappingInfo.PrivatePort, mappingInfo.Expiration, result));
		}

		/// <summary>
		/// Legacy network message handlers. They only log when debug is on, except
		/// OnFailedToConnect, which also stops advertising.
		/// </summary>
		void OnDisconnectedFromServer(NetworkDisconnection info)
		{
			if (debug)
			{
				Debug.LogFormat("Disconnected from server: {0}", info);
			}
		}

		void OnFailedToConnect(NetworkConnectionError error)
		{
			MatchmakingManager.StopAdvertisingGame();
			if (debug)
			{
				Debug.LogFormat("Could not connect to server: {0}", error);
			}
		}

		void OnFailedToConnectToMasterServer(NetworkConnectionError info)
		{
			if (debug)
			{
				Debug.LogFormat("Could not connect to master server: {0}", info);
			}
		}

		void OnMasterServerEvent(MasterServerEvent msEvent)
		{
			if (debug)
			{
				Debug.LogFormat("OnMasterServerEvent {0}", msEvent.ToString());
			}
		}

		void OnNetworkInstantiate(NetworkMessageInfo info)
		{
			if (debug)
			{
				Debug.LogFormat("New object instantiated by {0}", info.sender);
			}
		}

		void OnPlayerConnected(UnityEngine.NetworkPlayer player)
		{
			if (debug)
			{
				Debug.LogFormat("Player connected from {0} : {1}", player.ipAddress, player.port);
			}
		}

		void OnPlayerDisconnected(UnityEngine.NetworkPlayer player)
		{
			if (debug)
			{
				Debug.LogFormat("OnPlayerDisconnected {0}", player);
			}
		}
		#endregion 

		#region Server Callbacks and Events

		/// <summary>
		/// Called on the server when a client disconnects.
		/// </summary>
		/// <param name="conn"></param>
		public override void OnServerDisconnect(NetworkConnection conn)
		{
			if (debug)
			{
				Debug.Log("UNetManager.OnServerDisconnect - a client has disconnected on the server");
			}

			if (debug)
			{
				Debug.LogFormat("Remove connection [{0}] from steam authentication.", conn.connectionId);
			}

			// Steam authorisation and lobby player data are released first, whether or not the
			// connection had a player.
			if (SteamManager.GameAuthentication != null)
			{
				SteamManager.GameAuthentication.RemoveAuthorisedPlayer(conn.connectionId);
			}

			if(LobbyNetworkManager.Instance != null)
			{
				LobbyNetworkManager.Instance.PlayerDisconnected(conn.connectionId);
			}

			// The base disconnect handling runs only when the connection owns at least one player,
			// after that player's XPlayer has been removed.
			if (conn.playerControllers != null)
			{
				if (conn.playerControllers.Count > 0)
				{
					PlayerController player = conn.playerControllers[0];
					if (player != null && player.gameObject != null)
					{
						XPlayer xPlayer = player.gameObject.GetComponent<XPlayer>();
						if (xPlayer != null)
						{
							xPlayer.Remove();
						}
					}
					base.OnServerDisconnect(conn);
				}
			}
			UpdateBroadcastData();
		}

		#endregion

		public void ExitGame()
		{
			if (debug)
			{
				Debug.Log("UNetManager::ExitGame");
			}

			// A host shuts everything down; a pure client only asks to remove its player with
			// controller ID 0.
			if (NetworkClient.active)
			{
				if (NetworkServer.localClientActive)
				{
					if (debug)
					{
						Debug.Log("localClientActive - shut it all down");
					}
					ShutDownNetwork(); //telling it to stop a host will also disconnect the client
				}
				else
				{
					if (debug)
					{
						Debug.Log("####ExitGame- calling clientscene removeplayer");
					}
					ClientScene.RemovePlayer(0);
				}
			}
		}

		/// <summary>
		/// This method should be called after: level load, post processing etc, but before UI sorrounds. 
		/// </summary>
		public void FinishLoading()
		{
			if (debug)
			{
				Debug.Log("UNetManager::FinishLoading");
			}

			if (_isLoadingDirect)
			{
				_isLoadingDirect = false;
			}

			// A new hints manager is instantiated on every call.
			Instantiate(hintsManagerPrefab, Vector3.zero, Quaternion.identity);

			UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
		}

		void UpdateNetworkManagerHUD()
		{
			//Update the GUI to show or hide
			if (Debug.isDebugBuild && NetworkManagerHUD != null && toggleHUDKey != KeyCode.None && Input.GetKeyDown(toggleHUDKey))
			{
				NetworkManagerHUD.enabled = !NetworkManagerHUD.enabled;
			}
		}

		public string LocalIPAddress()
		{
			// Takes the first IPv4 address from this host's DNS entry. If none is found or it is
			// loopback, the network interfaces are scanned for an IPv4 address instead. Each stage
			// catches its own exceptions, so the result is empty when both stages fail.
			string localIP = string.Empty;
			try
			{
				string hostname = Dns.GetHostName();
				if(hostname == null)
				{
					hostname = string.Empty;
				}
				IPHostEntry host = Dns.GetHostEntry(hostname);
				foreach (IPAddress ip in host.AddressList)
				{
					if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					{
						localIP = ip.ToString();
						if(debug)
						{
							Debug.LogFormat("LocalIPAddress using GetHostEntry: {0}", localIP);
						}
						break;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarningFormat("LocalIPAddress exception: {0}", e.Message);
			}

			try
			{
				if (string.IsNullOrEmpty(localIP) || localIP.Equals("127.0.0.1"))
				{
					foreach (System.Net.NetworkInformation.NetworkInterface interf in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
					{
						foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addr in interf.GetIPProperties().UnicastAddresses)
						{
							if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
							{
								localIP = addr.Address.ToString();
								if(debug)
								{
									Debug.LogFormat("LocalIPAddress using network interfaces: {0}", localIP);
								}
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarningFormat("LocalIPAddress exception: {0}", e.Message);
			}

			if(debug)
			{
				Debug.LogFormat("LocalIPAddress: {0}", localIP);
			}
			return localIP;
		}

		/// <summary>
		/// This is the most reliable way to get public ip, though it might not and should not last.
		/// </summary>
		public string PublicIPAddress(string url = "http://bot.whatismyipaddress.com/")
		{
			// Downloads the address text from the given service and blocks until it arrives. On
			// any failure it retries once with a fallback service, and returns the loopback
			// address if that also fails.
			string publicIPAddressStr = null;
			try
			{
				WebClient client = new WebClient();
				publicIPAddressStr = client.DownloadString(url);
				return publicIPAddressStr;
			}
			catch (Exception )
			{
				string failsafeUrl = "http://checkip.amazonaws.com/";
				if (url.Equals(failsafeUrl))
				{
					return "127.0.0.1";
				}
				return PublicIPAddress(failsafeUrl);
			}
		}

		/// <summary>
		/// Sets up the game details and the server type for a new game.
		/// </summary>
		/// <param name="hostPort">Networking Port to Host On</param>
		public bool CreateGame(int hostPort, ServerType serverType, string onlineSceneToLoad, string serverName, LevelType level,int gameMode, string password)
		{
			if (debug)
			{
				Debug.Log("UNetManager::CreateGame");
			}

			// Arcade games keep the fixed name and an empty password; other types use the given
			// name and password. Relay names pack extra fields: name Foo, level 3 and mode 1 give
			// Foo::3::1::V, where V is VersionNumber.Instance.Version.
			onlineScene = onlineSceneToLoad;
			networkPort = hostPort;
			
			string gameName = "Project: X";
			string gamepassword = string.Empty;

			if (serverType != ServerType.Arcade)
			{
				matchName = serverName;
				gameName = serverName;

				if (serverType == ServerType.Relay)
				{
					gameName = string.Format("{0}::{1}::{2}::{3}", serverName, (int)level, gameMode, VersionNumber.Instance.Version);
				}

				gamepassword = password;

			}

			// Match size and game size are both fixed at 8 players.
			matchSize = 8;
			gameDomain = VersionNumber.Instance.Build;

			// Internet MM configuration data
			this.gameName = gameName;
			this.gameSize = 8;
			this.gameAdvertise = true;
			this.MatchPassword = gamepassword;
			// Non-relay passwords are encrypted with XORKey before storing, and an empty one stays
			// empty. Relay passwords stay plain because they are passed straight to CreateMatch.
			if (serverType != ServerType.Relay)
			{
				if (!string.IsNullOrEmpty(gamepassword))
				{
					this.gamePassword = SSTCryptographer.Encrypt(gamepassword, XORKey, true);
				}
				else
				{
					this.gamePassword = string.Empty;
				}
			}
			else
			{
				this.gamePassword = gamepassword;
			}
				

			// Both lookups run synchronously here, and the public one makes a blocking web
			// request.
			this.gamePrivateAddress = LocalIPAddress();
			this.gamePublicAddress = PublicIPAddress();
			this.gameMode = gameMode;

			// Only sets GameType; StartGame must be called afterwards to actually start anything.
			CreateServer(serverType);

			return true;
		}

		void CreateServer(ServerType serverType = ServerType.None)
		{
			if (debug)
			{
				Debug.LogFormat("UNetManager::CreateServer - Server Type: {0}", serverType);
			}

			// Maps the requested server type to a hosting GameType; None or any unlisted type
			// falls back to LanHost.
			switch (serverType)
			{
				case ServerType.Arcade:
					{
						GameType = CreatedGameType.Arcade;
						break;
					}
				case ServerType.Dedicated:
					{
						GameType = CreatedGameType.DedicatedServer;
						break;
					}
				case ServerType.DedicatedLAN:
					{
						GameType = CreatedGameType.DedicatedServerLAN;
						break;
					}
				case ServerType.Listen:
					{
						GameType = CreatedGameType.ListenHost;
						break;
					}
				case ServerType.Relay:
					{
						GameType = CreatedGameType.RelayHost;
						break;
					}
				case ServerType.Lan:
					{
						GameType = CreatedGameType.LanHost;
						break;
					}
				default:
					{
						if (debug)
						{
							Debug.Log("Start server called with invalid server type");
						}
						GameType = CreatedGameType.LanHost;
						break;
					}
			}
		}

		public void JoinServer(ServerType serverType, LevelType level, NetworkID networkId = NetworkID.Invalid)
		{
			if (debug)
			{
				Debug.Log("UNetManager::JoinServer");
			}
			
			// Sets the client GameType; only relay joins record the network ID.
			switch (serverType)
			{
				case ServerType.Dedicated:
					{
						GameType = CreatedGameType.DedicatedClient;
						break;
					}
				case ServerType.Listen:
					{
						GameType = CreatedGameType.ListenClient;
						break;
					}
				case ServerType.Lan:
					{
						GameType = CreatedGameType.LanClient;
						break;
					}
				case ServerType.Relay:
					{
						GameType = CreatedGameType.RelayClient;
						relayNetworkId = (ulong)networkId;
						break;
					}

				default:
					{
						if (debug)
						{
							Debug.LogWarning("Join Server has invalid Server type");
						}
						GameType = CreatedGameType.None;
						break;
					}
			}

			// Copies the password last stored by CreateGame or SetPassword, then stops LAN
			// discovery because a server has been chosen.
			MatchPassword = gamePassword;

			if (debug)
			{
				Debug.LogFormat("JoinServer - GameType: {0}, networkAddress: {1}, networkPort: {2}, onlineScene: {3}, serverMap: {4}", GameType, networkAddress, networkPort, onlineScene, level.ToString());
			}

			StopDiscovery();
		}

		public void StartGame()
		{
			if (debug)
			{
				Debug.Log("UNetManager::StartGame");
			}
			// Dispatches on GameType; None, Arcade and any unlisted type start arcade mode.
			switch (GameType)
			{
				case CreatedGameType.DedicatedServer:
					{
						StartDedicated();
						break;
					}
				case CreatedGameType.DedicatedServerLAN:
					{
						StartDedicatedLAN();
						break;
					}
				case CreatedGameType.DedicatedClient:
					{
						JoinDedicated();
						break;
					}
				case CreatedGameType.ListenHost:
					{
						StartListen();
						break;
					}
				case CreatedGameType.ListenClient:
					{
						JoinListen();
						break;
					}
				case CreatedGameType.RelayHost:
					{
						StartRelay();
						break;
					}
				case CreatedGameType.RelayClient:
					{
						JoinRelay();
						break;
					}
				case CreatedGameType.LanHost:
					{
						StartLan();
						break;
					}
				case CreatedGameType.LanClient:
					{
						JoinLan();
						break;
					}
				default:
					{
						StartArcadeMode();
						break;
					}
			}
		}

		void StartArcadeMode()
		{
			// Arcade hosts on loopback with a single connection. If the host fails to start, the
			// loading screen is closed and nothing else runs.
			this.networkAddress = "127.0.0.1";
			this.maxConnections = 1;

			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Arcade Mode", onlineScene);
			}
			NetworkClient client = StartHost();

			if (client == null)
			{
				UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
				return;
			}
		}

		void StartDedicated()
		{
			// Uses the public address and game size, forwards ports only when the level manager
			// reports dedicated, then starts the server and registers it with Steam. The loading
			// screen closes whether or not the server started.
			networkAddress = gamePublicAddress;
			maxConnections = (int)gameSize;

			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Dedicated - IP Address: {1} ...", onlineScene, gamePublicAddress);
			}

			OutputServerDetailsToConsole();

			SetHasResetBotNames(false);

			if(LevelManager.Instance.ServerType == ServerType.Dedicated)
			{ 
				ForwardPorts();
			}

			bool serverStarted = StartServer();

			if (SteamManager.GameSteamServer != null)
			{
				if (!SteamManager.GameSteamServer.InitialiseInternetServer())
				{
					//failed to connect to server list on steam
				}
			}

			UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
		}

		void StartDedicatedLAN()
		{
			// LAN dedicated servers use the private address, skip port forwarding and Steam, and
			// fill the broadcast data with a human count of 1.
			networkAddress = gamePrivateAddress;
			maxConnections = (int)gameSize;

			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Host on Dedicated LAN - IP Address: {1} ...", onlineScene, gamePrivateAddress);
			}

			OutputServerDetailsToConsole();

			SetHasResetBotNames(false);

			StartServer();
			UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
			SetBroadcastData(gamePrivateAddress, networkPort, gameName, gamePassword, onlineScene, gameMode, 1, (int)gameSize, InGame(), averageServerRating);
		}

		void JoinDedicated()
		{
			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Client On Dedicated...ip {1}", onlineScene, networkAddress);
			}
			StartClient();
		}
		#region Listen

		void StartListen()
		{
			networkAddress = gamePublicAddress;
			maxConnections = (int)gameSize;

			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Listen (Hosted) - IP Address: {1} ...", onlineScene, gamePublicAddress);
			}
			OutputServerDetailsToConsole();
			SetHasResetBotNames(false);
			// If the host fails, matchmaking is told and nothing else runs. The loading screen is
			// closed here only when Steam registration fails.
			NetworkClient hostClient = StartHost();
			if(hostClient == null)
			{
				MatchmakingManager.Instance.FailedToCreateGame();
				return;
			}

			if (SteamManager.GameSteamServer != null)
			{
				if (!SteamManager.GameSteamServer.InitialiseInternetServer())
				{
					//failed to connect to server list on steam
					UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
				}
			}
		}

		void JoinListen()
		{
			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Client On Listen (Hosted)...ip {1}", onlineScene, networkAddress);
			}
			StartClient();
		}
		#endregion

		#region Relay
		void StartRelay()
		{
			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Match ...", onlineScene);
			}
			// Opens the matchmaker and creates the match; OnMatchCreate records its ID and lets
			// the base continue.
			maxConnections = (int)gameSize;

			StartMatchMaker();
			gameEloScore = 0;
			matchMaker.CreateMatch(gameName, gameSize, gameAdvertise, gamePassword, gamePublicAddress, gamePrivateAddress, gameEloScore, gameDomain, OnMatchCreate);
		}

		void JoinRelay()
		{
			// Needs relayNetworkId from JoinServer; OnJoinedMatch handles the result.
			if (relayNetworkId != ulong.MaxValue)
			{
				matchMaker.JoinMatch((NetworkID)relayNetworkId, matchPassword, PublicIPAddress(), LocalIPAddress(), 0, VersionNumber.Instance.Build, OnJoinedMatch);
			}
		}
		#endregion

		#region Lan

		void StartLan()
		{
			// Hosts on the private address and fills the broadcast data only after the host has
			// started.
			networkAddress = gamePrivateAddress;
			maxConnections = (int)gameSize;

			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Host - IP Address: {1} ...", onlineScene, gamePrivateAddress);
			}

			if (debug)
			{
				Debug.LogFormat("StartLan - networkAddress: {0}, networkPort: {1}, onlineScene: {2}, maxConnections: {3}", networkAddress, networkPort, onlineScene, maxConnections);
			}

			SetHasResetBotNames(false);


			NetworkClient client = StartHost();

			if (client == null)
			{
				MatchmakingManager.Instance.FailedToCreateGame();
				return;
			}

			SetBroadcastData(gamePrivateAddress, networkPort, gameName, gamePassword, onlineScene, gameMode, 1, (int)gameSize, InGame(), averageServerRating);
		}

		void JoinLan()
		{
			if (debug)
			{
				Debug.LogFormat("Loading Level [{0}] - Starting Client on Lan...", onlineScene);
			}

			StartClient();
		}
		#endregion

		#region Server Details / Matchmaker Callbacks
		public void OutputServerDetailsToConsole()
		{
			// Prints nothing while gameName is empty. The IP shown is the private address for LAN
			// hosts, the public one for dedicated or listen hosts, and loopback otherwise; the map
			// is the localised current level name when a level is loaded.
			if(gameName != string.Empty)
			{
				string serverIP = "127.0.0.1";
				if (GameType == CreatedGameType.LanHost)
				{
					serverIP = gamePrivateAddress;
				}
				else if (GameType == CreatedGameType.DedicatedServer || GameType == CreatedGameType.DedicatedServerLAN || GameType == CreatedGameType.ListenHost)
				{
					serverIP = gamePublicAddress;
				}

				UConsole.Log(string.Format("Server Name: {0}", gameName));
				UConsole.Log(string.Format("Server IP: {0}", serverIP));
				UConsole.Log(string.Format("Server Port: {0}", networkPort));
				string mapName = onlineScene;
				if (LevelManager.Instance.CurrentLevel != LevelType.None)
				{
					mapName = LevelManager.Instance.GetLevelLocalisedName(LevelManager.Instance.CurrentLevel);
				}
				UConsole.Log(string.Format("Server Map: {0}", mapName));
			}
		}

		public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (debug)
			{
				Debug.LogFormat("OnMatchCreate - address {0} port {1} Using Relay? {2}", matchInfo.address, matchInfo.port, matchInfo.usingRelay.ToString());
			}

			// Only a successful creation records the match ID for a later DestroyMatch and hands
			// over to the base.
			if (success)
			{
				matchNetID = (ulong)matchInfo.networkId;
				base.OnMatchCreate(success, extendedInfo, matchInfo);
			}
		}

		public void OnMatchCreateDedicated(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (debug)
			{
				Debug.LogFormat("OnMatchCreateDedicated - address {0} port {1} Using Relay? {2}", matchInfo.address, matchInfo.port, matchInfo.usingRelay.ToString());
			}

			// Stores the match's access token before starting a server-only match from its info.
			if (success)
			{
				matchNetID = (ulong)matchInfo.networkId;
				Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);
				StartServer(matchInfo);
			}
		}

		/// <summary>
		/// Callback to respond to the client when joining a match is successful
		/// Follow up of OnClientJoin
		/// </summary>
		public void OnJoinedMatch(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (debug)
			{
				Debug.Log("OnJoinedMatch");
			}
			if (!success)
			{
				UILoadingScreenManager<XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
				return;
			}

			// Without a stored token, the base OnMatchJoined handles the join; with one, the
			// client starts directly from the match info.
			NetworkAccessToken aToken = Utility.GetAccessTokenForNetwork(matchInfo.networkId);
			if (aToken == null)
			{
				OnMatchJoined(success, extendedInfo, matchInfo);
			}
			else
            {
				StartClient(matchInfo);
			}
		}
		#endregion

		void OnDestroy()
		{
			// Networking is torn down before the commands and the event registered in Init are
			// removed.
			ShutDownNetwork();
			UnregisterConCommands();

			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ServerDataNeedsUpdated), ServerBroadcastDetailsNeedUpdated);
		}

		protected internal void OnApplicationQuit()
		{
			// Set first, so the Instance getter returns null to anything running during shutdown.
			applicationIsQuitting = true;
			ShutDownNetwork();
		}

		public void ReloadOfflineSceneIfNetworkInactive()
		{
			// Loads offlineScene through Instance when a dedicated server has already shut down or
			// no network is active.
			var shouldReloadOfflineScene = hasShutdownNetwork || !isNetworkActive;
			if (shouldReloadOfflineScene)
			{
				SceneManager.LoadScene(Instance.offlineScene);
			}
		}

		public void ShutDownNetwork(bool returnToMainMenu = false, bool prepareForReconnect = false)
		{
			if(ConsoleManager.Instance != null)
			{
				ConsoleManager.Instance.LocalInGameplay = false;
			}

			if (debug)
			{
				Debug.Log("UNetManager::ShutDownNetwork");
			}

			// The main-menu loading screen starts even when the early return below skips
			// everything else.
			if (returnToMainMenu)
			{
				UILoadingScreenManager<XUILoadingScreenManager>.Instance.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);
			}

			// Returns early when already shut down or inactive, so repeated calls from error and
			// disconnect handlers do nothing further.
			if (hasShutdownNetwork || !isNetworkActive)
			{
				return;
			}

			if (SteamManager.Instance)
			{
				if (SteamManager.GameAuthentication != null)
				{
					SteamManager.GameAuthentication.Shutdown();
				}

				if (SteamManager.GameSteamServer != null)
				{
					SteamManager.GameSteamServer.ShutdownInternetServer();
				}

				// The server lobby is kept when preparing to reconnect or when the pending
				// connection is a host change; otherwise it is left.
				if(SteamManager.LobbyManager != null && !prepareForReconnect)
				{
					if(MatchmakingManager.Instance == null || MatchmakingManager.Instance.ConnectServerWhenReady == null || !MatchmakingManager.Instance.ConnectServerWhenReady.HostChanging)
					{ 
						SteamManager.LobbyManager.LeaveLobby(SteamManager.LobbyManager.ServerLobby);
					}
				}
			}

			if(MatchmakingManager.Instance != null) { 
				MatchmakingManager.Instance.ConnectingServer = null;
			}
			
			StopDiscovery();

			if (NetworkServer.active)
			{
			
				NetworkServer.ClearLocalObjects();
				// The matchmaker match is destroyed only if this server created one.
				if (matchMaker != null && matchNetID != ulong.MaxValue)
				{
					matchMaker.DestroyMatch((NetworkID)matchNetID, 0, null);
				}

				// StopHost is used when a local client shares this process; it stops that client
				// too.
				if (NetworkServer.localClientActive)
				{
					StopHost();
				}
				else
				{
					StopServer();
				}

				// Spawners, handlers and connection stats are cleared, so a later server starts
				// from an empty state.
				NetworkServer.ClearSpawners();
				NetworkServer.ClearHandlers();
				NetworkServer.Reset();

				NetworkServer.ResetConnectionStats();
			}

			if (NetworkClient.active)
			{
				StopClient();
			}
			
			// Only dedicated servers latch hasShutdownNetwork, so later calls return early for
			// them.
			if(IsDedicatedServer)
			{ 
				hasShutdownNetwork = true;
			}

			averageServerRating = -1;
		}
		#region Network Discovery Functions

		/// <summary>
		/// Sets the broadcast data that each client will receive when the broadcast message is heard
		/// </summary>
		/// <returns>success</returns>
		public bool SetBroadcastData(string ipAddress, int netPort, string serverName, string password, string mapName, int gameMode, int humanPlayers, int maxPlayers, bool inGame, float rating)
		{
			// Returns false when no discovery component is assigned.
			if (netDiscovery != null)
			{
				//colons are used to splits bits of info by this script and are stripped of user supplied input to prevent invalid data from being passed
				serverName = serverName.Replace(':', ' ');

				if(password != null)
				{ 
					password = password.Replace(':', ' ');

				}

				if(password == null)
				{
					password = string.Empty;
				}

				//reordered for hopeful repackaging later. keep subsections consistent (<server details> <map script> <player info> )
				netDiscovery.broadcastData = string.Format("{11}{8}{0}{8}{1}{8}{2}{8}{3}{8}{4}{8}{5}{8}{6}{8}{7}{8}{9}{8}{10}" , ipAddress, netPort, serverName, password, mapName, gameMode, humanPlayers, maxPlayers, ':', Instance.InGame() ? "in_game" : "lobby", rating, lanIdentifierName);

				if (debug)
				{
					Debug.LogFormat("SetBroadcastData {0}", netDiscovery.broadcastData);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts this instance broadcasting its details so that clients on the network can hear them
		/// </summary>
		public void StartDiscoveryBroadcasting()
		{
			// Relay configs do not use local server lists, so nothing is broadcast for them.
			if (ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.serverType == (int)ServerType.Relay)//relay doesn't use local server lists
			{
				return;
			}
			bool shouldStartAsBroadcaster = false;

			if (debug)
			{
				Debug.LogFormat("StartDiscoveryBroadcasting");
			}

			if (netDiscovery != null)
			{
				// Discovery running in client mode is stopped before it restarts as a server.
				if (netDiscovery.running && netDiscovery.isClient)
				{
					if (debug)
					{
						Debug.LogFormat("netDiscovery.isClient == true");
					}
					
					//no longer acting as a client, so stop broadcasting
					netDiscovery.StopBroadcast();
					shouldStartAsBroadcaster = true;
				}

				if (debug)
				{
					Debug.LogFormat("StartDiscoveryBroadcasting shouldStartAsBroadcaster {0} || netDiscovery.running {1} || restartBroadcasting = {2}", shouldStartAsBroadcaster, netDiscovery.running, restartBroadcasting);
				}

				if (shouldStartAsBroadcaster || !netDiscovery.running)
				{
					// Starting is deferred while a restart is pending; UpdateRestartBroadcasting
					// starts it once the transport is idle.
					if (!restartBroadcasting)
					{ 
						netDiscovery.Initialize();
						netDiscovery.StartAsServer();
					}
				}
			}
		}

		/// <summary>
		/// Starts this instance listening to clients to hear when brodcasting servers send their messages out
		/// </summary>
		public bool StartDiscoveryListening()
		{
			// Mirrors StartDiscoveryBroadcasting for client mode, without the restart gate. It
			// returns whether discovery is running afterwards.
			bool shouldStartAsBroadcaster = false;
			if (netDiscovery != null)
			{
				if (netDiscovery.running && netDiscovery.isServer)
				{
					//no longer acting as a server, so stop broadcasting
					netDiscovery.StopBroadcast();
					shouldStartAsBroadcaster = true;
				}

				if (shouldStartAsBroadcaster || !netDiscovery.running)
				{
					netDiscovery.Initialize();
					netDiscovery.StartAsClient();
				}
				return netDiscovery.running;
			}
			return false;
		}

		/// <summary>
		/// Stops the instance from either broadcasting or listening to lan details
		/// </summary>
		public void StopDiscovery()
		{
			if (netDiscovery != null && netDiscovery.running)
			{
				netDiscovery.StopBroadcast();
			}
		}

		void ServerBroadcastDetailsNeedUpdated()
		{
			// Handler for the event registered in Init; only servers rebuild the broadcast data.
			if(NetworkServer.active)
			{ 
				UpdateBroadcastData();
			}
		}

		void UpdateBroadcastData()
		{
			//if server, someone has joined or left so hosts need to update their number
			if (gameName != string.Empty)
			{
				// Uses matchName and the live numPlayers and matchSize, whereas the start paths
				// pass gameName and a human count of 1.
				string serverIP = "127.0.0.1";
				if (Instance.GameType == CreatedGameType.LanHost || Instance.GameType == CreatedGameType.DedicatedServerLAN)
				{
					serverIP = gamePrivateAddress;
				}
                else if (GameType == CreatedGameType.DedicatedServer || GameType == CreatedGameType.ListenHost)
                {
					serverIP = gamePublicAddress;
                }

				SetBroadcastData(serverIP, networkPort, matchName, gamePassword, onlineScene, gameMode, numPlayers, (int)matchSize, InGame(), averageServerRating);

				//if currently running without changing data then stop and continue service with updated scene and data
				if (netDiscovery.running)
				{
					netDiscovery.StopBroadcast();
					restartBroadcasting = true;

					if (debug)
					{
						Debug.LogFormat("UpdateBroadcastData netDiscovery.running {0} || restartBroadcasting = {1}", netDiscovery.running, restartBroadcasting);
					}
				}
			}

			// The Steam flag is raised even when gameName is empty.
			XSteamServer.ServerDataNeedsUpdating = true;
		}

		void UpdateRestartBroadcasting()
		{
			// Restarts server-mode discovery only after the transport confirms no broadcast is
			// running, so the stop issued by UpdateBroadcastData has completed first.
			if(netDiscovery != null && !netDiscovery.running && restartBroadcasting)
			{
				bool runningCheck = NetworkTransport.IsBroadcastDiscoveryRunning();
				if (debug)
				{
					Debug.LogFormat("UpdateRestartBroadcasting netDiscovery.running {0} || restartBroadcasting = {1} || NetTransportCheck = {2}", netDiscovery.running, restartBroadcasting, runningCheck);
				}

				if(!runningCheck)
				{
					restartBroadcasting = false;
					netDiscovery.StartAsServer();
				}
			}
		}
		#endregion Network Discovery

		void CleanupGame()
		{
			// Runs when the server or the client stops.
			CleanupLevel();
			CleanupGameSingletons();
		}

		void CleanupLevel()
		{
		}

		void CleanupGameSingletons()
		{
			// Raised around the terminations so Instance lookups made during them skip the scene
			// search, then lowered again.
			gameIsQuitting = true;

			if (ConsoleManager.Instance != null)
			{
				ConsoleManager.Instance.Terminate();
			}

			if (PlayerManager.Instance != null)
			{
				PlayerManager.Instance.Terminate();
			}

			if (HonourManager.Instance != null)
			{
				HonourManager.Instance.Terminate();
			}

			if (InteractionManager.Instance != null)
			{
				InteractionManager.Instance.Terminate();
			}

			if (EndGameManager.Instance != null)
			{
				EndGameManager.Instance.Terminate();
			}
			gameIsQuitting = false;
		}

		public string GetServerName()
		{
			// For relay games this includes the packed level, mode and version.
			return gameName;
		}

		public string GetGameMode()
		{
			return gameMode.ToString();
		}

		public void SetGameMode(int gameMode)
		{
			// Pushes the new mode to the LAN broadcast data and, outside arcade, to the Steam
			// server tags.
			this.gameMode = gameMode;
			UpdateBroadcastData();

			if(!IsArcadeMode && SteamManager.GameSteamServer != null) { 
				SteamManager.GameSteamServer.UpdateGameTagsAndDescription();
			}
		}

		public bool IsPasswordProtected()
		{
			// Compares with string.Empty, so a null password counts as protected.
			return gamePassword != string.Empty;
		}

		public string GetPassword()
		{
			// May hold the encrypted form stored by CreateGame or the plain value given to
			// SetPassword.
			return gamePassword;
		}

		public void SetPassword(string pwd)
		{
			gamePassword = pwd;
		}

		public int GetMaxPlayers()
		{
			return (int)gameSize;
		}

		public bool IsQuickPlayGame()
		{
			// Any non-empty stored password, encrypted or not, excludes the game.
			if(!IsArcadeMode && (GetPassword() == string.Empty)) //arcade and passworded games can't participate in quickplay
			{ 
				return true;
			}

			return false;
		}

		public bool ArePortsBeingForwarded()
		{
			// True only while a server runs and the NAT helper reports that it is forwarding a
			// port.
			if(NetworkServer.active)
			{
				if(natHelper != null) { 
					if(natHelper.isForwardingPort)
					{
						return true;
					}
				}
			}

			return false;
		}

		#region Url Functionality

		public void AttemptGameJoinOrChange(bool isFirstTime = true)
		{
			// A command-line start only records the target and starts a server query; the splash
			// scene is still loaded on the first call.
			if(TryStartFromCommandLine())
			{
				if (debug)
				{
					Debug.Log("Started from command line...");
				}
			}

			if (isFirstTime)
			{
				SceneManager.LoadScene(splashScreenName);
			}
		}

		/// <summary>
		/// Checks the current command line for any incomming startup settings
		/// see https://docs.unity3d.com/Manual/CommandLineArguments.html
		/// </summary>
		public bool TryStartFromCommandLine()
		{
			if (debug)
			{
				Debug.Log("UNet Manager - Parsing Command Line ...");
			}

			if (CommandLine.Instance.HasParam("connect"))
			{
				string connectStr = CommandLine.Instance.GetParamValue("connect");
				string password = string.Empty;

				// password takes precedence over secpass. A secpass value is decrypted with
				// XORKey, the same key CreateGame encrypts with.
				if(CommandLine.Instance.HasParam("password"))
				{
					password = CommandLine.Instance.GetParamValue("password");
				}
				else if(CommandLine.Instance.HasParam("secpass"))
				{
					password = CommandLine.Instance.GetParamValue("secpass");
					password = SSTCryptographer.Decrypt(password, XORKey, true);
				}

				if (debug) {
					Debug.LogFormat("connectStr = {0}", connectStr);
				}
				if (!string.IsNullOrEmpty(connectStr))
				{
					if (StartConnectFromCommandLineParam(connectStr, password))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Grab the connection string from the input parameter and join the server with the requested IP and port
		/// </summary>
		/// <returns>flase if error</returns>
		bool StartConnectFromCommandLineParam(string connectStr, string password)
		{
			if (debug)
			{
				Debug.LogFormat("Connect From Command Line Param: {0}", connectStr);
			}
			Regex rgx = new Regex(":", RegexOptions.IgnoreCase);
			string[] parts = rgx.Split(connectStr, 2);
			if (parts.Length == 2)
			{
				string ipAddressStr = parts[0];
				IPAddress address;
				if (IPAddress.TryParse(ipAddressStr, out address))
				{
					string portStr = parts[1];
					int port = 0;
					if (Int32.TryParse(portStr, out port))
					{
						//attempt to connect using the parsed ip address and port
						networkAddress = ipAddressStr;
						networkPort = port;
						if (debug)
						{
							Debug.LogFormat("Connect From Command Line - IP Address: {0}, Port: {1}", ipAddressStr, portStr);
						}

						// Sets the target and starts a Steam server query; the actual join
						// decision is made in HandleServerRequestSuccess.
						StartRequestServerInfo(networkAddress, port);
						SetPassword(password);
						_isLoadingDirect = true;
						return true;
					}
					else
					{
						if (debug)
						{
							Debug.LogErrorFormat("Connect From Command Line - Port is Invalid: {0}", portStr);
						}
					}
				}
				else
				{
					if (debug)
					{
						Debug.LogErrorFormat("Connect From Command Line - IP Address is Invalid: {0}", ipAddressStr);
					}
				}
			}
			return false;
		}

		void StartRequestServerInfo(string ipAddressStr, int port)
		{
			if (debug)
			{
				Debug.LogFormat("UNetManager - Starting Request for Server Info - IP: {0}, Port: {1}", ipAddressStr, port);
			}

			if(startSteamServerList == null)
			{ 
				startSteamServerList = new SteamServerList();
			}

			// Both result handlers are registered before the request so either outcome is caught,
			// and each handler unregisters both.
			EventHandler.RegisterEvent<ServerDetails>(Events.GetEventIDString(EventID.SteamServerRequestSuccess), HandleServerRequestSuccess);
			EventHandler.RegisterEvent<string>(Events.GetEventIDString(EventID.SteamServerRequestFailed), HandleServerRequestFailed);
			startSteamServerList.RequestServerDetails(ipAddressStr, (ushort)port, string.Empty);
		}

		/// <summary>
		/// Once we have information on the server via a2s query (A2S_INFO Valve Server Query) to check if it is ok to join
		/// </summary>
		void HandleServerRequestSuccess(ServerDetails serverInfo)
		{
			// Both handlers are removed first, so each request is handled only once.
			EventHandler.UnregisterEvent<ServerDetails>(Events.GetEventIDString(EventID.SteamServerRequestSuccess), HandleServerRequestSuccess);
			EventHandler.UnregisterEvent<string>(Events.GetEventIDString(EventID.SteamServerRequestFailed), HandleServerRequestFailed);

			//Time to join the new server that we are connecting directly to from command line
			//if we are not connected to an internet MP server (don't leave a MP host to join arcade host - the game gets confused)

			if(UISceneManager.Instance.UIIsActive)//can join on mainmenu
			{
				// From the menu with no active game, the join happens now. Otherwise the server is
				// saved for later and the current game is shut down with a return to the main
				// menu.
				if(CanJoinOtherServer())
				{
					MatchmakingManager.Instance.ConnectToServer(serverInfo);
				}
				else
				{ 
					MatchmakingManager.Instance.ConnectServerWhenReady = serverInfo;
					ShutDownNetwork(true);
				}
			}
			else
			{
				//we are loading on mainmenu with a url, so just join up when mainmenu is loaded and ready.
				MatchmakingManager.Instance.ConnectServerWhenReady = serverInfo;
			}
		}

		void HandleServerRequestFailed(string failReason)
		{
			Debug.LogErrorFormat("{0} - IP: {1}, Port: {2}", failReason, networkAddress, networkPort);
			EventHandler.UnregisterEvent<ServerDetails>(Events.GetEventIDString(EventID.SteamServerRequestSuccess), HandleServerRequestSuccess);
			EventHandler.UnregisterEvent<string>(Events.GetEventIDString(EventID.SteamServerRequestFailed), HandleServerRequestFailed);
		}

		/// <summary>
		/// Are we in an internet MP game, or on arcade or mainmenu?
		/// </summary>
		internal bool CanJoinOtherServer()
		{
			// Any active client or server blocks joining, as does an active scene that maps to a
			// real level. The check relies on playable levels ordering after None in LevelType.
			if(NetworkClient.active || NetworkServer.active)
			{
				return false;
			}

			LevelType level = LevelManager.Instance.GetLevelFromSceneName(SceneManager.GetActiveScene().name);
			if (level > LevelType.None)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region Stat Update Functions

		void UpdateStats()
		{
			// Update stats value in every second.
			bool shouldUpdateStats = false;
			// With continuous updates on, every frame counts as an update; otherwise one fires
			// each time accumulated deltaTime exceeds statsUpdateTime. The four text objects
			// follow showStats, and the panel shows when debugDrawStats or showStats is set.
			if (continuousUpdates == true)
			{
				shouldUpdateStats = true;
			}
			else
			{
				statsCurrentTime += Time.deltaTime;
				if (statsCurrentTime > statsUpdateTime)
				{
					shouldUpdateStats = true;
					statsCurrentTime = 0f;
					statsCurrentStep++;
				}
			}

			if (netPacketsSendRateStatsText != null)
			{
				netPacketsSendRateStatsText.gameObject.SetActive(showStats);
			}

			if (netPacketsReceiveRateStatsText != null)
			{
				netPacketsReceiveRateStatsText.gameObject.SetActive(showStats);
			}
			
			if (netLostPacketsStatsText != null)
			{
				netLostPacketsStatsText.gameObject.SetActive(showStats);
			}
			
			if (netMessagesStatsText != null)
			{
				netMessagesStatsText.gameObject.SetActive(showStats);
			}

			if (debugPacketStats || showStats || outputStats)
			{
				if (shouldUpdateStats)
				{
				}
			}

			if (netStatsObj != null)
			{
				netStatsObj.SetActive(debugDrawStats || showStats);
			}
		}
		#endregion //Stat Update Functions

		#region Helper Functions

		public GameObject FindLocalObject(NetworkInstanceId netID)
		{
			GameObject netTargetObj = null;
			// The server looks up its own spawned objects; a pure client searches the client
			// scene.
			if (NetworkServer.active)
			{
				netTargetObj = NetworkServer.FindLocalObject(netID);
			}
			else
			{
				netTargetObj = ClientScene.FindLocalObject(netID);
			}

			return netTargetObj;
		}
		#endregion

		#region Ping
		public int GetPing()
		{
			// Round-trip time from the UNet client, or 0 when no client exists.
			if(client != null)
			{ 
				return client.GetRTT();
			}
			return 0;
		}
		#endregion

		#region Reservation

		/// <summary>
		/// Counts up the number of players expecting to join, including people already in the game, and reservation holders.
		/// </summary>
		private int GetNumberOfExpectedPlayers()
		{
			// Example: numPlayers 3, with reservations of 2 members made 10 seconds ago and 4
			// members made 90 seconds ago, gives 3 + 2 = 5, and the older reservation is expired
			// and removed. Walking backwards lets entries be removed without skipping any.
			DateTime TimeOfExpiredRequests = DateTime.UtcNow - TimeSpan.FromSeconds(60);
			// reservations have a 60 second lifespan, so ones that are heard that are older are just thrown out
			int connectedPlayers = numPlayers;

			// Clean out expired reservations
			for (int i = lobbyReservations.Count - 1 ; i >=0 ; i--)
			{
				LobbyReservation reservation = lobbyReservations[i];
				if (reservation.TimeOfRequest < TimeOfExpiredRequests)
				{
					reservation.ReservationExpired();
					lobbyReservations.Remove(reservation);
				}
				else
				{
					connectedPlayers += reservation.MemberCount;
				}
			}
			return connectedPlayers;
		}

		WaitingConnection GetQueuedEntryForCon(NetworkConnection conn)
		{
			return WaitingConnection.GetEntryForConn(conn, queuedConnections);
		}

		internal bool GetReservation(LobbyReservation newReservation)
		{

			// Accepts only when current players, live reservations and the new group all fit.
			// Example: with 5 expected and a maximum of 8, a group of 3 is added and a group of 4
			// is refused.
			if (GetNumberOfExpectedPlayers() + newReservation.MemberCount <= maxConnections)
			{
				lobbyReservations.Add(newReservation);
				return true;
			}
			return false;
		}

		internal void GiveUpReservation(ulong lobbyID)
		{
			// Removes every reservation for this lobby without calling its expiry or completion
			// hooks.
			lobbyReservations.RemoveAll(res => res.LobbyID == lobbyID);
		}

		/// <summary>
		/// One pending server connection. A playerControllerID of -1 means OnServerAddPlayer has
		/// not arrived yet, and connectionApproved means ClientDetailsReceived has accepted it.
		/// </summary>
		private class WaitingConnection
		{
			public NetworkConnection connection;
			public short playerControllerID;
			public bool connectionApproved = false;

			public WaitingConnection(NetworkConnection conn, short id)
			{
				connection = conn;
				playerControllerID = id;
			}
			/// <summary>
			/// Linear search by reference that returns null when absent; the callers pass that null
			/// straight to List.Remove, which then removes nothing.
			/// </summary>
			internal static WaitingConnection GetEntryForConn(NetworkConnection conn, List<WaitingConnection> connectionList)
			{
				for (int i = 0; i < connectionList.Count; i++) {
					WaitingConnection queuedCon = connectionList[i];
					if (queuedCon.connection == conn)
					{
						return queuedCon;
					}
				}
				return null;
			}
		}

		internal void ClientDetailsReceived(ulong lobbyID, NetworkConnection conn)
		{
			// A matching reservation admits the connection and uses one of its slots, completing
			// it at zero. Without a reservation, the connection needs room among expected players.
			// Example: a reservation with MemberCount 2 drops to 1 for the first member and is
			// completed by the second.
			bool connectionApproved = false;
			LobbyReservation reservation = null;
			WaitingConnection queueEntry = GetQueuedEntryForCon(conn);

			//check reservations
			if (lobbyID != 0)
			{
				// If several reservations share this lobby ID, the last one in the list is used.
				for (int i = 0; i < lobbyReservations.Count; i++)
				{
					LobbyReservation res = lobbyReservations[i];
					if (res.LobbyID == lobbyID)
					{
						reservation = res;
					}
				}
			}

			if (reservation != null)
			{
				reservation.MemberCount--;
				if(reservation.MemberCount <= 0)
				{
					reservation.ReservationCompleted();
					lobbyReservations.Remove(reservation);
				}
				connectionApproved = true;
			}
			else
			{
				// Expected players include live reservations, so an unreserved join is refused
				// once reserved slots fill the server.
				if(GetNumberOfExpectedPlayers() >= maxConnections)
				{
					if(debug)
					{
						Debug.LogFormat("OnServerConnect - Max Players [{0}] Reached, Disconnecting Player", maxConnections);
					}
					queuedConnections.Remove(GetQueuedEntryForCon(conn));
					conn.Disconnect();
				}
				else
				{ 
					connectionApproved = true;
				}
			}

			// Finalising waits for OnServerAddPlayer while the controller ID is still -1.
			if (connectionApproved)
			{
				if (queueEntry != null)
				{
					queueEntry.connectionApproved = true;
					if (queueEntry.playerControllerID != -1)
					{
						queuedConnections.Remove(queueEntry);

						FinalConnection(queueEntry);
					}
				}
			}
		}

		/// <summary>
		/// Server side function to lookup the server owned NetworkConnection by the network connection ID
		/// </summary>
		internal static NetworkConnection GetServerConnectionForID(int netConnectionID)
		{
			// Linear scan of the server's connection list that skips null slots and returns null
			// when nothing matches.
			for (int i = 0; i < NetworkServer.connections.Count; i++)
			{
				NetworkConnection conn = NetworkServer.connections[i];
				if(conn != null)
				{
					if(conn.connectionId == netConnectionID)
					{
						return conn;
					}
				}
			}
			return null;
		}
		#endregion

		#region Time Stuff
		IEnumerator UpdateServerInfoRequest(float timeOut)
		{
			// Sends a time-sync request immediately, then every timeOut seconds while this is a
			// pure client. When that stops, the offset is cleared so SyncedNetTime falls back to
			// Network.time.
			YieldInstruction timeOutWait =  new WaitForSeconds(timeOut);

			while(NetworkClient.active && !NetworkServer.active)
			{
				if (debug)
				{
					DebugLog.Log(this, "sending ServerInfoRequest");
				}

				TimeSyncMessage.SendTimeSyncRequest();
				yield return timeOutWait;
			}
			NetTimeOffset = 0;
			yield break;
		}
	
		#endregion

		internal bool InGame()
		{
			// False when no GameManager exists.
			GameManager game = GameManager.Instance;
			if(game != null)
			{
				return game.InGame();
			}
			return false;
		}

		#region Startup Internet Check

		IEnumerator CheckInternetConnection()
		{
			// Each probe has a 5 second timeout, so the check ends within about 10 seconds; the
			// second site is tried only if the first fails.
			hadInternetConnectionAtLaunch = false;
			yield return CheckInternetConnectionTo("https://www.google.com");
			if(!hadInternetConnectionAtLaunch)//if ping to google failed, check amazon sites as a backup
			{ 
				yield return CheckInternetConnectionTo("https://www.amazon.com/");
			}

		}

		IEnumerator CheckInternetConnectionTo(string website)
		{
			UnityEngine.Networking.UnityWebRequest webRequest = UnityEngine.Networking.UnityWebRequest.Get(website);
			webRequest.timeout = 5;

			yield return webRequest.Send();
			// Success needs a finished request that reports no error.
			if (!webRequest.isError && webRequest.isDone)
			{
				hadInternetConnectionAtLaunch = true;
			}
			webRequest.Dispose();
		}
		#endregion

		#region NatHelper
		public void LogNatHelperInfo()
		{
			// Logs the NAT helper's connection and forwarding state on one line, or an error when
			// no helper is assigned.
			if (natHelper != null)
			{
				Debug.LogFormat("NatHelper status: guid: {0}, isConnectingToFacilitator: {1}, isConnectedToFacilitator: {2}, isDoneFindingNATDevice: {3}, isForwardingPort: {4}, isListeningForPunchthrough: {5}, isPunchingThrough: {6}, portForwardingEnabled: {7}, punchthroughTimeout: {8}, portForwardingTimeOut: {9}", natHelper.guid, natHelper.isConnectingToFacilitator, natHelper.isConnectedToFacilitator, natHelper.isDoneFindingNATDevice, natHelper.isForwardingPort, natHelper.isListeningForPunchthrough, natHelper.isPunchingThrough, natHelper.portForwardingEnabled, natHelper.punchthroughTimeout, natHelper.portForwardingTimeOut);
			}
			else
			{
				Debug.LogError("NatHelper is null!");
			}
		}

		#endregion
	}
}

using UnityEngine;
using Steamworks;
using SELDELOR.SteamLobby;
using SELDELOR.SteamNet;

/// <summary>
/// Starts the Steam API when the game boots and keeps it running across scenes: callbacks are
/// pumped and Steam P2P messages read every frame, and the API is shut down when the manager
/// goes or the game quits. It also owns the game's Steam subsystems: the game server
/// (XSteamServer) and authentication (SteamAuthentication) as components on its own object,
/// the lobby manager and the P2P message manager as plain objects. Callers check Initialized
/// before using the client API; the server parts also work when the client API did not start
/// (a dedicated server).
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	[SerializeField, Tooltip("Log Steam traffic.")]
	private bool debugEnabled = false;

	[Tooltip("Steam app id of the Deluxe DLC; 0 means no DLC is owned.")]
	public uint deluxeDLCAppID = 0;

	private static SteamManager instance = null;
	private static bool initialized = false;

	private static SteamLobbyManager lobbyManager = null;
	private static XSteamServer gameSteamServer = null;
	private static SteamAuthentication gameAuthentication = null;
	private static XSteamNetworkManager messageManager = null;

	#region Properties
	/// <summary>
	/// The live manager, or null when there is none.
	/// </summary>
	public static SteamManager Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// True while the Steam client API is running.
	/// </summary>
	public static bool Initialized
	{
		get
		{
			return initialized;
		}
	}

	internal static SteamLobbyManager LobbyManager
	{
		get
		{
			return lobbyManager;
		}
	}

	public static XSteamServer GameSteamServer
	{
		get
		{
			return gameSteamServer;
		}
	}

	public static SteamAuthentication GameAuthentication
	{
		get
		{
			return gameAuthentication;
		}
	}

	internal static XSteamNetworkManager MessageManager
	{
		get
		{
			return messageManager;
		}
	}

	public bool DebugEnabled
	{
		get
		{
			return debugEnabled;
		}
		set
		{
			debugEnabled = value;
		}
	}
	#endregion

	#region MonoBehaviour Methods
	void Awake()
	{
		// Only the first manager lives; a copy brought in by a later scene removes itself.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);

		initialized = SteamAPI.Init();

		if (!initialized)
		{
			Debug.LogError("SteamManager - SteamAPI.Init failed; Steam client features are off.");
		}
		else if (debugEnabled)
		{
			Debug.Log("SteamManager - SteamAPI initialised.");
		}

		gameSteamServer = GetOrAddComponent<XSteamServer>();
		gameAuthentication = GetOrAddComponent<SteamAuthentication>();

		// The lobby manager sets its Steam callbacks only once the API is up, so this is done
		// after Init, also for an instance someone asked for earlier.
		lobbyManager = SteamLobbyManager.Instance;
		lobbyManager.SetUpCallbacks();

		messageManager = new XSteamNetworkManager();
	}

	void Update()
	{
		if (instance != this)
		{
			return;
		}

		if (initialized)
		{
			SteamAPI.RunCallbacks();
		}

		if (messageManager != null)
		{
			messageManager.ReadSteamMessages();
		}
	}

	void OnApplicationQuit()
	{
		Shutdown();
	}

	void OnDestroy()
	{
		if (instance != this)
		{
			return;
		}

		Shutdown();

		instance = null;
		lobbyManager = null;
		gameSteamServer = null;
		gameAuthentication = null;
		messageManager = null;
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// True when the signed-in user owns the Deluxe DLC.
	/// </summary>
	public bool HasDeluxeDLC()
	{
		if (!initialized || deluxeDLCAppID == 0)
		{
			return false;
		}

		AppId_t dlcAppID = new AppId_t(deluxeDLCAppID);
		bool owned = SteamApps.BIsSubscribedApp(dlcAppID) || SteamApps.BIsDlcInstalled(dlcAppID);

		if (debugEnabled)
		{
			Debug.LogFormat("SteamManager - Deluxe DLC {0} owned: {1}", deluxeDLCAppID, owned);
		}

		return owned;
	}
	#endregion

	#region Private Methods
	private T GetOrAddComponent<T>() where T : Component
	{
		T component = GetComponent<T>();
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	private void Shutdown()
	{
		if (initialized)
		{
			initialized = false;
			SteamAPI.Shutdown();

			if (debugEnabled)
			{
				Debug.Log("SteamManager - SteamAPI shut down.");
			}
		}
	}
	#endregion
}

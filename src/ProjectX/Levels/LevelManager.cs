/*
 * Drives level loading for a networked game: it maps each LevelType to an asset bundle name, a
 * scene name and a localisation token through a LevelsData asset, and it reacts to asset bundle,
 * scene and UI scene events. A host start records the server type, picks the next level and opens
 * a loading screen, while a client start only records the server type. Once a level's bundle is
 * loaded, the scene is loaded from it. When that scene arrives, the gameplay UI bundles are
 * requested, and their completion runs a lobby step that waits for the local player to connect
 * before finishing the client load. The changingLevel flag separates a first load, which creates
 * or joins a game, from a later map change, which only reports the level as loaded. A failure
 * while loading a bundle or a scene shuts down networking and clears all level state through
 * Reset.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections;
using SELDELOR.Tools.AssetBundles;
using SELDELOR.Utils;
using SELDELOR.Localisation;
using SELDELOR.UI;
using SELDELOR.AI;
using SELDELOR.UI.SceneManagement;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Player;
using ProjectX.CoreGameLoop;
using System.Collections.Generic;
using ProjectX.UI;
using ProjectX.Networking;

namespace ProjectX.Levels
{
    /// <summary>
    /// One instance holds all level selection and loading state for the session, and Awake keeps it
    /// alive across scene changes. Reset clears that state after a failure, but it does not unload
    /// scenes or bundles.
    /// </summary>
    public class LevelManager : Singleton<LevelManager>
    {
        /// <summary>
        /// Gates most log output; verboseDebug only adds the per-entry mismatch logs inside lookup
        /// loops, and only when debug is also on.
        /// </summary>
        public bool debug = false;
        public bool verboseDebug = false;

        /// <summary>
        /// When true, LoadLevel and LoadNextLevel do nothing and Initialise skips the bundle source
        /// and manifest setup, so a level scene must be loaded by other means before OnSceneLoaded
        /// can react to it.
        /// </summary>
        [SerializeField] [Tooltip("Set this to load scenes directly instead of using Asset Bundles.")]
        public bool LoadScenesDirectNoAssetBundles = false;

        /// <summary>
        /// Every lookup in this class scans levelData in order and matches entries by LevelType, by
        /// AssetName (which doubles as the scene name) or by AssetBundleName.
        /// </summary>
        [SerializeField] [Tooltip("Reference to Scriptable Object containing all data for levels in game.")]
        private LevelsData levelsData;

        /// <summary>
        /// Read only by ForceSetOnlineScene and ForceStartFirstLevel; when it is null or empty,
        /// both of them do nothing.
        /// </summary>
        [SerializeField] private string SkipFrontEndLevelName = null;

        /// <summary>
        /// Serves both as the bundle source path, with a leading slash added in
        /// InitializeSourceURL, and as the ID that each bundle event handler compares against, so
        /// events for other bundle sets are ignored.
        /// </summary>
        static private string AssetBundleID = "SELDELOR.AssetBundles/Env/Windows/";

        /// <summary>
        /// Stored in LevelLoaded when a level scene arrives and made the active scene by
        /// OnStartLevel; Reset does not clear it.
        /// </summary>
        private Scene currentLevelScene;
        /// <summary>
        /// The selected level, set by SetNextLevel or filled lazily by GetNextLevel from the server
        /// config while it is None; it drives StartGame and GetNextAvailableLevel.
        /// </summary>
        private LevelType currentLevel = LevelType.None;
        /// <summary>
        /// Set only once a level scene has actually loaded, unlike currentLevel which holds the
        /// selection; GetNearRange reads this one.
        /// </summary>
        private LevelType currentLevelType = LevelType.None;

        /// <summary>
        /// Only exposed through MaxLoadingScreenTime; this class never reads it itself.
        /// </summary>
        [SerializeField] [Tooltip("time in seconds a loading screen will be displayed before we assume it is broken and throw the player back to the menu")] private float maxLoadingScreenTime = 600.0f;
        /// <summary>
        /// Only exposed through MaxClientMapChangeTime; its tooltip asks for a value below
        /// maxLoadingScreenTime, as in the defaults of 540 and 600 seconds.
        /// </summary>
        [Tooltip("time in seconds we allow a client to load a map change, should be shorter than maxLoadingScreenTime")] [SerializeField] private float maxClientMapChangeTime = 540.0f;

        /// <summary>
        /// Set by StartServer or StartClient and passed to UNetManager in StartGame; a Lan value
        /// also forces a non-empty password for hosts.
        /// </summary>
        private ServerType serverType;
        /// <summary>
        /// Written from Time.time in CCNextLevel when a map change begins, and cleared to zero by
        /// Reset.
        /// </summary>
        private double loadStartTime;

        /// <summary>
        /// Instantiated and network-spawned in LevelLoaded only while the server is active and no
        /// GameManager instance exists yet.
        /// </summary>
        [SerializeField]
        private GameObject gameManagerPrefab;

        /// <summary>
        /// Reset destroys this object when it is set and then drops the reference.
        /// </summary>
        private GameObject debugMap = null;

        private static CCommand level_loading_debug;   // level loading  debug multi console command
        /// <summary>
        /// Created and wired to CCNextLevel in InitialiseConCommands; because the field is static,
        /// it is shared by every instance of this class.
        /// </summary>
        private static CCommand next_level;   // Change to next level

        public LevelType CurrentLevel { get { return currentLevel; } }

        /// <summary>
        /// Set to true only by StartServer and back to false by StartClient or Reset; StartGame
        /// uses it to choose between creating a game and joining one.
        /// </summary>
        private bool _isHost = false;
        public bool IsHost { get { return _isHost; } }

        /// <summary>
        /// Set by StartLobbyLevel so the lobby step runs once per load, and cleared when the
        /// frontend UI group finishes, when a level change completes, and in Reset; PlayerConnected
        /// and ClientStartGame act only while it is true.
        /// </summary>
        private bool _isLobbyLevelLoaded = false;
        public bool IsLobbyLevelLoaded { get { return _isLobbyLevelLoaded; } }

        /// <summary>
        /// Cleared when LoadNextLevel begins a load and set once OnStartLevel has activated the
        /// level scene.
        /// </summary>
        private bool _isLevelStarted = false;
        public bool IsLevelStarted { get { return _isLevelStarted; } }

        /// <summary>
        /// flag for when we are switching levels which might not be the first one
        /// </summary>
        private bool changingLevel = false;
        /// <summary>
        /// Within this class the flag is only ever cleared, in LevelLoadedFromAssetBundle and in
        /// Reset. While it is true, a finished gameplay UI group skips the lobby step and a loaded
        /// level bundle completes a map change instead of calling StartGame.
        /// </summary>
        public bool ChangingLevel { get { return changingLevel; } set { if (changingLevel != value) { changingLevel = value; } } }

        /// <summary>
        /// time counter for how long a loading screen has spent loading
        /// </summary>
        public double LoadStartTime { get { return loadStartTime; } set { loadStartTime = value; } }
        /// <summary>
        /// Both limits are exposed read-only, so they can only be changed in the inspector.
        /// </summary>
        public float MaxLoadingScreenTime { get { return maxLoadingScreenTime; } }
        public float MaxClientMapChangeTime { get { return maxClientMapChangeTime; } }

        public ServerType ServerType { get { return serverType; } }
        /// <summary>
        /// Unity function which keeps the Level manager alive across scene loads.
        /// </summary>
        protected void Awake()
        {
            // Passing the component makes Unity keep its whole GameObject, along with the state
            // held here, when new scenes replace the current ones.
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Each registration here is matched by one in OnDisable, so disabling and re-enabling the
        /// component does not leave duplicate handlers. PlayerConnected is not registered here;
        /// StartLobbyLevel hooks it only when it needs to.
        /// </summary>
        protected void OnEnable()
        {
            
            EventHandler.RegisterEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleLoaded), OnAssetBundleLoaded);
            EventHandler.RegisterEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleFailedToLoad), OnAssetBundleLoadFailed);
            EventHandler.RegisterEvent<string, string>(Events.GetEventIDString(EventID.ManifestAssetBundleLoaded), OnManifestAssetBundleLoaded);
            EventHandler.RegisterEvent<string, string>(Events.GetEventIDString(EventID.LevelLoadedFromAssetBundle), OnLevelLoadedFromAssetBundle);
            EventHandler.RegisterEvent<string, string>(Events.GetEventIDString(EventID.LevelFailedToLoadFromAssetBundle), OnLevelFailedToLoadFromAssetBundle);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.StartLevel), OnStartLevel);

            EventHandler.RegisterEvent<ServerType>(Events.GetEventIDString(EventID.StartServer), StartServer);
            EventHandler.RegisterEvent<ServerType>(Events.GetEventIDString(EventID.StartClient), StartClient);
            // OnSceneLoaded sees every scene load, including UI scenes, and filters them by the
            // level data.
            SceneManager.sceneLoaded += OnSceneLoaded;
            UISceneManager.UISceneGroupFinishedLoading += OnUISceneGroupFinishedLoading;            
        }

		protected void OnDisable()
		{
            EventHandler.UnregisterEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleLoaded), OnAssetBundleLoaded);
            EventHandler.UnregisterEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleFailedToLoad), OnAssetBundleLoadFailed);
            EventHandler.UnregisterEvent<string, string>(Events.GetEventIDString(EventID.ManifestAssetBundleLoaded), OnManifestAssetBundleLoaded);
            EventHandler.UnregisterEvent<string, string>(Events.GetEventIDString(EventID.LevelLoadedFromAssetBundle), OnLevelLoadedFromAssetBundle);
            EventHandler.UnregisterEvent<string, string>(Events.GetEventIDString(EventID.LevelFailedToLoadFromAssetBundle), OnLevelFailedToLoadFromAssetBundle);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.StartLevel), OnStartLevel);

            EventHandler.UnregisterEvent<ServerType>(Events.GetEventIDString(EventID.StartServer), StartServer);
            EventHandler.UnregisterEvent<ServerType>(Events.GetEventIDString(EventID.StartClient), StartClient);

			SceneManager.sceneLoaded -= OnSceneLoaded;
			UISceneManager.UISceneGroupFinishedLoading -= OnUISceneGroupFinishedLoading;
		}

        protected override void OnDestroy()
        {
            // PlayerConnected may still be registered if StartLobbyLevel hooked it and the local
            // player never connected, so it is removed here before the base cleanup runs.
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            base.OnDestroy();
        }

        // Use this for initialization
        void Start()
        {
            Initialise();
        }

        /// <summary>
        /// Function to initialise the level manager.
        /// </summary>
        void Initialise()
        {
			// Command line checks and console commands come first; the bundle setup then follows
			// only when scenes are loaded from asset bundles.
			CheckCommandLineArguments();
            InitialiseConCommands();

            if (debug) DebugLog.Log(this, "LevelManager - Init");

            if (!LoadScenesDirectNoAssetBundles)
            {
                // The source directory is set before the manifest is queued, and both use the same
                // AssetBundleID.
                InitializeSourceURL();
                AssetBundleManager.AddManifestToLoad(AssetBundleID);
            }
        }

        /// <summary>
        /// Function to initialise a URL for Level asset bundles.
        /// </summary>
        void InitializeSourceURL()
        {
            // For the current ID this gives "/SELDELOR.AssetBundles/Env/Windows/", which is passed
            // as the directory, with the unmodified ID as the key.
            string path = string.Format("/{0}", AssetBundleID);
            if (debug) DebugLog.Log(this, string.Format("AB Path: {0}", path));
            AssetBundleManager.SetSourceAssetBundleDirectory(path, AssetBundleID);
        }

        /// <summary>
        /// Reset the level manager to remove any loaded map.   
        /// </summary>
        internal void Reset()
        {
            // Clearing currentLevel makes the next GetNextLevel call read the server config again,
            // and clearing the lobby and started flags lets a later load run the lobby step from
            // the start.
            _isHost = false;
            serverType = ServerType.None;
            changingLevel = false;
            loadStartTime = 0;
            currentLevel = LevelType.None;
            currentLevelType = LevelType.None;

            _isLobbyLevelLoaded = false;
            _isLevelStarted = false;

            if (debugMap != null)
            {
                Destroy(debugMap);
                debugMap = null;
            }
        }
        
        /// <summary>
        /// start loading a level.
        /// </summary>
        /// <param name="level"></param>
        public void LoadLevel(LevelType level)
        {
            // Called from OnAssetBundleLoaded once a level bundle is in memory; in direct scene
            // mode no scene is requested.
            if (!LoadScenesDirectNoAssetBundles)
            {
                StartCoroutine(LoadLevelAsync(level, false));
            }
        }

        /// <summary>
        /// Function to load a level asynchronously.
        /// </summary>
        /// <param name="level">The level to load.</param>
        protected IEnumerator LoadLevelAsync(LevelType level, bool isAdditive)
        {

            // The coroutine only issues the scene request and ends. The completion arrives later
            // through the LevelLoadedFromAssetBundle event and Unity's sceneLoaded callback.
            if (debug) DebugLog.Log(this, string.Format("Loading Level: {0}", level.ToString()));

            float startTime = Time.realtimeSinceStartup;

            // If either lookup fails, it logs an error and returns an empty string, and that empty
            // name is still passed to the load request.
            string assetBundleName = GetLevelAssetBundle(level);
            string assetName = GetLevelAssetName(level);

            AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(assetBundleName, assetName, isAdditive, AssetBundleID);
            if (request == null)
            {
                yield break;
            }
        }

        /// <summary>
        /// Function to get the string for the level asset bundle.
        /// </summary>
        /// <param name="level">The level to get the asset bundle string for.</param>
        /// <returns>The string containing the level asset bundle.</returns>
        string GetLevelAssetBundle(LevelType level)
        {
            string assetBundleName = string.Empty;

            // The loop does not break on a match, so when several entries share a LevelType, the
            // last one wins. GetLevelName returns the first one instead.
            foreach (var lv in levelsData.levelData)
            {
                if (lv.LevelType == level)
                {
                    assetBundleName = lv.AssetBundleName;
                }
            }
            if (string.IsNullOrEmpty(assetBundleName))
            {
                Debug.LogErrorFormat("Level Asset Bundle Not Found for Map: {0}", level.ToString());
            }

            return assetBundleName;
        }

        /// <summary>
        /// Function to get the string for the asset name.
        /// </summary>
        /// <param name="level">The level to get the asset name for.</param>
        /// <returns>The string for the level asset.</returns>
        string GetLevelAssetName(LevelType level)
        {
            string assetName = string.Empty;

            // As with the bundle name, the last matching entry wins, and a missing or empty
            // AssetName gives an empty string after an error log.
            foreach (var lv in levelsData.levelData)
            {
                if (lv.LevelType == level)
                {
                    assetName = lv.AssetName;
                }
            }

            if (string.IsNullOrEmpty(assetName))
            {
                Debug.LogErrorFormat("Level Asset Name Not Found for Map: {0}", level.ToString());
            }
            return assetName;
        }

        public string GetLevelLocalisedName(LevelType level)
        {
            // Returns an empty string, without calling localisation, when no entry has a name
            // token for the level; if several entries match, the last token wins.
            string levelLocalisedName = string.Empty;

            string nameToken = string.Empty;
            foreach (var lv in levelsData.levelData)
            {
                if (lv.LevelType == level)
                {
                    nameToken = lv.NameToken;
                }
            }

            if (!string.IsNullOrEmpty(nameToken))
            {
                levelLocalisedName = LocalisationManager.GetLocalisedString(nameToken);
            }
            else
            {
                Debug.LogErrorFormat("Level Name Token Not Found for Map: {0}", level.ToString());
            }


            return levelLocalisedName;
        }

        /// <summary>
        /// Event fired when a scene has been loaded. 
        /// </summary>
        /// <param name="scene">The scene object for the new scene.</param>
        /// <param name="sceneMode">The new scene's load mode.</param>
        void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode)
        {
            string levelName = scene.name;
            if (debug) DebugLog.Log(this, string.Format("Loaded Scene: {0}", levelName));

            // Each entry's scene name comes from GetLevelName, so the first entry whose AssetName
            // equals the loaded scene's name wins. Scenes that match no entry, such as UI scenes,
            // are ignored.
            foreach (var lv in levelsData.levelData)
            {
                if (GetLevelName(lv.LevelType) == levelName)
                {
                    if (debug) DebugLog.Log(this, string.Format("lv.LevelType : {0} : {2}|| levelType : {1} ", lv.LevelType.ToString(), levelName, GetLevelName(lv.LevelType)));
                    // Handling is deferred to the end of the frame, so LevelLoaded runs after that
                    // frame's updates and rendering rather than inside Unity's sceneLoaded
                    // callback.
                    StartCoroutine(EndOfFrameLevelLoaded(scene, lv.LevelType));
                    return;
                }
                else
                {
                    if (debug && verboseDebug)
                    {
                        DebugLog.Log(this, string.Format("lv.LevelType : {0} : {2}|| levelType : {1} ", lv.LevelType.ToString(), levelName, GetLevelName(lv.LevelType)));
                    }
                }
            }
        }

        /// <summary>
        /// Event fired at the end of the frame after a scene is loaded. 
        /// </summary>
        /// <param name="scene">The scene object for the new scene.</param>
        /// <param name="levelType">The level type that has been loaded.</param>
        IEnumerator EndOfFrameLevelLoaded(Scene scene, LevelType levelType)
        {
            // wait until the end of frame before progressing...
            yield return new WaitForEndOfFrame();
            LevelLoaded(scene, levelType);
        }

        /// <summary>
        /// Function called when a level is fully loaded.
        /// </summary>
        /// <param name="scene">The scene object for the new scene.</param>
        /// <param name="levelType">The level type that has been loaded.</param>
        void LevelLoaded(Scene scene, LevelType levelType)
        {
            if (debug) DebugLog.Log(this, string.Format("Loaded Level: {0}", levelType.ToString()));
			// OPSIVE
			if (NetworkServer.active)
			{
				if (GameManager.Instance == null)
				{
					if (gameManagerPrefab != null)
					{
						GameObject go = GameObject.Instantiate(gameManagerPrefab);
						if (go)
						{
							NetworkServer.Spawn(go);
						}
					}
				}
			}

            // The level type is recorded before the LevelLoaded event fires, so listeners that
            // call GetNearRange already get the new level's range.
            currentLevelType = levelType;

            EventHandler.ExecuteEvent<LevelType>(Events.GetEventIDString(EventID.LevelLoaded), levelType);
            
            // The current UI group is stopped before the gameplay bundles are requested. Their
            // completion comes back as OnUISceneGroupFinishedLoading with "ui_gameplay.ab", which
            // drives the lobby step.
            UISceneManager.Instance.StopUISceneGroup();
            UISceneManager.Instance.LoadUIScenesAssetBundles("ui_gameplay.ab", "ui_gameplaygroup.ab");
            
            currentLevelScene = scene;
        }

        /// <summary>
        /// function to start the sever
        /// </summary>
        /// <param name="hostServerType">The type of server to start.</param>
        void StartServer(ServerType hostServerType)
        {
            if (debug) DebugLog.Log(this, string.Format("StartServer - Host Server Type: {0}", hostServerType));
            // A host picks and starts loading its level right away. A client only records the
            // server type here, because its level arrives through StartGame after the level bundle
            // is loaded.
            _isHost = true;
            serverType = hostServerType;

            StartNextLevel();
        }

        /// <summary>
        /// Function to start a client.
        /// </summary>
        /// <param name="clientServerType">The server the client is connecting to.</param>
        void StartClient(ServerType clientServerType)
        {
            _isHost = false;
            serverType = clientServerType;
        }

        public void SetNextLevel(string levelName, bool startLevel = true)
        {
            // An unknown scene name maps to LevelType.None, so the following GetNextLevel call
            // falls back to the server config's map index.
            currentLevel = GetLevelFromSceneName(levelName);

            if (debug) Debug.LogFormat("SetNextLevel by string levelType: {0}", levelName);

            if (startLevel)
            {
                StartNextLevel();
            }
        }
        
        /// <summary>
        /// Function to set the next level.
        /// </summary>
        /// <param name="levelType">The level type to set as the next level.</param>
        public void SetNextLevel(LevelType levelType, bool startLevel = true)
        {
            // Only stores the selection; with startLevel false, nothing loads until StartNextLevel
            // or LoadNextLevel runs.
            currentLevel = levelType;

            if (debug) Debug.LogFormat("SetNextLevel levelType: {0}", levelType);

            if (startLevel)
            {
                StartNextLevel();
                if (debug) Debug.LogFormat("SetNextLevel levelType: {0}, nextLevel:{1}", levelType, currentLevel);
            }
        }

        /// <summary>
        /// Function to start the next level.
        /// </summary>
        void StartNextLevel()
        {
            // Kept as a separate step between the public entry points and LoadNextLevel, which
            // does the actual work.
            LoadNextLevel();
        }
        
        /// <summary>
        /// Function called when a UI Scene Group has finished loading.
        /// </summary>
        /// <param name="scenesAssetBundle">The UI Scene Group that was loaded.</param>
        void OnUISceneGroupFinishedLoading(string scenesAssetBundle)
        {
            // Finishing the frontend group clears the lobby flag, so the next gameplay group runs
            // the lobby step again. A gameplay group that finishes during a level change is
            // skipped, because LevelLoadedFromAssetBundle completes that change. Any other group
            // name is ignored.
            if (scenesAssetBundle == "ui_frontend.ab")
            {
                _isLobbyLevelLoaded = false;
            }
            else if (scenesAssetBundle == "ui_gameplay.ab")
            {
                if (!ChangingLevel)
                {
                    PostLobbySceneLoad();
                }
                else
                {
                    if (debug) DebugLog.Log(this, "OnUISceneGroupFinishedLoading called but level was changing");
                }
            }
        }

        public void LoadLevelAssetBundle(LevelType level)
        {
            if (debug) DebugLog.Log(this, string.Format("LevelManager - Loading Level Asset Bundle: {0} ...", level.ToString()));

            // An empty name, already logged by GetLevelAssetBundle, stops here with nothing
            // loaded.
            string assetBundleName = GetLevelAssetBundle(level);
            if (!string.IsNullOrEmpty(assetBundleName))
            {
                string unusedAssetID;
                // When the bundle is not yet loaded, it is requested, and OnAssetBundleLoaded then
                // asks for the scene. When it is already loaded, the flow skips straight to
                // LevelLoadedFromAssetBundle without requesting the scene again.
                if (AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out unusedAssetID) == null)
                {
                    AssetBundleManager.LoadAssetBundle(assetBundleName, AssetBundleID);
                }
                else
                { // Level Asset Bundle Loaded
                    LevelLoadedFromAssetBundle(level);
                }
            }
        }
        
        #region AssetBundle Events
        void OnManifestAssetBundleLoaded(string assetBundleName, string assetBundleID)
        {
            // The manifest event is only logged, and only for this manager's bundle ID.
            if (assetBundleID.Equals(AssetBundleID))
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("LevelManager - Loaded Level Manifest"));
                }
            }
        }

        void OnAssetBundleLoaded(string assetBundleName, string assetBundleID, System.Type assetBundleType)
        {
            if (assetBundleID.Equals(AssetBundleID))
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("LevelManager - Loaded Level AB - Name: {0}, ID: {1}, Type: {2}",
                        assetBundleName, assetBundleID, assetBundleType)); 
                }

                // Every entry whose AssetBundleName matches starts its own LoadLevel, so a bundle
                // shared by two level types causes two scene requests.
                foreach (var lv in levelsData.levelData)
                {
                    if (lv.AssetBundleName == assetBundleName)
                    {
                        LoadLevel(lv.LevelType);
                    }
                }
            }
        }

        void OnAssetBundleLoadFailed(string assetBundleName, string assetBundleID, System.Type assetBundleType)
        {
            if (assetBundleID.Equals(AssetBundleID))
            {
                if (debug)
                {
                    DebugLog.LogError(this, string.Format("LevelManager - Load Failed Level AB - Name: {0}, ID: {1}, Type: {2}", 
                        assetBundleName, assetBundleID, assetBundleType));
                }
                // Networking is shut down first and the failed bundle is removed from the
                // manager's errors, then Reset clears every level flag and selection.
                UNetManager.Instance.ShutDownNetwork(true, false);
                AssetBundleManager.RemoveFromErrors(assetBundleName);
                Reset();

            }
        }
        #endregion

        #region Asset Bundle Scene Events

        void OnLevelLoadedFromAssetBundle(string assetBundleName, string levelName)
        {
            // Only scenes whose name matches an entry's AssetName continue; others, including
            // scenes from unrelated bundles, are just logged in verbose mode.
            LevelType levelType = GetLevelFromSceneName(levelName);
            if (levelType != LevelType.None)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("LevelManager - Loaded Level From Asset Bundle - AB Name: {0}, Level Name: {1}",
                            assetBundleName, levelName));
                }
                LevelLoadedFromAssetBundle(levelType);
            }
            else
            {
                if (debug && verboseDebug)
                {
                    DebugLog.Log(this, string.Format("LevelManager - Loaded Level From Asset Bundle - AB Name: {0}, Level Name: {1}",
                            assetBundleName, levelName));
                }
            }
        }

        void OnLevelFailedToLoadFromAssetBundle(string assetBundleName, string levelName)
        {
            if (debug)
            {
                DebugLog.LogError(this, string.Format("LevelManager - Failed to Load Level From Asset Bundle - AB Name: {0}, Level Name: {1}", 
                    assetBundleName, levelName));
            }

            // As with a failed bundle, networking is shut down and level state reset, but no
            // bundle error entry is removed here.
            UNetManager.Instance.ShutDownNetwork(true, false);
           
            Reset();
        }

        void LevelLoadedFromAssetBundle(LevelType levelType)
        {
            // This guard catches a None coming from LoadLevelAssetBundle; the scene event path
            // already filters None out before calling in.
            if (levelType == LevelType.None)
            {
                DebugLog.LogError(this, string.Format("LevelManager - Level Loaded of type None!"));
                return;
            }

            if (debug)
                DebugLog.Log(this, string.Format("LevelManager - Level Loaded - Name: {0}",
                levelType.ToString()));

            // A type that matches no entry ends the loop with no action, so neither StartGame nor
            // the level change completion runs.
            foreach (var lv in levelsData.levelData)
            {
                if (lv.LevelType == levelType)
                {
                    if (debug) DebugLog.Log(this, string.Format("lv.LevelType : {0} || levelType : {1} ", lv.LevelType.ToString(), levelType.ToString()));
                    // On a first load, a host creates the game and a client joins it. During a map
                    // change, the flags are cleared instead and the lobby manager is told the
                    // level is ready. For example, with ChangingLevel true, both ChangingLevel and
                    // _isLobbyLevelLoaded become false.
                    if (!ChangingLevel)
                    {
                        StartGame();
                    }
                    else
                    {
                        ChangingLevel = false;
                        // Clearing the lobby flag lets StartLobbyLevel run again for the new map.
                        _isLobbyLevelLoaded = false;
                        if (LobbyNetworkManager.Instance != null)
                        {
                            LobbyNetworkManager.Instance.SetLevelLoaded(true);
                        }
                    }
                    return;
                }
                else
                {
                    if (debug && verboseDebug)
                    {
                        DebugLog.Log(this, string.Format("lv.LevelType : {0} || levelType : {1} ", lv.LevelType.ToString(), levelType.ToString()));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Function called after the scene managers has finished loading the lobby UI scenes.
        /// </summary>
        void PostLobbySceneLoad()
        {
            // Reached only from a finished gameplay UI group while no level change is in progress.
            StartLobbyLevel();
        }
        /// <summary>
        /// Function to start the lobby level.
        /// </summary>
        void StartLobbyLevel()
        {
            // The flag makes this run once per load, even if the gameplay UI group finishes more
            // than once.
            if (!IsLobbyLevelLoaded)
            {
                _isLobbyLevelLoaded = true;

                // If we already have a local character created, just update the currently displayed character to our players chosen one.
                XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
                if( localPlayer != null )
                {
                    if( debug ) { Debug.Log( "LevelManager::StartLobbyLevel - local character already created; update the shown character." ); }
                    // Calling the handler directly with the local ID makes its ID check pass at
                    // once, so loading finishes without waiting for an event.
                    PlayerConnected( PlayerManager.Instance.LocalPlayerID );
                }
                else
                {
                    // Wait until the local (client) player has been connect
                    if( debug ) { Debug.Log( "LevelManager::StartLobbyLevel - local character not created yet; hook into the event." ); }
                    // The handler stays registered until the local player's ID arrives or the
                    // lobby flag is cleared; OnDestroy removes it as well.
                    EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
                }

                if (LobbyNetworkManager.Instance != null)
                {
                    // The lobby manager is told the client is showing the lobby scene whichever
                    // branch ran above.
                    LobbyNetworkManager.Instance.ClientShowingLobbyScene(true);
                }
            }
        }

        /// <summary>
        /// Function called when a local player has connected to start the game.
        /// </summary>
        /// <param name="playerID">The player that has joined the map.</param>
        void PlayerConnected(uint playerID)
        {
            // Connections of other players leave the handler registered and change nothing. Once
            // the lobby flag is cleared, the next call unregisters the handler without finishing
            // any load.
            if (IsLobbyLevelLoaded)
            {
                // NOTE: As we are doing this wait for connected in the lobby level, the loading screen is not shown here.
                if (playerID == PlayerManager.Instance.LocalPlayerID)
                {
                    //Finish loading the client.
                    UNetManager.Instance.FinishLoading();
                    // The local player's gameplay input is turned off right after loading
                    // finishes, so the player cannot act in the lobby.
                    PlayerManager.Instance.EnableLocalPlayerGameplayInput(false);
                    EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
                }
            }
            else
            {
                EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
            }
        }

        /// <summary>
        /// Function to start the game.
        /// </summary>
        void StartGame()
        {
        
            // Both branches read the level through GetNextLevel, so a None selection with no
            // usable server config starts nothing.
            if (IsHost)
            {
                LevelType level = GetNextLevel();
                if (level != LevelType.None)
                {
                    if (debug)
                        DebugLog.Log(this,
                            string.Format("Start Game [HOST] - Level: {0} Server Type {1}", level.ToString(), serverType.ToString()));
                    string sceneName = GetLevelName(level);

                    // OPSIVE
                    ServerConfigList.ServerConfig config = ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig;
                    // Without a current server config, the default config is used and its port is
                    // set to the default server port before it is read below.
                    if (config == null)
                    {
                        config = ServerConfigList.ServerConfigManager.Instance.DefaultConfig;
                        config.serverPort = ServerConfigList.ServerConfigManager.Instance.DefaultServerPort;
                    }
                    string serverName = config.serverName;
                    UNetManager.Instance.NameFilter = serverName;
                    if (serverName == string.Empty)
                    {
                        serverName = UNetManager.Instance.NameFilter;
                    }

                    int serverPort = config.serverPort;
                    string serverPassword = config.password;

                    // force a server password for LAN games
                    if (serverPassword.Length == 0 && serverType == ServerType.Lan)
                    {
                        serverPassword = "ThisIsAMbGLANGame";
                    }

                    // The online scene and the scene passed to CreateGame are the same asset name,
                    // taken from the first matching level entry.
                    UNetManager.Instance.onlineScene = sceneName;
                    UNetManager.Instance.CreateGame(serverPort, serverType, sceneName, serverName, level, 0, serverPassword);
                    UNetManager.Instance.StartGame();
                }
            }
            else
            {
                LevelType level = GetNextLevel();
                if (level != LevelType.None)
                {
                    if (debug)
                        DebugLog.Log(this,
                            string.Format("Start Game [CLIENT] - Level: {0} Server Type {1}", level.ToString(), serverType.ToString()));
                    // A client joins with an invalid NetworkID and the server type recorded by
                    // StartClient, and then starts the game in the same way a host does.
                    UNetManager.Instance.JoinServer(serverType, level, UnityEngine.Networking.Types.NetworkID.Invalid);
                    UNetManager.Instance.StartGame();
                }
            }
        }

        /// <summary>
        /// Function to notify the network manager that the client is ready to start.
        /// </summary>
        public void ClientStartGame()
        {
            // Does nothing until the lobby step has run for this load.
            if (IsLobbyLevelLoaded)
            {
                UNetManager.Instance.FinishLoading();
            }
        }

        /// <summary>
        /// Function called to start the local level actors.
        /// </summary>
        void OnStartLevel()
        {
            if (debug) DebugLog.Log(this, string.Format("OnStartLevel - Level: {0}", currentLevelScene));
            // Makes the loaded level the active scene, so objects created afterwards are placed in
            // it, and then marks the level as started.
            SceneManager.SetActiveScene(currentLevelScene);
            _isLevelStarted = true;
        }

        // OPSIVE - Hack pre-frontend
        void ForceSetOnlineScene()
        {
            // Points the network manager's online scene at SkipFrontEndLevelName, but only when a
            // name is configured.
            if (!string.IsNullOrEmpty(SkipFrontEndLevelName))
            {
                UNetManager.Instance.onlineScene = SkipFrontEndLevelName;
            }
        }

        // OPSIVE - Hack pre-frontend
        void ForceStartFirstLevel()
        {
            // Asks the network manager to change the server scene to SkipFrontEndLevelName, but
            // only when a name is configured.
            if (!string.IsNullOrEmpty(SkipFrontEndLevelName))
            {
                UNetManager.Instance.ServerChangeScene(SkipFrontEndLevelName);
            }
        }

        /// <summary>
        /// Function to retrieve the next level.
        /// </summary>
        /// <returns>The next level to load.</returns>
        public LevelType GetNextLevel()
        {
            // The config is read only while nothing is selected; once currentLevel is set, it is
            // returned unchanged until SetNextLevel or Reset replaces it.
            if (currentLevel == LevelType.None)
            {
                 if(ServerConfigList.ServerConfigManager.Instance != null)
                {
                    // The config object is tested through its implicit boolean conversion, and a
                    // failed test skips straight to the final check.
                    if(ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig)
                    {
                        int mapCycleIndex = ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.map;

                        if (debug) Debug.LogFormat("CurrentServerConfig Map: {0}", mapCycleIndex);
                        
                        // Map indices of 8 or more are rejected before the list is built.
                        // Otherwise the index selects from the enabled levels in data order. For
                        // example, map 2 with available [A, B, C, D] selects C, while map 5 with
                        // four levels is logged and leaves None.
                        if (mapCycleIndex < 8)
                        {
                            List<LevelType> availableLevelTypes = GetAvailableLevelTypes();
                            if (availableLevelTypes.Count > 0)
                            {
                                if (mapCycleIndex < availableLevelTypes.Count)
                                {
                                    LevelType nextLevel = availableLevelTypes[mapCycleIndex];

                                    if (availableLevelTypes.Contains(nextLevel))
                                    {
                                        if (debug) DebugLog.Log(this, string.Format("New Level: {0}", nextLevel));
                                        currentLevel = nextLevel;
                                    }
                                    else
                                    {
                                        Debug.LogErrorFormat("Level Not Available: {0}, Index: {1}",
                                            nextLevel.ToString(), mapCycleIndex);
                                    }
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Level is Not Available: {0}", mapCycleIndex);
                                }
                            }
                            else
                            {
                                Debug.LogError("No Levels Available!");
                            }
                        }
                        else
                        {
                            Debug.LogErrorFormat("Level is Invalid: {0}", mapCycleIndex);
                        }
                    }
                }

                // Any failed step above ends here still holding None, which callers treat as no
                // level to load.
                if (currentLevel == LevelType.None)
                {
                    Debug.LogError("Next Level is Invalid!");
                }
            }


            return currentLevel;
        }

        /// <summary>
        /// Function to load the next level.
        /// </summary>
        public void LoadNextLevel()
        {
            // In direct scene mode, nothing happens, and when no level can be chosen, nothing
            // happens either.
            if (!LoadScenesDirectNoAssetBundles)
            {
                LevelType level = GetNextLevel();
                if (level != LevelType.None)
                {
                    // Marks the level as not started and mutes volumes before the loading screen
                    // opens for the chosen level.
                    _isLevelStarted = false;

                    // disable volumes while the scene is loading
                    SettingsConfigManager.Instance.SetGameEntryVolume(false);

                    UILoadingScreenManager<XUILoadingScreenManager>.Instance.StartUILoadingScreen(level, true);
                }
            }
        }

        public string GetLevelName(LevelType level)
        {
            // The first entry for the type wins. An unknown type logs an error and falls back to
            // the enum name, so LevelType.None gives "None".
            foreach (var lv in levelsData.levelData)
            {
                if (lv.LevelType == level)
                {
                    return lv.AssetName;
                }
            }

            DebugLog.LogError(this, string.Format("no level data for {0}", level.ToString()));
            return level.ToString();
        }

        public float GetNearRange()
        {
            // Uses the level type of the scene that actually loaded, not the selection. Before any
            // load or after Reset, it is None, and unless an entry has that type, the result falls
            // back to 10.
            for (int l = 0; l < levelsData.levelData.Count; l++)
            {
                if (levelsData.levelData[l].LevelType == currentLevelType)
                {
                    return levelsData.levelData[l].QuarryNearRange;
                }
            }

            Debug.LogErrorFormat("LevelManager::GetNearRange - Could not get a near range for level {0}.", currentLevelType);
            return 10.0f;
        }

        /// <summary>
        /// Compares names exactly with ==, so the match is case-sensitive; None means the scene is
        /// not a known level, and several callers rely on that.
        /// </summary>
        public LevelType GetLevelFromSceneName(string sceneName)
        {
            foreach (var lv in levelsData.levelData)
            {
                if (lv.AssetName == sceneName)
                {
                    return lv.LevelType;
                }
            }

            return LevelType.None;
        }

        public List<LevelType> GetAvailableLevelTypes()
        {
            // Keeps the data order and leaves out disabled entries, and a new list is built on
            // each call. The config's map index, GetNextAvailableLevel and GetAvailableLevelIndex
            // all use positions in this filtered order.
            List<LevelType> availableLevelTypes = new List<LevelType>();

            foreach(var lvl in levelsData.levelData)
            {
                if (!lvl.Disabled)
                {
                    availableLevelTypes.Add(lvl.LevelType);
                }
            }

            return availableLevelTypes;
        }

        public int GetRandomLevel()
        {
            List<LevelType> availableLevelTypes = GetAvailableLevelTypes();
            if (availableLevelTypes.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so the result is an index from
                // 0 to Count - 1 into the available list, not a LevelType.
                int randomIndex = Random.Range(0, availableLevelTypes.Count);
                return randomIndex;
            }
            Debug.LogError("LevelManager::GetRandomLevel - No Levels Available!");
            return 0;
        }
        
        public LevelType GetNextAvailableLevel()
        {
            LevelType nextLevel = LevelType.None;

            List<LevelType> availableLevelTypes = GetAvailableLevelTypes();
            if (availableLevelTypes.Count > 0)
            {
                // go to the level after the current one, wrapping around to the first available level
                int currentLevelIndex = -1;
                // Finds the current level's position among the enabled levels, or leaves -1 when
                // it is not among them.
                for(int l = 0; l < availableLevelTypes.Count; l++)
                {
                    LevelType levelType = availableLevelTypes[l];
                    if(levelType == CurrentLevel)
                    {
                        currentLevelIndex = l;
                        break;
                    }
                }

                // Moves one step forward and wraps at the end. With available [A, B, C], a current
                // B gives C, a current C gives A, and a current level that is not listed (-1)
                // gives A. An empty list returns None.
                if (currentLevelIndex < (availableLevelTypes.Count - 1))
                {
                    nextLevel = availableLevelTypes[currentLevelIndex + 1];
                }
                else
                {
                    nextLevel = availableLevelTypes[0];
                }
            }

            if (debug) DebugLog.Log(this, string.Format("GetNextAvailableLevel: {0}", nextLevel.ToString()));

            return nextLevel;
        }

        public int GetAvailableLevelIndex(LevelType level)
        {
            
            // The reverse of indexing the available list: it returns the level's position there,
            // or -1 after an error log when the level is disabled, missing or the list is empty.
            List<LevelType> availableLevelTypes = GetAvailableLevelTypes();
            if(availableLevelTypes.Count > 0)
            {
                for(int l = 0; l < availableLevelTypes.Count; l++)
                {
                    if(availableLevelTypes[l] == level)
                    {
                        return l;
                    }
                }
            }

            Debug.LogErrorFormat("LevelManager::GetAvailableLevelIndex - Level type given ({0}) is not one of the available levels!", level.ToString());
            return -1;
        }

        void InitialiseConCommands()
        {
            // Registers the next_level console command and routes it to CCNextLevel.
            next_level = new CCommand("next_level", "Triggers change to next level based on mapcycle", "next_level", CCommandFlags.None);
            next_level.CommandExecuted += CCNextLevel;
        }

        bool CCLevelLoadDebug(string[] args)
        {
            // Flips the debug flag and echoes its new state to the console; it always reports
            // success.
            debug = !debug;
            if (debug)
            {
                UConsole.Log(string.Format("Level Manager debug: ON"));
            }
            else
            {
                UConsole.Log(string.Format("Level Manager debug: OFF"));
            }
            return true;
        }

        bool CCNextLevel(string[] args)
        {
            // Only an active server changes maps; elsewhere, the command returns false and nothing
            // happens.
            if (NetworkServer.active)
            {
                LevelType nextLevel = GetNextAvailableLevel();
                if(nextLevel == LevelType.None)
                {
                    // When no level is enabled, the change reloads the current selection instead.
                    nextLevel = CurrentLevel;
                }
                // The online scene is set and new connections are blocked before the lobby manager
                // loads the level, and the load time is then recorded.
                UNetManager.Instance.onlineScene = GetLevelName(nextLevel);

                UNetManager.Instance.SetGameReadyForPlayersToConnect(false);
                LobbyNetworkManager.Instance.ServerLoadLevel(nextLevel);

                loadStartTime = Time.time;

                // need to remove all bots on map change for now
                if (BotManager.Instance != null)
                {
                    // Bots are removed, and AI is despawned through the event, once the map change
                    // has been started.
                    BotManager.Instance.RemoveAllBots();
                }

				// OPSIVE
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.DeSpawnAI));

				return true;
            }
            return false;
        }
        
        void CheckCommandLineArguments()
        {
        }
	}
}

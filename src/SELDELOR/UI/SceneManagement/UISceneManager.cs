/*
 * Loads a set of UI scenes from asset bundles and then drives navigation between them. Loading
 * runs as a chain of steps. The manifest is loaded first, then the base bundle, then the
 * group-data bundle, then the scenes bundle. Each scene is loaded additively and, once loaded, its
 * root objects are scanned for UI components, which are recorded in a lookup. When every scene
 * from the scenes bundle has been registered, the group can be started. After that, button types
 * are mapped through the group data to full scenes, panels or group commands. Scene and panel
 * stacks back the Previous commands, and static events report scene, panel and loading changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Matchmaking;
using ProjectX.UI;
using SELDELOR.UI;
using SELDELOR.Utils;
using SELDELOR.Tools.AssetBundles;

namespace SELDELOR.UI.SceneManagement
{
	/// <summary>
	/// Persistent singleton: Awake marks it DontDestroyOnLoad and hooks the scene-loaded and
	/// asset-bundle events, so a single instance follows every stage of the loading chain across
	/// level changes.
	/// </summary>
	public class UISceneManager : Singleton<UISceneManager>
	{
		// Asset Bundle Path for UI Bundles
		public static string				AssetBundleID = "SELDELOR.AssetBundles/UI/Windows/";

        /// <summary>
        /// The base bundle holds the Screen_UIBase scene. Its name is checked next to
        /// sceneAssetBundle and groupDataAssetBundle to route bundle-loaded and level-loaded
        /// events.
        /// </summary>
        public const string	uiBaseAssetBundle = "ui_base.ab";
        public const string	uiFrontendAssetBundle = "ui_frontend.ab";
		public const string	uiFrontendGroupDataAssetBundle = "ui_frontendgroup.ab";

		/// <summary>
		/// Seconds that each polling coroutine waits (measured against Network.time) for a bundle,
		/// group data or loading flag before it gives up and logs an error.
		/// </summary>
		private const float			maxTimeToWaitForAB = 5.0f;

		/// <summary>
		/// Static, so it is shared by all code that reads it. It is set by the command-line check
		/// or toggled by the ui_loading_debug console command.
		/// </summary>
		public static bool			bDebug		= false;

		private Rewired.Player		rwPlayer		= null;
		private int					rwPlayerId		= 0;

		/// <summary>
		/// Set once the manifest for AssetBundleID has loaded. LoadUIScenesAssetBundles uses it to
		/// choose between requesting the base bundle directly and queueing the manifest first.
		/// </summary>
		private bool				assetBundleManifestLoaded = false;

		/// <summary>
		/// Raised with the previous and new scene. For full scenes the previous value is the scene
		/// that was active before the change; for panels it is the panel that was active before.
		/// </summary>
		public delegate void UISceneChangedHandler(UnityEngine.SceneManagement.Scene previousUIScene, UnityEngine.SceneManagement.Scene newUIScene);
		public static event UISceneChangedHandler UISceneChanged;
		public static event UISceneChangedHandler UIScenePanelChanged;

		/// <summary>
		/// Raised from FinishedLoadingUIScenes with the scenes-bundle name once every scene in that
		/// bundle has been registered.
		/// </summary>
		public delegate void UISceneGroupFinishedLoadingHandler(string sceneABName);
		public static event UISceneGroupFinishedLoadingHandler UISceneGroupFinishedLoading;


		/// <summary>
		/// DoButtonClick compares a button's buttonScene string against each member's ToString().
		/// Renaming a member therefore breaks group data that spells the old name.
		/// </summary>
		public enum			UISceneGroupCommands
		{
			HideUISceneGroup,
			ShowUISceneGroup,
			ToggleUISceneGroup,
			HideUIPanel,
			PreviousUIScene,
			PreviousUIScenePanel,
			Ignore,
		}

		/// <summary>
		/// True between a start and a stop of the group. StartUISceneGroup refuses to run while it
		/// is set, and StopUISceneGroup does nothing while it is clear.
		/// </summary>
		private			bool						uiIsActive				= false;
		public			bool						UIIsActive				{ get { return uiIsActive; } }
		/// <summary>
		/// assetBundleDataLoaded is set when LoadUIScenes has issued loads for the scenes bundle.
		/// assetBundleScenesLoaded is set only when every one of those scenes has been registered.
		/// Button handling requires both.
		/// </summary>
		private			bool						assetBundleDataLoaded	= false;
		private			bool						assetBundleScenesLoaded	= false;

		private			const string				uiSceneGroupDataName	= "UISceneGroupData";		// the name of the asset bundle containing UIScene data

		/// <summary>
		/// When true, the first scene named in the group data is shown as soon as it loads, and the
		/// base scene is loaded active.
		/// </summary>
		private			bool						activateUIOnLoad		= false;

		private			UISceneBase					uiBase					= null;
		private			UIScene						activeUIScene			= null;
		/// <summary>
		/// Filled by FinishedLoadingUIScenes with the first loaded scene that is neither a UI scene
		/// nor the base scene.
		/// </summary>
		private			Scene						defaultActiveScene		= default( Scene );			// store this separately from uiBase as there are times when we
		// won't be able to get that scene from our UIBase.
		private	Scene	activeScene { get { return activeUIScene != null ? activeUIScene.gameObject.scene : default( Scene ); } }
		/// <summary>
		/// Falls back in order. It returns the stored default scene if it is valid and loaded,
		/// otherwise the base UI scene, otherwise an invalid default Scene. The result is what
		/// Unity's active scene is set to whenever a non-fullscreen UI scene is shown or the group
		/// is hidden.
		/// </summary>
		public	Scene	DefaultActiveScene
		{
			get
			{
				if( defaultActiveScene.IsValid() && defaultActiveScene.isLoaded )
					return defaultActiveScene;
				if( uiBase != null )
					return uiBase.gameObject.scene;
				return default( Scene );
			}
		}
		/// <summary>
		/// Holds a panel scene shown on top of activeUIScene. It is replaced by ShowUIPanel and
		/// cleared by HideUIPanel.
		/// </summary>
		private			UIScene						activeUIPanel			= null;
		public			bool						panelIsActive			{ get { return activeUIPanel != null && activeUIPanel.IsPanel; } }
		private			Scene						activePanel				{ get { return activeUIPanel != null ? activeUIPanel.gameObject.scene : default( Scene ); } }

		/// <summary>
		/// Maps each additively loaded scene to the UIScene component found on one of its roots.
		/// Only scenes in this table can be reached through ChangeUIScene.
		/// </summary>
		private			Dictionary<Scene, UIScene>	uiSceneLookup			= new Dictionary<Scene, UIScene>();
		private			UISceneGroupData			uiSceneGroupData		= null;
		/// <summary>
		/// Compared after each non-base scene registers. The base bundle sets this to -1 so its
		/// scenes can never complete the count.
		/// </summary>
		private			int							totalUIScenesInBundle	= 0;
		private			int							scenesFinishedLoading	= 0;

		[SerializeField, Tooltip("UI Post Processing will be disabled when these scenes are active")]
		private			List<string>				uiPostProcessingHideForSceneNames		= new List<string>();
		private			string						sceneAssetBundle						= string.Empty;
		private			string						groupDataAssetBundle					= string.Empty;

		private			bool						isHidden								= false;
		public			bool						IsHidden								{ get { return isHidden; } }

		/// <summary>
		/// Stays false until LoadUIScenesAssetBundles is called. Until then, bundle-loaded events
		/// are ignored, even though the manifest handler still requests the base bundle at startup.
		/// </summary>
		private			bool						receiveABLoadEvents						= false;

		// Track a stack of scenes so that Previous can be invoked
		private			List<Scene>					sceneStack				= new List<Scene>( );
		/// <summary>
		/// Both stacks keep the bottom entry as the oldest scene. Revisiting a scene already on a
		/// stack truncates everything above it instead of pushing a duplicate.
		/// </summary>
		private			List<Scene>					panelStack				= new List<Scene>( );


		/// <summary>
		/// The three static raisers only invoke their event when it has at least one subscriber.
		/// </summary>
		public	static	void						OnUISceneChanged( Scene previousUIScene, Scene newUIScene )
		{
			if( UISceneChanged != null )
				UISceneChanged( previousUIScene, newUIScene );
		}

		public	static	void						OnUIScenePanelChanged( Scene previousUIScene, Scene newUIScene )
		{
			if( UIScenePanelChanged != null )
				UIScenePanelChanged( previousUIScene, newUIScene );
		}

		public	static	void						OnUISceneGroupFinishedLoading( string sceneABName )
		{
			if( UISceneGroupFinishedLoading != null )
				UISceneGroupFinishedLoading( sceneABName );
		}

		/// <summary>
		/// Registration happens here rather than in Start so that no sceneLoaded or bundle event
		/// raised after Awake is missed.
		/// </summary>
		protected void Awake( )
		{
			UnityEngine.Object.DontDestroyOnLoad( this );

			// Every scene load reaches OnSceneLoaded. That handler decides, based on the load
			// mode, whether the scene is a UI scene to register or a level change that ends the
			// group.
			SceneManager.sceneLoaded += OnSceneLoaded;
			EventHandler.RegisterEvent<string, string, System.Type>( Events.GetEventIDString(EventID.AssetBundleLoaded), OnAssetBundleLoaded );
			EventHandler.RegisterEvent<string, string>( Events.GetEventIDString(EventID.ManifestAssetBundleLoaded), OnManifestAssetBundleLoaded );
			EventHandler.RegisterEvent<string, string>( Events.GetEventIDString(EventID.LevelLoadedFromAssetBundle), OnLevelLoadedFromAssetBundle );
			EventHandler.RegisterEvent<string, string>( Events.GetEventIDString(EventID.LevelFailedToLoadFromAssetBundle), OnLevelFailedToLoadFromAssetBundle );

			SetupInput();
		}

		void Start()
		{
			Initialise();
		}

		/// <summary>
		/// Debug flags and console commands are set up before anything is loaded, so the loading
		/// chain that starts here can be logged.
		/// </summary>
		void Initialise()
		{
			if( bDebug )
				Debug.Log( "UISceneManager - Initialise" );

			CheckCommandLineArguments( );
			InitialiseConCommands( );

			// These are the default frontend bundles. A later call to LoadUIScenesAssetBundles
			// replaces them before the chain reaches the group-data and scenes steps.
			sceneAssetBundle = uiFrontendAssetBundle;
			groupDataAssetBundle = uiFrontendGroupDataAssetBundle;
			InitializeSourceURL( );
			if( activateUIOnLoad )
			{
				uiIsActive = true;
			}
			// Starts the loading chain. The manifest-loaded event for AssetBundleID then leads to
			// OnManifestAssetBundleLoaded.
			AssetBundleManager.AddManifestToLoad( AssetBundleID );
		}

		void InitializeSourceURL( )
		{
			// The source directory is AssetBundleID with a leading slash, and AssetBundleID is
			// also passed as the identifier that bundle events carry back.
			string assetPath	= "/" + AssetBundleID;

			if( true == bDebug )
				Debug.LogFormat( "AB Path: {0}", assetPath );

			AssetBundleManager.SetSourceAssetBundleDirectory( assetPath, AssetBundleID );
		}

		void Update( )
		{
			UpdatePauseMenu( );
		}

		/// <summary>
		/// Additive loads are UI scenes being added, and their registration is deferred by one
		/// frame. Any other load mode is a level change, which tears down an active group.
		/// </summary>
		void OnSceneLoaded( Scene loadedScene, LoadSceneMode mode )
		{
			if( bDebug )
				Debug.LogFormat( "UISceneManager - Scene '{0}' loaded using SceneManager; mode {1}.", loadedScene.name, mode.ToString() );

			if( mode == LoadSceneMode.Additive )
			{
				StartCoroutine( DelayOnSceneLoaded( loadedScene, mode ) );
			} else
			{
				if( UIIsActive )
				{
					// This load mode means we want to change scenes, and more specifically
					// leave the current UISceneGroup for a non-UISceneGroup covered scene.
					// That means we want to stop the UIGroup.
					StopUISceneGroup( );
				}
			}
		}

		/// <summary>
		/// Only the manifest for AssetBundleID matters here. The base bundle is requested one frame
		/// later via the coroutine.
		/// </summary>
		void OnManifestAssetBundleLoaded( string assetBundleName, string assetBundleID )
		{
			if( assetBundleID.Equals( AssetBundleID ) )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Loaded '{0}' manifest; loading '{1}'.", AssetBundleID, groupDataAssetBundle );

				assetBundleManifestLoaded = true;
				StartCoroutine( DelayedManifestAssetBundleLoaded( groupDataAssetBundle, AssetBundleID ) );
			}
		}

		/// <summary>
		/// Ignores every bundle until LoadUIScenesAssetBundles has enabled receipt, and ignores
		/// bundles with a different identifier. The rest are routed by name in
		/// DelayedAssetBundleLoad.
		/// </summary>
		void OnAssetBundleLoaded( string assetBundleName, string assetBundleID, System.Type assetBundleType )
		{
			if( receiveABLoadEvents == false )
				return;

			if( assetBundleID.Equals( AssetBundleID ) )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - AssetBundle '{0}' loaded.", assetBundleName );
				StartCoroutine( DelayedAssetBundleLoad( assetBundleName, assetBundleID, assetBundleType ) );
			}
		}

		/// <summary>
		/// The bundle manager reports that a level from the scenes bundle or the base bundle is
		/// ready. It is then opened additively, which raises OnSceneLoaded and leads to
		/// registration.
		/// </summary>
		void OnLevelLoadedFromAssetBundle( string assetBundleName, string levelName ) 
		{
			if( assetBundleName == sceneAssetBundle || assetBundleName == uiBaseAssetBundle )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Scene '{0}' loaded.", levelName );

				SceneManager.LoadScene( levelName, LoadSceneMode.Additive );
			}
		}

		/// <summary>
		/// Only failures from the two UI bundles are logged. Other bundles' failures are left to
		/// their own owners.
		/// </summary>
		void OnLevelFailedToLoadFromAssetBundle( string assetBundleName, string levelName ) 
		{
			if( assetBundleName == sceneAssetBundle || assetBundleName == uiBaseAssetBundle )
			{
				Debug.LogErrorFormat( "UISceneManager - Scene '{0}' Failed to load.", levelName );
			}
		}

		// this should be public for shipping; anyone who wants to load new UIScenes can use this
		public void LoadUIScenesAssetBundles( string sceneBundle, string groupDataBundle, bool activeOnLoad = false )
		{
			// Only one group can be loaded at a time. After the scenes bundle has been issued,
			// this refuses until StopUISceneGroup resets assetBundleDataLoaded.
			if( assetBundleDataLoaded == false )
			{
				if( receiveABLoadEvents == false )
					receiveABLoadEvents = true;

				sceneAssetBundle = sceneBundle;
				groupDataAssetBundle = groupDataBundle;
				activateUIOnLoad = activeOnLoad;
				uiIsActive = activeOnLoad;

				// If the base bundle is already in memory, the chain continues synchronously
				// through LoadedUIBaseData. Otherwise, its loaded event resumes the chain in
				// DelayedAssetBundleLoad.
				if( assetBundleManifestLoaded )
				{
					string errorString = string.Empty;
					LoadedAssetBundle laBundle = AssetBundleManager.GetLoadedAssetBundle( uiBaseAssetBundle, out errorString );
					if( laBundle != null )
					{
						LoadedUIBaseData( laBundle );
					} else
					{
						AssetBundleManager.LoadAssetBundle( uiBaseAssetBundle, AssetBundleID );
					}
				} else
				{
					AssetBundleManager.AddManifestToLoad( AssetBundleID );
				}
			} else
			{
				Debug.LogError( "UISceneManager - AssetBundle data is already loaded; StopUISceneGroup() first." );
			}
		}

		/// <summary>
		/// Waits one frame after the manifest event before requesting the base bundle. The
		/// parameters are not used; the base bundle name and AssetBundleID are always used.
		/// </summary>
		IEnumerator DelayedManifestAssetBundleLoaded( string assetBundleName, string assetBundleID )
		{
			yield return null;
			AssetBundleManager.LoadAssetBundle( uiBaseAssetBundle, AssetBundleID );
		}

		/// <summary>
		/// Dispatches on which of the three bundles finished. Each branch polls once per frame for
		/// the loaded bundle, up to maxTimeToWaitForAB seconds, then hands it to the matching
		/// Loaded* step, which continues the chain.
		/// </summary>
		IEnumerator DelayedAssetBundleLoad( string assetBundleName, string assetBundleID, System.Type assetBundleType )
		{
			if( assetBundleName == sceneAssetBundle )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Attempting to Find '{0}' for the UIScenes.", assetBundleName );

				string errorString = string.Empty;
				LoadedAssetBundle laBundle = null;
				// For example, if Network.time is 12.0, polling stops at 17.0. The loop also ends
				// early once both the bundle and uiSceneGroupData exist, because the scenes bundle
				// cannot be used without group data.
				double endTime = Network.time + maxTimeToWaitForAB;
				while( ( uiSceneGroupData == null || laBundle == null ) && Network.time < endTime )
				{
					yield return null;

					if( laBundle == null )
						laBundle = AssetBundleManager.GetLoadedAssetBundle( assetBundleName, out errorString );
				}

				// If group data arrived but the bundle did not, LoadedUIScenesData receives null,
				// returns false, and the error names the bundle.
				if( uiSceneGroupData != null )
				{
					if( LoadedUIScenesData( laBundle ) == false )
					{
						Debug.LogErrorFormat( "UISceneManager - failed to load '{0}'; LoadedAssetBundle not found.", assetBundleName );
					}
				} else
				{
					Debug.LogErrorFormat( "UISceneManager - timeout when waiting for UISceneGroupData to be loaded; failed to load '{0}'.", assetBundleName );
				}
			} else if( assetBundleName == groupDataAssetBundle )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Attempting to Find '{0}' for the UISceneGroupData.", assetBundleName );

				LoadedAssetBundle laBundle = null;
				string errorString = string.Empty;
				double endTime = Network.time + maxTimeToWaitForAB;
				// Unlike the scenes branch, this branch waits only for the bundle itself; it needs
				// no group data.
				while( ( laBundle == null ) && Network.time < endTime )
				{
					yield return null;

					laBundle = AssetBundleManager.GetLoadedAssetBundle( groupDataAssetBundle, out errorString );
				}

                // A null bundle after the timeout makes LoadedUISceneGroupData return false.
                // errorString then carries whatever the bundle manager reported on its last
                // lookup.
                if( LoadedUISceneGroupData( laBundle ) == false )
				{
					Debug.LogErrorFormat( "UISceneManager - timeout when getting the UISceneGroupData; failed to load '{0}'. errorString={1}", assetBundleName, errorString );
				}
			} else if( assetBundleName == uiBaseAssetBundle )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Attempting to Find '{0}' for the UIBaseScene.", assetBundleName );

				LoadedAssetBundle laBundle = null;
				string errorString = string.Empty;
				double endTime = Network.time + maxTimeToWaitForAB;
				while( ( laBundle == null ) && Network.time < endTime )
				{
					yield return null;

					laBundle = AssetBundleManager.GetLoadedAssetBundle( uiBaseAssetBundle, out errorString );
				}

				if( LoadedUIBaseData( laBundle ) == false )
				{
					Debug.LogErrorFormat( "UISceneManager - timeout when getting the UISceneGroupData; failed to load '{0}'. errorString={1}", assetBundleName, errorString );
				}
			}
		}

		/// <summary>
		/// Chain step for the base bundle. It starts loading Screen_UIBase unless a scene of that
		/// name is already loaded, then moves on to the group-data bundle. It returns false only
		/// for a null bundle.
		/// </summary>
		bool LoadedUIBaseData( LoadedAssetBundle baseAssetBundle )
		{
			if( baseAssetBundle != null )
			{
				// The guard matters when the chain is restarted after a stop. Otherwise the base
				// scene would be loaded a second time.
				if( UISceneIsLoaded( "Screen_UIBase" ) == false )
				{
					if( bDebug )
						Debug.LogFormat( "UISceneManager - Successfully found UIScenes '{0}'; loading.", baseAssetBundle.m_AssetBundle.name );

					StartCoroutine( LoadUIScenes( baseAssetBundle ) );
				}
			} else
				return false;

			// Uses the group-data bundle directly if it is already loaded; otherwise it requests
			// the bundle, whose loaded event resumes the chain.
			string errorString = string.Empty;
			LoadedAssetBundle laBundle = AssetBundleManager.GetLoadedAssetBundle( groupDataAssetBundle, out errorString );
			if( laBundle != null )
			{
				LoadedUISceneGroupData( laBundle );
			} else
			{
				AssetBundleManager.LoadAssetBundle( groupDataAssetBundle, AssetBundleID );
			}

			return true;
		}

		/// <summary>
		/// Chain step for group data. It reads uiSceneGroupData from the bundle and then moves on
		/// to the scenes bundle, either immediately or via a load request.
		/// </summary>
		bool LoadedUISceneGroupData( LoadedAssetBundle groupDataAssetBundle )
		{
			if( groupDataAssetBundle != null )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Successfully found UISceneGroupData '{0}'; loading.", groupDataAssetBundle.m_AssetBundle.name );

				// LoadUISceneGroup can leave uiSceneGroupData null if the named asset is missing.
				// This method still returns true and still continues to the scenes bundle.
				LoadUISceneGroup( groupDataAssetBundle );
			} else
				return false;

			string errorString = string.Empty;
			LoadedAssetBundle laBundle = AssetBundleManager.GetLoadedAssetBundle( sceneAssetBundle, out errorString );
			if( laBundle != null )
			{
				LoadedUIScenesData( laBundle );
			} else
			{
				AssetBundleManager.LoadAssetBundle( sceneAssetBundle, AssetBundleID );
			}

			return true;
		}

		/// <summary>
		/// Final chain step. It starts LoadUIScenes for the scenes bundle, and returns false only
		/// for a null bundle.
		/// </summary>
		bool LoadedUIScenesData( LoadedAssetBundle scenesDataAssetBundle )
		{
			if( scenesDataAssetBundle != null )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Successfully found UIScenes '{0}'; loading.", scenesDataAssetBundle.m_AssetBundle.name );

				StartCoroutine( LoadUIScenes( scenesDataAssetBundle ) );
			} else
				return false;

			return true;
		}

		/// <summary>
		/// Waits for the end of the frame, then opens the level additively.
		/// </summary>
		IEnumerator DelayedAssetBundleLevelLoad( string levelName )
		{
			yield return new WaitForEndOfFrame( );

			if( bDebug )
				Debug.LogFormat( "UISceneManager - DelayedAssetBundleLevelLoad Scene '{0}'", levelName );
			SceneManager.LoadScene( levelName, LoadSceneMode.Additive );
		}

		// Some methods that kick off loading coroutines need to wait until the UIScenes are loaded; some might need a lot of wait. This results in more
		// consistant and reliable behaviour as the other way can cause messy situations.
		public void StartUISceneGroupWhenReady( )
		{
			// If both loading flags are already set, the group starts now. Otherwise a coroutine
			// polls for them.
			if( assetBundleDataLoaded && assetBundleScenesLoaded )
			{
				StartUISceneGroup( );
			} else
			{
				StartCoroutine( DelayedStartUISceneGroup( ) );
			}
		}

		// Being requested to do so, so do a retry of the call over time for a period of time.
		IEnumerator DelayedStartUISceneGroup( )
		{
			// Loops until both flags are set or maxTimeToWaitForAB seconds have passed.
			double endTime = Network.time + maxTimeToWaitForAB;
			while( ( ( assetBundleDataLoaded == false ) || ( assetBundleScenesLoaded == false ) ) && ( Network.time < endTime ) )
			{
				yield return null;
			}
			// Only assetBundleDataLoaded is checked after the wait. On a timeout where the scenes
			// have not all registered, the group is still started.
			if( assetBundleDataLoaded )
			{
				StartUISceneGroup( );
			} else
			{
				Debug.LogError( "UISceneManager - Delayed Start method took too long; failed to load UISceneGroup." );
			}
		}

		/// <summary>
		/// Marks the group active, activates the base scene, and raises a full UI fade-up. It opens
		/// the group data's first scene unless the matchmaking manager reports that it is
		/// connecting to a pending server.
		/// </summary>
		public void StartUISceneGroup( )
		{
			if( UIIsActive )
			{
				Debug.LogWarning( "UISceneManager - Attempting to start the UISceneGroup when it has already started." );
				return;
			}
			if( !( assetBundleDataLoaded ) )
			{
				Debug.LogWarning( "UISceneManager - Attempting to start the UISceneGroup before the AssetBundle data is loaded." );
				return;
			}

			if( bDebug )
				Debug.Log( "UISceneManager - Starting to load UISceneGroup." );

			uiIsActive = true;

			// Need to fade up out ui here.  
			if( uiBase != null )
			{
				uiBase.SetUISceneActive( true );
			}

			EventHandler.ExecuteEvent<float, FadeID>( Events.GetEventIDString( EventID.FadeUIUp ), 1.0f,FadeID.FadeAll );

			// see if we are did not connect on the title screen and need to connect after all the assets are loaded
			if( !MatchmakingManager.Instance.ConnectToPendingServer() )
			{
				// Requires uiSceneGroupData, which assetBundleDataLoaded implies only if the
				// group-data asset was found.
				ChangeUIScene( uiSceneGroupData.firstScene );
			}
		}

		/// <summary>
		/// Resets the flags, the group data and the active scene so that LoadUIScenesAssetBundles
		/// can run again. It unloads every still-loaded scene in the lookup and empties the lookup
		/// and both stacks.
		/// </summary>
		public void StopUISceneGroup( )
		{
			if( UIIsActive == false )
			{
				if( bDebug )
					Debug.LogWarning( "UISceneManager - Attempting to stop the UISceneGroup when it hasn't been started." );
				return;
			}

			if( bDebug )
				Debug.Log( "UISceneManager - Stopping and clearing UISceneGroup." );

			// Reset everything so this UISceneGroup can be started again, maybe.
			uiIsActive = false;
			// Clearing assetBundleDataLoaded is what lets LoadUIScenesAssetBundles accept a new
			// pair of bundles.
			assetBundleDataLoaded = false;
			assetBundleScenesLoaded = false;
			activeUIScene = null;
			uiSceneGroupData = null;

			// Scenes already unloaded are skipped, because UnloadSceneAsync only accepts loaded
			// scenes.
			foreach( Scene aScene in uiSceneLookup.Keys )
			{
				if( aScene.isLoaded )
					SceneManager.UnloadSceneAsync( aScene );
			}
			uiSceneLookup.Clear( );
			sceneStack.Clear( );
			panelStack.Clear( );
		}

		/// <summary>
		/// GetSceneByName only finds scenes that are currently loaded. For an unknown name, the
		/// invalid scene is rejected by the overload below.
		/// </summary>
		private bool ChangeUIScene( string sceneName )
		{
			Scene newScene = SceneManager.GetSceneByName( sceneName );
			return ChangeUIScene( newScene );
		}

		/// <summary>
		/// Central transition. It rejects scenes that are not registered, un-hides the group if
		/// needed, then branches on panel versus full scene. It returns false only for invalid or
		/// unregistered scenes.
		/// </summary>
		private bool ChangeUIScene( Scene scene )
		{
			if( scene.IsValid() == false )
			{
				Debug.LogErrorFormat( "UISceneManager - No scene found with the name '{0}'.", scene.name );
				return false;
			}

			UIScene uiScene = null;
			// A loaded scene that has no UIScene root is not in the lookup, so it falls through to
			// the null check and is refused.
			if( uiSceneLookup.ContainsKey( scene ) )
			{
				uiScene = uiSceneLookup[ scene ];
			}

			if( uiScene == null )
			{
				Debug.LogErrorFormat( "Scene '{0}' is not a UIScene; cannot be loaded this way.", scene.name );
				return false;
			}

			// Any transition makes a hidden group visible again. The base scene is reactivated
			// here, while the target scene is activated by the branch below.
			if( IsHidden )
			{
				SetIsHidden( false );
				if( uiBase != null )
				{
					uiBase.SetUISceneActive( true );
				}
			}

			// If this UIScene is a panel, we just want to activate the panel objects
			// until another Panel or Full Scene UIScene has been selected
			if( uiScene.IsPanel )
			{
				// The stack is updated before the event so that a later PreviousUIScenePanel sees
				// the new top. The event receives the old activePanel, because activeUIPanel is
				// replaced inside ShowUIPanel.
				UpdatePanelStack( scene );

				OnUIScenePanelChanged( activePanel, scene );

				// Show the panel
				ShowUIPanel( uiScene );
			}
			// Otherwise, if this UIScene is a 'Full' scene, then we want to end any
			// Current panel and hide any underlying UIScene data, and activate the new one
			else
			{
				// Reselecting the current full scene skips deactivation, stack and event work, but
				// still hides the panel and reapplies the active scene and post-processing below.
				if( scene != activeScene )
				{
					if( activeUIScene != null )
					{
						// Disable the currently shown UIScene
						activeUIScene.SetUISceneActive( false );
					}

					// Track the new UIScene for the Previous command
					UpdateSceneStack( scene );
					// Clear the panel stack
					ClearPanelStack( );

					// Notify callers on full scene change
					OnUISceneChanged( activeScene, scene );

					// Take a reference of the new active scene and enable it
					activeUIScene = uiScene;
					// The order is significant. OnUISceneChanged above must run while
					// activeUIScene still points at the old scene, so the event reports the true
					// previous scene.
					activeUIScene.SetUISceneActive( true );
				}

				// Hide a panel if there is one currently
				HideUIPanel( changingUIScene: true );

				// Fullscreen UI becomes Unity's active scene. Otherwise the default scene stays
				// active, so that lighting and scene-level settings come from the game scene.
				if( activeUIScene.IsFullscreenUI )
				{
					SceneManager.SetActiveScene( scene );
				} else
				{
					SceneManager.SetActiveScene( this.DefaultActiveScene );
				}

				// Runs after activeUIScene is updated, because the check reads the name of the new
				// active scene.
				CheckActiveSceneForPostProcessing( );
			}

			return true;
		}

		/// <summary>
		/// Example: with stack [A, B, C], changing to A truncates it to [A], and changing to D
		/// makes it [A, B, C, D]. GetPreviousSceneInStack on [A, B, C] returns B, and changing to B
		/// truncates it to [A, B].
		/// </summary>
		private void UpdateSceneStack( Scene scene )
		{
			if( sceneStack.Contains( scene ) )
			{
				// Find the index of the scene in the stack
				int index = sceneStack.FindIndex( x => x == scene );
				// FindIndex cannot be -1 here, because Contains already found the scene. Entries
				// above it are removed from the top until it is last.
				if( index != -1 )
				{
					// Remove all scenes up until it
					while( ( sceneStack.Count - 1 ) != index )
					{
						sceneStack.RemoveAt( sceneStack.Count - 1 );
					}
				}
			} else
				sceneStack.Add( scene );
		}

		/// <summary>
		/// Same truncate-or-push rule as UpdateSceneStack, applied to panels. ClearPanelStack
		/// empties it on every full-scene change, so panel history never spans two full scenes.
		/// </summary>
		private void UpdatePanelStack( Scene scene )
		{
			if( panelStack.Contains( scene ) )
			{
				// Find the index of the scene in the stack
				int index = panelStack.FindIndex( x => x == scene );
				if( index != -1 )
				{
					// Remove all panels up until it
					while( ( panelStack.Count - 1 ) != index )
					{
						panelStack.RemoveAt( panelStack.Count - 1 );
					}
				}
			} else
				panelStack.Add( scene );
		}

		private void ClearPanelStack( )
		{
			panelStack.Clear( );
		}

		private Scene GetPreviousSceneInStack( )
		{
			// We need to have 2 or more to have a previous UIScene (can't do previous for panels
			// in this example - see other examples of using panelStack)
			if( sceneStack.Count >= 2 )
				return sceneStack[ sceneStack.Count - 2 ];

			return default( Scene );
		}

		/// <summary>
		/// Returns the panel below the top, or an invalid default Scene when fewer than two panels
		/// are stacked. DoButtonClick treats the invalid case as a request to just hide the panel.
		/// </summary>
		private Scene GetPreviousPanelInStack( )
		{
			if( panelStack.Count >= 2 )
				return panelStack[ panelStack.Count - 2 ];

			return default( Scene );
		}

		/// <summary>
		/// Post-processing on the base UI camera ends up disabled if the active scene's name
		/// appears in uiPostProcessingHideForSceneNames, and enabled otherwise. With an empty list,
		/// it is always enabled.
		/// </summary>
		private void CheckActiveSceneForPostProcessing( )
		{
			bool disable = false;
			for( int i = 0; i < uiPostProcessingHideForSceneNames.Count; ++i )
			{
				string sceneName = uiPostProcessingHideForSceneNames[i];
				if( activeScene.name.Equals( sceneName ) )
				{
					// Set the flag and break -- if there are multiple scenes
					// for some reason, if the flag is set once, we disable
					// the post-processing stack
					disable = true;
					break;
				}

				EnableUICamereaPostProcessing( true );
			}

			// Set the post-pro stack state, if its not been set already
			if( disable )
			{
				EnableUICamereaPostProcessing( false );
			}
			else
			{
				EnableUICamereaPostProcessing( true );
			}
		}

		/// <summary>
		/// Raises UISceneGroupHidden or UISceneGroupShown only on an actual change. The event name
		/// is the enum's ToString rather than Events.GetEventIDString.
		/// </summary>
		private void SetIsHidden( bool setHidden )
		{
			if( isHidden != setHidden )
			{
				isHidden = setHidden;
				EventHandler.ExecuteEvent( isHidden ? EventID.UISceneGroupHidden.ToString() : EventID.UISceneGroupShown.ToString() );
			}
		}

		/// <summary>
		/// Any panel already showing is hidden first. Its hidden event is sent only when the
		/// incoming panel does not prevent player input.
		/// </summary>
		private void ShowUIPanel( UIScene setPanel )
		{
			if( activeUIPanel != null )
			{
				// The changingUIScene flag is false, so the ignoreSceneChangeIfPanel rule never
				// keeps the old panel open when a new panel replaces it.
				HideUIPanel( !setPanel.PreventPlayerInput, changingUIScene: false );
			}

			activeUIPanel = setPanel;
			activeUIPanel.SetUISceneActive( true );

			EventHandler.ExecuteEvent<bool>( Events.GetEventIDString( EventID.UIScenePanelShown ), activeUIPanel.PreventPlayerInput );
		}

		/// <summary>
		/// Deactivates and clears the current panel, and optionally raises UIScenePanelHidden. When
		/// called because of a full-scene change, the group data can keep the panel open.
		/// </summary>
		public void HideUIPanel( bool sendEvent = true, bool changingUIScene = false )
		{
			if( activeUIPanel != null )
			{
				// If we are trying to change the UIScene, but the panel has been set to
				// stay open, don't hide it, continue on and reload the UIScene we are trying
				// to show.
				if( changingUIScene )
				{
					// Finds the entry for the active panel's scene. If that entry lists the active
					// full scene's name in ignoreSceneChangeIfPanel, the panel stays.
					for( int i = 0; i < uiSceneGroupData.sceneButtonData.Count; ++i )
					{
						if( uiSceneGroupData.sceneButtonData[ i ].scene == activePanel.name )
						{
							if( uiSceneGroupData.sceneButtonData[ i ].ignoreSceneChangeIfPanel != null )
							{
								if( uiSceneGroupData.sceneButtonData[ i ].ignoreSceneChangeIfPanel.Contains( this.activeScene.name ) )
								{
									if( bDebug )
										Debug.Log( "UISceneManager::HideUIPanel - not hiding panel; data says not to!" );
									// UIScenePanelShown is re-raised so that listeners reapply the
									// panel's input setting after the new full scene has been
									// activated.
									EventHandler.ExecuteEvent<bool>( Events.GetEventIDString( EventID.UIScenePanelShown ), activeUIPanel.PreventPlayerInput );
									return;
								}
							}
						}
					}
				}

				// The event below still reads activeUIPanel, so clearing the field must come after
				// it.
				activeUIPanel.SetUISceneActive( false );

				if( sendEvent )
				{
					EventHandler.ExecuteEvent<bool>( Events.GetEventIDString( EventID.UIScenePanelHidden ), activeUIPanel.PreventPlayerInput );
				}
				activeUIPanel = null;
			}
		}

		/// <summary>
		/// Runs one frame after an additive load. It scans the scene's roots for a UIScene
		/// (registered and either shown as the first scene or deactivated), UISceneRootObject parts
		/// (attached to that UIScene) or a UISceneBase (kept as uiBase), then counts the scene
		/// toward completion.
		/// </summary>
		IEnumerator DelayOnSceneLoaded( Scene loadedScene, LoadSceneMode mode )
		{
			string sceneName = "None";
			if( loadedScene.IsValid() )
				sceneName = loadedScene.name;

			// Reading the name before yielding lets the log report something even if the scene is
			// no longer valid after the frame.
			yield return null;

			if( bDebug )
				Debug.LogFormat( "UISceneManager - Delayed scene load, {0}, mode = {1}", sceneName, mode.ToString() );

			if( mode == LoadSceneMode.Additive )
			{
				if( loadedScene.IsValid() && loadedScene.isLoaded )
				{
					UIScene uiScene = null;
					List<UISceneRootObject> uiRootObjects = new List<UISceneRootObject>();

					// Each root is tested for UIScene first, then UISceneRootObject, then
					// UISceneBase. A root therefore counts as only the first of these it carries.
					GameObject[] rootGos = loadedScene.GetRootGameObjects();
					foreach( GameObject go in rootGos )
					{
						UIScene aScene = go.GetComponent<UIScene>();
						if( aScene != null )
						{
							uiScene = aScene;
							if( bDebug )
								Debug.LogFormat( "UISceneManager - Loading UIScene '{0}' additively.", loadedScene.name );
							if( uiSceneLookup.ContainsKey( loadedScene ) == false )
							{
								uiSceneLookup.Add( loadedScene, uiScene );
							}
							else
							{
								Debug.LogError( "UISceneManager - Loaded UIScene was already in the lookup table." );
							}

							// If the first scene should be shown right away, then set this up as the active UIScene
							// otherwise mark it as inactive so it can be activated when first button is clicked.
							if( this.uiSceneGroupData.firstScene == loadedScene.name && activateUIOnLoad )
							{
								// Only happens when activateUIOnLoad is set and this is the
								// group's first scene. ChangeUIScene then needs the lookup entry
								// added just above.
								ChangeUIScene( loadedScene );
							} else
							{
								uiScene.SetUISceneActive( false );
							}
						} else
						{
							UISceneRootObject rootObjectComponent = go.GetComponent<UISceneRootObject>();
							if( rootObjectComponent != null )
							{
								uiRootObjects.Add( rootObjectComponent );
							}
							else
							{
								// Finding the base component stops the scan, so any roots after it
								// in this scene are not inspected.
								UISceneBase uiSceneBase = go.GetComponent<UISceneBase>();
								if( uiSceneBase != null )
								{
									if( bDebug )
										Debug.Log( "UISceneManager - Loaded the Base UI Scene." );

									this.uiBase = uiSceneBase;
									this.uiBase.SetUISceneActive( activateUIOnLoad );
									// The base scene is shown or hidden according to
									// activateUIOnLoad. StartUISceneGroup activates it later if it
									// was hidden.
									break;
								}
							}
						}
					}

					// Screen_UIBase carries no UIScene, so it is exempt from this error.
					if( uiSceneLookup.ContainsKey( loadedScene ) == false && "Screen_UIBase" != loadedScene.name )
					{
						Debug.LogErrorFormat( "UISceneManager - No UIScene Component found in scene '{0}'.", loadedScene.name );
					}
					else if( uiScene != null )
					{
						foreach( UISceneRootObject root in uiRootObjects )
						{
							uiScene.AddUISceneRootGameObject( root );
						}
					}

					// Only non-base scenes are counted. For example, a scenes bundle of 4 scenes
					// sets the total to 4, and the fourth registration calls
					// FinishedLoadingUIScenes.
					if( "Screen_UIBase" != loadedScene.name )
					{
						scenesFinishedLoading++;
					}
					if( bDebug )
						Debug.LogFormat( "scenesFinishedLoading = {1} : totalUIScenesInBundle val = {0}", totalUIScenesInBundle, scenesFinishedLoading );

					// With the base bundle's total of -1, this can never match while only base
					// scenes are loading.
					if( scenesFinishedLoading == totalUIScenesInBundle )
					{
						FinishedLoadingUIScenes();
					}
				} else
				{
					Debug.LogErrorFormat( "UISceneManager - No Scene found with name '{0}'.", sceneName );
				}
			}
		}

		/// <summary>
		/// Checks every loaded scene by name. The result counts only scenes loaded at the moment of
		/// the call.
		/// </summary>
		private bool UISceneIsLoaded( string sceneName )
		{
			for( int i = 0; i < SceneManager.sceneCount; ++i )
			{
				if( SceneManager.GetSceneAt( i ).name == sceneName )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Button clicks are dropped while the loading screen is active, so the UI does not
		/// navigate during level loads.
		/// </summary>
		public void OnUISceneButtonClick( UISceneButton.UISceneButtonType buttonType )
		{
			if( !UILoadingScreenManager<XUILoadingScreenManager>.Instance.LoadingScreenActive() )
				ChangeSceneBasedOnButtonType( buttonType );
		}

		/// <summary>
		/// Resolves a button type to an action. When the group is hidden, every matching entry in
		/// hiddenButtonData is run. Otherwise the active panel's mapping is tried first, then the
		/// active full scene's mapping.
		/// </summary>
		public void ChangeSceneBasedOnButtonType( UISceneButton.UISceneButtonType buttonType )
		{

			if( bDebug )
				Debug.LogFormat( "UISceneManager - UISceneButton of type '{0}' has been clicked.", buttonType.ToString() );

			if( uiSceneGroupData == null )
			{
				Debug.LogError( "UISceneManager - no UISceneGroupData loaded to handle UIScene transitioning!" );
				return;
			}

			// Clicks made before both loading stages are complete are silently ignored.
			if( !( assetBundleDataLoaded ) || !( assetBundleScenesLoaded ) )
				return;


			if( activeScene.IsValid() == false || activeScene.isLoaded == false )
			{
				Debug.LogError( "UISceneManager - activeScene is null." );
				return;
			}

			if( IsHidden )
			{
				// The loop does not stop after a match, so several hidden entries with the same
				// button type all run, in list order.
				foreach( UISceneGroupData.UIButtonTypeSceneRef aButton in this.uiSceneGroupData.hiddenButtonData )
				{
					if( aButton.buttonType == buttonType )
					{
						if( DoButtonClick( aButton ) == false )
						{
							Debug.LogError( "UISceneManager - No scene or command could be parsed from the button data." );
						}
					}
				}
			} else
			{
				// This works in stages; finding a scene and button that matches from the current scene.
				bool foundAction = false;

				// Because the panel is checked first, a panel can override a button that the
				// underlying full scene also maps.
				if( activeUIPanel != null )
				{
					foundAction = FindActionForButtonInUI( activePanel, buttonType );
				}

				if( !foundAction )
				{
					foundAction = FindActionForButtonInUI( activeScene, buttonType );
				}

				if( !foundAction && bDebug )
				{
					Debug.LogWarningFormat( "UISceneManager - ButtonType '{0}' has not been assigned to change to another scene in '{1}'", buttonType.ToString(), this.activeScene.name );
				}
			}
		}

		/// <summary>
		/// Stops at the first sceneButtonData entry for this scene name and returns whether a
		/// matching button exists there. Later entries for the same scene are never read. The first
		/// matching button is used, even when its action fails.
		/// </summary>
		private bool FindActionForButtonInUI( Scene scene, UISceneButton.UISceneButtonType buttonType )
		{
			foreach( UISceneGroupData.UISceneButtonRef aButtonRef in this.uiSceneGroupData.sceneButtonData )
			{
				if( aButtonRef.scene == scene.name )
				{
					bool foundAction = false;
					foreach( UISceneGroupData.UIButtonTypeSceneRef aButton in aButtonRef.buttonStates )
					{
						if( aButton.buttonType == buttonType )
						{
							// Found a button of this type in the current UI
							foundAction = true;

							if( DoButtonClick( aButton ) == false )
							{
								Debug.LogErrorFormat( "UISceneManager - ButtonType '{0}' has a dud scene string ('{1}') or UISceneGroup Command assigned to it in the UISceneGroupData for this UIScene group.", buttonType.ToString(), aButton.buttonScene );
							}
							break;
						}
					}
					return foundAction;
				}
			}
			return false;
		}

		/// <summary>
		/// Treats buttonScene as the name of a loaded scene first, then as a command name. It
		/// returns false when neither applies or when the chosen action fails.
		/// </summary>
		private bool DoButtonClick( UISceneGroupData.UIButtonTypeSceneRef button )
		{
			// Scene names win over commands, so a loaded scene named like a command would shadow
			// that command.
			Scene newScene = SceneManager.GetSceneByName( button.buttonScene );
			if( newScene.IsValid() )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - Scene found for button type; changing scene to '{0}'.", newScene.name );

				if( ChangeUIScene( newScene ) == false )
				{
					// A registered-scene lookup failure ends the whole group rather than leaving
					// the UI in a half-changed state.
					StopUISceneGroup( );
					return false;
				}
				return true;
			} else if( button.buttonScene == UISceneGroupCommands.HideUISceneGroup.ToString() )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - UISceneGroup Hide Command found; hiding UISceneGroup." );

				HideUISceneGroup( );
				return true;
			} else if( button.buttonScene == UISceneGroupCommands.ShowUISceneGroup.ToString() )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - UISceneGroup Show Command found; showing UISceneGroup." );
				ShowUISceneGroup( );
				return true;
			} else if( button.buttonScene == UISceneGroupCommands.ToggleUISceneGroup.ToString() )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - UISceneGroup Toggle Command found; toggling UISceneGroup." );
				ToggleUISceneGroup( );
				return true;
			} else if( button.buttonScene == UISceneGroupCommands.HideUIPanel.ToString() )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - UIScenePanel Hide Command found; hiding UIScenePanel." );

				HideUIPanel( sendEvent: true, changingUIScene: false );

				return true;
			} else if( button.buttonScene == UISceneGroupCommands.PreviousUIScene.ToString() )
			{
				// Requires at least two full scenes on the stack. Otherwise an error is logged and
				// the method falls through to return false.
				Scene existingScene = GetPreviousSceneInStack( );
				if( existingScene.isLoaded && existingScene.IsValid() )
				{
					ChangeUIScene( existingScene );
					return true;
				} else
				{
					Debug.LogError( "UISceneManager::DoButtonClick - Could not handle 'PreviousUIScene' command; no previous scene found." );
				}
			} else if( button.buttonScene == UISceneGroupCommands.PreviousUIScenePanel.ToString() )
			{
				// Unlike PreviousUIScene, having no previous panel is not an error. The current
				// panel is hidden instead, and the command still reports success.
				Scene existingPanel = GetPreviousPanelInStack( );

				if( existingPanel.isLoaded && existingPanel.IsValid() )
				{
					ChangeUIScene( existingPanel );
				} else
				{
					HideUIPanel();
				}

				return true;
			} else if( button.buttonScene == UISceneGroupCommands.Ignore.ToString() )
			{
				if( bDebug )
					Debug.LogFormat( "UISceneManager - UIScenePanel Ignore Command found; doing nothing, as commanded." );

				// 'Ignore' is generally used where no action needs to be taken, not even hiding a panel, otherwise
				// the data would be set that way.
				return true;
			}

			return false;
		}

		/// <summary>
		/// Deactivates every registered scene, the panel and the base. Hands Unity's active scene
		/// back to the default if the hidden scene was fullscreen or none was active. The scene and
		/// panel fields are kept, so ShowUISceneGroup can restore them.
		/// </summary>
		public void HideUISceneGroup( )
		{
			foreach( UIScene aScene in uiSceneLookup.Values )
			{
				aScene.SetUISceneActive( false );
			}
			if( activeUIPanel != null )
			{
				activeUIPanel.SetUISceneActive( false );
			}
			if( uiBase != null )
			{
				uiBase.SetUISceneActive( false );
			}
			// A non-fullscreen active scene already left the default scene active in
			// ChangeUIScene, so the call is only needed in the other cases.
			if( activeUIScene == null || activeUIScene.IsFullscreenUI )
				SceneManager.SetActiveScene( this.DefaultActiveScene );

			SetIsHidden( true );
		}

		/// <summary>
		/// Restores only the base, the remembered full scene and the remembered panel. Other
		/// registered scenes stay inactive.
		/// </summary>
		public void ShowUISceneGroup( )
		{
			if( uiBase != null )
			{
				uiBase.SetUISceneActive( true );
			}

			if( activeUIScene != null )
			{
				activeUIScene.SetUISceneActive( true );

				// Only set this Active if its fullscreen - we don't want panels
				// to set it if they don't
				if( activeUIScene.IsFullscreenUI )
					SceneManager.SetActiveScene( this.activeScene );
			}
			if( activeUIPanel != null )
			{
				activeUIPanel.SetUISceneActive( true );
			}

			SetIsHidden( false );
		}

		/// <summary>
		/// Used by the ToggleUISceneGroup command and driven only by the isHidden flag.
		/// </summary>
		public void ToggleUISceneGroup( )
		{
			if( IsHidden )
			{
				ShowUISceneGroup( );
			} else
			{
				HideUISceneGroup( );
			}
		}

		/// <summary>
		/// Reads the group data asset by its fixed name. A missing asset leaves uiSceneGroupData
		/// null, which blocks later scene loading and button handling.
		/// </summary>
		public void LoadUISceneGroup( LoadedAssetBundle laBundle )
		{
			if( laBundle == null )
			{
				Debug.LogError( "UISceneManager - LoadedAssetBundle given was null." );
				return;
			}

			// The asset must be named exactly UISceneGroupData and be of that type. Otherwise the
			// cast yields null.
			uiSceneGroupData = laBundle.m_AssetBundle.LoadAsset( uiSceneGroupDataName, typeof( UISceneGroupData ) ) as UISceneGroupData;

			if( uiSceneGroupData == null )
			{
				Debug.LogErrorFormat( "UISceneManager - No UISceneGroupData found in bundle '{0}'; asset must have the name '{1}'.", laBundle.m_AssetBundle.name, uiSceneGroupDataName );
				return;
			}
		}

		/// <summary>
		/// Requests an additive asynchronous level load for each scene path in the bundle and
		/// resets the completion counter. Scenes other than the base require group data to be
		/// present first, since registration reads firstScene.
		/// </summary>
		public IEnumerator LoadUIScenes( LoadedAssetBundle laBundle )
		{
			if( laBundle == null )
			{
				Debug.LogError( "UISceneManager - LoadedAssetBundle given was null." );
			} else if( ( laBundle.m_AssetBundle.name != uiBaseAssetBundle ) && ( uiSceneGroupData == null ) )
			{
				Debug.LogError( "UISceneManager - No UISceneGroupData; load UIScenes after the group data bundle is loaded." );
			} else
			{
				string[ ] scenePaths = laBundle.m_AssetBundle.GetAllScenePaths( );

				// Example: a scenes bundle with 4 paths sets the total to 4, while the base bundle
				// sets it to -1 so that base scenes never finish the count.
				if( laBundle.m_AssetBundle.name != uiBaseAssetBundle )
				{
					totalUIScenesInBundle = scenePaths.Length;
				} else
				{
					totalUIScenesInBundle = -1;
				}

				if( bDebug )
					Debug.LogFormat( "totalUIScenesInBundle val = {0}", totalUIScenesInBundle );
				scenesFinishedLoading = 0;

				foreach( var scenePath in scenePaths )
				{
					string sceneName = System.IO.Path.GetFileNameWithoutExtension( scenePath );

					// A null request stops the coroutine at once, so the scenes after it are never
					// requested and assetBundleDataLoaded is not set.
					AssetBundleLoadOperation loadRequest = AssetBundleManager.LoadLevelAsync( laBundle.m_AssetBundle.name, sceneName, true, AssetBundleID, false );
					if( loadRequest == null )
					{
						yield break;
					}
				}
			}

			// Only the scenes bundle sets this flag. The base bundle passes through this coroutine
			// without marking data as loaded.
			if( laBundle.m_AssetBundle.name == sceneAssetBundle )
			{
				assetBundleDataLoaded = true;
			}
		}

		/// <summary>
		/// Called once the count reaches the total. It points every registered canvas at the base
		/// UI camera, picks the default active scene, then marks the scenes as loaded and raises
		/// the finished event.
		/// </summary>
		private void FinishedLoadingUIScenes()
		{
			if( bDebug )
				Debug.Log( "UISceneManager - Finished loading the UIScenes." );
			if( uiBase != null )
			{
				if( bDebug )
					Debug.Log( "UISceneManager - hooking up UISceneBase.UIBaseCamera to each UIScene.canvas.worldCamera." );
				foreach( UIScene aScene in uiSceneLookup.Values )
				{
					if( aScene != null )
						aScene.canvas.worldCamera = uiBase.UIBaseCamera;
					else
					{
						Debug.LogError( "UISceneManager - Found a null UIScene in the uiSceneLookup dictionary." );
					}
				}
			} else
			{
				Debug.LogError( "UISceneManager - UISceneBase was not set, could not hook up UIScene.canvas.worldCameras." );
			}

			// We should be able to iterate the loaded UIScenes and determine which one isn't got
			// any UIScene components - then we know this is the defaultActiveScene set from DebugHack etc.
			bool hasset = false;
			// Any loaded scene that is neither registered nor the base scene is taken as the game
			// scene. If there are several, the first one in SceneManager order wins and the rest
			// are logged.
			for( int i = 0; i < SceneManager.sceneCount; ++i )
			{
				if( uiSceneLookup.ContainsKey( SceneManager.GetSceneAt( i ) ) == false )
				{
					if( SceneManager.GetSceneAt( i ) != this.uiBase.gameObject.scene )
					{
						if( !hasset )
						{
							defaultActiveScene = SceneManager.GetSceneAt( i );
							hasset = true;
						}
						else
						{
							Debug.LogWarningFormat( "UISceneManager - Multiple non-UIScenes ('{0}') were found after loading; could not determine which to use as the defaultActiveScene.", SceneManager.GetSceneAt( i ).name );
						} 
					}
				}
			}

			// Set last, so that listeners on the finished event, and code waiting on the flag, see
			// the cameras and the default scene already set.
			assetBundleScenesLoaded = true;
			OnUISceneGroupFinishedLoading( sceneAssetBundle );
		}

		/// <summary>
		/// True if either the current panel or the current full scene prevents player input. The
		/// panel is checked first, but either alone is enough.
		/// </summary>
		public bool CurrentScenePanelPreventsInput( )
		{
			if( activeUIPanel != null && activeUIPanel.PreventPlayerInput == true )
			{
				return true;
			}

			// If we want a setting where implicitly active fullscreen scenes are traversable
			//			interactions, while keeping the panels from being traversable, remove this code which won't
			//			let us choose anything here because the active fullscreen scene will disable user input.
			if( activeUIScene != null && activeUIScene.PreventPlayerInput == true )
			{
				return true;
			}

			return false;
		}

//////////////// Commands to Load from Level List ///////////////////////////////

		private static CCommand ui_loading_debug;

		// Equivalent to a Start() method call - trigger when the DebugConsole is ready
		private void InitialiseConCommands( )
		{
			// The command toggles bDebug through CCLevelLoadDebug whenever it runs from the
			// console.
			ui_loading_debug = new CCommand( "ui_loading_debug", "Toggles debugging on the UISceneManager", "ui_loading_debug", CCommandFlags.None );
			ui_loading_debug.CommandExecuted += CCLevelLoadDebug;
		}

		// It returns a bool which requets whether or not to blank the user's input -
		// if another command triggers this CCommand, we'd return false to prevent them from
		// setting the same level if you had two commands triggering it (custom levels, perhaps)
		private bool CCLevelLoadDebug( string[] args )
		{
			// Flips the shared static flag, so the toggle affects every log in the class.
			bDebug = !bDebug;
			if( bDebug )
				UConsole.Log( string.Format( "UI Scene Manager debug: ON" ) );
			else
				UConsole.Log( string.Format( "UI Scene Manager debug: OFF" ) );
			return true;
		}

		// turn on debug if command line arg present
		private void CheckCommandLineArguments( )
		{
			if( bDebug == false )
			{
				// The command-line parameter can only switch logging on. It never turns off a flag
				// that is already set.
				bDebug = CommandLine.Instance.HasParam( "ui_loading_debug" );
			}
		}

		/// <summary>
		/// Does nothing until the base scene has been registered, because the camera belongs to
		/// uiBase.
		/// </summary>
		public void EnableUICamereaPostProcessing( bool bEnable )
		{
			if( uiBase != null )
				uiBase.EnableCamereaPostProcessing( bEnable );
		}

// Hardcode Pause Menu gui command - should be dealt with in game script
		private void UpdatePauseMenu( )
		{
			// Each Menu press is routed as a Pause button click. Group data decides whether that
			// opens, closes or ignores a pause scene, and nothing happens until the data has
			// loaded.
			if( ( rwPlayer != null ) && rwPlayer.GetButtonDown( RewiredConsts.Action.Menu ) )
			{
				if( bDebug )
					Debug.Log( "Menu Pressed" );
				if( uiSceneGroupData != null )
					ChangeSceneBasedOnButtonType( UISceneButton.UISceneButtonType.Pause );
			}
		}

		private void SetupInput( )
		{
			// Input is always read from the Rewired player with id rwPlayerId, which is 0.
			rwPlayer = Rewired.ReInput.players.GetPlayer( rwPlayerId );
		}
	}
}

/*
 * Coordinates the server-configuration screen by raising events that list views, dropdowns and
 * popup boxes subscribe to, and by reacting to dropdown picks, popup buttons and the start-game
 * request. Dropdown entries share one index space: the serialized presets come first, then the
 * user's files with serverConfigExtension from ServerConfigUserPath, so lastIndex and
 * popupHoldIndex are always read against numberOfPresets and userConfigFileNames. Saving,
 * overwriting and deleting go through confirmation popups, and their callbacks act on state stored
 * in popupHoldName, popupHoldIndex and startServerAfterConfigSave. Starting a server needs
 * currentListView, which CheckIncompleteInfo or CheckUnsavedChangesAndCreateGame sets first.
 */
using UnityEngine;
using System.Collections.Generic;
using SELDELOR.UI;
using SELDELOR.Utils;
using System.IO;
using SELDELOR.Localisation;
using UnityEngine.UI;
using System;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Chat;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ServerConfigList
{
	public class ServerConfigManager : SELDELOR.Utils.Singleton<ServerConfigManager>
	{
		public delegate void ServerConfigPresetHandler(ServerConfig presetServerConfig);
		public event ServerConfigPresetHandler ServerConfigPresetSelected;
		/// <summary>
		/// Each On* raiser in this block invokes its event only when something is subscribed, so a
		/// call with no listeners does nothing. This one checks the index only against
		/// numberOfPresets before it reads the preset array.
		/// </summary>
		public void OnServerConfigPresetSelected(int presetServerConfigIndex)
		{
			if (ServerConfigPresetSelected != null && presetServerConfigIndex < numberOfPresets)
			{
				ServerConfigPresetSelected(serverConfigPresets[presetServerConfigIndex]);
			}
		}

		public delegate void ServerConfigUserHandler(string userGeneratedJson, string configName);
		public event ServerConfigUserHandler ServerConfigUserGeneratedSelected;
		public void OnServerConfigUserGeneratedSelected(string userGeneratedJson, string configName)
		{
			if (ServerConfigUserGeneratedSelected != null)
			{
				ServerConfigUserGeneratedSelected(userGeneratedJson, configName);
			}
		}

		public delegate void ServerConfigWriteDataHandler(string configName, bool overwrite);
		public event ServerConfigWriteDataHandler ServerConfigWriteData;
		public void OnServerConfigWriteData(string configName, bool overwrite)
		{
			if (ServerConfigWriteData != null)
			{
				ServerConfigWriteData(configName, overwrite);
			}
		}

		public delegate void ServerConfigDeleteDataHandler(string configName);
		public event ServerConfigDeleteDataHandler ServerConfigDeleteData;
		public void OnServerConfigDeleteData(string configName)
		{
			if (ServerConfigDeleteData != null)
			{
				ServerConfigDeleteData(configName);
			}
		}

		public delegate void ServerConfigListViewHasChangesHandler();
		public event ServerConfigListViewHasChangesHandler ServerConfigListViewHasChanges;
		/// <summary>
		/// Raised when a new dropdown pick is waiting to be applied. OnServerConfigHasChanges then
		/// receives the unsaved-edits result and either opens the lose-data popup or applies the
		/// pick.
		/// </summary>
		public void OnServerConfigListViewHasChanges()
		{
			if (ServerConfigListViewHasChanges != null)
			{
				ServerConfigListViewHasChanges();
			}
		}

		public delegate void UpdateDropdownOptionsHandler(List<Dropdown.OptionData> options);
		public event UpdateDropdownOptionsHandler UpdateDropdownOptions;
		public void OnUpdateDropdownOptions(List<Dropdown.OptionData> options)
		{
			if (this.UpdateDropdownOptions != null)
			{
				this.UpdateDropdownOptions(options);
			}
		}

		public delegate void SetDropdownSelectedHandler(int index);
		public event SetDropdownSelectedHandler SetDropdownSelected;
		public void OnSetDropdownSelected(int index)
		{
			if (SetDropdownSelected != null)
			{
				SetDropdownSelected(index);
			}
		}

		/// <summary>
		/// The three optional callbacks belong to the popup's buttons in order. Passing none gives
		/// a popup with no actions, as the no-name and incomplete-info popups use.
		/// </summary>
		public delegate void SetupPopupHandler(UIPopupBox.PopupInfo popupInfo, UIPopupBox.PopupButtonDelegate buttonOneEvent = null, UIPopupBox.PopupButtonDelegate buttonTwoEvent = null, UIPopupBox.PopupButtonDelegate buttonThreeEvent = null);
		public event SetupPopupHandler SetupPopup;
		public void OnSetupPopup(UIPopupBox.PopupInfo popupInfo, UIPopupBox.PopupButtonDelegate buttonOneEvent = null, UIPopupBox.PopupButtonDelegate buttonTwoEvent = null, UIPopupBox.PopupButtonDelegate buttonThreeEvent = null)
		{
			if (SetupPopup != null)
			{
				SetupPopup(popupInfo, buttonOneEvent, buttonTwoEvent, buttonThreeEvent);
			}
		}

		public delegate void ClosePopupHandler();
		public event ClosePopupHandler ClosePopup;
		public void OnClosePopup()
		{
			if (ClosePopup != null)
			{
				ClosePopup();
			}
		}

		public delegate void ListViewCreatedHandler(ServerConfigListView listView);
		public event ListViewCreatedHandler ListViewCreated;
		public void OnListViewCreated(ServerConfigListView listView)
		{
			if (ListViewCreated != null)
			{
				ListViewCreated(listView);
			}
		}

		[SerializeField]
		[Tooltip("The extension name of the ServerConfig files.")]
		public string serverConfigExtension = ".json";

		[Tooltip("The file name of the default ServerConfig files.")]
		[SerializeField]
		public string defaultServerConfigFileName = "DedicatedServerConfig";

		[SerializeField]
		private PopupData namePopupData;
		[SerializeField]
		private PopupData overwritePopupData;
		[SerializeField]
		private PopupData cantSaveNoNamePopupData;
		[SerializeField]
		private PopupData deletePopupData;
		[SerializeField]
		private PopupData loseDataPopupData;

		[Tooltip("Popup information for a missing servername or password.")]
		[SerializeField]
		private PopupData incompleteInfoPopup;

		[Tooltip("Popup information for asking to save unsaved changes.")]
		[SerializeField]
		private PopupData unsavedChangesPopup;

		[Tooltip("Default port to use for server unless it is overridden.")]
		[SerializeField]
		private int defaultPortForServer = 7777;
		/// <summary>
		/// Stays -1 until a DefaultServerPortChanged event arrives. After that, any value of zero
		/// or more overrides defaultPortForServer in DefaultServerPort.
		/// </summary>
		private int userDefaultServerPort = -1;

		[SerializeField]
		private ServerConfig[] serverConfigPresets;
		/// <summary>
		/// Dropdown index whose data is currently applied. Only UpdateElementDataFromDropdownIndex
		/// sets it. It is used to ignore repeat picks, to revert the dropdown and to find the
		/// selected name.
		/// </summary>
		private int lastIndex;
		/// <summary>
		/// Dropdown index the user picked that is not applied yet, while the unsaved-edits check or
		/// the lose-data popup is pending.
		/// </summary>
		private int popupHoldIndex;
		/// <summary>
		/// User config file names with their extension, in dropdown order: entry i is dropdown
		/// index i + numberOfPresets. Only SendLatestUserGeneratedOptionsData rebuilds it.
		/// </summary>
		private List<string> userConfigFileNames = new List<string>();
		/// <summary>
		/// Name the overwrite or delete popup acts on when it is confirmed.
		/// </summary>
		private string popupHoldName = string.Empty;

		// current server config is the chosen server config in the ui
		private ServerConfig currentServerConfig;
		/// <summary>
		/// True while currentServerConfig is a copy this manager created. Only then is that object
		/// destroyed, either when it is replaced through the property or when the manager is
		/// destroyed.
		/// </summary>
		private bool createdNewServerConfig = false;
		/// <summary>
		/// Set by CheckIncompleteInfo and CheckUnsavedChangesAndCreateGame. StartServer does
		/// nothing while it is null.
		/// </summary>
		private ServerConfigListView currentListView;
		/// <summary>
		/// Set when the user chooses to save before starting. The next successful name-popup or
		/// overwrite confirm clears it and starts the server.
		/// </summary>
		private bool startServerAfterConfigSave = false;

		public int DefaultPortForServer
		{
			get { return defaultPortForServer; }
		}

		public int DefaultServerPort
		{
			get 
			{
				// Example: after the event sends 8000, this returns 8000. Before any event it
				// returns the serialized default, 7777 unless it was changed in the inspector.
				if(userDefaultServerPort >= 0)
				{
					// user has selected a port, use it
					return userDefaultServerPort;
				}
				return defaultPortForServer;
			}
		}

		public int numberOfPresets
		{
			get { return serverConfigPresets != null ? serverConfigPresets.Length : 0; }
		}

		public ServerConfig DefaultConfig
		{
			get
			{
				// The first preset doubles as the default config. The result is null when no
				// presets are assigned.
				if(serverConfigPresets != null && serverConfigPresets.Length > 0)
				{
					return serverConfigPresets[0];
				}
				return null;
			}
		}

		public ServerConfig CurrentServerConfig
		{
			get { return currentServerConfig; }
			set
			{
				// Only a copy made by this manager is destroyed. A value assigned here is not
				// treated as owned, because the flag is cleared.
				if(currentServerConfig != null && createdNewServerConfig)
				{
					Destroy(currentServerConfig);
					createdNewServerConfig = false;
				}
				currentServerConfig = value;
			}
		}

		public static bool debug = false;

		protected void Awake()
		{
			// keep this object around forever so it can be referenced later
			// for circular references between prefab -> notifying -> manager -> linking to prefab
			DontDestroyOnLoad(this);
			this.ListViewCreated += OnListViewCreatedHandler;

			// listen for the event to change the default server port
			EventHandler.RegisterEvent<int>(Events.GetEventIDString(EventID.DefaultServerPortChanged), OnDefaultServerPortChanged);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Frees the owned copy made by SetupCurrentServerConfigFromJson.
			if(createdNewServerConfig)
			{
				Destroy(currentServerConfig);
			}

			this.ListViewCreated -= OnListViewCreatedHandler;
		}

		public void SetupCurrentServerConfigFromJson(string jsonString)
		{
			// An empty string leaves currentServerConfig unchanged and raises no sync event.
			if(jsonString == string.Empty)
			{
                Debug.LogWarning("Attempting to setup current server config from JSON with an empty string.");
			}
			else
			{
				// The copy is made once, and later calls overwrite that same object in place.
				if (createdNewServerConfig == false)
				{
					// Create a copy of the default config for changing values
					if (Singleton<ServerConfigManager>.Instance.DefaultConfig != null)
					{
						currentServerConfig = Instantiate(Singleton<ServerConfigManager>.Instance.DefaultConfig);
					}
					else
					{
						currentServerConfig = ScriptableObject.CreateInstance<ServerConfig>();
					}

					createdNewServerConfig = true;
				}

				// FromJsonOverwrite replaces only the fields present in the JSON. Missing fields
				// keep the values copied from the default preset, or the type's defaults when
				// there is no preset.
				JsonUtility.FromJsonOverwrite(jsonString, currentServerConfig);
				// Listeners are notified after the overwrite, so they read the new values.
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ServerConfigSynced));
			}
		}

		/// <summary>
		/// Returns the file text, or an empty string on any read failure.
		/// GetJsonFromUserServerConfig passes that result straight back to its caller.
		/// </summary>
		private string LoadFile(string filePlusPath)
		{
			string fileString = string.Empty;
			try
			{
				fileString = File.ReadAllText(@filePlusPath);
			}
			catch (FileNotFoundException)
			{
				Debug.LogError("ServerConfigManager - File not found for selected dropdown element! Refreshing List!");
				// A vanished file means the cached name list is stale, so the user entries are
				// rebuilt from disk and sent to the dropdown.
				SendLatestUserGeneratedOptionsData();
			}
			catch (System.Exception e)
			{
				Debug.LogErrorFormat("ServerConfigManager - Exception {0} has arisen while trying to load a ServerConfig file.\npath: {1}",
					e.GetType().ToString(), filePlusPath);
			}

			return fileString;
		}

		public void SetupDedicatedServerConfigFromJson(string serverConfigFilename = "")
		{
		}

		// Dropdown function
		public void DropdownSelected(int dropdownIndex, bool force = false)
		{
			if (force == false)
			{
				if (dropdownIndex == lastIndex)
				{
					return;
				}
				popupHoldIndex = dropdownIndex;
				OnServerConfigListViewHasChanges();
			}
			else
			{
				UpdateElementDataFromDropdownIndex(dropdownIndex);
			}
		}

		/// <summary>
		/// Edits lead to the lose-data popup, whose confirm or reject decides the held pick. With
		/// no edits, the held pick is applied straight away.
		/// </summary>
		public void OnServerConfigHasChanges(bool changes)
		{
			if(changes)
			{
				SetupLoseDataPopup();
			}
			else
			{
				UpdateElementDataFromDropdownIndex(popupHoldIndex);
			}
		}

		private void UpdateElementDataFromDropdownIndex(int dropdownIndex)
		{
			if (debug) DebugLog.Log(this, string.Format("UpdateElementDataFromDropdownIndex - Dropdown Index: {0}", dropdownIndex));
			
			// lastIndex is updated before any data is raised, even when the index falls in neither
			// range.
			lastIndex = dropdownIndex;

			// Presets use indexes 0 to numberOfPresets-1, and user files follow. Example with 3
			// presets and 2 files: index 1 raises preset 1, index 4 loads userConfigFileNames[1],
			// and index 5 matches neither range and raises nothing.
			if (numberOfPresets > 0 && dropdownIndex < numberOfPresets)
			{
				OnServerConfigPresetSelected(dropdownIndex);
			}
			else if (userConfigFileNames.Count > 0 && (dropdownIndex - numberOfPresets) < userConfigFileNames.Count)
			{
				string configJson = GetJsonFromUserServerConfig(dropdownIndex);
				string configName = Path.GetFileNameWithoutExtension(userConfigFileNames[dropdownIndex - serverConfigPresets.Length]);
				OnServerConfigUserGeneratedSelected(configJson, configName);
			}
		}

		public string GetJsonFromUserServerConfig(int dropdownIndex)
		{
			// Converts a dropdown index to a user-file index. An out-of-range result is logged as
			// the converted value and returns an empty string.
			int configUserGenIndex = (dropdownIndex - serverConfigPresets.Length);

			if (configUserGenIndex < 0 || configUserGenIndex >= userConfigFileNames.Count)
			{
				Debug.LogErrorFormat("ServerConfigManager - dropdown index '{0}' could not be used to get a user-generated ServerConfig.",
					configUserGenIndex);
				return string.Empty;
			}

			string filePlusPath = @ServerConfigUserPath + userConfigFileNames[configUserGenIndex];
			return LoadFile(filePlusPath);
		}

		/// <summary>
		/// When presets are requested, they are sent before the user-file list, in the same order
		/// as the dropdown index space.
		/// </summary>
		public void DropdownRequestsOptionsData(bool requirePresets)
		{
			if (requirePresets)
			{
				OnUpdateDropdownOptions(GetPresetOptionData());
			}

			SendLatestUserGeneratedOptionsData();
		}

		private List<Dropdown.OptionData> GetPresetOptionData()
		{
			List<Dropdown.OptionData> presetData = new List<Dropdown.OptionData>();
			if (serverConfigPresets != null && serverConfigPresets.Length != 0)
			{
				foreach(ServerConfig scPreset in serverConfigPresets)
				{
					// The asset name is looked up in the Server localisation table and shown with
					// a "* " prefix. That is why the display text differs from the raw name
					// GetSelectedPresetName returns.
					string presetName = LocalisationManager.GetLocalisedString(scPreset.name, "Server");
					presetName = AppendPresetToken(presetName);
					presetData.Add(new Dropdown.OptionData(presetName));
				}
			}

			return presetData;
		}

		private void SendLatestUserGeneratedOptionsData()
		{
			// If the folder is missing, info stays null. The cached names and the dropdown are
			// then left as they were, and no event is raised.
			FileInfo[] info = null;
			try
			{
				DirectoryInfo dir = new DirectoryInfo(@ServerConfigUserPath);
				info = dir.GetFiles();
			}
			catch (DirectoryNotFoundException)
			{
				Debug.LogWarningFormat("ServerConfigPresetsDropdown - no Directory found at '{0}'.", ServerConfigUserPath);
			}

			if (info != null)
			{
				userConfigFileNames.Clear();
				List<Dropdown.OptionData> userConfigsGenerated = new List<Dropdown.OptionData>();
				foreach (FileInfo f in info)
				{
					// Only files whose extension equals serverConfigExtension exactly are listed,
					// and the dropdown shows them without the extension.
					if (f.Extension == serverConfigExtension)
					{
						userConfigFileNames.Add(f.Name);
						userConfigsGenerated.Add(new Dropdown.OptionData(Path.GetFileNameWithoutExtension(f.Name)));
					}
				}

				OnUpdateDropdownOptions(userConfigsGenerated);
			}
		}

		// popup events handling
		private void OnNamePopupConfrim(object output)
		{
			string outputStr = Convert.ToString(output);

			// An empty name shows the can't-save popup and returns, leaving
			// startServerAfterConfigSave as it was.
			if (string.IsNullOrEmpty(outputStr))
			{
				SetupCantSaveNoNamePopup();
				return;
			}

			// Check if config with the same name already exists
			foreach (string s in userConfigFileNames)
			{
				// A name equal to an existing file, compared without the extension, goes to the
				// overwrite popup instead of being written as a new file.
				if (Path.GetFileNameWithoutExtension(s) == outputStr)
				{
					SetupOverwritePopup(outputStr);
					return;
				}
			}

			// Writes a new file, then rescans the folder so the file appears in the dropdown.
			OnServerConfigWriteData(outputStr, false);
			SendLatestUserGeneratedOptionsData();
			OnClosePopup();

			if(startServerAfterConfigSave)
			{
				startServerAfterConfigSave = false;
				StartServer();
			}
		}

		private void OnOverwritePopupConfirm(object output)
		{
			// Acts on the name stored when the overwrite popup was set up.
			OnServerConfigWriteData(popupHoldName, true);
			OnClosePopup();

			if (startServerAfterConfigSave)
			{
				startServerAfterConfigSave = false;
				StartServer();
			}
		}

		private void OnDeletePopupConfirm(object output)
		{
			OnServerConfigDeleteData(popupHoldName);
			SendLatestUserGeneratedOptionsData();
			// Moves the selection back one entry after the file is removed. For example, deleting
			// the entry at index 4 selects index 3.
			OnSetDropdownSelected(lastIndex - 1);
			OnClosePopup();
		}

		private void OnLoseDataPopupConfirm(object output)
		{
			UpdateElementDataFromDropdownIndex(popupHoldIndex);
			OnClosePopup();
		}

		public void OnLoseDataPopupReject(object output)
		{
			// Reverts the dropdown to the entry that is still applied, and the held pick is
			// discarded.
			OnSetDropdownSelected(lastIndex);
			OnClosePopup();
		}

		private void OnSaveUnsavedChangesPopupConfirm(object output)
		{
			// Replaces the unsaved-changes popup with the name popup, filled with the selected
			// name. The flag makes a successful save go on to start the server.
			OnClosePopup();
			SetupNamePopup(GetSelectedPresetName());
			startServerAfterConfigSave = true;
		}

		public void OnSaveUnsavedChangesPopupReject(object output)
		{
			// Starts with the list view's current values and writes no file.
			StartServer();
			OnClosePopup();
		}

		public void StartServer()
		{
			if(debug) DebugLog.Log(this, "StartServer");

			// before starting the app, we need to copy the selected UI from the ListView data into the ServerConfigManager.serverConfig
			if (currentListView != null)
			{
				// save last used server config
				string presetName = GetSelectedPresetName();
				// An empty name, from a lastIndex in neither range, is not stored.
				if(string.IsNullOrEmpty(presetName) == false)
				{
					UserPrefs.SetLastUsedServerConfig(presetName);
				}

				// copy data from list view to server config
				currentListView.ManagerHoldServerData();

				// start up server based on config server type
				ServerConfig.ServerType configServerType = (ServerConfig.ServerType)currentListView.data.serverType;
				// Only the LAN and Listen config types map to a start type. Any other value stays
				// None and is logged instead of started.
				ProjectX.ServerType startType = ServerType.None;
				if (configServerType == ServerConfig.ServerType.LAN)
				{
					startType = ServerType.Lan;
				}
				else if (configServerType == ServerConfig.ServerType.Listen)
				{
					startType = ServerType.Listen;
				}
				// only load the game scene if the server type is valid
				if (startType != ServerType.None)
				{
					EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StartServer), startType);
				}
				else
				{
					Debug.LogErrorFormat(this.gameObject, "ServerConfigManager::StartServer - Server Type Invalid - Config Server Type: {0}", configServerType.ToString());
				}
			}
		}

		
		/// <summary>
		/// Opens the overwrite confirmation for the selected entry's name, so confirming writes to
		/// that name with overwrite set.
		/// </summary>
		public void SavePresetButton()
		{
			SetupOverwritePopup(GetSelectedPresetName());
		}

		public void SaveAsPresetButton()
		{
			SetupNamePopup(GetSelectedPresetName());
		}

		public void DeletePresetButton()
		{
			// Only user files can be deleted. A preset gives a negative file index and is refused
			// here.
			int lastFileIndex = (lastIndex - numberOfPresets);

			if (lastFileIndex < 0 || lastFileIndex >= userConfigFileNames.Count)
			{
				Debug.LogError("ServerConfigManager - a UserConfigFile is not selected; should not be able to press this button.");
				return;
			}

			string fileName = Path.GetFileNameWithoutExtension(userConfigFileNames[lastFileIndex]);
			SetupDeletePopup(fileName);
		}

		/// <summary>
		/// A preset gives its asset name, without localisation or the "* " prefix, and a user file
		/// gives its name without the extension. An index in neither range logs an error and
		/// returns an empty string.
		/// </summary>
		private string GetSelectedPresetName()
		{
			if(lastIndex >= 0 && lastIndex < numberOfPresets)
			{
				return serverConfigPresets[lastIndex].name;
			}
			else
			{
				int lastFileIndex = (lastIndex - numberOfPresets);
				if(lastFileIndex >= 0 && lastFileIndex < userConfigFileNames.Count)
				{
					return Path.GetFileNameWithoutExtension(userConfigFileNames[lastFileIndex]);
				}
			}

			Debug.LogErrorFormat("ServerConfigManager - Could not get the preset name from lastIndex ({0}).", lastIndex);
			return string.Empty;
		}

		private void SetupNamePopup(string fileName)
		{
			if(namePopupData != null)
			{
				UIPopupBox.PopupInfo popInfo = namePopupData.info;
				// The name goes into the popup's body text.
				popInfo.bodyText = fileName;
				OnSetupPopup(popInfo, OnNamePopupConfrim);
			}
		}

		// data checking code
		private void SetupOverwritePopup(string fileName)
		{
			if (overwritePopupData != null)
			{
				UIPopupBox.PopupInfo popInfo = overwritePopupData.info;
				popInfo.bodyTextFormats = new string[1] { fileName };
				OnSetupPopup(popInfo, OnOverwritePopupConfirm);
				// Stored for OnOverwritePopupConfirm. When overwritePopupData is unset, no popup
				// appears and the name is not stored.
				popupHoldName = fileName;
			}
		}

		private void SetupDeletePopup(string fileName)
		{
			if(deletePopupData != null)
			{
				UIPopupBox.PopupInfo popInfo = deletePopupData.info;
				popInfo.bodyTextFormats = new string[1] { fileName };
				OnSetupPopup(popInfo, OnDeletePopupConfirm);
				popupHoldName = fileName;
			}
		}

		private void SetupLoseDataPopup()
		{
			if(loseDataPopupData != null)
			{
				UIPopupBox.PopupInfo popInfo = loseDataPopupData.info;
				// Confirm applies the held pick, and reject reverts the dropdown.
				OnSetupPopup(popInfo, OnLoseDataPopupConfirm, OnLoseDataPopupReject);
			}
		}

		private void SetupCantSaveNoNamePopup()
		{
			if (cantSaveNoNamePopupData != null)
			{
				UIPopupBox.PopupInfo popInfo = cantSaveNoNamePopupData.info;
				OnSetupPopup(popInfo);
			}
		}

		public void SetupIncompleteInfoPopup()
		{
			if (incompleteInfoPopup != null)
			{
				UIPopupBox.PopupInfo popInfo = incompleteInfoPopup.info;
				OnSetupPopup(popInfo);
			}
		}

		private void SetupUnsavedChangesPopup()
		{
			if (debug) DebugLog.Log(this, "SetupUnsavedChangesPopup");

			if (unsavedChangesPopup != null)
			{
				UIPopupBox.PopupInfo popInfo = unsavedChangesPopup.info;
				// Reject is passed as the first button callback and confirm as the second.
				OnSetupPopup(popInfo, OnSaveUnsavedChangesPopupReject, OnSaveUnsavedChangesPopupConfirm);
			}
		}

		public bool CheckIncompleteInfo(ServerConfigListView listView)
		{
			currentListView = listView;
			bool incompleteData = false;

			if (currentListView != null)
			{
				// that servername and password are not empty
				string serverName = currentListView.GetStringElementValue("serverName");
				string password = currentListView.GetStringElementValue("password");
				ServerConfig.ServerType serverType = (ServerConfig.ServerType)currentListView.GetIntElementValue("serverType");

				// A server name is always required, and a password is required unless the type is
				// LAN. Example: LAN with an empty password is complete, but Listen with an empty
				// password is not.
				if(string.IsNullOrEmpty(serverName) || serverName.Length == 0 || ((string.IsNullOrEmpty(password) || password.Length == 0) && serverType != ServerConfig.ServerType.LAN))
				{
					incompleteData = true;
				}
			}
			else
			{
				// A null list view is logged and reported as complete, so the method returns
				// false.
				Debug.LogError("currentListView is NULL");
			}

			if (incompleteData)
			{
				if(debug) DebugLog.Log(this, "CheckIncompleteInfo - Info Is Incomplete!");
				SetupIncompleteInfoPopup();
			}

			return incompleteData;
		}

		public bool CheckUnsavedChangesAndCreateGame(ServerConfigListView listView)
		{
			if(debug) DebugLog.Log(this, "CheckUnsavedChangesAndCreateGame");

			currentListView = listView;
			// CompareDataToUIElements returning true is treated as unsaved edits, so the popup is
			// shown and true is returned. Otherwise the server starts and false is returned.
			if (listView != null && listView.CompareDataToUIElements())
			{
				if(debug) DebugLog.Log(this, "CheckUnsavedChangesAndCreateGame - Unsaved changes, creating popup ...");
				SetupUnsavedChangesPopup();
				return true;
			}
			else
			{
				if(debug) DebugLog.Log(this, "CheckUnsavedChangesAndCreateGame - No unsaved changes, starting server ...");
				StartServer();
				return false;
			}
		}
		
		string AppendPresetToken(string presetName)
		{
			return "* " + presetName;
		}

		/// <summary>
		/// Returns a path relative to Application.dataPath: "/../" by default, or
		/// "/../&lt;serverid&gt;/" when a serverid command-line value is given, in which case that
		/// folder is created if it is absent. Example: serverid 2 gives "/../2/".
		/// </summary>
		public static string GetServerDirectory()
		{
			string insertPath = "/../";
			
			string serverIdParamValue = Singleton<SELDELOR.Utils.CommandLine>.Instance.GetParamValue("serverid");
			if (string.IsNullOrEmpty(serverIdParamValue) == false)
			{
				insertPath += serverIdParamValue + "/";

				// check for existence of serverid directory, if nonexistent, create it
				string finalPath = string.Format("{0}{1}", Application.dataPath, insertPath);
				if (Directory.Exists(finalPath) == false)
				{
					Directory.CreateDirectory(finalPath);
				}
			}

			return insertPath;
		}

		public static string ServerConfigUserPath
		{
			get
			{
				// User configs are listed from and loaded from this folder under the persistent
				// data path.
				return Application.persistentDataPath + "/ServerConfigs/";
			}
		}

		private void OnListViewCreatedHandler(ServerConfigListView listView)
		{
			if(debug) DebugLog.Log(this, string.Format("OnListViewCreatedHandler: {0}", listView.name));
		}

		/// <summary>
		/// Searches only user files, matching the stored name plus serverConfigExtension, and
		/// relies on userConfigFileNames already being filled. It returns -1 when no name is stored
		/// or when the name belongs to a preset with no file of the same name. Example: with 3
		/// presets and a match at userConfigFileNames[1], it returns 4.
		/// </summary>
		public int GetDropdownIndexForLastUsedServerConfig()
		{
			int dropdownIndex = -1;

			string lastUsedServerConfig = UserPrefs.GetLastUsedServerConfig();
			if(string.IsNullOrEmpty(lastUsedServerConfig) == false)
			{
				if(debug) DebugLog.Log(this, string.Format("GetDropdownIndexForLastUsedServerConfig - Last Used Server Config: {0}", lastUsedServerConfig));
				
				for(int i = 0; i < userConfigFileNames.Count; i++)
				{
					string configFilename = userConfigFileNames[i];
					if(configFilename == lastUsedServerConfig + serverConfigExtension)
					{
						// found the user config filename, calculate dropdown index
						dropdownIndex = i + numberOfPresets;
						if(debug) DebugLog.Log(this, string.Format("GetDropdownIndexForLastUsedServerConfig - Found User Config for Last Used Server Config, Dropdown Index: {0}", dropdownIndex));
						break;
					}
				}
			}
			else
			{
				if(debug) DebugLog.Log(this, "GetDropdownIndexForLastUsedServerConfig - No Last Used Server Config");
			}

			return dropdownIndex;
		}

		/// <summary>
		/// A negative port is stored as given, but DefaultServerPort then falls back to
		/// defaultPortForServer.
		/// </summary>
		private void OnDefaultServerPortChanged(int port)
		{
			if(debug) DebugLog.Log(this, string.Format("OnDefaultServerPortChanged - Port: {0}", port));

			// save changed default port
			userDefaultServerPort = port;

			// set value on config too
			if(DefaultConfig != null)
			{
				// Writes straight into the first preset object, so later reads of that preset see
				// the new port.
				DefaultConfig.serverPort = userDefaultServerPort;
			}
		}
	}
}

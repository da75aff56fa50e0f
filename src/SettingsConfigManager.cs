/*
 * Holds the active graphics, audio, input and language settings and pushes them to the engine. On
 * Start, UpdateSettings copies defaultSettingsConfig into settingsConfig, lets UserPrefs load
 * saved values into it, applies the result and saves it back. ApplySettings writes the screen
 * mode, QualitySettings, the advanced post-processing profile and sound-engine RTPC values, and
 * raises events for quality, input and server-port changes. The object survives scene loads and
 * cleans the asset cache when started with a clear_cache argument. In debug builds it also
 * registers a console command that clears saved settings.
 */
using UnityEngine;
using System.Collections.Generic;
using SELDELOR.Utils;
using ProjectX;
using Opsive.ThirdPersonController;

/// @file SettingsConfigManager.cs
/// @brief Manages all settings configurations including loading, saving, and runtime setting adjustments.

public class SettingsConfigManager : Singleton<SettingsConfigManager> {

	#region Member Variables

	/// <summary>
	/// The working config that UpdateSettings rebuilds from the defaults plus saved data; other
	/// code reads it through the SettingsConfig property.
	/// </summary>
	[Header("Config Data")]
	[Tooltip("Settings Config.")]
	[SerializeField] private SettingsConfig settingsConfig;

	/// <summary>
	/// Source of the copy in UpdateSettings, and the config that ApplyDefaultSettings applies and
	/// saves.
	/// </summary>
	[SerializeField]
	[Tooltip("Default Settings Config.")]
	private SettingsConfig defaultSettingsConfig;

	/// <summary>
	/// Presets returned by GetConfigForQualitySetting for indexes 0, 1 and 2.
	/// </summary>
	[Tooltip("Settings Config For Low Quality Setting.")]
	[SerializeField]
	private SettingsConfig lowQualityConfig;

	[Tooltip("Settings Config For Medium Quality Setting.")]
	[SerializeField]
	private SettingsConfig medQualityConfig;

	[Tooltip("Settings Config For High Quality Setting.")]
	[SerializeField]
	private SettingsConfig highQualityConfig;

	/// <summary>
	/// Only advancedPostProcessingProfile is changed here, by the Change methods; the other
	/// profiles are only exposed through accessors.
	/// </summary>
	[Header("Post Processing Profiles")]
	[SerializeField]
	[Tooltip("Post Processing Profile For Low Quality Setting.")]
	private UnityEngine.PostProcessing.PostProcessingProfile lowPostProcessingProfile;

	[SerializeField]
	[Tooltip("Post Processing Profile For Medium Quality Setting.")]
	private UnityEngine.PostProcessing.PostProcessingProfile mediumPostProcessingProfile;

	[SerializeField]
	[Tooltip("Post Processing Profile For High Quality Setting.")]
	private UnityEngine.PostProcessing.PostProcessingProfile highPostProcessingProfile;

	[SerializeField]
	[Tooltip("Post Processing Profile For Advanced Quality Setting.")]
	private UnityEngine.PostProcessing.PostProcessingProfile advancedPostProcessingProfile;

	/// <summary>
	/// Combined with defaultResolutionWidth and defaultResolutionHeight in GetDefaultResolution to
	/// find the default screen mode.
	/// </summary>
	[Tooltip("Default Aspect Ratio.")]
	[SerializeField] 
	private SettingsConfig.AspectRatio defaultAspectRatio;

	/// <summary>
	/// Static, so one registration is shared. It stays null outside debug builds, which
	/// UnregisterConCommands checks before unregistering.
	/// </summary>
	private static CCommand clear_settingsconfigdata;

	#endregion

	#region Member Accessors

	// SettingsConfig
	public SettingsConfig SettingsConfig
	{
		get{ return settingsConfig; }
	}

	// DefaultSettingsConfig
	public SettingsConfig DefaultSettingsConfig
	{
		get{ return defaultSettingsConfig; }
	}

	// LowQualityConfig
	public SettingsConfig LowQualityConfig
	{
		get{ return lowQualityConfig; }
	}

	public SettingsConfig MedQualityConfig
	{
		get{ return medQualityConfig; }	
	}

	public SettingsConfig HighQualityConfig
	{
		get{ return highQualityConfig; }
	}

	// LowPostProcessingProfile
	public UnityEngine.PostProcessing.PostProcessingProfile LowPostProcessingProfile
	{
		get{ return lowPostProcessingProfile; }
	}

	public UnityEngine.PostProcessing.PostProcessingProfile MediumPostProcessingProfile
	{
		get{ return mediumPostProcessingProfile; }
	}

	public UnityEngine.PostProcessing.PostProcessingProfile HighPostProcessingProfile
	{
		get{ return highPostProcessingProfile; }
	}

	public UnityEngine.PostProcessing.PostProcessingProfile AdvancedPostProcessingProfile
	{
		get{ return advancedPostProcessingProfile; }
	}

	// DefaultResolutionWidth
	public int DefaultResolutionWidth
	{
		get{ return defaultResolutionWidth; }
	}

	// DefaultResolutionHeight
	public int DefaultResolutionHeight
	{
		get{ return defaultResolutionHeight; }
	}

	// DefaultAspectRatio
	public SettingsConfig.AspectRatio DefaultAspectRatio
	{
		get{ return defaultAspectRatio; }
	}

	// DefaultFullscreen
	public bool DefaultFullscreen
	{
		get{ return defaultFullscreen; }
	}

	/// <summary>
	/// The volumes start at 100 and change only through their Set methods; SetGameEntryVolume reads
	/// the cached sfx value.
	/// </summary>
	private float currentSfxVolume = 100.0f;
	public float CurrentSfxVolume
	{
		get{ return currentSfxVolume; }
	}
	private float currentMusicVolume = 100.0f;
	public float CurrentMusicVolume
	{
		get{ return currentMusicVolume; }
	}
	private float currentVoiceVolume = 100.0f;
	public float CurrentVoiceVolume
	{
		get{ return currentVoiceVolume; }
	}

	#endregion
	
	#region Lifecycle

	/// @brief Keep alive across scenes and check command line arguments
	private void Awake()
	{
		DontDestroyOnLoad (this);

		// Runs in Awake, so a clear_cache request is handled before Start applies any settings.
		CheckCommandLineArguments ();
	}

	/// @brief Apply settings and register console commands
	private void Start() 
	{
		// Settings are applied before the console command is registered. Because this runs in
		// Start, objects that set themselves up in Awake already exist when ApplySettings raises
		// its events.
		UpdateSettings ();

		InitialiseConCommands();
	}

	protected override void OnDestroy() 
	{
		// The base singleton teardown runs first, then the debug console command is removed.
		base.OnDestroy ();

		UnregisterConCommands();
	}

	private void InitialiseConCommands()
	{
		// The console command is created and hooked only in debug builds.
		if (Debug.isDebugBuild) {

			clear_settingsconfigdata = 
				new CCommand (	"clear_settingsconfigdata", //command
					"Clears the SettingsConfig data from the registry.", //help text
					"clear_settingsconfigdata",
					CCommandFlags.None); //flag

			//add execution handler
			clear_settingsconfigdata.CommandExecuted += new CommandExecuted (CCClearSettingsConfigData);
		}
	}

	private void UnregisterConCommands()
	{
		if (Debug.isDebugBuild == true && clear_settingsconfigdata != null) {

			// Unregister Command
			clear_settingsconfigdata.Unregister ();
		}	
	}
		
	/// <summary>
	/// Console handler that wipes the saved settings through UserPrefs and reports it. This method
	/// neither changes settingsConfig nor reapplies anything.
	/// </summary>
	private bool CCClearSettingsConfigData(string[] args)
	{
		if (debug) {
			DebugLog.Log (this, "CCClearSettingsConfigData");
		}

		UserPrefs.ClearSettingsConfigData ();

		UConsole.Log(string.Format("SettingsConfigData has been cleared!"));

		return true;
	}

	#endregion
	
	#region Internal Functions

	/// @brief Update Settings
	public void UpdateSettings()
	{
		if (debug) {
			DebugLog.Log (this, "UpdateSettings");
		}

		// Copy
		SettingsConfig.Copy(defaultSettingsConfig, ref settingsConfig);

		// True when no locally saved settings were found. The flag then makes ApplySettings use
		// the default resolution, and SaveSettings stores the result marked as default.
		bool bDefaultSettings = LoadSettings(ref settingsConfig);
		ApplySettings(settingsConfig, bDefaultSettings);
		SaveSettings(settingsConfig, bDefaultSettings);
	}

	/// @brief Change Ant Aliasing
	/// @param enabled Enable Anti Aliasing?
	public void ChangeAntiAliasing(bool enabled)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("ChangeAntiAliasing: {0}", enabled));
		}

		// Each Change method toggles one effect on the advanced profile only. ApplySettings maps
		// each stored int to a flag, with 0 as off and any other value as on.
		advancedPostProcessingProfile.antialiasing.enabled = enabled;
	}

	/// @brief Change Ambient Occlusion
	/// @param enabled Enable Ambient Occlusion?
	public void ChangeAmbientOcclusion(bool enabled)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("ChangeAmbientOcclusion: {0}", enabled));
		}

		advancedPostProcessingProfile.ambientOcclusion.enabled = enabled;
	}

	/// @brief Change Depth of Field
	/// @param enabled Enable Depth of Field?
	public void ChangeDepthOfField(bool enabled)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("ChangeDepthOfField: {0}", enabled));
		}

		advancedPostProcessingProfile.depthOfField.enabled = enabled;
	}

	/// @brief Change Eye Adaption
	/// @param enabled Enable Eye Adaption?
	public void ChangeEyeAdaption(bool enabled)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("ChangeEyeAdaption: {0}", enabled));
		}

		advancedPostProcessingProfile.eyeAdaptation.enabled = enabled;
	}

	/// @brief Change Bloom
	/// @param enabled Enable Bloom?
	public void ChangeBloom(bool enabled)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("ChangeBloom: {0}", enabled));
		}

		advancedPostProcessingProfile.bloom.enabled = enabled;
	}

	/// @brief Change Vignette
	/// @param enabled Enable Vignette?
	public void ChangeVignette(bool enabled)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("ChangeVignette: {0}", enabled));
		}

		advancedPostProcessingProfile.vignette.enabled = enabled;
	}

	public void OnQualityLevelChanged()
	{
		if (debug) {
			DebugLog.Log (this, "OnQualityLevelChanged");
		}
		
		// The event carries no payload; ApplySettings raises it once, after all graphics values
		// are written.
		EventHandler.ExecuteEvent (ProjectX.EventSystem.Events.GetEventIDString (
			ProjectX.EventSystem.EventID.QualityLevelChanged));
	}
	
	/// @brief Set Mouse Sensitivity
	/// @param mouseSensitivity New Mouse Sensitivity
	public void SetMouseSensitivity(float mouseSensitivity)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetMouseSensitivity: {0}", mouseSensitivity));
		}

		// Input values are only forwarded as events; this class keeps no copy of them.
		EventHandler.ExecuteEvent<float> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.MouseSensitivityChanged), 
											mouseSensitivity);
	}

	/// @brief Set Mouse Invert
	/// @param mouseInvert New value for mouse invert
	public void SetMouseInvert(bool mouseInvert)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetMouseInvert: {0}", mouseInvert));
		}

		EventHandler.ExecuteEvent<bool> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.MouseInvertChanged), 
										mouseInvert);
	}

	/// @brief Set Controller Sensitivity
	/// @param controllerSensitivity New Controller Sensitivity
	public void SetControllerSensitivity(float controllerSensitivity)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetControllerSensitivity: {0}", controllerSensitivity));
		}

		EventHandler.ExecuteEvent<float> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.ControllerSensitivityChanged), 
											controllerSensitivity);
	}		

	/// @brief Set Controller Invert
	/// @param controllerInvert New Value for Controller Invert
	public void SetControllerInvert(bool controllerInvert)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetControllerInvert: {0}", controllerInvert));
		}

		EventHandler.ExecuteEvent<bool> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.ControllerInvertChanged), 
										controllerInvert);
	}	

	public void SetUseController(bool useController)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetUseController: {0}", useController));
		}

		EventHandler.ExecuteEvent<bool> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.UseControllerChanged), 
			useController);
	}


	/// @brief Set Main Volume
	/// @param volume New Main Volume
	public void SetMainVolume(float volume)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetMainVolume: {0}", volume));
		}
		
		// The main volume goes to the sound engine but is not cached, unlike the sfx, music and
		// voice volumes.
		AkSoundEngine.SetRTPCValue ("MainVolume", volume);
	}

	/// @brief Set Sfx Volume
	/// @param volume New Sfx Volume
	public void SetSfxVolume(float volume)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetSfxVolume: {0}", volume));
		}

		// Cached before the RTPC call so that SetGameEntryVolume can reuse it.
		currentSfxVolume = volume;
		AkSoundEngine.SetRTPCValue ("SfxVolume", volume);
	}

	/// @brief Set Music Volume
	/// @param volume New Music Volume
	public void SetMusicVolume(float volume)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetMusicVolume: {0}", volume));
		}

		currentMusicVolume = volume;
		AkSoundEngine.SetRTPCValue ("MusicVolume", volume);
	}

	/// @brief Set Voice Volume
	/// @param volume New Voice Volume
	public void SetVoiceVolume(float volume)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetVoiceVolume: {0}", volume));
		}
		
		currentVoiceVolume = volume;
		AkSoundEngine.SetRTPCValue ("VoiceVolume", volume);
	}

	/// @brief Set Game Entry Volume
	/// @param inGame Are we in game?
	public void SetGameEntryVolume(bool inGame)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetGameEntryVolume: {0}", inGame));
		}

		// In game, the entry volume follows the last sfx volume set, which is 100 before any call;
		// otherwise it is set to 0.
		if(inGame)
			AkSoundEngine.SetRTPCValue("GameEntryVolume", currentSfxVolume);
		else
			AkSoundEngine.SetRTPCValue("GameEntryVolume", 0.0f);
	}

	public void DisableHints(bool disable)
	{
		if(debug)
		{
			DebugLog.Log(this, string.Format("DisableHints: {0}", disable));
		}

		// The flag is stored before the event is raised, and the event itself carries no value.
		UserPrefs.SetHintsDisabled (disable);

		EventHandler.ExecuteEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.SettingsHintsDisabled));
	}

	public void SetDefaultServerPort(int port)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetDefaultServerPort: {0}", port));
		}

		// The port is only forwarded as an event; nothing here stores it.
		EventHandler.ExecuteEvent<int> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.DefaultServerPortChanged), 
										port);
	}

	public void SetLanguageType(int langType)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("SetLanguageType: {0}", langType));
		}

		// langType indexes the list returned by GetAllLanguages(true). An empty list, or an index
		// at or past its count, leaves the language unchanged; with 3 languages, index 3 does
		// nothing.
		List<string> languages = I2.Loc.LocalizationManager.GetAllLanguages (true);

		if (languages.Count > 0) {

			if (langType < languages.Count) {

				I2.Loc.LocalizationManager.CurrentLanguage = languages [langType];

				if (debug) {
					DebugLog.Log (this, string.Format ("SetLanguageType - Current Language: {0}",
						I2.Loc.LocalizationManager.CurrentLanguage));
				}
			}
		}
	}

	/// @brief Load Settings
	/// @param configData Config Data to load
	/// @return Return True if using default settings (not locally saved).
	public bool LoadSettings(ref SettingsConfig configData)
	{
		if (debug) {
			DebugLog.Log (this, string.Format ("LoadSettings: {0}", configData.name));
		}

		// The initial true is always replaced by the result from UserPrefs.
		bool bDefaultSettings = true;
		bDefaultSettings = UserPrefs.LoadSettingsData (ref configData);

		return bDefaultSettings;
	}

	/// @brief Save Settings
	/// @param configData Config Data to save
	/// @param defaultSettings Save as Default Settings?
	public void SaveSettings(SettingsConfig configData, bool defaultSettings = false)
	{
		if(debug)
		{
			DebugLog.Log(this, string.Format("SaveSettings: {0}, Default: {1}", configData.name, defaultSettings));
		}

		UserPrefs.SaveSettingsData (configData, defaultSettings);
	}

	/// @brief Apply Settings
	/// @param configData Config Data to load
	/// @param defaultSettings Load as Default Settings?
	public void ApplySettings(SettingsConfig configData, bool defaultSettings = false)
	{
		if(debug)
		{
			DebugLog.Log(this, string.Format("ApplySettings: {0}", configData.name));
		}

		// The config stores on/off options as ints: 0 means off and any other value means on.
		bool fullScreen = (configData.fullScreen == 0) ? false : true;
		// A stored index at or beyond this monitor's modes (left by another monitor) keeps the
		// current size.
		Resolution resolution = (configData.resolution < Screen.resolutions.Length) ? Screen.resolutions [configData.resolution] :
			new Resolution { width = Screen.width, height = Screen.height, refreshRate = Screen.currentResolution.refreshRate };

		// With default settings, the stored index is ignored and the mode comes from
		// GetDefaultResolution. If that finds no match (-1), the screen mode is left as it is,
		// fullscreen included.
		if(defaultSettings)
		{
			int defaultRes = GetDefaultResolution();

			if(defaultRes >= 0)
			{
				resolution = Screen.resolutions[defaultRes];
				SetResolution(resolution, fullScreen);
			}
		}
		else
		{
			SetResolution (resolution, fullScreen);
		}
		
		// A vSyncCount of 1 waits for every vertical blank; 0 turns vsync off.
		QualitySettings.vSyncCount = (configData.vsync == false) ? 0 : 1;
		
		// The true argument also applies the expensive changes, such as anti-aliasing, at once.
		// The QualitySettings writes that follow then override this level's values.
		QualitySettings.SetQualityLevel(configData.graphicQuality, true);

		ChangeAntiAliasing ((configData.antiAliasing == 0) ? false : true);

		ChangeAmbientOcclusion ((configData.ambientOcclusion == 0) ? false : true);

		ChangeDepthOfField ((configData.depthOfField == 0) ? false : true);

		ChangeEyeAdaption ((configData.eyeAdaption == 0) ? false : true);

		ChangeBloom ((configData.bloom == 0) ? false : true);

		// A modelDetail of 0, 1 or 2 picks one of the three lodBias fields; any other value keeps
		// the current lodBias.
		if (configData.modelDetail == 0) {
			QualitySettings.lodBias = lodBiasLow;
		} else if (configData.modelDetail == 1) {
			QualitySettings.lodBias = lodBiasMedium;
		} else if (configData.modelDetail == 2) {
			QualitySettings.lodBias = lodBiasHigh;
		}

		// A texture limit of 0 uses full-size textures, and each step halves them, so 2 gives
		// quarter size.
		QualitySettings.masterTextureLimit = configData.textureQuality;

		QualitySettings.anisotropicFiltering = (configData.anisotropicTextures == false) ? 
			UnityEngine.AnisotropicFiltering.Disable : UnityEngine.AnisotropicFiltering.Enable;
		
		// The int is cast to ShadowQuality: 0 is Disable, 1 HardOnly and 2 All. The branches below
		// set resolution, projection, distance and cascades for that level.
		QualitySettings.shadows = (ShadowQuality)configData.shadowQuality;

		if (QualitySettings.shadows == ShadowQuality.Disable) 
		{
			QualitySettings.shadowResolution = 
				UnityEngine.ShadowResolution.Low;

			QualitySettings.shadowProjection = ShadowProjection.StableFit;

			QualitySettings.shadowDistance = 8.0f;
			QualitySettings.shadowNearPlaneOffset = 2.0f;
			QualitySettings.shadowCascades = 0;

		} else if (QualitySettings.shadows == ShadowQuality.HardOnly) 
		{
			QualitySettings.shadowResolution = 
				UnityEngine.ShadowResolution.Medium;

			QualitySettings.shadowProjection = ShadowProjection.CloseFit;

			QualitySettings.shadowDistance = 12.0f; 
			QualitySettings.shadowNearPlaneOffset = 0.0f;
			QualitySettings.shadowCascades = 2;

		} else if (QualitySettings.shadows == ShadowQuality.All) 
		{
			QualitySettings.shadowResolution = 
				UnityEngine.ShadowResolution.VeryHigh;

			QualitySettings.shadowProjection = ShadowProjection.CloseFit;

			QualitySettings.shadowDistance = 14.0f; 
			QualitySettings.shadowNearPlaneOffset = 0.0f;
			QualitySettings.shadowCascades = 2;
		}

		// A lightingQuality of 0 to 2 picks the pixel light count; any other value leaves it as it
		// is.
		if (configData.lightingQuality == 0) {

			QualitySettings.pixelLightCount = pixelLightCountLow;

		} else if (configData.lightingQuality == 1) {

			QualitySettings.pixelLightCount = pixelLightCountMedium;

		} else if (configData.lightingQuality == 2) {

			QualitySettings.pixelLightCount = pixelLightCountHigh;
			
		}

		// Raised after every graphics value above is set, so the event follows the final state.
		OnQualityLevelChanged ();


		// After these calls, the cached sfx, music and voice volumes match the config.
		SetMainVolume (configData.masterVolume);
		SetSfxVolume (configData.sfxVolume);
		SetMusicVolume (configData.musicVolume);
		SetVoiceVolume (configData.voiceVolume);

		
		SetMouseSensitivity (configData.mouseSensitivity);
		SetMouseInvert (configData.mouseInvert);
		
		SetControllerSensitivity (configData.controllerSensitivity);
		SetControllerInvert (configData.controllerInvert);

		// Default Server Port
		SetDefaultServerPort(int.Parse(configData.defaultServerPort));

		// Language
		SetLanguageType(configData.languageType);
	}

	/// @brief Set Resolution
	/// @param resolution Screen Resolution
	/// @param fullScreen Fullscreen?
	void SetResolution(Resolution resolution, bool fullScreen)
	{
		// Calls Screen.SetResolution only when the width, height, refresh rate or fullscreen state
		// differ. Asking again for 1920x1080 at 60 Hz windowed does nothing, while the same size
		// in fullscreen switches the mode.
		Resolution currentResolution = Screen.currentResolution;

		if (Screen.width != resolution.width || 
			Screen.height != resolution.height ||
			currentResolution.refreshRate != resolution.refreshRate ||
			Screen.fullScreen != fullScreen) {

			if(debug)
			{
				DebugLog.Log(this, string.Format ("Setting Resolution currentRes({0}:{1}) newRes({2}:{3} current Screen width x height : ({4}x{5})", 
					currentResolution, Screen.fullScreen, resolution, fullScreen, Screen.width, Screen.height));
			}

			Screen.SetResolution(resolution.width, resolution.height, fullScreen, resolution.refreshRate);
		}
	}

	/// @brief Apply Default Settings (both default saved config and default snapshot settings)
	public void ApplyDefaultSettings()
	{
		if(debug)
		{
			DebugLog.Log(this, string.Format("ApplyDefaultSettings"));
		}

		// Applies and saves defaultSettingsConfig itself, marked as default; settingsConfig is
		// left unchanged.
		ApplySettings (defaultSettingsConfig, true);
		SaveSettings (defaultSettingsConfig, true);
	}

	/// @brief Get Default Resolution
	/// @return Return index of the default resolution
	public int GetDefaultResolution()
	{
		// Get Aspect Ratio Float
		float defaultAspectF = SettingsConfig.GetAspectRatioFloat(defaultAspectRatio);

		// Get all Resolutions
		Resolution[] resolutions = Screen.resolutions;

		// Loop through all resolutions
		for (int i = 0; i < resolutions.Length; ++i) {

			// Calculate current resolution
			float currentRes = (float)resolutions [i].width / (float)resolutions [i].height;

			// A mode matches only if its width-to-height ratio equals the aspect float exactly and
			// its size equals the default width and height. When several refresh rates share that
			// size, the first index in Screen.resolutions is returned, and -1 means none matched.
			if (currentRes == defaultAspectF && defaultResolutionWidth == resolutions[i].width &&
				defaultResolutionHeight == resolutions[i].height) {

				if(debug)
				{
					DebugLog.Log(this, string.Format("ApplySettings - Found Default Resolution: {0}", 
						Screen.resolutions[i].ToString()));
				}

				// Found default resolution
				return i;

			}

		}

		return -1;
	}

	/// @brief Get Current Res Width and Height
	/// @param resIdx Current Res Index
	/// @param width Current Width
	/// @param height Current Height
	public void GetCurrentResWidthAndHeight(int resIdx, ref int width, ref int height)
	{
		// Both values stay -1 when resIdx is at or past the number of modes; otherwise they hold
		// that mode's size.
		width = -1;
		height = -1;

		if (resIdx < Screen.resolutions.Length) {

			width = Screen.resolutions [resIdx].width;
			height = Screen.resolutions [resIdx].height;		
		}
	}

	/// @brief Get Config for Quality Setting
	/// @param graphicsIndex Graphics Index to retrieve config for
	/// @return The Settings config
	public SettingsConfig GetConfigForQualitySetting(int graphicsIndex)
	{
		// Indexes 0 to 2 return the low, medium and high presets; any other index returns null.
		if (graphicsIndex == 0) { // Low
			return lowQualityConfig;
		} else if (graphicsIndex == 1) { // Medium
			return medQualityConfig;
		} else if (graphicsIndex == 2) { // High
			return highQualityConfig;
		}

		return null;
	}

	/// @brief Check command line arguments and execute if there
	private void CheckCommandLineArguments()
	{
		if(debug)
		{
			DebugLog.Log(this, "CheckCommandLineArguments");
		}

		// When the clear_cache command-line parameter is present, the asset cache is cleaned
		// during Awake.
		if(CommandLine.Instance.HasParam("clear_cache") == true)
		{
			ClearCache();
		}
	}
	
	/// @brief Clear the cache
	public bool ClearCache()
	{
		// CleanCache returns false while the cache is in use; both outcomes are logged at error
		// level, and the result is returned to the caller.
		bool bClearedCache = Caching.CleanCache();

		if(bClearedCache)
		{
			Debug.LogError ("Cache Cleared");
		}
		else
		{
			Debug.LogError ("Can't Clear Cache - In Use!!");
		}

		return bClearedCache;
	}
	#endregion

	#region "Lighting"

	/// <summary>
	/// ApplySettings picks one of these by configData.modelDetail.
	/// </summary>
	[Header("Model Detail")]
	[Tooltip("Lod Bias For Low Model Detail.")]
	[SerializeField] private float lodBiasLow = 1.4f;
	[Tooltip("Lod Bias For Medium Model Detail.")]
	[SerializeField] private float lodBiasMedium = 1.7f;
	[SerializeField]
	[Tooltip("Lod Bias For High Model Detail.")]
	private float lodBiasHigh = 2.0f;
	
	/// <summary>
	/// ApplySettings picks one of these by configData.lightingQuality.
	/// </summary>
	[Header("Lighting")]
	[Tooltip("Pixel Light Count For Low Lighting Quality.")]
	[SerializeField] private int pixelLightCountLow = 1;
	[SerializeField]
	[Tooltip("Pixel Light Count For Medium Lighting Quality.")]
	private int pixelLightCountMedium = 2;
	[SerializeField]
	[Tooltip("Pixel Light Count For High Lighting Quality.")]
	private int pixelLightCountHigh = 4;

	#endregion

	#region "Video"

	/// <summary>
	/// The target size for GetDefaultResolution. defaultFullscreen is only read through its
	/// accessor.
	/// </summary>
	[Header("Default Video Settings")]
	[SerializeField]
	[Tooltip("Default Resolution Width.")]
	private int defaultResolutionWidth = 1920;
	[Tooltip("Default Resolution Height.")]
	[SerializeField]
	private int defaultResolutionHeight = 1080;
	[Tooltip("Default Fullscreen.")]
	[SerializeField] 
	private bool defaultFullscreen = true;

	#endregion

	#region "Debug"
	/// <summary>
	/// Static, so every instance shares this flag, and it also gates logging in the console
	/// handler.
	/// </summary>
	public static bool debug = false;
	#endregion
}

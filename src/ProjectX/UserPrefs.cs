/*
 * Persists player choices and settings in Unity PlayerPrefs through static methods, with one
 * string key per value. The character, skin and ability getters validate the stored integers and
 * fall back to defaults. Before reading, the skin and ability getters rewrite their whole set of
 * keys if any key is missing or invalid. SaveSettingsData writes a SettingsConfig field by field,
 * and LoadSettingsData overlays only the keys that exist onto a config the caller has already
 * filled. Hint counters, stat dirty flags and popup opt-outs are stored per enum value or per
 * flag, while the two popup seen flags live only in static memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SELDELOR.Utils;
using I2.Loc;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.Hints;
using BrareBex.Achievements;

namespace ProjectX
{
	public class UserPrefs : MonoBehaviour
	{
		/// <summary>
		/// Gates only the informational LogFormat calls in setters and loaders; error and warning
		/// logs are written whatever its value.
		/// </summary>
		public static bool debug = false;

		/// <summary>
		/// Skin keys are this prefix plus the character enum name, so each character type keeps its
		/// own stored skin index.
		/// </summary>
		private static string lastUsedCharacterKey = "LastUsedCharacter";
		private static string lastUsedCharacterSkinKey = "LastUsedSkin";
		private static string lastUsedAbility1Key = "LastUsedAbility1";
		private static string lastUsedAbility2Key = "LastUsedAbility2";
		/// <summary>
		/// ResetAbilities writes these when the stored pair fails VerifyAbilities. They must
		/// differ, or the reset pair would itself fail the duplicate check and be rewritten on
		/// every read.
		/// </summary>
		private static LoadoutAbilityType defaultAbility1 = LoadoutAbilityType.Shield;
		private static LoadoutAbilityType defaultAbility2 = LoadoutAbilityType.Reveal;

		/// <summary>
		/// These three keys are read by the resolution getters and LoadSettingsData but never
		/// written by this class.
		/// </summary>
		private static string fullscreenMode			= "Screenmanager Is Fullscreen mode";
		private static string resolutionHeight			= "Screenmanager Resolution Height";
		private static string resolutionWidth			= "Screenmanager Resolution Width";	

		/// <summary>
		/// Each graphics, sound and input key below holds an int; booleans are stored as 1 or 0,
		/// and on load any non-zero value reads back as true.
		/// </summary>
		private static string vsync						= "MbgVSync";
		private static string graphicQuality			= "UnityGraphicsQuality";
		private static string textureQuality			= "MbgTextureQuality";
		private static string anisotropicTextures		= "MbgAnisotropicTextures";
		private static string antiAliasing				= "MbgAntiAliasing";
		private static string ambientOcclusion			= "MbgAmbientOcclusion";
		private static string depthOfField				= "MbgDepthOfField";
		private static string eyeAdaption				= "MbgEyeAdaption";
		private static string bloom						= "MbgBloom";
		private static string vignette					= "MbgVignette";
		private static string modelDetail				= "MbgModelDetail";
		private static string shadowQuality				= "MbgShadowQuality";
		private static string shadowResolution			= "MbgShadowResolution";
		private static string lightingQuality			= "MbgLightingQuality";
		private static string soundMasterVolume			= "MbgMasterVolume";
		private static string soundSfxVolume			= "MbgSfxVolume";
		private static string soundMusicVolume			= "MbgMusicVolume";
		private static string soundVoiceVolume			= "MbgVoiceVolume";

		private static string mouseInvert				= "MbgMouseInvert";
		private static string mouseSensitivity			= "MbgMouseSensitivity"; 		
		private static string controllerInvert			= "MbgControllerInvert";
		private static string controllerSensitivity		= "MbgControllerSensitivity"; 	

		/// <summary>
		/// Records whether the last saved settings were the defaults; LoadSettingsData returns it
		/// and treats a missing key as true.
		/// </summary>
		private static string defaultSettings			= "MbgDefaultSettings";
		private static string defaultServerPort			= "MbgDefaultServerPort";

		private static string hintsDisabledKey = "HintsDisabled";
		/// <summary>
		/// Prefix for the per-HintType display counters; the hint enum name completes the key.
		/// </summary>
		private static string hintDisplayedKey = "HintDisplayed";

		private static string joinServerName			= "MbgJoinServerName";      //prefs version of the SteamLobbyData
		private static string joinServerPassword		= "MbgJoinServerPassword";  //prefs version of the SteamLobbyData

		private static string lastUsedServerConfigKey   = "MbGLastUsedServerConfig"; //last used server configuration - it's path

		private static string helpPopupDisabledKey 		= "helpPopupDisabled";	
		private static string soloPlayPopupDisabledKey	= "soloPlayPopupDisabled";

		/// <summary>
		/// Prefix for the per-Statistics dirty flags; the stat enum name completes the key.
		/// </summary>
		private static string statDataDirty             = "StatDirty";
		
		/// <summary>
		/// Session-only flags: static fields start false each run, and nothing here stores them in
		/// PlayerPrefs, unlike the matching Disabled keys.
		/// </summary>
		private static bool helpPopupSeen = false;	
		private static bool soloPlayPopupSeen = false;		

		public static bool HelpPopupSeen
		{
			get { return helpPopupSeen; }
		}		

		public static bool SoloPlayPopupSeen
		{
			get { return soloPlayPopupSeen; }
		}

		/// <summary>
		/// Returns the stored character only when it is above None and at most Total; a missing key
		/// or an out-of-range value yields None.
		/// </summary>
		public static CharacterType GetLastUsedCharacter() 
		{
			if ( PlayerPrefs.HasKey ( lastUsedCharacterKey ) )
			{
				int val = PlayerPrefs.GetInt ( lastUsedCharacterKey );

				if ( (val > (int)CharacterType.None) && (val <= (int)CharacterType.Total) )
				{
					return ( CharacterType ) val;
				}
			}

			return CharacterType.None;		
		}

		public static void SetLastUsedCharacter(CharacterType characterType)
		{
			if ( debug )
			Debug.LogFormat("SetLastUsedCharacter: {0}",characterType.ToString());	

			PlayerPrefs.SetInt ( lastUsedCharacterKey, (int)characterType );		
		}

		public static void ClearLastUsedCharacter()
		{
			if ( !Debug.isDebugBuild )
			{
				Debug.LogError("UserPrefs::ClearLastUsedCharacter - can only be called in Debug builds!");
			}

			PlayerPrefs.DeleteKey ( lastUsedCharacterKey );		
		}

		/// <summary>
		/// Example: passing None while a valid last used character is stored resolves to that
		/// character's key. If no valid last used character exists either, the key ends with the
		/// None name.
		/// </summary>
		private static string GetCharacterSkinKey ( CharacterType characterType)
		{
			// we store the skin for each character type we play with!
			CheckCharacterType(ref characterType);
			return lastUsedCharacterSkinKey + characterType.ToString();
		}

		/// <summary>
		/// Any value at or below None, or at or above Total, is replaced in place through the ref
		/// parameter, so the caller's variable holds the substituted type afterwards.
		/// </summary>
		private static void CheckCharacterType(ref CharacterType characterType)
		{
			// replace a 'None' character type with users last used.
			if	(   (characterType <= CharacterType.None) || 
				    (characterType >= CharacterType.Total) )
			{
				characterType = GetLastUsedCharacter();
			}
		}

		/// <summary>
		/// Returns skin 0 when the key is missing or negative, when no skin data exists, or when
		/// the skin is neither Available nor Unlocked; the last two cases also log an error. The
		/// default None argument resolves to the last used character when the key is built.
		/// </summary>
		public static int GetLastUsedCharacterSkin (CharacterType characterType = CharacterType.None)
		{
			// If any character lacks a skin key, every character's skin is reset to 0, including
			// skins that were already stored.
			if (!VerifySkins()) 
				ResetSkins ();

			string key = GetCharacterSkinKey ( characterType );
			if ( PlayerPrefs.HasKey ( key ) )
			{
				int val = PlayerPrefs.GetInt ( key );
				if ( val >= 0 )
				{
					// The stored index is checked against CharacterManager's skin data and its
					// current state, so a skin that is no longer Available or Unlocked is not
					// returned.
					CharacterSkinData csd = CharacterManager.Instance.GetSkinData(characterType,val);
					if ( csd != null )
					{
						SkinState state = CharacterManager.Instance.GetSkinState(csd);
						if (( state == SkinState.Available ) || ( state == SkinState.Unlocked ))
						{
							return val;
						}
						else
						{
							Debug.LogErrorFormat("Skin {0} is not available for Character: {1}, State: {2}, Key: {3}, Tag: {4}", val, characterType.ToString(),state.ToString(),key,csd.TagName);
						}
					}
					else
					{
						Debug.LogErrorFormat("Skin {0} is not valid for Character: {1}", val, characterType.ToString());
					}
				}
			}

			// return default skin
			return 0;
		}

		/// <summary>
		/// Writes skinIndex without validating it; GetLastUsedCharacterSkin does the validation
		/// when the value is read back.
		/// </summary>
		public static void SetLastUsedCharacterSkin(int skinIndex, CharacterType characterType = CharacterType.None)
		{
			if ( debug )
			Debug.LogFormat("SetLastUsedCharacterSkin: {0}, {1}", skinIndex, characterType.ToString());	

			string key = GetCharacterSkinKey ( characterType );
			PlayerPrefs.SetInt( key, skinIndex );	
		}

		// just for testing...
		public static void ClearLastUsedCharacterSkin(CharacterType characterType)
		{
			if ( !Debug.isDebugBuild )
			{
				Debug.LogError("UserPrefs::ClearLastUsedCharacterSkin - can only be called in Debug builds!");
			}

			string key = GetCharacterSkinKey ( characterType );
			PlayerPrefs.DeleteKey( key );	
		}

		/// <summary>
		/// The pair is repaired before reading, so a missing, out-of-range or duplicated value
		/// returns the default ability instead of the stored one.
		/// </summary>
		public static int GetLastUsedAbility1()
		{
			if (!VerifyAbilities()) 
				ResetAbilities ();

			return PlayerPrefs.GetInt ( lastUsedAbility1Key );
		}

		/// <summary>
		/// Writes without validation; if this makes both slots equal, the next read of either slot
		/// resets both to the defaults.
		/// </summary>
		public static void SetLastUsedAbility1(int abilityIndex)
		{
			if ( debug )
			Debug.LogFormat("SetLastUsedAbility1: {0}", abilityIndex);	

			PlayerPrefs.SetInt ( lastUsedAbility1Key, abilityIndex );
		}

		public static void ClearLastUsedAbility1()
		{
			if ( Debug.isDebugBuild )
			{
				PlayerPrefs.DeleteKey ( lastUsedAbility1Key );	
			}
			else
			{
				Debug.LogError("UserPrefs::ClearLastUsedAbility1 - can only be called in Debug builds!");
			}	
		}

		public static int GetLastUsedAbility2()
		{
			if (!VerifyAbilities()) 
				ResetAbilities ();

			return PlayerPrefs.GetInt ( lastUsedAbility2Key );
		}

		public static void SetLastUsedAbility2(int abilityIndex)
		{
			if ( debug )
			Debug.LogFormat("SetLastUsedAbility2: {0}", abilityIndex);	

			PlayerPrefs.SetInt ( lastUsedAbility2Key, abilityIndex );
		}

		public static void ClearLastUsedAbility2()
		{
			if ( Debug.isDebugBuild )
			{
				PlayerPrefs.DeleteKey ( lastUsedAbility2Key );	
			}
			else
			{
				Debug.LogError("UserPrefs::ClearLastUsedAbility2 - can only be called in Debug builds!");
			}	
		}

		/// <summary>
		/// The pair is valid only when both keys exist, each value lies strictly between None and
		/// Total, and the two values differ. Example: both slots holding the same ability fails the
		/// last check and triggers ResetAbilities.
		/// </summary>
		private static bool VerifyAbilities()
		{
			// Does the index values exist?
			if ((!PlayerPrefs.HasKey (lastUsedAbility1Key)) || (!PlayerPrefs.HasKey (lastUsedAbility2Key)))
				return false;

			int a1 = PlayerPrefs.GetInt (lastUsedAbility1Key);
			int a2 = PlayerPrefs.GetInt (lastUsedAbility2Key);

			// Are they in the valid range?
			if ((a1 <= (int)LoadoutAbilityType.None) || (a1 >= (int)LoadoutAbilityType.Total))
				return false;
			
			if ((a2 <= (int)LoadoutAbilityType.None) || (a2 >= (int)LoadoutAbilityType.Total))
				return false;

			// Are they the same?
			if (a1 == a2)
				return false;

			return true;
		}

		/// <summary>
		/// Overwrites both slots together, so one bad value also discards the other slot's valid
		/// choice.
		/// </summary>
		private static void ResetAbilities()
		{
			UserPrefs.SetLastUsedAbility1 ((int)defaultAbility1);
			UserPrefs.SetLastUsedAbility2 ((int)defaultAbility2);
		}

		// check if data is loaded for valid skins
		private static bool VerifySkins()
		{
			// Covers enum values 1 through Total minus one, so value 0 and Total are not checked
			// for a skin key.
			for(int charIndex = 1; charIndex < (int)CharacterType.Total; charIndex++)
			{
				CharacterType characterType = (CharacterType)charIndex;
				string key = GetCharacterSkinKey(characterType);

				if (!PlayerPrefs.HasKey(key))
					return false;
			}
	
			return true;
		}

		private static void ResetSkins()
		{
			for(int charIndex = 1; charIndex < (int)CharacterType.Total; charIndex++)
			{
				CharacterType characterType = (CharacterType)charIndex;
				UserPrefs.SetLastUsedCharacterSkin(0, characterType);
			}
		}

		/// <summary>
		/// Writes each field unconditionally, replacing earlier values. defaultServerPort is parsed
		/// with int.Parse, which throws on a non-numeric string; in that case the keys written
		/// before it stay updated and the default-settings flag keeps its old value.
		/// </summary>
		public static void SaveSettingsData ( SettingsConfig configData, bool bDefaultSettings = false )
		{
			if ( debug )
			Debug.LogFormat("SaveSettingsData: {0}, Default: {1}", configData.name, bDefaultSettings);	

			PlayerPrefs.SetInt ( vsync, configData.vsync ? 1 : 0 );												
			PlayerPrefs.SetInt ( graphicQuality, configData.graphicQuality );									
			PlayerPrefs.SetInt ( textureQuality, configData.textureQuality );									
			PlayerPrefs.SetInt ( anisotropicTextures, configData.anisotropicTextures ? 1 : 0 );				
			PlayerPrefs.SetInt ( antiAliasing, configData.antiAliasing );										
			PlayerPrefs.SetInt ( ambientOcclusion, configData.ambientOcclusion );								
			PlayerPrefs.SetInt ( depthOfField, configData.depthOfField );										
			PlayerPrefs.SetInt ( eyeAdaption, configData.eyeAdaption );											
			PlayerPrefs.SetInt ( bloom, configData.bloom );														
			PlayerPrefs.SetInt ( modelDetail, configData.modelDetail );											
			PlayerPrefs.SetInt ( shadowQuality, configData.shadowQuality );										
			PlayerPrefs.SetInt ( lightingQuality, configData.lightingQuality );									
			PlayerPrefs.SetInt ( soundMasterVolume, configData.masterVolume );									
			PlayerPrefs.SetInt ( soundSfxVolume,  configData.sfxVolume );										
			PlayerPrefs.SetInt ( soundMusicVolume, configData.musicVolume );									
			PlayerPrefs.SetInt ( soundVoiceVolume, configData.voiceVolume );									
			PlayerPrefs.SetInt ( mouseSensitivity, configData.mouseSensitivity );								
			PlayerPrefs.SetInt ( mouseInvert,  configData.mouseInvert ? 1 : 0 );									
			PlayerPrefs.SetInt ( controllerSensitivity,  configData.controllerSensitivity );					
			PlayerPrefs.SetInt ( controllerInvert,  configData.controllerInvert ? 1 : 0 );						
			PlayerPrefs.SetInt ( defaultServerPort, int.Parse(configData.defaultServerPort) );					
			PlayerPrefs.SetInt ( defaultSettings, bDefaultSettings ? 1 : 0 );
		}

		/// <summary>
		/// Returns 0 when the key has never been saved, because PlayerPrefs.GetInt defaults to 0.
		/// </summary>
		public static int GetQualityIndex()
		{
			return PlayerPrefs.GetInt ( graphicQuality );
		}

		/// <summary>
		/// Divides width by height as a float. When neither key exists, both reads are 0 and the
		/// result is NaN; a positive width with a missing height gives positive infinity.
		/// </summary>
		public static float GetAspectRatio()
		{
			return PlayerPrefs.GetInt(resolutionWidth)  / ((float)PlayerPrefs.GetInt(resolutionHeight));
		}

		public static int GetResolutionWidth()
		{
			return PlayerPrefs.GetInt(resolutionWidth); 
		}

		public static int GetResolutionHeight()
		{
			return PlayerPrefs.GetInt(resolutionHeight); 
		}

		/// <summary>
		/// The caller must pass a config that already holds defaults. Each key is read with -1 as
		/// the missing marker and copied only when it is 0 or more, so absent keys leave the
		/// incoming values untouched. Returns the stored default-settings flag, which is true when
		/// it was never saved.
		/// </summary>
		public static bool LoadSettingsData ( ref SettingsConfig configData )
		{
			if ( debug )
			Debug.LogFormat("LoadSettingsData: {0}", configData.name);	

			int resWidth  = 1920;
			int resHeight = 1080;
			
			resWidth			= GetResolutionWidth();
			resHeight			= GetResolutionHeight();

			if ( debug )
			Debug.LogFormat ("LoadSettingsData - Width: {0}, Height: {1}",resWidth, resHeight);


			// find the index from the resolutions within the project
			int filterIndex = Array.FindIndex ( Screen.resolutions, x => x.width == resWidth && x.height == resHeight );

			if ( filterIndex >= 0 )
			{
				// default the resoltution settings
				configData.resolution 				= filterIndex;

				if ( debug )
				Debug.LogFormat ("LoadSettingsData - Width: {0}, Height: {1}",resWidth, resHeight);
			}
			else
			{
				Debug.LogWarningFormat("UserPrefs::LoadSettingsData - width {0} and height {1} is not a standard resolution within the unity; may be issues/oddities with Options screen.", resWidth, resHeight);
			}


			// Fullscreen stays an int here and is copied as stored, not converted to a boolean.
			int fullScreen = PlayerPrefs.GetInt(fullscreenMode, -1);
			if ( fullScreen >= 0 )
				configData.fullScreen = fullScreen;


			int vsync			= PlayerPrefs.GetInt(UserPrefs.vsync, -1);
			if ( vsync >= 0 )
				configData.vsync = vsync == 0 ? false : true;

			int graphicQuality	= PlayerPrefs.GetInt(UserPrefs.graphicQuality, -1);
			if ( graphicQuality >= 0 )
				configData.graphicQuality = graphicQuality;
			
			int textureQuality	= PlayerPrefs.GetInt(UserPrefs.textureQuality, -1);
			if ( textureQuality >= 0 )
				configData.textureQuality = textureQuality;
			
			int anisotropicTextures	= PlayerPrefs.GetInt(UserPrefs.anisotropicTextures, -1);
			if ( anisotropicTextures >= 0 )
				configData.anisotropicTextures = anisotropicTextures == 0 ? false : true;

			int antiAliasing	= PlayerPrefs.GetInt(UserPrefs.antiAliasing, -1);
			if ( antiAliasing >= 0 )
				configData.antiAliasing = antiAliasing;

			int ambientOcclusion= PlayerPrefs.GetInt(UserPrefs.ambientOcclusion, -1);
			if ( ambientOcclusion >= 0 )
				configData.ambientOcclusion = ambientOcclusion;

			int depthOfField	= PlayerPrefs.GetInt(UserPrefs.depthOfField, -1);
			if ( depthOfField >= 0 )
				configData.depthOfField = depthOfField;

			int eyeAdaption		= PlayerPrefs.GetInt(UserPrefs.eyeAdaption, -1);
			if ( eyeAdaption >= 0 )
				configData.eyeAdaption = eyeAdaption;

			int bloom			= PlayerPrefs.GetInt(UserPrefs.bloom, -1);
			if ( bloom >= 0 )
				configData.bloom = bloom;
			
			int modelDetail		=PlayerPrefs.GetInt(UserPrefs.modelDetail, -1);
			if ( modelDetail >= 0 )
				configData.modelDetail = modelDetail;
			
			int shadowQuality	= PlayerPrefs.GetInt(UserPrefs.shadowQuality, -1);
			if ( shadowQuality >= 0 )
				configData.shadowQuality = shadowQuality;
			
			int lightingQuality	= PlayerPrefs.GetInt(UserPrefs.lightingQuality, -1);
			if ( lightingQuality >= 0 )
				configData.lightingQuality = lightingQuality;

			int soundMasterVolume = PlayerPrefs.GetInt(UserPrefs.soundMasterVolume, -1);
			if ( soundMasterVolume >= 0 )
				configData.masterVolume = soundMasterVolume;

			int soundSfxVolume	= PlayerPrefs.GetInt(UserPrefs.soundSfxVolume, -1);
			if ( soundSfxVolume >= 0 )
				configData.sfxVolume = soundSfxVolume;

			int soundMusicVolume= PlayerPrefs.GetInt(UserPrefs.soundMusicVolume, -1);
			if ( soundMusicVolume >= 0 )
				configData.musicVolume = soundMusicVolume;

			int soundVoiceVolume= PlayerPrefs.GetInt(UserPrefs.soundVoiceVolume, -1);
			if ( soundVoiceVolume >= 0 )
				configData.voiceVolume = soundVoiceVolume;

			// Always set to 1; no stored key is read for the input type.
			configData.playerInputType = 1;

			int mouseSensitivity= PlayerPrefs.GetInt(UserPrefs.mouseSensitivity, -1);
			if ( mouseSensitivity >= 0 )
				configData.mouseSensitivity = mouseSensitivity;
			
			int mouseInvert 	= PlayerPrefs.GetInt(UserPrefs.mouseInvert, -1);
			if ( mouseInvert >= 0 )
				configData.mouseInvert = mouseInvert == 0 ? false : true;
			
			int controllerSensitivity= PlayerPrefs.GetInt(UserPrefs.controllerSensitivity, -1);
			if ( controllerSensitivity >= 0 )
				configData.controllerSensitivity = controllerSensitivity;
			
			int controllerInvert= PlayerPrefs.GetInt(UserPrefs.controllerInvert, -1);
			if ( controllerInvert >= 0 )
				configData.controllerInvert = controllerInvert == 0 ? false : true;

			// The hints-disabled flag is read here but written by SetHintsDisabled, not by
			// SaveSettingsData.
			int hintsDisabled 	= PlayerPrefs.GetInt(hintsDisabledKey, -1);
			if ( hintsDisabled >= 0 )
				configData.disableHints = hintsDisabled == 0 ? false : true;

			// The port is stored as an int and converted back to the string form the config holds.
			int serverPort = PlayerPrefs.GetInt(defaultServerPort, -1);
			if ( serverPort >= 0 )
				configData.defaultServerPort = serverPort.ToString();

			// default language
			string currentLanguage = LocalizationManager.CurrentLanguage;
			// languageType becomes the current language's position in this list; if the current
			// language is absent, the field keeps its incoming value.
			List<string> languages = LocalizationManager.GetAllLanguages(true);		
			for (int i=0;i<languages.Count;i++)
			{
				var lang = languages[i];
				if ( currentLanguage == lang ) 
				{
					configData.languageType = i; 
					break;
				}
			}

			// A stored 0 means the saved settings were not the defaults; any other non-negative
			// value means they were.
			bool bUseDefault = true;
			int useDefaultPrefs = PlayerPrefs.GetInt(defaultSettings, -1);
			if ( useDefaultPrefs >= 0 )
				bUseDefault = useDefaultPrefs == 0 ? false : true;
			
			return bUseDefault;
		}

		/// <summary>
		/// Any stored value above 0 counts as disabled; a missing key means hints are enabled.
		/// </summary>
		public static bool GetHintsDisabled()
		{
			if ( PlayerPrefs.HasKey(hintsDisabledKey)) 
			{
				bool disabled = PlayerPrefs.GetInt(hintsDisabledKey) > 0;

				return disabled;
			}
			return false;
		}

		public static void SetHintsDisabled(bool disabled)
		{
			if ( debug )
			{
				Debug.LogFormat("SetHintsDisabled: {0}", disabled);	
			}

			PlayerPrefs.SetInt(hintsDisabledKey, disabled ? 1 : 0);
		}

		/// <summary>
		/// Counts are kept per hint type under the prefix plus the enum name; a missing key reads
		/// as 0.
		/// </summary>
		public static int GetTimesHintDisplayed(HintType hintType)
		{
			if ( PlayerPrefs.HasKey(hintDisplayedKey + hintType.ToString()) ) return PlayerPrefs.GetInt(hintDisplayedKey + hintType.ToString());
			else return 0;
		}

		/// <summary>
		/// Reads the count and writes it back plus one: for example, a stored count of 2 becomes 3,
		/// and a hint never shown goes from 0 to 1.
		/// </summary>
		public static void IncHintDisplayed(HintType hintType)
		{
			if ( debug )
			Debug.LogFormat("IncHintDisplayed: {0}", hintType.ToString());	

			PlayerPrefs.SetInt(hintDisplayedKey + hintType.ToString(), GetTimesHintDisplayed(hintType) + 1);
		}

		public static void ResetHintsDisplayed()
		{
			if ( debug )
			{
				Debug.Log("ResetHintsDisplayed");
			}
				
			// Deletes the counter for each HintType from 0 to Total minus one. Concatenating the
			// prefix with the enum produces the same key the counter methods use.
			for(int hintIndex = 0; hintIndex < (int)HintType.Total; hintIndex++)
			{
				PlayerPrefs.DeleteKey((hintDisplayedKey + (HintType)hintIndex).ToString());
			}
		}

        /// <summary>
        /// Each Statistics value has its own key; passing false stores 0 rather than deleting the
        /// key.
        /// </summary>
        public static void SetStatDirty(Statistics statType, bool dirty = true)
        {
            PlayerPrefs.SetInt(statDataDirty + statType.ToString(), dirty ? 1 : 0);
        }

        /// <summary>
        /// A missing key and a stored 0 both read as not dirty.
        /// </summary>
        public static bool IsStatDirty(Statistics statType)
        {
            if(PlayerPrefs.HasKey(statDataDirty + statType.ToString()))
            {
                return PlayerPrefs.GetInt(statDataDirty + statType.ToString()) > 0;
            }

            return false;
        }

		/// <summary>
		/// Persistent opt-out, separate from the session-only HelpPopupSeen flag; a value above 0
		/// means disabled.
		/// </summary>
		public static bool IsHelpPopupDisabled()
		{
			if ( PlayerPrefs.HasKey(helpPopupDisabledKey)) 
			{
				bool enabled = PlayerPrefs.GetInt(helpPopupDisabledKey) > 0;
				return enabled;
			}
			return false;
		}

		public static void SetHelpPopupDisabled(bool disabled)
		{
			if ( debug )
			{
				Debug.LogFormat("setHelpPopupSeen: {0}", disabled);	
			}

			PlayerPrefs.SetInt(helpPopupDisabledKey, disabled ? 1 : 0);
		}

		/// <summary>
		/// Sets the static flag only: nothing is persisted, and this class offers no way to clear
		/// it.
		/// </summary>
		public static void SetHelpPopupSeen()
		{
			helpPopupSeen = true;
		}

		/// <summary>
		/// A value above 0 counts as disabled; a missing key means the popup is not disabled.
		/// </summary>
		public static bool IsSoloPlayPopupDisabled()
		{
			if ( PlayerPrefs.HasKey(soloPlayPopupDisabledKey)) 
			{
				bool disabled = PlayerPrefs.GetInt(soloPlayPopupDisabledKey) > 0;
				return disabled;
			}
			return false;
		}

		public static void SetSoloPlayPopupDisabled(bool disabled)
		{
			if ( debug )
			{
				Debug.LogFormat("SetSoloVsAIPopupSeen: {0}", disabled);	
			}

			PlayerPrefs.SetInt(soloPlayPopupDisabledKey, disabled ? 1 : 0);
		}

		/// <summary>
		/// Session-only, like SetHelpPopupSeen.
		/// </summary>
		public static void SetSoloPlayPopupSeen()
		{
			soloPlayPopupSeen = true;
		}

		/// <summary>
		/// Deletes the stored graphics, sound and mouse keys, so a later LoadSettingsData keeps the
		/// caller's defaults for those fields. The controller keys, server port and
		/// default-settings flag are not deleted here.
		/// </summary>
		public static void ClearSettingsConfigData ( )
		{
			if ( debug )		
			Debug.Log("ClearSettingsConfigData");	

			PlayerPrefs.DeleteKey ( vsync );												
			PlayerPrefs.DeleteKey ( graphicQuality );									
			PlayerPrefs.DeleteKey ( textureQuality );									
			PlayerPrefs.DeleteKey ( anisotropicTextures );				
			PlayerPrefs.DeleteKey ( antiAliasing );										
			PlayerPrefs.DeleteKey ( ambientOcclusion );								
			PlayerPrefs.DeleteKey ( depthOfField );										
			PlayerPrefs.DeleteKey ( eyeAdaption );											
			PlayerPrefs.DeleteKey ( bloom );														
			PlayerPrefs.DeleteKey ( vignette );									
			PlayerPrefs.DeleteKey ( modelDetail );											
			PlayerPrefs.DeleteKey ( shadowQuality );										
			PlayerPrefs.DeleteKey ( shadowResolution );								
			PlayerPrefs.DeleteKey ( lightingQuality );									
			PlayerPrefs.DeleteKey ( soundMasterVolume );									
			PlayerPrefs.DeleteKey ( soundSfxVolume  );										
			PlayerPrefs.DeleteKey ( soundMusicVolume );									
			PlayerPrefs.DeleteKey ( soundVoiceVolume );										
			PlayerPrefs.DeleteKey ( mouseInvert  );									
			PlayerPrefs.DeleteKey ( mouseSensitivity );																					
		}
			
		// Actual GameServer connect vars, join room, hosting room?!
		public static string GetJoinServerName()
		{
			// A missing key returns an empty string, so callers cannot tell it apart from a saved
			// empty name.
			if ( PlayerPrefs.HasKey(joinServerName)) return PlayerPrefs.GetString(joinServerName);
			else return String.Empty;
		}

		public static string GetJoinServerPassword()
		{
			if ( PlayerPrefs.HasKey(joinServerPassword)) return PlayerPrefs.GetString(joinServerPassword);
			else return String.Empty;
		}

		/// <summary>
		/// Writes both values together, replacing any previously stored pair.
		/// </summary>
		public static void SaveJoinServerDetails ( string jsName, string jsPassword )
		{
			PlayerPrefs.SetString(joinServerName, jsName);
			PlayerPrefs.SetString(joinServerPassword, jsPassword);
		}

		/// <summary>
		/// Gets the last used server config. This will be used by the 
		/// client to join the server with the selected server config
		/// If this doesn't exist, use path string.EMPTY to use the existing non data driven code
		/// </summary>
		/// <returns>The last used server config.</returns>
		public static string GetLastUsedServerConfig()
		{
			if ( PlayerPrefs.HasKey(lastUsedServerConfigKey)) 
				return PlayerPrefs.GetString(lastUsedServerConfigKey);
			else 
				return string.Empty;
		}

		/// <summary>
		/// Stores the value exactly as given, without checking that it names an existing config.
		/// </summary>
		public static void SetLastUsedServerConfig(string serverConfigName)
		{
			if ( debug )
			{
				Debug.LogFormat("SetLastUsedServerConfig: {0}", serverConfigName);	
			}

			PlayerPrefs.SetString(lastUsedServerConfigKey, serverConfigName);
		}
	}
}

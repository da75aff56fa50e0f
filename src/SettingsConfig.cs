/*
 * Holds the player's video, graphics, sound, control, hint, language and advanced options as an
 * editor-created asset. Most options are public ints that stand for a choice from a nested enum, a
 * Unity enum or a list named by a string. List-view attributes give each field its category and,
 * where present, its dropdown or key-remap source, while booleans and ranged ints cover the
 * remaining options. Copy moves every public field between two instances by reflection. The two
 * static aspect-ratio helpers convert between the AspectRatio enum and its width-over-height float
 * using the two stored constants.
 */
using UnityEngine;
using System.Reflection;
using BrareBex.UIListView;

[CreateAssetMenu( fileName = "SettingsConfig", menuName = "ProjectX/Settings/Config", order = 1 )]
public class SettingsConfig : ScriptableObject 
{
	/// <summary>
	/// Width over height as floats: 16/9 rounded to float precision, and 16/10. GetAspectRatio
	/// matches its input against these values exactly.
	/// </summary>
	static float aspectRatioFloat16by9 = 1.7777778f;
	static float aspectRatioFloat16by10 = 1.6f;
	
	public enum SettingsConfigCategory
	{
		Video,
		Graphics,
		Sound,
		Controls,
		Hints,
		Language,
		Advanced
	}
	
	public enum DisplayMode
	{
		Windowed,
		Fullscreen
	}
	
	public enum AspectRatio
	{
		Aspect16by9 = 0,
		Aspect16by10 = 1
	}
	
	
	
	public enum AntiAliasing
	{
		Off,
		On
	}
	
	/// <summary>
	/// Numbered from High down to Low, the reverse of ModelQuality and LightingQuality, so the same
	/// int means opposite ends in textureQuality and modelDetail.
	/// </summary>
	public enum TextureQuality
	{
		High = 0,
		Medium = 1,
		Low = 2
	}
	
	public enum ModelQuality
	{
		Low = 0,
		Medium = 1,
		High = 2
	}
	
	public enum LightingQuality
	{
		Low = 0,
		Medium = 1,
		High = 2
	}
	
	public enum Vignette
	{
		Off = 0,
		On = 1
	}
	
	public enum DepthOfField
	{
		Off = 0,
		On = 1
	}
	
	public enum AmbientOcclusion
	{
		Off = 0,
		On = 1
	}
	
	public enum EyeAdaption
	{
		Off = 0,
		On = 1
	}
	
	public enum Bloom
	{
		Off = 0,
		On = 1
	}
	
	public enum Hints
	{
		Off = 0,
		On = 1
	}
	
	public enum PlayerInputType
	{
		Keyboard = 0,
		Mouse = 1,
		Controller = 2
	}

	/// <summary>
	/// Header only labels the inspector; the category attribute separately carries the
	/// SettingsConfigCategory value for the list view.
	/// </summary>
	[Header("Video")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Video)]
	[UIListViewDropdownAttribute(typeof(DisplayMode))]
	public int fullScreen;			// (0- windowed, 1 - fullscreen),   
	
	/// <summary>
	/// The dropdown source is a string naming Unity's Screen.resolutions rather than an enum type.
	/// </summary>
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Video)]
	[UIListViewDropdownAttribute("Screen.resolutions")]
	public int resolution;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Video)]
	public bool vsync;

	[Header("Graphics")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute("QualitySettings.names")]
	public int graphicQuality;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(AntiAliasing))]
	public int antiAliasing;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(AmbientOcclusion))]
	public int ambientOcclusion;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(DepthOfField))]
	public int depthOfField;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(EyeAdaption))]
	public int eyeAdaption;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(Bloom))]
	public int bloom;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(ModelQuality))]
	public int modelDetail;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(TextureQuality))]
	public int textureQuality;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	public bool anisotropicTextures;
	
	/// <summary>
	/// This class declares no ShadowQuality enum of its own, so the name resolves to
	/// UnityEngine.ShadowQuality.
	/// </summary>
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(ShadowQuality))]
	public int shadowQuality;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Graphics)]
	[UIListViewDropdownAttribute(typeof(LightingQuality))]
	public int lightingQuality;
	
	/// <summary>
	/// Range limits only the inspector slider; code that writes these ints is not clamped.
	/// </summary>
	[Header("Sound")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Sound)]
	[Range( 0, 100 )]
	public int masterVolume;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Sound)]
	[Range( 0, 100 )]
	public int sfxVolume;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Sound)]
	[Range( 0, 100 )]
	public int musicVolume;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Sound)]
	[Range( 0, 100 )]
	public int voiceVolume;

	[Header("Controls")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewDropdownAttribute(typeof(PlayerInputType))]
	public int playerInputType;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[Range( 1, 100 )]
	public int mouseSensitivity;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	public bool mouseInvert;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[Range( 1, 100 )]
	public int controllerSensitivity;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	public bool controllerInvert;
	
	/// <summary>
	/// Each key binding is stored as the int value of a KeyCode, and every input field through
	/// inputChat follows the same pattern.
	/// </summary>
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputMoveForward;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputMoveBack;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputMoveLeft;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputMoveRight;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputSprint;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputFastWalk;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputAttack;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputInteract;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputAbility1;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputAbility2;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputGameMenu;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputScoreboard;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputFavourTable;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputCloseHints;
	
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Controls)]
	[UIListViewRemapControl(typeof(KeyCode))]
	public int inputChat;
	
	/// <summary>
	/// Unlike the Hints enum, this is a bool, and true means hints are turned off.
	/// </summary>
	[Header("Hints")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Hints)]
	public bool disableHints;
	
	[Header("Language")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Language)]
	[UIListViewDropdownAttribute("Language.types")]
	public int languageType = 0;
	
	/// <summary>
	/// The port is stored as text, so anything that uses it as a number has to parse it first.
	/// </summary>
	[Header("Advanced")]
	[UIListViewCategoryAttribute((int)SettingsConfigCategory.Advanced)]
	public string defaultServerPort = "7777";

	/// <summary>
	/// Every instance field in this class is public, so GetFields copies them all, while the
	/// private static aspect constants are skipped. All copied values are ints, bools or strings,
	/// so target shares no mutable data with source afterwards. Target is changed in place, and a
	/// null source or target makes the reflection calls throw.
	/// </summary>
	public static void Copy( SettingsConfig source, ref SettingsConfig target )
	{
		foreach( FieldInfo field in typeof(SettingsConfig).GetFields() )
		{
			field.SetValue( target, field.GetValue( source ) );
		}
	}
	
	/// <summary>
	/// Any value other than the two declared members, such as (AspectRatio)5, logs an error and
	/// returns 1, the ratio of a square.
	/// </summary>
	public static float GetAspectRatioFloat( AspectRatio aspectRatio )
	{
		if( aspectRatio == AspectRatio.Aspect16by10 )
		{
			return aspectRatioFloat16by10;
		}
		else if( aspectRatio == AspectRatio.Aspect16by9 )
		{
			return aspectRatioFloat16by9;
		}
		
		Debug.LogErrorFormat( "SettingsConfig::GetAspectRatioFloat - Cannot get AspectRatioFloat for value {0}", aspectRatio );
		
		return 1f;
	}
	
	/// <summary>
	/// Uses exact float equality, so only inputs that round to the stored constants match. Example:
	/// 1280/1024 = 1.25 matches neither, logs an error and falls back to Aspect16by9.
	/// </summary>
	public static AspectRatio GetAspectRatio( float aspectRatioFloat )
	{
		if( aspectRatioFloat == aspectRatioFloat16by10 )
		{
			return AspectRatio.Aspect16by10;
		}
		else if( aspectRatioFloat == aspectRatioFloat16by9 )
		{
			return AspectRatio.Aspect16by9;
		}
		
		Debug.LogErrorFormat( "SettingsConfig::GetAspectRatioFloat - Cannot get AspectRatio for value {0}", aspectRatioFloat );
		return AspectRatio.Aspect16by9;
	}

}

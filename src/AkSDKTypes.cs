public enum AkBankContent
{
	AkBankContent_StructureOnly,
	AkBankContent_All
};

/// Configuration type.
public enum AkChannelConfigType
{
	AK_ChannelConfigType_Anonymous = 0,		//< Anonymous mask.
	AK_ChannelConfigType_Standard = 0x1,	//< Standard configuration.
	AK_ChannelConfigType_Ambisonic = 0x2	//< Ambisonic configuration.
};

/// Curve interpolation types.
public enum AkCurveInterpolation
{
	/// <summary>
	/// Values count up from 0 by position, so Log3 is 0 and Exp3 is 8; inserting a curve shifts
	/// every later value.
	/// </summary>
	AkCurveInterpolation_Log3 = 0,                        // Logarithmic (x^(1/3))
	AkCurveInterpolation_Sine,                            // Sine(x*Pi/2)			
	AkCurveInterpolation_Log1,						      // Logarithmic (x^2)		
	AkCurveInterpolation_InvSCurve,					      // Inverse S-Curve
	AkCurveInterpolation_Linear,						  // x			
	AkCurveInterpolation_SCurve,						  // S-Curve
	AkCurveInterpolation_Exp1,						      // x^2			
	AkCurveInterpolation_SineRecip,					      // sin(x*Pi/2 + 3*Pi/2) +1	
	AkCurveInterpolation_Exp3,							  // x^3

	/// <summary>
	/// An alias of Exp3 (8), not a new member, so it takes no slot of its own.
	/// </summary>
	AkCurveInterpolation_LastFadeCurve = AkCurveInterpolation_Exp3, // Fade interpolation cannot be above this value

	/// <summary>
	/// Constant follows the alias and is 9, one past LastFadeCurve, so range checks on fades
	/// exclude it.
	/// </summary>
	AkCurveInterpolation_Constant						  // constant (used for things that are not faded)
};

/// Play action type when event is triggered
public enum AkActionOnEventType
{
	AkActionOnEventType_Stop = 0,
	AkActionOnEventType_Pause,
	AkActionOnEventType_Resume,
	AkActionOnEventType_Break,
	AkActionOnEventType_ReleaseEnvelope,
};

/// Bus type values.
public enum AkBusType
{
	/// <summary>
	/// Values start at 1, so a zeroed AkBusType matches no member.
	/// </summary>
	AkBusType_Master = 1,	//< Master bus type.
	AkBusType_Primary = 2	//< Primary bus type.
};

/// Pan rules
public enum AkPanningRule
{
	AkPanningRule_Speakers,
	AkPanningRule_Headphones
};

/// Panner type values.
public enum AkPannerType
{
	Ak2D = 0,
	Ak3D = 1
};

/// Informs if the positional information is game defined or user defined.
public enum AkPositionSourceType
{
	/// <summary>
	/// 0 is user defined, so a default-initialised field means user defined.
	/// </summary>
	AkUserDef = 0,			//Position source is User Defined
	AkGameDef = 1			//Position source is Game Defined
};

/// Sound quality.
public enum AkSoundQuality
{
	AkSoundQuality_High = 0,		//< High quality
	AkSoundQuality_Low = 1			//< Low quality
};

/// Color enumeration used for the Log.
public enum ErrorLevel
{
	ErrorLevel_Message = 1,			//< Only to be used is a message is compatible with all
	ErrorLevel_Error = 2,			//< Only to be used is a message is only an error
	/// <summary>
	/// All is Message | Error, 1 | 2 = 3.
	/// </summary>
	ErrorLevel_All = 3
};

/// Dynamic sequence type.
public enum DynamicSequenceType
{
	DynamicSequenceType_SampleAccurate,		///< Dynamic sequence type sample accurate.
	DynamicSequenceType_NormalTransition	///< Sequence type on bar.
};

/// Music grouping type.
public enum AkGroupType
{
	AkGroupType_Switch, ///< Grouping type Switch.
	AkGroupType_State	///< Grouping type State.
};

///	Structure holding the estimated AkCallbackType for the EventCallback.
///	It can be:
///	- AK_EndOfEvent : No extra information
///	- AK_Marker : AkMarkerCallbackInfo
///	- AK_Duration : AkDurationCallbackInfo
///	- AK_MusicSync : AkMusicSyncCallbackInfo
/// To know the type, you can:
///	- Cast it as you see fit
///	- test the AkCallbackType, which will indicate the real type of the callback
public struct AkEventCallbackMsg
{
	/// <summary>
	/// Check type before casting info; a wrong cast of the boxed object throws
	/// InvalidCastException.
	/// </summary>
	public AkCallbackType type;			// AkCallbackType
	public UnityEngine.GameObject sender; // GameObject that is calling this callback
	public object info;				// Information of the associated type
};

/// Used internally to hint at where we are currently in the bank query process
public enum PreparationType
{
    Preparation_Load,
    Preparation_Unload,
    Preparation_LoadAndDecode
};

/// AkChannelOrdering
public enum AkChannelOrdering
{
	/*Standard configuration orders (e.g. LFE index is always 3)*/
	ChannelOrdering_Standard = 0,		// Standard channel ordering defined by Wwise	
		/*Reproduces the channel masks returned by the Hardware*/
		/*Ascending value of channel mask (e.g. LFE index varies but is in the order L/C/R/Ls/Rs/LFE)*/
		ChannelOrdering_RunTime = 1,		// Standard channel ordering defined by the available speakers in the mix
};

/// Used to set the number of data points for multi-positionning
public enum MultiPositionType
{
	MultiPositionType_SingleSource = 0,
	MultiPositionType_MultiSources,
	MultiPositionType_MultiDirections
};

/// Used to set the number of data points for multi-positionning in UI
public enum MultiPositionTypeLabel
{
	Simple_Mode = 0,
	Large_Mode,
	MultiPosition_Mode
};

/// AkAudioAPI
/*!
* This is an enumerated type defining the audio APIs available with Wwise for PC, including the new WASAPI APO interface.
* \sa
* - \ref AkInitSettings::eAudioAPI
*/
public enum AkAudioAPI
{
	AkAPI_Wasapi = (1 << 0),
	AkAPI_XAudio2 = (1 << 1),
	AkAPI_DirectSound = (1 << 2),
	/// <summary>
	/// Default is the union of all API bits, 1 | 2 | 4 = 7; test one API with a bitwise AND.
	/// </summary>
	AkAPI_Default = AkAPI_Wasapi | AkAPI_XAudio2 | AkAPI_DirectSound
};

/// Node type values.
public enum AkNodeType
{
	AkNodeType_Default,     //< Default sound type (Sample based frames of data).
	AkNodeType_Bus			//< Audio bus type (Buffer based frames of data).
};

public enum AkAudioOutputType
{
	AkOutput_None          = 0,

	AkOutput_Dummy         = 1, ///< Dummy device.
	AkOutput_MergeToMain   = 2, ///< Merge to communication device as main output

	AkOutput_Main          = 3, ///< Main device.
	AkOutput_Secondary     = 4, ///< Secondary device.

	/// <summary>
	/// Counts the types 0 to 4; Plugin is 6, so it is outside that count.
	/// </summary>
	AkOutput_NumBuiltInOutputs = 5,  ///< Total number of built-in output device types. 

	AkOutput_Plugin        = 6
};

public enum AkGlobalCallbackLocation
{
	AkGlobalCallbackLocation_Register = 0x0001, ///< Called when a sound engine component is initialized
	AkGlobalCallbackLocation_Begin = 0x0002, ///< Called at the beginning of a frame
	AkGlobalCallbackLocation_PreProcessMessageQueueForRender = 0x0004, ///< Used internally to determine sample-accurate delays
	AkGlobalCallbackLocation_BeginRender = 0x0008, ///< Called just before iterating through all the active busses to trigger the audio rendering
	AkGlobalCallbackLocation_EndRender = 0x0010, ///< Called just after iterating through all the active busses and triggering the audio rendering, just before posting the callback delays
	AkGlobalCallbackLocation_End = 0x0020, ///< Called at the end of a frame, just before sending the audio buffers
	AkGlobalCallbackLocation_Term = 0x0040, ///< Called when the application is terminated

	/// <summary>
	/// Num is a count of seven locations, not a flag; ORing it in would set Register, Begin and the
	/// pre-process bit.
	/// </summary>
	AkGlobalCallbackLocation_Num = 7
};

/// Node metering flags.
public enum AkMeteringFlags
{
	AK_NoMetering = 0x00,						///< No metering.
	AK_EnableBusMeter_Peak = 0x01,				///< Peak metering (Must be present to control Peak or MaxPeak rendered on UI).
	AK_EnableBusMeter_TruePeak = 0x02,			///< True peak metering.
	AK_EnableBusMeter_RMS = 0x04,				///< RMS metering (Must be present to control meters rendered on UI).
	/// <summary>
	/// Each flag is one bit, so meters combine by OR; AK_NoMetering (0) means none.
	/// </summary>
	AK_EnableBusMeter_KPower = 0x10,			///< K Power metering.
};

public enum AkConnectionType
{
	/// <summary>
	/// Direct is 0 and cannot be tested with AND; compare it for equality.
	/// </summary>
	ConnectionType_Direct = 0,			//< Direct output.
	ConnectionType_GameDefSend = 0x01,	//< Game-defined send.
	ConnectionType_UserDefSend = 0x02,	//< User-defined send.
	ConnectionType_CrossDeviceSend = 0x04	//< Cross device send (must be user-defined).
};

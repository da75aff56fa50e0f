/// <summary>
/// Scope kinds for an RTPC value, numbered explicitly from 0 to 4.
/// </summary>
public enum RTPCValue_type
{
	RTPCValue_Default = 0,
	RTPCValue_Global = 1,
	RTPCValue_GameObject = 2,
	RTPCValue_PlayingID = 3,
	RTPCValue_Unavailable = 4,
}

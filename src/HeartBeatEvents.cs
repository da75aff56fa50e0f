/*
 * Posts one of two inspector-chosen Wwise events on this GameObject; PlayMiniBeat and PlayMaxiBeat
 * choose which.
 */
using static AK;
using UnityEngine;

public class HeartBeatEvents : MonoBehaviour
{
	[InspectorDropdown(typeof(uint), typeof(EVENTS))]
	[SerializeField]
	private uint onStateMiniBeatEvent = EVENTS.PLAY_HINTBOXOUT;

	[SerializeField]
	[InspectorDropdown(typeof(uint), typeof(EVENTS))]
	private uint onStateMaxiBeatEvent = EVENTS.PLAY_HINTBOXIN;

	public void PlayMiniBeat()
	{
		PlayBeat(onStateMiniBeatEvent);
	}

	public void PlayMaxiBeat()
	{
		PlayBeat(onStateMaxiBeatEvent);
	}

	private void PlayBeat(uint sound)
	{
		// Passing the GameObject makes it the event's emitter.
		AkSoundEngine.PostEvent(sound, base.gameObject);
	}
}

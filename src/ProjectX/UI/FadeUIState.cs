/*
 * Fade direction states; FADE_STATE_NONE is zero, the default for new fields.
 */
using UnityEngine;

namespace ProjectX.UI
{
	public enum FadeUIState
	{
		FADE_STATE_NONE,
		FADE_STATE_DOWN,
		FADE_STATE_UP
	};
}

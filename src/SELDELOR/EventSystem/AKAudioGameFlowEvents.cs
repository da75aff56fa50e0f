/*
 * Game flow points for audio events; Total is 4, the count before it.
 */
using UnityEngine;

namespace SELDELOR.EventSystem
{
	public enum AKAudioGameFlowEvents
	{
		None,
		GameStart,
		GameEnd,
		StartLevel,

		Total
	}

}

/*
 * Maps a UI timer event to its network message type: the 60- and 10-second round-end warnings have
 * their own types, and any other value gives StartGame.
 */
using UnityEngine;

namespace ProjectX.UI
{
	internal class UITimerEventConverter
	{
		internal static NetworkMessageType ConvertToNetworkMessageType(UITimerCallEvents inEvent)
		{
			switch (inEvent)
			{
			case UITimerCallEvents.RoundEnd60s:
				return NetworkMessageType.RoundEnd60;
			case UITimerCallEvents.RoundEnd10s:
				return NetworkMessageType.RoundEnd10;
			default:
				return NetworkMessageType.StartGame;
			}

		}
	}
}

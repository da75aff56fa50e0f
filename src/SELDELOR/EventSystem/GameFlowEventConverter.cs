/*
 * Maps the three audio game-flow events onto the matching event system IDs; any other input
 * returns EventID.None.
 */
using ProjectX.EventSystem;

namespace SELDELOR.EventSystem
{
	internal class GameFlowEventConverter
	{
		internal static ProjectX.EventSystem.EventID ConvertToEventID(AKAudioGameFlowEvents inEvent)
		{
			switch (inEvent)
			{
			case AKAudioGameFlowEvents.GameStart:
				return ProjectX.EventSystem.EventID.GameStart;
			case AKAudioGameFlowEvents.GameEnd:
				return ProjectX.EventSystem.EventID.GameEnd;
			case AKAudioGameFlowEvents.StartLevel:
				return ProjectX.EventSystem.EventID.StartLevel;
			}
			return ProjectX.EventSystem.EventID.None;
		}
	}
}

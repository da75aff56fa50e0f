/*
 * Reports this object's ability starts: an analytics event for the local player or server-driven
 * AI, and a recorded-game-action event for character abilities that carry one.
 */
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.Characters;
using ProjectX.EventSystem;
using UnityEngine;

namespace ProjectX.XAnalytics
{
	public class XAnalyticReporterAbilities : MonoBehaviour
	{
		private XActor myActor;
		// Use this for initialization
		void Awake ()
		{
				// The listener lasts for the object's whole lifetime and is removed in OnDestroy,
				// not on disable.
				EventHandler.RegisterEvent<Ability>(gameObject, "OnAbilityStart", OnAbilityStart);
		}

		void OnDestroy()
		{
			EventHandler.UnregisterEvent<Ability>(gameObject, "OnAbilityStart", OnAbilityStart);
		}

		void OnAbilityStart (Ability ability)
		{
			// The actor is fetched on the first ability start and cached; without one, nothing is
			// sent.
			if (myActor == null)
				myActor = gameObject.GetComponent<XActor>();
			
			if(ability != null && myActor != null)
            {
                if (myActor.IsLocalPlayerOrServerAI)
                {
                    AnalyticsManager.Instance.SendAbilityTriggered(myActor, ability);
                }
				
                // The stats event fires on every instance, whoever controls the actor, and is
                // skipped for none.
                if (ability is CharacterAbility characterAbility && characterAbility.RecordedGameActionType != GameStatsManager.RecordedGameActionTypes.none)
                {
                    EventHandler.ExecuteEvent<GameStatsManager.RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent),
                        characterAbility.RecordedGameActionType, myActor.netId.Value);
                }
            }
		}
	}
}

/*
 * Extends the character audio component for NPCs. It listens for global walking, fast-walking and
 * running events and sets the StepSpeed switch to Walk, FastWalk or Run, which shapes the footstep
 * sounds the base class posts. Listeners are added in Awake and removed in OnDestroy, so unlike
 * the base class's handlers they stay registered while the component is disabled.
 */
using UnityEngine;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;

namespace ProjectX.Audio {
    public class NPCAudioEvent : CharacterAudio
    {
        /// <summary>
        /// Sets GuardSimglish directly rather than through SwitchSound, with its own log message.
        /// </summary>
        public void SwitchGuardSimglish(string state) {
            if (debug) { DebugLog.Log(this, string.Format("Switch Guard Simglish - State: {0}", state)); }
            AkSoundEngine.SetSwitch("GuardSimglish", state, gameObject);
        }

		private void Awake(){

			RegisterEvents ();
		}

		private void OnDestroy(){
			UnregisterEvents ();
		}

		/// <summary>
		/// Registered without a GameObject, so every NPC instance receives every NPC movement
		/// event, and HandleNPCEvent filters by sender.
		/// </summary>
		void RegisterEvents(){
			EventHandler.RegisterEvent<GameObject, EnvironmentEvent> (Events.GetEventIDString (EventID.NPCWalking), HandleNPCEvent);
			EventHandler.RegisterEvent<GameObject, EnvironmentEvent> (Events.GetEventIDString (EventID.NPCFastWalking), HandleNPCEvent);
			EventHandler.RegisterEvent<GameObject, EnvironmentEvent> (Events.GetEventIDString (EventID.NPCRunning), HandleNPCEvent);
		}

		void UnregisterEvents(){
			EventHandler.UnregisterEvent<GameObject, EnvironmentEvent> (Events.GetEventIDString (EventID.NPCWalking), HandleNPCEvent);
			EventHandler.UnregisterEvent<GameObject, EnvironmentEvent> (Events.GetEventIDString (EventID.NPCFastWalking), HandleNPCEvent);
			EventHandler.UnregisterEvent<GameObject, EnvironmentEvent> (Events.GetEventIDString (EventID.NPCRunning), HandleNPCEvent);
		}

		/// <summary>
		/// A null sender is not filtered out and reaches every instance; IsChildOf also accepts the
		/// NPC's own transform. The switch keys off ev.EventType, not the event ID the call arrived
		/// on.
		/// </summary>
		void HandleNPCEvent(GameObject npcObj, EnvironmentEvent ev){
			// Only react to events raised by the NPC this component belongs to.
			if (npcObj != null && !transform.IsChildOf (npcObj.transform)) {
				return;
			}

			switch (ev.EventType) {
			case EnvironmentEventType.NPCWalking:
				SwitchSound ("StepSpeed", "Walk");
				break;
			case EnvironmentEventType.NPCFastWalking:
				SwitchSound ("StepSpeed", "FastWalk");
				break;
			case EnvironmentEventType.NPCRunning:
				SwitchSound ("StepSpeed", "Run");
				break;
				
			default:
				break;
			}
		}
    }
}

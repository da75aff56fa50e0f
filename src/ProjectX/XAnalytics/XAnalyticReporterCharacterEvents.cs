/*
 * Forwards a character's exposure and kill events to analytics and to the RecordedGameEvent stats
 * channel. Start chooses listeners by role: clients listen for a player's exposure value reaching
 * 100, and the server listens for exposure status changes. Players read kill outcomes from network
 * messages, while non-player actors on the server get stun and kill resolutions directly. All
 * listeners are global, so each handler matches the event's player or killer ID against this
 * actor's netId before acting.
 */
using UnityEngine;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Characters;
using SELDELOR.Utils;

namespace ProjectX.XAnalytics {
	public class XAnalyticReporterCharacterEvents : MonoBehaviour {

        private XActor myActor;

		/// <summary>
		/// Lazily fetched from this GameObject and fetched again while absent; the setter can
		/// override it.
		/// </summary>
		public XActor MyActor{
			get {
				if (myActor == null) {
					myActor = gameObject.GetComponent<XActor> ();
				}
				return myActor;
			} set {
				myActor = value;
			}
		}

		void Start () {

			if (!NetworkServer.active) {
				if (MyActor != null && MyActor.GetActorType () == XActor.XActorTypes.Player) {
					EventHandler.RegisterEvent<float,bool> (Events.GetEventIDString(EventID.ExposureValueChanged), OnExposureValueChanged);
				}
			} else {
				EventHandler.RegisterEvent<uint,bool> (Events.GetEventIDString(EventID.ExposureStatusChange), OnExposed);
			}

			if (MyActor != null) {
				if (MyActor.GetActorType () == XActor.XActorTypes.Player) {
					// Players register on both client and server; non-player actors register only
					// on the server.
					EventHandler.RegisterEvent<NetworkMessageData.MessageData> (Events.GetEventIDString (EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
				} else if (NetworkServer.active) {
					EventHandler.RegisterEvent<KillData> (Events.GetEventIDString (EventID.StunResolved), HandleBotKillEvent);
					EventHandler.RegisterEvent<KillData> (Events.GetEventIDString (EventID.KillResolved), HandleBotKillEvent);
				}
			}
		}

        /// <summary>
        /// Removes all five listeners without tracking which ones Start added.
        /// </summary>
        void OnDestroy() {
			EventHandler.UnregisterEvent<float,bool>(Events.GetEventIDString(EventID.ExposureValueChanged), OnExposureValueChanged);
			EventHandler.UnregisterEvent<uint,bool>(Events.GetEventIDString(EventID.ExposureStatusChange), OnExposed);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), HandleBotKillEvent);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), HandleBotKillEvent);
            EventHandler.UnregisterEvent<NetworkMessageData.MessageData>(Events.GetEventIDString(EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
        }

        /// <summary>
        /// Server path for non-player killers. Bit value 2 of killBonus marks the vignette bonus: a
        /// bonus of 6 gives 6 &amp; 2 = 2 and sends, while 5 gives 5 &amp; 2 = 0 and does not.
        /// Riposte kills of any kill type are recorded as shield_kill.
        /// </summary>
        private void HandleBotKillEvent(KillData killInfo) {

			if (MyActor != null && killInfo.killerID == MyActor.netId.Value) {

				if (killInfo.killType == KillType.KILL_QUARRY && (((int)killInfo.killBonus) & 2) > 0) { // KILL_BONUS_VIGNETTE
					AnalyticsManager.Instance.SendKillFromVignette (MyActor);
				}
				if (killInfo.isRiposte) {
					EventHandler.ExecuteEvent<GameStatsManager.RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent), GameStatsManager.RecordedGameActionTypes.shield_kill, MyActor.netId.Value);
				}
			}
		}

		/// <summary>
		/// Client counterpart of the vignette check, fed from parsed network messages, and applied
		/// only for the local player.
		/// </summary>
		private void HandleKillEvent(PlayerRewardRecordStub killInfo){

			if (MyActor != null && MyActor.isLocalPlayer && killInfo.killType == KillType.KILL_QUARRY && (((int)killInfo.bonuses) & 2) > 0) { // KILL_BONUS_VIGNETTE
				AnalyticsManager.Instance.SendKillFromVignette (MyActor);
			}
		}

		/// <summary>
		/// Server path: the exposed stat is recorded for any actor whose ID matches, but analytics
		/// is sent only for the local player or a server AI.
		/// </summary>
		void OnExposed (uint playerID, bool isExposed){

			if (isExposed && MyActor != null) {
				if (MyActor.netId.Value == playerID) {

					if (MyActor.IsLocalPlayerOrServerAI) {
						AnalyticsManager.Instance.SendPlayerExposed (MyActor);
					}

					EventHandler.ExecuteEvent<GameStatsManager.RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent), GameStatsManager.RecordedGameActionTypes.exposed, MyActor.netId.Value);
				} 
			}
		}

		/// <summary>
		/// Client path; a value of 100 or more counts as exposed, and every such change reports
		/// again.
		/// </summary>
		void OnExposureValueChanged(float newExposureValue, bool lerpToValue){
			if (newExposureValue >= 100.0f && MyActor != null && MyActor.isLocalPlayer && !NetworkServer.active) {	
				AnalyticsManager.Instance.SendPlayerExposed (MyActor);
				EventHandler.ExecuteEvent<GameStatsManager.RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent), GameStatsManager.RecordedGameActionTypes.exposed, MyActor.netId.Value);
			}
		}
			
		void OnReceivedNetworkMessage (NetworkMessageData.MessageData messageData)
		{	
			if (MyActor == null) {
				return;
			}

			// Messages without values are ignored. The seven kill and counter types are parsed
			// into a reward stub, and only stubs naming this actor as killer count.
			if (null != messageData.values) {
				switch (messageData.messageType) {
				case (NetworkMessageType.QuarryKill):
				case (NetworkMessageType.KilledByHunter):
				case (NetworkMessageType.KilledByQuarry):
				case (NetworkMessageType.HunterKill):
				case(NetworkMessageType.BeenCounteredByQuarry):
				case(NetworkMessageType.BeenCounteredByHunter):
				case(NetworkMessageType.BeenCountered):

					PlayerRewardRecordStub playerRewardRecordStub = PlayerRewardRecordStub.CreateFromMessageArray(messageData.messageType, messageData.values);
					if (playerRewardRecordStub.killerID == MyActor.netId.Value) {
						HandleKillEvent (playerRewardRecordStub);

						if (playerRewardRecordStub.riposte) {
							EventHandler.ExecuteEvent<GameStatsManager.RecordedGameActionTypes, uint>(Events.GetEventIDString(EventID.RecordedGameEvent), GameStatsManager.RecordedGameActionTypes.shield_kill, MyActor.netId.Value);
						}
					}

					break;

				default : 
					break;
				}
			}
		}
	}
}

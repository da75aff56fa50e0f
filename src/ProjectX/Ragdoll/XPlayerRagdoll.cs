/*
 * Player-specific ragdoll: once set up from a dead character, it sends that character a Hide
 * event, and if the character is the local player it points the camera at the ragdoll. On the
 * server it also listens for global humiliation start and stop events that carry a ragdoll net ID.
 * It changes the base class's interactor count only when that ID matches its own.
 */
using UnityEngine;
using ProjectX.EventSystem;
using ProjectX.Characters;
using ProjectX.Player;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;

namespace ProjectX.Ragdoll
{
    public class XPlayerRagdoll : XRagdoll
    {
        protected override void SetGameObjectName(CharacterType characterType, uint sourceNetID)
        {
            // Yields a name such as "XPlayerRagdoll (<enum name>) (12)" for a source net ID of 12,
            // which makes scene objects easy to tell apart.
            this.name = string.Format("XPlayerRagdoll ({0}) ({1})", characterType.ToString(), sourceNetID);
        }

        protected override void FinishSetupRagdoll(GameObject sourceCharacterGO)
        {
            if(debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("FinishSetupRagdoll"));

            // if the source character GO is a local player controlled character, hide the local model using the controller Hide() function
            XPlayer character = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(sourceCharacterGO);
            // Only an XPlayer source is handled; any other character gets neither the Hide event
            // nor a camera change.
            if (character != null)
            {
                EventHandler.ExecuteEvent(character.gameObject, Events.GetEventIDString(EventID.Hide));

                if (character.isLocalPlayer)
                {
                    UpdateCameraTarget(character);
                }
            }
        }
        
        public override void OnStartServer()
        {
            base.OnStartServer();

            // These events are global, so every player ragdoll on the server receives each one and
            // HumiliateEnabled filters by net ID.
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStarted), OnHumiliationStarted);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStopped), OnHumiliationStopped);
        }

        protected override void OnDestroy()
        { 
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStarted), OnHumiliationStarted);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStopped), OnHumiliationStopped);

            base.OnDestroy();
        }

        void OnHumiliationStarted(uint ragdollNetID)
        {
            HumiliateEnabled(ragdollNetID, true);
        }

        void OnHumiliationStopped(uint ragdollNetID)
        {
            HumiliateEnabled(ragdollNetID, false);
        }

        void HumiliateEnabled(uint ragdollNetID, bool enable)
        {
            // An unspawned ragdoll has an invalid netId and ignores every event. On a match, a
            // start increments and a stop decrements, so two overlapping humiliations keep the
            // count above zero until both stop.
            if(netId != NetworkInstanceId.Invalid)
            {
                if(ragdollNetID == netId.Value)
                {
                    if(enable)
                    {
                        IncrementInteractors();
                    }
                    else
                    {
                        DecrementInteractors();
                    }
                }
            }
        }
    }
}

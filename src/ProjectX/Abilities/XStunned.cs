/*
 * Holds a character in a stunned ability for stunDuration seconds. A Stun event on this object
 * reaches OnStunned, which on clients stuns at once. The server instead announces PlayerStunned
 * and waits for a StunResolved event carrying this object's net ID before stunning. Starting and
 * stopping the ability both clear the pending killer ID on the object's NPC and XPlayer
 * components, and a coroutine stops the ability when the duration ends.
 */
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using SELDELOR.Utils;
using ProjectX.Player;
using ProjectX.AI;

namespace ProjectX.Abilities
{
    public class XStunned : CharacterAbility
    {
        public bool debug = false;

        [UnityEngine.SerializeField]
        private float stunDuration = 3f;

        XPlayer player;
        
        NPC npc;

        private Coroutine disableAfterDelayCR;

        /// <summary>
        /// Player and NPC are looked up lazily and cached, and either may be absent; callers check
        /// for null.
        /// </summary>
        XPlayer Player
        {
            get
            {
                if(player == null)
	                player = Utility.GetComponentForType<XPlayer>(gameObject);
                return player;
            }
        }

        NPC NPC
        {
            get
            {
                if(npc == null)
	                npc = Utility.GetComponentForType<NPC>(gameObject);
                return npc;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            
            // Registered for the object's whole lifetime and removed in OnDestroy.
            EventHandler.RegisterEvent<KillData>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Stun ), OnStunned);
        }

        /// <summary>
        /// Zeroes DeathPendingKillerID on whichever of NPC and XPlayer exist; an object with both
        /// gets both cleared.
        /// </summary>
        void ResetDeathPending()
        {
            if (debug)
                DebugLog.Log(this, "ResetDeathPending");

            if (NPC != null)
                NPC.DeathPendingKillerID = 0;

            if (Player != null)
                Player.DeathPendingKillerID = 0;
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent<KillData>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Stun ), OnStunned);
            // Removed unconditionally because OnStunResolved may still be listening if no matching
            // resolution arrived before destruction.
            EventHandler.UnregisterEvent<KillData>(ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.StunResolved ), OnStunResolved);

            if (disableAfterDelayCR != null)
          	{
               	StopCoroutine(disableAfterDelayCR);
                disableAfterDelayCR = null;
           	}
        }
        
        protected override void AbilityStarted()
		{
            if (debug)
                DebugLog.Log(this, "Started");

			base.AbilityStarted();

            ResetDeathPending();

            m_AnimatorMonitor.DetermineStates();
            
			// A second start restarts the timer, so the stun lasts a full stunDuration from the
			// latest start.
			if (disableAfterDelayCR != null)
				StopCoroutine(disableAfterDelayCR);
			disableAfterDelayCR = StartCoroutine(DisableAfterDelay(stunDuration));
        }

        private System.Collections.IEnumerator DisableAfterDelay(float delay)
	    {
            yield return new WaitForSeconds(delay);
            
            // The coroutine field is cleared even when there is no CharacterAbilities reference to
            // stop through.
            if(CharacterAbilities != null)
                CharacterAbilities.TryStopAbility(this, true);
            disableAfterDelayCR = null;
        }

        protected override void AbilityStopped()
		{
            if (debug)
                DebugLog.Log(this, "Stopped");

			base.AbilityStopped();

            // Cleared again on stop so a killer recorded during the stun does not carry over.
            ResetDeathPending();
		}

        public override bool CanBeInterrupted()
        {
            return true;
        }

        public override bool Move()
        {
            return false;
        }

        private void OnStunned(KillData killData)
        {
            if (debug)
                DebugLog.Log(this, "OnStunned");

            if (NetworkServer.active)
            {
                // register for kill resolutin (XNetworkManager)
                EventHandler.RegisterEvent<KillData>(ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.StunResolved ), OnStunResolved);
                
                if (debug)
                    DebugLog.Log(this, "OnStunned - Waiting for KillResolved ...");

                // tell all clients that player was stunned
                XPlayer player = Utility.GetComponentForType<XPlayer>(this.gameObject);
                // PlayerStunned is announced only for objects with XPlayer, but NPCs still wait
                // for their StunResolved.
                if(player != null)
                    EventHandler.ExecuteEvent<KillData>( ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.PlayerStunned ), killData);
            }
            else
            {
                StunPlayer();
            }
        }

        private void OnStunResolved(KillData killData)
        {
            if (debug)
                DebugLog.Log(this, string.Format("OnStunResolved - Kill Type: {0}", killData.killType.ToString()));

            // Another character's stun was resolved; this one keeps waiting for its own.
            if (killData.deceasedID != Utility.GetComponentForType<NetworkIdentity>(this.gameObject).netId.Value)
                return;

            // Unregistered once its own resolution arrives, so later resolutions for the same ID
            // do not stun it again.
            EventHandler.UnregisterEvent<KillData>(ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.StunResolved ), OnStunResolved);

            StunPlayer();
        }

        /// <summary>
        /// Shared final step for the client path and the resolved server path: clear the pending
        /// killer, then start the ability, which runs AbilityStarted and its timer.
        /// </summary>
        void StunPlayer()
        {
            if (debug)
                DebugLog.Log(this, "StunPlayer");

            ResetDeathPending();

            // start the stun animation
            StartAbility();
        }
    }
}

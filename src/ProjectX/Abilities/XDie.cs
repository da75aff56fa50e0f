using SELDELOR.Utils;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.Ragdoll;
using ProjectX.AI;

namespace ProjectX.Abilities
{
    /// <summary>
    /// The character has died.
    /// </summary>
    public class XDie : CharacterAbility
    {
        public bool debug = false;

        [Tooltip("Specify a list of colliders which should be not be disabled if disable colliders is true")]
        [SerializeField] protected Collider[] m_IgnoreColliders;
        [Tooltip("Should the character use a ragdoll upon death?")]
        [SerializeField] protected bool m_RagdollDeath = true;
        [Tooltip("Physics material to apply to ragdoll colliders.")]
        [SerializeField] protected PhysicMaterial m_RagdollPhysicsMaterial;

        private bool m_CanStop;
        private KillData receivedData;
        private XPlayer player;
        private NPC npc;
        private XPlayer Player
        {
            get
            {
                if (player == null)
                {
                    player = Utility.GetComponentForType<XPlayer>(this.gameObject);
                }

                return player;
            }
        }

        private NPC NPC
        {
            get
            {
                if (npc == null)
                {
                    npc = Utility.GetComponentForType<NPC>(this.gameObject);
                }

                return npc;
            }
        }

        #region Overridden Ability Methods
        protected override void Awake()
        {
            base.Awake();

            // Registered in Awake rather than Start so a CharacterCreated raised before Start
            // still runs InitRagdoll.
            EventHandler.RegisterEvent<bool, bool>(this.gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.RegisterEvent<bool>(this.gameObject, Events.GetEventIDString(EventID.CharacterDestroyed), OnCharacterDestroyed);
        }

        /// <summary>
        /// Register any events as appropriate.
        /// </summary>
        protected override void Start()
        {
            EventHandler.RegisterEvent<KillData>(this.gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
        }

        /// <summary>
        /// Reset the pending death killer IDs.
        /// </summary>
        private void ResetDeathPending()
        {
            if (debug)
            {
                DebugLog.Log(this, "ResetDeathPending");
            }

            // Both are cleared because a character may carry an NPC, an XPlayer or neither;
            // whichever is present drops its pending killer.
            if (NPC != null)
            {
                NPC.DeathPendingKillerID = 0;
            }

            if (this.Player != null)
            {
                this.Player.DeathPendingKillerID = 0;
            }
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<KillData>(this.gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.UnregisterEvent<bool, bool>(this.gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.UnregisterEvent<bool>(this.gameObject, Events.GetEventIDString(EventID.CharacterDestroyed), OnCharacterDestroyed);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
        }

        /// <summary>
        /// The ability have started.
        /// </summary>
        protected override void AbilityStarted()
        {
            if (debug)
            {
                DebugLog.Log(this, "Started");
            }

            base.AbilityStarted();

            ResetDeathPending();

            // Death only ends through OnRespawn, which sets this back to true.
            m_CanStop = false;

            if (m_RagdollDeath)
            {
                // The animator is turned off so it does not fight the ragdoll; AbilityStopped
                // turns it back on.
                m_Animator.enabled = false;

                if (Player != null)
                {
                    // Depends on receivedData being set in FinishDeath before StartAbility; only a
                    // KILL_QUARRY kill allows the humiliation option.
                    bool canHumiliate = (receivedData.killType == KillType.KILL_QUARRY);

                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("StartPlayerRagdoll - PlayerID: {0}, KillerID: {1}, Kill Type: {2}, Can Humiliate: {3}, isServer: {4}", Player.PlayerID, receivedData.killerID, receivedData.killType, canHumiliate, NetworkServer.active));
                    }

                    PlayerCharacter character = Utility.GetComponentForType<PlayerCharacter>(this.gameObject);
                    if (character != null)
                    {
                        ProjectXRagdollManager.Instance.StartPlayerRagdoll(Player.gameObject, Player.PlayerID, receivedData.killerID, character.CharacterType, character.SkinIdx, receivedData.weaponType, canHumiliate);
                    }
                }
                else if (NPC != null)
                {
                    NPCCharacter character = Utility.GetComponentForType<NPCCharacter>(this.gameObject);
                    if (character != null)
                    {
                        ProjectXRagdollManager.Instance.StartNPCRagdoll(NPC.gameObject, NPC.netId.Value, receivedData.killerID, character.CharacterType, character.SkinIdx, receivedData.weaponType);
                    }
                }
            }
            else
            {
                // Immediately DetermineStates to ensure any ClipTransitionStates etc are handled directly
                m_AnimatorMonitor.DetermineStates();
            }
        }

        /// <summary>
        /// Can the ability be interrupted?
        /// </summary>
        /// <returns>False - death cannot be interrupted.</returns>
        public override bool CanBeInterrupted()
        {
            return false;
        }

        /// <summary>
        /// Is the ability able to stop?
        /// </summary>
        /// <returns>True if the ability can stop.</returns>
        public override bool CanStopAbility()
        {
            return m_CanStop;
        }

        /// <summary>
        /// Return the state which the animator should enter.
        /// </summary>
        /// <param name="layer">The layer of the sate.</param>
        /// <returns>The state that the animator should enter. Can be null.</returns>
        public override string GetDestinationState(int layer)
        {
            // A ragdoll death has no animator state, since the animator is disabled.
            if (m_RagdollDeath || layer != m_AnimatorMonitor.BaseLayerIndex)
            {
                return string.Empty;
            }

            return "Die.Die";
        }

        /// <summary>
        /// The ability has stopped.
        /// </summary>
        protected override void AbilityStopped()
        {
            if (debug)
            {
                DebugLog.Log(this, "Stopped");
            }

            base.AbilityStopped();
            ResetDeathPending();

            if (m_RagdollDeath)
            {
                m_Animator.enabled = true;
            }
        }

        /// <summary>
        /// Can the ability use inverse kinematics?
        /// </summary>
        /// <returns>True if the ability can use inverse kinematics.</returns>
        public override bool CanUseIK(int layer)
        {
            return false;
        }

        /// <summary>
        /// Executed after every other ability - disable character movement. 
        /// </summary>
        /// <returns>False - no other abilities should be executed.</returns>
        public override bool Move()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// The character has died.
        /// </summary>
        private void OnDeath(KillData killData)
        {
            if (debug)
            {
                DebugLog.Log(this, "OnDeath");
            }

            // The server waits for the GameManager to resolve scoring before finishing the death;
            // clients use the kill data they receive as it is.
            if (NetworkServer.active)
            {
                // We need to know who to award points to for this kill
                EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);

                if (debug)
                {
                    DebugLog.Log(this, "OnDeath - Waiting for KillResolved ...");
                }

                // Checks for an XPlayer anywhere the utility finds one; anything without one
                // counts as an NPC kill.
                XPlayer player = Utility.GetComponentForType<XPlayer>(this.gameObject);
                if (player != null)
                {
                    // Tell the GameManager a player has been killed to gather up the score we need to attribute
                    EventHandler.ExecuteEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), killData);
                }
                else
                {
                    EventHandler.ExecuteEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), killData);
                }
            }
            else
            {
                FinishDeath(killData);
            }
        }

        /// <summary>
        /// Called on the server when the kill has been resolved.
        /// </summary>
        /// <param name="killData">The resolved kill data.</param>
        private void OnKillResolved(KillData killData)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("OnKillResolved - Kill Type: {0}", killData.killType.ToString()));
            }

            // No longer need to listen for this
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);

            FinishDeath(killData);
        }

        private void FinishDeath(KillData killData)
        {
            if (debug)
            {
                DebugLog.Log(this, "FinishDeath");
            }

            ResetDeathPending();

            // Listen for the respawn event so the ability can be stopped.
            EventHandler.RegisterEvent(this.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);

            // Save the killData No need to pass this over as local from here on
            receivedData = killData;

            // Start the death ability.
            StartAbility();
        }

        /// <summary>
        /// The character has respawned.
        /// </summary>
        private void OnRespawn()
        {
            if (debug)
            {
                DebugLog.Log(this, "OnRespawn");
            }

            EventHandler.UnregisterEvent(this.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);

            // Cleared before the stop request because CanStopAbility returns m_CanStop and would
            // otherwise block the stop.
            m_CanStop = true;

            if (this.CharacterAbilities != null)
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }

        /// <summary>
        /// Initializes the ragdoll.
        /// </summary>
        private void InitRagdoll()
        {
            if (m_RagdollDeath)
            {
                if (debug)
                {
                    DebugLog.Log(this, "Init Ragdoll");
                }

                // We need to grab the colliders from the gameObject's body. For instance: These Colliders will be parented
                // under the "Robot Man/Body" instead of just the "Robot Man" object.
                Transform t = this.transform;
                BaseCharacter character = this.GetComponent<BaseCharacter>();
                if (character != null)
                {
                    if (character.BodyObj != null)
                    {
                        t = character.BodyObj.transform;
                    }
                    else
                    {
                        Debug.LogError("XDie::InitRagdoll - BaseCharacter BodyObj is not valid; will have issues with the interaction CapsuleCollider!");
                    }
                }
                else
                {
                    Debug.LogError("XDie::InitRagdoll - Could not get BaseCharacter; will have issues with the interaction CapsuleCollider!");
                }

                // Includes inactive children so colliders on parts that are hidden now are also
                // moved to the ragdoll layer.
                Collider[] colliders = t.GetComponentsInChildren<Collider>(true);

                // Don't change the CharacterController's collider.
                Collider characterCollider = null;
                RigidbodyCharacterController rbc = t.GetComponent<RigidbodyCharacterController>();
                if (rbc != null)
                {
                    characterCollider = rbc.CapsuleCollider;
                }
                else
                {
                    characterCollider = GetComponent<CharacterController>();
                }

                for (int i = 0; i < colliders.Length; i++)
                {
                    // The root object and the movement collider keep their layers so the
                    // controller still collides normally.
                    if (colliders[i].gameObject == this.gameObject || colliders[i] == characterCollider)
                    {
                        continue;
                    }

                    // Should the collider be ignored? If so ignore it!
                    int j = 0;
                    bool ignoreCollider = false;
                    // Linear search; m_IgnoreColliders must be assigned, even as an empty array,
                    // or this throws.
                    while (j < m_IgnoreColliders.Length)
                    {
                        if (colliders[i] == m_IgnoreColliders[j])
                        {
                            ignoreCollider = true;
                            break;
                        }
                        j++;
                    }
                    if (ignoreCollider)
                    {
                        continue;
                    }

                    // Leave colliders on layer 16 as they are.
                    if (colliders[i].gameObject.layer == 16)
                    {
                        continue;
                    }

                    colliders[i].gameObject.layer = 9;
                }
            }
        }

        #region Event Handling
        /// <summary>
        /// Called when the Character is Created - but before Character Visible.
        /// Can't create the Ragdoll before then - as character is disabled
        /// </summary>
        /// <param name="bChange">If true, the character has just been switched (i.e. New Character or Character Skin).</param>
        /// <param name="forceShow">Force the camera to show.</param>
        private void OnCharacterCreated(bool bChange, bool forceShow)
        {
            InitRagdoll();
        }

        /// <summary>
        /// Called when the Character is Destroyed.
        /// </summary>
        /// <param name="bChange">If true, the character has just been switched (i.e. New Character or Character Skin).</param>
        private void OnCharacterDestroyed(bool bChange)
        {
        }
        #endregion
    }
}

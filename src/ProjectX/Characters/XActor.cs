/*
 * A networked base for characters that tracks three things: a hidden flag synchronised from server
 * to clients, a smoothed velocity with a moving flag, and a killer id that expires ten seconds
 * after it is set. Enable switches the interaction collider, BaseCharacter and CharacterController
 * together. On the server it also stores the inverse as the hidden flag. Clients apply that flag
 * when they start, and updates arrive through OnDeserialize. OnSerialize and OnDeserialize must
 * stay in step, with dirty bit 1 as the only synchronised field.
 */
namespace ProjectX.Characters
{
    using ProjectX.Interactions;
    using ProjectX.Networking;
    using System;
    using UnityEngine;
    using UnityEngine.Networking;

    public abstract class XActor : NetworkBehaviour
    {
        /// <summary>
        /// The number of seconds after the last set at which DeathPendingKillerID reads back as 0.
        /// </summary>
        private const float PENDING_KILLER_EXPIRE_TIME = 10f;
        public bool debug;
        /// <summary>
        /// Compared as a squared speed, so 0.1 is checked as 0.01 against the velocity's
        /// sqrMagnitude.
        /// </summary>
        [SerializeField, Tooltip("Threshold below which the player is deemed to be stationary.")]
        private float movementThreshold = 0.1f;
        [SerializeField]
        protected bool isAIControlled = false;
        private Vector3 m_Velocity = Vector3.zero;
        private Vector3 prevPosition;
        /// <summary>
        /// 0 means no pending killer.
        /// </summary>
        private uint deathPendingKillerID = 0;
        private double timePendingKillerLastSet = 0.0;
        /// <summary>
        /// Written through Network_isHidden, which marks dirty bit 1. The hook runs when a change
        /// is read in OnDeserialize.
        /// </summary>
        [SyncVar(hook="IsHiddenChanged")]
        protected bool _isHidden;
        private bool isMoving;

        protected XActor()
        {
        }

        /// <summary>
        /// Warns when no client is active; otherwise it stores the value through the
        /// Network_isHidden setter.
        /// </summary>
        [UnityEngine.Networking.Client]
        protected void IsHiddenChanged(bool newIsHidden)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.Characters.XActor::IsHiddenChanged(System.Boolean)' called on server");
            }
            else
            {
                if (this.debug)
                {
                    SELDELOR.Utils.DebugLog.Log(this, "IsHiddenChanged: " + newIsHidden.ToString());
                }
                this.Network_isHidden = newIsHidden;
            }
        }

        internal virtual XActorTypes GetActorType()
        {
            return XActorTypes.None;
        }

        protected virtual void RemoveServerOnlyComponents()
        {
        }

        /// <summary>
        /// Actors on a non-server client apply the hidden state to their own components. When no
        /// server is active, the hook then runs with the current value.
        /// </summary>
        protected void SetClientEnabledForHidden()
        {
            if (!base.isServer)
            {
                this.Enable(!this.IsHidden);
            }
            if (!NetworkServer.active)
            {
                this.IsHiddenChanged(this.IsHidden);
            }
        }

        protected abstract void SetUpGameObjectName();
        /// <summary>
        /// Switches the interaction collider, the character and the controller, in that order. On
        /// the server, enabling marks the actor visible and disabling marks it hidden, and that
        /// change reaches clients as dirty bit 1.
        /// </summary>
        protected virtual void Enable(bool enable)
        {
            if (this.debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "Enable: " + enable.ToString());
            }
            this.EnableInteraction(enable);
            this.EnableCharacter(enable);
            this.EnableCharacterController(enable);
            if (base.isServer)
            {
                this.Network_isHidden = !enable;
            }
        }

        /// <summary>
        /// Only the interaction collider is toggled; a missing CharacterInteractable or collider is
        /// ignored.
        /// </summary>
        protected virtual void EnableInteraction(bool enable)
        {
            CharacterInteractable componentForType = Opsive.ThirdPersonController.Utility.GetComponentForType<CharacterInteractable>(base.gameObject);
            if ((componentForType != null) && (componentForType.InteractionCollider != null))
            {
                componentForType.InteractionCollider.enabled = enable;
            }
        }

        private void EnableCharacter(bool enable)
        {
            BaseCharacter componentForType = Opsive.ThirdPersonController.Utility.GetComponentForType<BaseCharacter>(base.gameObject);
            if (componentForType != null)
            {
                componentForType.Enable(enable);
            }
        }

        private void EnableCharacterController(bool enable)
        {
            CharacterController componentForType = Opsive.ThirdPersonController.Utility.GetComponentForType<CharacterController>(base.gameObject);
            if (componentForType != null)
            {
                componentForType.enabled = enable;
            }
        }

        protected virtual void FixedUpdate()
        {
            this.UpdateVelocity();
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Server-only components are removed only where this process is not the server, so a host
        /// keeps them.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();
            if (!base.isServer)
            {
                this.RemoveServerOnlyComponents();
            }
            this.SetClientEnabledForHidden();
        }

        /// <summary>
        /// With forceAll, only the bool is written. Otherwise the dirty mask comes first, followed
        /// by the bool only when bit 1 is set. With nothing dirty the mask is still written and
        /// false is returned.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(this._isHidden);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1) != 0)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(this._isHidden);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }

        protected virtual void Start()
        {
            this.SetUpGameObjectName();
            // Seeds the previous position so the first velocity sample is not measured from the
            // origin.
            this.prevPosition = base.transform.position;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Moves the velocity a quarter of the way toward the raw speed each fixed step. From rest,
        /// a 0.1 move in a 0.02 s step gives a raw 5 units/s and a smoothed 1.25, which already
        /// counts as moving with the default threshold.
        /// </summary>
        private void UpdateVelocity()
        {
            this.m_Velocity = Vector3.Lerp(this.m_Velocity, (base.transform.position - this.prevPosition) / Time.fixedDeltaTime, 0.25f);
            this.isMoving = this.m_Velocity.sqrMagnitude > (this.movementThreshold * this.movementThreshold);
            this.prevPosition = base.transform.position;
        }

        /// <summary>
        /// The initial state sets the field directly without the hook. Later updates read the mask
        /// and pass the value to the hook.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                this._isHidden = reader.ReadBoolean();
            }
            else
            {
                int num = (int) reader.ReadPackedUInt32();
                if ((num & 1) != 0)
                {
                    this.IsHiddenChanged(reader.ReadBoolean());
                }
            }
        }

        /// <summary>
        /// On a host, the hook runs once before the value is stored, with the guard preventing
        /// re-entry while it runs. SetSyncVar then records the value under dirty bit 1.
        /// </summary>
        public bool Network_isHidden
        {
            get
            {
                return this._isHidden;
            }
            set
            {
                bool flag = value;
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    this.IsHiddenChanged(value);
                    base.syncVarHookGuard = false;
                }
                base.SetSyncVar<bool>(flag, ref this._isHidden, 1);
            }
        }

        public abstract bool IsAlive { get; }

        public abstract bool HasValidConnectionToClient { get; }

        public bool IsHidden
        {
            get
            {
                return this._isHidden;
            }
        }

        public bool IsMoving
        {
            get
            {
                return this.isMoving;
            }
        }

        public bool IsLocalPlayerOrServerAI
        {
            get
            {
                // True for the local player's own actor, or for an AI actor when running on the
                // server.
                return (base.isLocalPlayer || (this.isAIControlled && base.isServer));
            }
        }

        public bool IsAIControlled
        {
            get
            {
                return this.isAIControlled;
            }
        }

        /// <summary>
        /// A read expires a stale id: if it was set at Time.time 100, any read after 110 returns 0
        /// and clears the field. Setting refreshes the timestamp even when the value is unchanged.
        /// Setting an actor's own netId is logged and ignored.
        /// </summary>
        public uint DeathPendingKillerID
        {
            get
            {
                if ((this.deathPendingKillerID != 0) && ((this.timePendingKillerLastSet + 10.0) < Time.time))
                {
                    this.deathPendingKillerID = 0;
                }
                return this.deathPendingKillerID;
            }
            set
            {
                if (value == base.netId.Value)
                {
                    Debug.LogErrorFormat(base.gameObject, "{0}'s DeathPendingKillerID being set to themselves ({1})!", new object[] { base.name, base.netId.Value });
                }
                else
                {
                    if ((this.deathPendingKillerID != value) && this.debug)
                    {
                        Debug.LogFormat(base.gameObject, "{0}'s DeathPendingKillerID Change from {1} to {2}", new object[] { base.name, this.deathPendingKillerID, value });
                    }
                    this.timePendingKillerLastSet = Time.time;
                    this.deathPendingKillerID = value;
                }
            }
        }

        /// <summary>
        /// Setting it changes the displacement used by the next velocity sample.
        /// </summary>
        public Vector3 PrevPosition
        {
            get
            {
                return this.prevPosition;
            }
            set
            {
                this.prevPosition = value;
            }
        }

        public enum XActorTypes
        {
            None,
            NPC,
            Guard,
            Player,
            Bot,
            Total
        }
    }
}

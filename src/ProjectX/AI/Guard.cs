#if !UNITY_ANDROID && !UNITY_SERVER && !UNITY_IOS
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.Abilities;
using Opsive.ThirdPersonController;
using SELDELOR.AI;
using SELDELOR.AI.Pathing;
using SELDELOR.Utils;
using ProjectX.Characters;
using ProjectX.Player;
using ProjectX.Networking;
using ProjectX.EventSystem;
using ProjectX.AI.UtilitySync;

namespace ProjectX.AI
{
    /// <summary>
    /// An actor that represents a guard.
    /// </summary>
    public class Guard : XActor
    {
        [SerializeField] private GuardData guardData = null;

        /// <summary>
        /// [SERVER] The network ID of the player that the guard has arrested if any.
        /// </summary>
        [SyncVar(hook="OnArrestedPlayerChanged")]
        private uint arrestedPlayer = 0;

        /// <summary>
        /// [SERVER] The current caution status of the guard.
        /// </summary>
        [SyncVar(hook="OnGuardStatusChanged")]
        private CautionStatus currentStatus = CautionStatus.GuardWatching;

        [Header("Gizmo Settings")]
        public bool debugGizmos = true;

        /// <summary>
        /// Gets the guard's data.
        /// </summary>
        public GuardData GuardData
        {
            get { return guardData; }
        }

        /// <summary>
        /// Gets this guard's network ID.
        /// </summary>
        public uint GuardID
        {
            get { return netId.Value; }
        }

        public override bool IsAlive
        {
            get { return true; }
        }

        public override bool HasValidConnectionToClient
        {
            // Guards do not have client connections.
            get { return false; }
        }

        /// <summary>
        /// Gets the network ID of the player that the guard has arrested.
        /// This is '0' if they have not are not arrested anyone.
        /// </summary>
        public uint ArrestedPlayer
        {
            get { return arrestedPlayer; }
        }

        private void Awake()
        {
            if(guardData == null)
                Debug.LogErrorFormat("No GuardData linked to {0}.", this.name);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Unregister();

            EventHandler.UnregisterEvent(this.gameObject,
                Events.GetEventIDString(EventID.UpdateGuardStatus),
                ServerUpdateGuardStatus);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            Register();
            EventHandler.RegisterEvent(this.gameObject,
                Events.GetEventIDString(EventID.UpdateGuardStatus),
                ServerUpdateGuardStatus);

            BehaviorDesigner.Runtime.BehaviorTree bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            if(bt != null)
                bt.EnableBehavior();
            else
                Debug.LogErrorFormat("{0} has no BehaviourTree component, which must exist on the server!", this.name);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            if(!isServer)
            {
                Register();
            }
        }

        /// <summary>
        /// [SERVER] Sets the arrested player.
        /// </summary>
        public void SetArrestedPlayer(uint id)
        {
            if(debug)
                Debug.LogFormat("Guard::SetArrestedPlayer - {0} setting arrested player to {1}.", this.name, id);

            // Set the previous arrest ability to not have an arrested player.
            if(arrestedPlayer > 0)
                SetGuardInArrestedAbility(arrestedPlayer, true);

            arrestedPlayer = id;

            // Set the new arrested player of the guard.
            if(arrestedPlayer > 0)
                SetGuardInArrestedAbility(id, false);
        }

        /// <summary>
        /// Gets the guard's current caution status.
        /// </summary>
        public CautionStatus GetGuardStatus()
        {
            return currentStatus;
        }

        /// <summary>
        /// Checks if the guard is currently disabled by an ability like FallAsleep.
        /// </summary>
        /// <returns>The time remaining for the disable if any.</returns>
        public float GetDisabledTimeRemaining()
        {
            FallAsleep fallAsleepAbility = Utility.GetComponentForType<FallAsleep>(this.gameObject);
            if(fallAsleepAbility != null && fallAsleepAbility.IsActive == true)
            {
                return fallAsleepAbility.SleepTimeRemaining;
            }
            PerformArrest arrestAbility = Utility.GetComponentForType<PerformArrest>(this.gameObject);
            if(arrestAbility != null && arrestAbility.IsActive == true)
            {
                return arrestAbility.ArrestTimeRemaining;
            }

            // No match to a disable.
            return 0f;
        }

        protected override void SetUpGameObjectName()
        {
            string baseName = this.name;
            this.name = baseName + " (id: " + GuardID + ")";
        }

        /// <summary>
        /// Attempts to add this guard to the GuardManager.
        /// </summary>
        private void Register()
        {
            if(GuardManager.Instance != null)
            {
                GuardManager.Instance.AddGuard(this.GuardID, this);
            }
            else
            {
                Debug.LogWarningFormat(this.gameObject, "Failed to register {0} to the GuardManager as there is none present in the scene.",
                this.name);
            }
        }

        /// <summary>
        /// Removes this Guard from the GuardManager.
        /// </summary>
        private void Unregister()
        {
            if(GuardManager.Instance != null)
            {
                GuardManager.Instance.RemoveGuard(this.GuardID);
            }
        }
        
        /// <summary>
        /// Removes any server only guard components that it shouldn't need.
        /// </summary>
        protected override void RemoveServerOnlyComponents()
        {
            // Remove any CLIENT only components.
            AIAnimator animator = GetComponent<AIAnimator>();
            if(animator)
            {
                GameObject.Destroy(animator);
            }

            // Get rid of the UtilitySync.
            GuardUtilitySync sync = GetComponent<GuardUtilitySync>();
            if(sync)
            {
                GameObject.Destroy(sync);
            }

            // We don't need the behaviour tree anymore.
            BehaviorDesigner.Runtime.BehaviorTree tree = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            if(tree)
            {
                GameObject.Destroy(tree);
            }

            GuardSenses senses = GetComponent<GuardSenses>();
            if(senses)
            {
                GameObject.Destroy(senses);
            }

            GuardSight guardSight = GetComponent<GuardSight>();
            if(guardSight)
            {
                GameObject.Destroy(guardSight);
            }

            PatrollingAgent patrol = GetComponent<PatrollingAgent>();
            if(patrol)
            {
                GameObject.Destroy(patrol);
            }

            NavMeshAgentBridge navmesh = GetComponent<NavMeshAgentBridge>();
            if(navmesh)
            {
                GameObject.Destroy(navmesh);
            }

            UnityEngine.AI.NavMeshAgent nmAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            if(nmAgent)
            {
                GameObject.Destroy(nmAgent);
            }
        }

        /// <summary>
        /// [SERVER] Updates the Guard Status based on the guard's abilities and chase target.
        /// </summary>
        [Server]
        private void ServerUpdateGuardStatus()
        {
            // Determine status.
            CautionStatus internalGuardStatus;
            PerformArrest arrestAbility = Utility.GetComponentForType<PerformArrest>(this.gameObject);
            if(arrestAbility != null && arrestAbility.IsActive == true)
            {
                internalGuardStatus = CautionStatus.GuardArresting;
            }
            else
            {
                GuardUtilitySync utilitySync = Utility.GetComponentForType<GuardUtilitySync>(this.gameObject);
                if(utilitySync != null && utilitySync.ChasePlayerGO != null)
                {
                    internalGuardStatus = CautionStatus.GuardChasing;
                }
                else
                {
                    // Determine if asleep?
                    FallAsleep fallAsleepAbility = Utility.GetComponentForType<FallAsleep>(this.gameObject);
                    if (fallAsleepAbility != null && fallAsleepAbility.IsActive == true)
                    {
                        internalGuardStatus = CautionStatus.GuardSleeping;
                    }
                    else // Guarding!
                    {
                        internalGuardStatus = CautionStatus.GuardWatching;
                    }
                }
            }
                
            // Check for updates.
            if(internalGuardStatus != currentStatus)
            {
                if(debug)
                    Debug.LogFormat(this.gameObject, "Guard::ServerUpdateGuardStatus - Guard {0} changing from {1} to {2}.", this.GuardID, this.currentStatus.ToString(), internalGuardStatus.ToString());
                currentStatus = internalGuardStatus;

                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GuardStatusChanged), GuardID, currentStatus);
            }
        }

        /// <summary>
        /// Invokes the OnGuardStatusChanged EventSystem delegates for subscribers.
        /// </summary>
        /// <param name="newStatus">The new guard status that has been applied.</param>
        private void OnGuardStatusChanged(CautionStatus newStatus)
        {
            currentStatus = newStatus;
            if(!NetworkServer.active)
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GuardStatusChanged), GuardID, currentStatus);
        }

        /// <summary>
        /// SyncVar hook.
        /// Invoked when the arrestedPlayer variable is set from a SyncVar update.
        /// </summary>
        /// <param name="newID"></param>
        private void OnArrestedPlayerChanged(uint newID)
        {
            if(!isServer && arrestedPlayer != 0)
                SetGuardInArrestedAbility(arrestedPlayer, true); // Remove from previous arrest ability.

            if(debug)
                Debug.LogFormat("Guard::OnArrestedPlayerChanged - {0} setting arrested player to {1}.", this.name, newID);
            arrestedPlayer = newID;
            if(!isServer && arrestedPlayer != 0)
                SetGuardInArrestedAbility(arrestedPlayer, false); // Set arrested player in new arrest ability.
        }

        /// <summary>
        /// Sets the guard's ID in the PerformArrest ability of the player with the given network ID.
        /// This can be used to set and unset the arrest.
        /// </summary>
        /// <param name="playerID">The network ID of the player with the ability to set.</param>
        /// <param name="unset">Whether or not to unset the ID, ie sets to 0.</param>
        private void SetGuardInArrestedAbility(uint playerID, bool unset)
        {
            // Update the PerformArrest ability on the player.
            if (PlayerManager.Instance != null)
            {
                XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);
                if (player)
                {
                    Arrested arrestedAbility = Utility.GetComponentForType<Arrested>(player.gameObject);
                    if (arrestedAbility)
                    {
                        if (unset)
                        {
                            arrestedAbility.SetArrestingGuardID(0);
                        }
                        else
                        {
                            arrestedAbility.SetArrestingGuardID(this.netId.Value);
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat(player.gameObject, "Player {0} does not appear to have an Arrested ability attached?", player.PlayerID);
                    }
                }
                else
                {
                    Debug.LogErrorFormat(this.gameObject, "Guard::SetGuardInArrestedAbility - {0} failed to find player with ID {1}", this.name, playerID);
                }
            }
        }

        internal override XActorTypes GetActorType()
        {
            return XActorTypes.Guard;
        }

        public void OnDrawGizmos()
        {
        }
    }
}
#endif

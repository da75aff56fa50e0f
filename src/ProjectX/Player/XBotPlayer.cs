/*
 * Specializes the networked player for bots. The server runs a BehaviorTree that is switched on at
 * game start and off at game end through globally registered events. Clients strip the AI and
 * navigation components they do not use. A synced display name reaches clients through a hook that
 * stores it and raises a PlayerNameSet event with the bot's PlayerID. Respawn restarts the tree on
 * the server, moves the transform, warps the NavMeshAgent there, and re-enables the capsule
 * collider and interaction.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using BehaviorDesigner.Runtime;
using UnityEngine.AI;
using UnityEngine.Rendering;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ProjectX.AI;
using ProjectX.AI.UtilitySync;
using ProjectX.Abilities;
using ProjectX.EventSystem;
using ProjectX.Characters;

namespace ProjectX.Player {
    // XBotPlayer is derived from XPlayer class, as the particular player type for BOTS
    public class XBotPlayer : XPlayer {

        /// <summary>
        /// Assigned in the inspector; it may be null, which CanMove tolerates.
        /// </summary>
        [Tooltip("Player's Abilities component.")]
        [SerializeField] private CharacterAbilities m_Abilities;

        // displayName is used to set the name displayed in the UI
        [SyncVar (hook = "OnDisplayNameChanged")]
        private string displayName = "Bot";

        [Header ("Gizmo Settings")]
        public bool debugGizmos = true;

        private int debugSpawnSequenceIndex = 0;

        // Fetch display name
        public string DisplayName {
            get { return displayName; }
        }

        /// <summary>
        /// With a SyncVar hook, the networking layer calls this on clients instead of assigning the
        /// field. The hook therefore stores the new value itself before announcing it to listeners
        /// along with PlayerID.
        /// </summary>
        [Client]
        void OnDisplayNameChanged(string newDisplayName) {
            displayName = newDisplayName;
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.PlayerNameSet), this.PlayerID, this.displayName);
        }

        /// <summary>
        /// Assigning on the server marks the SyncVar dirty so clients receive it through
        /// OnDisplayNameChanged. The server itself raises no name event here.
        /// </summary>
        public void SetDisplayName(string value) {
            this.displayName = value;
        }

        public int DebugSpawnSequenceIndex { 
            get { return debugSpawnSequenceIndex; }
            set { debugSpawnSequenceIndex = value; }
        }
        
        public override void OnStartClient() {
            base.OnStartClient();
        }

        /// <summary>
        /// Game start and end handlers are registered only on the server, where the BehaviorTree
        /// runs.
        /// </summary>
        public override void OnStartServer() {
            base.OnStartServer();
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        /// <summary>
        /// Unregistering on destroy keeps the global event handler from calling into a destroyed
        /// bot.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        private void OnGameStart() {
            // enable the BehaviorTree - Bots do not use the ThirdPersonController AI via NetworkController
            BehaviorTree tree = this.GetComponent<BehaviorTree>();
            if (tree != null) {
                tree.EnableBehavior();
            } else {
                Debug.LogErrorFormat("XBotPlayer::OnGameStart - {0} has no BehaviourTree component, which must exist on the server!", this.name);
            }

            // PrevPosition is reset to the bot's position when the game begins.
            PrevPosition = transform.position;
        }
    
        private void OnGameEnd() {
            BehaviorTree tree = this.GetComponent<BehaviorTree>();
            if (tree != null) {
                tree.DisableBehavior();
            } else {
                Debug.LogErrorFormat("XBotPlayer::OnGameEnd - {0} has no BehaviourTree component, which must exist on the server!", this.name);
            }
        }

        // This is executed directly after regular Awake, but only on the client to remove components
        // which the client doesn't need
        protected override void RemoveServerOnlyComponents() {
            // Each component is destroyed only if present; Destroy takes effect at the end of the
            // frame rather than immediately.
            AIAnimator aiAnimator = this.GetComponent<AIAnimator>();
            if (aiAnimator)
                Destroy(aiAnimator);

            PlayerBotUtilitySync botUtilitySync = this.GetComponent<PlayerBotUtilitySync>();
            if (botUtilitySync)
                Destroy(botUtilitySync);

            BehaviorTree tree = this.GetComponent<BehaviorTree>();
            if (tree)
                Destroy(tree);

            BotPathHelper botPath = this.GetComponent<BotPathHelper>();
            if (botPath)
                Destroy(botPath);

            NavMeshObstacle obstacle = this.GetComponent<NavMeshObstacle>();
            if (obstacle)
                Destroy(obstacle);

            NavMeshAgent agent = this.GetComponent<NavMeshAgent>();
            if (agent)
                Destroy(agent);
        }

        // Respawn Bot at new spawn position, and re-enable appropriate components
        public void Respawn(Vector3 newPosition, Quaternion newRotation) {
            if (debug) {
                DebugLog.NetLog(this, String.Format("Respawn Bot - Pos: {0}, Rot: {1}", newPosition, newRotation));
            }

            // Disabling and then enabling the tree makes it start over for the new life; this
            // happens only on the server.
            if (NetworkServer.active) {
                BehaviorTree tree = this.GetComponent<BehaviorTree>();
                if (tree != null) {
                    // disable and enable tree for new Respawn
                    tree.DisableBehavior();
                    tree.EnableBehavior();
                } else {
                    Debug.LogErrorFormat("XBotPlayer::Respawn - {0} has no BehaviourTree component, which must exist on the server!", this.name);
                }
            }

            transform.position = newPosition;
            transform.rotation = newRotation;

            // Warp moves the agent itself; without it the agent keeps its old position and would
            // pull the transform back on its next update.
            if (NetworkServer.active) {
                NavMeshAgent navAgent = this.GetComponent<NavMeshAgent>();
                if (navAgent)
                    navAgent.Warp(newPosition);
            }

            // Re-enabling restores the capsule collider and the base class interaction for the
            // respawned bot.
            EnableCollider(true);
            EnableInteraction(true);
        }

        private void EnableCollider(bool enable) {
            CapsuleCollider capsuleCollider = Utility.GetComponentForType<CapsuleCollider>(gameObject);
            if (capsuleCollider != null) {
                capsuleCollider.enabled = enable;
            }
        }

        /// <summary>
        /// Returns false when the bot is dead or when m_Abilities.Move() returns true. A missing
        /// m_Abilities allows movement.
        /// </summary>
        private bool CanMove() {
            if (this != null) {
                if (!IsAlive) {
                    return false;
                }
            }
            
            if (m_Abilities != null && m_Abilities.Move()) {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Identifies this actor as a bot to code that switches on XActorTypes.
        /// </summary>
        internal override XActor.XActorTypes GetActorType() {
            return XActor.XActorTypes.Bot;
        }

        public void OnDrawGizmos() {
            if (debugGizmos) {
            }
        }
    }
}

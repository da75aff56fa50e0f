/*
 * Networked NPC actor built on XActor. It ties the NPC to NPCManager by its netId, starts its
 * behaviour tree on the server and strips AI-only components where the base class calls
 * RemoveServerOnlyComponents. Hide and Show events disable and enable the actor. A character
 * change renames it and reapplies hidden state. Respawn is started on the server and replayed on
 * clients through an RPC. It raises OnRespawn before re-enabling, so listeners such as
 * ActorOverlap reset first.
 */
using BehaviorDesigner.Runtime;
using SELDELOR;
using SELDELOR.Utils;
using SELDELOR.AI;
using ProjectX.Abilities;
using ProjectX.EventSystem;
using ProjectX.Characters;
using ProjectX.AI.UtilitySync;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AI;
using Opsive.ThirdPersonController;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.AI
{
    public class NPC : XActor
    {
        public override bool IsAlive
        {
            get
            {
                // A dying or dead NPC has an active XDie ability. Without an XDie component, the
                // NPC always counts as alive.
                XDie die = Utility.GetComponentForType<XDie>(gameObject);

                if (die != null)
                {
                    return !die.IsActive;
                }

                return true;
            }
        }

        public override bool HasValidConnectionToClient
        {
            // NPCs are never treated as having a client connection.
            get { return false; }
        }

        public bool IsStaticNPC
        {
            get { return this.isStaticNPC; }
        }

        [HeaderAttribute("Gizmo Settings")] public bool debugGizmos = true;

        /// <summary>
        /// Set only by MarkAsStatic and never cleared here.
        /// </summary>
        bool isStaticNPC = false;

		void Awake()
		{
            // Registered in Awake and removed in OnDestroy, so handlers stay bound for the
            // object's whole lifetime, even while disabled.
            EventHandler.RegisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterChange);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Hide), OnHide);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Show), OnShow);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EventHandler.UnregisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterChange);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Hide), OnHide);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Show), OnShow);

            // Uses the same netId.Value key that RegisterNPC added under.
            UnregisterNPC();
        }
        public override void OnStartServer()
        {
            base.OnStartServer();

            BehaviorTree tree = GetComponent<BehaviorTree>();
            if (tree != null)
            {
                // The behaviour tree is enabled only on the server. RemoveServerOnlyComponents
                // destroys it elsewhere.
                tree.EnableBehavior();
            }
            else
            {
                Debug.LogErrorFormat("NPC::OnStartServer - {0} has no BehaviourTree component, which must exist on the server!", this.name);
            }
        }

        protected override void Start()
        {
            base.Start();

            // Adds the NPC to NPCManager keyed by netId.Value after the base Start has run.
            RegisterNPC();
        }

        public void MarkAsStatic()
        {
            this.isStaticNPC = true;
        }

        [Server]
        public void ServerRespawnNPC()
        {
            // A dedicated server has no client side to receive the RPC, so it respawns locally. A
            // host respawns its local copy through RpcRespawnNPC instead, so it is not respawned
            // twice.
            if (isClient == false)
            {
                DoRespawn();
            }
            RpcRespawnNPC();
        }

        [ClientRpc]
        void RpcRespawnNPC()
        {
            DoRespawn();
        }

        void DoRespawn()
        {
            // OnRespawn runs before Enable(true), so respawn listeners reset their state before
            // the actor is active again.
            EventHandler.ExecuteEvent(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.OnRespawn));
            Enable(true);
        }

        protected override void SetUpGameObjectName()
        {
            BaseCharacter character = Utility.GetComponentForType<BaseCharacter>(gameObject);
            if (character)
            {
                // For netId 12, this gives "NPC [id: 12]" followed by the character type in
                // brackets.
                name = string.Format("NPC [id: {0}] [{1}]", this.netId.Value, character.CharacterType.ToString());
            }
            else
            {
                name = string.Format("NPC [id: {0}]", this.netId.Value);
            }
        }

        void RegisterNPC()
        {
            if (NPCManager.Instance != null)
            {
                NPCManager.Instance.AddNPC(this.netId.Value, this);
            }
            else
            {
                Debug.LogWarningFormat("Failed to reparent {0} to NPCManager because there doesn't seem to be one in the scene?", this.name);
            }
        }

        void UnregisterNPC()
        {
            if (NPCManager.Instance != null)
            {
                NPCManager.Instance.RemoveNPC(this.netId.Value);
            }
        }

		/// <summary>
		/// Destroys the AI-driving components (animator driver, utility sync, behaviour tree, path
		/// helper, NavMeshAgent and senses). Each is removed only if present.
		/// </summary>
		protected override void RemoveServerOnlyComponents()
		{
			AIAnimator ai_animator = GetComponent<AIAnimator>();
			if (ai_animator)
			{
				Destroy(ai_animator);
			}

			NPCUtilitySync utility_sync = GetComponent<NPCUtilitySync>();
			if (utility_sync)
			{
				Destroy(utility_sync);
			}

			BehaviorTree behaviour_tree = GetComponent<BehaviorTree>();
			if (behaviour_tree)
			{
				Destroy(behaviour_tree);
			}

			BotPathHelper botPathHelper = GetComponent<BotPathHelper>();
			if (botPathHelper)
			{
				Destroy(botPathHelper);
			}

			NavMeshAgent nav_agent = GetComponent<NavMeshAgent>();
			if (nav_agent)
			{
				Destroy(nav_agent);
			}

			CharacterSenses senses = GetComponent<CharacterSenses>();
			if (senses)
			{
				Destroy(senses);
			}
		}

        /// <summary>
        /// Both arguments are ignored; any character change refreshes the name and the hidden-state
        /// enabling.
        /// </summary>
        void OnCharacterChange(bool changed, bool forceShow)
        {
            SetUpGameObjectName();
            SetClientEnabledForHidden();
        }

        void OnHide()
        {
            if (debug)
            {
                DebugLog.Log(this, "OnHide");
            }
            Enable(false);
        }
        void OnShow()
        {
            if (debug)
            {
                DebugLog.Log(this, "OnShow");
            }
            Enable(true);
        }

        internal override XActorTypes GetActorType()
        {
            return XActorTypes.NPC;
        }

        public void OnDrawGizmos()
        {
            if (!debugGizmos)
            {
                return;
            }
        }
    }
}

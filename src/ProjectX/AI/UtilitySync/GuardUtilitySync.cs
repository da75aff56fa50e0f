using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using ProjectX.Player;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityLayerMask;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityVector3;
using ProjectX.Abilities;
using SELDELOR.AI;

namespace ProjectX.AI.UtilitySync
{
	/// <summary>
	/// Synchronizes AI for a security guard with Utility AI behavior tree
	/// </summary>
	[RequireComponent(typeof(GuardSight))]
	[RequireComponent(typeof(Guard))]
	public class GuardUtilitySync : SELDELOR.AI.UtilitySync.BotUtilitySync
	{
		#region PROTECTED VARIABLES

		/// <summary>
		/// Each field mirrors the behaviour tree variable of the same name; writing a property here
		/// changes what the tree reads.
		/// </summary>
		private SharedBool _canMove;
		private SharedGameObject _chasePlayerGO;
		private SharedGameObject _corpseGO;
		private SharedVector3 _investigatePosition;
		private SharedFloat _exhaustedDuration;

		#endregion

		#region PRIVATE VARIABLES

		private CharacterAbilities characterAbilities; //character's CharacterAbilities component
		private Guard guard; //the guard
		private EnvironmentEvent lastInvestigateEvent;

		#endregion

		#region PFOPERTIES

		/// <summary>
		/// Should this guard character move?
		/// </summary>
		private bool CanMove
		{
			get { return _canMove.Value; }
			set { _canMove.Value = value; }
		}

		/// <summary>
		/// GameObject of the player the guard is chasing
		/// </summary>
		public GameObject ChasePlayerGO
		{
			get { return _chasePlayerGO.Value; }
			private set { _chasePlayerGO.Value = value; }
		}

		/// <summary>
		/// GameObject of the corpse the guard is moving towards to secure it
		/// </summary>
		private GameObject CorpseGO
		{
			get { return _corpseGO.Value; }
			set { _corpseGO.Value = value; }
		}

		/// <summary>
		/// Position the guard is moving towards to investigiate it
		/// </summary>
		private Vector3 InvestigatePosition
		{
			get { return _investigatePosition.Value; }
			set { _investigatePosition.Value = value; }
		}

		/// <summary>
		/// Duration that guard should stay in exhausted state after chasing a player
		/// </summary>
		private float ExhaustedDuration
		{
			get { return _exhaustedDuration.Value; }
			set { _exhaustedDuration.Value = value; }
		}

		#endregion

		#region UNITY EVENTS

		protected override void Awake()
		{
			base.Awake();

			//get refs
			guard = Utility.GetComponentForType<Guard>(gameObject);
			// May be null; Update then leaves CanMove untouched.
			characterAbilities = Utility.GetComponentForType<CharacterAbilities>(gameObject);
			//set behaviour tree variables from data that can be updated in the editor
			SetupBehaviourTreeFromData();
		}

		private void Start()
		{
			// Registered in Start and removed only in OnDestroy, so unlike the base OnEnable
			// listeners these stay active while the component is disabled.
			EventHandler.RegisterEvent<EventMemory>(gameObject, Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
			EventHandler.RegisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), OnRagdollRemoved);
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<EventMemory>(gameObject, Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
			EventHandler.UnregisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), OnRagdollRemoved);
		}

		#endregion

		#region PRIVATE METHODS

		private void SetupBehaviourTreeFromData()
		{
			// Runs in Awake after base.Awake, which is required because the ExhaustedDuration
			// setter needs _exhaustedDuration from GetSharedVariableRefs.
			ExhaustedDuration = guard.GuardData.ExhaustedDuration;
		}

		protected override void GetSharedVariableRefs()
		{
			_canMove = (SharedBool)botUtilityTree.GetVariable("CanMove");
			_chasePlayerGO = (SharedGameObject)botUtilityTree.GetVariable("ChasePlayerGO");
			_investigatePosition = (SharedVector3)botUtilityTree.GetVariable("InvestigatePosition");
			_corpseGO = (SharedGameObject)botUtilityTree.GetVariable("CorpseGO");
			_exhaustedDuration = (SharedFloat)botUtilityTree.GetVariable("ExhaustedDuration");
		}

		/// <summary>
		/// StopChasingPlayer comes first so other guards get the UpdateGuardStatus event if a chase
		/// was still going.
		/// </summary>
		protected override void ResetBot()
		{
			StopChasingPlayer();
			CorpseGO = null;
			InvestigatePosition = Vector3.zero;
			CanMove = true;
			lastInvestigateEvent = null;
		}

		protected override void Update()
		{
			base.Update();

			//set can move
			if (characterAbilities != null)
				CanMove = !characterAbilities.Move();

			// While security is off or GuardManager is missing, the chase is dropped every frame
			// and any investigation is cleared.
			if (GuardManager.Instance != null && GuardManager.Instance.SecurityEnabled)
			{
				//update players seen
				UpdateVisiblePlayers();

				//update chase player if chasing
				if (ChasePlayerGO != null)
				{
					UpdateChasePlayer(); 
				}
			}
			else
			{
				//stop chasing player
				StopChasingPlayer();
				//make sure investigate position is clear
				InvestigatePosition = Vector3.zero;
			}
		}

		private void UpdateVisiblePlayers()
		{

		}

		private void UpdateChasePlayer()
		{
			//check if player is now ignored - this can happen due to cheating
			if (GuardManager.Instance != null && GuardManager.Instance.IsObjectIgnored(ChasePlayerGO))
			{
				//stop chasing
				StopChasingPlayer();
				// A player the GuardManager ignores ends the chase at once.
				return;
			}
		}

		#endregion

		#region EVENT HANDLING

		/// <summary>
		/// Priority order: an ongoing chase blocks every event; a corpse target blocks events not
		/// more severe than a corpse; an investigation blocks events not more severe than the one
		/// being investigated.
		/// </summary>
		private void OnEventRemembered(EventMemory memory)
		{
			//if already chasing a player these events should be ignored
			if (ChasePlayerGO != null)
				return;

			//ignore if currently going to a corpse
			if (CorpseGO != null)
			{
				//inoore if the event severity is less or equal to a coprse
				EnvironmentEvent e = EnvironmentEventManager.Instance.GetEnvironmentEventForType(EnvironmentEventType.Corpse);
				// Equal severity counts as lower, so a second corpse event does not replace the
				// current corpse.
				if (memory.environmentEvent.Severity <= e.Severity)
					return;
			}

			//if investigating, ignore event if priority is less than or equal to the one currently being investigated
			if (InvestigatePosition != Vector3.zero && memory.environmentEvent.Severity <= lastInvestigateEvent.Severity)
				return;

			//does the event have a secondary object
			if (memory.secondaryObject != null)
			{
				if (debug)
					Debug.LogFormat(gameObject, "{0} investigating {1} because of secondary object ({2})", name, memory.environmentEvent.EventType.ToString(), memory.secondaryObject.name);

				//we are going to investigate the secondary object
				Vector3 pos = memory.secondaryObject.transform.position;
				// A secondary object overrides the source object, so even an event from a player
				// leads to investigation here rather than a chase.
				OffsetPosition o = Utility.GetComponentForType<OffsetPosition>(memory.secondaryObject);
				if(o)
				{
					// OffsetPosition, where present, replaces the transform position as the spot
					// to walk to.
					pos = o.GetOffsetPosition();
				}
				//set investigate position
				InvestigatePosition = pos;
				// Stored so the severity of later events can be compared against it.
				lastInvestigateEvent = memory.environmentEvent;
			}
			//is the source object a player?
			else if (memory.sourceObject.layer == 13)
			{
				if (debug)
					Debug.LogFormat(gameObject, "{0} chasing {1} because of {2}.", name, memory.sourceObject.name, memory.environmentEvent.EventType.ToString());

				//start chasing player
				StartChasingPlayer(memory.sourceObject);
			}
			//is the source object a corpse
			else if (memory.sourceObject.layer == 9)
			{
				if (debug)
					Debug.LogFormat(gameObject, "{0} going to corpse of {1} because of {2}.", name, memory.sourceObject.name, memory.environmentEvent.EventType.ToString());

				//set corpse position so guard can go secure it
				CorpseGO = memory.sourceObject;
			}
			//set investigate position default
			else
			{
				if (debug)
					Debug.LogFormat(gameObject, "{0} investigating {1} because of {2}.", name, memory.sourceObject.name, memory.environmentEvent.EventType.ToString());
					
				//set investigate position
				InvestigatePosition = memory.sourcePosition;
				lastInvestigateEvent = memory.environmentEvent;
			}
		}

		private void StartChasingPlayer(GameObject playerObject)
		{
			if (debug)
				Debug.LogFormat(gameObject, "GuardUtilitySync::StartChasingPlayer - {0} starting to chase {1}.", name, playerObject.name);

			//set chase player and other related variables
			ChasePlayerGO = playerObject;
			// Chasing takes over from both investigating and going to a corpse.
			InvestigatePosition = Vector3.zero;
			CorpseGO = null;

			//execute event to tell other guards to chase this player too if within buffer
			EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.UpdateGuardStatus));
		}

		/// <summary>
		/// Only an actual chase raises UpdateGuardStatus, so calling this every frame while
		/// security is off sends no repeated events.
		/// </summary>
		private void StopChasingPlayer()
		{
			//ignore if we aren't chasing anyone
			if (ChasePlayerGO != null)
			{
				if (debug)
					Debug.LogFormat(gameObject, "GuardUtilitySync::StopChasingPlayer - {0} stopping chasing {1}.", name, ChasePlayerGO.name);

				//clear out the chased player
				ChasePlayerGO = null;

				//execute event to tell other guards to stop chasing too
				EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.UpdateGuardStatus));
			}
		}

		private void OnRagdollRemoved(GameObject ragdoll)
		{
			//stop going to the corpse if we are currently doing so
			if (CorpseGO != null && CorpseGO == ragdoll)
			{
				CorpseGO = null;
			}
		}

		#endregion
	}
}

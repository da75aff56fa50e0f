/*
 * Connects an NPC's game state to its behavior tree's shared variables. The base Awake fetches the
 * BehaviorTree and calls GetSharedVariableRefs, so the properties work from then on. Start then
 * passes any starting vignette to the tree and subscribes to this object's death and respawn
 * events, which switch IsAlive. Each frame, Update sets CanMove to the opposite of what
 * CharacterAbilities.Move() returns.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using BehaviorDesigner.Runtime;
using ProjectX.UI;
using ProjectX.Interactions;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityVector3;
using ProjectX.Abilities;

namespace ProjectX.AI.UtilitySync
{
	public class NPCUtilitySync : SELDELOR.AI.UtilitySync.BotUtilitySync
	{
		#region PROTECTED VARIABLES

		private SharedBool _canMove;
		private SharedVignetteInteractable _vignetteToUse;
		private SharedBool _isAlive;

		#endregion

		#region PRIVATE VARIABLES

		private CharacterAbilities characterAbilities; //character's CharacterAbilities component
		//use this when starting units so they aren't all pathing the same time
		private VignetteInteractable startingVignette;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Should this character move?
		/// </summary>
		private bool CanMove
		{
			get { return _canMove.Value; }
			set { _canMove.Value = value; }
		}

		/// <summary>
		/// Vignette this NPC should be using
		/// </summary>
		public VignetteInteractable VignetteToUse
		{
			get { return _vignetteToUse.Value; }
			private set { _vignetteToUse.Value = value; }
		}

		/// <summary>
		/// Is this NPC alive?
		/// </summary>
		private bool IsAlive
		{
			get { return _isAlive.Value; }
			set { _isAlive.Value = value; }
		}

		/// <summary>
		/// Read-only here and set only through SetStartingVignette, which must run before Start for
		/// the vignette to reach the tree.
		/// </summary>
		public VignetteInteractable StartingVignette {
			get {
				return startingVignette;
			}
		}

		#endregion

		#region UNITY EVENTS

		protected override void Awake()
		{
			base.Awake();

			characterAbilities = Utility.GetComponentForType<CharacterAbilities>(gameObject);
		}

		private void Start()
		{
			//we should setup to use a starting vignette
			if (startingVignette != null)
			{
				if (debug)
					Debug.LogFormat(gameObject, "NPCEnvironmentUtilitySync::Start - {0} is being told to start using vignette {1}.", name, startingVignette.name);

				// Start copies the starting vignette into the tree once, so a later
				// SetStartingVignette call does not change VignetteToUse.
				VignetteToUse = startingVignette;
			}

			EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
		}

		#endregion

		#region PUBLIC METHODS

		public void SetStartingVignette(VignetteInteractable vignette)
		{
			startingVignette = vignette;
		}

		public void SetVignetteToUse(VignetteInteractable vignette)
		{
			// _vignetteToUse is assigned in GetSharedVariableRefs, which the base Awake calls, so
			// before that the property setter would hit a null reference.
			if (_vignetteToUse == null)
			{
				Debug.LogErrorFormat(gameObject, "NPCEnvironmentUtilitySync::SetVignetteToUse on {0} called before shared variables have been set up. Should SetStartingVignette have been used instead?", name);
				return;
			}

			VignetteToUse = vignette;
		}

		#endregion

		#region PROTECTED METHODS

		protected override void GetSharedVariableRefs()
		{
			_canMove = (SharedBool)botUtilityTree.GetVariable("CanMove");
			_vignetteToUse = (SharedVignetteInteractable)botUtilityTree.GetVariable("VignetteToUse");
			_isAlive = (SharedBool)botUtilityTree.GetVariable("IsAlive");
		}

		/// <summary>
		/// Puts the tree back to its defaults: no vignette, free to move and alive.
		/// </summary>
		protected override void ResetBot()
		{
			VignetteToUse = null;
			CanMove = true;
			IsAlive = true;
		}

		protected override void Update()
		{
			// CanMove is refreshed only when a CharacterAbilities component was found in Awake;
			// otherwise it keeps its last value.
			base.Update();

			//set can move
			if (characterAbilities != null)
				CanMove = !characterAbilities.Move();
		}


		#endregion

		#region EVENT HANDLING

		/// <summary>
		/// Death and respawn only switch the tree's IsAlive flag; the vignette is left unchanged.
		/// </summary>
		private void OnDeath(KillData killData)
		{
			IsAlive = false;
		}

		private void OnRespawn()
		{
			IsAlive = true;
		}

		#endregion
	}
}

namespace ProjectX.Abilities
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Networking;
    using Opsive.ThirdPersonController;
    using Opsive.ThirdPersonController.Abilities;
    using SELDELOR.AI;
    using ProjectX.AI;
    using ProjectX.CoreGameLoop;
    using ProjectX.EventSystem;
    using ProjectX.Player;

    /// <summary>
    /// This ability keeps a player arrested by a guard for the arrest duration.
    /// </summary>
    public class Arrested : CharacterAbility
    {
		public bool debug = false;
		[SerializeField]
		private float arrestDuration = 5f;

// MEMBERS
		uint arrestingGuardID;
		WaitForSeconds arrestWait;
		Coroutine arrestCoroutine;
		XPlayer player;

		public uint ArrestingGuardID { get { return arrestingGuardID; } }

		private XPlayer Player
		{
			get
			{
				if (player == null)
				{
					player = Utility.GetComponentForType<XPlayer>(this.gameObject);
					if (player == null)
					{
						Debug.LogErrorFormat(this.gameObject, "XPlayerAttack ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", this.name);
					}
				}
				return player;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// The wait object is built once from arrestDuration here, so changing arrestDuration
			// after Awake has no effect on the countdown; reusing it avoids allocating per arrest.
			arrestWait = new WaitForSeconds(arrestDuration);

			// register events
			EventHandler.RegisterEvent(this.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
		}

		void OnDestroy()
		{
			// unregister events
			EventHandler.UnregisterEvent(this.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
		}

		//----------------------------------------------------------------------------------------------------

		public void SetArrestingGuardID(uint id)
		{
			if (debug)
			{
				Debug.LogFormat("Arrested::SetArrestingGuardID - {0}'s arrestingGuardID set to {1}", this.name, id);
			}

			arrestingGuardID = id;

			// Only turn now if the ability is already running; otherwise AbilityStarted does the
			// turn. An ID of 0 means no guard is set.
			if (IsActive && arrestingGuardID > 0)
			{
				FaceGuard();
			}
		}

		public override bool Move() { return false; }		// Allow Ability to Move?
		public override bool UpdateAnimator() { return false; }
		public override bool CanInteractItem() { return false; }
		public override bool CanUseItem() { return false; }
		public override bool IsConcurrentAbility() { return false; }    // Whether or not other concurrent abilities can run (eg. WallLean, Aim, etc.).

		protected override void AbilityStarted()
		{
			base.AbilityStarted();

			if (debug)
			{
				Debug.LogFormat("Arrested::AbilityStarted - ability started for player {0}.", this.name);
			}

			// A guard ID of 0 means no arresting guard, so the player keeps their current facing.
			if (arrestingGuardID > 0)
			{
				FaceGuard();
			}

			// start the arrested environment event
			EnvironmentEventGenerator eventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
			if (eventGenerator)
			{
				eventGenerator.StartGeneratingEvent(EnvironmentEventType.PlayerArrested, null);
			}

			// send the event the player has been arrested
			if( this.Player != null)
			{
				EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.Arrested), this.Player.PlayerID);
			}
			else
			{
				Debug.LogErrorFormat("Arrested::AbilityStarted - {0} does not have an XPlayer component, so probably shouldn't be using the Arrested ability.", this.name);
			}

			// start the arrest countdown that will stop this ability after arrestDuration has passed (only on server)
			if (this.CharacterAbilities != null && this.CharacterAbilities.isServer)
			{
				// Only the server runs the countdown, so the stop is decided in one place and
				// reaches clients through the ability manager.
				arrestCoroutine = StartCoroutine(WaitForArrestDuration());
			}
		}

		// ability update function
		public override void UpdateAbility()
		{
			// If the character isn't controllable then don't perform any ability behavior.
			if (this.CharacterAbilities == null || !this.CharacterAbilities.HasControl())
			{
				return;
			}

			base.UpdateAbility();
		}

		// NOTE: this is called by the ability manager and also when death occurs to make sure the ability is stopped
		// ability has now stopped
		protected override void AbilityStopped()
		{
			base.AbilityStopped();

			if (arrestCoroutine != null)
			{
				StopCoroutine(arrestCoroutine);
				arrestCoroutine = null;
			}

			if (debug)
			{
				Debug.LogFormat("Arrested::AbilityStopped - ability stopped for player {0}.", this.name);
			}

			// send the event that player is no longer arrested so they can continue
			if (this.Player != null && NetworkServer.active)
			{
				EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.ArrestedResolved), this.Player.PlayerID);
			}

			// stop the arrested environment event
			EnvironmentEventGenerator eventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
			if (eventGenerator)
			{
				eventGenerator.StopGeneratingEvent(EnvironmentEventType.PlayerArrested);
			}

			// server clear the guard's arrested ID
			if (NetworkServer.active && GuardManager.Instance != null)
			{
				Guard arrestingGuard = GuardManager.Instance.GetGuardByID(arrestingGuardID);
				if (arrestingGuard)
				{
					arrestingGuard.SetArrestedPlayer(0);
				}
			}
		}

		private void FaceGuard()
		{
			if (GuardManager.Instance != null)
			{
				// get arresting guard object
				Guard arrestingGuard = GuardManager.Instance.GetGuardByID(arrestingGuardID);
				if (arrestingGuard)
				{
					// face arresting guard (get guard transform)
					this.transform.LookAt(arrestingGuard.transform, this.transform.up);

					// don't pitch player
					Vector3 rot = this.transform.rotation.eulerAngles;
					// LookAt aims at the guard's pivot, which can tilt the player up or down;
					// zeroing pitch keeps them upright and only yaws them.
					rot.x = 0;
					this.transform.rotation = Quaternion.Euler(rot);
				}
				else
				{
					Debug.LogErrorFormat(this.gameObject, "Could not retrieve guard with id {0}", arrestingGuardID);
					// Clearing the ID stops later calls from retrying a guard that no longer
					// exists, and AbilityStopped then finds no guard to reset.
					arrestingGuardID = 0;
				}
			}
		}

		// coroutine to wait for arrest to be resolved
		private IEnumerator WaitForArrestDuration()
		{
			yield return arrestWait;
			arrestCoroutine = null;

			// stop ability on the server
			if( this.CharacterAbilities != null)
			{
				// Runs after arrestDuration seconds, 5 by default; the countdown is cancelled
				// when the ability stops earlier.
				this.CharacterAbilities.ServerTryStopAbility(this, true);
			}
		}

		// NOTE: this will unfortunately also occur on respawn when the ability manager will also inadvertently stop this Ability
		// to make sure it's stopped here as well
		private void OnRespawn()
		{
			// Respawn can arrive while the ability is inactive, so the IsActive check avoids a
			// stop request for an ability that is not running.
			if (this.IsActive && this.CharacterAbilities != null)
			{
				// stop the ability
				this.CharacterAbilities.TryStopAbility(this, true);
			}
		}

		// Return our unique recorded game action type. This will be used by the game stats manager.
		internal override GameStatsManager.RecordedGameActionTypes RecordedGameActionType
		{
			get { return GameStatsManager.RecordedGameActionTypes.arrested; }
		}
	}
}

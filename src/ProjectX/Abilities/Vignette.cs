/*
 * Runs a character's stationary interaction with a VignetteInteractable as a concurrent,
 * interruptible ability. Entering an interactable area stores the vignette, and each UpdateAbility
 * tick starts the ability once the character stands still with no movement input, then stops it
 * when movement resumes. While the ability is active, a state machine moves through a timed
 * WaitingToStart delay and a TurningToInteract coroutine that rotates toward the vignette and
 * picks a left or right turn animation. It then enters Vignetting, which starts the interaction,
 * shows hand attachments, broadcasts start and stop events and times seconds spent for the local
 * player's statistic. Hullabaloo and flash events park the machine in PreformingAbilityInVignette
 * until all three flags clear, and a separate local-player loop started by the StartGame message
 * shows, hides or pulses vignette interaction-area models by distance.
 */
using SELDELOR.Utils;
using static NetworkMessageData;
using ProjectX.Characters;
using ProjectX.Console;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BrareBex.Achievements;
using ProjectX.AI;
using Opsive.ThirdPersonController;

namespace ProjectX.Abilities
{
	/// <summary>
	/// IsActive, CharacterAbilities, m_AnimatorMonitor and animStateName are inherited from the
	/// base ability; this class only drives them through the state machine and the event handlers
	/// registered in Awake.
	/// </summary>
	public class Vignette : CharacterAbility
	{
		/// <summary>
		/// The debug flags only gate log output: debug covers most messages, while debugTurn,
		/// debugWaitForStart, debugLeaderChanged and debugVignettingTime turn on logging for one
		/// area each.
		/// </summary>
		public bool debug;
		public bool debugTurn;
		public bool debugWaitForStart;
		public bool debugLeaderChanged;
		public bool debugVignettingTime;

		/// <summary>
		/// Static, so these switches are shared by every instance: the first stops the area loop
		/// from pulsing the current vignette, the second makes TurningToInteract hand straight over
		/// to Vignetting with no rotation.
		/// </summary>
		static bool disablePulseInteractionArea = false;
		static bool disableTurnToInteract = false;

		/// <summary>
		/// The full delay is used in Awake and whenever a new interactable that allows interaction
		/// is set; the repeat delay is applied in StopInteracting, so restarting in the same
		/// vignette waits only 0.2 s by default.
		/// </summary>
		[SerializeField,Tooltip("Time to wait after this Character stops moving to start Vignetting.")]
		float waitForStartTime;
		[SerializeField, Tooltip("Time to wait after this Character stops moving to start Vignetting whilst still in a Vignette.")]
		float waitForStartRepeatTime = 0.2f;
		/// <summary>
		/// Period of the UpdateInteractionAreas loop; a single WaitForSeconds built from it is
		/// reused on every pass.
		/// </summary>
		[Tooltip("Time to wait between updating Interaction Areas.")]
		[SerializeField]
		float updateInteractionsWait = 0.5f;
		/// <summary>
		/// Compared against squared distance, so the default 5 becomes a threshold of 25.
		/// </summary>
		[SerializeField, Tooltip("Distance this player has to be within before Vignette interaction areas are enabled.")]
		float interactionAreaEnableDistance = 5f;
		[SerializeField, Tooltip("Animation to play during left turn before interaction.")]
		string turnToInteractLeftAnim = "Vignette.StandingTurnLeft";
		[SerializeField, Tooltip("Animation to play during right turn before interaction.")]
		string turnToInteractRightAnim = "Vignette.StandingTurnRight";
		/// <summary>
		/// Degrees per second fed to Quaternion.RotateTowards; at 300 and 60 frames per second the
		/// character turns 5 degrees a frame, so a 90 degree turn takes about 0.3 s.
		/// </summary>
		[SerializeField, Tooltip("Speed to rotate player when turning to interact.")]
		float turnToInteractSpeed = 300f;
		/// <summary>
		/// A turn is skipped when the start angle is already at or below this many degrees, and the
		/// turn loop ends once the remaining angle drops to it.
		/// </summary>
		[SerializeField, Tooltip("The angle beyond which the turning to interact is done.")]
		float turnToInteractRotationStoppingAngle = 0.5f;

		/// <summary>
		/// Changed only through ChangeState, so the exit hook of the old state and the enter hook
		/// of the new one always run as a pair.
		/// </summary>
		VignetteAbilityState currentState = VignetteAbilityState.None;
		/// <summary>
		/// Set by UpdateTurningToInteract and read by GetDestinationState to choose the turn
		/// animation; reset to None when the turn finishes or the TurningToInteract state is
		/// exited.
		/// </summary>
		TurnToInteractState turningToInteractState = TurnToInteractState.None;

		/// <summary>
		/// Filled lazily by the netID getter; the getter checks the player first, so a character
		/// with both components is treated as a player.
		/// </summary>
		XPlayer player = null;
		NPC npc = null;
		/// <summary>
		/// Delay handed to WaitToStartVignetting when WaitingToStart is entered; it switches
		/// between waitForStartTime and waitForStartRepeatTime.
		/// </summary>
		float currentWaitForStartTime = 0f;

		/// <summary>
		/// Coroutine handles are nulled whenever they are stopped, so each Stop helper can be
		/// called repeatedly; updateInteractionsCR also blocks a second area loop from starting.
		/// </summary>
		Coroutine startVignettingCR = null;
		Coroutine updateInteractionsCR = null;
		Coroutine updateTurningToInteractCR = null;
		Coroutine waitForAnimCR = null;

		/// <summary>
		/// Zero means no time is being measured; Vignetting sets it for the local player and
		/// UpdateTimeInVignetteStat consumes and clears it.
		/// </summary>
		float vignettingStartTime = 0f;
		/// <summary>
		/// Makes ShowAttachments and HideAttachments idempotent, so the repeated hide calls from
		/// StopInteracting and ExitState_Vignetting send the hide events once.
		/// </summary>
		bool attachmentsShown = false;

		/// <summary>
		/// While any of these three flags is true, ResumeVignetting returns without changing state,
		/// so overlapping hullabaloo and flash abilities must all finish before vignetting resumes.
		/// </summary>
		bool hullabalooIsActive = false;
		bool flashVictimIsActive = false;
		bool flashIsActive = false;

		// Current vignette.
		VignetteInteractable vignetteInteractable = null;

		enum TurnToInteractState { None, Left, Right, Total }
		/// <summary>
		/// PreformingAbilityInVignette has no enter or exit work; it keeps the ability active while
		/// another ability plays, after the previous state's exit hook has run.
		/// </summary>
		enum VignetteAbilityState { None, WaitingToStart, TurningToInteract, Vignetting, PreformingAbilityInVignette, Total }

		// Returns true if turning to face direction of interaction.
		public bool IsTurningToInteract { get { return turningToInteractState != TurnToInteractState.None; } }

		public VignetteInteractable TargetVignette { get { return vignetteInteractable; } }

		public bool IsVignetting { get { return currentState == VignetteAbilityState.Vignetting; } }

		/// <summary>
		/// Both checks go through netID, which resolves and caches the player or NPC component on
		/// first use.
		/// </summary>
		bool IsInteractorPlayer { get { return (netID != NetworkInstanceId.Invalid) && (player != null); } }
		bool IsInteractorNPC { get { return (netID != NetworkInstanceId.Invalid) && (npc != null); } }
		/// <summary>
		/// Resolution order is cached player, a fresh player lookup, cached NPC, then a fresh NPC
		/// lookup, falling back to Invalid; while neither component is found, the lookups are
		/// repeated on every read.
		/// </summary>
		NetworkInstanceId netID
		{
			get
			{
				if (player != null)
				{
					return player.netId;
				}
				else
				{
					player = gameObject.GetComponentForType<XPlayer>();
					if (player != null)
					{
						return player.netId;
					}
					else if (npc != null)
					{
						return npc.netId;
					}
					else
					{
						npc = gameObject.GetComponentForType<NPC>();
						if (npc != null)
						{
							return npc.netId;
						}
					}
				}
				return NetworkInstanceId.Invalid;
			}
		}

		/// <summary>
		/// Returns false when the character is neither a resolved player nor an NPC, which lets
		/// UpdateStartStop treat such a character as standing still.
		/// </summary>
		bool IsInteractorMoving
		{
			get
			{
				if (IsInteractorPlayer)
				{
					return player.IsMoving;
				}
				else if (IsInteractorNPC)
				{
					return npc.IsMoving;
				}
				return false;
			}
		}

		/// <summary>
		/// Only a local, human-controlled player with the console and chat closed can report input;
		/// for AI, remote or NPC characters this is false and only IsInteractorMoving decides. Any
		/// nonzero axis counts, so h = 0 and v = 0.1 is a press.
		/// </summary>
		bool IsMovementKeyPressed
		{
			get
			{
				var playerInput = gameObject.GetComponentForType<XPlayerInput>();
				if (playerInput != null)
				{
					if (!Singleton<ConsoleManager>.Instance.ConsoleEnabled && !playerInput.ChatActive && IsInteractorPlayer && player.isLocalPlayer && !player.IsAIControlled)
					{
						bool movementInputPressed = false;
						float h = 0f;
						float v = 0f;
						playerInput.GetMovementInput(out v, out h);
						movementInputPressed = (h != 0f || v != 0f);
						return movementInputPressed;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Treats a missing CharacterAbilities component as having control.
		/// </summary>
		bool HasControl
		{
			get
			{
				if ((CharacterAbilities == null) || (CharacterAbilities.HasControl()))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The lookup is cached once it succeeds; a null result is retried on the next access.
		/// </summary>
		XCharacterMovement _characterMove = null;
		XCharacterMovement CharacterMove {
			get {
				if (_characterMove == null) {
					_characterMove = gameObject.GetComponentForType<XCharacterMovement>();
				}
				return _characterMove;
			}
		}

		protected override void Awake()
		{
			// The base Awake runs first, before any handlers are registered.
			base.Awake();

			// Events passed gameObject are scoped to this character; the rest are global, so their
			// handlers compare IDs themselves (failed attack, humiliation, arrest) or react to
			// every character (game end, network message, vignette start and stop).
			EventHandler.RegisterEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.InteractableAreaEnter), OnInteractableAreaEnter);
			EventHandler.RegisterEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.InteractableAreaExit), OnInteractableAreaExit);
			EventHandler.RegisterEvent<uint>(gameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked);
			EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.FailedAttackStart), OnStartFailedAttack);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStarted), OnHumiliationStarted);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.StartHullabaloo), OnStartHullabaloo);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.StopHullabaloo), OnStopHullabaloo);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.FlashVictimAbilityStopped), OnFlashVictimAbilityStopped);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.FlashAbilityStarted), OnFlashAbilityStarted);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.FlashAbilityStopped), OnFlashAbilityStopped);
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
			EventHandler.RegisterEvent<MessageData>(Events.GetEventIDString(EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.CharacterReset), OnCharacterReset);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
			// The player and NPC variants of the start and stop events map to the same pair of
			// handlers, so a vignette's refresh logic sees every interactor regardless of type.
			EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), CharacterStartedVignette);
			EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), CharacterStoppedVignette);
			EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.NPCStartVignette), CharacterStartedVignette);
			EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.NPCStopVignette), CharacterStoppedVignette);

			// Seeds the delay for the first start; SetInteractable and StopInteracting adjust it
			// later.
			currentWaitForStartTime = waitForStartTime;
			if (debugWaitForStart)
			{
				DebugLog.Log(this, string.Format("Awake - Current Wait For Start Time: {0}", currentWaitForStartTime));
			}
		}

		/// <summary>
		/// Stops the ability before unregistering so its exit hooks can still run; the unregister
		/// list mirrors Awake so no handler outlives this component.
		/// </summary>
		void OnDestroy()
		{
			if (IsActive)
			{
				StopAbility(true);
			}

			EventHandler.UnregisterEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.InteractableAreaEnter), OnInteractableAreaEnter);
			EventHandler.UnregisterEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.InteractableAreaExit), OnInteractableAreaExit);
			EventHandler.UnregisterEvent<uint>(gameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked);
			EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.FailedAttackStart), OnStartFailedAttack);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStarted), OnHumiliationStarted);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.StartHullabaloo), OnStartHullabaloo);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.StopHullabaloo), OnStopHullabaloo);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.FlashVictimAbilityStopped), OnFlashVictimAbilityStopped);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.FlashAbilityStarted), OnFlashAbilityStarted);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.FlashAbilityStopped), OnFlashAbilityStopped);
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
			EventHandler.UnregisterEvent<MessageData>(Events.GetEventIDString(EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.CharacterReset), OnCharacterReset);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
			EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), CharacterStartedVignette);
			EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StopVignette), CharacterStoppedVignette);
			EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.NPCStartVignette), CharacterStartedVignette);
			EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.NPCStopVignette), CharacterStoppedVignette);

			// Drops the leader-changed subscription on the current vignette, which is registered
			// on the vignette object rather than on this character.
			ToggleEventsForVignette(false, vignetteInteractable);
		}

		/// <summary>
		/// The ability can be interrupted both locally and remotely, and it is concurrent, so it
		/// runs alongside other character abilities.
		/// </summary>
		public override bool CanBeInterruptedLocal()
		{
			return true;
		}

		public override bool CanBeInterrupted()
		{
			return true;
		}

		public override bool IsConcurrentAbility()
		{
			return true;
		}

		public override bool Move()
		{
			return true;
		}

		/// <summary>
		/// The interaction-area updater only starts on StartGame; StartUpdatingInteractionAreas
		/// itself ignores non-local players and a second start.
		/// </summary>
		void OnReceivedNetworkMessage(MessageData messageData)
		{
			if (messageData.messageType == NetworkMessageType.StartGame)
			{
				StartUpdatingInteractionAreas();
			}
		}

		/// <summary>
		/// Forces a stop of any running vignette, then ends the local area loop; a later StartGame
		/// message can restart it, because the handle is cleared.
		/// </summary>
		void OnGameEnd()
		{
			if ((IsActive) && (CharacterAbilities != null))
			{
				CharacterAbilities.TryStopAbility(this, true);
			}
			StopUpdatingInteractionAreas();
		}

		/// <summary>
		/// Rejects a second start while already active, then defers to CanInteract.
		/// </summary>
		public override bool CanStartAbility()
		{
			if (IsActive)
			{
				if (debug)
				{
					DebugLog.Log(this, "CanStartAbility - Already Vignetting");
				}
				return false;
			}

			if (!CanInteract())
			{
				if (debug)
				{
					DebugLog.Log(this, "CanStartAbility - Can't Interact");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fails with no stored vignette, during a non-interruptible ability or before the game has
		/// started; otherwise the vignette itself decides for this character's network ID.
		/// </summary>
		bool CanInteract()
		{
			if (vignetteInteractable == null)
			{
				return false;
			}

			if (IsNonInterruptableAbilityActive())
			{
				return false;
			}

			if (CharacterAbilities != null)
			{
				if (!CharacterAbilities.HasGameStarted)
				{
					return false;
				}
			}
			return vignetteInteractable.CanInteract(netID.Value);
		}

		/// <summary>
		/// Begins the vignetting environment event, then enters WaitingToStart, which starts the
		/// delay coroutine; from None, ChangeState runs no exit work.
		/// </summary>
		protected override void AbilityStarted()
		{
			base.AbilityStarted();

			if (debug)
			{
				DebugLog.Log(this, "Started");
			}

			var environmentEventGenerator = gameObject.GetComponentForType<EnvironmentEventGenerator>();
			if (environmentEventGenerator != null)
			{
				environmentEventGenerator.StartGeneratingEvent(ProjectX.EventSystem.EnvironmentEventType.Vignetting);
			}

			ChangeState(VignetteAbilityState.WaitingToStart);
		}

		/// <summary>
		/// ChangeState to None runs the exit hook of whatever state was current; from Vignetting,
		/// for example, that ends the interaction and hides attachments, and entering None also
		/// closes the time statistic.
		/// </summary>
		protected override void AbilityStopped()
		{
			base.AbilityStopped();

			if (debug)
			{
				DebugLog.Log(this, "Stopped");
			}

			var environmentEventGenerator = gameObject.GetComponentForType<EnvironmentEventGenerator>();
			if (environmentEventGenerator != null)
			{
				environmentEventGenerator.StopGeneratingEvent(ProjectX.EventSystem.EnvironmentEventType.Vignetting);
			}

			ChangeState(VignetteAbilityState.None);
		}

		public override void UpdateAbility()
		{
			UpdateStartStop();
		}

		/// <summary>
		/// Polled every ability update, and nothing happens before the game has started. A start
		/// needs a stored vignette, a still character, no movement input and no non-interruptible
		/// ability; once active, any movement or input requests a normal stop.
		/// </summary>
		void UpdateStartStop()
		{
			if (CharacterAbilities != null)
			{
				if (!CharacterAbilities.HasGameStarted)
				{
					return;
				}
			}

			if (!IsActive)
			{
				if ((vignetteInteractable != null) && !IsInteractorMoving && !IsMovementKeyPressed && !IsNonInterruptableAbilityActive())
				{
					CharacterAbilities.TryStartAbility(this);
				}
			}
			else if ((IsInteractorMoving) || (IsMovementKeyPressed))
			{
				CharacterAbilities.TryStopAbility(this);
			}
		}

		/// <summary>
		/// Gets the destination state when transitioning between an anim and new one.
		/// </summary>
		/// <returns>The new animation state to transition to.</returns>
		/// <param name="layer">The animator layer of the animation state.</param>
		public override string GetDestinationState(int layer)
		{
			// Only the base layer is driven: TurningToInteract yields the left or right turn clip,
			// and Vignetting yields the vignette's clip for this character's ID, also stored in
			// animStateName; any other state or layer returns an empty string.
			if (layer == m_AnimatorMonitor.BaseLayerIndex)
			{
				// State is current the character is turning towards the target so play the correct turn animation.
				if (currentState == VignetteAbilityState.TurningToInteract)
				{
					if (turningToInteractState == TurnToInteractState.Left)
					{
						return turnToInteractLeftAnim;
					}
					else if (turningToInteractState == TurnToInteractState.Right)
					{
						return turnToInteractRightAnim;
					}
				}
				else if ((currentState == VignetteAbilityState.Vignetting) && (vignetteInteractable != null))
				{
					animStateName = vignetteInteractable.GetInteractAnim(netID.Value);

					if (debug)
					{
						DebugLog.Log(this, string.Format("GetDestinationState - Anim: {0}", animStateName));
					}
					return animStateName;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Any attack event on this character forces a stop; the attacker ID is not checked.
		/// </summary>
		void OnAttacked(uint playerID)
		{
			if ((IsActive) && (CharacterAbilities != null))
			{
				CharacterAbilities.TryStopAbility(this, true);
			}
		}

		/// <summary>
		/// Forces a stop, then clears the stored vignette, so another area-enter event is needed
		/// before vignetting can start again.
		/// </summary>
		void OnDeath(KillData killData)
		{
			if (debug)
			{
				DebugLog.Log(this, "OnDeath");
			}

			if ((IsActive) && (CharacterAbilities != null))
			{
				CharacterAbilities.TryStopAbility(this, true);
			}
			SetInteractable(null);
		}

		/// <summary>
		/// Same handling as a death: stop, then forget the vignette.
		/// </summary>
		void OnRespawn()
		{
			if (debug)
			{
				DebugLog.Log(this, "OnRespawn");
			}

			if ((IsActive) && (CharacterAbilities != null))
			{
				CharacterAbilities.TryStopAbility(this, true);
			}
			SetInteractable(null);
		}

		/// <summary>
		/// The event is global, so the ability reacts only when the attacker ID matches this
		/// character's own ability network ID.
		/// </summary>
		void OnStartFailedAttack(uint attackingPlayerID)
		{
			if ((IsActive) && (CharacterAbilities != null))
			{
				if (CharacterAbilities.netId.Value == attackingPlayerID)
				{
					if (debug)
					{
						DebugLog.Log(this, "OnStartFailedAttack");
					}

					if (CharacterAbilities != null)
					{
						CharacterAbilities.TryStopAbility(this, true);
					}
				}
			}
		}

		/// <summary>
		/// As with a failed attack, only the humiliating character itself is stopped.
		/// </summary>
		void OnHumiliationStarted(uint humiliatingPlayerID)
		{
			if ((IsActive) && (CharacterAbilities != null))
			{
				if (CharacterAbilities.netId.Value == humiliatingPlayerID)
				{
					if (debug)
					{
						DebugLog.Log(this, "OnHumiliationStarted");
					}

					if (CharacterAbilities != null)
					{
						CharacterAbilities.TryStopAbility(this, true);
					}
				}
			}
		}

		/// <summary>
		/// Resolves the arrested ID to a player and stops only when that player's object is this
		/// one; an unknown ID is ignored.
		/// </summary>
		void OnPlayerArrested(uint arrestedPlayerID)
		{
			if (IsActive)
			{
				var player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(arrestedPlayerID);
				if (player == null)
				{
					return;
				}

				if (player.gameObject == gameObject)
				{
					if (CharacterAbilities != null)
					{
						CharacterAbilities.TryStopAbility(this, true);
					}
				}
			}
		}

		/// <summary>
		/// The flag is set before any state change so that ResumeVignetting waits for it. Moving to
		/// PreformingAbilityInVignette runs the current state's exit hook, which can stop the
		/// interaction or cancel a turn in progress.
		/// </summary>
		void OnFlashVictimAbilityStarted()
		{
			if (debug)
			{
				DebugLog.Log(this, "OnFlashVictimAbilityStarted");
			}

			flashVictimIsActive = true;

			if (IsActive)
			{
				ChangeState(VignetteAbilityState.PreformingAbilityInVignette);
			}
		}

		void OnFlashVictimAbilityStopped()
		{
			// Unity reports a destroyed component as null, so a stop event arriving after
			// destruction returns early instead of touching this ability.
			if (this == null)
			{
				return;
			}

			flashVictimIsActive = false;
			ResumeVignetting();
		}

		/// <summary>
		/// Same pattern as the flash-victim handler, using its own flag.
		/// </summary>
		void OnFlashAbilityStarted()
		{
			if (debug)
			{
				DebugLog.Log(this, "OnFlashAbilityStarted");
			}

			flashIsActive = true;

			if (IsActive)
			{
				ChangeState(VignetteAbilityState.PreformingAbilityInVignette);
			}
		}

		void OnFlashAbilityStopped()
		{
			if (this == null)
			{
				return;
			}

			flashIsActive = false;
			ResumeVignetting();
		}

		/// <summary>
		/// Same pattern again for hullabaloo; the turn loop also polls the hullabaloo ability
		/// directly.
		/// </summary>
		void OnStartHullabaloo()
		{
			if (debug)
			{
				DebugLog.Log(this, "OnStartHullabaloo");
			}

			hullabalooIsActive = true;

			if (IsActive)
			{
				ChangeState(VignetteAbilityState.PreformingAbilityInVignette);
			}
		}

		void OnStopHullabaloo()
		{
			if (this == null)
			{
				return;
			}

			hullabalooIsActive = false;
			ResumeVignetting();
		}

		/// <summary>
		/// Returns to TurningToInteract rather than Vignetting, so the character re-faces the
		/// vignette first; if the ability is active with no stored vignette, it logs the problem
		/// and forces a stop instead.
		/// </summary>
		void ResumeVignetting()
		{
			if (hullabalooIsActive || flashIsActive || flashVictimIsActive)
			{
				return;
			}

			if (IsActive)
			{
				if (vignetteInteractable != null)
				{
					ChangeState(VignetteAbilityState.TurningToInteract);
				}
				else
				{
					Debug.LogErrorFormat(gameObject, "Vignette::ResumeVignetting - Ability active but vignetteInteractable is null!");

					if (CharacterAbilities != null)
					{
						CharacterAbilities.TryStopAbility(this, true);
					}
				}
			}
		}

		/// <summary>
		/// A body reset only forces a stop; unlike death or respawn, the stored vignette is kept.
		/// </summary>
		void OnCharacterReset()
		{
			if (debug)
			{
				Debug.LogFormat(gameObject, "Vignette::OnCharacterReset - {0}'s body has been reset.", name);
			}

			if ((IsActive) && (CharacterAbilities != null))
			{
				CharacterAbilities.TryStopAbility(this, true);
			}
		}

		/// <summary>
		/// A request for the current state is ignored, so its hooks never run twice. Otherwise the
		/// exit hook runs under the old value and the enter hook under the new one; for example,
		/// Vignetting to None calls ExitState_Vignetting, then only the time statistic update.
		/// </summary>
		void ChangeState(VignetteAbilityState newState)
		{
			if (currentState == newState)
			{
				if (debug)
				{
					Debug.LogFormat(gameObject, "Vignette::ChangeState - {0} already in {1} state.", name, currentState.ToString());
				}
				return;
			}
			ExitState(currentState);
			currentState = newState;
			EnterState(currentState);
		}

		void EnterState(VignetteAbilityState state)
		{
			if (debug)
			{
				Debug.LogFormat(gameObject, "Vignette::EnterState - {0} entering {1} state.", name, state.ToString());
			}

			// Time is closed out on entering any state except Vignetting or
			// PreformingAbilityInVignette, so time spent in a hullabaloo or flash still counts,
			// while a return through TurningToInteract ends one timed block.
			if ((state != VignetteAbilityState.Vignetting) && (state != VignetteAbilityState.PreformingAbilityInVignette))
			{
				UpdateTimeInVignetteStat();
			}

			switch (state)
			{
				case VignetteAbilityState.WaitingToStart:
					EnterState_WaitingToStart();
					break;
				case VignetteAbilityState.TurningToInteract:
					EnterState_TurningToInteract();
					break;
				case VignetteAbilityState.Vignetting:
					EnterState_Vignetting();
					break;
				case VignetteAbilityState.None:
				case VignetteAbilityState.PreformingAbilityInVignette:
					break;
				// Total and any other value fall through to an error log.
				default:
					Debug.LogErrorFormat(gameObject, "Vignette::EnterState - Attempting to enter unhandled state {0} on {1}", state.ToString(), name);
					break;
			}
		}

		void ExitState(VignetteAbilityState state)
		{
			if (debug)
			{
				Debug.LogFormat(gameObject, "Vignette::ExitState - {0} exiting {1} state.", name, state.ToString());
			}

			switch (state)
			{
				case VignetteAbilityState.WaitingToStart:
					ExitState_WaitingToStart();
					break;
				case VignetteAbilityState.TurningToInteract:
					ExitState_TurningToInteract();
					break;
				case VignetteAbilityState.Vignetting:
					ExitState_Vignetting();
					break;
				case VignetteAbilityState.None:
				case VignetteAbilityState.PreformingAbilityInVignette:
					break;
				default:
					Debug.LogErrorFormat(gameObject, "Vignette::ExitState - Attempting to exit unhandled state {0} on {1}", state.ToString(), name);
					break;
			}
		}

		/// <summary>
		/// Only the local player records time, and only while vignettingStartTime is nonzero. For
		/// example, 12.6 s rounds to 13 and is added; 0.4 s rounds to 0 and adds nothing, but the
		/// timer is still cleared.
		/// </summary>
		void UpdateTimeInVignetteStat()
		{
			if ((vignettingStartTime != 0) && (IsInteractorPlayer))
			{
				if (player.isLocalPlayer)
				{
					int secondsInVignette = Mathf.RoundToInt(Time.time - vignettingStartTime);

					if (debugVignettingTime)
					{
						Debug.LogFormat("Vignetting stopped {0}, lasted for {1} seconds", Time.time, secondsInVignette);
					}

					if ((secondsInVignette > 0) && (Singleton<AchievementsManager>.Instance != null))
					{
						Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.seconds_in_vignette, secondsInVignette, false);
					}
					vignettingStartTime = 0;
				}
			}
		}

		/// <summary>
		/// Occlusion is switched first, then the interaction starts, then the leader-changed event
		/// is subscribed. The timer starts only if it is not already running.
		/// </summary>
		void EnterState_Vignetting()
		{
			ChangeOcclusionForVignetteEnabled(true);
			StartInteracting();
			ToggleEventsForVignette(true, vignetteInteractable);
			if ((vignettingStartTime == 0) && (IsInteractorPlayer))
			{
				if (player.isLocalPlayer)
				{
					vignettingStartTime = Time.time;

					if (debugVignettingTime)
					{
						Debug.LogFormat("vignetting started - {0}", vignettingStartTime);
					}
				}
			}
		}

		/// <summary>
		/// Undoes EnterState_Vignetting and also cancels any pending animation refresh;
		/// HideAttachments is a no-op if StopInteracting already hid them.
		/// </summary>
		void ExitState_Vignetting()
		{
			StopInteracting();
			ChangeOcclusionForVignetteEnabled(false);
			ToggleEventsForVignette(false, vignetteInteractable);
			StopAnimRefreshWait();
			HideAttachments();
		}

		/// <summary>
		/// Acts only for the local player and only when the vignette asks for it; passing true
		/// turns the camera occlusion check off, and false turns it back on.
		/// </summary>
		void ChangeOcclusionForVignetteEnabled(bool bEnable)
		{
			if ((vignetteInteractable != null) && (vignetteInteractable.DisableOcclusionCheck)
				&& (IsInteractorPlayer) && (player.isLocalPlayer))
			{
				XPlayerCamera playerCamera = gameObject.GetComponentForType<XPlayerCamera>();
				if (playerCamera != null)
				{
					if (playerCamera.CameraController != null)
					{
						playerCamera.CameraController.occlusionCheck = !bEnable;
					}
				}
			}
		}

		/// <summary>
		/// The subscription lives on the vignette object, so the same vignette reference must be
		/// passed when unregistering; a null vignette is ignored either way.
		/// </summary>
		void ToggleEventsForVignette(bool register, VignetteInteractable vignette)
		{
			if (register)
			{
				if (vignette != null)
				{
					EventHandler.RegisterEvent(vignette, Events.GetEventIDString(EventID.VignetteLeaderChanged), VignetteLeaderChanged);
				}
			}
			else
			{
				if (vignette != null)
				{
					EventHandler.UnregisterEvent(vignette, Events.GetEventIDString(EventID.VignetteLeaderChanged), VignetteLeaderChanged);
				}
			}
		}

		/// <summary>
		/// With no leader, the vignette makes this character leader when GetNumUsedInteractors for
		/// this ID is at least 1. The animation is then refreshed and the start event is broadcast
		/// under the player or NPC ID. Collision is disabled for move-to-point vignettes, the
		/// attachment type is set and shown, and the vignette's Interact is called.
		/// </summary>
		void StartInteracting()
		{
			if (debug)
			{
				DebugLog.Log(this, "Interact");
			}
			if (vignetteInteractable != null)
			{
				if (vignetteInteractable.LeaderId == NetworkInstanceId.Invalid)
				{
					if (vignetteInteractable.GetNumUsedInteractors(netID.Value) >= 1)
					{
						vignetteInteractable.UpdateInteractionLeader(netID);
					}
				}
				RefreshAnimation();

				if (IsInteractorPlayer)
				{
					EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StartVignette), netID.Value, vignetteInteractable);
				}
				else
				{
					EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.NPCStartVignette), netID.Value, vignetteInteractable);
				}

				if (vignetteInteractable.MoveToInteractionPoint)
				{
					ToggleCharacterCollision(false);
				}
				SetAttachmentType();
				ShowAttachments();
				vignetteInteractable.Interact(netID);
			}
			else if (debug)
			{
				DebugLog.LogWarning(this, "Interact - Vignette Interactable is NULL!");
			}
		}

		/// <summary>
		/// Collision is restored before the vignette releases this character, and the next start
		/// delay is shortened to the repeat time. The stop event is broadcast even with no
		/// vignette, in which case null is passed. XInteract is then cleared and forced to update.
		/// </summary>
		void StopInteracting()
		{
			if (vignetteInteractable != null)
			{
				if (vignetteInteractable.MoveToInteractionPoint)
				{
					ToggleCharacterCollision(true);
				}
				vignetteInteractable.StopInteraction(netID);
				HideAttachments();
				currentWaitForStartTime = waitForStartRepeatTime;
				if (debugWaitForStart)
				{
					DebugLog.Log(this, string.Format("Enable - Current Wait For Start Time: {0}", currentWaitForStartTime));
				}
			}

			if (IsInteractorPlayer)
			{
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StopVignette), netID.Value, vignetteInteractable);
			}
			else
			{
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.NPCStopVignette), netID.Value, vignetteInteractable);
			}

			XInteract interact = gameObject.GetComponentForType<XInteract>();
			if (interact != null)
			{
				interact.ClearInteraction();
				interact.ForceUpdate();
			}
		}

		/// <summary>
		/// Called when an interactable area enter event has occurred.
		/// </summary>
		/// <param name="interactable"></param>
		void OnInteractableAreaEnter(XInteractable interactable)
		{
			if (debug)
			{
				DebugLog.Log(this, "OnInteractableAreaEnter");
			}

			SetInteractable(interactable);
		}

		/// <summary>
		/// Called when an interactable area exit event has occurred.
		/// </summary>
		/// <param name="interactable"></param>
		void OnInteractableAreaExit(XInteractable interactable)
		{
			// Exits from any area other than the stored vignette are ignored.
			if (interactable == vignetteInteractable)
			{
				if (debug)
				{
					DebugLog.Log(this, "OnInteractableAreaExit");
				}

				if ((IsActive) && (CharacterAbilities != null))
				{
					CharacterAbilities.TryStopAbility(this, true);
				}
				SetInteractable(null);
			}
		}

		/// <summary>
		/// Setting the same value does nothing; clearing the vignette while any state other than
		/// None is current only logs an error, and the state is left as it is.
		/// </summary>
		void SetVignetteInteractable(VignetteInteractable newVal)
		{
			if (newVal == vignetteInteractable)
			{
				if ((vignetteInteractable != null) && (debug))
				{
					DebugLog.Log(this, string.Format("SetVignetteInteractable - Same Interactable: {0}", vignetteInteractable.gameObject.name));
				}
				return;
			}

			vignetteInteractable = newVal;

			if (vignetteInteractable == null)
			{
				if (currentState != VignetteAbilityState.None)
				{
					Debug.LogErrorFormat(gameObject, "Vignette::SetVignetteInteractable - vignetteInteractable set to null on {0} during {1} state!", name, currentState.ToString());
				}

				if (debug)
				{
					DebugLog.Log(this, "SetVignetteInteractable - New Interactable is NULL");
				}
			}
		}

		/// <summary>
		/// A new interactable replaces the stored one only when the ability is inactive or has no
		/// vignette. Non-vignette interactables return early and skip the final RefreshAnimation.
		/// The full start delay is restored when the vignette allows interaction.
		/// </summary>
		void SetInteractable(XInteractable interactable, bool clearInteraction=true)
		{
			// Enable interaction.
			if (interactable != null)
			{
				if (debug)
				{
					DebugLog.Log(this, string.Format("Enable Interaction - Interactable: {0}", interactable.gameObject.name));
				}

				if ((!IsActive) || (vignetteInteractable == null))
				{
					VignetteInteractable vignette = interactable as VignetteInteractable;
					if (vignette == null)
					{
						return;
					}

					SetVignetteInteractable(vignette);

					if (vignetteInteractable != null)
					{
						if (debug)
						{
							DebugLog.Log(this, string.Format("Enable Interaction: {0}", vignetteInteractable.name));
							Debug.LogFormat(vignetteInteractable, "Enable Interaction: {0}", vignetteInteractable.name);
						}

						if (CanInteract())
						{
							XInteract interact = gameObject.GetComponentForType<XInteract>();
							if (interact != null)
							{
								interact.ClearPreviousInteraction();
							}

							currentWaitForStartTime = waitForStartTime;
							if (debugWaitForStart)
							{
								DebugLog.Log(this, string.Format("EnableInteraction - Current Wait For Start Time: {0}", currentWaitForStartTime));
							}
						}
					}
					else if (debug)
					{
						DebugLog.LogWarning(this, "EnableInteraction - Vignette Interactable is NULL!");
					}
				}
				else if (debug)
				{
					DebugLog.LogWarning(this, "Enable Interaction - Already Vignetting");
				}
			}
			// Disable interaction.
			else
			{
				if (debug)
				{
					DebugLog.Log(this, "Disable Interaction");
				}

				if (vignetteInteractable != null)
				{
					// Leaving the vignette as its leader hands leadership back with a default ID;
					// the change is announced only if the vignette then reports a valid leader.
					bool bWasLeader = vignetteInteractable.LeaderId == netID;
					if (bWasLeader)
					{
						vignetteInteractable.UpdateInteractionLeader(new NetworkInstanceId());

						if (vignetteInteractable.LeaderId != NetworkInstanceId.Invalid)
						{
							if (debugLeaderChanged)
							{
								DebugLog.Log(vignetteInteractable, string.Format("VignetteLeaderChanged"));
							}
							EventHandler.ExecuteEvent(vignetteInteractable, Events.GetEventIDString(EventID.VignetteLeaderChanged));
						}
					}
				}

				// With clearInteraction false, leadership is released but the vignette reference
				// is kept.
				if (clearInteraction)
				{
					SetVignetteInteractable(null);
				}
			}

			// Re-runs animator state selection and restarts the refresh timer, or only logs when
			// no vignette remains.
			RefreshAnimation();
		}

		/// <summary>
		/// StartInteracting calls this with false for move-to-point vignettes, and StopInteracting
		/// restores it. A player toggles its CharacterController, while an NPC toggles its capsule
		/// collider and NavMeshAgent.
		/// </summary>
		void ToggleCharacterCollision(bool bEnable)
		{
			if (IsInteractorPlayer)
			{
				if (debug)
				{
					DebugLog.Log(this, string.Format("Enable Collision - Player: {0}", bEnable));
				}
				CharacterController controller = gameObject.GetComponentForType<CharacterController>();
				if (controller != null)
				{
					controller.enabled = bEnable;
				}
			}
			else if (IsInteractorNPC)
			{
				if (debug)
				{
					DebugLog.Log(this, string.Format("Enable Collision - NPC: {0}", bEnable));
				}
				CapsuleCollider collider = gameObject.GetComponentForType<CapsuleCollider>();
				if (collider != null)
				{
					collider.enabled = bEnable;
				}

				UnityEngine.AI.NavMeshAgent agent = gameObject.GetComponentForType<UnityEngine.AI.NavMeshAgent>();
				if (agent != null)
				{
					agent.enabled = bEnable;
				}
			}
		}

		void EnterState_WaitingToStart()
		{
			// Uses whichever delay is current, either the full delay or the shorter repeat delay.
			startVignettingCR = StartCoroutine(WaitToStartVignetting(currentWaitForStartTime));
		}

		void ExitState_WaitingToStart()
		{
			if (startVignettingCR != null)
			{
				StopCoroutine(startVignettingCR);
				startVignettingCR = null;
			}
		}

		/// <summary>
		/// After the delay, the state moves to TurningToInteract; leaving WaitingToStart early
		/// stops this coroutine before it gets there.
		/// </summary>
		IEnumerator WaitToStartVignetting(float waitTime)
		{
			if (debug)
			{
				DebugLog.Log(this, string.Format("Waiting to Start Vignetting for {0} secs", waitTime));
			}

			yield return new WaitForSeconds(waitTime);

			ChangeState(VignetteAbilityState.TurningToInteract);
		}

		void StartUpdatingInteractionAreas()
		{
			// Runs only for the local player, only while the InteractionManager exists, and only
			// one loop at a time.
			if ((IsInteractorPlayer) && (player.isLocalPlayer))
			{
				if ((Singleton<InteractionManager>.Instance != null) && (updateInteractionsCR == null))
				{
					updateInteractionsCR = StartCoroutine(UpdateInteractionAreas());
				}
			}
		}

		void StopUpdatingInteractionAreas()
		{
			if (updateInteractionsCR != null)
			{
				StopCoroutine(updateInteractionsCR);
				updateInteractionsCR = null;
			}
		}

		/// <summary>
		/// Each pass walks every listed vignette with an area model. The model pulses if this
		/// character is vignetting in it, hides if a single-user vignette is full, and otherwise
		/// shows within range: at 4 m the squared distance is 16, within 25, so it shows; at 6 m it
		/// is 36, so it hides.
		/// </summary>
		IEnumerator UpdateInteractionAreas()
		{
			WaitForSeconds updateWait = new WaitForSeconds(updateInteractionsWait);
			while (true)
			{
				var vignettes = Singleton<InteractionManager>.Instance.VignetteInteractions;
				for (int i = 0; i < vignettes.Count; ++i)
				{
					VignetteInteractable vignette = vignettes[i];
					if ((vignette != null) && (vignette.InteractionAreaModel != null))
					{
						if (!disablePulseInteractionArea && (currentState == VignetteAbilityState.Vignetting) && (vignette.IsInteracting(netID)))
						{
							vignette.PulseInteractionAreaModel();
						}
						else if ((vignette.IsFull()) && (vignette.MaxUsers == 1))
						{
							vignette.EnableInteractionAreaModel(false);
						}
						else
						{
							float sqrDistance = (this.transform.position - vignette.InteractionAreaModel.transform.position).sqrMagnitude;
							if (sqrDistance > interactionAreaEnableDistance * interactionAreaEnableDistance)
							{
								vignette.EnableInteractionAreaModel(false);
							}
							else
							{
								vignette.EnableInteractionAreaModel(true);
							}
						}
					}
				}
				// The loop only ends when StopUpdatingInteractionAreas stops it, at game end.
				yield return updateWait;
			}
		}

		void RefreshAnimation()
		{
			// Unity reports a destroyed component as null; a late call then logs and returns.
			if (this == null)
			{
				Debug.LogErrorFormat("Vignette::RefreshAnimation - still called after OnDestroy!");
				return;
			}
			// DetermineStates makes the animator monitor query GetDestinationState again, which is
			// how the current state's clip is applied.
			m_AnimatorMonitor.DetermineStates();

			if (vignetteInteractable != null)
			{
				// Any pending wait is stopped, and a new one starts only for a positive refresh
				// time, with updateLeader set so the leader can be rotated when it fires.
				float newWaitTime = vignetteInteractable.GetAnimRefreshTime(netID.Value);
				StopAnimRefreshWait();
				if(newWaitTime > 0f)
				{
					StartAnimRefreshWait(newWaitTime, true);
				}
			}
			else if (debug)
			{
				DebugLog.LogWarning(this, "RefreshAnimation - Vignette Interactable is NULL!");
			}
		}

		void EnterState_TurningToInteract()
		{
			// ChangeState is called from inside EnterState, so TurningToInteract is exited at
			// once; its exit hook returns early under the same switch.
			if (disableTurnToInteract)
			{
				ChangeState(VignetteAbilityState.Vignetting);
				return;
			}

			if (debug || debugTurn)
			{
				DebugLog.Log(this, "Start Turning To Interact");
			}

			updateTurningToInteractCR = StartCoroutine(UpdateTurningToInteract());
		}

		void ExitState_TurningToInteract()
		{
			// Matches the early return in EnterState_TurningToInteract, which starts no coroutine.
			if (disableTurnToInteract)
			{
				return;
			}

			if (debug || debugTurn)
			{
				DebugLog.Log(this, "Stop Turning To Interact");
			}

			// Clearing the direction stops GetDestinationState from returning a turn clip.
			turningToInteractState = TurnToInteractState.None;
			if (updateTurningToInteractCR != null)
			{
				StopCoroutine(updateTurningToInteractCR);
				updateTurningToInteractCR = null;
			}
		}

		/// <summary>
		/// StartCoroutine runs this synchronously until its first yield, so the early branches
		/// below finish before updateTurningToInteractCR is assigned.
		/// </summary>
		IEnumerator UpdateTurningToInteract()
		{
			// A missing vignette forces a stop instead of turning.
			if (vignetteInteractable == null)
			{
				Debug.LogErrorFormat(gameObject, "Vignette::UpdateTurningToInteract - cannot turn towards a null vignette!");
				if (CharacterAbilities != null)
				{
					CharacterAbilities.TryStopAbility(this, true);
				}
				yield break;
			}

			if (vignetteInteractable.MoveToInteractionPoint || vignetteInteractable.ImmediateLookAtInteractionPoint)
			{
				// The handle is not yet set on this first pass, so ChangeState cannot stop this
				// coroutine; it ends here instead.
				ChangeState(VignetteAbilityState.Vignetting);
				yield break;
			}

			// A face position equal to the current position would give a zero look direction, so
			// the turn is skipped.
			Vector3 targetLookAtPos = vignetteInteractable.GetFacePosition(transform.position);
			if (targetLookAtPos == transform.position)
			{
				ChangeState(VignetteAbilityState.Vignetting);
				yield break;
			}

			Quaternion targetRot = Quaternion.LookRotation(targetLookAtPos - transform.position);
			float angle = Quaternion.Angle(transform.rotation, targetRot);

			if (debug || debugTurn)
			{
				DebugLog.Log(this, string.Format("Turning To Interact - Rot: {0}, Look Rot: {1}, Angle: {2}", transform.rotation.eulerAngles.y, targetRot.eulerAngles.y, angle));
			}

			if (angle > turnToInteractRotationStoppingAngle)
			{
				// The sign of the cross product's y gives the turn side: facing +Z with the target
				// at +X gives a cross of (0, 1, 0), a positive y, so the turn is Right; a negative
				// y means Left.
				Vector3 cross = Vector3.Cross(transform.rotation * Vector3.forward, targetRot * Vector3.forward);
				if (cross.y < 0)
				{
					turningToInteractState = TurnToInteractState.Left;
				}
				else
				{
					turningToInteractState = TurnToInteractState.Right;
				}

				if (debug || debugTurn)
				{
					DebugLog.Log(this, string.Format("Turning To Interact - Direction: {0}", turningToInteractState.ToString()));
				}

				// Re-evaluates animator states now that a direction is set, so the matching turn
				// clip plays.
				m_AnimatorMonitor.DetermineStates();

				// The movement component gets only the horizontal direction, with y zeroed, and is
				// skipped when that direction is zero.
				if (CharacterMove != null) {
					Vector3 dirToTarget = targetLookAtPos - transform.position;
					dirToTarget.y = 0;
					if (dirToTarget.sqrMagnitude > 0f) {
						CharacterMove.FaceDirection(dirToTarget.normalized, false);
					}
				}

				bool turnComplete = false;
				// One RotateTowards step per frame; the loop also ends early when a
				// non-interruptible ability or a hullabaloo becomes active, and in that case it
				// still proceeds to Vignetting.
				while (!turnComplete)
				{
					Quaternion newRot = Quaternion.RotateTowards(transform.rotation, targetRot, turnToInteractSpeed * Time.deltaTime);
					transform.rotation = newRot;

					angle = Quaternion.Angle(transform.rotation, targetRot);

					if (debug || debugTurn)
					{
						DebugLog.Log(this, string.Format("Update Turning To Interact - Direction: {0}, Rot: {1}, Angle: {2}", turningToInteractState.ToString(), transform.rotation.eulerAngles.y, angle));
					}

					bool nonInteruptableAbilityActive = IsNonInterruptableAbilityActive();

					bool hullaballooActive = false;
					PerformHullabaloo hullaballoo = gameObject.GetComponentForType<PerformHullabaloo>();
					if (hullaballoo != null)
					{
						hullaballooActive = hullaballoo.IsActive;
					}

					turnComplete = ((Quaternion.Angle(transform.rotation, targetRot) <= turnToInteractRotationStoppingAngle) || (nonInteruptableAbilityActive) || (hullaballooActive));

					yield return null;
				}

				turningToInteractState = TurnToInteractState.None;
			}
			ChangeState(VignetteAbilityState.Vignetting);
		}

		/// <summary>
		/// Does nothing on a destroyed component or an inactive object. A non-positive wait picks a
		/// random 1 to 2 s; for example, the default -1 might become 1.4 s.
		/// </summary>
		void StartAnimRefreshWait(float waitTime=-1, bool updateLeader=false)
		{
			if ((this != null) && (gameObject.activeInHierarchy))
			{
				StopAnimRefreshWait();

				if (waitTime <= 0f)
				{
					waitTime = UnityEngine.Random.Range(1f, 2f);
				}
				waitForAnimCR = StartCoroutine(WaitOnAnimation(waitTime, updateLeader));
			}
		}

		void StopAnimRefreshWait()
		{
			if (waitForAnimCR != null)
			{
				StopCoroutine(waitForAnimCR);
				waitForAnimCR = null;
			}
		}

		/// <summary>
		/// After the wait, leadership is reset and announced if the leader is no longer
		/// interacting, or if this character leads and updateLeader is set.
		/// </summary>
		IEnumerator WaitOnAnimation(float waitTime, bool updateLeader)
		{
			if (waitTime > 0f)
			{
				yield return new WaitForSeconds(waitTime);
			}

			// Unity's bool conversion also treats a destroyed vignette as absent.
			if (vignetteInteractable)
			{
				if (!vignetteInteractable.IsLeaderInteracting() || ((netID == vignetteInteractable.LeaderId) && updateLeader))
				{
					vignetteInteractable.UpdateInteractionLeader(new NetworkInstanceId());
					if (debugLeaderChanged)
					{
						DebugLog.Log(vignetteInteractable, string.Format("VignetteLeaderChanged"));
					}
					EventHandler.ExecuteEvent(vignetteInteractable, Events.GetEventIDString(EventID.VignetteLeaderChanged));
				}
			}
			// The handle is cleared before RefreshAnimation, so its StopAnimRefreshWait does not
			// stop this running coroutine; a positive refresh time then chains another wait.
			waitForAnimCR = null;
			RefreshAnimation();
		}

		// One of the Interactors has started vignetting
		void CharacterStartedVignette(uint interacterID, VignetteInteractable vignette)
		{
			if (currentState == VignetteAbilityState.Vignetting)
			{
				if ((vignetteInteractable) && (vignetteInteractable == vignette))
				{
					if (vignetteInteractable.GetNumUsedInteractors(interacterID) == 1)
					{
						StartAnimRefreshWait();
					}
				}
			}
		}

		// One of the Interactors has stopped vignetting
		void CharacterStoppedVignette(uint interacterID, VignetteInteractable vignette)
		{
			if (currentState == VignetteAbilityState.Vignetting)
			{
				if ((vignetteInteractable) && (vignetteInteractable == vignette))
				{
					if (vignetteInteractable.GetNumUsedInteractors(interacterID) == 1)
					{
						StartAnimRefreshWait();
					}
				}
			}
		}

		/// <summary>
		/// Received through the subscription made in EnterState_Vignetting; while active, it
		/// schedules a random 1 to 2 s animation refresh.
		/// </summary>
		void VignetteLeaderChanged()
		{
			if(IsActive)
			{
				if(this == null)
				{
					Debug.LogErrorFormat(gameObject, "VignetteLeaderChanged called on null game object.");
					Debug.Break();
					return;
				}
				StartAnimRefreshWait();
			}
		}
		/// <summary>
		/// Announces the vignette's attachment type before ShowAttachments reveals a hand; a None
		/// type sends nothing.
		/// </summary>
		void SetAttachmentType()
		{
			if (TargetVignette != null)
			{
				CharacterAttachmentType attachmentType = TargetVignette.GetAttachmentType();
				if (attachmentType != CharacterAttachmentType.None)
				{
					EventHandler.ExecuteEvent<CharacterAttachmentType>(gameObject, Events.GetEventIDString(EventID.AttachmentChange), attachmentType);
				}
			}
		}
		/// <summary>
		/// The hand comes from CharacterManager: Left shows the left hand and hides the right, and
		/// any other answer does the reverse. With a None type nothing is shown, but
		/// attachmentsShown is still set.
		/// </summary>
		void ShowAttachments()
		{
			if (!attachmentsShown)
			{
				attachmentsShown = true;

				if (debug)
				{
					DebugLog.Log(this, "Show Attachments");
				}

				if (TargetVignette != null)
				{
					CharacterAttachmentType attachmentType = TargetVignette.GetAttachmentType();
					if (attachmentType != CharacterAttachmentType.None)
					{
						CharacterAttachmentHand hand = Singleton<CharacterManager>.Instance.GetAttachmentHand(attachmentType);
						if (hand == CharacterAttachmentHand.Left)
						{
							EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttachmentShow), true, CharacterAttachmentHand.Left);
							EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttachmentShow), false, CharacterAttachmentHand.Right);
						}
						else
						{
							EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttachmentShow), false, CharacterAttachmentHand.Left);
							EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttachmentShow), true, CharacterAttachmentHand.Right);
						}
					}
				}
			}
		}

		/// <summary>
		/// Hides both hands regardless of which hand was shown, and only once per show.
		/// </summary>
		void HideAttachments()
		{
			if (attachmentsShown)
			{
				attachmentsShown = false;

				if (debug)
				{
					DebugLog.Log(this, "Hide Attachments");
				}

				EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttachmentShow), false, CharacterAttachmentHand.Left);
				EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttachmentShow), false, CharacterAttachmentHand.Right);
			}
		}
	}
}

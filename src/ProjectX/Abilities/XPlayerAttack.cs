/*
 * Drives a character's melee attack on a chosen victim, from deciding whether an attack is allowed
 * through an optional short repositioning to the kill or stun it triggers on the victim. Each
 * frame with control, UpdateAbility refreshes the victim from the current interactable,
 * re-evaluates CanAttack, and starts the attack on button press through PlayerKill. When the
 * ability system starts the ability, Enable(true) gathers kill-bonus context on the server and
 * calls TryAttack, which either attacks at once or runs a timed move coroutine that ends in
 * DoAttack. DoAttack starts XAttackDeath or XAttackStun on the victim and a coroutine that waits
 * out the animation. FinishAttack stops the ability once that wait has ended, and Enable(false)
 * resets all shared state.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Input;
using ProjectX.Player;
using ProjectX.Weapons;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.AI;
using SELDELOR.Utils;
using System.Collections.Generic;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Character ability whose state is split between attackState, which gates interruption and the
    /// interaction updates, and the flags useStunAttack and useRiposteAttack, which pick the
    /// animation, the timings and which victim ability is started.
    /// </summary>
    public class XPlayerAttack : CharacterAbility
    {
        /// <summary>
        /// Phases of one attack; any value other than None makes IsAttackActive true, which blocks
        /// interruption and freezes interaction changes.
        /// </summary>
        public enum AttackState
        {
            None,       // Not Active
            Started,    // For things that happen immediately on activation (eg. enable StateDisables)
            MovingToAttack, // Moving to Attack position before attacking
            Attacking,  // Attacking state
            Riposting, 	// Riposting state
            Total
        }

        /// <summary>
        /// Direction chosen by CheckAttackPosition from the squared distance to the interactable;
        /// None means the attacker is already within the preferred band and attacks in place.
        /// </summary>
        public enum MoveToAttackState
        {
            None,
            Back,       // Moving Backwards
            Forward,    // Moving Forwards
            Total
        }

        //======
        [Header("Debug")]
        public bool debug = false;
        public bool debugInteraction = false;
        public bool debugState = false;
        public bool debugCheckStart = false;
        public bool debugMoveToAttackPos = false;
        public bool debugRiposte = false;

        [Header("Kill")]
        [SerializeField, Tooltip("The layers that the killer can kill on.")]
        LayerMask killLayer = 0;

        /// <summary>
        /// With the default band of 1 to 1.2, an attacker 0.8 away moves back, one 1.5 away moves
        /// forward, and one 1.1 away attacks where it stands.
        /// </summary>
        [Header("Move To Attack")]
        [Tooltip("Movement to attack position will be disabled if this is false.")]
        [SerializeField] bool allowMoveToAttack = true;
        /// <summary>
        /// Compared as a square against the squared distance, and also used as the spacing of the
        /// move target from the victim in both directions.
        /// </summary>
        [Tooltip("Minimum range for Attack, any closer than this and we'll try to move back before attacking.")]
        [SerializeField] float moveToAttackMinRange = 1f;   // Keeping it a little close for gameplay reasons.
        /// <summary>
        /// Only decides whether a forward move is needed; the move itself still aims at
        /// moveToAttackMinRange from the victim.
        /// </summary>
        [SerializeField, Tooltip("Maximum range for Attack, any further than this and we'll try to move forwards before attacking.")]
        float moveToAttackMaxRange = 1.2f;
        /// <summary>
        /// Upper bound on the move coroutine; the attack begins when this runs out even if the
        /// target position was not reached.
        /// </summary>
        [Tooltip("Max Time to wait whilst moving back before starting attack.")]
        [SerializeField] float moveToAttackBackTime = 1.0f;
        [SerializeField, Tooltip("Max Time to wait whilst moving forward before starting attack.")]
        float moveToAttackForwardTime = 1.0f;
        [SerializeField, Tooltip("Anim to play whilst moving back before starting attack.")]
        string moveToAttackBackAnim = string.Empty;
        [SerializeField, Tooltip("Anim to play whilst moving forward before starting attack.")]
        string moveToAttackForwardAnim = string.Empty;
        [SerializeField, Tooltip("Speed to move when moving back or forward before starting attack.")]
        float moveToAttackSpeed = 5f;
        /// <summary>
        /// Squared before comparing, so the default 0.1 ends the move once the attacker is within
        /// 0.01 squared units of the target.
        /// </summary>
        [SerializeField, Tooltip("Distance threshold for attacker position when moving to attack target position.")]
        float moveToAttackThreshold = 0.1f;
        /// <summary>
        /// Passed to PlayerKill.StartAttack already squared, so the default 0.1 arrives as 0.01.
        /// </summary>
        [SerializeField, Tooltip("Distance threshold for attacker position when checking to see if attacker is in position to attack.")]
        float atAttackPosThreshold = 0.1f;
        /// <summary>
        /// Mask for the overlap-sphere test at the move target; a hit on any layer here, other than
        /// the attacker or its direct children, cancels the move and the attack runs in place.
        /// </summary>
        [SerializeField, Tooltip("The layers that will block this player from moving to attack position.")]
        LayerMask moveToAttackBlockingLayers;


        /// <summary>
        /// Combined with the weapon animation prefix as "prefix.state" to name the front-attack
        /// animator state.
        /// </summary>
        [Header("Animation")]
        [SerializeField, Tooltip("The name of the animation state for the attack from front animation.")]
        string attackFrontAnimState = string.Empty;

        /// <summary>
        /// These keys are read only in debug builds by UpdateDebug.
        /// </summary>
        [Header("Other")]
        [Tooltip("Key to toggle Debug.")]
        [SerializeField] KeyCode toggleDebugKey = KeyCode.F1;
        [SerializeField, Tooltip("Key to toggle Check Start Debug.")]
        KeyCode toggleDebugCheckStartKey = KeyCode.F2;



        /// <summary>
        /// Recomputed by UpdateCheckStart on every controlled frame and in CanStartAbility, then
        /// read by UpdateStart to allow a button-triggered start.
        /// </summary>
        bool canAttack = false; // Can we attack?
        WeaponType currentWeaponType = WeaponType.None; // Weapon type player has
        /// <summary>
        /// Kept as enumerators so Enable(false) can stop a running wait or move coroutine when the
        /// ability is stopped.
        /// </summary>
        IEnumerator waitForAttackAnimCR = null; // So we can cancel it
        IEnumerator movingToAttackCR = null; // So we can cancel it
        /// <summary>
        /// Set from outside through SetRiposte; when true, StartAttack skips PlayerKill, timings
        /// grow by the riposte animation length, and DoAttack enters Riposting.
        /// </summary>
        bool useRiposteAttack = false;  // Do we use riposte attack animation?
        /// <summary>
        /// Only AttackFromFront yields a non-zero animation length and a destination animation
        /// state in this class.
        /// </summary>
        AttackDirectionState attackDirectionState = AttackDirectionState.AttackFromFront;
        XPlayer _player = null;
        /// <summary>
        /// Looks up the XPlayer lazily and caches it; when none exists it logs an error and returns
        /// null, and will search again on the next access since nothing is cached.
        /// </summary>
        XPlayer Player
        {
            get
            {
                if (_player == null)
                {
                    _player = Utility.GetComponentForType<XPlayer>(gameObject);
                    if (_player == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XPlayerAttack ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", name);
                    }
                }
                return _player;
            }
        }
        PlayerKill playerKill = null;
        /// <summary>
        /// Same lazy lookup and caching as Player, used by StartAttack to send the attack request.
        /// </summary>
        PlayerKill PlayerKill
        {
            get
            {
                if (playerKill == null)
                {
                    playerKill = Utility.GetComponentForType<PlayerKill>(gameObject);
                    if (playerKill == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XPlayerAttack ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", name);
                    }
                }
                return playerKill;
            }
        }
        /// <summary>
        /// True when there is no CharacterAbilities or it reports control.
        /// </summary>
        bool HasControl
        {
            get
            {
                if (CharacterAbilities == null || CharacterAbilities.HasControl())
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// The setter ignores writes of the current value, so the debug log line appears only on
        /// real changes.
        /// </summary>
        public bool CanAttack
        {
            get
            {
                return canAttack;
            }
            set
            {
                if (canAttack != value)
                {
                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("CanAttack updated = {0}", value));
                    }
                    canAttack = value;
                }
            }
        }
        /// <summary>
        /// Read-only from outside and changed through SetStun; reset to false whenever the attack
        /// is cancelled or the ability stops.
        /// </summary>
        bool useStunAttack = false; // Do we use stun attack?
        public bool UseStunAttack
        {
            get
            {
                return useStunAttack;
            }
        }
        /// <summary>
        /// Cleared each time the ability starts; the setter is public.
        /// </summary>
        bool caughtBySecurity = false;
        public bool CaughtBySecurity
        {
            get
            {
                return caughtBySecurity;
            }
            set
            {
                caughtBySecurity = value;
            }
        }
        /// <summary>
        /// Held as a Coroutine so AttackScreenShake can restart it and Enable(false) can stop it;
        /// ScreenShakeAfterDelay nulls it after firing.
        /// </summary>
        Coroutine screenShakeAfterDelayCR = null;
        GameObject victim = null;
        /// <summary>
        /// The setter is protected, logs only when the victim actually changes, and is driven by
        /// SetVictim, UpdateInteraction, EnableInteraction, Cancel and Enable(false).
        /// </summary>
        public GameObject Victim
        {
            get
            {
                return victim;
            }
            protected set
            {
                if (victim != value)
                {
                    if (debugInteraction)
                    {
                        DebugLog.Log(this, string.Format("{0}'s victim changed from {1} to {2} ", gameObject.name, victim == null ? "null" : victim.name, value == null ? "null" : value.name));
                    }
                    victim = value;
                }
            }
        }
        /// <summary>
        /// Written only by CheckAttackPosition, which resets it to None on every call before
        /// choosing a direction.
        /// </summary>
        MoveToAttackState moveToAttackState = MoveToAttackState.None;
        AttackState attackState = AttackState.None;
        public bool IsAttackActive
        {
            get
            {
              return attackState != AttackState.None;
            }
        }
        public bool HasAttackStarted
        {
            get
            {
                return attackState == AttackState.Started;
            }
        }
        public bool IsMovingToAttack
        {
            get
            {
                return attackState == AttackState.MovingToAttack;
            }
        }
        public bool IsAttacking
        {
            get
            {
                // Riposting counts as attacking, so UpdateCheckStart refuses a new attack during
                // either phase.
                return attackState == AttackState.Attacking || attackState == AttackState.Riposting;
            }
        }
        public bool IsRiposting
        {
            get { return attackState == AttackState.Riposting; }
        }
        /// <summary>
        /// Point at moveToAttackMinRange from the interactable along the line from the attacker;
        /// set by StartMovingToAttack and followed by UpdateMovingToAttack.
        /// </summary>
        Vector3 moveToAttackTargetPosition = Vector3.zero;
        /// <summary>
        /// Set by OnCharacterReset while active and consumed once by UpdateWeapon on the next
        /// controlled update.
        /// </summary>
        bool reshowWeapon = false;  // When respawned, need to reshow weapon
        /// <summary>
        /// Together these defer FinishAttack: a call while the animation wait runs only sets
        /// isFinishingAttack, and AttackAnimComplete stops the ability when the wait ends.
        /// </summary>
        bool isWaitingForAttackAnim = false;    // Waiting for attack anim
        bool isFinishingAttack = false;  // Attack ended whilst waiting for attack anim so finish when we can.
        /// <summary>
        /// Filled on the server when the attack starts and checked in DoAttack to mark whether the
        /// victim was revealed.
        /// </summary>
        List<uint> revealedPlayerIDs;
        /// <summary>
        /// Attacker flags are cleared when the attack starts, victim flags in DoAttack before
        /// filling, and all of them when the ability stops.
        /// </summary>
        KillBonusStates killBonusStates = new KillBonusStates();

        //====================================================================================
        public override bool CanBeInterruptedLocal()
        {
            // While any attack phase is active the ability refuses interruption locally.
            if (IsAttackActive)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as the local check, also consulted by other characters, for example an
        /// attacker checking whether this character's active ability can be interrupted.
        /// </summary>
        public override bool CanBeInterrupted()
        {
            if (IsAttackActive)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the victim's XPlayerRiposte IsActive; false when there is no victim or it lacks
        /// that ability.
        /// </summary>
        bool VictimRiposteActive()
        {
            if (victim != null)
            {
                XPlayerRiposte riposteAbility = Utility.GetComponentForType<XPlayerRiposte>(victim.gameObject);
                if (riposteAbility != null)
                {
                    return riposteAbility.IsActive;
                }
            }
            return false;
        }

        //====================================================================================
        void OnPlayerArrested(uint arrestedPlayerID)
        {
            // Fires for every arrest; only an arrest of this character's own player ID cancels and
            // stops the attack.
            if (Player.PlayerID == arrestedPlayerID)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("{0} has been arrested! Should be cancelling XPlayerAttack.", name, gameObject.name));
                }
                Cancel();
                if (CharacterAbilities != null)
                {
                    CharacterAbilities.TryStopAbility(this, true);
                }
            }
        }

        /// <summary>
        /// Cancels only when the disconnecting ID belongs to the current victim's XPlayer; NPC
        /// victims have no XPlayer and never match.
        /// </summary>
        void OnPlayerDisconnect(uint disconnectedPlayerID)
        {
            if (victim != null)
            {
                XPlayer victimPlayer = Utility.GetComponentForType<XPlayer>(victim);
                if (victimPlayer != null && victimPlayer.PlayerID == disconnectedPlayerID)
                {
                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("playerID {0} has disconnected! cancelling XPlayerAttack.", disconnectedPlayerID));
                    }
                    Cancel();
                    if (CharacterAbilities != null)
                    {
                        CharacterAbilities.TryStopAbility(this, true);
                    }
                }
            }
        }

        //====================================================================================
        void OnEnable()
        {
            // Interactable and reset events are tied to the enabled lifetime, while the Arrested
            // and PlayerDisconnected handlers are registered only while the ability runs, in
            // Enable(true).
            EventHandler.RegisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventID.HasInteractable), OnHasInteractable);
            EventHandler.RegisterEvent(m_GameObject, Events.GetEventIDString(EventID.CharacterReset), OnCharacterReset);
        }

        /// <summary>
        /// Also unregisters the global arrest and disconnect handlers in case the component is
        /// disabled mid-attack, before Enable(false) could run.
        /// </summary>
        void OnDisable()
        {
            EventHandler.UnregisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventID.HasInteractable), OnHasInteractable);
            EventHandler.UnregisterEvent(m_GameObject, Events.GetEventIDString(EventID.CharacterReset), OnCharacterReset);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
        }

        /// <summary>
        /// Runs every frame instead of being spread over frames, which the frame-by-frame input and
        /// state checks below expect.
        /// </summary>
        public override bool CanBeTimesliced()
        {
            return false;
        }

        /// <summary>
        /// The order matters: the victim is refreshed before CanAttack is recomputed, and CanAttack
        /// is recomputed before the button press is checked in UpdateStart.
        /// </summary>
        public override void UpdateAbility()
        {
            // Both a missing CharacterAbilities and no control skip the update entirely.
            if (CharacterAbilities == null || !CharacterAbilities.HasControl())
            {
                return; // Only UpdateAbility if we have control
            }
            base.UpdateAbility();

            UpdateDebug();

            UpdateInteraction();

            UpdateCheckStart(true);

            UpdateStart();

            UpdateWeapon();
        }

        /// <summary>
        /// Only a manually started ability reacts to the button; the press must fall on a frame
        /// where a victim exists and CanAttack was just computed true.
        /// </summary>
        void UpdateStart()
        {
            if (StartType == AbilityStartType.Manual)
            {
                if (victim != null && CanAttack)
                {
                    // Input is refused while input is blocked, chat is open, or a loadout ability
                    // start is pending on the same character.
                    XPlayerInput xPlayerInput = Utility.GetComponentForType<XPlayerInput>(gameObject);
                    if (xPlayerInput != null 
                        && xPlayerInput.InputAllowed 
                        && !xPlayerInput.ChatActive 
                        && xPlayerInput.GetButtonDown(InputName) 
                        && CharacterAbilities != null 
                        && !CharacterAbilities.LoadoutAbilityStartRequested())
                    {
                        StartAttack();
                    }
                }
            }
        }

        /// <summary>
        /// Reshows the weapon hidden by a character reset, but only while the ability is still
        /// active.
        /// </summary>
        void UpdateWeapon()
        {
            if (IsActive && reshowWeapon)
            {
                reshowWeapon = false;
                ShowPlayerWeapon();
            }
        }
                
        //---------------------------------------------------------
        void SetAttackState(AttackState state)
        {
            // Single write point for attackState so every phase change can be traced with
            // debugState.
            if (debugState)
            {
                DebugLog.Log(this, string.Format("Set Attack State: {0}, Prev: {1}", state.ToString(), attackState.ToString()));
            }
                
            attackState = state;
        }

        //---------------------------------------------------------
        public void BotStartAttack()
        {
            // Entry point for bots; it runs the same StartAttack path without the input checks in
            // UpdateStart.
            StartAttack();
        }

        /// <summary>
        /// Marks the attack as Started and, unless this is a riposte attack, sends the request to
        /// PlayerKill with the current position, rotation and squared threshold; the interaction
        /// prompt is cleared in both cases.
        /// </summary>
        public void StartAttack()
        {
            // Only a repeat call while in Started is rejected; other phases fall through.
            if (HasAttackStarted)
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "Start Attack - Attack Has Already Started!");
                }
                return;
            }
                
            if (debug)
            {
                DebugLog.Log(this, string.Format("Start Attack - Attacker: {0}, Victim: {1}", name, (victim != null ? victim.name : string.Empty)));
            }
                
            // Set before the PlayerKill call so IsAttackActive is already true and blocks
            // interruption and interaction changes during the request.
            SetAttackState(AttackState.Started);

            // While attacking, don't want riposte active...
            if (!useRiposteAttack)
            {
                // The attacker's own riposte is stopped before requesting the attack, so both
                // abilities are not active together.
                StopRiposte();
                if (Player != null && Player.IsLocalPlayerOrServerAI && PlayerKill != null && victim != null)
                {
                     // The request goes out only from the local player or server AI and only with
                     // a victim; otherwise each missing piece is logged separately.
                     PlayerKill.StartAttack(Player.netId, this.victim, attackDirectionState, (atAttackPosThreshold * atAttackPosThreshold), this.transform.position, 
                        this.transform.rotation, Player.IsLocalPlayerOrServerAI, useStunAttack);
                }
                else
                {
                    if (Player == null)
                    {
                        Debug.LogError("XPlayerAttack::StartAttack - FAIL - Player is null!");
                    }
                    if (PlayerKill == null)
                    {
                        Debug.LogError("XPlayerAttack::StartAttack - FAIL - PlayerKill is null!");
                    }
                    if (victim == null)
                    {
                        Debug.LogError("XPlayerAttack::StartAttack - FAIL - victim is null!");
                    }
                }
            }

            // Clears any pending interaction now that the attack has been requested.
            XInteract xInteract = Utility.GetComponentForType<XInteract>(gameObject);
            if(xInteract != null)
            {
                xInteract.ClearInteraction();
            }
        }
        
        //---------------------------------------------------------
        void UpdateCheckStart(bool isLocal)
        {
            // Checks run from cheapest to most specific and each failure sets CanAttack false and
            // returns, so later checks assume an alive, armed attacker that is not already
            // attacking.
            if (IsAttacking)
            {
                if (debugCheckStart)
                {
                    DebugLog.Log(this, "Can't Start - Already Attacking " + attackState.ToString());
                }
                CanAttack = false;
                return;
            }
            // A missing XPlayer counts the same as a dead player.
            if (Player == null || !Player.IsAlive)
            {
                if (debugCheckStart)
                {
                    DebugLog.Log(this, "Can't Start - Dead");
                }
                CanAttack = false;
                return;
            }
            // Caches the weapon type for this check; with no PlayerWeapons component the type is
            // None and the attack is refused.
            currentWeaponType = CurrentWeaponType();
            if (currentWeaponType == WeaponType.None)
            {
                if (debugCheckStart)
                {
                    DebugLog.Log(this, "Can't Start - No Weapon");
                }
                CanAttack = false;
                return;
            }
            // For the local player this needs the interactable in range and visible, unless a
            // riposte or stun attack is set; remote and AI characters pass.
            if (!CanInteract())
            {
                if (debugCheckStart)
                {
                    DebugLog.Log(this, "Can't Start - Can't Interact");
                }
                CanAttack = false;
                return;
            }

			// See if an ability is active that is Non Interruptable
			bool nonInterruptableAbilityActive = IsNonInterruptableAbilityActive();
			// When blocked by another ability, debug mode lists each active ability that refuses
			// local interruption, and the pending interaction is cleared as well.
			if (nonInterruptableAbilityActive)
			{
				if (debugCheckStart)
				{
					DebugLog.Log(this, "Can't Start - Non-Interuptable Ability Is Active");
                    if (CharacterAbilities != null)
                    {
                        for (int iAbility = 0; iAbility < CharacterAbilities.Abilities.Length; iAbility++)
                        {
                            CharacterAbility charAbility = CharacterAbilities.Abilities[iAbility] as CharacterAbility;
                            if (charAbility != null && charAbility.IsActive && !charAbility.CanBeInterruptedLocal())
                            {
                                DebugLog.Log(this, string.Format("Can't Start - Ability Is Active and Ability can't be Interrupted: {0}", charAbility.GetType().Name));
                            }
                        }
                    }
                }
				CanAttack = false;
                XInteract xInteract = Utility.GetComponentForType<XInteract>(gameObject);
                if (xInteract != null)
                {
                    xInteract.ClearInteraction();
                }
				return;
			}

            // Is victim valid, alive and can be attacked
            if (victim != null)
            {
                // The victim can be attacked only if its active ability can be interrupted, or if
                // it is in XWaitToDie caused by this same attacker.
                bool victimCantBeInterrupted = false;
                bool attackerWaitToDieOnVictim = false;
                CharacterAbilities victimCharAbilities = Utility.GetComponentForType<CharacterAbilities>(victim);
                if (victimCharAbilities != null)
                {
                    Ability victimActiveAbility = victimCharAbilities.GetActiveAbility();
                    if (victimActiveAbility != null)
                    {
                        CharacterAbility victimCharAbility = victimActiveAbility as CharacterAbility;
                        // CanBeInterrupted on an XPlayerAttack victim returns false during its own
                        // attack, which is why the wait-to-die exception is still checked here.
                        if (!victimCharAbility.CanBeInterrupted())
                        {
                            if (debugCheckStart)
                            {
                                DebugLog.Log(this, string.Format("Can't Start - Victim Ability Is Active and Ability can't be Interrupted: {0}", victimCharAbility.GetType().Name));
                            }
                            victimCantBeInterrupted = true;
                        }
                        // Still do the can be interrupted check on XWaitToDie, as we don't want an attack/attack situation to occur!
                        if (victimCantBeInterrupted)
                        {
                            // Only an active XWaitToDie whose AttackerID equals this player's ID
                            // lifts the block; one caused by someone else does not.
                            XWaitToDie waitToDieAbility = Utility.GetComponentForType<XWaitToDie>(victim);
                            if (waitToDieAbility != null && waitToDieAbility.IsActive && waitToDieAbility.AttackerID == Player.PlayerID)
                            {
                                attackerWaitToDieOnVictim = true;
                            }
                        }
                    }
                }

                // Liveness comes from XPlayer, or from NPC when there is no XPlayer; a victim with
                // neither counts as dead.
                bool victimIsAlive = false;

                XPlayer victimXPlayer = Utility.GetComponentForType<XPlayer>(victim);
                if (victimXPlayer != null)
                {
                    victimIsAlive = victimXPlayer.IsAlive;
                }
                else
                {
                    NPC victimNpc = Utility.GetComponentForType<NPC>(victim);
                    if (victimNpc != null)
                    {
                        victimIsAlive = victimNpc.IsAlive;
                    }
                }

                // Example: a living victim in XWaitToDie from this attacker gives
                // victimCantBeInterrupted true and attackerWaitToDieOnVictim true, so CanAttack
                // becomes true.
                if (victimIsAlive && (!victimCantBeInterrupted || attackerWaitToDieOnVictim))
                {
                    CanAttack = true;
                }
                else
                {
                    if (debugCheckStart)
                    {
                        DebugLog.Log(this, "Can't Start - Victim Not Alive or Victim can't be interrupted!");
                    }
                    CanAttack = false;
                }
            }
            else
            {
                if (debugCheckStart)
                {
                    DebugLog.Log(this, "Can't Start - Victim Not Valid!");
                }
                CanAttack = false;
            }
        }

        private void SetAttackDirection(AttackDirectionState newAttackDirectionState)
        {
        }

        //---------------------------------------------------------
        public override bool CanStartAbility()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("CanStartAbility [Pre UpdateCheckStart] - canAttack: {0}, IsAttackActive: {1}, weaponType: {2}, victim: {3}"
                    , CanAttack, IsAttackActive, CurrentWeaponType().ToString(), (victim != null ? victim.name : string.Empty)));
            }
            // Re-runs the same checks as the frame update so the ability system decides on fresh
            // state rather than the last frame's result.
            UpdateCheckStart(false);
            if (debug)
            {
                DebugLog.Log(this, string.Format("CanStartAbility [Post UpdateCheckStart] - canAttack: {0}, IsAttackActive: {1}, weaponType: {2}, victim: {3}"
                    , CanAttack, IsAttackActive, CurrentWeaponType().ToString(), (victim != null ? victim.name : string.Empty)));
            }
            
            // On failure in debug mode, the check runs once more with check-start logging forced
            // on, so the reason is printed, then the flag is restored.
            if (debug && !CanAttack && !debugCheckStart)    // turn on check start debug below if turning this on.
            {
                debugCheckStart = true;
                UpdateCheckStart(false);
                debugCheckStart = false;
            }
            return CanAttack;
        }

        //---------------------------------------------------------
        protected override void AbilityStarted()
        {
            if (debug)
            {
                DebugLog.Log(this, "Started");
            }
            base.AbilityStarted();

            // Reset on every start so a value left from a previous attack does not carry over.
            caughtBySecurity = false;

            // Enable/disable 
            Enable(true);
        }

        /// <summary>
        /// Called by the ability system when the ability ends; all teardown happens in
        /// Enable(false).
        /// </summary>
        protected override void AbilityStopped()
        {
            if (debug)
            {
                DebugLog.Log(this, "Stopped");
            }
            base.AbilityStopped();

            // Enable/disable 
            Enable(false);
        }

        //---------------------------------------------------------
        void Enable(bool bEnable)
        {
            // Enable(true) runs the start of an attack through to TryAttack; Enable(false) undoes
            // every change and returns fields to defaults so the next start begins clean.
            if (debug)
            {
                DebugLog.Log(this, string.Format("Enable: {0}", bEnable));
            }
            if (bEnable)
            {
                EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttackStarted));
                // Arrest and disconnect handlers are live only between Enable(true) and
                // Enable(false), or until OnDisable.
                EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
                EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
                // Turns off the victim's interactable for the local player and faces the victim
                // before any distance check.
                Interact();
                killBonusStates.ClearAttackerStates();
                // Kill-bonus context is gathered only on the server, using the attacker's state at
                // the moment the attack starts.
                if (NetworkServer.active)
                {
                    // The attacker counts as being in a vignette only while not exposed.
                    if (!CoreGameLoop.ExposureManager.Instance.IsPlayerExposed(Player.netId.Value))
                    {
                        Vignette vignette = Utility.GetComponentForType<Vignette>(gameObject);
                        if (vignette && (vignette.IsVignetting || vignette.IsActive))
                        {
                            killBonusStates.attackerInVignette = true;
                        }
                    }
                    XDisguise xDisguise = Utility.GetComponentForType<XDisguise>(gameObject);
                    if (xDisguise && xDisguise.enabled && xDisguise.IsActive)
                    {
                        killBonusStates.attackerDisguised = true;
                    }
                    // The previous list is cleared, then replaced when an enabled XReveal exists;
                    // otherwise the field keeps the emptied list.
                    if (revealedPlayerIDs != null)
                    {
                        revealedPlayerIDs.Clear();
                    }
                    XReveal xReveal = Utility.GetComponentForType<XReveal>(gameObject);
                    if (xReveal && xReveal.enabled)
                    {
                        revealedPlayerIDs = xReveal.GetRevealedPlayerIDs();
                    }
                    killBonusStates.exposureVal = CoreGameLoop.ExposureManager.Instance.GetExposure(Player.PlayerID);
                }
                // TryAttack runs after the bonus states are set because DoAttack, reached from it,
                // passes them to the victim's XAttackDeath.
                TryAttack();

                // Stop our own Riposting (resisting)...
                StopRiposte();
            }
            else
            {
                // Stops the attacking and riposte environment events that DoAttack started.
                EnvironmentEventGenerator envEventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(gameObject);
                if (envEventGenerator)
                {
                    envEventGenerator.StopGeneratingEvent(EnvironmentEventType.Attacking);
                    envEventGenerator.StopGeneratingEvent(EnvironmentEventType.Riposte);
                }
                EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
                EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
                // Hide weapon as no longer needed
                PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
                if (playerWeapons != null)
                {
                    playerWeapons.Hide();
                }
                EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AttackFinished));

                // Reset before clearing the victim; EnableInteraction below returns early while
                // IsAttackActive is true.
                SetAttackState(AttackState.None);
                if (victim != null)
                {
                    // The victim survived this attack, so any XWaitToDie started by this attacker
                    // is ended.
                    CancelWaitingToDieForVictim(victim, Player.PlayerID); // Stop wait to die on victim, as we did not die
                }
                Victim = null;    // Clear this, it will be reset later if victim exists
                CanAttack = false;
                isFinishingAttack = false;
                isWaitingForAttackAnim = false;
                reshowWeapon = false;
                killBonusStates.ClearAll();
                SetRiposte(false);
                SetStun(false); // Set back to default
                EnableInteraction(null);    // Set back to default

                // Stopped in case the ability ended early, for example through a respawn, while a
                // coroutine was still running.
                if (waitForAttackAnimCR != null)
                {
                    StopCoroutine(waitForAttackAnimCR); // If changed to Stopped due to respawn, want to cancel it.
                }
                if (movingToAttackCR != null)
                {
                    StopCoroutine(movingToAttackCR); // If changed to Stopped due to respawn, want to cancel it.
                }
                if (screenShakeAfterDelayCR != null)
                {
                    StopCoroutine(screenShakeAfterDelayCR); // If changed to Stopped due to respawn, want to cancel it.
                    screenShakeAfterDelayCR = null;
                }
            }
        }

        /// <summary>
        /// Stops the victim's XWaitToDie only when it is active and was caused by the given
        /// attacker ID; does nothing when components are missing.
        /// </summary>
        void CancelWaitingToDieForVictim(GameObject victimObject, uint attackerID)
        {
            if (victimObject != null)
            {
                CharacterAbilities victimCharAbilities = Utility.GetComponentForType<CharacterAbilities>(victimObject);
                XWaitToDie victimWaitToDie = Utility.GetComponentForType<XWaitToDie>(victimObject);
                if (victimCharAbilities != null && victimWaitToDie != null && victimWaitToDie.IsActive && victimWaitToDie.AttackerID == attackerID)
                {
                    victimCharAbilities.TryStopAbility(victimWaitToDie, true);  // Stop the victim's wait to die!
                }
            }
        }

        //---------------------------------------------------------
        void WaitForAttackAnimation()
        {
            // Length is the stun or weapon attack animation length, only for front attacks; any
            // other direction leaves it at zero.
            float attackLength = 0f;
            if (attackDirectionState == AttackDirectionState.AttackFromFront)
            {
                if (useStunAttack)
                {
                    attackLength = WeaponManager.Instance.GetStunAnimLenth();
                }
                else
                {
                    attackLength = WeaponManager.Instance.GetAttackAnimLenth(CurrentWeaponType());
                }
            }
            else
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "Waiting For Attack Animation - Attack is Not from Front!");
                }
            }

            // Add any additional hide weapon time adjustment.
            float hideWeaponAdjustmentTime = 0f;
            // Stun attacks never show the weapon, so no hide offset is used for them.
            if (attackDirectionState == AttackDirectionState.AttackFromFront)
            {
                if (useStunAttack)
                {
                    hideWeaponAdjustmentTime = 0f;
                }
                else
                {
                    hideWeaponAdjustmentTime = WeaponManager.Instance.GetAttackHideWeaponTime(CurrentWeaponType());
                }
            }

            // Add Riposte Attack Animation timings, if we are riposte attacking the victim...
            if (useRiposteAttack)
            {
                // A riposte animation plays first, so its length is added to both the total wait
                // and the hide offset.
                float riposteAnimLength = WeaponManager.Instance.GetRiposteAnimLenth();
                attackLength += riposteAnimLength;
                hideWeaponAdjustmentTime += riposteAnimLength;
            }

            // Start Coroutine to wait then call Attack Complete
            if (attackLength > 0f)
            {
                // With a zero length no coroutine starts, isWaitingForAttackAnim stays false, and
                // a later FinishAttack stops the ability at once.
                waitForAttackAnimCR = WaitForAttackAnimation(attackLength, hideWeaponAdjustmentTime);
                StartCoroutine(waitForAttackAnimCR);
            }
            else
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "Waiting For Attack Animation - Length is zero!");
                }
            }
        }

        /// <summary>
        /// Keeps isWaitingForAttackAnim true for waitTime seconds while updating the attack each
        /// frame, then calls AttackAnimComplete.
        /// </summary>
        IEnumerator WaitForAttackAnimation(float waitTime, float hideWeaponTime)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Waiting For Attack Animation for {0} secs, Hide Weapon Time: {1}", waitTime, hideWeaponTime));
            }
            isWaitingForAttackAnim = true;
            // Asks the animator monitor to pick states again, which reads GetDestinationState now
            // that the phase is Attacking or Riposting.
            m_AnimatorMonitor.DetermineStates();
            attackStartTime = Time.time;
            attackEndTime = attackStartTime + waitTime;
            // Converts the relative offset to an absolute time; for example, a start at 10.0 with
            // a 0.6 offset hides the weapon after 10.6.
            hideWeaponTime = attackStartTime + hideWeaponTime;  // Calc total time
            // Example: a 1.2 second attack started at 10.0 runs until Time.time reaches 11.2,
            // calling UpdateAttacking once per frame.
            while (Time.time < attackEndTime)
            {
                UpdateAttacking(hideWeaponTime);
                yield return null;
            }
            // Cleared before AttackAnimComplete so a deferred FinishAttack takes the stopping
            // branch rather than deferring again.
            isWaitingForAttackAnim = false;
            AttackAnimComplete();
        }

        //---------------------------------------------------------
        float attackStartTime = 0f;
        /// <summary>
        /// Frame times recorded by the wait and move coroutines; the loops compare against the end
        /// times.
        /// </summary>
        float attackEndTime = 0f;
        float movingToAttackStartTime = 0f;
        float movingToAttackEndTime = 0f;
        /// <summary>
        /// Takes the weapon's screen shake, or the stun shake when stunning, and schedules it after
        /// its start time plus any riposte lead-in.
        /// </summary>
        void AttackScreenShake()
        {
            WeaponScreenShake screenShake = WeaponManager.Instance.getAttackScreenShake(CurrentWeaponType());
            if (useStunAttack)
            {
                screenShake = WeaponManager.Instance.GetStunScreenShake();
            }
            if (screenShake != null)
            {
                if (screenShakeAfterDelayCR != null)
                {
                    StopCoroutine(screenShakeAfterDelayCR); // If already in progress, stop it.
                }
                // A riposte attack plays the riposte animation first, so the shake is pushed back
                // by its length.
                float screenShakeWaitTime = screenShake.StartTime;
                if (useRiposteAttack)
                {
                    screenShakeWaitTime += WeaponManager.Instance.GetRiposteAnimLenth();
                }

                // Start Coroutine to wait then call Screenshake:
                screenShakeAfterDelayCR = StartCoroutine(ScreenShakeAfterDelay(screenShakeWaitTime, screenShake.Duration));
            }
        }

        /// <summary>
        /// Fires ShakeScreen on this object with the shake duration after the delay.
        /// </summary>
        IEnumerator ScreenShakeAfterDelay(float waitTime, float shakeTime)
        {
            yield return new WaitForSeconds(waitTime);
            EventHandler.ExecuteEvent<float>(gameObject, Events.GetEventIDString(EventID.ShakeScreen), shakeTime);
            screenShakeAfterDelayCR = null;
        }

        //---------------------------------------------------------
        public void Cancel()
        {
            if (debug)
            {
                DebugLog.Log(this, "Cancel");
            }
            // Resets the attack phase, the victim and both attack modes, but does not stop the
            // ability; callers stop it themselves.
            SetAttackState(AttackState.None);
            if (victim != null)
            {
                CancelWaitingToDieForVictim(victim, Player.PlayerID); // Stop wait to die on victim, as we did not die
            }
            Victim = null;    // Clear this, it will be reset later if victim exists
            CanAttack = false;
            SetRiposte(false);
            SetStun(false); // Set back to default
        }

        //---------------------------------------------------------
        void TurnToFaceVictim()
        {
            if (victim != null)
            {
                transform.LookAt(victim.transform.position, Vector3.up);
                // Clear pitch.
                Vector3 look = transform.rotation.eulerAngles;
                // Removes pitch so the character only turns horizontally; for example, LookAt to a
                // lower victim tilts down, and zeroing x restores an upright pose.
                look.x = 0;
                transform.rotation = Quaternion.Euler(look);
            }
        }

        //---------------------------------------------------------
        // This lets Unity Animation State Machine know which state to change to via this Ability's current animation.
        public override string GetDestinationState(int layer)
        {
            // Only the base layer is driven; other layers get an empty state name.
            if (layer == this.m_AnimatorMonitor.BaseLayerIndex)
            {
                return GetCurrentAnim();
            }
            return string.Empty;
        }

        //---------------------------------------------------------
        public override bool Move()
        {
            return false;
        }

        //---------------------------------------------------------
        void AttackAnimComplete()
        {
            if (debug)
            {
                DebugLog.Log(this, "Attack Anim Complete");
            }
            // Only acts if FinishAttack arrived during the wait; otherwise the ability keeps
            // running until FinishAttack is called.
            if (isFinishingAttack)
            {
                FinishAttack(); // Attack must have ended whilst waiting for attack anim. So finish now...
            }
        }

        //---------------------------------------------------------
        // GetCurrentAnim
        // Get the appropriate anim string for the current weapon type
        string GetCurrentAnim()
        {
            // Builds the animator state name: the move animation while moving, otherwise
            // "weaponPrefix.state" for front attacks, or empty when no weapon or stun prefix is
            // found.
            string currentAnim = string.Empty;
            string weaponAnim = string.Empty;

            if (useStunAttack)
            {
                weaponAnim = WeaponManager.Instance.GetStunAnim();
            }
            else
            {
                weaponAnim = CurrrentWeaponAnimType();
            }
            if (weaponAnim != string.Empty)
            {
                // The move clips are used only when a weapon prefix exists.
                if (IsMovingToAttack)
                {
                    if (moveToAttackState == MoveToAttackState.Back)
                    {
                        currentAnim = moveToAttackBackAnim;
                    }
                    else if (moveToAttackState == MoveToAttackState.Forward)
                    {
                        currentAnim = moveToAttackForwardAnim;
                    }
                }
                else // AttackingState.Attacking...
                {
                    // A non-front direction leaves the state name empty.
                    if (attackDirectionState == AttackDirectionState.AttackFromFront)
                    {
                        if (useRiposteAttack)
                        {
                            currentAnim = string.Format("{0}.{1}", weaponAnim, WeaponManager.Instance.GetRiposteAttackAnim());
                        }
                        else
                        {
                            currentAnim = string.Format("{0}.{1}", weaponAnim, attackFrontAnimState);
                        }
                    }
                }
                if (currentAnim != string.Empty && debug)
                {
                    DebugLog.Log(this, string.Format("Current Anim: {0}", currentAnim));
                }
            }
            return currentAnim;
        }

        /// <summary>
        /// Builds the prefix as the weapon set name, an underscore, then the hands value for the
        /// current weapon type; empty without PlayerWeapons.
        /// </summary>
        string CurrrentWeaponAnimType()
        {
            PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if (playerWeapons != null)
            {
                WeaponHands hands = WeaponManager.Instance.GetHands(playerWeapons.CurrentWeaponType);
                return playerWeapons.CurrentWeaponSet.ToString() + "_" + hands.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns None without a PlayerWeapons component, which UpdateCheckStart treats as
        /// unarmed.
        /// </summary>
        WeaponType CurrentWeaponType()
        {
            PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if (playerWeapons != null)
            {
                return playerWeapons.CurrentWeaponType;
            }
            return WeaponType.None;
        }

        WeaponSet CurrentWeaponSet()
        {
            PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if (playerWeapons != null)
            {
                return playerWeapons.CurrentWeaponSet;
            }
            return WeaponSet.None;
        }

        //---------------------------------------------------------
        public void SetVictim(GameObject victimObj)
        {
            // Targeting itself is logged as an error, yet the assignment still happens.
            if(victimObj == gameObject)
            {
                Debug.LogErrorFormat(this, "SetVictim", new object[0]);
            }

            Victim = victimObj;

            if (debug)
            {
                DebugLog.Log(this, string.Format("Victim: {0}", (victim != null ? victim.name : string.Empty)));
            }
        }

        /// <summary>
        /// Stored for the animation and timing choices and passed on to the victim's XAttackDeath.
        /// </summary>
        public void SetDirection(AttackDirectionState attackDir)
        {
            attackDirectionState = attackDir;
        }

        /// <summary>
        /// Switches DoAttack to XAttackStun, hides no weapon, and uses the stun animation and
        /// screen shake.
        /// </summary>
        public void SetStun(bool bEnable)
        {
            useStunAttack = bEnable;
			if (debug)
			{
				DebugLog.Log(this, string.Format("Stun: {0}", bEnable));
			}
        }

        /// <summary>
        /// Switches the attack to the riposte path; cleared again by Cancel and when the ability
        /// stops.
        /// </summary>
        public void SetRiposte(bool bEnable)
        {
            useRiposteAttack = bEnable;
			if (debug || debugRiposte)
			{
				DebugLog.Log(this, string.Format("Riposte: {0}", bEnable));
			}
		}

        /// <summary>
        /// Stops this character's own riposte ability when it is active.
        /// </summary>
        void StopRiposte()
        {
            if (debug)
            {
                DebugLog.Log(this, "Stop Riposte");
            }
            XPlayerRiposte riposter = Utility.GetComponentForType<XPlayerRiposte>(gameObject);
            if (riposter != null && riposter.IsActive)
            {
                if (CharacterAbilities != null)
                {
                    CharacterAbilities.TryStopAbility(riposter, true);
                }
            }
        }

        //-------------------------------------------------------------------------
        void OnHasInteractable(XInteractable interactable)
        {
            // Forwards each new interactable from the HasInteractable event.
            EnableInteraction(interactable);
        }

        /// <summary>
        /// After a reset during a weapon attack, the weapon is flagged to reappear on the next
        /// update; stun attacks show no weapon and are skipped.
        /// </summary>
        void OnCharacterReset()
        {
            if(IsActive && !useStunAttack)
            {
                reshowWeapon = true;
            }
        }

        /// <summary>
        /// Current attack target as an interactable; its object becomes the victim in
        /// UpdateInteraction.
        /// </summary>
        CharacterInteractable characterInteractable = null;
        /// <summary>
        /// Keeps the target fixed during an attack by ignoring all changes while IsAttackActive is
        /// true.
        /// </summary>
        void EnableInteraction(XInteractable interactable)
        {
            // Prevent interaction getting disabled whilst Attacking...
            if (IsAttackActive)
            {
                return;
            }
            // A new non-null interactable only replaces the cached one when its
            // CharacterInteractable differs.
            if (interactable != null)
            {
                CharacterInteractable newCharacterInteractable = Utility.GetComponentForType<CharacterInteractable>(interactable.gameObject);
                if (characterInteractable != newCharacterInteractable)
                {
                    if (debugInteraction)
                    {
                        DebugLog.Log(this, string.Format("EnableInteraction: interactable changed to {0}", interactable.name));
                        DebugLog.Log(interactable, string.Format("EnableInteraction: now and interactable for attack on {0} ", gameObject.name));
                    }
                    characterInteractable = newCharacterInteractable;
                }
            }
            else
            {
                if (debugInteraction)
                {
                    DebugLog.Log(this, "Disable Interaction");
                }

                // Disable trying to attack message client side only.
                if (characterInteractable != null && Player != null && Player.isLocalPlayer)
                {
                    // Hides the attack prompt, only on the local player and only if a target had
                    // been set.
                    EventHandler.ExecuteEvent<bool>(Events.GetEventIDString(EventID.WeaponInteractable), false);
                }

                // A null interactable clears both the target and the victim.
                characterInteractable = null;
                Victim = null;
            }
        }

        /// <summary>
        /// For the local player the check is range then sight: squared distance within the
        /// interactable's range and a clear view; non-local characters, attack attempts, and
        /// riposte or stun modes pass immediately.
        /// </summary>
        bool CanInteract(bool tryingAttack = false)
        {
            // Attacking for AI always allowed as AI doesn't be precise about range/angle when trying to attack.
            if (Player != null && !Player.isLocalPlayer)
            {
                // Every non-local character passes, so AI attacks do not depend on range or view.
                return true;
            }

            if (tryingAttack)
            {
                return true;   // Always allow attack.
            }

            // Riposte and stun attacks are allowed without range or sight checks.
            if(useRiposteAttack || useStunAttack)
            {
                return true;
            }
            
            // Example: with an interaction range of 2, a target 1.5 away gives 2.25 against 4 and
            // passes to the sight test.
            if (characterInteractable != null)
            {
                float sqrDistance = (gameObject.transform.position - characterInteractable.transform.position).sqrMagnitude;
                float interactionRange = characterInteractable.GetInteractionRange(gameObject);
                if (sqrDistance <= (interactionRange * interactionRange))
                {
                    if(CanSeeVictim())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called at the start of the attack so the victim's interactable is switched off for this
        /// player and the attacker faces the victim.
        /// </summary>
        void Interact()
        {
            if (debug)
            {
                DebugLog.Log(this, "Interact");
            }
            if (characterInteractable != null && Player != null && Player.isLocalPlayer)
            {
                characterInteractable.EnableInteraction(false, Player.PlayerID);   // Turn off interaction
            }
            TurnToFaceVictim();
        }

        /// <summary>
        /// With tryingAttack true, CanInteract returns true on every path, so only the victim's
        /// riposte state decides whether the attack proceeds.
        /// </summary>
        void TryAttack()
        {
            if (debug)
            {
                DebugLog.Log(this, "Try Attack");
            }
            if (CanInteract(true))
            {
                // An active riposte on the victim blocks a normal attack, but not this character's
                // own riposte attack.
                if (!VictimRiposteActive() || useRiposteAttack)
                {
                    if (debug)
                    {
                        DebugLog.Log(this, "Victim still in view - Starting Kill");
                    }
                    // Chooses the move direction from the current distance before deciding between
                    // attacking now or moving first.
                    CheckAttackPosition();
                    // If we got here, we're ok to attack, however we may want to move back/forwards to get to the optimum attack range ...
                    if (moveToAttackState == MoveToAttackState.None)
                    {
                        // Already in range, do attack
                        DoAttack();
                    }
                    else
                    {
                        StartMovingToAttack();
                    }
                }
            }
        }

        /// <summary>
        /// Enters Attacking or Riposting, shows the weapon, starts the animation wait and screen
        /// shake, then starts the stun or death ability on the victim.
        /// </summary>
        void DoAttack()
        {
            if(debug)
            {
                DebugLog.Log(this, string.Format("XPlayerAttack::DoAttack - {0}", name));
            }
            
            EnvironmentEventGenerator envEventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(gameObject);

            if (useRiposteAttack)
            {
                SetAttackState(AttackState.Riposting);
                if (envEventGenerator)
                {
                    envEventGenerator.StartGeneratingEvent(EnvironmentEventType.Riposte, null);
                }
            }
            else
            {
                SetAttackState(AttackState.Attacking);
                if (envEventGenerator)
                {
                    envEventGenerator.StartGeneratingEvent(EnvironmentEventType.Attacking, null);
                }

            }

            // The stun attack uses no weapon model.
            if (!useStunAttack)
            {
                ShowPlayerWeapon();
            }

            // The animation wait must start before the victim's ability so FinishAttack calls that
            // arrive meanwhile are deferred.
            WaitForAttackAnimation();

            AttackScreenShake();

            if (debug)
            {
                DebugLog.Log(this, "Trying to Start Attack Death on Victim ...");
            }

            if (victim != null)
            {

                CharacterAbilities victimCharAbilities = Utility.GetComponentForType<CharacterAbilities>(victim);
                // Stun and death both receive the attacker's net ID and weapon type; only death
                // also gets the direction and kill-bonus states.
                if (useStunAttack)
                {
                    XAttackStun attackStun = Utility.GetComponentForType<XAttackStun>(victim);
                    if (victimCharAbilities != null && attackStun != null)
                    {
                        attackStun.SetAttacker(Player.netId, CurrentWeaponType());
                        attackStun.SetRiposte(useRiposteAttack);

                        victimCharAbilities.TryStartAbility(attackStun);
                    }
                    else
                    {
                        DebugLog.LogError(this, "Can't Start Attack Stun on victim, victim's CharacterAbilities or XAttackStun Ability was not found!");
                    }
                }
                else
                {
                    XAttackDeath attackDeath = Utility.GetComponentForType<XAttackDeath>(victim);
                    if (victimCharAbilities != null && attackDeath != null)
                    {
                        // Victim flags are cleared first so values from an earlier victim do not
                        // remain.
                        killBonusStates.ClearVictimStates();
                        if (NetworkServer.active)
                        {
                            XPlayer victimPlayer = Utility.GetComponentForType<XPlayer>(victim);
                            if (victimPlayer != null)
                            {
                                // Exposure and reveal are checked only for player victims, and
                                // only on the server.
                                killBonusStates.victimExposed = CoreGameLoop.ExposureManager.Instance.IsPlayerExposed(victimPlayer.PlayerID);
                                if (revealedPlayerIDs != null && revealedPlayerIDs.Contains(victimPlayer.PlayerID))
                                {
                                    killBonusStates.victimRevealed = true;
                                }
                            }
                            // The victim counts as in a vignette only while not exposed.
                            if (!killBonusStates.victimExposed)
                            {
                                Vignette vignette = Utility.GetComponentForType<Vignette>(victim);
                                if (vignette && (vignette.IsVignetting || vignette.IsActive))
                                {
                                    killBonusStates.victimInVignette = true;
                                }
                            }
                            // Counts the flash only when the victim's active flash came from this
                            // attacker.
                            XFlashVictim flashVictim = Utility.GetComponentForType<XFlashVictim>(victim);
                            if (flashVictim && flashVictim.enabled && flashVictim.IsActive && flashVictim.FlasherID == Player.PlayerID)
                            {
                                killBonusStates.victimFlashed = true;
                            }
                        }
                        if (debug)
                        {
                            DebugLog.Log(this, string.Format("Starting Attack Death on Victim: {0}, Victim Pos: {1}", victim.name, victim.transform.position.ToString()));
                        }
                        attackDeath.SetAttacker(Player.netId, CurrentWeaponType());
                        attackDeath.SetDirection(attackDirectionState);
                        attackDeath.SetKillBonusStates(killBonusStates);
                        attackDeath.SetRiposte(useRiposteAttack);

                        victimCharAbilities.TryStartAbility(attackDeath);
                    }
                    else
                    {
                        DebugLog.LogError(this, "Can't Start Attack Death on victim, victim's CharacterAbilities or XAttackDeath Ability was not found!");
                    }
                }
            }
            else
            {
                DebugLog.LogError(this, "Can't Start Attack Death on Victim, Victim is not valid!");
            }
        }

        /// <summary>
        /// Shows the weapon through PlayerWeapons; nothing happens without that component.
        /// </summary>
        void ShowPlayerWeapon()
        {
            PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if (playerWeapons != null)
            {
                playerWeapons.Show();
            }
        }

        /// <summary>
        /// Runs each frame during the animation wait; hides the weapon once the hide time has
        /// passed and keeps the attacker facing the victim.
        /// </summary>
        void UpdateAttacking(float hideWeaponTime)
        {
            // The weapon is hidden at most once, because the visible check skips it after the
            // first hide.
            if (hideWeaponTime > 0f)
            {
                if (Time.time > hideWeaponTime)
                {
                    // Hide weapon model if time has passed
                    PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
                    if (playerWeapons != null && playerWeapons.IsVisible)
                    {
                        if (debug)
                        {
                            DebugLog.Log(this, "Weapon Hide");
                        }
                        playerWeapons.Hide();
                    }
                }
            }
            // The facing is refreshed each frame so the attacker keeps tracking a moving victim.
            TurnToFaceVictim();
        }

        /// <summary>
        /// Ends the attack: deferred while the animation wait runs, otherwise stopped on the
        /// server, or by the local client when not the server.
        /// </summary>
        public void FinishAttack()
        {
            if (debug)
            {
                DebugLog.Log(this, "Finish Attack");
            }

            // The deferred finish is replayed by AttackAnimComplete when the wait coroutine ends.
            if (isWaitingForAttackAnim)
            {
                isFinishingAttack = true;   // Attack ended whilst waiting for attack anim. Finish when the anim completes.
            }
            else
            {
                isFinishingAttack = false;
                // Stop ability on server!
                if (CharacterAbilities != null)
                {
                    // The server has priority; a client that is not the local player's owner stops
                    // nothing.
                    if (NetworkServer.active)
                    {
                        CharacterAbilities.ServerTryStopAbility(this, true);
                    }
                    else if (Player != null && Player.isLocalPlayer)
                    {
                        CharacterAbilities.ClientTryStopAbility(this, true);
                    }
                }
            }
        }

        /// <summary>
        /// Without move-to-attack or a target, the state stays None and the attack happens in
        /// place.
        /// </summary>
        void CheckAttackPosition()
        {
            moveToAttackState = MoveToAttackState.None;
            if (allowMoveToAttack && characterInteractable != null)
            {
                float sqrDistance = (transform.position - characterInteractable.transform.position).sqrMagnitude;
                if (debug || debugMoveToAttackPos)
                {
                    DebugLog.Log(this, string.Format("Check Attack Position - Dist: {0}, Pos: {1}, Victim Pos: {2}", sqrDistance, transform.position, characterInteractable.transform.position));
                }

                // Squared distances avoid a square root; example with min 1: 0.8 away gives 0.64,
                // below 1, so the attacker moves back.
                if (sqrDistance < (moveToAttackMinRange * moveToAttackMinRange))
                {
                    moveToAttackState = MoveToAttackState.Back;
                }
                else if (sqrDistance > (moveToAttackMaxRange * moveToAttackMaxRange))
                {
                    moveToAttackState = MoveToAttackState.Forward;
                }
            }
        }

        /// <summary>
        /// Moves only if the target point is clear; otherwise it goes straight to the attack, so
        /// the attack runs either way.
        /// </summary>
        void StartMovingToAttack()
        {
            if (debug || debugMoveToAttackPos)
            {
                DebugLog.Log(this, string.Format("Start Moving To Attack - State: {0}", moveToAttackState));
            }
            bool clearedToMove = false;
            if (characterInteractable != null)
            {
                // Unit vector from attacker to victim; the target lies on this line on the
                // attacker's side.
                Vector3 vToVictim = (characterInteractable.transform.position - transform.position).normalized;
                // Example: attacker at (0,0,0), victim at (0,0,2), min range 1: direction (0,0,1),
                // target (0,0,1), a forward move.
                moveToAttackTargetPosition = characterInteractable.transform.position - (vToVictim * moveToAttackMinRange);
                if (debug || debugMoveToAttackPos)
                {
                    DebugLog.Log(this, string.Format("Move To Attack - Target Pos: {0}", moveToAttackTargetPosition.ToString()));
                }
                // A blocked target skips the move completely rather than moving part of the way.
                clearedToMove = IsPositionClear(moveToAttackTargetPosition, moveToAttackBlockingLayers);
            }

            if (clearedToMove)
            {
                SetAttackState(AttackState.MovingToAttack);
                float moveTime = 0.0f;
                if (moveToAttackState == MoveToAttackState.Back)
                {
                    moveTime = moveToAttackBackTime;
                }
                else if (moveToAttackState == MoveToAttackState.Forward)
                {
                    moveTime = moveToAttackForwardTime;
                }
                movingToAttackCR = WaitForMoveToAttack(moveTime);
                StartCoroutine(movingToAttackCR);
            }
            else
            {
                if (debug || debugMoveToAttackPos)
                {
                    DebugLog.Log(this, string.Format("Can't Move To Attack - State: {0}", moveToAttackState));
                }
                // Skipping the move still reaches DoAttack through FinishMovingToAttack.
                FinishMovingToAttack(); // Just skip moving, and do the attack pose
            }
        }

        /// <summary>
        /// Tests for colliders in a small sphere just above the target, ignoring the attacker and
        /// its direct children; returns true when none remain.
        /// </summary>
        bool IsPositionClear(Vector3 targetPos, LayerMask blockerMask)
        {
            bool positionClear = true;
            // Radius of the test sphere.
            float sphereHeight = 0.3f;  // Sphere Radius, and ~ NavMesh 0.5f
            // Results past ten colliders are dropped by the non-alloc query, so only the first ten
            // are examined.
            Collider[] blockingColliders = new Collider[10]; // Not sure what the max collider count is, but 10 seems like lots of objects around...
            // Center is raised by the radius plus 0.1; with a target at y = 0 it sits at y = 0.4,
            // keeping the sphere off the ground at the target.
            Vector3 centerVector = targetPos + new Vector3(0f, sphereHeight + 0.1f, 0f);   // This moves up sphere and allows us to slant it at ytargetPos of +0.3
            // Fills the buffer with colliders in the mask; unused slots stay null because the
            // array is new on each call.
            int numColliders = Physics.OverlapSphereNonAlloc(centerVector, sphereHeight, blockingColliders, blockerMask);
            if (numColliders > 0)
            {
                // Walks the whole buffer; null slots are skipped, so only found colliders are
                // tested.
                for (int i = 0; i < blockingColliders.Length; i++)
                {
                    Collider blocker = blockingColliders[i];
                    if (blocker != null)
                    {
                        GameObject goBlocker = blocker.gameObject;
                        if (goBlocker != null && goBlocker != gameObject)
                        {
                            // Only block if caller isn't the parent...
                            if (goBlocker.transform == null || goBlocker.transform.parent == null || goBlocker.transform.parent.gameObject != gameObject)
                            {
                                // The first collider not belonging to the attacker blocks the
                                // position.
                                positionClear = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (positionClear)
            {
                if (debug || debugMoveToAttackPos)
                {
                    DebugLog.Log(this, string.Format("Position {0} - Clear", targetPos));
                }
            }
            else
            {
                if (debug || debugMoveToAttackPos)
                {
                    DebugLog.Log(this, string.Format("Position {0} - Blocked By ...", targetPos));
                    // Debug only: lists each blocking collider with its buffer index, using the
                    // same filter as above.
                    for (int i = 0; i < blockingColliders.Length; i++)
                    {
                        Collider blocker = blockingColliders[i];
                        if (blocker != null)
                        {
                            GameObject goBlocker = blocker.gameObject;
                            if (goBlocker != null && goBlocker != gameObject)
                            {
                                // Only block if caller isn't the parent...
                                if (goBlocker.transform == null || goBlocker.transform.parent == null || goBlocker.transform.parent.gameObject != gameObject)
                                {
                                    Debug.LogFormat(goBlocker, "[{0}] - {1}", i, goBlocker.name);
                                }
                            }
                        }
                    }
                }
            }
            return positionClear;
        }

        /// <summary>
        /// Moves toward the target each frame until the time runs out or the target is reached,
        /// then attacks.
        /// </summary>
        IEnumerator WaitForMoveToAttack(float waitTime)
        {
            if (debug || debugMoveToAttackPos)
            {
                DebugLog.Log(this, string.Format("Waiting For Move To Attack for {0} secs, Cur Pos: {1}, Target Pos: {2}", waitTime, transform.position.ToString(), moveToAttackTargetPosition.ToString()));
            }
            // Refreshes the animator so GetDestinationState can now return the move back or move
            // forward animation.
            m_AnimatorMonitor.DetermineStates();
            movingToAttackStartTime = Time.time;
            movingToAttackEndTime = movingToAttackStartTime + waitTime;
            // Either condition ends the loop; example: a 1 second limit started at 5.0 stops at
            // 6.0 even if the target is still out of reach.
            while (Time.time < movingToAttackEndTime && !AtAttackTargetPosition())
            {
                UpdateMovingToAttack();
                yield return null;
            }
            FinishMovingToAttack();
        }

        /// <summary>
        /// Eases toward the target by a fixed fraction of the remaining distance each frame, so
        /// steps shrink as the target nears.
        /// </summary>
        void UpdateMovingToAttack()
        {
            // Example: speed 5 at 0.02 seconds per frame gives a factor of 0.1, covering a tenth
            // of the gap per frame; factors above 1 are clamped by Lerp and snap to the target.
            transform.position = Vector3.Lerp(transform.position, moveToAttackTargetPosition, moveToAttackSpeed * Time.deltaTime);
            if (debugMoveToAttackPos)
            {
                DebugLog.Log(this, string.Format("Moving To Attack, Cur Pos: {0}, Target Pos: {1}", transform.position.ToString(), moveToAttackTargetPosition.ToString()));
            }
        }
        /// <summary>
        /// Compares squared distance with the squared threshold; example: 0.1 threshold allows up
        /// to 0.01.
        /// </summary>
        bool AtAttackTargetPosition()
        {
            float sqrDistance = (gameObject.transform.position - moveToAttackTargetPosition).sqrMagnitude;
            if (sqrDistance <= (moveToAttackThreshold * moveToAttackThreshold))
            {
                if (debugMoveToAttackPos)
                {
                    DebugLog.Log(this, string.Format("At Attack Pos, DistSq: {0}", sqrDistance));
                }
                return true;
            }
            if (debugMoveToAttackPos)
            {
                DebugLog.Log(this, string.Format("Not At Attack Pos, DistSq: {0}", sqrDistance));
            }
            return false;
        }

        /// <summary>
        /// Shared end of both the timed move and the skipped move, always leading to DoAttack.
        /// </summary>
        void FinishMovingToAttack()
        {
            if (debug || debugMoveToAttackPos)
            {
                DebugLog.Log(this, "Finish Move To Attack");
            }
            DoAttack();
        }

        /// <summary>
        /// Needs XInteract and XPlayerCamera on the attacker; without either, the victim counts as
        /// unseen.
        /// </summary>
        bool CanSeeVictim()
        {
            if (characterInteractable != null)
            {
                XInteract xInteract = Utility.GetComponentForType<XInteract>(gameObject);
                if (xInteract != null)
                {
                    XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(gameObject);
                    if (playerCamera != null)
                    {
                        // Both points are raised 1.5 above their origins so the sight line runs
                        // between upper bodies.
                        Vector3 playerPos = transform.position + new Vector3(0f, 1.5f, 0f);
                        Vector3 victimCenter = characterInteractable.transform.position + new Vector3(0f, 1.5f, 0f);

                        // Visibility is decided by XInteract.CanSee with the player camera, both
                        // points and the interactable's collider.
                        if (xInteract.CanSee(playerCamera.PlayerCamera, playerPos, victimCenter, characterInteractable.InteractionCollider, true))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only reads the keys in debug builds, so release builds never toggle logging.
        /// </summary>
        void UpdateDebug()
        {
            if (Debug.isDebugBuild)
            {
                // The first key toggles general and state logging together; the second key is read
                // only on frames without the first.
                if (Input.GetKeyDown(toggleDebugKey))
                {
                    debug = !debug;
                    debugState = !debugState;
                    DebugLog.Log(this, string.Format("Toggled Debug: {0}", debug));
                }
                else if (Input.GetKeyDown(toggleDebugCheckStartKey))
                {
                    debugCheckStart = !debugCheckStart;
                    DebugLog.Log(this, string.Format("Toggled Debug Check Start: {0}", debugCheckStart));
                }
            }
        }

        /// <summary>
        /// Copies the current interactable into Victim when it changes and, for the local player,
        /// updates the prompt with CanInteract; skipped during an attack.
        /// </summary>
        void UpdateInteraction()
        {
            if (!IsAttackActive)
            {
                // The prompt event fires only when the victim changes, not every frame.
                if (characterInteractable != null && victim != characterInteractable.gameObject)
                {
                    Victim = characterInteractable.gameObject;
                    if (Player != null && Player.isLocalPlayer)
                    {
                        bool canInteract = CanInteract();
                        if (debugInteraction)
                        {
                            DebugLog.Log(this, string.Format("UpdateInteraction: {0}, Can Interact: {1}", characterInteractable.name, canInteract));
                            Debug.LogFormat(characterInteractable, "UpdateInteraction: {0}, Can Interact: {1}", characterInteractable.name, canInteract);
                        }
                        // Broadcast without a target object, carrying whether the attack is
                        // possible right now.
                        EventHandler.ExecuteEvent<bool>(Events.GetEventIDString(EventID.WeaponInteractable), canInteract);
                    }
                }
            }
        }
    }
}

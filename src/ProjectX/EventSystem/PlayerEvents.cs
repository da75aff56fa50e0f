/*
 * Player version of CharacterEvents, resolving the XPlayer in Init and running its handlers on the
 * server. Global movement events for this player set targetMovementState, which the base coroutine
 * turns into PlayerIdle, PlayerWalking, PlayerFastWalking or PlayerRunning events. Kill, stun,
 * arrest and vignette events force Idle, and kill and arrest also set flags that block exposure
 * changes. Environment events that this GameObject itself emitted become exposure changes through
 * ExposureManager, but only when CanUpdateExposure allows. Respawn and game start clear the flags.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using ProjectX.CoreGameLoop;
using UnityEngine.Networking;
using ProjectX.Player;
using ProjectX.Utils;

namespace ProjectX.EventSystem
{
    public class PlayerEvents : CharacterEvents
    {
        /// <summary>
        /// Static; when debug is also on, this adds routine movement events to the logs.
        /// </summary>
        public static bool debugAllEvents = false;

        /// <summary>
        /// Resolved in Init; null if no XPlayer is attached, which the event handlers check before
        /// comparing.
        /// </summary>
        private XPlayer player;

        /// <summary>
        /// Server-side flags read by CanUpdateExposure and cleared by ResetValues.
        /// </summary>
        private bool isArrested;
        private bool isDead;

        // =========================================================================================
        // Main Methods
        // =========================================================================================

        protected override void Init()
        {
            base.Init();
            // Init runs from the base OnStartServer after registration, so handlers can fire
            // before this is set; they check for null.
            player = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(gameObject);

            if (player == null)
            {
                Debug.LogErrorFormat(gameObject, "PlayerEvents::Init - No XPlayer component attached to {0}, cannot use PlayerEvents script.",
                                                                    gameObject.name);
            }

            // The base OnStartServer calls ResetValues again right after Init; both calls only
            // clear the flags.
            ResetValues();
        }

        // =========================================================================================
        // Get/Set Methods
        // =========================================================================================

        [Server]
        protected override void ResetValues()
        {
            base.ResetValues();

            isArrested = false;
            isDead = false;
        }

        // =========================================================================================
        // UNet Unity Server Frame Methods
        // =========================================================================================

        [Server]
        protected override void RegisterServerEvents()
        {
            // Base first, so the EnvironmentEvent subscription and its registration flag are in
            // place.
            base.RegisterServerEvents();

            // These are global movement events; the handlers filter by comparing the XPlayer
            // reference.
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), OnPlayerWalking);
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), OnPlayerFastWalking);
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), OnPlayerRunning);
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Idle), OnPlayerIdle);

            // The gameObject overload receives only events sent to this object, so no filtering is
            // needed.
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.AttackStarted), OnAttackStarted);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.AttackFinished), OnAttackFinished);

            // Global events; the handlers compare the IDs in KillData with this player's PlayerID.
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);

            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnArrested);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.ArrestedResolved), OnArrestedResolved);

            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnPlayerEnteredVignette);

            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnSpawn);

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        /// <summary>
        /// Each call mirrors one in RegisterServerEvents with the same overload and handler; a
        /// mismatch would leave a stale subscription.
        /// </summary>
        protected override void UnregisterServerEvents()
        {
            base.UnregisterServerEvents();

            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), OnPlayerWalking);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), OnPlayerFastWalking);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), OnPlayerRunning);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Idle), OnPlayerIdle);

            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.AttackStarted), OnAttackStarted);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.AttackFinished), OnAttackFinished);

            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillResolved);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnStunResolved);

            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnArrested);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.ArrestedResolved), OnArrestedResolved);

            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), OnPlayerEnteredVignette);

            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnSpawn);

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        [Server]
        private void OnAttackStarted()
        {
        }

        [Server]
        private void OnAttackFinished()
        {
        }

        /// <summary>
        /// The killer branch is checked first and does nothing. If killerID equals deceasedID, the
        /// player is therefore not marked dead.
        /// </summary>
        [Server]
        private void OnKillResolved(KillData killData)
        {
            if (player != null)
            {
                if (player.PlayerID == killData.killerID)
                {

                }
                else if (player.PlayerID == killData.deceasedID)
                {
                    // Once set, this blocks every exposure change until ResetValues runs on
                    // respawn or game start.
                    isDead = true;
                    targetMovementState = MovementState.Idle;
                }
            }
        }

        [Server]
        private void OnStunResolved(KillData killData)
        {
            if (player != null && player.PlayerID == killData.deceasedID)
            {
                targetMovementState = MovementState.Idle;
            }
        }

        [Server]
        private void OnArrested(uint playerID)
        {
            if (player != null && player.PlayerID == playerID)
            {
                // While arrested, only PlayerArrested events can change exposure.
                isArrested = true;
                targetMovementState = MovementState.Idle;
            }
        }

        [Server]
        private void OnArrestedResolved(uint playerID)
        {
            if (player != null && player.PlayerID == playerID)
            {
                // Clears only the flag; the movement state stays Idle until the next movement
                // event.
                isArrested = false;
            }
        }

        [Server]
        private void OnPlayerEnteredVignette(uint playerID, VignetteInteractable vignette)
        {
            if (player != null && player.PlayerID == playerID)
            {
                targetMovementState = MovementState.Idle;
            }
        }

        [Server]
        private void OnSpawn()
        {
            // The flags are cleared before exposure is reset.
            ResetValues();

            // Exposure and quarry calls are keyed by the network id, while the other handlers
            // match on PlayerID.
            ExposureManager.Instance.ServerResetExposure(player.netId.Value);

            // The quarry manager is notified only when both the game manager and the quarry
            // manager exist.
            if (GameManager.Instance != null && GameManager.Instance.QuarryManager != null)
            {
                GameManager.Instance.QuarryManager.PlayerRespawned(player.netId.Value);
            }
        }

        [Server]
        private void OnGameStart()
        {
            ResetValues();
        }

        // =========================================================================================
        // GAME Methods
        // =========================================================================================

        [ServerCallback]
        protected override void HandleEnvironmentEvent(GameObject sourceObject, Vector3 sourcePosition, EnvironmentEvent envEvent, GameObject secondaryObject)
        {
            base.HandleEnvironmentEvent(sourceObject, sourcePosition, envEvent, secondaryObject);

            // The base subscription is global, so events from every other source are ignored here.
            if (sourceObject == this.gameObject)
            {
                // The flag is true only for a strictly positive ExposureChange; zero counts as a
                // decrease.
                if (CanUpdateExposure(envEvent.EventType, envEvent.ExposureChange > 0f))
                {
                    if (debug)
                    {
                        // Movement events are logged only when debugAllEvents is on; all other
                        // types are always logged under debug.
                        if (debugAllEvents || DebugIsNotableEvent(envEvent.EventType))
                        {
                            Debug.LogFormat("PlayerEvents::HandleEnvironmentEvent - {0} reacted to {1} event.",
                                                                gameObject.name, envEvent.EventType.ToString());
                        }
                    }
                    ExposureManager.Instance.ServerIncrementExposure(player.netId.Value, envEvent.ExposureChange, envEvent.EventType);
                }
                else if (debug)
                {
                    if (debugAllEvents || DebugIsNotableEvent(envEvent.EventType))
                    {
                        Debug.LogFormat("PlayerEvents::HandleEnvironmentEvent - {0} ignored {1} event.",
                                                            gameObject.name, envEvent.EventType.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// None and Total fall through to the base mapping, which returns NONE, so they start and
        /// stop no event.
        /// </summary>
        protected override EnvironmentEventType GetEnvironmentEventForMovement(MovementState state)
        {
            switch (state)
            {
                case MovementState.Idle: return EnvironmentEventType.PlayerIdle;
                case MovementState.Walking: return EnvironmentEventType.PlayerWalking;
                case MovementState.FastWalking: return EnvironmentEventType.PlayerFastWalking;
                case MovementState.Running: return EnvironmentEventType.PlayerRunning;
                default: return base.GetEnvironmentEventForMovement(state);
            }
        }

        // =========================================================================================
        // GET/SET Methods
        // =========================================================================================

        [Server]
        private bool CanUpdateExposure(EnvironmentEventType eventType, bool exposureIncrease)
        {
            // Checks run in order. A player who is both arrested and dead is refused even for
            // PlayerArrested, because the isDead check comes next. A dishonoured player can only
            // gain exposure: ExposureChange +5 passes, while -5 or 0 is refused.
            if (isArrested && eventType != EnvironmentEventType.PlayerArrested)
            {
                return false;
            }
            else if (isDead)
            {
                return false;
            }
            else if(!GameManager.Instance.IsGameRunning())
            {
                return false;
            }
            else if (HonourManager.Instance.IsDishonoured(player.PlayerID) && !exposureIncrease)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The four movement handlers match by XPlayer reference, ignore the event payload, and
        /// only set the target; the base coroutine applies it at its next poll.
        /// </summary>
        private void OnPlayerIdle(XPlayer idlePlayer, EnvironmentEvent envEvent)
        {
            if (player != null && player == idlePlayer)
            {
                targetMovementState = MovementState.Idle;
            }
        }

        private void OnPlayerWalking(XPlayer walkingPLayer, EnvironmentEvent envEvent)
        {
            if (player != null && player == walkingPLayer)
            {
                targetMovementState = MovementState.Walking;
            }
        }

        private void OnPlayerFastWalking(XPlayer fastWalkingPlayer, EnvironmentEvent envEvent)
        {
            if (player != null && player == fastWalkingPlayer)
            {
                targetMovementState = MovementState.FastWalking;
            }
        }

        private void OnPlayerRunning(XPlayer runningPlayer, EnvironmentEvent envEvent)
        {
            if (player != null && player == runningPlayer)
            {
                targetMovementState = MovementState.Running;
            }
        }

        /// <summary>
        /// The four movement types fire often, so they are treated as routine and are not notable.
        /// </summary>
        private bool DebugIsNotableEvent(EnvironmentEventType eventType)
        {
            if (eventType == EnvironmentEventType.PlayerIdle || eventType == EnvironmentEventType.PlayerWalking ||
                eventType == EnvironmentEventType.PlayerFastWalking || eventType == EnvironmentEventType.PlayerRunning)
            {
                return false;
            }
            return true;
        }
    }
}

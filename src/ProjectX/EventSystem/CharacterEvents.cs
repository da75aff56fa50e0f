/*
 * Server-side base component that ties a character's movement state to environment events and
 * registers event handlers for each network role. On the server, OnStartServer registers handlers,
 * runs Init and ResetValues, then starts a coroutine that polls every 0.25 s. Subclasses write
 * targetMovementState. When it differs from the last applied state, the coroutine stops the old
 * state's event and starts the new one on the sibling EnvironmentEventGenerator. Registration
 * flags record which handler sets were added, so OnDestroy removes only those.
 */
using UnityEngine;
using System.Collections;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using ProjectX.CoreGameLoop;
using UnityEngine.Networking;

namespace ProjectX.EventSystem
{
    public class CharacterEvents : NetworkBehaviour
    {
        /// <summary>
        /// Static, so one switch covers every instance; it only gates the state-transition log.
        /// </summary>
        protected static bool debug = false;

        /// <summary>
        /// A state change is acted on at the next poll, so within at most 0.25 s. A change that
        /// reverts before the poll runs is never applied.
        /// </summary>
        private const float MOVEMENT_STATE_UPDATE_INTERVAL = 0.25f;
        /// <summary>
        /// None is the enum's default value, so currentMovementState starts as None.
        /// </summary>
        protected enum MovementState
        {
            None,
            Idle,
            Walking,
            FastWalking,
            Running,
            Total
        }

        /// <summary>
        /// Last state whose event was applied; only the coroutine writes it. It starts at None, so
        /// the first transition has nothing to stop unless a subclass maps None to an event.
        /// </summary>
        private MovementState currentMovementState;
        /// <summary>
        /// Written by subclasses (from event handlers) and read by the polling coroutine; the last
        /// write before a poll wins.
        /// </summary>
        protected MovementState targetMovementState;

        /// <summary>
        /// Cached and reused every iteration instead of allocating a new wait per loop.
        /// </summary>
        private WaitForSeconds movementStateUpdateWait = new WaitForSeconds(MOVEMENT_STATE_UPDATE_INTERVAL);

        /// <summary>
        /// Taken from the same GameObject. If it is missing, Awake logs an error and the coroutine
        /// still advances states without emitting events.
        /// </summary>
        private EnvironmentEventGenerator envEventGenerator;

        /// <summary>
        /// Each flag is set by its Register method, so OnDestroy unregisters only what was
        /// registered (for example, a pure client never registered server events).
        /// </summary>
        private bool registeredServerEvents;
        private bool registeredClientEvents;
        private bool registeredLocalEvents;

        // =========================================================================================
        // Main Methods
        // =========================================================================================

        private void Awake()
        {
            envEventGenerator = GetComponent<EnvironmentEventGenerator>();
            if (envEventGenerator == null)
            {
                Debug.LogErrorFormat(gameObject, "CharacterEvents::Awake - No {0} on {1}",
                                                    typeof(EnvironmentEventGenerator).Name, gameObject.name);
            }
        }

        // =========================================================================================
        // UNet Methods
        // =========================================================================================

        public override void OnStartServer()
        {
            // Order matters: handlers exist before Init, values are reset after Init, and the
            // coroutine starts last so its first poll sees the reset state.
            base.OnStartServer();

            RegisterServerEvents();

            Init();
            ResetValues();

            // Runs until the object is destroyed or deactivated; there is no explicit stop.
            StartCoroutine(UpdateMovementState());
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            RegisterClientEvents();
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            // Runs only on the owning client, after OnStartClient has already registered client
            // events.
            RegisterLocalPlayerEvents();
            InitialiseConCommands();
        }

        /// <summary>
        /// UnregisterConCommands is called unconditionally, even on instances where
        /// InitialiseConCommands never ran.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (registeredServerEvents)
            {
                UnregisterServerEvents();
            }
            if (registeredClientEvents)
            {
                UnregisterClientEvents();
            }
            if (registeredLocalEvents)
            {
                UnregisterLocalPlayerEvents();
            }

            UnregisterConCommands();
        }

        /// <summary>
        /// Empty hooks for subclasses to override.
        /// </summary>
        protected virtual void InitialiseConCommands() { }
        protected virtual void UnregisterConCommands() { }

        protected virtual void Init() { }

        // =========================================================================================
        // Server Methods
        // =========================================================================================

        [Server]
        protected virtual void RegisterServerEvents()
        {
            // Subscribes to the global EnvironmentEvent, so the handler receives events from every
            // source; filtering by source is left to overrides.
            EventHandler.RegisterEvent<GameObject, Vector3, EnvironmentEvent, GameObject>(Events.GetEventIDString(EventID.EnvironmentEvent), HandleEnvironmentEvent);

            // Overrides must call base so this flag is set, or OnDestroy will skip unregistering.
            registeredServerEvents = true;
        }

        protected virtual void UnregisterServerEvents()
        {
            EventHandler.UnregisterEvent<GameObject, Vector3, EnvironmentEvent, GameObject>(Events.GetEventIDString(EventID.EnvironmentEvent), HandleEnvironmentEvent);
        }

        // =========================================================================================
        // Client Methods
        // =========================================================================================

        [Client]
        protected virtual void RegisterClientEvents()
        {
            registeredClientEvents = true;
        }

        protected virtual void UnregisterClientEvents()
        {

        }

        // =========================================================================================
        // Local Player Methods
        // =========================================================================================

        [Client]
        protected virtual void RegisterLocalPlayerEvents()
        {
            registeredLocalEvents = true;
        }

        protected virtual void UnregisterLocalPlayerEvents()
        {

        }

        // =========================================================================================
        // Get/Set Methods
        // =========================================================================================

        [Server]
        protected virtual void ResetValues()
        {
        }

        /// <summary>
        /// Example: target Running while current is Walking. The coroutine stops the Walking event
        /// type, starts the Running type, then records Running as current.
        /// </summary>
        [Server]
        private IEnumerator UpdateMovementState()
        {
            while (true)
            {
                if (currentMovementState != targetMovementState)
                {
                    if (envEventGenerator != null)
                    {
                        if (debug)
                        {
                            Debug.LogFormat(gameObject, "CharacterEvents::UpdateMovementState - {0} is moving from movement state {1} to {2}.",
                                                                gameObject.name, currentMovementState.ToString(), targetMovementState.ToString());
                        }
                        // Stop previous movement environment event.
                        var prevType = GetEnvironmentEventForMovement(currentMovementState);
                        // NONE means the state has no event, so there is nothing to stop.
                        if (prevType != EnvironmentEventType.NONE)
                        {
                            envEventGenerator.StopGeneratingEvent(prevType);
                        }

                        // Start new movement environment event.
                        var currType = GetEnvironmentEventForMovement(targetMovementState);
                        if (currType != EnvironmentEventType.NONE)
                        {
                            envEventGenerator.StartGeneratingEvent(currType);
                        }
                    }

                    // Committed even when no generator exists, so the same transition is not
                    // retried on every poll.
                    currentMovementState = targetMovementState;
                }

                yield return movementStateUpdateWait;
            }
        }

        /// <summary>
        /// Base maps every state to NONE; subclasses supply the real mapping.
        /// </summary>
        protected virtual EnvironmentEventType GetEnvironmentEventForMovement(MovementState state)
        {
            return EnvironmentEventType.NONE;
        }

        // =========================================================================================
        // GAME Methods
        // =========================================================================================

        [ServerCallback]
        protected virtual void HandleEnvironmentEvent(GameObject sourceObject, Vector3 sourcePosition, EnvironmentEvent envEvent, GameObject secondaryObject)
        {
        }
    }
}

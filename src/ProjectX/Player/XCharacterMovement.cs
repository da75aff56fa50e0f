/*
 * Moves a networked character with Unity's CharacterController and keeps its position in step
 * across UNet peers. The local player turns input into movement each Update or FixedUpdate, and an
 * authoritative non-player follows its NavMeshAgent. Both decide in ResendMovementDataRequired
 * whether to broadcast an XMovementRecord through SendPositionUpdate. Copies without authority
 * receive records in SetPostMovementData, build XTargetRecord targets that extrapolate the
 * sender's path, and steer towards them in PredictiveMovement, teleporting when too far off or
 * when walls block the path. Walking, fast walking, sprinting and idling are edge-triggered flags
 * that can fire environment events, and a static registry maps network ids to live instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using ProjectX.Abilities;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using Rewired;
using ProjectX.Networking;
using Opsive.ThirdPersonController;

namespace ProjectX.Player
{
    /// <summary>
    /// The same component runs on the owner, the server and every remote copy of a character;
    /// isLocalPlayer, hasAuthority and isServer decide which path each copy takes.
    /// </summary>
    public class XCharacterMovement : NetworkBehaviour
    {
        /// <summary>
        /// Below this a speed counts as stopped; the same value is also used as a squared-distance
        /// limit in NewTargetNeeded and as a ground-height step in UpdateGroundCheck.
        /// </summary>
        private const float MIN_STOPPED_SPEED = 0.01f;
        /// <summary>
        /// Seconds of look-ahead that GetTimeBasedOnJoinAngle returns as its base result.
        /// </summary>
        private const float STANDARD_PROJECTION_TIME = 0.5f;
        /// <summary>
        /// Near-zero guard for timesteps, turn amounts and speeds, so divisions and rotations are
        /// skipped when the value is effectively zero.
        /// </summary>
        private const float TINY_COMPARE_VAL = 0.0001f;
        /// <summary>
        /// Compared against a squared distance in SetUpNewTarget, so the limit works out to 0.2
        /// world units.
        /// </summary>
        internal const float POSITION_COMPARE_VAL = 0.04f;
        /// <summary>
        /// x and y are the lower and upper bounds, in seconds, of the randomized heartbeat interval
        /// that forces a resend even when nothing has changed.
        /// </summary>
        private static readonly Vector2 MAX_POS_SYNC_TIME_LIMITS = new Vector2(4f, 5.5f);

        #region Static Object Records

        /// <summary>
        /// Shared by every instance and keyed by netId.Value; AddSelfToDictionary replaces an
        /// existing entry for the same id, and GetObjectForID returns null for unknown ids.
        /// </summary>
        private static Dictionary<uint, XCharacterMovement> allMovementObjects = new Dictionary<uint, XCharacterMovement>();

        #endregion

        #region Animator Information

        /// <summary>
        /// Held as the enum but written into results as an int through GetTurnStateAsInt;
        /// UpdateTurn converts an int back.
        /// </summary>
        private NetworkPlayer.AnimTurnState m_TurnState;

        private NetworkPlayer.AnimTurnState TurnState { get { return m_TurnState; } set { m_TurnState = value; } }
        #endregion

        #region Movement Record Recalculation Information

        [SerializeField]
        [Tooltip("Threshold below which the character is deemed to be stationary.")]
        private float movementThreshold = 0.1f;                           // The threshold of movement before the character is classed as moving.
        [SerializeField]
        [Tooltip("Distance threshold to snap character to position if their network position is greater than this.")]
        private float snapDistance = 5f;                                  // The distance threshold before the player teleports to its new position.
        [SerializeField]
        [Tooltip("Speed multiplier when character is sprinting.")]
        private float runMoveSpeed = 4.4f;                                // Speed multiplier for when the character is sprinting.
        [SerializeField]
        [Tooltip("Speed multiplier when character is walking fast.")]
        private float fastWalkMoveSpeed = 2.4f;                           // Speed multiplier for when the character is walking fast.
        [Tooltip("Speed multiplier when character is walking.")]
        [SerializeField]
        private float walkMoveSpeed = 1.8f;                             // Speed multiplier for when the character is walking.
        [SerializeField]
        [Tooltip("Distance to check beneath character's feet when checking for grounding.")]
        private float m_GroundCheckDistance = 0.15f;                      // Distance to check the ground beneath the feet of the character.
        /// <summary>
        /// Checked first in ResendMovementDataRequired, so nothing can trigger a send within this
        /// many seconds of the previous one; 0.05 caps sends at 20 per second.
        /// </summary>
        [SerializeField]
        [Tooltip("Distance to check beneath player's feet when checking for grounding.")]
        private float minResendTime = 0.05f;                   // The minimum amount of time UNetMessageContainers can be resent
        /// <summary>
        /// A multiplier, not a speed: GetCurrentMoveSpeed scales the chosen gait speed by it while
        /// not grounded, so an airborne sprint gives 4.4 * 0.5 = 2.2.
        /// </summary>
        [Tooltip("Speed character moves in the air.")]
        [SerializeField]
        private float airSpeed = 0.5f;

        #endregion

        #region Stationary Turning Information

        [SerializeField]
        [Tooltip("Speed to rotate character when they are turning whilst moving.")]
        private float movingTurnSpeed = 720f;                   // Speed to rotate character when they are turning whilst moving.
        [SerializeField]
        [Tooltip("Speed to rotate character when they are turning whilst stationary.")]
        private float stationaryTurnSpeed = 360f;               // Speed to rotate character when they are turning whilst stationary.

        #endregion

        #region Control Send Variables
        /// <summary>
        /// Compared against the squared distance between the real and the dead-reckoned position,
        /// so 0.1 allows about 0.32 units of drift before a resend.
        /// </summary>
        [SerializeField]
        [Tooltip("Difference in the real and estimated position since last send beyond which a resend is required.")]
        private float positionErrorAllowed = 0.1f;



        /// <summary>
        /// Absolute difference in units per second. With 1, going from walk (1.8) to fast walk
        /// (2.4) does not trigger a resend on speed alone, but going from walk to sprint (4.4)
        /// does.
        /// </summary>
        [SerializeField]
        [Tooltip("Difference in the real and last send speed beyond which a resend is required.")]
        private float speedErrorAllowed = 1f;                             // Larger the value the more error allowed.

        /// <summary>
        /// Degrees, compared with the unsigned angle between targetDirection and the last sent
        /// forward.
        /// </summary>
        [Tooltip("Difference in angle between the real and last send forward vector beyond which a resend is required.")]
        [SerializeField]
        private float angleErrorAllowed = 30f;                            // angle error allowed before resend is required.

        #endregion

        #region Target Records

        /// <summary>
        /// Target the predicted character is currently steering towards. It is null until the first
        /// remote update and after Respawn, and PredictiveMovement does nothing while it is null.
        /// </summary>
        private XTargetRecord target;
        /// <summary>
        /// Replaced targets, oldest first. AddOldTargetData prunes it to entries younger than
        /// maxMoveDataTime, and GetCatchUpMovementSpeed reads the last entry.
        /// </summary>
        private List<XTargetRecord> targetList = new List<XTargetRecord>();
        /// <summary>
        /// Reused record of the last outgoing state. While it is null, ResendMovementDataRequired
        /// returns true, so a new object or a respawned one sends at the next owner check.
        /// </summary>
        private XMovementRecord lastSendData;

        #endregion

        #region PredictiveMovement Variables
        public bool debug = false;

        public bool debugMovementStates = false;

        public bool debugMessages = false;

        public bool debugTimeStep = false;

        public bool debugArrest = false;

        /// <summary>
        /// Chooses whether UpdateMovement runs from Update or from FixedUpdate; it can be switched
        /// at runtime through the fixed_move debug toggle.
        /// </summary>
        private bool useFixedUpdateMovement = false;

        /// <summary>
        /// When false, PredictiveMovement flattens the vector to the target, so height differences
        /// neither add distance nor steer the character.
        /// </summary>
        private bool includePredictionY = false;
        #endregion

        #region Movement Variables
        /// <summary>
        /// Constant downward speed equal to gravity's magnitude, read once when the instance is
        /// created. MoveCharacterControllerForTimestep always uses it as the y component, so with
        /// default gravity about 9.81 units per second pull the controller down.
        /// </summary>
        private float verticalSpeed = -1f * Physics.gravity.magnitude;
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Shared across instances; when false, SetUpNewTarget accepts the straight-line target
        /// without wall checks.
        /// </summary>
        private static bool allowRaycast = true;
        /// <summary>
        /// Shared across instances; turns on the capping done in GetAnimationSpeed.
        /// </summary>
        private static bool useTargetSpeedForAnimation = true;
        /// <summary>
        /// Layer mask for wall checks. It stays 0 until CheckTargetByRaycast first builds it from
        /// the Wall and Prop layers.
        /// </summary>
        private static int movementMask = 0;

        /// <summary>
        /// When true, OnStartServer enables the NavMeshAgent and UpdateNavAgentDetails feeds it the
        /// character's position and velocity.
        /// </summary>
        private bool usePlayerNavMeshAgent = false;
        #endregion

        //Public references 

        [SerializeField]
        [Tooltip("Player's Movement Input, null on NPCs")]
        private XPlayerMovementInput movementInput;

        [Tooltip("Character's CharacterController component.")]
        [SerializeField]
        private CharacterController characterController;

        [Tooltip("Transform of the character to move.")]
        [SerializeField]
        private Transform characterTransform;

        [Tooltip("Player's XPlayer component. Null for NPCs")]
        [SerializeField]
        private XPlayer thePlayer;

        [Tooltip("Player's Abilities component.")]
        [SerializeField]
        private CharacterAbilities abilities;

        [Tooltip("Link to this characters Nav Mesh Agent. If on a Player is should always be disabled, the server will enable it only to allow npc's to avoid players")]
        [SerializeField]
        private UnityEngine.AI.NavMeshAgent myAgent;



        //Internal Values

        [Tooltip("Allows Debug UI to be Enabled.")]
        [SerializeField]
        private bool allowDebugUI = false;

        [SerializeField]
        [Tooltip("Enables Debug UI At Start.")]
        private bool enableDebugUIAtStart = false;


        bool grounded;
        float turnAmount;
        float forwardAmount;

        /// <summary>
        /// Height of the last ground hit. It is updated only while a hit is found, so the slope
        /// test compares against the last grounded frame.
        /// </summary>
        float prevGroundPoint;

        /// <summary>
        /// Child object set to the input camera yaw in UpdateCameraObjectRotationForInput; its
        /// forward and right turn input axes into world directions, and Move skips that step while
        /// it is null.
        /// </summary>
        private GameObject camRotObj;
        /// <summary>
        /// Time.time of the last UpdateMovement that ran; the difference to now becomes the
        /// timestep for every movement step.
        /// </summary>
        private double timeAtLastMovementUpdate = 0;

        /// <summary>
        /// Cached timestep returned by GetUpdateTime, so every step within one update uses the same
        /// value.
        /// </summary>
        private float currentMovementUpdateTime;

        private Vector3 velocity = Vector3.zero;
        /// <summary>
        /// Last non-zero horizontal direction of travel. It is kept when input stops, so the
        /// character keeps its heading and the next send still carries a direction.
        /// </summary>
        private Vector3 targetDirection;

        private float runStartedTime = 0f;
        private bool isWalking;
        private bool isSprinting;
        private bool isFastWalking;

        /// <summary>
        /// Previous values used for edge detection. prevIsIdling is set only when the Idle event
        /// fires, and is cleared by any other movement event or by ResetMovementParams.
        /// </summary>
        private bool prevIsIdling;
        private bool prevIsWalking;
        private bool prevIsSprinting;
        private bool prevIsFastWalking;

        private bool isRespawning = false;
        private bool isFrozen = false;
        /// <summary>
        /// When true, PredictiveMovement keeps steering a remote character even while it is frozen,
        /// respawning or otherwise unable to move.
        /// </summary>
        private bool predictWhileFrozen = true;

        private Vector3 prevPosition = Vector3.zero;

        private bool onDownwardSlope = false;

        private bool isMoveInputActive = false;

        /// <summary>
        /// Struct filled by UpdateResults on each movement update; SetStartPosition and
        /// SetStartRotation write into it directly.
        /// </summary>
        private NetworkMovement.Results results;
        private double lastSendTime;

        /// <summary>
        /// Seconds after a send during which only a speed change or an illegal-movement reset can
        /// force another send; position and angle drift are checked only after this.
        /// </summary>
        private float positionSyncTime = 0.2f;
        /// <summary>
        /// Current heartbeat interval, drawn from MAX_POS_SYNC_TIME_LIMITS in Start and drawn again
        /// each time it fires.
        /// </summary>
        private float maxPositionSyncTime = 5f;
        /// <summary>
        /// Age in seconds, on the net clock, beyond which AddOldTargetData drops stored targets.
        /// </summary>
        private float maxMoveDataTime = 5f;

        /// <summary>
        /// Result of CalculateCanMove, cached once per UpdateMovement. CanMove returns this value,
        /// so a change in frozen or alive state takes effect at the next movement update.
        /// </summary>
        private bool canMove = true;

        #region Public Access

        public bool Grounded { get { return grounded; } set { grounded = value; } }
        /// <summary>
        /// Derived rather than stored: true only when none of the three movement flags is set.
        /// </summary>
        public bool IsIdling { get { return !IsWalking && !IsSprinting && !IsFastWalking; } }
        public bool IsWalking { get { return isWalking; } }
        public bool IsSprinting { get { return isSprinting; } }
        public bool IsFastWalking { get { return isFastWalking; } }
        public bool IsRespawning { get { return isRespawning; } }
        public bool IsFrozen { get { return isFrozen; } }
        public Vector3 Velocity { get { return velocity; } set { velocity = value; } }
        public bool OnDownwardSlope { get { return onDownwardSlope; } set { onDownwardSlope = value; } }
        public bool IsMoveInputActive { get { return isMoveInputActive; } }
        public bool IsMoving
        {
            get
            {
                // Compares squared magnitudes to avoid a square root; with the default threshold
                // of 0.1, any speed above 0.1 counts as moving.
                if (velocity.sqrMagnitude > (movementThreshold * movementThreshold))
                    return true;
                return false;
            }
        }
        public float TurnAmount { get { return turnAmount; } set { turnAmount = value; } }
        public float ForwardAmount { get { return forwardAmount; } set { forwardAmount = value; } }

        public XPlayer ThePlayer { get { return thePlayer; } set { thePlayer = value; } }

        public CharacterAbilities Abilities { get { return abilities; } set { abilities = value; } }
        public Vector3 TargetDirection { get { return targetDirection; } set { targetDirection = value; } }

        public bool DebugMessages { get { return debugMessages; } set { debugMessages = value; } }

        public bool PredictWhileFrozen { get { return predictWhileFrozen; } set { predictWhileFrozen = value; } }
        public bool IncludePredictionY { get { return includePredictionY; } set { includePredictionY = value; } }

        public GameObject CamRotObj { get { return camRotObj; } set { camRotObj = value; } }

        public bool UseFixedUpdateMovement { get { return useFixedUpdateMovement; } set { useFixedUpdateMovement = value; } }

        public XTargetRecord Target { get { return target; } set { target = value; } }

        public UnityEngine.AI.NavMeshAgent MyAgent { get { return myAgent; } }

        public static bool AllowRaycast { get { return allowRaycast; } set { allowRaycast = value; } }
        public static bool UseTargetSpeedForAnimation { get { return useTargetSpeedForAnimation; } set { useTargetSpeedForAnimation = value; } }

        #endregion

        #region Unity Interface
        private void Start()
        {
            // Each instance draws its own heartbeat interval between 4 and 5.5 seconds. The
            // movement clock starts now, so the first UpdateMovement gets a real timestep and not
            // the time since startup.
            maxPositionSyncTime = Random.Range(MAX_POS_SYNC_TIME_LIMITS.x, MAX_POS_SYNC_TIME_LIMITS.y);
            timeAtLastMovementUpdate = GetGameTime();
            Init();
        }

        private void Init()
        {
            // Initial facing and previous position come from the transform, so the first
            // UpdateVelocity and the first send do not start from the origin.
            targetDirection = characterTransform.forward;
            prevPosition = characterTransform.position;

            // Created per instance and parented to this object, so it goes away with it; it only
            // ever carries a yaw rotation.
            camRotObj = new GameObject("NetCamRot");
            camRotObj.transform.parent = transform;

        }

        private void Awake()
        {
            // Each toggle names a public property of this component by string; OnDestroy removes
            // the same four names.
            DebugManager.Instance.RegisterToggle("fixed_move", this, "UseFixedUpdateMovement");
            DebugManager.Instance.RegisterToggle("move_debug", this, "DebugMessages");
            DebugManager.Instance.RegisterToggle("predict_freeze", this, "PredictWhileFrozen");
            DebugManager.Instance.RegisterToggle("y_predict", this, "IncludePredictionY");
        }

        private void OnDestroy()
        {
            // Removal is guarded by ContainsKey, so running it here and again in OnNetworkDestroy
            // has no further effect.
            RemoveSelfFromDictionary();

            DebugManager.Instance.RemoveToggle("move_debug", this, "DebugMessages");
            DebugManager.Instance.RemoveToggle("fixed_move", this, "UseFixedUpdateMovement");
            DebugManager.Instance.RemoveToggle("predict_freeze", this, "PredictWhileFrozen");
            DebugManager.Instance.RemoveToggle("y_predict", this, "IncludePredictionY");

            // These handlers are registered in OnStartServer.
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Freeze), OnFreeze);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.UnFreeze), OnUnFreeze);
        }




        public override void OnNetworkDestroy()
        {
            RemoveSelfFromDictionary();

            base.OnNetworkDestroy();
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            InitialiseConCommands();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Registered here and again in OnStartClient. On a host both run, and
            // AddSelfToDictionary replaces the entry instead of adding a duplicate.
            AddSelfToDictionary();

            // The agent is enabled with position, rotation and up-axis updates turned off, so it
            // follows the character without moving the transform; nextPosition is seeded before
            // the agent is enabled.
            if (usePlayerNavMeshAgent && myAgent != null && !myAgent.enabled)
            {
                myAgent.updatePosition = false;
                myAgent.updateRotation = false;
                myAgent.updateUpAxis = false;
                myAgent.nextPosition = characterTransform.position;
                myAgent.enabled = true;
            }

            // Registered only on the server; the handlers pass the state on to clients through
            // RpcSetFrozen.
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Freeze), OnFreeze);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.UnFreeze), OnUnFreeze);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            AddSelfToDictionary();
        }

        private void InitialiseConCommands()
        {
            if (!isLocalPlayer)
            {
                return;
            }
        }

        private void UnregisterConCommands()
        {
            if (!isLocalPlayer)
            {
                return;
            }
        }

        // Update is called once per frame
        protected void Update()
        {
            // Only the copy that owns the movement sends updates and reads input; every other copy
            // only predicts inside UpdateMovement. The resend check runs before input is read, so
            // it sees the flags from the previous frame.
            if (hasAuthority || isLocalPlayer)
            {
                if (ResendMovementDataRequired())
                {
                    SendPositionUpdate();
                }

                if (movementInput != null)
                {
                    UpdateInput();
                }
            }

            // With fixed-update movement on, FixedUpdate calls UpdateMovement instead, so it never
            // runs from both loops.
            if (!useFixedUpdateMovement)
            {
                UpdateMovement();
            }
        }

        //======================SENDING CODE

        private bool ResendMovementDataRequired()
        {
            // Checks run in a fixed order. A missing previous send forces one, and the
            // minResendTime throttle then blocks all others. A speed change or illegal movement
            // can send early. Only after positionSyncTime do dead-reckoning drift, facing angle
            // and the heartbeat apply.
            if (lastSendData == null)
            {
                return true;
            }

            double currentTime = GetNetTime();

            if (lastSendTime + minResendTime > currentTime)
                return false;

            // For the local player, speed comes from the movement flags; an authoritative
            // non-player uses the agent's desired speed instead, the same value SendPositionUpdate
            // sends.
            float currentSpeed = GetCurrentMoveSpeed(isWalking, isFastWalking, isSprinting);

            if (!isLocalPlayer && myAgent != null)
            {
                currentSpeed = GetSpeedForAgent(myAgent);
            }


            if (Mathf.Abs(currentSpeed - lastSendData.Speed) > speedErrorAllowed)
            {
                return true;
            }

            // Moving while CanMove is false clears every movement flag and sends at once, so peers
            // see the character stop.
            if (!CanMove() && currentSpeed > 0f)
            {
                if (debug)
                {
                    DebugLog.LogWarning(this,
                        string.Format("Character Movement - Shouldn't be able to move so resetting!"));
                }

                ResetMovementParams();
                return true;
            }

            if (lastSendTime + positionSyncTime > currentTime)
            {
                return false;
            }

            // Dead reckoning: where peers would place the character now, from the last sent
            // position, forward and speed. Example: sent at time 0 from (0,0,0) with forward
            // (0,0,1) and speed 1.8, checked at 0.5 seconds, gives (0,0,0.9).
            float timeDif = (float)(currentTime - lastSendData.TimeStamp);
            Vector3 targetEstimatedPosition = lastSendData.Position + (lastSendData.Forward * lastSendData.Speed * timeDif);

            Vector3 posDif = characterTransform.position - targetEstimatedPosition;

            if (posDif.sqrMagnitude > positionErrorAllowed)
            {
                return true;
            }

            float angleError = Mathf.Abs(Vector3.Angle(targetDirection, lastSendData.Forward));

            if (angleError > angleErrorAllowed)
            {
                return true;
            }

            // Heartbeat: while the character can move, a send happens at least every
            // maxPositionSyncTime seconds, and a new interval is drawn for the next one.
            if (CanMove() && lastSendTime + maxPositionSyncTime < currentTime)
            {
                maxPositionSyncTime = Random.Range(MAX_POS_SYNC_TIME_LIMITS.x, MAX_POS_SYNC_TIME_LIMITS.y);
                return true;
            }

            return false;
        }

        private void UpdateNavAgentDetails(Vector3 position, Vector3 velocity)
        {
            // Only the server keeps the agent in step, and only when the player agent option is on
            // and the agent is already enabled; the agent is told where the character is and does
            // not move it.
            if (!isServer)
            {
                return;
            }

            if (usePlayerNavMeshAgent && myAgent != null && myAgent.enabled)
            {
                myAgent.velocity = velocity;
                myAgent.nextPosition = position;
                myAgent.enabled = true;
            }
        }

        protected void SendPositionUpdate()
        {
            // The send time is stamped first, so the throttles in ResendMovementDataRequired
            // measure from this call.
            lastSendTime = GetNetTime();

            float moveSpeed = GetCurrentMoveSpeed(isWalking, isFastWalking, isSprinting);

            if (!isLocalPlayer && myAgent != null)
            {
                moveSpeed = GetSpeedForAgent(myAgent);
            }

            // The first send builds the record with this object's netId. Later sends reuse it and
            // stamp it with the net time, which the dead-reckoning check reads back as TimeStamp.
            if (lastSendData == null)
            {
                lastSendData = new XMovementRecord(netId.Value, characterTransform.position, targetDirection, moveSpeed);
            }
            else
            {
                lastSendData.SetUp(GetNetTime(), characterTransform.position, targetDirection, moveSpeed);
            }

            if (debugMessages)
            {
                DebugLog.Log(this, string.Format("SendPositionUpdate targetDirection:{0} , speed: {1}, player.position{2}", targetDirection, moveSpeed, characterTransform.position));
            }

            XMovementMessage.SendPlayerMovementInfo(lastSendData);
        }

        internal static double GetNetTime()
        {
            // Prefers the synced clock from UNetManager so timestamps compare across peers; falls
            // back to Network.time when there is no manager.
            if (UNetManager.Instance != null)
            {
                return UNetManager.Instance.SyncedNetTime;
            }
            return Network.time;
        }
        #endregion

        //=====================NEW PMOVE CODE======

        protected void FixedUpdate()
        {
            // Mirror of the check in Update.
            if (useFixedUpdateMovement)
            {
                UpdateMovement();
            }
        }

        #region Target Movement
        protected void UpdateMovement()
        {
            // The timestep is measured between actual runs instead of being taken from
            // Time.deltaTime, so it stays correct whichever loop drives this method.
            double curGameTime = GetGameTime();

            currentMovementUpdateTime = (float)(curGameTime - timeAtLastMovementUpdate);

            // A near-zero timestep skips the whole update, which also keeps UpdateVelocity from
            // dividing by zero. The stored time is not advanced, so the skipped time is added to
            // the next step.
            if (currentMovementUpdateTime < TINY_COMPARE_VAL)
            {
                return;
            }

            timeAtLastMovementUpdate = curGameTime;

            // Computed once here; everything later in this update reads it through CanMove.
            canMove = CalculateCanMove();

            // Three roles. The local player with input moves from that input and derives velocity
            // from its change in position. An authoritative non-player with an agent follows the
            // agent. Every other copy predicts from received records. An authoritative object
            // without an agent does nothing here.
            if (isLocalPlayer)
            {
                if (movementInput != null)
                {
                    UpdateLocalPlayerWithAuthority();
                    UpdateVelocity();
                }
            }
            else if (hasAuthority)
            {
                if (myAgent != null)
                {
                    UpdateResults(myAgent);
                    velocity = myAgent.velocity;
                }
            }
            else
            {
                PredictiveMovement();
            }
        }

        private float GetUpdateTime()
        {
            return currentMovementUpdateTime;
        }

        private double GetGameTime()
        {
            return Time.time;
        }

        protected void PredictiveMovement()
        {
            // Turn and forward are cleared first, so if the method exits early the character
            // neither turns nor animates forward.
            forwardAmount = 0f;
            turnAmount = 0f;     //No longer netting

            if (characterController == null || !characterController.enabled)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("PredictiveMovement - characterController null or not enabled"));
                }
                return;
            }

            if (target != null)
            {
                // With predictWhileFrozen on, this check is skipped, so respawn gravity and
                // movement blocks are not applied to predicted characters.
                if (!predictWhileFrozen && UpdateUncontrolledMovement())
                {
                    return;
                }

                float updateTime = GetUpdateTime();

                float currentSpeed = target.Speed; //Default to moving with our last known speed.

                Vector3 curPos = characterTransform.position;

                // Once the target point is reached, the character carries on in the target's
                // direction at the target's speed until a new record arrives.
                if (target.IsCompleted)
                {
                    NormalMovement(currentSpeed, updateTime);
                }
                else
                {
                    // When the target reports that its movement has failed, the target's
                    // TeleportToUseBaseValues is applied before catching up continues.
                    if (target.CheckMovementHasFailed())
                    {
                        if (debug)
                        {
                            Debug.LogWarningFormat("Teleport due to failing to reach target - Can Move: {0}, Cur Pos: {1}, Speed: {2}", canMove, curPos, currentSpeed);
                        }

                        target.TeleportToUseBaseValues(this);
                    }

                    // Catch-up speed is used while the target point is still ahead; it is also the
                    // speed shown by animation unless GetAnimationSpeed caps it.
                    currentSpeed = GetCatchUpMovementSpeed();

                    Vector3 toTarget = target.TargetPosition - curPos;

                    if (!includePredictionY)
                    {
                        toTarget.y = 0f;
                    }

                    float distanceToTarget = toTarget.magnitude;

                    float distanceThisFrame = currentSpeed * updateTime;

                    // If this frame's step would pass the target, MoveToTargetThenUseNewDirection
                    // handles the remainder. Otherwise the character moves a full step towards the
                    // target, and that distance is added to the target's running total.
                    if (distanceToTarget < distanceThisFrame)
                    {
                        MoveToTargetThenUseNewDirection(toTarget, ref currentSpeed, distanceThisFrame, distanceToTarget, updateTime);
                    }
                    else
                    {
                        MoveToTarget(toTarget, currentSpeed, updateTime);

                        target.DistanceTraveledToTarget += distanceThisFrame;
                    }

                    // For a stopped target, a target point more than 90 degrees away from the
                    // target's facing makes the speed negative. Negative speeds pass through the
                    // animation clamps unchanged, are read as walking, and give a negative
                    // forwardAmount.
                    if (target.Speed < MIN_STOPPED_SPEED)
                    {
                        float targetAngle = Mathf.Abs(Vector3.Angle(toTarget, target.Forward));

                        if (targetAngle > 90f)
                        {
                            currentSpeed = -currentSpeed;
                        }
                    }
                }

                float animationSpeed = GetAnimationSpeed(currentSpeed, target);

                Vector3 finalForward = target.Forward;

                // Facing follows actual velocity only when both the speed used and the target
                // speed are above stopped; otherwise the target's forward is kept, so a stopped
                // character turns to the facing it was sent with.
                if (currentSpeed > 0f && target.Speed > MIN_STOPPED_SPEED)
                {
                    finalForward = velocity.normalized;
                }

                Vector3 moveInput = finalForward;

                GetTurnAndForwardVecForTarget(moveInput, animationSpeed, ref turnAmount, ref forwardAmount);

                // Movement flags for a predicted character come from the animation speed, so the
                // same Walking, Running and Idle events can fire on remote copies.
                SetMovementTypeBasedOnSpeed(animationSpeed);

                Rotate();

                // Does nothing unless this copy is the server and the player agent option is on.
                UpdateNavAgentDetails(characterTransform.position, Velocity);
            }
        }

        private float GetAnimationSpeed(float currentSpeed, XTargetRecord targetInfo)
        {
            // When the option is on, catching up faster than the target is shown at the target's
            // speed, and catching up towards a stopped target is shown as walking. Example: target
            // 2.4 and catch-up 2.88 give 2.4.
            float animationSpeed = currentSpeed;

            if (useTargetSpeedForAnimation)
            {
                if (target.Speed > MIN_STOPPED_SPEED)
                {
                    if (currentSpeed > target.Speed)
                    {
                        animationSpeed = target.Speed;
                    }
                }
                else if (currentSpeed > MIN_STOPPED_SPEED)
                {
                    animationSpeed = walkMoveSpeed;
                }
            }

            return animationSpeed;
        }

        private void NormalMovement(float currentSpeed, float updateTime)
        {
            // Below the stopped threshold, velocity is zeroed and the controller is not moved, so
            // no gravity step is applied either.
            if (currentSpeed > MIN_STOPPED_SPEED)
            {
                velocity = target.Forward * currentSpeed;
                MoveCharacterControllerForTimestep(target.Forward, currentSpeed, verticalSpeed, updateTime);
            }
            else
            {
                velocity = Vector3.zero;
            }
        }

        private void MoveToTarget(Vector3 toTarget, float currentSpeed, float updateTime)
        {
            // Normalizing here only affects velocity; MoveCharacterControllerForTimestep flattens
            // and normalizes again, so the length of toTarget never changes the step.
            toTarget.Normalize();

            velocity = toTarget * currentSpeed;
            MoveCharacterControllerForTimestep(toTarget, currentSpeed, verticalSpeed, updateTime);
        }

        private void MoveToTargetThenUseNewDirection(Vector3 toTarget, ref float currentSpeed, float distanceThisFrame, float distanceToTarget, float updateTime)
        {
            // Moves exactly onto the target point in one call, then marks the target completed.
            characterController.Move(toTarget);

            target.IsCompleted = true;

            // A chained second leg replaces the target and the first leg is archived. The rest of
            // this frame is not moved, and currentSpeed keeps the catch-up speed.
            if (target.NextTarget != null)  //Dash then use new target.
            {
                if (debug)
                {
                    Debug.Log("moving to NextTarget " + gameObject.name);
                }

                XTargetRecord newDir = target.NextTarget;
                target.NextTarget = null;
                AddOldTargetData(target);
                target = newDir;
            }
            else
            {
                if (debug)
                {
                    Debug.Log("target.IsCompleted " + gameObject.name);
                }

                // Without a chained leg, the rest of the step continues along the target's forward
                // at the target's speed; currentSpeed goes back to the caller by ref, so the
                // caller animates at this speed.
                currentSpeed = target.Speed;

                velocity = target.Forward * currentSpeed;

                if (distanceThisFrame != 0f)
                {
                    // The subtraction leaves updateTime * distanceToTarget / distanceThisFrame.
                    // Example: a step of 0.1, 0.04 left to the target and updateTime 0.02 give
                    // 0.02 - 0.02 * 0.6 = 0.008 seconds.
                    updateTime -= updateTime * ((distanceThisFrame - distanceToTarget) / distanceThisFrame);
                }

                MoveCharacterControllerForTimestep(target.Forward, currentSpeed, verticalSpeed, updateTime);
            }
        }

        private float GetCatchUpMovementSpeed()
        {
            // Uses the target's catch-up speed. If that is effectively stopped, it falls back to
            // the newest archived target's speed, never slower than walking. Example: catch-up 0
            // with a last archived speed of 4.4 gives 4.4; an empty archive gives 1.8.
            float currentSpeed = target.CatchUpSpeed;

            if (currentSpeed < MIN_STOPPED_SPEED)
            {
                XMovementRecord mostRecent = null;

                if (targetList.Count > 0)
                {
                    mostRecent = targetList[targetList.Count - 1];
                }

                if (mostRecent != null)
                {
                    currentSpeed = Mathf.Max(mostRecent.Speed, walkMoveSpeed);
                }
                else
                {
                    currentSpeed = walkMoveSpeed;
                }
            }

            return currentSpeed;
        }

        protected Vector3 GetTurnAndForwardVecForTarget(Vector3 targetForwardVec, float currentSpeed, ref float turnAmount, ref float forwardAmount)
        {
            // Speed is first snapped to a gait speed, so forwardAmount takes only a few discrete
            // levels.
            currentSpeed = GetClampedSpeedForAnim(currentSpeed);

            Vector3 localCopy = targetForwardVec;

            // Vectors longer than one are normalized and shorter ones are kept, so a partial input
            // gives a proportionally smaller forward amount.
            if (localCopy.magnitude > 1f)
            {
                localCopy.Normalize();
            }

            // convert the world relative moveInput vector into a local-relative
            // turn amount and forward amount required to head in the desired
            // direction.
            localCopy = characterTransform.InverseTransformDirection(localCopy);

            // Signed angle in radians between the character's facing and the direction, positive
            // to the right; local (1,0,0) gives about 1.57, and straight ahead gives 0.
            turnAmount = Mathf.Atan2(localCopy.x, localCopy.z);

            // Forward component scaled by the gait speed: straight ahead at 2.5 snaps to 2.4 and
            // gives 2.4, sideways gives 0, and behind gives a negative value.
            forwardAmount = localCopy.z * currentSpeed;

            return localCopy;
        }

        protected float GetClampedSpeedForAnim(float currentSpeed)
        {
            // Thresholds are the midpoints between neighbouring gaits. With the defaults, above
            // 3.4 becomes 4.4, above 2.1 becomes 2.4, above 0.01 becomes 1.8, and between -0.01
            // and 0.01 becomes 0. Speeds at or below -0.01 are returned unchanged.
            float animationSpeed = currentSpeed;

            if (currentSpeed > runMoveSpeed - ((runMoveSpeed - fastWalkMoveSpeed) * 0.5f))
            {
                animationSpeed = runMoveSpeed;
            }
            else if (currentSpeed > fastWalkMoveSpeed - ((fastWalkMoveSpeed - walkMoveSpeed) * 0.5f))
            {
                animationSpeed = fastWalkMoveSpeed;
            }
            else if (currentSpeed > MIN_STOPPED_SPEED)
            {
                animationSpeed = walkMoveSpeed;
            }
            else if (currentSpeed > -MIN_STOPPED_SPEED)
            {
                animationSpeed = 0f;
            }

            return animationSpeed;
        }

        protected Vector3 GetMoveVecForForward(Vector3 targetForwardVec)
        {
            // Performs the same capping and local-space conversion as
            // GetTurnAndForwardVecForTarget, returning only the local vector.
            Vector3 localCopy = targetForwardVec;

            if (localCopy.magnitude > 1f)
            {
                localCopy.Normalize();
            }

            // convert the world relative moveInput vector into a local-relative
            // turn amount and forward amount required to head in the desired
            // direction.
            localCopy = characterTransform.InverseTransformDirection(localCopy);

            return localCopy;
        }

        protected void GetTurnForTargetfromLocalSpace(Vector3 targetForwardVec, float currentSpeed, ref float turnAmount, ref float forwardAmount)
        {
            // Produces the same turn and forward values as GetTurnAndForwardVecForTarget, built
            // from the helpers below.
            currentSpeed = GetClampedSpeedForAnim(currentSpeed);

            Vector3 localCopy = GetMoveVecForForward(targetForwardVec);

            turnAmount = GetTurnFromMoveVecFromLocalSpace(localCopy);

            forwardAmount = GetForwardFromMoveVecFromLocalSpace(localCopy, currentSpeed);
        }

        protected float GetTurnFromMoveVecFromLocalSpace(Vector3 moveDirection)
        {
            // the moveDirection vector needs to be in the local space of this character.

            // convert the move to a turn amount using atan2
            return Mathf.Atan2(moveDirection.x, moveDirection.z);
        }

        protected float GetForwardFromMoveVecFromLocalSpace(Vector3 moveDirection, float currentSpeed)
        {
            return moveDirection.z * currentSpeed;
        }

        protected void AddOldTargetData(XTargetRecord oldData)
        {
            // Cutoff on the net clock; records stamped more than 5 seconds before now are dropped.
            double foundResultsThreshold = GetNetTime() - maxMoveDataTime;

            for (int i = 0; i < targetList.Count; i++)
            {
                XTargetRecord data = targetList[i];
                if (data.TimeStamp < foundResultsThreshold)
                {
                    targetList.Remove(data);
                    // Removing an entry shifts the later ones down by one, so the index steps back
                    // to check the element that moved into this slot.
                    i--;
                    continue;
                }
            }

            // The new record goes last, which is the slot GetCatchUpMovementSpeed reads.
            targetList.Add(oldData);
        }

        #endregion

        #region Player Movement
        internal void UpdateLocalPlayerWithAuthority()
        {
            // Turn the input into actions on the player.
            UpdateResults(movementInput.Inputs);

            // After moving, the server-side agent, if one is used, is told the new position and
            // velocity.
            UpdateNavAgentDetails(characterTransform.position, Velocity);
        }

        public void UpdateInput()
        {
            // Flags are updated in the order sprint, fast walk, walk, then idle, so the idle check
            // sees all three new values.
            if (movementInput != null)
            {
                NetworkMovement.Inputs input = movementInput.GetInputs(this);

                UpdateSprinting(input.sprint);
                UpdateFastWalk(input.fastWalk);
                UpdateWalking(input.walk);
                UpdateIdling();
            }
        }
        private int GetTurnStateAsInt()
        {
            return (int)TurnState;
        }

        public void UpdateTurn(int turnState)
        {
            TurnState = (NetworkPlayer.AnimTurnState)turnState;
        }
        public Quaternion Rotate()
        {
            // There is no rotation for a negligible turn or while movement is blocked; the current
            // rotation is still returned so callers can store it.
            if (Mathf.Abs(turnAmount) < TINY_COMPARE_VAL || !CanMove())
            {
                return characterTransform.rotation;
            }

            // Lerp clamps forwardAmount to the range 0 to 1, so a forward amount of one or more
            // uses the moving speed and zero or below uses the stationary speed. turnAmount is in
            // radians and the speeds in degrees per second: 0.5 * 720 * 0.02 rotates 7.2 degrees.
            float turnSpeed = Mathf.Lerp(stationaryTurnSpeed, movingTurnSpeed, forwardAmount);

            characterTransform.Rotate(0, turnAmount * turnSpeed * GetUpdateTime(), 0);

            return characterTransform.rotation;
        }
        public void UpdateMoveInputActive(bool moveInputActive)
        {
            isMoveInputActive = moveInputActive;
        }
        public void SetStartPosition(Vector3 position)
        {
            results.position = position;
        }
        public void SetStartRotation(Quaternion rotation)
        {
            results.rotation = rotation;
        }

        public void PrepareForRespawn()
        {
            // Blocks movement ahead of Respawn; only FinishRespawn clears the flag again.
            isRespawning = true;
        }

        public void Respawn(Vector3 newPosition, Quaternion newRotation)
        {
            if (debug)
            {
                DebugLog.NetLog(this, string.Format("Respawn - Pos: {0}, Rot: {1}", newPosition, newRotation));
            }

            // Movement stays blocked until FinishRespawn one second later. Clearing target stops
            // prediction, and clearing lastSendData makes the next owner update send at once.
            isRespawning = true;

            characterTransform.position = newPosition;
            characterTransform.rotation = newRotation;
            target = null;
            lastSendData = null;

            SetStartPosition(characterTransform.position);
            SetStartRotation(characterTransform.rotation);

            if (isLocalPlayer)
            {
                // Only the local player resets its camera and takes its heading from the new
                // rotation.
                XPlayerCamera cameraController = Utility.GetComponentForType<XPlayerCamera>(gameObject);

                if (cameraController != null)
                {
                    cameraController.Reset();
                }

                targetDirection = characterTransform.forward;
            }

            StartCoroutine(FinishRepsawnAfterDelay(1f));
        }

        private IEnumerator FinishRepsawnAfterDelay(float waitTime)
        {
            if (debug)
            {
                DebugLog.NetLog(this, string.Format("FinishRepsawnAfterDelay - Wait Time: {0}", waitTime));
            }

            yield return new WaitForSeconds(waitTime);

            FinishRespawn();
        }

        private void FinishRespawn()
        {
            isRespawning = false;
        }

        public bool Walk(bool inBool)
        {
            // Returns its input, so UpdateResults can set and store a flag in one expression;
            // FastWalk and Sprint do the same.
            UpdateWalking(inBool);
            return inBool;
        }
        public bool FastWalk(bool inBool)
        {
            UpdateFastWalk(inBool);

            return inBool;
        }
        public Vector3 Move(NetworkMovement.Inputs inputs, NetworkMovement.Results current)
        {
            // A respawning or blocked character only gets respawn gravity and keeps its position;
            // the ground check and movement are skipped.
            if (UpdateUncontrolledMovement())
            {
                return characterTransform.position;
            }

            UpdateGroundCheck();

            Vector3 moveDirection = Vector3.zero;

            // current holds the flags UpdateResults has just set, so speed matches this update's
            // input; with no flag set the speed is 0 and only vertical motion happens.
            float currentSpeed = GetCurrentMoveSpeed(current.walking, current.fastWalking, current.sprinting);

            if (camRotObj != null)
            {
                UpdateCameraObjectRotationForInput(inputs, ref moveDirection);
            }

            // With no input, moveDirection takes the last targetDirection, so the character keeps
            // its heading instead of turning towards zero.
            RefreshTargetDirection(ref moveDirection);

            GetTurnAndForwardVecForTarget(moveDirection, currentSpeed, ref turnAmount, ref forwardAmount);

            MoveCharacterControllerForTimestep(moveDirection, currentSpeed, verticalSpeed, GetUpdateTime());

            return characterTransform.position;
        }

        private bool UpdateUncontrolledMovement()
        {
            // While respawning, the controller is pushed down by gravity's magnitude times the
            // timestep, about 9.81 * 0.02 = 0.2 units per update, and true is returned. Any other
            // movement block also returns true, without moving.
            if (isRespawning)
            {
                if (characterController != null && characterController.enabled)
                {
                    Vector3 veryslowGrav = new Vector3(0f, -(Physics.gravity.magnitude * GetUpdateTime()), 0f);
                    characterController.Move(veryslowGrav);
                }

                return true;
            }

            if (!CanMove())
            {
                return true;
            }

            return false;
        }

        protected void MoveCharacterControllerForTimestep(Vector3 moveDirection, float speed, float verticalSpeed, float timeStep)
        {
            // A zero or negative step does nothing, so a skipped or reversed clock never moves the
            // controller.
            if (timeStep <= 0f)
            {
                if (debugTimeStep)
                {
                    Debug.Log(string.Format("timeStep = {0}", timeStep));
                }

                return;
            }

            // The horizontal direction is flattened and normalized before scaling, so only the
            // speed sets the horizontal distance; y is then replaced by verticalSpeed. Example:
            // direction (3,0,4), speed 2.4 and step 0.02 give about (0.029, -0.196, 0.038).
            moveDirection.y = 0f;
            moveDirection.Normalize();
            moveDirection *= speed;
            moveDirection.y = verticalSpeed;

            Vector3 moveVec = moveDirection * timeStep;

            if (characterController != null && characterController.enabled)
            {
                // On a downward slope, an extra 0.04 units down per move is added to the gravity
                // step.
                if (grounded && onDownwardSlope)
                {
                    moveVec.y -= 0.04f;
                }

                if (debugTimeStep)
                {
                    Debug.Log(string.Format("MoveCharacterControllerForTimestep moveVec = {0}, verticalSpeed = {1}, timeStep = {2}", moveVec.ToString(), verticalSpeed, timeStep));
                }

                characterController.Move(moveVec);
            }
        }

        private void UpdateCameraObjectRotationForInput(NetworkMovement.Inputs inputs, ref Vector3 moveDirection)
        {
            // Only yaw is used, so camera pitch never tilts the input.
            Quaternion rot = Quaternion.Euler(0f, inputs.camYaw, 0f);

            camRotObj.transform.rotation = rot;

            // inputs.forward and inputs.sides weight the camera's forward and right. With both at
            // 1 the vector is about 1.41 long, which GetTurnAndForwardVecForTarget normalizes.
            moveDirection = (inputs.forward * camRotObj.transform.forward) + (inputs.sides * camRotObj.transform.right);
        }

        private void RefreshTargetDirection(ref Vector3 moveDirection)
        {
            if (moveDirection.sqrMagnitude > 0.0f)
            {
                targetDirection = moveDirection.normalized;
            }
            else
            {
                moveDirection = targetDirection;
            }
        }

        public bool Sprint(bool inBool)
        {
            UpdateSprinting(inBool);

            return inBool;
        }

        protected void UpdateResults(NetworkMovement.Inputs inputs)
        {
            // Flags are set before Move so that Move reads this update's gait; Rotate runs after
            // Move so that it uses the turn amount Move just computed.
            results.walking = Walk(inputs.walk);
            results.sprinting = Sprint(inputs.sprint);
            results.fastWalking = FastWalk(inputs.fastWalk);

            results.position = Move(inputs, results);
            results.rotation = Rotate();

            results.turnState = GetTurnStateAsInt();

            // Filled from the virtual MoveInputActive, not from isMoveInputActive.
            results.moveInputActive = MoveInputActive();

            UpdateIdling();
        }

        protected void UpdateResults(UnityEngine.AI.NavMeshAgent inAgent)
        {
            // An authoritative non-player derives its gait flags from the agent's desired speed
            // instead of from input.
            float currentSpeed = GetSpeedForAgent(inAgent);

            // Speed bands with the defaults: walking above 0.01 and below 2.39, fast walking from
            // 2.39 up to below 4.39, and sprinting above 4.39. Example: a desired speed of 3.0
            // sets fast walking only.
            results.walking = Walk(currentSpeed > MIN_STOPPED_SPEED && currentSpeed < (fastWalkMoveSpeed - MIN_STOPPED_SPEED));   //Moving slowish.
            results.sprinting = Sprint((currentSpeed > runMoveSpeed - MIN_STOPPED_SPEED));                                         //Moving fastest
            results.fastWalking = FastWalk(currentSpeed >= fastWalkMoveSpeed - MIN_STOPPED_SPEED && currentSpeed < (runMoveSpeed - MIN_STOPPED_SPEED));

            // Move with an agent does not move the controller; it only updates the facing values
            // and returns the current position.
            results.position = Move(inAgent);
            results.rotation = Rotate();

            results.turnState = GetTurnStateAsInt();

            results.moveInputActive = MoveInputActive();

            UpdateIdling();
        }

        public Vector3 Move(UnityEngine.AI.NavMeshAgent inAgent)
        {
            // Same early exit as the input version of Move.
            if (UpdateUncontrolledMovement())
            {
                return characterTransform.position;
            }

            // While the agent is still computing a path, nothing changes in this update.
            if (inAgent.pathPending)
            {
                return characterTransform.position;
            }

            // The direction is the character's own forward, so while the agent moves the turn
            // amount stays zero. Below stopped speed, the previous targetDirection is used, and
            // the character turns towards it.
            Vector3 moveDirection = GetDirectionForAgent(inAgent);

            float currentSpeed = GetSpeedForAgent(inAgent);

            if (currentSpeed < MIN_STOPPED_SPEED)
            {
                moveDirection = Vector3.zero;
            }

            RefreshTargetDirection(ref moveDirection);

            GetTurnAndForwardVecForTarget(moveDirection, currentSpeed, ref turnAmount, ref forwardAmount);

            return characterTransform.position;
        }

        private Vector3 GetDirectionForAgent(UnityEngine.AI.NavMeshAgent inAgent)
        {
            Vector3 currentDirection = characterTransform.forward;

            // Normalizes only when the squared length is not exactly one.
            if (currentDirection.sqrMagnitude != 1f)
            {
                currentDirection.Normalize();
            }

            return currentDirection;
        }

        private float GetSpeedForAgent(UnityEngine.AI.NavMeshAgent inAgent)
        {
            // Uses desired rather than actual velocity, so the speed reflects where the agent
            // wants to go in this update.
            return inAgent.desiredVelocity.magnitude;
        }

        public virtual bool MoveInputActive()
        {
            // The base version reports no active input; subclasses can override it, and
            // UpdateResults stores this value.
            return false;
        }

        #endregion

        #region Movement Processing
        private float GetCurrentMoveSpeed(bool walking, bool fastWalking, bool sprinting)
        {
            float currentMoveSpeed = 0f;

            // Priority is walking, then sprinting, then fast walking, so walking wins when several
            // flags are set. Example: an airborne sprint gives 4.4 * 0.5 = 2.2, and no flag gives
            // 0.
            if (walking)
            {
                currentMoveSpeed = walkMoveSpeed;
            }
            else if (sprinting)
            {
                currentMoveSpeed = runMoveSpeed;
            }
            else if (fastWalking)
            {
                currentMoveSpeed = fastWalkMoveSpeed;
            }

            if (!grounded)
            {
                currentMoveSpeed *= airSpeed;
            }

            return currentMoveSpeed;
        }
        public void FaceDirection(Vector3 newForward, bool turnImmediately = true)
        {
            newForward.y = 0f;

            // Only the horizontal part counts; a vector that is nearly vertical or zero is
            // ignored.
            if (newForward.sqrMagnitude < TINY_COMPARE_VAL)
            {
                return;
            }

            newForward = newForward.normalized;

            // A stopped predicted target also takes the new facing, so PredictiveMovement does not
            // turn the character back to the old one.
            if (target != null && target.Speed < MIN_STOPPED_SPEED)
            {
                target.Forward = newForward;
            }

            TargetDirection = newForward;

            // Otherwise the new direction only takes effect through targetDirection and, for a
            // stopped target, the target's forward.
            if (turnImmediately)
            {
                transform.forward = newForward;
            }
        }

        private void UpdateVelocity()
        {
            // Finite difference over the cached timestep, which UpdateMovement keeps above 0.0001
            // seconds.
            velocity = (characterTransform.position - prevPosition) / GetUpdateTime();

            prevPosition = characterTransform.position;
        }

        public bool CanMove()
        {
            return canMove;
        }

        public bool CalculateCanMove()
        {
            // Movement is blocked while respawning, while frozen, while a player is dead, or when
            // abilities.Move() returns true; characters without an XPlayer skip the alive check.
            if (IsRespawning)
            {
                return false;
            }

            if (IsFrozen)
            {
                return false;
            }

            if (thePlayer != null && !thePlayer.IsAlive)
            {
                return false;
            }

            if (abilities != null && abilities.Move())
            {
                return false;
            }

            return true;
        }

        private void UpdateGroundCheck()
        {
            RaycastHit hitInfo;

            // The ray starts 0.1 above the feet and is 0.15 long, so ground up to 0.05 below the
            // feet counts as grounded.
            if (Physics.Raycast(characterTransform.position + (Vector3.up * 0.1f), Vector3.down, out hitInfo, m_GroundCheckDistance))
            {
                if (!grounded && debug)
                {
                    DebugLog.NetLog(this, "Landed");
                }

                grounded = true;

                // A positive difference means the ground is lower than at the last hit, and a drop
                // of more than 0.01 units marks a downward slope. Example: a previous height of
                // 2.00 and a new one of 1.98 give 0.02.
                float diffGround = prevGroundPoint - hitInfo.point.y;

                if (diffGround > MIN_STOPPED_SPEED)
                {
                    onDownwardSlope = true;
                }
                else
                {
                    onDownwardSlope = false;
                }

                prevGroundPoint = hitInfo.point.y;
            }
            else
            {
                if (grounded && debug)
                {
                    DebugLog.NetLog(this, "Airborne");
                }

                // In the air both flags clear, but prevGroundPoint keeps its old height.
                grounded = false;
                onDownwardSlope = false;
            }
        }

        public void UpdateWalking(bool walk)
        {
            // Only the rising edge fires the Walking event; the falling edge only logs.
            prevIsWalking = isWalking;
            isWalking = walk;

            if (isWalking && !prevIsWalking)
            {
                if (debugMovementStates)
                {
                    DebugLog.NetLog(this, "Started Walking");
                }

                FireMovementEvent(EventID.Walking);
            }
            else if (!isWalking && prevIsWalking)
            {
                if (debugMovementStates)
                {
                    DebugLog.NetLog(this, "Stopped Walking");
                }
            }
        }

        private void FireMovementEvent(object arg)
        {
            // The argument is cast back to EventID, so only EventID values may be passed.
            EventID eventID = (EventID)arg;
            EnvironmentEvent pickupEvent = Singleton<EnvironmentEventManager>.Instance.GetEnvironmentEventForEventID(eventID);

            if (pickupEvent != null)
            {
                // Any non-idle event clears prevIsIdling, so the next idle transition fires Idle
                // again. This happens before the CanMove check, so even a suppressed event re-arms
                // Idle.
                if (eventID != EventID.Idle)
                {
                    prevIsIdling = false;

                    if (!CanMove())
                    {
                        return;
                    }
                }

                if (debugMovementStates)
                {
                    Debug.LogFormat("Fire Event: {0}", pickupEvent.EventType.ToString());
                }

                // Events go only to characters with an XPlayer; others track the flags without
                // firing anything.
                if (thePlayer != null)
                {
                    EventHandler.ExecuteEvent(eventID.ToString(), thePlayer, pickupEvent);
                }
            }
        }

        public void UpdateFastWalk(bool fastWalk)
        {
            prevIsFastWalking = isFastWalking;
            isFastWalking = fastWalk;

            if (isFastWalking && !prevIsFastWalking)
            {
                if (debugMovementStates)
                {
                    DebugLog.NetLog(this, "Started Fast Walking");
                }

                FireMovementEvent(EventID.FastWalking);
            }
            else if (!isFastWalking && prevIsFastWalking)
            {
                if (debugMovementStates)
                {
                    DebugLog.NetLog(this, "Stopped Fast Walking");
                }
            }
        }

        public void UpdateSprinting(bool sprinting)
        {
            prevIsSprinting = isSprinting;
            isSprinting = sprinting;

            // The rising and falling edges start and stop the run timer.
            if (isSprinting && !prevIsSprinting)
            {
                StartRunning();
            }
            else if (!isSprinting && prevIsSprinting)
            {
                StopRunning();
            }
        }

        private void StartRunning()
        {
            runStartedTime = Time.time;

            if (debugMovementStates)
            {
                DebugLog.NetLog(this, string.Format("Started Running - Time: {0}", runStartedTime));
            }

            FireMovementEvent(EventID.Running);
        }

        private void StopRunning()
        {
            // Stopping while already standing still resets the timer without logging a duration.
            if (characterController != null && !IsMoving)
            {
                runStartedTime = 0.0f;
                return;
            }

            float endTime = Time.time;
            float delta = endTime - runStartedTime;

            if (debugMovementStates)
            {
                DebugLog.NetLog(this, string.Format("Stopped Running - Time: {0}, Total Run Time: {1}", endTime, delta));
            }

            runStartedTime = 0.0f;
        }

        protected void UpdateIdling()
        {
            // Fires once when the character enters idle; prevIsIdling stays set until a non-idle
            // movement event or ResetMovementParams clears it.
            if (!prevIsIdling && IsIdling)
            {
                FireMovementEvent(EventID.Idle);
                prevIsIdling = true;

                if (debugMovementStates)
                {
                    Debug.Log(characterTransform.name + " now idle");
                }
            }
        }

        internal void ResetMovementParams()
        {
            // Clears the current and previous flags without firing any stop events; because
            // prevIsIdling is false, the next UpdateIdling fires Idle again.
            isWalking = false;
            isFastWalking = false;
            isSprinting = false;

            prevIsIdling = false;
            prevIsWalking = false;
            prevIsFastWalking = false;
            prevIsSprinting = false;
        }
        #endregion

        #region Frozen Code
        /// <summary>
        /// The server sets the flag locally and tells all clients through an RPC. Other callers only
        /// set the flag locally.
        /// </summary>
        private void OnFreeze()
        {
            if (isServer)
            {
                SetFrozen(true);
                RpcSetFrozen(true);
            }
            else
            {
                SetFrozen(true);
            }
        }

        private void OnUnFreeze()
        {
            if (isServer)
            {
                SetFrozen(false);
                RpcSetFrozen(false);
            }
            else
            {
                SetFrozen(false);
            }
        }

        [ClientRpc]
        private void RpcSetFrozen(bool bFrozen)
        {
            // Runs on every client; a host also receives it and sets the same value again.
            SetFrozen(bFrozen);
        }

        private void SetFrozen(bool bFrozen)
        {
            // Only records the flag; it takes effect at the next CalculateCanMove in
            // UpdateMovement.
            isFrozen = bFrozen;

            if (debug)
            {
                DebugLog.Log(this, string.Format("Set Frozen: {0}", isFrozen));
            }
        }
        #endregion

        #region Data processing
        internal void SetPostMovementData(XMovementRecord newData)
        {
            // Copies without authority pass the record to prediction. The authoritative copy
            // ignores records unless they are flagged as a server correction, which snaps position
            // and facing directly.
            if (!hasAuthority)
            {
                ProcessRemotePositionUpdate(newData);

                if (debugMessages && target != null)
                {
                    DebugLog.Log(this, string.Format("SetPostMovementData targetDirection:{0} , speed: {1}, player.position{2}, catchUp:{3}", newData.Forward, newData.Speed, newData.Position, target.CatchUpSpeed));
                }
            }
            else if (newData.ServerCorrection)
            {
                if (debugMessages)
                {
                    DebugLog.Log(this, string.Format("SetPostMovementData ServerCorrection targetDirection:{0} , speed: {1}, player.position{2}", newData.Forward, newData.Speed, newData.Position));
                }
                characterTransform.position = newData.Position;
                characterTransform.forward = newData.Forward;
            }

        }
        #endregion

        #region Remote Movement Predictive Movement
        private void ProcessRemotePositionUpdate(XMovementRecord newData)
        {
            Vector3 currentPos = characterTransform.position;

            Vector3 positionDiff = newData.Position - currentPos;

            double currentTime = GetNetTime();
            // Age of the record on the net clock, clamped to zero for records stamped in the
            // future.
            float timeDif = GetTimeDifferenceForTimestamp(currentTime, newData.TimeStamp);

            bool positionSnapped = false;

            if (positionDiff.magnitude > snapDistance)      //If we are too far from our message position just teleport to save jitter.
            {
                if (debug)
                {
                    Debug.LogFormat("Teleporting Due to Position Diff {0}", positionDiff.magnitude);
                }

                positionSnapped = true;
            }

            float forwardGuessTime = GetForwardGuessTimeForDifference(newData.Speed, positionDiff, newData, timeDif);

            Vector3 moveForward = newData.Forward;

            // distMoved covers both the record's age and the look-ahead time. Example: speed 2.4,
            // age 0.1 and look-ahead 0.5 give 1.44 units past the sent position.
            float distMoved = (forwardGuessTime + timeDif) * newData.Speed;
            Vector3 estPosition = newData.Position + (moveForward * distMoved);

            if (NewTargetNeeded(currentTime + forwardGuessTime, target, newData, estPosition) || positionSnapped)     //Any change in speed / forward direction creates a new target
            {
                SetUpNewTarget(newData, positionSnapped, estPosition, forwardGuessTime, distMoved, currentTime);
            }

            if (debug && debugMessages)
            {
                Debug.Log("new SetPostMovementData : " + gameObject.name);
            }
        }

        private void SetUpNewTarget(XMovementRecord newData, bool positionSnapped, Vector3 estPosition, float forwardGuessTime, float distMoved, double currentTime)
        {
            // Without a snap, a straight-line target from the current position is tried first. It
            // is accepted at once when the character is within 0.2 units of the sent position or
            // raycasts are off; otherwise wall checks decide.
            Vector3 startPosition = transform.position;

            XTargetRecord foundTarget = null;

            if (!positionSnapped)
            {
                XTargetRecord basicTarget = SetUpBasicTarget(forwardGuessTime, distMoved, transform.position, newData.Position, estPosition, newData.Forward, newData.Speed, currentTime);

                if ((startPosition - newData.Position).sqrMagnitude < POSITION_COMPARE_VAL || !allowRaycast)
                {
                    foundTarget = basicTarget;
                }

                if (foundTarget == null)
                {
                    foundTarget = CheckTargetByRaycast(basicTarget, newData, estPosition, forwardGuessTime, distMoved, currentTime);
                }
            }

            // A snap or a blocked path teleports the character to the sent position and builds the
            // target from there, so a target always results.
            if (foundTarget == null)
            {
                if (debug && !positionSnapped)
                {
                    Debug.Log("Teleporting Due to no path!");
                }

                characterTransform.position = newData.Position;

                foundTarget = SetUpBasicTarget(forwardGuessTime, distMoved, newData.Position, newData.Position, estPosition, newData.Forward, newData.Speed, currentTime);
            }

            if (foundTarget != null)
            {
                // The replaced target is archived, where GetCatchUpMovementSpeed can read it.
                if (target != null)
                {
                    AddOldTargetData(target);
                }

                target = foundTarget;
            }
        }

        private XTargetRecord CheckTargetByRaycast(XTargetRecord targetCandidate, XMovementRecord newData, Vector3 estPosition, float forwardGuessTime, float distMoved, double currentTime)
        {
            XTargetRecord posTarget = null;
            // Rays start 0.1 above the start point and hit only the Wall and Prop layers. A clear
            // direct ray accepts the candidate. If that ray is blocked but the path to the sent
            // position is clear, the candidate is kept when the stretch beyond the sent position
            // is blocked, and is otherwise split into two chained legs through the sent position.
            // If the path to the sent position is blocked too, null is returned and the caller
            // teleports.
            Vector3 raycastStart = targetCandidate.StartPosition + (Vector3.up * 0.1f);

            // Built once and shared by every instance through the static field.
            if (movementMask == 0)
            {
                movementMask = LayerMask.GetMask("Wall", "Prop");
            }

            if (!Physics.Raycast(raycastStart, targetCandidate.TargetDirection, targetCandidate.DistanceToEstimate, movementMask))
            {
                posTarget = targetCandidate;
            }
            else
            {
                if (!Physics.Raycast(raycastStart, targetCandidate.Position - targetCandidate.StartPosition, (targetCandidate.Position - targetCandidate.StartPosition).magnitude, movementMask))
                {
                    if (Physics.Raycast(targetCandidate.Position + (Vector3.up * 0.1f), targetCandidate.TargetPosition - targetCandidate.Position, (targetCandidate.TargetPosition - targetCandidate.Position).magnitude, movementMask))
                    {
                        posTarget = targetCandidate;
                    }
                    else
                    {
                        if (debug)
                        {
                            Debug.LogWarning("Setting 2 Part Path ");
                        }

                        // Both legs use the same catch-up distance. The first ends at the sent
                        // position and the second runs from there to the estimate, and
                        // MoveToTargetThenUseNewDirection switches to the second when the first is
                        // reached.
                        XTargetRecord firstTarget = SetUpBasicTarget(forwardGuessTime, distMoved + (targetCandidate.DistanceToEstimate), transform.position, newData.Position, newData.Position, newData.Forward, newData.Speed, currentTime);
                        XTargetRecord secondTarget = SetUpBasicTarget(forwardGuessTime, distMoved + (targetCandidate.DistanceToEstimate), newData.Position, newData.Position, estPosition, newData.Forward, newData.Speed, currentTime);

                        firstTarget.NextTarget = secondTarget;

                        posTarget = firstTarget;
                    }
                }
            }

            return posTarget;
        }

        private XTargetRecord SetUpBasicTarget(float forwardGuessTime, float distMoved, Vector3 startPosition, Vector3 confirmedPosition, Vector3 estPosition, Vector3 newForward, float inSpeed, double currentTime)
        {
            // The catch-up speed covers distMoved in forwardGuessTime seconds; with no look-ahead,
            // the sent speed is used. Example: 1.44 units over 0.5 seconds gives 2.88.
            float catchUpSpeed = inSpeed;

            if (forwardGuessTime > 0f)
            {
                catchUpSpeed = (distMoved / forwardGuessTime);
            }

            // The target's time is the current net time plus the look-ahead.
            XTargetRecord foundTarget = new XTargetRecord(startPosition, estPosition, currentTime + forwardGuessTime, confirmedPosition, newForward, inSpeed, catchUpSpeed);

            return foundTarget;
        }

        private bool NewTargetNeeded(double estimationTime, XMovementRecord oldTarget, XMovementRecord newData, Vector3 newEstPos)
        {
            // The old target is extrapolated to the same moment as the new estimate so the two
            // positions can be compared; without a target the current position is used, and that
            // case returns true anyway.
            Vector3 oldPos = characterTransform.position;

            if (oldTarget != null)
            {
                float oldTimeDif = (float)(estimationTime - oldTarget.TimeStamp);
                oldPos = oldTarget.Position + (oldTarget.Forward * oldTarget.Speed * oldTimeDif);
            }

            // A new target is needed when there is none, when the estimates differ by more than
            // 0.1 units (squared 0.01), when the facing turns by more than 5 degrees, or when the
            // speed changes at all.
            if (oldTarget == null ||
               (newEstPos - oldPos).sqrMagnitude > MIN_STOPPED_SPEED ||     //This is the main snap check
                Mathf.Abs(Vector3.Angle(oldTarget.Forward, newData.Forward)) > 5 ||
                oldTarget.Speed != newData.Speed)
            {
                return true;
            }

            return false;
        }

        private float GetTimeBasedOnJoinAngle(XMovementRecord newRec, float timeDif)
        {
            // Stationary records get the standard 0.5 seconds.
            float timeBasedOnJoinAngle = STANDARD_PROJECTION_TIME;

            if (newRec.Speed < TINY_COMPARE_VAL)
            {
                return timeBasedOnJoinAngle;
            }
            // The record is extrapolated to now, and a second point one second further along forms
            // the line it travels on.
            Vector3 extrapolatedMessagePos = newRec.Position + (newRec.Forward * newRec.Speed * timeDif);

            Vector3 currentCharPos = transform.position;

            Vector3 extrapolatedMessagePos2 = extrapolatedMessagePos + (newRec.Forward * newRec.Speed);

            Vector3 distanceDiff = extrapolatedMessagePos - currentCharPos;
            float distanceAngleDif = Vector3.Angle(distanceDiff, newRec.Forward);

            // If the extrapolated point lies ahead of the character along the record's forward,
            // the standard time is returned; otherwise the character is already past it, and the
            // time grows by the offset found on that line.
            if (distanceAngleDif < 90f)
            {
                return timeBasedOnJoinAngle;
            }

            float lineOffset;

            // The offset returned by MathUtils.ClosestPointOnLine is clamped at zero and added to
            // 0.5.
            MathUtils.ClosestPointOnLine(extrapolatedMessagePos, extrapolatedMessagePos2, currentCharPos, false, out lineOffset);

            if (lineOffset < 0f)
            {
                lineOffset = 0f;
            }

            timeBasedOnJoinAngle = lineOffset + STANDARD_PROJECTION_TIME;

            if (debug)
            {
                DebugLog.Log(this, string.Format("forwardProjectionTime calculated as {0}", timeBasedOnJoinAngle));
            }

            return timeBasedOnJoinAngle;
        }

        private float GetForwardGuessTimeForDifference(float newTargetSpeed, Vector3 positionDiff, XMovementRecord newRec, float timeDif)
        {
            // The reference speed is the moving target's speed, otherwise the current velocity,
            // replaced by walking speed when it is near zero.
            float currentSpeed = velocity.magnitude;

            if (target != null && target.Speed > MIN_STOPPED_SPEED)
            {
                currentSpeed = target.Speed;
            }

            if (currentSpeed < TINY_COMPARE_VAL)
            {
                currentSpeed = walkMoveSpeed;
            }

            float forwardProjectionTime = 0f;

            if (newTargetSpeed < MIN_STOPPED_SPEED && currentSpeed > MIN_STOPPED_SPEED)
            {
                forwardProjectionTime = Mathf.Min(forwardProjectionTime, positionDiff.magnitude / currentSpeed);
            }

            // When no projection time has been found, the join-angle time is used.
            if (forwardProjectionTime < TINY_COMPARE_VAL)
            {
                forwardProjectionTime = GetTimeBasedOnJoinAngle(newRec, timeDif);
            }

            return forwardProjectionTime;
        }

        private float GetTimeDifferenceForTimestamp(double currentTime, double timeStamp)
        {
            // Clamped to zero when the timestamp is ahead of local time, so extrapolation never
            // runs backwards; ages over one second are kept but logged.
            float timeDif = (float)(currentTime - timeStamp);

            if (timeDif < 0f)
            {
                timeDif = 0f;

                if (debugMessages)
                {
                    Debug.Log(string.Format("timeDif negative timeDif:{0}  currentTime:{1}", timeDif, currentTime));
                }
            }
            else if (timeDif > 1f && debugMessages)
            {
                Debug.Log(string.Format("timeDif very high timeDif:{0}  currentTime:{1}", timeDif, currentTime));
            }

            return timeDif;
        }

        private void SetMovementTypeBasedOnSpeed(float speed)
        {
            // At most one of these locals is set, and they shadow the fields. With the defaults,
            // 4.4 and above sprints, 2.4 up to 4.4 fast walks, and magnitudes above 0.01 in either
            // direction walk. Example: 3.0 fast walks, -1.0 walks and 0 idles.
            bool isSprinting = false;
            bool isFastWalking = false;
            bool isWalking = false;

            if (speed >= runMoveSpeed)
            {
                isSprinting = true;
            }
            else if (speed >= fastWalkMoveSpeed)
            {
                isFastWalking = true;
            }
            else if (speed > MIN_STOPPED_SPEED)
            {
                isWalking = true;
            }
            else if (speed < -MIN_STOPPED_SPEED)
            {
                isWalking = true;
            }


            UpdateSprinting(isSprinting);
            UpdateFastWalk(isFastWalking);
            UpdateWalking(isWalking);
            UpdateIdling();
        }
        #endregion

        // Debug Ray to show targetDirection as gizmo to see what the network correction is producing.
        private void OnDrawGizmosSelected()
        {
            // Drawn from one unit above the character and two units long: white for a completed
            // target's forward, cyan for the target's direction, and magenta for the flattened
            // direction to the target point.
            XTargetRecord tempTarget = Target;

            if (tempTarget != null)
            {
                Vector3 pos = transform.position + Vector3.up;

                if (tempTarget.IsCompleted)
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(pos, pos + (tempTarget.Forward * 2));
                }
                else
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawLine(pos, pos + (tempTarget.TargetDirection * 2));

                    Vector3 posAdjustToTarget = tempTarget.TargetPosition - transform.position;
                    posAdjustToTarget.y = 0f;

                    if (posAdjustToTarget.sqrMagnitude > 0f)
                    {
                        posAdjustToTarget = posAdjustToTarget.normalized;
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawLine(pos, pos + (posAdjustToTarget * 2));
                    }
                }
            }
        }
        public static XCharacterMovement GetObjectForID(uint inNetID)
        {
            if (allMovementObjects.ContainsKey(inNetID))
            {
                return allMovementObjects[inNetID];
            }

            return null;
        }

        #region Object Registry Code

        protected void AddSelfToDictionary()
        {
            // Removing a stale entry with the same id first keeps Dictionary.Add from throwing on
            // a duplicate key.
            if (allMovementObjects.ContainsKey(netId.Value))
            {
                allMovementObjects.Remove(netId.Value);
            }

            allMovementObjects.Add(netId.Value, this);
        }

        protected void RemoveSelfFromDictionary()
        {
            if (allMovementObjects.ContainsKey(netId.Value))
            {
                allMovementObjects.Remove(netId.Value);
            }
        }
        #endregion

    }

}

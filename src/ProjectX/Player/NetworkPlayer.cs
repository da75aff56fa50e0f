/*
 * Drives a networked third-person character. It reads local controls into an Inputs struct, turns
 * them into CharacterController moves and yaw rotation, and applies positions, rotations and turn
 * states received for the character. Move and Rotate take a Results snapshot; when replaying, they
 * first reset the transform to that snapshot unless replay is off or root motion is active. Each
 * FixedUpdate measures velocity from the position change, feeds the Animator or AnimatorMonitor,
 * and may switch replay on or off based on that speed. Walk, fast walk and sprint flags fire
 * environment events when they turn on, and a freeze flag set by server events is mirrored to
 * clients by RPC.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using Opsive.ThirdPersonController;
using Rewired;
using ProjectX.EventSystem;
using SELDELOR.Utils;
using ProjectX.Abilities;
using ProjectX;

namespace ProjectX.Player {
    public class NetworkPlayer : NetworkMovement {
        /// <summary>
        /// The values travel as plain ints through Turn and UpdateTurn and are written to the
        /// Animator's Turn State integer, so the numbering is part of the synced state. UpdateTurn
        /// treats NONE = 0 as a finished turn.
        /// </summary>
        internal enum AnimTurnState {
            NONE = 0,
            LEFT_90 = 1,
            RIGHT_90 = 2,
            LEFT_180 = 3,
            RIGHT_180 = 4
        }

        /// <summary>
        /// Each flag turns on NetLog or Debug output for one area. The general debug flag covers
        /// respawn, landing, airborne and freeze messages.
        /// </summary>
        public bool debug = false;
        public bool debugInputs = false;
        public bool debugMovement = false;
        public bool debugTurning = false;
        public bool debugPositionData = false;

        [SerializeField, Tooltip("Transform for player to move.")]
        private Transform player;
        [SerializeField, Tooltip("Player's CharacterController component.")]
        private CharacterController characterController;
        [SerializeField, Tooltip("Player's ThirdPersonController Animator Monitor component.")]
        private AnimatorMonitor m_AnimatorMonitor;
        [SerializeField, Tooltip("Player's XPlayer component.")]
        private XPlayer thePlayer;
        [SerializeField, Tooltip("Player's Abilities component.")]
        private CharacterAbilities m_Abilities;
        [SerializeField, Tooltip("Player's XPlayerInput component.")]
        private XPlayerInput m_PlayerInput;

        [SerializeField, Tooltip("Mouse Sensitivity.")]
        private float mouseSens = 100;
        [SerializeField, Tooltip("Invert Mouse Toggle.")]
        private bool mouseInverted = false;

        [SerializeField, Tooltip("Enables Run To Stop Animation.")]
        private bool useStopRunAnim = false;

        /// <summary>
        /// UpdatePosition compares this with the distance between the received position and the
        /// current one. Above it the transform jumps; at or below it the character is eased there
        /// through the CharacterController.
        /// </summary>
        [SerializeField, Tooltip("Distance threshold to snap player to position if their network position is greater than this.")]
        private float snapDistance = 5f; // If we are more than this away from the position, we just snap to it.
        /// <summary>
        /// GetCurrentMoveSpeed picks one of these three multipliers from the walking, fast walking
        /// and sprinting flags of the Results. The result scales both the animator forward value
        /// and the distance moved per fixed step.
        /// </summary>
        [SerializeField, Tooltip("Speed multiplier when player is sprinting.")]
        private float runMoveSpeed = 2f;
        [SerializeField, Tooltip("Speed multiplier when player is walking fast.")]
        private float fastWalkMoveSpeed = 1.5f;
        [SerializeField, Tooltip("Speed multiplier when player is walking.")]
        private float walkMoveSpeed = 1f;
        /// <summary>
        /// The ray starts 0.1 above the transform origin, so the default 0.15 reaches 0.05 below
        /// the feet.
        /// </summary>
        [SerializeField, Tooltip("Distance to check beneath player's feet when checking for grounding.")]
        private float m_GroundCheckDistance = 0.15f;          // Determines how far the ground is from the root of the character.
        /// <summary>
        /// Factor applied to the move speed while not grounded. For example, a sprint of 2 × 0.5
        /// gives 1 in the air.
        /// </summary>
        [SerializeField, Tooltip("Speed player moves in the air.")]
        private float m_AirSpeed = 0.5f;
        /// <summary>
        /// A sprint must last at least this many seconds, measured from StartRunning to
        /// StopRunning, before RunToStop is called.
        /// </summary>
        [SerializeField, Tooltip("Player must be running for this time before the Run To Stop animation is triggered when they stop running.")]
        private float runStopAnimTime = 0.5f;

        /// <summary>
        /// Rotate lerps between the stationary and moving speeds by m_ForwardAmount. Mathf.Lerp
        /// clamps that amount to 0..1, so any forward amount of 1 or more uses the moving speed.
        /// </summary>
        [SerializeField, Tooltip("Speed to rotate player when they are turning whilst moving.")]
        private float m_MovingTurnSpeed = 360;
        [SerializeField, Tooltip("Speed to rotate player when they are turning whilst stationary.")]
        private float m_StationaryTurnSpeed = 180;

        /// <summary>
        /// Move and Rotate read this only while replaying. When it is false, the snapshot is
        /// recorded but the transform is not reset to it. UpdateClientReplay may overwrite it every
        /// fixed step.
        /// </summary>
        [SerializeField, Tooltip("Enables server reconciliation for client.")]
        private bool allowClientReplayFromServer = true;
        /// <summary>
        /// When this is on and the absolute m_TurnAmount, in radians, exceeds pivotTurnLimit (1.5
        /// is about 86 degrees), the speed used for the actual move drops to pivotTurnSpeed. The
        /// animator forward value is computed before this check and is not reduced.
        /// </summary>
        [SerializeField, Tooltip("Enables limit for movement when player is pivoting.")]
        private bool limitPivotMovement = false;
        [SerializeField, Tooltip("Movement will be limited when player is turning above this.")]
        private float pivotTurnLimit = 1.5f;
        [SerializeField, Tooltip("Speed multiplier when player is being limited whilst pivoting.")]
        private float pivotTurnSpeed = 0.01f;
        /// <summary>
        /// IsMoving compares the squared velocity with the square of this value, so 0.1 means 0.1
        /// units per second.
        /// </summary>
        [SerializeField, Tooltip("Threshold below which the player is deemed to be stationary.")]
        private float movementThreshold = 0.1f; // Used when changing between moving and idle animation states.
        /// <summary>
        /// Both thresholds are compared with m_TurnAmount, an angle in radians from Atan2. Above
        /// 0.5 (about 29 degrees) a 90 turn starts, and above 2.0 (about 115 degrees) a 180 turn
        /// starts. Negative values give the left turns.
        /// </summary>
        [SerializeField, Tooltip("Threshold which determines when player is making a normal turn.")]
        private float turn90Threshold = 0.5f;   // Used when turning left to right or right to left.
        [SerializeField, Tooltip("Threshold which determines when player is making a sharp turn.")]
        private float turn180Threshold = 2.0f;  // Used for 180 degree turns about face.
        [SerializeField, Tooltip("Enables slope to affect movement.")]
        private bool movementAffectedBySlope = false;

        /// <summary>
        /// The first two flags let Rotate and Move act outside the Movement animator state; without
        /// them, both act only while the base layer is in Movement. m_useTurnState enables the turn
        /// and start-moving parameters. m_useRootMotionTurning lets StartTurn switch to animator
        /// root motion.
        /// </summary>
        [SerializeField, Tooltip("Enables rotation during turning.")]
        private bool m_useRotationDuringTurning = false;
        [SerializeField, Tooltip("Enables movement during turning.")]
        private bool m_useMovementDuringTurning = false;
        [SerializeField, Tooltip("Enables use of turn state.")]
        private bool m_useTurnState = false;
        [SerializeField, Tooltip("Enables Root Motion during turning.")]
        private bool m_useRootMotionTurning = false;
        /// <summary>
        /// Animator.speed is set to this while a stand turn state plays and the character is
        /// sprinting. Otherwise it is reset to 1.
        /// </summary>
        [SerializeField, Tooltip("Speed multiplier for run animation when fast turning.")]
        private float fastTurnSpeed = 2f;

        [SerializeField, Tooltip("Allows Debug UI to be Enabled.")]
        private bool allowDebugUI = false;
        [SerializeField, Tooltip("Enables Debug UI At Start.")]
        private bool enableDebugUIAtStart = false;

        [SerializeField, Tooltip("Key to press which will toggle allowing client to replay with data from server.")]
        private KeyCode toggleAllowClientReplayFromServerKey = KeyCode.Semicolon;
        /// <summary>
        /// When this is on, UpdateClientReplay turns replay off while IsMoving and back on while
        /// stationary, overriding whatever allowClientReplayFromServer was set to.
        /// </summary>
        [SerializeField, Tooltip("Enables update for client replay from server.")]
        private bool allowUpdateClientReplay = false;

        // Private variables
        private float m_PrevYRotation = 0f;
        /// <summary>
        /// Move sets both values from the local-space move direction. The turn amount is an Atan2
        /// angle in radians from -π to π, and the forward amount is local z times the move speed.
        /// Rotate, UpdateTurnState and UpdateAnimator read them afterwards.
        /// </summary>
        private float m_TurnAmount;
        private float m_ForwardAmount;

        /// <summary>
        /// UpdateGroundCheck writes both. The previous hit height is compared with the new one to
        /// detect a downward slope.
        /// </summary>
        private Vector3 m_GroundNormal = Vector3.up;
        private float m_PrevGroundPoint = 0f;

        /// <summary>
        /// Velocity from the position change per fixed step, whatever moved the transform: input,
        /// network correction or root motion.
        /// </summary>
        private Vector3 m_Velocity = Vector3.zero;
        /// <summary>
        /// Child object whose rotation holds only the camera yaw; Move uses it to get horizontal
        /// forward and right vectors. It is created in Init, and until then Move leaves the move
        /// direction at zero.
        /// </summary>
        private GameObject camRotObj;

        /// <summary>
        /// Smoothed local-space velocity that remote characters use as animator input.
        /// </summary>
        private Vector3 targetVelocity;

        /// <summary>
        /// Targets that UpdatePosition and UpdateRotation carry from call to call as they ease
        /// toward received values.
        /// </summary>
        private Vector3 targetPosition;
        private Quaternion targetRotation;

        private Vector3 m_InputVector;

        // Animator
        private static int s_HorizontalInputHash = Animator.StringToHash("Horizontal Input");
        /// <summary>
        /// Parameter hashes. Stop Run is used as a trigger, while Stopping Run is a bool that
        /// RunToStop sets and FinishStopRun clears.
        /// </summary>
        private static int s_ForwardInputHash = Animator.StringToHash("Forward Input");
        private static int s_YawHash = Animator.StringToHash("Yaw");
        private static int s_StopRunTriggerHash = Animator.StringToHash("Stop Run");
        private static int s_StoppingRunTriggerHash = Animator.StringToHash("Stopping Run");
        private static int s_StartMovingHash = Animator.StringToHash("Start Moving");
        private static int s_IsMovingHash = Animator.StringToHash("Is Moving");
        private static int s_TurnStateHash = Animator.StringToHash("Turn State");

        /// <summary>
        /// Full-path hashes compared with layer 0's current state. They match only while the base
        /// layer is in exactly these states; during a transition the current state is still the
        /// source state.
        /// </summary>
        private static int s_MovementIdleStateHash = Animator.StringToHash("Base Layer.Movement.Idle");
        private static int s_MovementMovementStateHash = Animator.StringToHash("Base Layer.Movement.Movement");
        private static int s_MovementStandTurnLeft90StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnLeft90");
        private static int s_MovementStandTurnRight90StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnRight90");
        private static int s_MovementStandTurnLeft180StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnLeft180");
        private static int s_MovementStandTurnRight180StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnRight180");
        private static int s_MovementRunStopStateHash = Animator.StringToHash("Base Layer.Movement.RunStop");

        // Movement
        private static string s_SprintInputName = "Sprint";
        /// <summary>
        /// Button names passed to XPlayerInput.GetButton.
        /// </summary>
        private static string s_FastWalkInputName = "Fast Walk";
        /// <summary>
        /// The current flags come from inputs or results. The prev flags hold the value from before
        /// the last update, so the Update methods fire events only on a change. prevIsIdling works
        /// differently: it is latched true after the Idle event and cleared when another movement
        /// event is handled.
        /// </summary>
        private bool isWalking;
        private bool isSprinting;
        private bool isFastWalking;
        
        private bool prevIsIdling = false;
        private bool prevIsWalking = false;
        private bool prevIsSprinting = false;
        private bool prevIsFastWalking = false;

        /// <summary>
        /// Time.time when the current sprint began; 0 means no timed sprint is running.
        /// </summary>
        private float runStartedTime = 0f;

        /// <summary>
        /// Position at the previous UpdateVelocity call, seeded in Init.
        /// </summary>
        private Vector3 prevPosition;

        // Replay Position
        private Vector3 replayPosition;

        // Replay Rotation
        private Quaternion replayRotation;

        /// <summary>
        /// True when none of the three movement flags is set, regardless of actual velocity.
        /// </summary>
        public bool IsIdling {
            get {
                return (!IsWalking && !IsSprinting && !IsFastWalking);
            }
        }
        public bool IsWalking {
            get { return isWalking; }
        }
        public bool IsSprinting {
            get { return isSprinting; }
        }
        public bool IsFastWalking {
            get { return isFastWalking; }
        }

        /// <summary>
        /// StartTurn sets this when root motion turning is on, and StopTurn clears it. While it is
        /// set, OnAnimatorMove moves the transform, and Move and Rotate ignore replay snapshots.
        /// </summary>
        private bool m_UseRootMotion;

        /// <summary>
        /// Respawn sets this and the coroutine clears it one second later. Meanwhile Move only
        /// applies gravity, CanMove fails, and UpdatePosition and UpdateRotation ignore received
        /// values.
        /// </summary>
        private bool isRespawning = false;

        public bool IsRespawning {
            get {
                return isRespawning;
            }
        }

        private bool m_Grounded;
        public bool Grounded {
            get { return m_Grounded; }
            set { m_Grounded = value; }
        }

        /// <summary>
        /// Set when the ground hit is more than 0.01 lower than the previous hit. Move then pushes
        /// an extra 0.04 downward.
        /// </summary>
        private bool m_OnDownwardSlope;
        public bool OnDownwardSlope {
            get { return m_OnDownwardSlope; }
            set { m_OnDownwardSlope = value; }
        }

        public Vector3 Velocity {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        /// <summary>
        /// Set by StartTurn, cleared by StopTurn and overwritten by UpdateTurn. It stays non-NONE
        /// until one of those clears it.
        /// </summary>
        private AnimTurnState m_TurnState;
        private AnimTurnState TurnState {
            get { return m_TurnState; }
            set { m_TurnState = value; }
        }

        /// <summary>
        /// Holds the local value from MoveInputActive or the received value from
        /// UpdateMoveInputActive. UpdateAnimator combines it with IsMoving to drive Start Moving.
        /// </summary>
        private bool isMoveInputActive = false;
        public bool IsMoveInputActive {
            get {
                return isMoveInputActive;
            }
        }

        /// <summary>
        /// For example, moving 0.05 units in a 0.02 s step gives 2.5 units per second. Its square,
        /// 6.25, exceeds 0.01, so the character counts as moving.
        /// </summary>
        public bool IsMoving {
            get {
                if (m_Velocity.sqrMagnitude > movementThreshold * movementThreshold) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        /// <summary>
        /// This check and the three that follow return false when no Animator is found.
        /// </summary>
        public bool IsAnimInMovementIdleState {
            get {
                if (m_Animator != null) {
                    if (m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementIdleStateHash)) {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool IsAnimInMovementMovementState {
            get {
                if (m_Animator != null) {
                    if (m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementMovementStateHash)) {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// True in any of the four stand turn states.
        /// </summary>
        public bool IsAnimInMovementTurnState {
            get {
                if (m_Animator != null) {
                    if (m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnLeft90StateHash) ||
                            m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnRight90StateHash) ||
                            m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnLeft180StateHash) ||
                            m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnRight180StateHash)) {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool IsAnimInMovementRunStopState {
            get {
                if (m_Animator != null) {
                    if (m_Animator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementRunStopStateHash)) {
                        return true;
                    }
                }
                return false;
            }
        }

        protected Animator _Animator;
        /// <summary>
        /// Finds an Animator on this object, then on its children, and caches the first one found.
        /// While none exists it searches again on every access and returns null.
        /// </summary>
        public Animator m_Animator {
            get {
                if (_Animator == null) {
                    _Animator = GetComponent<Animator>();
                    if (_Animator == null) {
                        _Animator = GetComponentInChildren<Animator>();
                    }
                }
                return _Animator;
            }
        }

        /// <summary>
        /// Changed only through SetFrozen.
        /// </summary>
        private bool _isFrozen = false;
        public bool IsFrozen {
            get {
                return _isFrozen;
            }
        }

        private void Start() {
            Init();
        }

        /// <summary>
        /// Seeds the smoothing targets, the yaw history and the velocity base from the current
        /// transform. Without this, the first UpdatePosition, UpdateRotation and UpdateVelocity
        /// would start from the origin.
        /// </summary>
        private void Init() {
            targetPosition = player.position;
            targetRotation = player.rotation;

            m_PrevYRotation = player.eulerAngles.y;

            prevPosition = player.position;

            // Parented to this object so it is destroyed with it; only its rotation is used.
            camRotObj = new GameObject("NetCamRot");
            camRotObj.transform.parent = transform;
        }

        /// <summary>
        /// Unregisters with the same event names and callbacks that OnStartServer registered.
        /// </summary>
        void OnDestroy() {
            UnregisterConCommands();
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Freeze), OnFreeze);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.UnFreeze), OnUnFreeze);
        }

        /// <summary>
        /// Only the server handles freeze and unfreeze events on this object, so only the server
        /// broadcasts the frozen state.
        /// </summary>
        public override void OnStartServer() {
            base.OnStartServer();

            Opsive.ThirdPersonController.EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Freeze), OnFreeze);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.UnFreeze), OnUnFreeze);
        }

        public override void OnStartLocalPlayer() {
            base.OnStartLocalPlayer();

            InitialiseConCommands();
        }

        private void InitialiseConCommands() {
            if (isLocalPlayer) {
            }
        }

        private void UnregisterConCommands() {
        }

        /// <summary>
        /// The order matters: velocity is measured first, so both the animator and
        /// UpdateClientReplay see this step's speed. A character that is neither the local player
        /// nor has HasAuth animates from smoothed velocity instead of its turn and forward values.
        /// </summary>
        protected override void FixedUpdate() {
            base.FixedUpdate();

            UpdateVelocity();

            bool bRemoteClient = !isLocalPlayer && !HasAuth;
            UpdateAnimator(bRemoteClient);

            UpdateClientReplay();
        }

        protected override void Update() {
            base.Update();
        }

        /// <summary>
        /// When CanMove fails, the inputs are zeroed, the walking, fast walking and sprinting flags
        /// and their prev values are cleared, and the base version is skipped. Clearing
        /// prevIsIdling lets the next UpdateIdling fire Idle again.
        /// </summary>
        protected override void UpdateResults(ref Inputs inputs) {
            if (!CanMove()) {
                inputs.sides = 0;
                inputs.forward = 0;
                inputs.yaw = 0;
                inputs.pitch = 0;
                inputs.sprint = false;
                inputs.camYaw = 0;
                inputs.camPitch = 0;

                isWalking = false;
                isFastWalking = false;
                isSprinting = false;

                prevIsIdling = false;
                prevIsWalking = false;
                prevIsSprinting = false;
                prevIsFastWalking = false;

                return;
            }

            base.UpdateResults(ref inputs);
        }

        /// <summary>
        /// Reads the local controls into inputs in this order: movement axes, look axes, camera
        /// angles, then sprint, fast walk and walk by priority. Each state is passed to its Update
        /// method so that a rising edge fires its event. Idling and the gravity value come last.
        /// When blocked, it clears state like UpdateResults and leaves the camera angles and
        /// vertical as they were.
        /// </summary>
        public override void GetInputs(ref Inputs inputs) {
            if (!CanMove()) {
                inputs.sides = 0;
                inputs.forward = 0;
                inputs.yaw = 0;
                inputs.pitch = 0;
                inputs.sprint = false;
                inputs.camYaw = 0;
                inputs.camPitch = 0;

                isWalking = false;
                isFastWalking = false;
                isSprinting = false;

                prevIsIdling = false;
                prevIsWalking = false;
                prevIsSprinting = false;
                prevIsFastWalking = false;

                return;
            }

            // Get the raw input from the cross platform input manager
            if (m_PlayerInput != null) {
                m_PlayerInput.GetMovementInput(out inputs.forward, out inputs.sides);
                // The axis is scaled by mouseSens and by fixedDeltaTime / deltaTime. For example,
                // a fixed step of 0.02 with a frame time of 0.01 doubles the value.
                inputs.yaw = m_PlayerInput.GetAxisRaw(Opsive.ThirdPersonController.Constants.YawInputName) * mouseSens * Time.fixedDeltaTime / Time.deltaTime; // Get difference in timestep
                inputs.pitch = -m_PlayerInput.GetAxisRaw(Opsive.ThirdPersonController.Constants.PitchInputName) * mouseSens * Time.fixedDeltaTime / Time.deltaTime; // Get difference in timestep
            }

            // Flips only pitch; yaw is never inverted.
            if (mouseInverted) {
                inputs.pitch *= -1.0f;
            }

            // Camera Yaw and Pitch
            XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(gameObject);
            if (playerCamera != null) {
                if (playerCamera.PlayerCamera != null) {
                    inputs.camYaw = playerCamera.PlayerCamera.transform.rotation.eulerAngles.y;
                    inputs.camPitch = playerCamera.PlayerCamera.transform.rotation.eulerAngles.x;
                }
            }

            // Sprint needs movement input. Fast walk also needs movement and no sprint, read from
            // IsSprinting after UpdateSprinting has run. Walk takes what remains, so with an
            // XPlayerInput present at most one of the three is true.
            bool bMovementInput = ((inputs.forward != 0.0f) || (inputs.sides != 0.0f));

            if (m_PlayerInput != null) {
                inputs.sprint = m_PlayerInput.GetButton(s_SprintInputName) && bMovementInput;
            }
            UpdateSprinting(inputs.sprint); // Update isSprinting

            if (m_PlayerInput != null) {
                inputs.fastWalk = m_PlayerInput.GetButton(s_FastWalkInputName) && !IsSprinting && bMovementInput;
            }
            UpdateFastWalk(inputs.fastWalk); // Update isFastWalking

            inputs.walk = (bMovementInput) && !isSprinting && !isFastWalking;
            UpdateWalking(inputs.walk); // Update isWalking

            UpdateIdling();

            // Vertical acceleration from gravity. Defaults to 0 if we are grounded to prevent resting on a slope slipping down.
            float targetVertical = -1;
            if (characterController != null) {
                if (characterController.isGrounded) {
                    inputs.vertical = 0;
                    targetVertical = 0;
                }
            }

            inputs.vertical = Mathf.Lerp(inputs.vertical, targetVertical, 10f * Time.deltaTime);

            if (debugInputs) {
                DebugLog.NetLog(this, string.Format("Inputs - S:{0}, F:{1}, Y:{2}, P:{3}, W:{4}, FW:{5}, S:{6}", inputs.sides, inputs.forward, inputs.yaw, inputs.pitch, inputs.walk, inputs.fastWalk, inputs.sprint));
            }
        }

        /// <summary>
        /// Computes one fixed-step move and returns the new position. While respawning only gravity
        /// applies, and when movement is blocked the position is returned unchanged. In replay, the
        /// snapshot position is recorded, and when replay is allowed and root motion is off, the
        /// transform is reset to it before the input is applied again.
        /// </summary>
        public override Vector3 Move(Inputs inputs, Results current, bool isReplaying = false) {
            if (isRespawning) {
                if (characterController != null && characterController.enabled) {
                    // A displacement of g × fixedDeltaTime per call, for example 9.81 × 0.02 ≈ 0.2
                    // units down. It does not build up speed.
                    Vector3 gravityVel = new Vector3(0, -Physics.gravity.magnitude * Time.fixedDeltaTime, 0);
                    characterController.Move(gravityVel);
                }
                return player.position;
            }

            if (!CanMove()) {
                return player.position;
            }

            // Update replay position
            if (isReplaying) {
                replayPosition = current.position;

                if (!allowClientReplayFromServer || m_UseRootMotion) {
                    return player.position;
                }

                player.position = current.position;
            }

            // Runs before the speed lookup because GetCurrentMoveSpeed reads m_Grounded.
            UpdateGroundCheck();

            // Only non-positive values are used, so a positive inputs.vertical gives no vertical
            // motion. For example, -0.2 × 9.81 ≈ -1.96 units per second.
            float vertical = 0f;
            if (inputs.vertical <= 0f) {
                vertical = inputs.vertical * Physics.gravity.magnitude;
            }
            // The speed comes from the Results flags, not the input flags, so a replay uses the
            // recorded state. It is 0 when no flag is set, and then the character does not move
            // horizontally even with input.
            Vector3 moveDirection = Vector3.zero;

            // Determine velocity
            float curMoveSpeed = GetCurrentMoveSpeed(current.walking, current.fastWalking, current.sprinting);

            // determine the camera relative direction of the movement:
            if (camRotObj != null) {
                // Uses only the camera yaw, so forward stays horizontal. For example, camYaw 90
                // with forward 1 moves along world +x.
                Quaternion camOffsetRot = Quaternion.Euler(0, inputs.camYaw, 0);
                camRotObj.transform.rotation = camOffsetRot;
                moveDirection = inputs.forward * camRotObj.transform.forward + inputs.sides * camRotObj.transform.right;
            }

            // Normalize moveDirection
            if (moveDirection.magnitude > 1f)
                moveDirection.Normalize();

            // Convert movement vector in to local space relative to the character
            moveDirection = player.InverseTransformDirection(moveDirection);
            // After conversion, z is along the character's facing and x is to its right.
            if (movementAffectedBySlope) {
                moveDirection = Vector3.ProjectOnPlane(moveDirection, m_GroundNormal);
            }
            // Update turn and forward values
            m_TurnAmount = Mathf.Atan2(moveDirection.x, moveDirection.z);
            m_ForwardAmount = moveDirection.z;

            // For example, a full forward sprint gives 1 × 2 = 2 as the animator forward value.
            m_ForwardAmount *= curMoveSpeed;

            if (limitPivotMovement) {
                // limits movement whilst pivoting.
                if (Mathf.Abs(m_TurnAmount) > pivotTurnLimit) {
                    curMoveSpeed = pivotTurnSpeed;
                }
            }

            // The horizontal part is clamped to length 1 and scaled by speed, the vertical part is
            // added unscaled, and the result is turned back into world space. For example, walking
            // forward in the air gives local (0, -1.96, 1) units per second.
            moveDirection = player.TransformDirection(Vector3.ClampMagnitude(new Vector3(moveDirection.x, 0, moveDirection.z), 1f) * curMoveSpeed + new Vector3(0, vertical, 0));

            // The controller moves only while the base layer is in the Movement state, or when
            // m_useMovementDuringTurning is set. In Idle or turn states even gravity is not
            // applied here.
            if (IsAnimInMovementMovementState || m_useMovementDuringTurning) {
                // Move the character controller
                Vector3 moveAmount = moveDirection * Time.fixedDeltaTime;
                if (characterController != null && characterController.enabled) {
                    // While grounded and descending, the controller is pushed down an extra 0.04
                    // per step.
                    if (m_Grounded && m_OnDownwardSlope) {
                        moveAmount.y -= 0.04f;
                    }
                    characterController.Move(moveAmount);
                }
            }

            return player.position;
        }

        /// <summary>
        /// Yaws the character toward the input by turnSpeed × m_TurnAmount × fixedDeltaTime
        /// degrees. For example, a turn amount of 0.5 at 360 and 0.02 s gives 3.6 degrees. It reads
        /// the turn and forward values left by the last Move, so Move must run first for the same
        /// input.
        /// </summary>
        public override Quaternion Rotate(Inputs inputs, Results current, bool isReplaying = false) {
            if (!CanMove()) {
                return player.rotation;
            }

            // Update replay rptation
            if (isReplaying) {
                replayRotation = current.rotation;

                if (!allowClientReplayFromServer || m_UseRootMotion) {
                    return player.rotation;
                }

                player.rotation = current.rotation;
            }

            // Rotate the player
            if (IsAnimInMovementMovementState || m_useRotationDuringTurning) {
                // Rotation based on the turn speed and the amount of turn.
                float turnSpeed = Mathf.Lerp(m_StationaryTurnSpeed, m_MovingTurnSpeed, m_ForwardAmount);
                player.Rotate(0, m_TurnAmount * turnSpeed * Time.fixedDeltaTime, 0);
            }

            return player.rotation;
        }

        /// <summary>
        /// Evaluates whether a stand turn should start and returns the state as an int for syncing.
        /// Unlike Move and Rotate, it does not check CanMove.
        /// </summary>
        public override int Turn(Inputs inputs, Results current) {
            UpdateTurnState();

            return (int)TurnState;
        }

        /// <summary>
        /// True when either movement axis is non-zero, before any CanMove gating of speed.
        /// </summary>
        public override bool MoveInputActive(Inputs inputs, Results current) {
            isMoveInputActive = (inputs.forward != 0.0f) || (inputs.sides != 0.0f);

            return isMoveInputActive;
        }

        /// <summary>
        /// A stand turn starts only from the Idle animator state with no turn in progress. For
        /// example, m_TurnAmount -2.5 gives LEFT_180, -1.0 gives LEFT_90, and anything from -0.5 to
        /// 0.5 starts nothing. The state then stays set until StopTurn or UpdateTurn changes it.
        /// </summary>
        private void UpdateTurnState() {
            if (IsAnimInMovementIdleState && TurnState == AnimTurnState.NONE) {
                if (m_TurnAmount < -turn90Threshold) {
                    if (m_TurnAmount < -turn180Threshold) {
                        StartTurn(AnimTurnState.LEFT_180);
                    } else {
                        StartTurn(AnimTurnState.LEFT_90);
                    }
                } else if (m_TurnAmount > turn90Threshold) {
                    if (m_TurnAmount > turn180Threshold) {
                        StartTurn(AnimTurnState.RIGHT_180);
                    } else {
                        StartTurn(AnimTurnState.RIGHT_90);
                    }
                }

                if (debugTurning) {
                    if (TurnState > AnimTurnState.NONE) {
                        DebugLog.NetLog(this, string.Format("Turn State: {0}, Turn Amount: {1}", TurnState, m_TurnAmount));
                    }
                }
            }
        }

        private void StartTurn(AnimTurnState turnState) {
            if (debugTurning) {
                DebugLog.NetLog(this, string.Format("StartTurn - Turn State: {0}", turnState));
            }
            TurnState = turnState;

            // Root motion is switched on only when the option is set; OnAnimatorMove then takes
            // over the transform during the turn.
            if (m_useRootMotionTurning) {
                m_UseRootMotion = true;
            }
        }

        /// <summary>
        /// The argument is used only in the log. The state always returns to NONE and root motion
        /// is switched off.
        /// </summary>
        private void StopTurn(AnimTurnState turnState) {
            if (debugTurning) {
                DebugLog.NetLog(this, string.Format("StopTurn - Turn State: {0}", turnState));
            }
            TurnState = AnimTurnState.NONE;

            m_UseRootMotion = false;
        }

        /// <summary>
        /// Casts the int for logging only; StopTurn clears whatever turn is active.
        /// </summary>
        public void OnAnimationStandTurnFinished(int turnState) {
            if (debugTurning) {
                DebugLog.NetLog(this, string.Format("OnAnimationStandTurnFinished - Turn State: {0}", turnState));
            }
            StopTurn((AnimTurnState)turnState);
        }

        /// <summary>
        /// Applies a received position, ignored while respawning or while an ability is moving the
        /// character. Large jumps beyond snapDistance, or a missing or disabled controller, set the
        /// transform directly. Otherwise targetPosition moves 5 × fixedDeltaTime of the way to the
        /// new value (0.1 at 0.02 s, so 0 to 1 gives 0.1), and the controller moves there so
        /// collisions still apply.
        /// </summary>
        public override void UpdatePosition(Vector3 newPosition) {
            if (isRespawning) {
                return;
            }

            if (m_Abilities != null && m_Abilities.Move()) {
                return;
            }

            if (characterController == null || !characterController.enabled || Vector3.Distance(newPosition, player.position) > snapDistance) {
                targetPosition = newPosition;
                player.position = targetPosition;
            } else { // normal lerp
                targetPosition = Vector3.Lerp(targetPosition, newPosition, 5f * Time.fixedDeltaTime);

                // Move the character
                Vector3 movement = targetPosition - player.position;
                characterController.Move(movement);
            }
        }

        /// <summary>
        /// Slerps 20 × fixedDeltaTime of the way (0.4 at 0.02 s) and applies only the yaw, dropping
        /// pitch and roll.
        /// </summary>
        public override void UpdateRotation(Quaternion newRotation) {
            if (isRespawning) {
                return;
            }

            if (m_Abilities != null && m_Abilities.Move()) {
                return;
            }

            targetRotation = Quaternion.Slerp(targetRotation, newRotation, 20f * Time.fixedDeltaTime); // Don't want to lerp Y component
            player.rotation = Quaternion.Euler(0f, targetRotation.eulerAngles.y, 0f);
        }

        /// <summary>
        /// A received 0 while a turn is active goes through StopTurn, so root motion is switched
        /// off. A non-zero value is assigned directly without StartTurn, so root motion is not
        /// switched on here.
        /// </summary>
        public override void UpdateTurn(int turnState) {
            if (TurnState != AnimTurnState.NONE && turnState == 0) {
                StopTurn(TurnState);
            }
            TurnState = (AnimTurnState)turnState;
        }

        public override void UpdateMoveInputActive(bool moveInputActive) {
            isMoveInputActive = moveInputActive;
        }

        /// <summary>
        /// Teleports the transform, resets the base class start position and rotation, and resets
        /// the camera for the local player. It then blocks movement until FinishRepsawnAfterDelay
        /// runs.
        /// </summary>
        public void Respawn(Vector3 newPosition, Quaternion newRotation) {
            if (debug) {
                DebugLog.NetLog(this, string.Format("Respawn - Pos: {0}, Rot: {1}", newPosition, newRotation));
            }

            player.position = newPosition;
            player.rotation = newRotation;

            SetStartPosition(player.position);
            SetStartRotation(player.rotation);

            if (isLocalPlayer) {
                XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(gameObject);
                if (playerCamera != null) {
                    playerCamera.Reset();
                }
            }

            isRespawning = true;
            StartCoroutine(FinishRepsawnAfterDelay(1f));
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so the delay stretches with Time.timeScale.
        /// </summary>
        private IEnumerator FinishRepsawnAfterDelay(float waitTime) {
            if (debug) {
                DebugLog.NetLog(this, string.Format("FinishRepsawnAfterDelay - Wait Time: {0}", waitTime));
            }
            yield return new WaitForSeconds(waitTime);
            FinishRespawn();
        }

        private void FinishRespawn() {
            isRespawning = false;
        }

        /// <summary>
        /// Updates the idle edge before the base version runs.
        /// </summary>
        public override void Idle() {
            UpdateIdling();
            base.Idle();
        }

        /// <summary>
        /// Walk, FastWalk and Sprint each update their flag from the inputs before the base
        /// version, so the same edge events fire here as in GetInputs.
        /// </summary>
        public override bool Walk(Inputs inputs, Results current) {
            UpdateWalking(inputs.walk);

            return base.Walk(inputs, current);
        }

        public override bool FastWalk(Inputs inputs, Results current) {
            UpdateFastWalk(inputs.fastWalk);

            return base.FastWalk(inputs, current);
        }

        public override bool Sprint(Inputs inputs, Results current) {
            UpdateSprinting(inputs.sprint);

            return base.Sprint(inputs, current);
        }

        /// <summary>
        /// Looks up the environment event for the id and executes it on thePlayer under the id's
        /// name. A non-idle event clears prevIsIdling, so Idle can fire later, and is then dropped
        /// if CanMove fails. Idle fires without that check. If no event object exists for the id,
        /// nothing happens, including the prevIsIdling reset.
        /// </summary>
        private void FireMovementEvent(object arg) {
            EventID movementEvent = (EventID)arg;
            EnvironmentEvent eventObj = EnvironmentEventManager.Instance.GetEnvironmentEventForEventID(movementEvent);
            if (eventObj != null) {
                if (movementEvent != EventID.Idle) {
                    prevIsIdling = false;

                    if (!CanMove()) {
                        return;
                    }
                }

                if (debugMovement) {
                    Debug.LogFormat("Fire Event: {0}", eventObj.EventType.ToString());
                }

                Opsive.ThirdPersonController.EventHandler.ExecuteEvent<XPlayer, EnvironmentEvent>(movementEvent.ToString(), thePlayer, eventObj);
            }
        }

        /// <summary>
        /// Fires Idle once when the character becomes idle. It fires again only after something
        /// clears prevIsIdling.
        /// </summary>
        protected override void UpdateIdling() {
            if (!prevIsIdling && IsIdling) {
                FireMovementEvent(EventID.Idle);
                prevIsIdling = true;
                if (debugMovement) {
                    Debug.Log(player.name + " now idle");
                }
            }
        }

        /// <summary>
        /// Walking fires only on a false-to-true change; stopping only logs. The prev value is
        /// overwritten on every call, so each call compares with the previous one.
        /// </summary>
        public override void UpdateWalking(bool walk) {
            prevIsWalking = isWalking;
            isWalking = walk;

            if (isWalking && !prevIsWalking) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "Started Walking");
                }
                FireMovementEvent(EventID.Walking);
            } else if (!isWalking && prevIsWalking) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "Stopped Walking");
                }
            }
        }

        /// <summary>
        /// Same edge rule as walking, firing FastWalking.
        /// </summary>
        public override void UpdateFastWalk(bool fastWalk) {
            prevIsFastWalking = isFastWalking;
            isFastWalking = fastWalk;

            if (isFastWalking && !prevIsFastWalking) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "Started Fast Walking");
                }
                FireMovementEvent(EventID.FastWalking);
            } else if (!isFastWalking && prevIsFastWalking) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "Stopped Fast Walking");
                }
            }
        }

        /// <summary>
        /// A sprint start records the time and fires Running; a sprint stop may play the
        /// run-to-stop animation.
        /// </summary>
        public override void UpdateSprinting(bool sprinting) {
            prevIsSprinting = isSprinting;
            isSprinting = sprinting;

            if (isSprinting && !prevIsSprinting) {
                StartRunning();
            } else if (!isSprinting && prevIsSprinting) {
                StopRunning();
            }
        }

        private void StartRunning() {
            runStartedTime = Time.time;
            if (debugMovement) {
                DebugLog.NetLog(this, string.Format("Started Running - Time: {0}", runStartedTime));
            }
            FireMovementEvent(EventID.Running);
        }

        /// <summary>
        /// If a CharacterController exists and the character is below the movement threshold, the
        /// timer resets and no stop animation plays. Otherwise RunToStop runs only when a timed
        /// sprint lasted at least runStopAnimTime and isFastWalking is not set. In GetInputs,
        /// isFastWalking still holds the previous value here, because fast walk updates after
        /// sprint. For example, starting at 3.0 and stopping at 3.4 gives 0.4 &lt; 0.5, so no
        /// animation plays.
        /// </summary>
        private void StopRunning() {
            if (characterController != null && !IsMoving) {
                runStartedTime = 0f;
                return;
            }

            float currentTime = Time.time;
            float totalRunTime = currentTime - runStartedTime;
            if (debugMovement) {
                DebugLog.NetLog(this, string.Format("Stopped Running - Time: {0}, Total Run Time: {1}", currentTime, totalRunTime));
            }
            if (runStartedTime > 0f) {
                if (totalRunTime >= runStopAnimTime) {
                    if (!isFastWalking) {
                        RunToStop();
                    }
                }
            }
            runStartedTime = 0f;
        }

        /// <summary>
        /// Does nothing unless useStopRunAnim is on, in which case it clears Stopping Run.
        /// </summary>
        public void OnAnimationStopRun() {
            if (useStopRunAnim) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "OnAnimationStopRun");
                }
                FinishStopRun();
            }
        }

        /// <summary>
        /// Also called from CheckMovement when movement resumes while Stopping Run is still set.
        /// </summary>
        private void FinishStopRun() {
            if (useStopRunAnim) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "Finish Stop Run");
                }

                m_Animator.SetBool(s_StoppingRunTriggerHash, false);
            }
        }

        /// <summary>
        /// Fires the Stop Run trigger and holds Stopping Run true until FinishStopRun clears it.
        /// </summary>
        private void RunToStop() {
            if (useStopRunAnim) {
                if (debugMovement) {
                    DebugLog.NetLog(this, "Run To Stop");
                }

                m_Animator.SetTrigger(s_StopRunTriggerHash);
                m_Animator.SetBool(s_StoppingRunTriggerHash, true);
            }
        }

        /// <summary>
        /// Priority is walk, then sprint, then fast walk, and 0 when none is set. In the air the
        /// result is multiplied, for example fast walk 1.5 × 0.5 = 0.75.
        /// </summary>
        private float GetCurrentMoveSpeed(bool walking, bool fastWalking, bool sprinting) {
            float curMoveSpeed = 0f;
            if (walking) {
                curMoveSpeed = walkMoveSpeed;
            } else if (sprinting) {
                curMoveSpeed = runMoveSpeed;
            } else if (fastWalking) {
                curMoveSpeed = fastWalkMoveSpeed;
            }

            if (!m_Grounded) {
                curMoveSpeed *= m_AirSpeed;
            }

            return curMoveSpeed;
        }

        // Momentum, should probably have something like this server-side.
        // Don't use characterController.velocity, it is controller as well
        // by local inputs.
        private void UpdateVelocity() {
            // For example, 0.04 units in a 0.02 s step gives 2 units per second. Snaps and
            // teleports count too, so a respawn gives one very large sample.
            m_Velocity = (player.position - prevPosition) / Time.fixedDeltaTime;
            prevPosition = player.position;
        }

        /// <summary>
        /// Needs both thePlayer and m_Abilities, or it does nothing. When blocked, it damps inputs
        /// and yaw to zero, clears the turn parameters and resets m_PrevYRotation to 0. The first
        /// yaw after unblocking is therefore measured from 0, not from the real heading.
        /// </summary>
        private void UpdateAnimator(bool bRemoteClient = false) {
            if (thePlayer == null || m_Abilities == null) {
                return;
            }

            if (!CanMove()) {
                if (m_AnimatorMonitor != null) {
                    m_AnimatorMonitor.SetHorizontalInputValue(0f, 0.1f);
                    m_AnimatorMonitor.SetForwardInputValue(0f, 0.1f);
                } else if (m_Animator != null) {
                    m_Animator.SetFloat(s_HorizontalInputHash, 0f, 0.1f, Time.fixedDeltaTime);
                    m_Animator.SetFloat(s_ForwardInputHash, 0f, 0.1f, Time.fixedDeltaTime);
                }

                if (m_Animator != null) {
                    m_Animator.SetFloat(s_YawHash, 0f, 0.1f, Time.fixedDeltaTime);
                    if (m_useTurnState) {
                        m_Animator.SetBool(s_StartMovingHash, false);
                        m_Animator.SetInteger(s_TurnStateHash, 0);
                    }
                }

                m_PrevYRotation = 0f;

                return;
            }

            // Eases 5 × fixedDeltaTime of the way (0.1 at 0.02 s) toward the local-space velocity.
            // The blend then follows observed motion instead of m_TurnAmount and m_ForwardAmount.
            if (bRemoteClient && characterController != null) {
                targetVelocity = Vector3.Lerp(targetVelocity, player.InverseTransformDirection(m_Velocity), 5f * Time.fixedDeltaTime);
            }

            // The local side sends the turn angle and forward amount; a remote character sends its
            // smoothed velocity x and z. Yaw is the signed heading change since the last step; for
            // example, 350 to 10 gives +20.
            if (m_AnimatorMonitor != null) {
                if (!bRemoteClient) {
                    m_AnimatorMonitor.SetHorizontalInputValue(m_TurnAmount);
                    m_AnimatorMonitor.SetForwardInputValue(m_ForwardAmount);
                } else {
                    m_AnimatorMonitor.SetHorizontalInputValue(targetVelocity.x);
                    m_AnimatorMonitor.SetForwardInputValue(targetVelocity.z);
                }
                m_AnimatorMonitor.SetYawValue(Mathf.DeltaAngle(m_PrevYRotation, player.eulerAngles.y));
                m_PrevYRotation = player.eulerAngles.y;
            } else if (m_Animator != null) {
                if (!bRemoteClient) {
                    m_Animator.SetFloat(s_HorizontalInputHash, m_TurnAmount, 0.1f, Time.fixedDeltaTime);
                    m_Animator.SetFloat(s_ForwardInputHash, m_ForwardAmount, 0.1f, Time.fixedDeltaTime);
                } else {
                    m_Animator.SetFloat(s_HorizontalInputHash, targetVelocity.x, 0.1f, Time.fixedDeltaTime);
                    m_Animator.SetFloat(s_ForwardInputHash, targetVelocity.z, 0.1f, Time.fixedDeltaTime);
                }

                m_Animator.SetFloat(s_YawHash, Mathf.DeltaAngle(m_PrevYRotation, player.eulerAngles.y), 0.1f, Time.fixedDeltaTime);
                m_PrevYRotation = player.eulerAngles.y;
            }

            // Start Moving is raised only in the Idle or turn states when there is movement input
            // but the character is not yet moving. In every other case it is cleared.
            if (m_Animator != null && m_useTurnState) {
                m_Animator.SetInteger(s_TurnStateHash, (int)TurnState);
                m_Animator.SetBool(s_IsMovingHash, IsMoving);
                if (IsAnimInMovementIdleState || IsAnimInMovementTurnState) {
                    if (!IsMoving && IsMoveInputActive) {
                        m_Animator.SetBool(s_StartMovingHash, true);
                    }
                    else {
                        m_Animator.SetBool(s_StartMovingHash, false);
                    }
                } else {
                    m_Animator.SetBool(s_StartMovingHash, false);
                }

                // movementIdleState animator speed
                m_Animator.speed = 1.0f;
                // Speed is first reset to 1, so the fast turn rate lasts only while a turn state
                // plays during a sprint.
                if (IsAnimInMovementTurnState) {
                    if (IsSprinting) {
                        m_Animator.speed = fastTurnSpeed;
                    }
                }
            }

            // Check movement
            CheckMovement();
        }

        /// <summary>
        /// While any movement flag is set, a pending Stopping Run is cleared. Otherwise the forward
        /// input is damped toward zero, through the AnimatorMonitor when there is one.
        /// </summary>
        private void CheckMovement() {
            if (isWalking || isFastWalking || isSprinting) {
                if (m_Animator.GetBool(s_StoppingRunTriggerHash)) {
                    FinishStopRun();
                }
            } else if (m_AnimatorMonitor != null) {
                m_AnimatorMonitor.SetForwardInputValue(0f, 0.1f);
            } else {
                m_Animator.SetFloat(s_ForwardInputHash, 0f, 0.1f, Time.fixedDeltaTime);
            }
        }

        /// <summary>
        /// For example, a previous hit at 1.00 and a new one at 0.98 give 0.02 &gt; 0.01, a
        /// downward slope. m_PrevGroundPoint is kept while airborne, so the first hit after landing
        /// is compared with the last hit before leaving the ground.
        /// </summary>
        private void UpdateGroundCheck() {
            // 0.1f is a small offset to start the ray from inside the character
            // it is also good to note that the transform position in the sample assets is at the base of the character
            RaycastHit hitInfo;
            if (Physics.Raycast(player.position + Vector3.up * 0.1f, Vector3.down, out hitInfo, m_GroundCheckDistance)) {
                if (!m_Grounded && debug) {
                    DebugLog.NetLog(this, "Landed");
                }
                m_Grounded = true;
                m_GroundNormal = hitInfo.normal;

                float moveDiff = m_PrevGroundPoint - hitInfo.point.y;
                if (moveDiff > 0.01f) {
                    m_OnDownwardSlope = true;
                } else {
                    m_OnDownwardSlope = false;
                }
                m_PrevGroundPoint = hitInfo.point.y;
            } else {
                if (m_Grounded && debug) {
                    DebugLog.NetLog(this, "Airborne");
                }
                m_Grounded = false;
                m_OnDownwardSlope = false;
                m_GroundNormal = Vector3.up;
            }
        }

        // Callback for root motion.
        void OnAnimatorMove() {
            // Runs only while a stand turn has set m_UseRootMotion and the option is still on. The
            // animator's yaw delta and position delta are added to the transform directly,
            // bypassing the CharacterController.
            if (m_UseRootMotion && m_useRootMotionTurning) {
                Vector3 rotation = player.rotation.eulerAngles;
                rotation.y += m_Animator.deltaRotation.eulerAngles.y;
                player.rotation = Quaternion.Euler(rotation);

                Vector3 movement = player.position;
                movement += m_Animator.deltaPosition;
                player.position = movement;

                if (debugTurning) {
                    DebugLog.NetLog(this, string.Format("OnAnimatorMove - DeltaRotY: {0}, RotY: {1}", m_Animator.deltaRotation.eulerAngles.y, rotation.y));
                }
            }
        }

        /// <summary>
        /// Checks in order: respawning, frozen, dead or input not allowed (skipped when there is no
        /// XPlayer), then an ability moving the character. Any one of these blocks movement.
        /// </summary>
        public bool CanMove() {
            if (IsRespawning) {
                return false;
            }

            if (IsFrozen) {
                return false;
            }

            if (thePlayer != null) {
                if (!thePlayer.IsAlive || !thePlayer.InputAllowed) {
                    return false;
                }
            }

            if (m_Abilities != null && m_Abilities.Move()) {
                return false;
            }

            return true;
        }

        private void OnFreeze() {
            // On the server the freeze is set locally and goes to all clients by RPC. Elsewhere
            // it is set only locally. The handlers are registered only in OnStartServer.
            if (isServer) {
                SetFrozen(true);
                RpcSetFrozen(true);
            } else {
                SetFrozen(true);
            }
        }

        /// <summary>
        /// Mirrors OnFreeze with the opposite value.
        /// </summary>
        private void OnUnFreeze() {
            if (isServer) {
                SetFrozen(false);
                RpcSetFrozen(false);
            } else {
                SetFrozen(false);
            }
        }

        /// <summary>
        /// A ClientRpc runs on every client, including a host's own client, so on a host SetFrozen
        /// runs a second time with the same value.
        /// </summary>
        [ClientRpc]
        void RpcSetFrozen(bool bFrozen) {
            SetFrozen(bFrozen);
        }

        private void SetFrozen(bool bFrozen) {
            _isFrozen = bFrozen;
            if (debug) {
                DebugLog.Log(this, string.Format("Set Frozen: {0}", _isFrozen));
            }
        }

        // Disable client replay if moving.
        private void UpdateClientReplay() {
            // Called after UpdateVelocity each fixed step, so it uses this step's speed. For
            // example, at 2 units per second replay is off, and at 0.05 units per second it is on.
            if (allowUpdateClientReplay) {
                if (IsMoving) {
                    allowClientReplayFromServer = false;
                }
                else {
                    allowClientReplayFromServer = true;
                }
            }
        }
    }
}

/*
 * Drives a Unity Animator, or an Opsive AnimatorMonitor when one is assigned, from an
 * XCharacterMovement's state on every frame. Update runs UpdateAnimator, which does several things
 * in order: it writes horizontal, forward and yaw inputs; handles backward movement by playing the
 * animator in reverse; optionally maintains turn-state and start-moving parameters; and then calls
 * CheckMovement to clear the stopping-run flag or zero the forward input. Yaw is the per-frame
 * change in the character transform's heading. prevYRotation therefore carries state between
 * frames and is seeded by Init in Start. Animator state checks compare full path hashes on layer 0
 * against precomputed names under Base Layer.Movement.
 */
using UnityEngine;

namespace ProjectX.Player
{
    public class XCharacterAnimator : MonoBehaviour
    {
        public bool debugMovement;

        [SerializeField]
        [Tooltip("Transform for player to move.")]
        private Transform characterTransform;

        /// <summary>
        /// List of animation turn states.
        /// </summary>
        private enum AnimTurnState { NONE, LEFT_90, RIGHT_90, LEFT_180, RIGHT_180 };
        private AnimTurnState turnState = AnimTurnState.NONE;
        private AnimTurnState TurnState { get { return turnState; } set { turnState = value; } }
        /// <summary>
        /// Heading from the previous frame, in degrees. It is seeded in Init and set to 0 while the
        /// character cannot move.
        /// </summary>
        private float prevYRotation;

        [SerializeField]
        private XCharacterMovement characterMovement;

        [Tooltip("Speed multiplier for run animation when fast turning.")]
        [SerializeField]
        private float fastTurnSpeed = 2f;

        [Tooltip("Player's ThirdPersonController Animator Monitor component.")]
        [SerializeField]
        private Opsive.ThirdPersonController.AnimatorMonitor animatorMonitor;

        [SerializeField]
        [Tooltip("Enables Run To Stop Animation.")]
        private bool useStopRunAnim;
        [SerializeField]
        [Tooltip("Enables use of turn state.")]
        bool useTurnState;

        protected Animator animator;

        /// <summary>
        /// Parameter hashes are computed once for the type. The names must match the controller's
        /// parameters exactly, or the Set and Get calls find no parameter.
        /// </summary>
        private static int s_HorizontalInputHash = Animator.StringToHash("Horizontal Input");
        private static int s_ForwardInputHash = Animator.StringToHash("Forward Input");
        private static int s_YawHash = Animator.StringToHash("Yaw");
        private static int s_StoppingRunTriggerHash = Animator.StringToHash("Stopping Run");
        private static int s_StartMovingHash = Animator.StringToHash("Start Moving");
        private static int s_IsMovingHash = Animator.StringToHash("Is Moving");
        private static int s_TurnStateHash = Animator.StringToHash("Turn State");

        /// <summary>
        /// Full-path state hashes, compared with the fullPathHash of layer 0. These states must
        /// therefore sit under Base Layer.Movement with these exact names.
        /// </summary>
        private static int s_MovementIdleStateHash = Animator.StringToHash("Base Layer.Movement.Idle");
        private static int s_MovementMovementStateHash = Animator.StringToHash("Base Layer.Movement.Movement");
        private static int s_MovementStandTurnLeft90StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnLeft90");
        private static int s_MovementStandTurnRight90StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnRight90");
        private static int s_MovementStandTurnLeft180StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnLeft180");
        private static int s_MovementStandTurnRight180StateHash = Animator.StringToHash("Base Layer.Movement.StandTurnRight180");
        private static int s_MovementRunStopStateHash = Animator.StringToHash("Base Layer.Movement.RunStop");
        public Animator UnityAnimator
        {
            // Looks on this object first, then its children, and caches the result. If neither has
            // an Animator, the field stays null and the search repeats on each access.
            get
            {
                if (animator == null)
                {
                    animator = GetComponent<Animator>();
                    if (animator == null)
                    {
                        animator = GetComponentInChildren<Animator>();
                    }
                }
                return animator;
            }
        }

        private void Start()
        {
            Init();

        }

        /// <summary>
        /// Requires characterTransform to be assigned. The first yaw is measured against this
        /// heading.
        /// </summary>
        private void Init()
        {
            prevYRotation = characterTransform.transform.eulerAngles.y;
        }

        public bool IsAnimInMovementIdleState
        {
            get
            {
                if (UnityAnimator != null)
                {
                    if (UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementIdleStateHash))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsAnimInMovementMovementState
        {
            get
            {
                if (UnityAnimator != null)
                {
                    if (UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementMovementStateHash))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for any of the four standing-turn states.
        /// </summary>
        public bool IsAnimInMovementTurnState
        {
            get
            {
                if (UnityAnimator != null)
                {
                    if (UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnLeft90StateHash) ||
                        UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnRight90StateHash) ||
                        UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnLeft180StateHash) ||
                        UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementStandTurnRight180StateHash))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsAnimInMovementRunStopState
        {
            get
            {
                if (UnityAnimator != null)
                {
                    if (UnityAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash.Equals(s_MovementRunStopStateHash))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Falls back to an XCharacterMovement on the same GameObject when none is assigned.
        /// </summary>
        public XCharacterMovement AnimatingCharacter
        {
            get
            {
                if (characterMovement == null)
                {
                    characterMovement = this.gameObject.GetComponent<XCharacterMovement>();
                }
                return characterMovement;
            }
            set { characterMovement = value; }
        }

        private void UpdateAnimator()
        {
            var deltaTime = Time.deltaTime;

            // While the character cannot move, inputs are driven to 0 and the method returns
            // before the turn-state and stop-run logic runs.
            if (AnimatingCharacter.CanMove() == false)
            {
                if (animatorMonitor != null)
                {
                    // Use the animator monitor acceleration if it exists.
                    animatorMonitor.SetHorizontalInputValue(0);
                    animatorMonitor.SetForwardInputValue(0);
                }
                else if (UnityAnimator != null)
                {
                    // Each value uses a 0.1 second damping time, so it eases toward 0 over several
                    // frames instead of snapping.
                    UnityAnimator.SetFloat(s_HorizontalInputHash, 0, 0.1f, deltaTime);
                    UnityAnimator.SetFloat(s_ForwardInputHash, 0, 0.1f, deltaTime);
                    UnityAnimator.SetFloat(s_YawHash, 0, 0.1f, deltaTime);
                    if (useTurnState)
                    {
                        UnityAnimator.SetBool(s_StartMovingHash, false);
                        UnityAnimator.SetInteger(s_TurnStateHash, (int)AnimTurnState.NONE);
                    }
                }
                prevYRotation = 0;
                return;
            }

            if (animatorMonitor != null)
            {
                animatorMonitor.SetHorizontalInputValue(AnimatingCharacter.TurnAmount);
                animatorMonitor.SetForwardInputValue(AnimatingCharacter.ForwardAmount);
                // DeltaAngle gives the shortest signed difference, between -180 and 180. A heading
                // that goes from 350 to 10 degrees therefore reports 20, not -340.
                animatorMonitor.SetYawValue(Mathf.DeltaAngle(prevYRotation, characterTransform.transform.eulerAngles.y));
                prevYRotation = characterTransform.transform.eulerAngles.y;
            }
            else if (UnityAnimator != null)
            {
                UnityAnimator.SetFloat(s_HorizontalInputHash, AnimatingCharacter.TurnAmount, 0.1f, deltaTime);

                // For backward movement the animator plays in reverse and Forward Input receives
                // the magnitude. For example, ForwardAmount -0.5 gives speed -1 and Forward Input
                // 0.5.
                float forwardSpeed = AnimatingCharacter.ForwardAmount;

                //Backstep management
                if (AnimatingCharacter.ForwardAmount < 0)
                {
                    if (UnityAnimator.speed != -1)
                        UnityAnimator.speed = -1;
                    forwardSpeed = -forwardSpeed;
                }
                else
                {
                    if (UnityAnimator.speed != 1)
                        UnityAnimator.speed = 1;
                }

                UnityAnimator.SetFloat(s_ForwardInputHash, forwardSpeed, 0.1f, Time.fixedDeltaTime);

                UnityAnimator.SetFloat(s_YawHash, Mathf.DeltaAngle(prevYRotation, characterTransform.transform.eulerAngles.y), 0.1f, deltaTime);
                prevYRotation = AnimatingCharacter.transform.eulerAngles.y;
            }

            if (UnityAnimator != null && useTurnState)
            {
                UnityAnimator.SetInteger(s_TurnStateHash, (int)TurnState);
                UnityAnimator.SetBool(s_IsMovingHash, AnimatingCharacter.IsMoving);

                // Start Moving is raised only while in idle or a standing turn with IsMoving
                // false. In every other case it is cleared.
                if (IsAnimInMovementIdleState || IsAnimInMovementTurnState)
                {
                    if (AnimatingCharacter.IsMoving == false)
                    {
                        UnityAnimator.SetBool(s_StartMovingHash, true);

                    }
                    else
                    {
                        UnityAnimator.SetBool(s_StartMovingHash, false);
                    }

                }
                else
                {
                    UnityAnimator.SetBool(s_StartMovingHash, false);
                }
                //Reset speed
                UnityAnimator.speed = (animatorMonitor == null && AnimatingCharacter.ForwardAmount < 0) ? -1 : 1;

                //Fast turn
                if (IsAnimInMovementTurnState && AnimatingCharacter.IsSprinting)
                {
                    // Sprinting during a standing turn overrides the speed set just above. With
                    // fastTurnSpeed 2, the turn plays at double speed.
                    UnityAnimator.speed = fastTurnSpeed;
                }

            }


            // Runs only on frames where the character can move, after the inputs have been
            // written.
            CheckMovement();
        }

        /// <summary>
        /// While walking, fast walking or sprinting, a set Stopping Run flag is cleared through
        /// FinishStopRun. Otherwise the forward input is driven to 0.
        /// </summary>
        void CheckMovement()
        {
            if (AnimatingCharacter.IsWalking || AnimatingCharacter.IsFastWalking || AnimatingCharacter.IsSprinting)
            {
                if (UnityAnimator != null && UnityAnimator.GetBool(s_StoppingRunTriggerHash))
                {
                    FinishStopRun();
                }
            }
            else
            {
                if (animatorMonitor != null)
                {
                    // Use the animator monitor acceleration if it exists.
                    animatorMonitor.SetForwardInputValue(0);
                }
                else
                {
                    // No input so the agent is no longer attempting to move.
                    UnityAnimator.SetFloat(s_ForwardInputHash, 0, 0.1f, Time.fixedDeltaTime);
                }
            }

        }

        protected void Update()
        {
            UpdateAnimator();


        }




        /// <summary>
        /// Public entry point that clears the stopping-run flag, but only when useStopRunAnim is
        /// on.
        /// </summary>
        public void OnAnimationStopRun()
        {
            if (useStopRunAnim)
            {
                if (debugMovement)
                {
                    SELDELOR.Utils.DebugLog.Log(this, "OnAnimationStopRun");
                }
                FinishStopRun();
            }
        }

        /// <summary>
        /// Checks useStopRunAnim again, so the call from CheckMovement also honours the setting.
        /// </summary>
        private void FinishStopRun()
        {
            if (useStopRunAnim)
            {
                if (debugMovement)
                {
                    SELDELOR.Utils.DebugLog.Log(this, "Finish Stop Run");
                }
                UnityAnimator.SetBool(s_StoppingRunTriggerHash, false);
            }
        }
    }
}

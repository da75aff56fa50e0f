/*
 * Builds the movement input sent each step for a networked character from the player's controls,
 * the camera angles and any active obstacle-avoidance steering. GetInputs zeroes all input when
 * the character cannot move, or when input is blocked and no avoidance target exists. When input
 * is blocked but a target exists, the avoidance steering still drives the character. Avoidance
 * targets are created by the ActorOverlap event and cleared on respawn or when steering reports it
 * is finished. The two event handlers are registered in OnEnable and removed in OnDisable.
 */
using UnityEngine;

using ProjectX.EventSystem;

using Opsive.ThirdPersonController;

namespace ProjectX.Player
{
    public class XPlayerMovementInput : MonoBehaviour
    {
        #region Defines

		#endregion
		#region Properties

        internal NetworkMovement.Inputs Inputs {
            get {
                return inputs;
            }
        }

        #endregion
        #region Vars

        [Tooltip("Player's XPlayerInput component.")]
        [SerializeField] XPlayerInput playerInput;

        [Tooltip("Mouse Sensitivity.")]
        [SerializeField] private float mouseSens = 100.0f;
        [SerializeField] [Tooltip("Invert Mouse Toggle.")] private bool mouseInverted = false;

        /// <summary>
        /// Kept between calls: vertical is smoothed over time, and some fields keep their last
        /// values while input is blocked.
        /// </summary>
        NetworkMovement.Inputs inputs;
        XPlayerMovementAvoidance currentAvoidanceTarget = null;

        public bool debugInputs;
        #endregion
        #region Construction

		#endregion
        #region Public Functions

        public NetworkMovement.Inputs GetInputs (XCharacterMovement characterToMove) {

            bool blockInput = false;

            // A missing playerInput counts as blocked, and every later use of playerInput is
            // guarded by !blockInput, so it is never dereferenced when null.
            if (playerInput == null || !playerInput.InputAllowed || playerInput.ChatActive)
            {
                blockInput = true;
            }

            // Here all input is cleared first. If the character can move and an avoidance target
            // exists, execution continues so avoidance can still steer while the player's input is
            // blocked, for example while chat is open.
            if (!characterToMove.CanMove () || blockInput) {
                inputs.sides = 0;
                inputs.forward = 0;
                inputs.yaw = 0.0f;
                inputs.pitch = 0.0f;
                inputs.camYaw = 0.0f;
                inputs.camPitch = 0.0f;
                inputs.fastWalk = false;
                inputs.walk = false;
                inputs.sprint = false;
                characterToMove.ResetMovementParams ();

                if (!characterToMove.CanMove ()) {

                    if(debugInputs){
                        SELDELOR.Utils.DebugLog.Log(this, "Inputs - Reset - Can't Move");                    
                    }

                    return inputs;
                }

                if (currentAvoidanceTarget == null) {

                    if(debugInputs){
                        SELDELOR.Utils.DebugLog.Log(this, "Inputs - Reset - No Avoidance Target");                    
                    }

                    return inputs;
                }
            }

            if (!blockInput)
            {
                playerInput.GetMovementInput(out inputs.forward, out inputs.sides);
                // Look input is scaled by fixedDeltaTime / deltaTime: with a fixed step of 0.02 s
                // and a frame of 0.01 s, the raw axis is doubled.
                inputs.yaw = playerInput.GetAxisRaw(RewiredConsts.Action.LookHorizontal) * mouseSens * Time.fixedDeltaTime / Time.deltaTime;
                inputs.pitch = playerInput.GetAxisRaw(RewiredConsts.Action.LookVertical) * -mouseSens * Time.fixedDeltaTime / Time.deltaTime;
            }

            // Runs after the player's input has been read, so any real movement input makes the
            // target return false and removes it.
            if(currentAvoidanceTarget != null && !currentAvoidanceTarget.GetInputForCurrentDestination (ref inputs.forward, ref inputs.sides, characterToMove)) {
                currentAvoidanceTarget = null;
            }

            if (mouseInverted) {
                inputs.pitch = inputs.pitch * (-1);
            }

            var playerCam = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayerCamera>(gameObject);
            if (!blockInput && playerCam != null && playerCam.PlayerCamera != null) {
                inputs.camYaw = playerCam.PlayerCamera.transform.rotation.eulerAngles.y;
                inputs.camPitch = playerCam.PlayerCamera.transform.rotation.eulerAngles.x;
            }
            // Sprint requires movement input, fast walk requires input and no sprint, and walk is
            // set only when neither is active; with no input all three are false.
            bool hasInput = inputs.forward != 0 || inputs.sides != 0;
            if (!blockInput) {
                inputs.sprint = playerInput.GetButton (RewiredConsts.Action.Sprint) && hasInput;
            }
            if (!blockInput) {
                inputs.fastWalk = playerInput.GetButton (RewiredConsts.Action.Fast_Walk) && !inputs.sprint && hasInput;
            }
            inputs.walk = hasInput && !inputs.sprint && !inputs.fastWalk;
            float vTarget = -1;
            // Eases vertical toward -1 at a rate of 10 × deltaTime: starting from 0 with a 0.016 s
            // frame, it becomes -0.16.
            inputs.vertical = Mathf.Lerp (inputs.vertical, vTarget, 10.0f * Time.deltaTime);

            if(debugInputs){
                SELDELOR.Utils.DebugLog.Log(this, "Inputs - S:" + inputs.sides + ", F:" + inputs.forward + ", Y:" + inputs.yaw + ", P:" + inputs.pitch + ", W:" + inputs.walk + ", FW:" + inputs.fastWalk + ", S:" + inputs.sprint);
            }

            return inputs;
        }
        #endregion
        #region Private Functions

		#endregion
        #region Event Handlers
        void MoveToAvoidObstacle (Vector3 avoidancePosition) {
            // Steering starts from the character's position at the moment of the overlap event.
            currentAvoidanceTarget = new XPlayerMovementAvoidance (transform.position, avoidancePosition);
        }

        void OnCharacterRespawn () {
            currentAvoidanceTarget = null;
        }

        private void OnEnable () {
            EventHandler.RegisterEvent<Vector3> (this.gameObject, Events.GetEventIDString (EventID.ActorOverlap), MoveToAvoidObstacle);
            EventHandler.RegisterEvent (gameObject, Events.GetEventIDString (EventID.OnRespawn), OnCharacterRespawn);
        }

        private void OnDisable () {
            EventHandler.UnregisterEvent<Vector3> (this.gameObject, Events.GetEventIDString (EventID.ActorOverlap), MoveToAvoidObstacle);
            EventHandler.UnregisterEvent (gameObject, Events.GetEventIDString (EventID.OnRespawn), OnCharacterRespawn);
        }
        #endregion
    }
}

/*
 * Behavior tree action that turns the character toward a target GameObject, or toward a fixed
 * direction, through XCharacterMovement.FaceDirection. GetTargetForward works out the wanted
 * forward vector, using an OffsetPosition on the target in place of the target's position if one
 * is present. Each OnUpdate either succeeds once within rotationEpsilon degrees or issues another
 * facing request and reports Running.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectX.Player;
using Opsive.ThirdPersonController;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskDescription("Similar to RotateTowards in BD Movement Pack, except it rotates the character using the XCharacterMovement.")]
    [TaskCategory("ProjectX/Movement")]
    public class XRotateTowards : Action
    {
        [Tooltip("The agent is done rotating when the angle is less than this value")]
        public SharedFloat rotationEpsilon = 0.5f;
        [Tooltip("The GameObject that the agent is rotating towards")]
        public SharedGameObject target;
        [Tooltip("If target is null then use the target rotation")]
        public SharedVector3 targetRotation;
        [Tooltip("Should the rotation only affect the Y axis?")]
        public SharedBool onlyY = true;

        private XCharacterMovement characterMovement;
        public override void OnAwake()
        {
            base.OnAwake();

            characterMovement = GetComponent<XCharacterMovement>();
            if (characterMovement == null)
            {
                UnityEngine.Debug.LogErrorFormat(gameObject, "XRotateTowards::OnAwake - {0} uses XRotateTowards but has no XCharacterMovement script - this is not possible!", gameObject.name);
            }
        }

        public override TaskStatus OnUpdate()
        {
            Vector3 targetForward = GetTargetForward();
            // Vector3.Angle gives the unsigned angle in degrees; for example, with an epsilon of
            // 0.5 an angle of 0.3 degrees counts as done.
            if (Vector3.Angle(transform.forward, targetForward) < rotationEpsilon.Value)
            {
                return TaskStatus.Success;
            }

            // Only the desired direction is passed; how quickly the turn happens is left to
            // XCharacterMovement.
            characterMovement.FaceDirection(targetForward, false);

            return TaskStatus.Running;
        }

        /// <summary>
        /// Gets the target forward vector.
        /// </summary>
        /// <returns>The target forward vector.</returns>
        private Vector3 GetTargetForward()
        {
            // If the target transform is null then the agent is looking towards the target rotation.
            if (target == null || target.Value == null)
            {
                // With no target, onlyY is not applied, so a targetRotation that has a y component
                // is passed through unchanged.
                return targetRotation.Value;
            }

            // Resolved every frame, so a moving target is tracked throughout the turn.
            Vector3 targetPos = target.Value.transform.position;
            OffsetPosition offsetPos = Utility.GetComponentForType<OffsetPosition>(target.Value.gameObject);
            if (offsetPos != null)
            {
                targetPos = offsetPos.GetOffsetPosition();
            }
            Vector3 targetForward = targetPos - transform.position;
            if (onlyY.Value)
            {
                // Flattening keeps the turn in the horizontal plane; for example, a target offset
                // of (3, 5, 4) becomes (3, 0, 4).
                targetForward.y = 0;
            }

            // A target straight above or at the character's position leaves a zero vector.
            // Returning the current forward gives an angle of 0, so the task succeeds instead of
            // facing an undefined direction.
            if (targetForward == Vector3.zero)
            {
                return transform.forward;
            }

            return targetForward;
        }

        public override void OnReset()
        {
            // Restores the same defaults as the field initializers when the task is reset in the
            // editor.
            rotationEpsilon = 0.5f;
            target = null;
            onlyY = true;
            targetRotation = Vector3.zero;
        }
    }
}

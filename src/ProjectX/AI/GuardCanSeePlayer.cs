/*
 * Conditional that succeeds when this guard's GuardSight component reports that it can see the
 * shared player object, and fails otherwise. The GuardSight is looked up once in OnAwake and
 * reused on every update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Opsive.ThirdPersonController;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX/Security")]
    public class GuardCanSeePlayer : Conditional
    {
        [Tooltip("The player we want to check if we can see or not.")]
        public SharedGameObject playerObject;
        private GuardSight sight;

        public override void OnAwake()
        {
            base.OnAwake();

            sight = Utility.GetComponentForType<GuardSight>(gameObject);
            if (sight == null) {
                Debug.LogErrorFormat(gameObject, "GuardCanSeePlayer attached to object ({0}) without a GuardSight component!", gameObject.name);
            }
        }

        public override TaskStatus OnUpdate()
        {
            // An unset shared variable or an empty player value fails straight away, without
            // consulting the sight component.
            if (playerObject == null || playerObject.Value == null) {
                return TaskStatus.Failure;
            }

            return (sight.CanSeePlayer(playerObject.Value) ? TaskStatus.Success : TaskStatus.Failure);
        }
    }
}

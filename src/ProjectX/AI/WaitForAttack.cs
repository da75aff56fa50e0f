/*
 * Keeps the task Running while the attack or failed-attack ability is active and returns Success
 * once neither is. Both components are fetched at start, from attackerGO when it holds an object
 * and otherwise from this task's GameObject.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using ProjectX.Abilities;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    [TaskDescription("Waits for the attack ability (and failed attack ability) to finish running on the attackerGO (or us).")]
    [TaskCategory("ProjectX/Abilities")]
    public class WaitForAttack : Action {
        [Tooltip("The GO we are waiting for the attack to complete on. Leave blank to use this GameObject.")]
        public SharedGameObject attackerGO;

        private XPlayerAttack attackAbility;
        private XPlayerFailedAttack failedAttackAbility;

        public override void OnStart() {
            // The lookups happen once per start, so a different attackerGO set while the task is
            // running takes effect only on the next start.
            attackAbility = null;
            if (attackerGO.Value != null) {
                attackAbility = Utility.GetComponentForType<XPlayerAttack>(attackerGO.Value);
                failedAttackAbility = Utility.GetComponentForType<XPlayerFailedAttack>(attackerGO.Value);
            } else {
                attackAbility = Utility.GetComponentForType<XPlayerAttack>(gameObject);
                failedAttackAbility = Utility.GetComponentForType<XPlayerFailedAttack>(gameObject);
            }
        }

        public override TaskStatus OnUpdate()
        {
            // A missing component counts as inactive, so if neither ability is found, the task
            // succeeds on its first update.
            if (attackAbility != null && attackAbility.IsActive) {
                return TaskStatus.Running;
            }
            if (failedAttackAbility != null && failedAttackAbility.IsActive) {
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }
    }
}

/*
 * Conditional that succeeds while this bot's PerformHullabaloo ability reports IsActive. It fails
 * otherwise, including when the ability component is missing. The component is fetched in OnAwake
 * and cleared in OnReset.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectX.Abilities;
using Opsive.ThirdPersonController;

namespace ProjectX.AI
{
    [RequireComponent(typeof(ProjectX.Abilities.PerformHullabaloo))]
    [TaskCategory("EMS")]
    [TaskDescription("Checks if this bot is currently performing a hullabaloo ability. Returns Success/Failure.")]
    public class IsHullabalooActive : Conditional
    {
        private PerformHullabaloo hullabalooAbility;


        public override void OnAwake()
        {
            base.OnAwake();

            // Unlike the other tasks, this uses the task's own GetComponent. A missing component
            // is not logged here; OnUpdate simply returns Failure.
            hullabalooAbility = GetComponent<PerformHullabaloo>();
        }

        // Callbacks
        public override TaskStatus OnUpdate()
        {
            if (hullabalooAbility == null) {
                return TaskStatus.Failure;
            }

            if (hullabalooAbility.IsActive) {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            hullabalooAbility = null;
        }
    }
}

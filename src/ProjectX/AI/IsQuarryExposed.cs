/*
 * Condition-style action that succeeds only when the shared exposed flag is true and the bot is
 * not in a vignette. An unbound variable counts as failure rather than as an error.
 */
using ProjectX.Weapons;
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    public class IsQuarryExposed : Action
    {

        [Tooltip("Ignore test if bot is in vignette - return failure.")]
        public SharedBool isBotInVignette;
        [Tooltip("Is Quarry Exposed.")]
        public SharedBool isQuarryExposed;

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            if (isQuarryExposed == null)
                return TaskStatus.Failure;

            // A null isBotInVignette fails just like a true value. The variable must therefore be
            // bound for the task ever to succeed.
            if (isBotInVignette == null || isBotInVignette.Value)
				return TaskStatus.Failure;

            if (!isQuarryExposed.Value)
				return TaskStatus.Failure;

            return TaskStatus.Success;
        }
    }
}

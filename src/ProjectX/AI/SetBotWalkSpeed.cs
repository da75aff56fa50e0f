using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    /// <summary>
    /// Set bot's walk speed independently of other bot tasks
    /// </summary>
    [TaskCategory("EMS"), TaskDescription("Set bot's walk speed independently of other bot tasks.")]
    [RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
    public class SetBotWalkSpeed: Action
    {
        /// <summary>
        /// Cached once in OnAwake so OnUpdate does not look the agent up every tick; OnReset clears
        /// it, so OnAwake must run again before the next update.
        /// </summary>
        UnityEngine.AI.NavMeshAgent navMeshAgent;

        [Tooltip("Walk Speed")]
        public SharedFloat SpeedWalk = 1.8f;

        public override void OnAwake() 
        {
            navMeshAgent = Utility.GetComponentForType<UnityEngine.AI.NavMeshAgent>(gameObject);
        }

        // Set up the starting state of the task.
        public override void OnStart() {
            base.OnStart();
            
        }

        // Apply the walk speed to the nav mesh agent.
        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            // Takes effect immediately and lasts until another task writes the speed, so this task
            // always succeeds in a single tick.
            navMeshAgent.speed = SpeedWalk.Value;
            
            return TaskStatus.Success;
        }

        public override void OnReset() {
            // Reset the public properties back to their original values
            SpeedWalk = null;
            navMeshAgent = null;
            base.OnReset();
        }
    }
}

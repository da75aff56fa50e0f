/*
 * Seeks targetPosition through the inherited XSeek navigation and picks the agent speed once at
 * start from the squared straight-line distance to the target. Walk, FastWalk and Run each copy
 * their shared speed into speed and then onto the NavMeshAgent.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.AI;
using Opsive.ThirdPersonController;
using ProjectX.Weapons;
using ProjectX.Player;
using ProjectX.CoreGameLoop;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskCategory("EMS/Movement")]
    [TaskDescription("Seek the position specified using the Unity NavMesh.")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}SeekIcon.png")]
    public class SeekNode: XSeek
    {
        [Tooltip("Walk Speed")]
        public SharedFloat SpeedWalk = 1.8f;
        [Tooltip("Fast Walk Speed")]
        public SharedFloat SpeedFastWalk = 2.5f;
        [Tooltip("Run Speed")]
        public SharedFloat SpeedRun = 5.6f;
        [Tooltip("MaxWalkDistanceSq")]
        public SharedFloat MaxWalkDistanceSq = 10f * 10f;

        public override void OnStart()
        {
            //if target is below this value, bot walks to point. Else, fast walk to point.
            float sqrDistance = Vector3.SqrMagnitude(targetPosition.Value - transform.position);
            // The distances are compared squared to avoid a square root. With the default 100, a
            // target 8 units away (64) is walked to at SpeedWalk, and one 12 units away (144) is
            // fast-walked to.
            if(sqrDistance < MaxWalkDistanceSq.Value)
            {
                Walk();
            }
            else
            {
                FastWalk();
            }

            base.OnStart();

            SetDestination(targetPosition.Value);
        }

        public override TaskStatus OnUpdate()
        {
            //set target as reached if within threshold
            if(HasArrived())
            {
                // On arrival the target is zeroed before the base update runs, so targetPosition
                // no longer holds the point that was reached.
                targetPosition.Value = Vector3.zero;
            }
            
            return base.OnUpdate();
        }

        public override void OnReset() {
            //reset speed to default
            speed = SpeedWalk;
            base.OnReset();
        }

        private void Walk()
        {
            speed.Value = SpeedWalk.Value;
            SetAgentSpeed();
        }

        private void FastWalk()
        {
            speed.Value = SpeedFastWalk.Value;
            SetAgentSpeed();
        }

        private void Run()
        {
            speed.Value = SpeedRun.Value;
            SetAgentSpeed();
        }

        private void SetAgentSpeed()
        {
            // Only the agent is updated here; the shared speed value must already hold the new
            // value, as Walk, FastWalk and Run set it first.
            navMeshAgent.speed = speed.Value;
        }
    }//end of class
}

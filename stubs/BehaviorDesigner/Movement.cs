// Stand-in for the Behavior Designer Movement Pack's NavMeshMovement and Seek tasks, so the game's movement tasks run outside the engine.
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Movement
{
    /// <summary>Base of the tasks that drive a NavMeshAgent on the tree's GameObject.</summary>
    public abstract class NavMeshMovement : Action
    {
        [Tooltip("The speed of the agent")]
        public SharedFloat speed = 10;
        [Tooltip("The angular speed of the agent")]
        public SharedFloat angularSpeed = 120;
        [Tooltip("The agent has arrived when the destination is less than the specified amount")]
        public SharedFloat arriveDistance = 0.2f;
        [Tooltip("Should the NavMeshAgent be stopped when the task ends?")]
        public SharedBool stopOnTaskEnd = true;
        [Tooltip("Should the NavMeshAgent rotation be updated when the task ends?")]
        public SharedBool updateRotation = true;

        protected NavMeshAgent navMeshAgent;

        public override void OnAwake()
        {
            navMeshAgent = GetComponent<NavMeshAgent>();
        }

        public override void OnStart()
        {
            navMeshAgent.speed = speed.Value;
            navMeshAgent.angularSpeed = angularSpeed.Value;
            navMeshAgent.isStopped = false;
            navMeshAgent.updateRotation = updateRotation.Value;
        }

        protected virtual bool SetDestination(Vector3 destination)
        {
            navMeshAgent.isStopped = false;
            return navMeshAgent.SetDestination(destination);
        }

        /// <summary>True once the agent's remaining path is within arriveDistance.</summary>
        protected virtual bool HasArrived()
        {
            float remaining = navMeshAgent.pathPending ? float.PositiveInfinity : navMeshAgent.remainingDistance;
            return remaining <= arriveDistance.Value;
        }

        protected virtual void Stop()
        {
            if (navMeshAgent.hasPath) navMeshAgent.isStopped = true;
        }

        public override void OnEnd()
        {
            if (stopOnTaskEnd.Value) Stop();
        }

        public override void OnReset()
        {
            speed = 10;
            angularSpeed = 120;
            arriveDistance = 0.2f;
            stopOnTaskEnd = true;
            updateRotation = true;
        }
    }

    /// <summary>Moves the agent to the target GameObject, or to targetPosition when no target is set; succeeds on arrival.</summary>
    [TaskDescription("Seek the target specified using the Unity NavMesh.")]
    [TaskCategory("Movement")]
    public class Seek : NavMeshMovement
    {
        [Tooltip("The GameObject that the agent is seeking")]
        public SharedGameObject target;
        [Tooltip("If target is null then use the target position")]
        public SharedVector3 targetPosition;

        public override void OnStart()
        {
            base.OnStart();
            SetDestination(Target());
        }

        public override TaskStatus OnUpdate()
        {
            if (HasArrived()) return TaskStatus.Success;
            SetDestination(Target());
            return TaskStatus.Running;
        }

        protected virtual Vector3 Target()
        {
            if (target != null && target.Value != null) return target.Value.transform.position;
            return targetPosition != null ? targetPosition.Value : Vector3.zero;
        }

        public override void OnReset()
        {
            base.OnReset();
            target = null;
            targetPosition = Vector3.zero;
        }
    }
}

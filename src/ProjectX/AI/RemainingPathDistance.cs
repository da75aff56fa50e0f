/*
 * Conditional that compares the NavMeshAgent's remaining path distance with a shared threshold. It
 * succeeds when the distance is strictly less than the threshold (LessThan) or strictly more than
 * it (MoreThan). The agent is found once in OnAwake.
 */
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;

namespace ProjectX.AI
{
    [TaskDescription("Checks to see whether or not this AI has a remaining distance on their path that is less than or more than the supplied distance.")]
    [TaskCategory("ProjectX/Movement")]
    public class RemainingPathDistance : Conditional
    {
        /// <summary>
        /// OnUpdate tests only for LessThan, so any other value is handled as MoreThan.
        /// </summary>
        public enum DistanceCheckType
        {
            LessThan    = 0x0,
            MoreThan    = 0x1
        }

        public DistanceCheckType    checkType;
        public SharedFloat          distance;

        private NavMeshAgent agent;


        public override void OnAwake()
        {
            base.OnAwake();

            agent = Utility.GetComponentForType<NavMeshAgent>(gameObject);
            if (agent == null) {
                UnityEngine.Debug.LogErrorFormat(gameObject, "{0} has a behaviour tree which uses the RemainingPathDistance conditional, but has no NavMeshAgentComponent.", gameObject.name);
            }
        }

        public override TaskStatus OnUpdate()
        {
            // No agent or still determining path - stay put
            if (agent == null || agent.pathPending) {
                return TaskStatus.Failure;
            }

            // Equal distances fail in both modes. With a threshold of 2, a remaining distance of 2
            // fails both LessThan and MoreThan, while 1.5 passes LessThan only.
            if (checkType == DistanceCheckType.LessThan) {
                if (agent.remainingDistance >= distance.Value) {
                    return TaskStatus.Failure;
                }
            } else {
                if (agent.remainingDistance <= distance.Value) {
                    return TaskStatus.Failure;
                }
            }

            return TaskStatus.Success;
        }
    }
}

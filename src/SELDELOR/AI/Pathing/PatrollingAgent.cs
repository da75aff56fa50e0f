/*
 * Holds the PatrolPath this agent follows; the attribute ensures a NavMeshAgent exists on the same
 * object.
 */
using UnityEngine;
using UnityEngine.AI;

namespace SELDELOR.AI.Pathing
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class PatrollingAgent : MonoBehaviour
    {
        [SerializeField]
        private PatrolPath path;
        public PatrolPath Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
    }
}

/*
 * Conditional that asks this object's ActorOverlap component whether the actor's current position
 * overlaps another actor. It succeeds on an overlap, fails otherwise, and can log each result. The
 * component is cached in OnAwake and cleared in OnReset.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Opsive.ThirdPersonController;

namespace ProjectX.AI
{
    [TaskDescription("Checks if this actor is overlapping another. Returns Success if it is.")]
    [TaskCategory("EMS")]
    public class IsActorOverlapping : Conditional
    {
        [Tooltip("Output debug information")]
        public bool debug;

        private ActorOverlap actorOverlap;


        public override void OnAwake() {
            base.OnAwake();

            actorOverlap = Utility.GetComponentForType<ActorOverlap>(gameObject);
            if (actorOverlap == null) {
                Debug.LogError("IsActorOverlapping::OnAwake couldn't find ActorOverlap component");
            }
        }

        public override TaskStatus OnUpdate()
        {
            // Without an ActorOverlap component the check reports Success, the same result as a
            // real overlap, so such an actor is treated as overlapping.
            if (actorOverlap == null) {
                return TaskStatus.Success;
            }

            // The current world position is read on each tick, so the result follows the actor as
            // it moves.
            bool    _isOverlapping = actorOverlap.IsOverlapping(gameObject.transform.position);

            if (debug) {
                Debug.LogFormat(gameObject, "IsActorOverlapping::OnUpdate - isOverlapping:{0}", _isOverlapping);
            }

            if (_isOverlapping) {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            actorOverlap = null;
        }
    }
}

#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    // Attempts to find an avoidance position with no actors/environment overlaps in the physics check.
    // Returns Success if a position is found, or Failure if one is not found.
    [TaskCategory("EMS")]
    [TaskDescription("Stores a nearby position that will avoid any actor/environment overlaps. Returns Success.")]
    public class GetActorOverlapAvoidancePosition : Action {
        [Tooltip("Optional vignette to use to find a better avoidance position.")]
        public SharedVignetteInteractable optionalVignette;
        [Tooltip("The stored avoidance position.")]
        [RequiredField]
        public SharedVector3 outputAvoidancePosition;
        [Tooltip("Output debug information")]
        public bool debug = false;

        private ActorOverlap actorOverlap; // Our actor overlap script saved reference.
        private float findAvoidancePositionTimeout; // Timeout if we can't find an avoidance position.

        public override void OnStart() {
            base.OnStart();
            // The timeout restarts on every start, so each run gets its full two seconds.
            findAvoidancePositionTimeout = 0.0f;
            // Fetched on start rather than awake, so the component is looked up again for each
            // run.
            actorOverlap = Utility.GetComponentForType<ActorOverlap>(gameObject); // Save the ActorOverlap reference.
            if (actorOverlap == null) {
                Debug.LogError("GetActorOverlapAvoidancePosition::OnAwake couldn't find ActorOverlap component");
            }
        }

        // Execute logic to store an appropriate nearby avoidance position for overlapping actors.
        public override TaskStatus OnUpdate() {
            // A missing ActorOverlap fails at once and never reaches the timeout.
            if (actorOverlap == null) {
                return TaskStatus.Failure; // Return failure; we don't have the actor overlap component.
            }

            // Time is built from frame deltas, so the limit is game time and follows the time
            // scale.
            findAvoidancePositionTimeout += Time.deltaTime;
            if (findAvoidancePositionTimeout > 2.0f) {
                string info = "Unknown";
                // The vignette name is used only to label the timeout log.
                if (optionalVignette != null && optionalVignette.Value != null) {
                    info = optionalVignette.Value.name;
                }
                if (debug) {
                    Debug.LogFormat(gameObject, "GetActorOverlapAvoidancePosition::OnUpdate timed out trying to find an avoidance position on vignette {0} - this shouldn't happen!", info);
                }
                return TaskStatus.Failure; // If it's not found within two seconds it's unlikely to be found.
            }

            Vector3 ourPosition;
            // An empty vignette reference is passed on as null instead of being read.
            bool avoiding = actorOverlap.GetOverlapAvoidancePosition(out ourPosition, optionalVignette == null ? null : optionalVignette.Value); // Save the avoidance point.
            if (avoiding) {
                // Output is written only on success; on failure or timeout the earlier value
                // stays.
                outputAvoidancePosition.Value = ourPosition;
                if (debug) {
                    Debug.LogFormat(gameObject, "GetActorOverlapAvoidancePosition::Found avoidance position: {0}", ourPosition);
                }
                return TaskStatus.Success; // We have stored a valid avoidance position. Awesome!
            }

            return TaskStatus.Running; // Keep going until an avoidance position is found or timeout is hit.
        }

        public override void OnReset() {
            outputAvoidancePosition = null;
            actorOverlap = null;
            findAvoidancePositionTimeout = 0.0f;
        }
    }

}

/*
 * Behavior tree action that asks the supplied vignette for a random position inside it and stores
 * the result in outPosition. This is typically used as the point an interactor walks to. With
 * debug on, it logs the position and draws a magenta cross at that point.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SELDELOR.Utils;

namespace ProjectX.AI
{
    [TaskDescription("Gets the interactor position associated with the supplied vignette.")]
    [TaskCategory("ProjectX/Interactions")]
    public class GetInteractionStartPositionFromVignette : Action
    {
        public bool debug;
        [RequiredField]
        public SharedVignetteInteractable vignetteInteractable;
        [RequiredField]
        public SharedVector3 outPosition;

        public override TaskStatus OnUpdate()
        {
            if (vignetteInteractable == null || vignetteInteractable.Value == null)
            {
                return TaskStatus.Failure;
            }

            // Each update yields a new random point, so rerunning the task gives a different
            // position every time.
            outPosition.Value = vignetteInteractable.Value.GetRandomPositionWithinVignette();
            // Both debug branches only observe the result and do not change outPosition or the
            // returned status.
            if (debug)
            {
                Debug.LogFormat("Random position was at {0}", outPosition.Value);
            }
            if (debug)
            {
                DebugUtils.DrawCross(outPosition.Value, 1f, Color.magenta, 10f, true);
            }

            return TaskStatus.Success;
        }
    }
}

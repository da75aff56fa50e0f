/*
 * Conditional that succeeds when the shared VignetteInteractable reports itself full. It fails
 * when the vignette is not full or when none is assigned.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectX.Interactions;

namespace ProjectX.AI
{
    [TaskDescription("Checks to see whether or not this vignette is full. Returns Success if it is, Failure otherwise.")]
    [TaskCategory("ProjectX/Interactions")]
    public class IsVignetteFull : Conditional
    {
        [RequiredField]
        public SharedVignetteInteractable vignette;

        public override TaskStatus OnUpdate()
        {
            // An unset variable or empty value fails rather than throwing, so an unassigned
            // vignette reads as not full.
            if (vignette == null || vignette.Value == null) {
                return TaskStatus.Failure;
            }

            if (vignette.Value.IsFull()) {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}

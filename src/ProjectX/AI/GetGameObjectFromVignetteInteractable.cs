/*
 * Behavior tree action that resolves a shared vignette interactable to its GameObject so that
 * GameObject-based tasks can use it. It fails when the shared variable or its value is null.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskDescription("Gets the GameObject associated with the supplied vignette.")]
    [TaskCategory("ProjectX/Interactions")]
    public class GetGameObjectFromVignetteInteractable : Action
    {
        [RequiredField]
        public SharedVignetteInteractable vignetteInteractable;
        [RequiredField]
        public SharedGameObject outGameObject;

        public override TaskStatus OnUpdate()
        {
            if (vignetteInteractable == null || vignetteInteractable.Value == null)
            {
                return TaskStatus.Failure;
            }

            // On failure outGameObject is left untouched, so it may still hold the GameObject from
            // an earlier run.
            outGameObject.Value = vignetteInteractable.Value.gameObject;
            return TaskStatus.Success;
        }
    }
}

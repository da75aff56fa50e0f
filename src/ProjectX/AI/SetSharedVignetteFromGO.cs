/*
 * Fills a shared VignetteInteractable variable from a GameObject's VignetteInteractable component.
 * A null source clears the variable and returns Success or Failure according to allowNullInput. A
 * source without the component logs, returns Failure and leaves the variable as it was.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using ProjectX.Interactions;
using Opsive.ThirdPersonController;
using UnityEngine;

namespace ProjectX.AI
{

    /// <summary>
    /// Sets a SharedVignette variable.
    /// </summary>
    [TaskCategory("ProjectX/SharedVariable")]
    [TaskDescription("Sets the SharedVignetteInteractable variable to the specified gameObject. Returns Success.")]
    public class SetSharedVignetteFromGO : Action
    {

        [Tooltip("The SharedVignetteInteractable to set")]
        [RequiredField]
        public SharedVignetteInteractable targetVariable;

        [Tooltip("The value to set the SharedVignetteInteractable to.")]
        public SharedGameObject targetValue;

        [Tooltip("If set and targetValue is null then return Success.")]
        public bool allowNullInput = false;

        public override TaskStatus OnUpdate()
        {
            // targetValue itself is null after OnReset, so both the field and its value are
            // checked.
            if ((targetValue != null)&&(targetValue.Value != null))
            {
                VignetteInteractable vignetteInteractable = targetValue.Value.GetComponentForType<VignetteInteractable>();
                if (vignetteInteractable == null)
                {
                    // No assignment happens on this path, so targetVariable keeps whatever it held
                    // before.
                    Debug.LogErrorFormat(gameObject, "{0} does not appear to have a vignette component", targetValue.Value);
                    return TaskStatus.Failure;
                }

                targetVariable.Value = vignetteInteractable;
            }
            else
            {
                // Cleared before the allowNullInput check, so the variable ends up null on both
                // outcomes.
                targetVariable.Value = null;
                if(allowNullInput)
                {
                    return TaskStatus.Success;
                }
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            targetValue = null;
            targetVariable = null;
        }
    }
}

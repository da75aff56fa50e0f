/*
 * Copies one shared VignetteInteractable reference into another and always returns Success,
 * including when the source holds null.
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
    [TaskDescription("Sets the SharedVignetteInteractable variable to the specified object. Returns Success.")]
    public class SetSharedVignette : Action
    {

        [Tooltip("The SharedVignetteInteractable to set")]
        [RequiredField]
        public SharedVignetteInteractable targetVariable;

        [Tooltip("The value to set the SharedVignetteInteractable to.")]
        public SharedVignetteInteractable targetValue;

        public override TaskStatus OnUpdate()
        {
            // targetValue must be assigned; unlike targetVariable it is not marked RequiredField.
            // A null value is copied as is.
            targetVariable.Value = targetValue.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Clears both variable references, so each must be assigned again before the task
            // runs.
            targetValue = null;
            targetVariable = null;
        }
    }
}

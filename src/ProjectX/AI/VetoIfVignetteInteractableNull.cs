/*
 * Forces the ability to veto on at awake. During utility scoring it sets veto when the shared
 * vignette reference is empty, and it always returns a utility of zero.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SELDELOR.AI.Utility;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;



    [TaskDescription("Vetos this action if the supplied VignetteInteractable is null.")]
    [TaskCategory("Utility")]
    public class VetoIfVignetteInteractableNull : VetoUtilityAction {
        [Tooltip("The VignetteInteractable to compare to null. If it is null this task will veto this behaviour.")]
        public SharedVignetteInteractable vignetteToNullCheck;

        public override void OnAwake() {
            base.OnAwake();
            if (canVeto == false) {
                canVeto = true;
            }
        }

        public override float GetUtility () {
            base.GetUtility();
            // Only a variable bound to a shared one is checked, so an unshared local value never
            // vetoes even when null. This method sets veto to true but never back to false.
            if (vignetteToNullCheck.IsShared && vignetteToNullCheck.Value == null) {
                veto = true;
            }
            return 0.0f;
        }
    }
}

using UnityEngine;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Used to add a fixed utility value to this action. Should rarely be necessary. 
    /// </summary>
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [BehaviorDesigner.Runtime.Tasks.TaskDescription("Used to add a fixed utility value to this action. Should rarely be necessary.")]
    public class AddFixedUtility : BehaviorDesigner.Runtime.Tasks.Action
    {
        public float utilityValue;

        public AddFixedUtility() : base() { }

        /// <summary>
        /// Kept within -100 to 100, the same bounds CalculateUtility clamps its total to. A
        /// disabled task adds nothing to the parent's sum.
        /// </summary>
        public override float GetUtility()
        {
            if (Disabled) {
                return 0;
            }

            return Mathf.Clamp(utilityValue, -100, 100);
        }
    }
}

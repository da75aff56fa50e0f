/*
 * Runs its children in order as a sequence and, on ending, zeroes the shared current utility and
 * clears the idle-active flag.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskDescription("Resets shared variables relating to the Idle behaviour.")]
    public class SequenceAndExitIdle : Sequence
    {
        [Tooltip("Reset Flee")]
        public SharedBool OutIsIdleActive;
        [Tooltip("Shared Current Utility")]
        public SharedFloat OutCurrentUtility = 0f;

        public override void OnEnd()
        {
            base.OnEnd();
            OutCurrentUtility.Value = 0f;
            OutIsIdleActive.Value = false;
        }

        public override void OnReset()
        {
            base.OnReset();
            OutCurrentUtility = null;
            OutIsIdleActive = null;
        }
    }
}

/*
 * Runs its children in order as a sequence and, when it ends, starts the quarry cooldown from the
 * configured duration and clears the shared in-vignette flag.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskDescription("Resets shared variables relating to the Seek Quarry behaviour.")]
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    public class SequenceAndExitSeekQuarry : Sequence
    {
        [Tooltip("Quarry Cooldown Value")]
        public SharedFloat CooldownDuration;
        [Tooltip("Reset Quarry Cooldown")]
        public SharedFloat OutCooldownTime;
        [Tooltip("Reset Vignette Status")]
        public SharedBool OutInVignette;

        public override void OnEnd()
        {
            base.OnEnd();
            // The cooldown time receives the duration's float value at exit, so a later change to
            // CooldownDuration does not alter a cooldown already set.
            OutCooldownTime.Value = CooldownDuration.Value;
            OutInVignette.Value = false;
        }

        public override void OnReset()
        {
            base.OnReset();
            CooldownDuration = null;
            OutCooldownTime = null;
            OutInVignette = null;
        }
    }
}

/*
 * Runs its children in order as a sequence and, when it ends, clears the in-vignette and
 * lower-exposure flags and zeroes the bot's quarry cooldown. OnReset unbinds the three
 * shared-variable fields.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskDescription("Resets shared variables relating to the Seek Vignette behaviour.")]
    public class SequenceAndExitSeekVignette : Sequence
    {
        [Tooltip("Reset Vignette Status")]
        public SharedBool OutInVignette;
        [Tooltip("Reset LowerExposureActive Status")]
        public SharedBool OutIsLowerExposureActive;
        [Tooltip("Clear Bot Quarry Cooldown Time - ensuring that bot can return to seeking quarry immediately, if still in range.")]
        public SharedFloat OutBotQuarryCooldown;

        public override void OnEnd()
        {
            base.OnEnd();
            OutInVignette.Value = false;
            OutIsLowerExposureActive.Value = false;
            // Writing 0 here is the opposite of the seek-quarry exit, which loads the cooldown
            // with its CooldownDuration instead.
            OutBotQuarryCooldown.Value = 0f;
        }

        public override void OnReset()
        {
            base.OnReset();
            OutInVignette = null;
            OutIsLowerExposureActive = null;
            OutBotQuarryCooldown = null;
        }
    }
}

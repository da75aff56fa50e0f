/*
 * Runs its children in order as a sequence and, when the sequence ends, clears the two shared
 * flags that mark fleeing and the flee vignette as active. The reset happens only in OnEnd, so
 * children still see both flags set while they execute.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskDescription("Resets shared variables relating to the Flee Hullabaloo behaviour and resets navmesh area weights.")]
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskCategory("EMS")]
    public class SequenceAndExitFleeHullabaloo : Sequence
    {
        [Tooltip("Reset Flee Active")]
        public SharedBool OutIsFleeActive;
        [Tooltip("Reset Flee Vignette Active")]
        public SharedBool OutIsFleeVignetteActive;

        public override void OnEnd()
        {
            base.OnEnd();
            OutIsFleeActive.Value = false;
            OutIsFleeVignetteActive.Value = false;
        }

        public override void OnReset()
        {
            base.OnReset();
            OutIsFleeActive = null;
            OutIsFleeVignetteActive = null;
        }
    }
}

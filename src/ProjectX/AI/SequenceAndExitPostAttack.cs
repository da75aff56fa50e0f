/*
 * Runs its children in order as a sequence and, when it ends, tidies up after an attack. It drops
 * the ragdolled victim reference, clears the kill-resolved, quarry-killed and quarry-ragdolled
 * flags, and decides whether to arm fleeing. The arrested flag is the only input it reads, and it
 * affects only the flee flag.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskCategory("EMS")]
    [TaskDescription("Resets shared variables relating to the Humiliate behaviour.")]
    public class SequenceAndExitPostAttack : Sequence
    {
        [Tooltip("Set ragdolled victim to null")]
        public SharedGameObject OutRagdollGO;
        [Tooltip("Disarm humiliate")]
        public SharedBool OutIsKillResolved;
        [Tooltip("Disarm humiliate")]
        public SharedBool OutIsQuarryKilled;
        [Tooltip("Disarm humiliate")]
        public SharedBool OutIsQuarryRagdolled;
        [Tooltip("Arm flee")]
        public SharedBool OutIsFleeActive;
        [Tooltip("Is Arrested")]
        public SharedBool IsArrested;

        public override void OnEnd()
        {
            base.OnEnd();
            OutRagdollGO.Value = null;
            OutIsKillResolved.Value = false;
            OutIsQuarryKilled.Value = false;
            OutIsQuarryRagdolled.Value = false;
            // Flee is armed exactly when the bot is not arrested: an IsArrested of true gives
            // false, and an IsArrested of false gives true.
            OutIsFleeActive.Value = IsArrested.Value ? false : true;
        }

        public override void OnReset()
        {
            base.OnReset();
            OutRagdollGO = null;
            OutIsKillResolved = null;
            OutIsQuarryKilled = null;
            OutIsQuarryRagdolled = null;
            OutIsFleeActive = null;
            IsArrested = null;
        }
    }
}

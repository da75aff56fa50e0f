/*
 * Runs its children in order as a sequence and, when it ends, disarms the pre-quarry attack. It
 * also zeroes the shared cooldown time by a configurable percentage chance. OnReset restores that
 * chance to 100.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskCategory("EMS")]
    [TaskDescription("Resets shared variables relating to the Pre-Attack Quarry behaviour.")]
    public class SequenceAndExitPreAttack : Sequence
    {
        [Tooltip("Disarm quarry attack")]
        public SharedBool OutArmPreQuarryAttack;
        [Tooltip("Clear Quarry Cooldown in case arming quarry attack was unsuccessful. Allows bot to fall back to seek quarry again.")]
        public SharedFloat OutCooldownTime;
        [Tooltip("% chance resetting seek-quarry cooldown [0,100]")]
        public int CooldownResetChance = 100;

        public override void OnEnd()
        {
            base.OnEnd();
            OutArmPreQuarryAttack.Value = false;
            // Random.Range with int bounds returns 0 to 99, so the clamped chance equals the
            // percentage: 100 always resets, 0 never does, and 30 resets on draws 0 to 29.
            // Out-of-range settings are clamped first, so 150 acts as 100.
            if(UnityEngine.Random.Range(0,100) < Mathf.Clamp(CooldownResetChance,0,100)) {
                OutCooldownTime.Value = 0f;
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            OutArmPreQuarryAttack = null;
            OutCooldownTime = null;
            CooldownResetChance = 100;
        }
    }
}

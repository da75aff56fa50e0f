/*
 * Runs its children in order as a sequence and writes the shared variables that drive the attack
 * behaviour around that run. Starting the sequence disarms the pre-quarry attack. Ending it clears
 * the victim, disarms the quarry attack, clears the attacking flag and loads the cooldown timer
 * with the configured cooldown amount. Children therefore still see the victim and attack flags
 * set while they execute.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskDescription("Resets shared variables relating to the Attack Quarry behaviour.")]
    [TaskCategory("EMS")]
    public class SequenceAndExitAttack : Sequence
    {
        [Tooltip("Set attack victim to null")]
        public SharedGameObject OutAttackVictim;
        [Tooltip("Disarm pre-quarry attack")]
        public SharedBool OutArmPreQuarryAttack;
        [Tooltip("Disarm quarry attack")]
        public SharedBool OutArmQuarryAttack;
        [Tooltip("Set attack state false")]
        public SharedBool OutIsAttacking;
        [Tooltip("Quarry cooldown amount")]
        public SharedFloat CooldownValue;
        [Tooltip("Assign amount to cooldown timer")]
        public SharedFloat OutCooldownVariable;

        public override void OnStart()
        {
            base.OnStart();
            OutArmPreQuarryAttack.Value = false;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            OutAttackVictim.Value = null;
            OutArmQuarryAttack.Value = false;
            OutIsAttacking.Value = false;
            // The timer gets the cooldown amount as it stands at exit; for example, a
            // CooldownValue of 5 sets OutCooldownVariable to 5.
            OutCooldownVariable.Value = CooldownValue.Value;
        }

        public override void OnReset()
        {
            base.OnReset();
            OutAttackVictim = null;
            OutArmQuarryAttack = null;
            OutIsAttacking = null;
            CooldownValue = null;
            OutCooldownVariable = null;
        }
    }
}

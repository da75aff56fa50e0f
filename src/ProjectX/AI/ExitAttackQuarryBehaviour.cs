/*
 * When the task starts, it clears the attack victim, disarms the quarry attack and copies the
 * cooldown amount into a shared timer, such as the one BotCooldown counts down.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    [TaskDescription("Resets shared variables relating to the Attack Quarry behaviour.")]
    [TaskCategory("EMS")]
    public class ExitAttackQuarryBehaviour : Action
    {
        [Tooltip("Set attack victim to null")]
        public SharedGameObject OutAttackVictim;
        [Tooltip("Disarm quarry attack")]
        public SharedBool OutArmQuarryAttack;
        [Tooltip("Quarry cooldown amount")]
        public SharedFloat CooldownValue;
        [Tooltip("Assign amount to cooldown timer")]
        public SharedFloat OutCooldownVariable;

        public override void OnStart()
        {
            base.OnStart();

            // Only the victim variable is null-checked. The disarm flag and both cooldown
            // variables must be assigned, or these assignments throw.
            if (OutAttackVictim != null)
            {
                OutAttackVictim.Value = null;
            }
            OutArmQuarryAttack.Value = false;
            OutCooldownVariable.Value = CooldownValue.Value;
        }

        public override void OnReset()
        {
            base.OnReset();

            OutAttackVictim = null;
            OutArmQuarryAttack = null;

            CooldownValue = null;
            OutCooldownVariable = null;
        }

    }
}

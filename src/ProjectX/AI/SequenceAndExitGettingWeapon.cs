/*
 * Runs its children in order as a sequence and, when it ends, starts the get-weapon cooldown and
 * clears the flag marking the get-weapon behaviour as active. OnReset unbinds all three
 * shared-variable fields.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    [TaskDescription("Resets shared variables relating to the Get Weapon behaviour.")]
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [TaskCategory("EMS")]
    public class SequenceAndExitGettingWeapon : Sequence
    {
        [Tooltip("Get Weapon Cooldown Value")]
        public SharedFloat CooldownDuration;
        [Tooltip("Reset Get Weapon Cooldown")]
        public SharedFloat OutCooldownTime;
        [Tooltip("Reset Getting Weapon")]
        public SharedBool OutIsGetWeaponActive;

        public override void OnEnd()
        {
            base.OnEnd();
            // Copies the configured duration into the cooldown time; for example, a duration of 8
            // sets the cooldown time to 8.
            OutCooldownTime.Value = CooldownDuration.Value;
            OutIsGetWeaponActive.Value = false;
        }

        public override void OnReset()
        {
            base.OnReset();
            CooldownDuration = null;
            OutCooldownTime = null;
            OutIsGetWeaponActive = null;
        }
    }
}

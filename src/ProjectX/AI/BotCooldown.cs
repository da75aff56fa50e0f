/*
 * Counts a shared cooldown timer down by each frame's elapsed time and always returns Success; the
 * timer is set and read by other tasks.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
	 
using Component = UnityEngine.Component;
 

    [TaskCategory("EMS")]
    [TaskDescription("Cooldown for specified period. Timer set and queried elsewhere.")]
    public class BotCooldown : Action
    {
        public SharedFloat OutCooldownTime;

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            if (OutCooldownTime.Value > 0.0f)
            {
                // Clamping stops the timer at zero: 0.01 left with a 0.016 frame gives 0, not
                // -0.006.
                OutCooldownTime.Value = Mathf.Clamp(OutCooldownTime.Value - Time.deltaTime, 0.0f, float.MaxValue);
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            OutCooldownTime = null;
        }
    }
}

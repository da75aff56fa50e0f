/*
 * Turns a shared cooldown timer into a utility score. The raw value is 0 while CooldownTime is
 * above zero and 1 otherwise, and that value is then mapped through the action's curve.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using SELDELOR.AI;
using SELDELOR.AI.Utility;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    /// <summary>
    /// Negate utility while in cooldown. Cooldown time pulled from global cooldown value.
    /// </summary>
    [TaskCategory("EMS/Utility")]
    [TaskDescription("Negate utility while in cooldown. Cooldown time pulled from global cooldown value.")]
    public class BotCooldownUtility : UtilityAction
    {
        public SharedFloat CooldownTime;
        public SharedFloat CooldownDuration;
        public bool CooldownOnAwake;
        public float CooldownLength;
        
        float currentUtility = 0.0f;

        public override void OnAwake()
        {
            // With CooldownOnAwake set, both shared values start at CooldownLength, so a positive
            // length makes the first checks return zero utility.
            if (CooldownOnAwake)
            {
                var timeShared = CooldownTime;
                var time = CooldownLength;

                CooldownDuration.Value = time;
                timeShared.Value = time;
            }
        }

        public override void OnReset()
        {
            CooldownTime = 0f;
            CooldownDuration = 0f;
            CooldownOnAwake = false;
            CooldownLength = 0f;
            currentUtility = 0f;
        }


        public override float GetUtility()
        {
            // A disabled task returns 0 directly, without going through the curve.
            if (Disabled)
            {
                return 0.0f;
            }
            return GetUtility(GetMyUtilityAsFloat());
        }
        float GetUtility(float value)
        {
            base.GetUtility();
            //restrict for minimum.
            if (value < 0.0f) value = 0.0f;
            return GetUtilityFromCurve(value);
        }
        float GetMyUtilityAsFloat()
        {
            // Zero counts as finished. For example, 0.5 gives 0, while 0 or -1 gives 1.
            currentUtility = CooldownTime.Value > 0.0f ? 0.0f : 1.0f;

            return currentUtility;
        }
    }
}

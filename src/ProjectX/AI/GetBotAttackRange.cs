/*
 * Behavior Designer action that writes the kill range of the bot's current weapon into a shared
 * float. OnStart caches the PlayerWeapons component. OnUpdate asks the WeaponManager singleton for
 * the kill range of the current weapon type. When randomising, it first clamps the percentage
 * bounds and then scales the range by a random factor between them. The output is zeroed before
 * anything else, so a failed update leaves 0 in the shared variable.
 */
using SELDELOR.Utils;
using ProjectX.Weapons;
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskDescription("Stores the bot's attack range using the currently held weapon. Returns Success.")]
    public class GetBotAttackRange : Action
    {

        public SharedFloat outAttackRange;

        [Tooltip("If true, range returned will be between minRangePercentage and maxRangePercentage of the weapon's actual range.")]
        public SharedBool randomiseRange = false;
        [Tooltip("The minimum percentage of this weapon's total range that it is acceptable to use. Ignored if randomiseRange is false.")]
        public SharedFloat minRangePercentage = 0.5f;
        [Tooltip("The maximum percentage of this weapon's total range that it is acceptable to use. Ignored if randomiseRange is false.")]
        public SharedFloat maxRangePercentage = 1f;

        /// <summary>
        /// Cached in OnStart. It stays null if the lookup fails, and then every update returns
        /// Failure.
        /// </summary>
        PlayerWeapons playerWeapons;

        public override void OnAwake()
		{
            base.OnAwake();

		}
        
        public override void OnStart()
        {
            base.OnStart();

            playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if(playerWeapons == null)
            {
                Debug.LogError("GetBotAttackRange::Couldn't find PlayerWeapons component!");
            }
        }

        public override TaskStatus OnUpdate()
        {
            outAttackRange.Value = 0.0f;
            if(playerWeapons == null)
            {
                return TaskStatus.Failure;
            }

            outAttackRange.Value = WeaponManager.Instance.GetKillRange(playerWeapons.CurrentWeaponType);

            if (randomiseRange.Value)
            {
                ValidateMinAndMaxRange();
                // Example: a kill range of 20 with bounds 0.5 and 1 gives a value between 10 and
                // 20.
                outAttackRange.Value *= UnityEngine.Random.Range(minRangePercentage.Value, maxRangePercentage.Value);
            }

            return TaskStatus.Success;
        }
        
        /// <summary>
        /// Restores the inspector defaults and drops the cached component, so the next OnStart
        /// looks it up again.
        /// </summary>
        public override void OnReset()
        {
            outAttackRange = null;
            randomiseRange = false;
            minRangePercentage = 0.5f;
            maxRangePercentage = 1f;
            playerWeapons = null;

            base.OnReset();
        }

        /// <summary>
        /// Clamps both bounds into 0..1 and writes them back into the shared variables, so the
        /// corrected values persist for later runs. If min still exceeds max after clamping, min
        /// becomes half of max: min 0.9 and max 0.6 turn into min 0.3 and max 0.6.
        /// </summary>
        void ValidateMinAndMaxRange()
        {
            minRangePercentage.Value = Mathf.Clamp(minRangePercentage.Value, 0.0f, 1.0f);
            maxRangePercentage.Value = Mathf.Clamp(maxRangePercentage.Value, 0.0f, 1.0f);

            if(minRangePercentage.Value > maxRangePercentage.Value)
            {
                Debug.LogWarningFormat(gameObject, "GetBotAttackRange::ValidateMinAndMaxRange - minRangePercentage ({0}) set higher than maxRangePercentage ({1}) on {2}.", 
                    minRangePercentage.Value, maxRangePercentage.Value, gameObject.name);
                minRangePercentage.Value = maxRangePercentage.Value * 0.5f;
            }
        }
    }
} // namespace ProjectX.AI

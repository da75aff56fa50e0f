/*
 * Scores whether this bot's own PlayerWeapons component reports a weapon. OnAwake looks the
 * component up once on the task's game object, and each GetUtility call turns HasWeapon into a raw
 * 1 or 0 and maps it through the action's curve. playerObject is only tested for null; the weapon
 * check reads the bot's component.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using SELDELOR.AI;
using SELDELOR.AI.Utility;
using ProjectX.Weapons;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    /// <summary>
    /// Determine utility value for check if bot has a weapon.
    /// </summary>
    [TaskDescription("Determine utility value for check if bot has a weapon.")]
    [TaskCategory("EMS/Utility")]
    public class BotHasWeaponUtility : UtilityAction
    {
        [Tooltip("The target / player we want to check if it has a weapon.")]
        public SharedGameObject playerObject;

        PlayerWeapons playerWeapons;
        float currentUtility = 0f;
        public float CurrentUtility
        {
            get { return currentUtility; }
        }

        public override void OnAwake()
        {
            base.OnAwake();
            // If the lookup fails, an error is logged and every later check yields raw 0.
            playerWeapons = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if(playerWeapons == null)
            {
                Debug.LogError("BotHasWeaponUtility::OnAwake couldn't find playerWeapons component");
            }
        }
        public override void OnStart()
        {
            currentUtility = 0f;
        }
        public override void OnReset()
        {
            playerObject = null;
            // Clearing the cached component makes later checks yield raw 0 until OnAwake assigns
            // it again.
            playerWeapons = null;
            currentUtility = 0f;
        }
        public override float GetUtility()
        {            
            if (Disabled)
            {
                return 0.0f;
            }
            // Disabled returns 0 without the curve, while missing data still passes through it.
            return GetUtility(GetMyUtilityAsFloat());
        }
        float GetUtility(float value)
        {
            base.GetUtility();
            //clamp
            if (value < 0.0f) value = 0.0f;
            return GetUtilityFromCurve(value);
        }


        float GetMyUtilityAsFloat()
        {
            currentUtility = 0.0f;
            // Any missing piece gives raw 0, so the final score is the curve's value at 0, not
            // necessarily 0.
            if (playerObject == null || playerObject.Value == null || playerWeapons == null)
            {
                return currentUtility;
            }
            //if has weapon as clamped pass value [0.0, 1.0] set as positive utility response
            if (playerWeapons.HasWeapon)
            {
                currentUtility = 1.0f;
            }
            return currentUtility;
        }
    }
}

using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using SELDELOR.AI;
using SELDELOR.AI.Utility;
using System.Collections.Generic;
using ProjectX.Player;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    /// <summary>
    /// Used to periodically (within limits) determine utility value for proximity of guards to the bot target.
    /// </summary>
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskDescription("Used to periodically (within limits) determine utility value for proximity of guards to the bot target.")]
    public class BotGuardProximityUtility : UtilityAction
    {
        [Tooltip("Maximum distance to search for nearby guards.")]
        public SharedFloat searchDistance;

        Transform thisTransform;
        PlayerSector botSector;
        float currentUtility = 0.0f;

        [Tooltip("Internally, cooldown can stop proximity test every tick.")]
        public bool UseProximityCooldown = true;
        /// <summary>
        /// Counted in GetUtility calls, not seconds.
        /// </summary>
        const int COOLDOWN_DEFAULT = 50;
        int coolDown = COOLDOWN_DEFAULT;
        int timer = 0;
        List<Guard> guards;
                
        public float CurrentUtility
        {
            get { return currentUtility; }
        }

        public override void OnAwake()
        {
            base.OnAwake();
            thisTransform = gameObject.transform;
            botSector = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerSector>(gameObject);
            if (botSector == null)
            {
                Debug.LogError("BotInPlayerSector::OnAwake couldn't find bot sector component");
            }
            // The int Range excludes its upper bound, so the cooldown is 47 to 52. The jitter
            // spreads out bots so they do not all run the full test on the same tick.
            coolDown = COOLDOWN_DEFAULT + UnityEngine.Random.Range(-3, 3);
            timer = 0;
        }
        public override void OnStart()
        {
            base.OnStart();
            //get guards
            guards = new List<Guard>(GuardManager.Instance.AllGuards.Values);
        }
        public override void OnReset()
        {
            searchDistance = null;
            botSector = null;
            currentUtility = 0.0f;
            timer = 0;
            guards = null;
        }

        /// <summary>
        /// Get utility ty units measured for the world space distace between the bot and the nearest guard
        /// </summary>
        public override float GetUtility()
        {            
            if (Disabled)
            {
                return 0.0f;
            }
            //if we're in cooldown period leave utility as is
            if (UseProximityCooldown)
            {
                if (timer == 0)
                {
                    // Setting the timer to coolDown + 1 and then decrementing leaves coolDown
                    // skipped ticks before the next full test. Skipped ticks return the cached
                    // score.
                    timer = coolDown + 1;
                    //do full test for cooldown on this tick
                    currentUtility = GetUtility(GetMyUtilityAsFloat());
                }
                timer--;
                //otherwise skip
            }
            else
            {
                currentUtility = GetUtility(GetMyUtilityAsFloat());
            }
            return currentUtility;
        }



        /// <summary>
        /// Get utility value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        float GetUtility(float value)
        {
            base.GetUtility();
            //clamp to legal utility
            if (value < 0.0f) value = 0.0f;
            return GetUtilityFromCurve(value);
        }
        /// <summary>
        /// Get utility measured for the world space distace between the bot and the nearest guard
        /// </summary>
        float GetMyUtilityAsFloat()
        {            
            return IsGuardClose();
        }


        /// <summary>
        /// Normalised distance to the nearest guard within search distance
        /// </summary>
        /// <returns></returns>
        float IsGuardClose()
        {
            //default
            float noGuardClose = 1.0f;

            // An empty guard list gives 1, the same as no guard within range. A guard
            // standing on the bot gives 0.
            if (guards == null || guards.Count == 0) return noGuardClose;
            // Throws if searchDistance is unassigned.
            float maxSearchDistance = (searchDistance.Value * searchDistance.Value);
            float minDistance = maxSearchDistance;
            //iterate through guards in guard manager
            for (int i = 0; i < guards.Count; i++)
            {                
                Guard target = guards[i];
                float currentDistance = Vector3.SqrMagnitude(thisTransform.position - target.transform.position);
                //ignore far targets
                if (currentDistance >= maxSearchDistance)
                {                    
                    continue;
                }
                //if we're going for the closest, we want the min distance
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                }                
            }
            //produce normalised value if one was found
            if (minDistance < maxSearchDistance)
            {
                // A guard 5 away with a search distance of 20 gives 0.25.
                return Mathf.Sqrt(minDistance) / Mathf.Sqrt(maxSearchDistance);
            }
            //if no distance was checked, distance will be using max search distance, min distance was never found
            //overruling the max distance
            return noGuardClose;
        }
    }
}

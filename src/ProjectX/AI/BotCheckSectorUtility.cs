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
    /// Determine utility value for check if in same sector as target.
    /// </summary>
    [TaskDescription("Determine utility value for check if in same sector as target.")]
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class BotCheckSectorUtility : UtilityAction
    {
        [Tooltip("The target / quarry we want to check if we're in the same sector as.")]
        public SharedGameObject QuarryGO;
        PlayerSector botSector;
        float currentUtility = 0f;
        public float CurrentUtility
        {
            get { return currentUtility; }
        }

        public override void OnAwake()
        {
            base.OnAwake();
            botSector = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerSector>(gameObject);
            if (botSector == null)
            {
                Debug.LogError("BotInPlayerSector::OnAwake couldn't find bot sector component");
            }
        }

        /// <summary>
        /// Set initial utility value.
        /// </summary>
        public override void OnStart()
        {
            //set as min utility
            currentUtility = 0f;
        }

        public override void OnReset()
        {
            QuarryGO = null;
            // This clears the component reference, so after a reset the score stays 0 until
            // OnAwake runs again.
            botSector = null;
            currentUtility = 0f;
        }


        /// <summary>
        /// Get utility
        /// </summary>
        public override float GetUtility()
        {
            if (Disabled)
            {
                return 0.0f;
            }
            return GetUtility(GetMyUtilityAsFloat());
        }
        /// <summary>
        /// Get utility value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        float GetUtility(float value)
        {
            base.GetUtility();
            //restrict for minimum.
            if (value < 0.0f) value = 0.0f;

            return GetUtilityFromCurve(value);
        }

        /// <summary>
        /// Check utility
        /// </summary>
        /// <returns></returns>
        float GetMyUtilityAsFloat()
        {
            currentUtility = 0.0f;
            //check target
            if (QuarryGO == null || QuarryGO.Value == null || botSector == null)
            {
                return currentUtility;
            }
            //get the quarry's sector component
            PlayerSector hunterSector = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerSector>(QuarryGO.Value);
            if (hunterSector == null)
            {
                Debug.LogError("BotCheckSectorUtility::GetMyUtilityAsFloat couldn't find player sector component");
                return currentUtility;
            }            
            // A player can belong to several sectors at once, so any overlap counts. The check is
            // O(n*m) but the lists are expected to be short.
            List<SECTR_Sector> botSectors = botSector.PlayerMember.Sectors;
            List<SECTR_Sector> quarrySectors = hunterSector.PlayerMember.Sectors;
            //if the bot shares a sector with quarry, return max utility value
            for (int j = 0; j < botSectors.Count; j++)
            {
                for (int i = 0; i < quarrySectors.Count; i++)
                {
                    //check if player current sector shares the given game object current sector
                    if (botSectors[j] == quarrySectors[i])
                    {
                        currentUtility = 1.0f;
                        return currentUtility;
                    }
                }
            }
            //if none found return zero utility value
            return currentUtility;
        }
    }
}

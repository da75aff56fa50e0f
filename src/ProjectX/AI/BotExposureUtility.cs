using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using SELDELOR.AI;
using SELDELOR.AI.Utility;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    /// <summary>
    /// Used to periodically (within limits) determine utility value for bot's current exposure.
    /// </summary>
    [TaskDescription("Used to periodically (within limits) determine utility value for bot's current exposure.")]
    [TaskCategory("EMS/Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    public class BotExposureUtility : UtilityAction
    {
        [Tooltip("Bot's current exposure.")]
        public SharedFloat currentExposure;
       
        public override void OnReset()
        {
            currentExposure = null;         
        }

        float currentUtility = 0.0f;
        public float CurrentUtility
        {
            get { return currentUtility; }
        }
        /// <summary>
        /// Get utility follows a curve relative to it's value.
        /// </summary>
        /// <returns>float</returns>
        public override float GetUtility()
        {
            //get utility response
            currentUtility = GetUtility(GetMyUtilityAsFloat());
            return currentUtility;
        }


        /// <summary>
        /// Get utility from set utility value.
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
        float GetMyUtilityAsFloat()
        {
            return NormaliseExposure();
        }

        /// <summary>
        /// Normalise exposure value to fit within delegate utility check
        /// </summary>
        /// <returns></returns>
        float NormaliseExposure()
        {
            //exposure within zero - 100%
            float orig = Mathf.Clamp01( currentExposure.Value / 100f );
            return orig;
        }
    }
}

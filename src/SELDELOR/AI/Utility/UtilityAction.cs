using UnityEngine;

namespace SELDELOR.AI.Utility {

    public abstract class UtilityAction : VetoUtilityAction
    {
        /// <summary>
        /// The default curve maps 0 to 0 and 1 to 1 linearly.
        /// </summary>
        public AnimationCurve utilityCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float curveMultiplier = 1;

        protected UtilityAction() : base() { }

        protected float GetUtilityFromCurve(bool flag)
        {
            return GetUtilityFromCurve(flag ? 1 : 0);
        }

        protected float GetUtilityFromCurve(float x)
        {
            // Clamped to the parent's -100 to 100 bounds. For example, 0.5 × 300 = 150 becomes
            // 100.
            return Mathf.Clamp(utilityCurve.Evaluate(x) * curveMultiplier, -100, 100);
        }
    }
}

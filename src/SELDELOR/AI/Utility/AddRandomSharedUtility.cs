using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Used to periodically add a random (within limits) shared utility value to this action.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskDescription("Used to periodically add a random (within limits) shared utility value to this action.")]
    public class AddRandomSharedUtility : Action
    {
        /// <summary>
        /// Both range ends are inclusive. The roll is not clamped here, so only the parent's clamp
        /// limits a value outside -100 to 100.
        /// </summary>
        public float minUtility;
        public float maxUtility = 20;
        public float minSecondsUntilRandomise = 5;
        public float maxSecondsUntilRandomise = 20;
        [Tooltip("Shared Current Utility")]
        public SharedFloat OutCurrentUtility = 0;
        

        public AddRandomSharedUtility() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            // With no shared variable bound, randomising never starts and GetUtility always
            // returns 0.
            if (OutCurrentUtility == null) {
                return;
            }

            OutCurrentUtility.Value = 0;

            StartCoroutine(RandomiseUtility());
        }

        public override float GetUtility()
        {
            if (Disabled) {
                return 0;
            }

            if (OutCurrentUtility == null) {
                return 0;
            }
            
            return OutCurrentUtility.Value;
        }

        private IEnumerator RandomiseUtility()
        {
            while (true) {

                // Written to the shared variable so other tasks can read the current roll. With
                // the defaults it is 0 to 20, re-rolled every 5 to 20 seconds.
                OutCurrentUtility.Value = UnityEngine.Random.Range(minUtility, maxUtility);

                yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(minSecondsUntilRandomise, maxSecondsUntilRandomise));
            }
        }
    }
}

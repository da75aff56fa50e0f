using System.Collections;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Used to periodically add a random (within limits) utility value to this action.
    /// </summary>
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [BehaviorDesigner.Runtime.Tasks.TaskDescription("Used to periodically add a random (within limits) utility value to this action.")]
    public class AddRandomUtility : BehaviorDesigner.Runtime.Tasks.Action
    {
        public float minUtility;
        public float maxUtility = 20;
        public float minSecondsUntilRandomise = 5;
        public float maxSecondsUntilRandomise = 20;

        /// <summary>
        /// Re-rolled by the coroutine started in OnAwake, which loops for the task's lifetime.
        /// </summary>
        private float currentUtility;
        public float _INFO_currentUtility;

        public AddRandomUtility() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            StartCoroutine(RandomiseUtility());
        }

        public override float GetUtility()
        {
            if (Disabled) {
                return 0;
            }

            return currentUtility;
        }

        private IEnumerator RandomiseUtility()
        {
            while (true) {

                currentUtility = UnityEngine.Random.Range(minUtility, maxUtility);
                // Mirrors the private value into a public field so the current roll can be seen in
                // the inspector.
                _INFO_currentUtility = currentUtility;
                
                // The next re-roll comes after a random delay between the two limits, 5 to 20
                // seconds with the defaults.
                yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(minSecondsUntilRandomise, maxSecondsUntilRandomise));
            }
        }
    }
}

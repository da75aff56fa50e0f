using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// A Sequence whose score is the clamped sum of its children's scores. Any veto forces the
    /// score to -100.
    /// </summary>
    public class CalculateUtility : Sequence
    {
        public const float minUtility = -100;
        public const float maxUtility = 100;

        public float _INFO_currentUtility;

        private bool running;
        public bool Running {
            get {
                return running;
            }
        }

        public bool debug_forceMaxUtility;

        public CalculateUtility() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            // Only direct children are registered, so helpers nested deeper keep a null parent.
            for (int i = 0; i < children.Count; i++) {
                UtilityHelperAction UtilityHelperAction = children[i] as UtilityHelperAction;
                if (UtilityHelperAction != null) {
                    UtilityHelperAction.RegisterParent(this);
                }
            }
        }

        public override float GetUtility()
        {
            if (Disabled) {
                return minUtility;
            }

            float currentUtility = 0;

            bool veto = false;

            for (int i = 0; i < children.Count; i++) {
                // Every child's score is added, including a child that goes on to veto; the veto
                // then overrides the total.
                currentUtility += children[i].GetUtility();

                VetoUtilityAction vetoAction = children[i] as VetoUtilityAction;
                if (vetoAction != null) {
                    if (vetoAction.HasVetod()) {

                        veto = true;
                        // Later children are not evaluated once a veto is found.
                        break;
                    }
                }
            }

            if (veto) {
                // A veto also clears the debug force flag.
                debug_forceMaxUtility = false;
                currentUtility = minUtility;
            }
            else {
                currentUtility = UnityEngine.Mathf.Clamp(currentUtility, minUtility, maxUtility);
            }

            _INFO_currentUtility = currentUtility;
            return currentUtility;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Read through Running by AntiRepeatUtility and InertiaUtility.
            running = true;
        }

        public override void OnEnd()
        {
            base.OnEnd();

            running = false;
        }
    }
}

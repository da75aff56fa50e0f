using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SELDELOR.AI.Utility
{
    /// <summary>
    /// Vetos this action if the supplied SharedBool is true.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if the supplied SharedBool is true.")]
    public class VetoIfTrueWithChanceFail : VetoUtilityAction
    {
        [SerializeField]
        [Tooltip("The bool to check. If it is true this task will veto this behaviour (taking into account the set chance to fail veto'ing).")]
        private SharedBool boolToCheck;


        /// <summary>
        /// Seconds left during which the last decision is repeated instead of re-rolled.
        /// </summary>
        private float cooldown = 0.0f;
        private bool cooldownVetoValue = false;
        [SerializeField]
        [Tooltip("% chance that veto will fail i.e. guard can see me but I ignore this. Range [0, 100]")]
        private int chanceVetoFails = 10;
        [SerializeField]
        [Tooltip("Cooldown time between checks, after a possible veto.")]
        private int cooldownVetoPasses = 5;
        [SerializeField]
        private int cooldownVetoFails = 10;

        public VetoIfTrueWithChanceFail() : base(){}

        public override void OnAwake()
        {
            base.OnAwake();

            cooldownVetoPasses = Mathf.Clamp(cooldownVetoPasses, 0, 100);
            chanceVetoFails = Mathf.Clamp(chanceVetoFails, 0, 100);

            if (!canVeto) {
                canVeto = true;
            }
        }

        public override float GetUtility()
        {
            base.GetUtility();

            // During cooldown the previous decision is reused, and the timer counts down by frame
            // time on each call.
            if (cooldown > 0.0f) {
                cooldown -= Time.deltaTime;
                veto = cooldownVetoValue;
                return 0.0f;
            }

            // When the bool is false or unbound, no cooldown starts and the veto stays cleared.
            cooldownVetoValue = false;
            if (boolToCheck.IsShared) {

                if(boolToCheck.Value == true)
                {

                    // The int Range excludes 101, giving 0 to 100. With chanceVetoFails at 10, the
                    // veto holds for 90 of the 101 possible rolls.
                    veto = cooldownVetoValue = UnityEngine.Random.Range(0, 101) > chanceVetoFails;

                    // The cooldown length depends on the outcome. With the defaults it is 5 s
                    // after a veto and 10 s after a failed one.
                    cooldown = veto ? cooldownVetoPasses : cooldownVetoFails;
                }
            }

            return 0.0f;
        }
    }
}

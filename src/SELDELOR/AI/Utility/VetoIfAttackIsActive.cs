namespace SELDELOR.AI.Utility
{
    using Utility = Opsive.ThirdPersonController.Utility;
    using BehaviorDesigner.Runtime.Tasks;
    using ProjectX.Abilities;
    using Opsive.ThirdPersonController;

    /// <summary>
    /// Vetos this action if a bot's 'Attack' ability is currently active.
    /// </summary>
    [TaskCategory("Utility")]
    [TaskDescription("Vetos this action if a bot's 'Attack' ability is currently active.")]
    public class VetoIfAttackIsActive : VetoUtilityAction
    {
        XPlayerAttack xPlayerAttack;

        public VetoIfAttackIsActive() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            // Looked up once. If the component is absent, this task never vetoes.
            xPlayerAttack = Utility.GetComponentForType<XPlayerAttack>(gameObject);
            
            // canVeto is forced on, so the inspector setting cannot turn this veto off.
            if (!canVeto) {
                canVeto = true;
            }
        }

        public override float GetUtility()
        {
            base.GetUtility();

            veto = false;

            if ( xPlayerAttack != null) {
                if (xPlayerAttack.IsActive) {
                    veto = true;
                }
            }

            // Contributes nothing to the score and only raises or clears the veto.
            return 0;
        }
    }
}

namespace SELDELOR.AI.Utility 
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Utility")]
    [BehaviorDesigner.Runtime.Tasks.TaskDescription("Vetos this action if the supplied float is not 0.")]
    public class VetoIfNotZero_Float : VetoUtilityAction
    {
        [BehaviorDesigner.Runtime.Tasks.RequiredField()]
        public BehaviorDesigner.Runtime.SharedFloat valueToCheck;

        public VetoIfNotZero_Float() : base() { }

        public override void OnAwake()
        {
            base.OnAwake();

            // Forced on regardless of the inspector value.
            if (!canVeto) {
                canVeto = true;
            }
        }

        public override float GetUtility()
        {
            base.GetUtility();

            // Exact comparison, so any non-zero value, however small (e.g. 0.0001), vetoes.
            if (valueToCheck.Value != 0) {
                veto = true;
            }

            return 0;
        }
    }
}

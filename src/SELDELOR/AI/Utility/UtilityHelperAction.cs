namespace SELDELOR.AI.Utility {

    public abstract class UtilityHelperAction : VetoUtilityAction
    {
        /// <summary>
        /// Set only by CalculateUtility.OnAwake for its direct children, and null otherwise.
        /// </summary>
        protected CalculateUtility parentTask;

        protected UtilityHelperAction() : base() { }

        public void RegisterParent(CalculateUtility parent)
        {
            this.parentTask = parent;
        }
    }
}

/*
 * Conditional comparing two shared vignette variables: both null succeeds, only the first null
 * fails, and otherwise Equals decides, so a non-null first value against a null second fails.
 */
namespace ProjectX.AI
{
    using ProjectX.Abilities;
	using BehaviorDesigner.Runtime;
	using BehaviorDesigner.Runtime.Tasks;

	[TaskCategory("ProjectX/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class CompareSharedVignettes : Conditional
	{
		[TooltipAttribute("The first variable to compare")]
		public SharedVignetteInteractable variable;
		[TooltipAttribute("The variable to compare to")]
		public SharedVignetteInteractable compareTo;

		public override TaskStatus OnUpdate()
		{
			// The null cases are handled first because Equals is called on the first value.
			if (variable.Value == null && compareTo.Value != null) {
				return TaskStatus.Failure;
			}
			if (variable.Value == null && compareTo.Value == null) {
				return TaskStatus.Success;
			}

			return variable.Value.Equals(compareTo.Value) ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			// Both fields are left unbound, and OnUpdate reads them, so they must be assigned
			// again before use.
			variable = null;
			compareTo = null;
		}
	}
}

/*
 * Behavior tree action that copies the Vignette ability's TargetVignette into a shared variable
 * for later tasks. The ability is cached once in OnAwake. OnUpdate fails if the ability is
 * missing. It also fails if the result is null and canBeNull is false.
 */
using ProjectX.Abilities;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;

namespace ProjectX.AI
{
    [TaskDescription("Gets the vignette this character is currently using.")]
    [TaskCategory("ProjectX/Interactions")]
    public class GetCurrentlyUsedVignette : Action
    {
        [RequiredField]
        public SharedVignetteInteractable outVignetteInteractable;
        /// <summary>
        /// Defaults to true, so a character with no current vignette still succeeds and simply
        /// outputs null.
        /// </summary>
        public BehaviorDesigner.Runtime.SharedBool canBeNull = true;

        private Vignette vignetteAbility;

        public override void OnAwake()
        {
            base.OnAwake();
            vignetteAbility = Utility.GetComponentForType<Vignette>(gameObject);
        }
        public override TaskStatus OnUpdate()
        {
            if (vignetteAbility == null)
            {
                return TaskStatus.Failure;
            }

            // The output is written before the null check, so even on failure the shared variable
            // ends up holding null rather than a stale vignette.
            outVignetteInteractable.Value = vignetteAbility.TargetVignette;
            if (!canBeNull.Value && outVignetteInteractable.Value == null)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}

/*
 * Hands a ragdoll target to the bot's XHumiliate before the humiliate ability runs. OnUpdate takes
 * the RagdollInteractable from the target object itself and the XHumiliate from the bot's own
 * GameObject. It then passes the first to XHumiliate.BotSetInteractable. Any missing piece returns
 * Failure before XHumiliate is touched.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using ProjectX.Abilities;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX/Abilities")]
    [TaskDescription("Updates Bot->XHumiliate's ragdollInteractible variable to the specified object and returns Success. Used prior to running Humiliate ability.")]
    public class SetBotRagdollInteractible : Action
    {
        [Tooltip("The value to set the Bot->XHumiliate's ragdollInteractible to.")]
        public SharedGameObject targetGameObject;

        public override TaskStatus OnUpdate()
        {
            // The SharedGameObject itself is null after OnReset, so both it and its value are
            // checked.
            if ((targetGameObject == null) || (targetGameObject.Value == null) )
            {
                return TaskStatus.Failure;
            }

            // GetComponent searches only the target object, not its parents or children.
            RagdollInteractable interactable = targetGameObject.Value.GetComponent<RagdollInteractable>();
            if (interactable == null)
            {
                Debug.Log("RunHumiliateForDuration->StartHumiliate: target doesn't have RagdollInteractable");
                return TaskStatus.Failure;
            }

            XHumiliate humiliate = gameObject.GetComponentForType<XHumiliate>();

            if (humiliate == null)
            {
                Debug.Log("RunHumiliateForDuration->StartHumiliate: bot doesn't have XHumiliate");
                return TaskStatus.Failure;
            }

            humiliate.BotSetInteractable(interactable);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            targetGameObject = null;
        }
    }
}

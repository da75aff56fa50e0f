/*
 * Decorator that keeps a corpse's ragdoll counted as interacted with for as long as this node
 * runs. OnStart finds the XRagdoll on the shared corpse object, increments its interactor count
 * and, if alsoPreventHumiliate is set, disables humiliation. OnEnd decrements the count again. The
 * ragdoll field carries the reference from start to end, so each increment is paired with one
 * decrement.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using ProjectX.Ragdoll;
using Opsive.ThirdPersonController;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX")]
    public class DelayCorpseDespawn : Decorator
    {
        [Tooltip("Should triggering this node prevent his corpse from being humiliated?")]
        public SharedBool alsoPreventHumiliate = true;

        [Tooltip("The corpse we want to prevent from despawning.")]
        [RequiredField]
        public SharedGameObject corpseGO;

        private XRagdoll ragdoll;

        public override void OnStart()
        {
            base.OnStart();

            if (corpseGO.Value != null) {
                ragdoll = Utility.GetComponentForType<XRagdoll>(corpseGO.Value);
                if (ragdoll != null) {
                    ragdoll.IncrementInteractors();
                    if (alsoPreventHumiliate.Value) {
                        ragdoll.EnableHumiliate(false);
                    }
                } else {
                    Debug.LogFormat("{0} activated DelayCorpseDespawn node, but corpse object ({1}) had no ragdoll component?", gameObject.name, corpseGO.Value.name);
                }
            } else {
                Debug.LogFormat("{0} activated DelayCorpseDespawn node, but supplied no corpse object.", gameObject.name);
                // Clearing the field matters because OnStart can run again on a later activation.
                // Without it, a ragdoll left over from the previous run would be decremented in
                // OnEnd with no matching increment.
                ragdoll = null;
            }
        }

        public override void OnEnd()
        {
            base.OnEnd();

            // Only decrements when OnStart found a ragdoll, so a missing corpse or component
            // leaves the count untouched. Humiliation is not re-enabled here.
            if (ragdoll != null) {
                ragdoll.DecrementInteractors();
            }
        }
    }
}

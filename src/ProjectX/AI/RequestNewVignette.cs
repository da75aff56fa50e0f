/*
 * Behavior tree action that asks the scene's NPCManager singleton to assign a new vignette to this
 * NPC. The request is identified by the NPC's network id and carries an urgent flag. It succeeds
 * as soon as the request is sent, without waiting for an assignment, and fails only when no
 * manager exists.
 */
using BehaviorDesigner.Runtime.Tasks;
using SELDELOR.AI;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    public class RequestNewVignette : Action
    {
        public bool debug;
        public SharedBool urgent = false;

        /// <summary>
        /// Resolved once in OnAwake; a missing NPC is only logged there, and the task itself does
        /// not check it again.
        /// </summary>
        private NPC npc;

        public override void OnAwake()
        {
            base.OnAwake();
            npc = Utility.GetComponentForType<NPC>(gameObject);
            if (npc == null)
            {
                UnityEngine.Debug.LogErrorFormat(gameObject, "RequestNewVignette::OnAwake - No NPC component present on {0}! Cannot use this action.", gameObject.name);
            }
        }
        public override TaskStatus OnUpdate()
        {
            if (NPCManager.Instance == null)
            {
                UnityEngine.Debug.LogErrorFormat(gameObject, "RequestNewVignette::OnUpdate - No NPC Manager present in scene! {0} cannot request new Vignette.", gameObject.name);
                return TaskStatus.Failure;
            }

            // Passing gameObject as the log context lets selecting the message in the Unity
            // console highlight this NPC.
            if (debug) UnityEngine.Debug.LogFormat(gameObject, "{0} is requesting a new vignette from the manager. Urgent = {1}", gameObject.name, urgent.Value);
            // The network id value is what the manager uses to tell requesting NPCs apart.
            NPCManager.Instance.RequestNewVignette(npc.netId.Value, urgent.Value);
            return TaskStatus.Success;
        }
    }
}

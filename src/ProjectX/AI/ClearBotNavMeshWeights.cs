/*
 * Resets the bot's NavMesh area costs through the BotPathHelper found when the task awakes, then
 * returns Success whether or not that helper was found.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

using Component = UnityEngine.Component;


    [TaskCategory("EMS")]
    [RequireComponent(typeof(BotPathHelper))]
    public class ClearBotNavMeshWeights : Action
    {
        private BotPathHelper thisBot;

        public override void OnAwake()
        {
            base.OnAwake();
            thisBot = GetComponent<BotPathHelper>();
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            // If no BotPathHelper was found, the cost reset is skipped without any log message,
            // yet the task still reports Success.
            if(thisBot != null)
            {
                thisBot.ResetNavMeshAreaCosts();
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            thisBot = null;
        }
    }
}

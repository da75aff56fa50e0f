using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    /// <summary>
    /// Sets start node on <BotPathHelper> on player bot so it can 
    /// track starting point for finding associated moves on path
    /// </summary>
    [RequireComponent(typeof(BotPathHelper))]
    [TaskCategory("EMS")]
    public class SetStartNode : Action
    {     
        [Tooltip("Seek start-nNode")]
        public SharedVector3 OutStartNode;
        
        private BotPathHelper thisBot;

        public override void OnAwake()
        {
            base.OnAwake();
            thisBot = this.GetComponent<BotPathHelper>();            
        }

        public override void OnStart() 
        {
            base.OnStart();
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            // Copies whatever the helper holds; if it has not been replaced, this is the bot's
            // position when it woke.
            OutStartNode.Value = thisBot.StartNode;
            return TaskStatus.Success;
        }

        public override void OnReset() {
            // Reset the public properties back to their original values
            OutStartNode = null;
        }
    }
}

/*
 * Passes the bot's next altered-path corner from BotPathHelper to the behaviour tree through
 * OutNextNode, with OutIsLastNode marking the destination corner. Each update advances the
 * helper's corner index, so repeated runs walk the path in order.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    /// <summary>
    /// Assigns the 'next' corner on the bot's pre-defined path for target for sprint task.
    /// </summary>
    [TaskDescription("Pulls next node on current path.")]
    [TaskCategory("EMS")]
    public class SetNextPathNode : Action
    {      
        [RequiredField]
        public SharedVector3 OutNextNode;
        [Tooltip("Used to highlight last section of variant path.")]
        public SharedBool OutIsLastNode;
        
        private BotPathHelper thisBot;

        public override void OnAwake()
        {
            base.OnAwake();

            thisBot = this.GetComponent<BotPathHelper>();            
        }

        public override TaskStatus OnUpdate()
        {
            if (thisBot == null)
            {
                Debug.LogWarning("No BotHelper component found");
                return TaskStatus.Failure;
            }

            bool isLastNode = false;
            OutNextNode.Value = thisBot.GetNextCornerOnPath(out isLastNode);
            // BotPathHelper returns Vector3.zero when there is no path or every corner has already
            // been handed out, so zero means failure. A real corner lying exactly at the world
            // origin is treated the same way.
            if (OutNextNode.Value == Vector3.zero)
            {
                OutIsLastNode.Value = false;
                return TaskStatus.Failure;
            }

            OutIsLastNode.Value = isLastNode;
            return TaskStatus.Success;
        }

        public override void OnReset() {
            // Reset the public properties back to their original values
            OutNextNode = null;
        }
    }
}

/*
 * Seek-based movement task that holds the agent in place while canMove is false. It reports
 * Running during that time, so the tree keeps waiting instead of failing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX/Movement")]
    [TaskDescription("Same as Pursue in BD Movement Pack, except it will prevent the agent from moving if CanMove is false.")]
    public class XPursue : Seek
    {
        [RequiredField]
        public SharedBool canMove;
        
        public override TaskStatus OnUpdate()
        {
            if (!canMove.Value)
            {
                // Stop halts the underlying agent; returning Running keeps the task alive so
                // movement resumes once canMove becomes true.
                Stop();
                return TaskStatus.Running;
            }

            return base.OnUpdate();
        }
    }
}

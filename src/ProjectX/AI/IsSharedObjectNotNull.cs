/*
 * Action used as a condition. It succeeds when the bound shared game object variable exists and
 * holds an object, and fails otherwise.
 */
using ProjectX.Weapons;
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    public class IsSharedObjectNotNull : Action
    {

        /// <summary>
        /// An unbound variable and an empty value both lead to Failure.
        /// </summary>
        public SharedGameObject SharedOjectNullCheck;

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();
            if (SharedOjectNullCheck == null || SharedOjectNullCheck.Value == null)
            {
                return TaskStatus.Failure;
            }
            else
            {
                return TaskStatus.Success;
            }
        }
    }
}

/*
 * Turns a guard's sight on or off by passing enableSight to the GuardSight component fetched on
 * awake. If that component is missing, the task logs a message and fails.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
    [TaskCategory("ProjectX/Security")]
    [TaskDescription("Turns the guard's GuardSight script on or off as requested.")]
    public class ToggleGuardSight : Action {
        [Tooltip("Should this guard's sight be enabled or disabled?")]
        public SharedBool enableSight = true;
        //Our GuardSight script
        private GuardSight sight;

        // Get the GuardSight reference on awake
        public override void OnAwake() {
            // The lookup is not repeated, so if no GuardSight is found here, sight stays null and
            // every update logs and returns Failure.
            sight = Utility.GetComponentForType<GuardSight>(gameObject);
        }
        
        // Ensure we have a sight then toggle it
        public override TaskStatus OnUpdate()
        {
            if(sight == null)
            {
                Debug.LogFormat (gameObject,"ToggleGuardSight::OnUpdate - {0} does not have a GuardSight component!", gameObject.name);
                return TaskStatus.Failure;
            }
            // enableSight is read on each update, so a change made elsewhere takes effect the next
            // time the task runs.
            sight.ToggleSight (enableSight.Value);
            return TaskStatus.Success;
        }
    }
}

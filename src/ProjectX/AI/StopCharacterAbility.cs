/*
 * Stops a named ability on a target character through its CharacterAbilities controller. The
 * target defaults to this task's GameObject. The controller and ability are looked up only when
 * the target differs from the one used last time; otherwise the cached ones are reused. When
 * several abilities share the named type, priorityIndex picks the one whose Index matches, and -1
 * picks the first. A stop request is then sent with forceStop, and the task returns Success
 * whatever the outcome of that request.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI
{
    using BehaviorDesigner.Runtime.Tasks;
    using Opsive.ThirdPersonController;
    using Opsive.ThirdPersonController.Abilities;
    using UnityEngine;

    using Component = UnityEngine.Component;
    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    using ProjectX.Abilities;

    using SharedGameObject = BehaviorDesigner.Runtime.SharedGameObject;
    using SharedString     = BehaviorDesigner.Runtime.SharedString    ;
    using SharedInt        = BehaviorDesigner.Runtime.SharedInt;
    using SharedBool       = BehaviorDesigner.Runtime.SharedBool;

    [TaskDescription("Tries to stop the character ability.")]
    [TaskIcon("Assets/Behavior Designer/Third Party/Third Person Controller/Editor/Icon.png")]
    [TaskCategory("ProjectX/Abilities")]
    public class StopCharacterAbility : Action
    {
        
        [Tooltip("A reference to the agent. If null it will be retrieved from the current GameObject.")]
        public SharedGameObject targetGameObject;
        [Tooltip("The name of the ability to stop.")]
        [BehaviorDesigner.Runtime.Tasks.ThirdPersonController.AbilityDrawer]
        public SharedString abilityType;
        // If multiple abilities of the ability type are found, choose one by this index.
        [Tooltip("If multiple abilities types are found, the priority index can be used to specify which ability should be stopped")] 
        public SharedInt priorityIndex = -1;
        /// <summary>
        /// Passed unchanged to ServerTryStopAbility as its force flag.
        /// </summary>
        public SharedBool forceStop = false;

        /// <summary>
        /// Holds the last target the lookup succeeded for. Comparing against it avoids repeating
        /// the GetComponents calls on every update.
        /// </summary>
        private GameObject prevTarget;
        private CharacterAbilities controller;
        private Ability ability;

        public override TaskStatus OnUpdate()
        {
            // The target can change at run-time so the ability should always be retrieved if this is the case.
            var currentGameObject = GetDefaultGameObject(targetGameObject.Value);
            if (currentGameObject != prevTarget)
            {
                controller = currentGameObject.GetComponentInParent<CharacterAbilities>();
                // Returning here leaves prevTarget unchanged, so the lookup and this error repeat
                // on every update while the target has no controller.
                if (controller == null) {
                    Debug.LogErrorFormat(currentGameObject,"StopCharacterAbility::OnUpdate - {0} has no CharacterAbilities component. Cannot stop {1}.",currentGameObject.name,abilityType.Value);
					return TaskStatus.Failure;
				}

                // abilityType must hold a type name that System.Type.GetType can resolve from
                // here. That means an assembly-qualified name, unless the type is in the calling
                // assembly or mscorlib.
                System.Type type = System.Type.GetType(abilityType.Value);
                Component[] abilities = controller.GetComponents(type);
                // When an index is given and no ability has it, this.ability stays null.
                this.ability = null;
                if(abilities.Length > 1){ // Handle mutiple abilities of one type!
                    if(priorityIndex.Value != -1){
                        foreach(Component c in abilities){
                            Ability ability = c as Ability;
                            if(ability.Index == priorityIndex.Value){
                                this.ability = ability;
                                break;
                            }
                        }
                    }else{
                        this.ability = abilities[0] as Ability;
                    }
                }else if(abilities.Length == 1){
                    this.ability = abilities[0] as Ability;
                }
                // prevTarget is set even when no ability matched. Later updates therefore skip the
                // lookup and keep failing at the null check below until the target changes.
                prevTarget = currentGameObject;
            } // if

            if (ability == null) {
                Debug.LogErrorFormat(currentGameObject,"StopCharacterAbility::OnUpdate - {0} has no {1} ability. Cannot stop.",currentGameObject.name,abilityType.Value);
				return TaskStatus.Failure;
            }
            // Try to stop the ability.
            controller.ServerTryStopAbility(ability, forceStop.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            targetGameObject = null;
            abilityType = string.Empty;
            // Reset does not touch forceStop or the cached target, controller and ability.
            priorityIndex = -1;
        }
    }
}

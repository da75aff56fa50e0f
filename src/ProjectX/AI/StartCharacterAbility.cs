/*
 * Starts a character ability once per tick and reports the outcome immediately, with no waiting or
 * stopping. OnUpdate resolves the CharacterAbilities component on the target or its ancestors, and
 * the Ability instance named by abilityType. It caches both with prevTarget, so a repeat run on
 * the same target skips the lookups. The chosen ability goes to ServerTryStartAbility, whose
 * result becomes Success or Failure.
 */
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Abilities.Services;
using Opsive.ThirdPersonController.Traits;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;
using Opsive.ThirdPersonController.Wrappers;
using ProjectX.Abilities;

namespace ProjectX.AI
{
    [TaskDescription("Tries to start the character ability.")]
    [TaskIcon("Assets/Behavior Designer/Third Party/Third Person Controller/Editor/Icon.png")]
    [TaskCategory("ProjectX/Abilities")]
    public class StartCharacterAbility : Action
    {
        public bool debug = false; // should we be sending debug info to Console?

        [Tooltip("A reference to the agent. If null it will be retrieved from the current GameObject.")]
        public SharedGameObject targetGameObject;
        [BehaviorDesigner.Runtime.Tasks.ThirdPersonController.AbilityDrawer]
        [Tooltip("The name of the ability to start.")]
        public SharedString abilityType;
        /// <summary>
        /// -1 picks the first matching component; any other value picks the ability whose Index
        /// equals it.
        /// </summary>
        [Tooltip("If multiple abilities types are found, the priority index can be used to specify which ability should be started")]
        public SharedInt priorityIndex = -1;

        /// <summary>
        /// Kept across runs and not cleared by OnReset, so the cached ability is reused until the
        /// target changes.
        /// </summary>
        private GameObject prevTarget = null;
        private CharacterAbilities charAbilities;
        private Ability ability;

        public override TaskStatus OnUpdate()
        {
            GameObject go = GetDefaultGameObject(targetGameObject.Value);
            // If CharacterAbilities is missing, prevTarget is not updated and the lookup repeats
            // on the next tick.
            if (go != prevTarget)
            {
                charAbilities = go.GetComponentInParent<CharacterAbilities>();
                if (charAbilities == null)
                {
                    Debug.LogErrorFormat(gameObject, "StartCharacterAbility::OnUpdate - {0} has no CharacterAbilities component. Cannot start {1}.", gameObject.name, abilityType.Value);
                    return TaskStatus.Failure;
                }

                ability = null;
                // The name must resolve through Type.GetType, which needs an assembly-qualified
                // name for types outside the calling assembly and mscorlib.
                Component[] components = charAbilities.GetComponents(System.Type.GetType(abilityType.Value));

                // Find the correct ability instance if there are multiple instances of the ability type.
                if (components.Length > 1)
                {
                    // If no instance has the requested Index, ability stays null.
                    if (priorityIndex.Value != -1)
                    {
                        // Example: abilities with Index 0, 1 and 2 and priorityIndex 2 select the
                        // third one.
                        for (int i = 0; i < components.Length; ++i)
                        {
                            Ability abilityComponent = components[i] as Ability;
                            if (abilityComponent.Index == priorityIndex.Value)
                            {
                                ability = abilityComponent;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ability = components[0] as Ability;
                    }
                }
                else if (components.Length == 1)
                    ability = components[0] as Ability;

                // Recorded even when no ability was found, so a missing ability keeps failing at
                // the check below until the target changes.
                prevTarget = go;
            }

            if (ability == null)
            {
                Debug.LogErrorFormat("StartCharacterAbility::OnUpdate - {0} failed to start {1} ability as target game object ({2}) does not have one attached!", gameObject.name, abilityType, go.name);
                return TaskStatus.Failure;
            }

            // Unlike RunCharacterAbilityForDuration, an already active ability is not treated as
            // success here. The result is whatever ServerTryStartAbility returns.
            if (charAbilities.ServerTryStartAbility(ability))
            {
                if (debug)
                {
                    Debug.LogFormat("StartCharacterAbility::OnUpdate - ServerTryStartAbility successfully started {0} ability on target game object {1}.", abilityType, go.name);
                }
                return TaskStatus.Success;
            }

            if (debug)
            {
                Debug.LogFormat("StartCharacterAbility::OnUpdate - ServerTryStartAbility failed to start {0} ability on target game object {1}.", abilityType, go.name);
            }

            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            targetGameObject = null;
            // Resets the shared inputs to their defaults; the cached target and ability are kept.
            abilityType = string.Empty;
            priorityIndex = -1;
        }
    }
}

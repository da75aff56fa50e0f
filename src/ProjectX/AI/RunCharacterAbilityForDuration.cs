/*
 * Runs a character ability on the server either for a set time or until it ends by itself. OnStart
 * asks ToggleAbility to start it and keeps the outcome in abilityStarted. OnUpdate polls either
 * the elapsed time or the ability's IsActive flag. OnEnd calls ToggleAbility again to stop it when
 * a server is running. ToggleAbility resolves the CharacterAbilities component and the Ability
 * instance once per target and caches them in charAbilities, ability and prevTarget, so the start
 * and stop calls reach the same instance.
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
using ProjectX.Player;
using UnityEngine.Networking;

namespace ProjectX.AI
{
    [TaskDescription("Tries to start the character ability then stop it after the requested time has elapsed. Automatically stops the ability if interrupted.")]
    [TaskIcon("Assets/Behavior Designer/Third Party/Third Person Controller/Editor/Icon.png")]
    [TaskCategory("ProjectX/Abilities")]
    public class RunCharacterAbilityForDuration : Action
    {
        public bool debug = false; // should we be sending debug info to Console?

        [Tooltip("A reference to the agent. If null it will be retrieved from the current GameObject.")]
        public SharedGameObject targetGameObject;
        [BehaviorDesigner.Runtime.Tasks.ThirdPersonController.AbilityDrawer]
        [Tooltip("The name of the ability to start.")]
        public SharedString abilityType;
        /// <summary>
        /// -1 means take the first component found; any other value is matched against each
        /// ability's Index.
        /// </summary>
        [Tooltip("If multiple abilities types are found, the priority index can be used to specify which ability should be started")]
        public SharedInt priorityIndex = -1;
        [Tooltip("How long should this ability be run for, in seconds? Set to 0 or less to run until this task is stopped or the ability stops on its own.")]
        public SharedFloat abilityDuration = 0.0f;
        /// <summary>
        /// Passed as the force argument to ServerTryStopAbility when OnEnd stops the ability.
        /// </summary>
        [Tooltip("Should we force this ability to stop running when this task ends?")]
        public SharedBool forceStopOnEnd = false;

        /// <summary>
        /// The target that the cached charAbilities and ability were resolved for; a different
        /// target forces a fresh lookup.
        /// </summary>
        private GameObject prevTarget = null;
        private CharacterAbilities charAbilities;
        private Ability ability;
        private bool abilityStarted = false;
        private float abilityStartTime = 0.0f;

        public override void OnStart()
        {
            base.OnStart();
                        
            // True only if an Ability was resolved and it was either already active or the server
            // start succeeded, so OnUpdate can use ability without a null check.
            abilityStarted = ToggleAbility(true);
            abilityStartTime = Time.time;

            if (debug)
            {
                if (abilityStarted)
                {
                    Debug.LogFormat(gameObject, "{0} started {1} ability for {2} seconds.", gameObject.name, abilityType.Value, abilityDuration.Value);
                }
                else
                {
                    Debug.LogWarningFormat(gameObject, "{0} failed to start {1} ability for {2} seconds.", gameObject.name, abilityType.Value, abilityDuration.Value);
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!abilityStarted)
            {
                return TaskStatus.Failure;
            }

            // Timed mode: with abilityDuration 3 and a start at 20.0, Success comes at 23.0 even
            // if the ability is still active, and OnEnd then stops it.
            if (abilityDuration.Value > 0.0f)
            {
                if (Time.time - abilityStartTime >= abilityDuration.Value)
                {
                    if (debug)
                    {
                        Debug.LogFormat(gameObject, "Ability {0} run successfully for {1} seconds on {2}.", this.abilityType.Value, this.abilityDuration.Value, this.gameObject.name);
                    }
                    return TaskStatus.Success;
                }
            }
            else
            {
                // Untimed mode (duration 0 or less) succeeds as soon as the ability is no longer
                // active, whether it finished or was stopped elsewhere.
                if (!ability.IsActive)
                {
                    if (debug)
                    {
                        Debug.LogFormat(gameObject, "Ability {0} ran successfully and ended on its own on {1}.", this.abilityType.Value, this.gameObject.name);
                    }
                    return TaskStatus.Success;
                }
            }

            if (debug)
            {
                Debug.LogFormat(gameObject, "Ability {0} running", this.abilityType.Value);
            }
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            base.OnEnd();

            // The stop runs on every end, success or abort, but only while NetworkServer.active,
            // since both start and stop go through the Server* calls.
            if (NetworkServer.active)
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "{0} stopped {1} ability.", gameObject.name, abilityType.Value);
                }
                ToggleAbility(false, forceStopOnEnd.Value);
            }
        }

        public override void OnReset()
        {
            targetGameObject = null;
            abilityType = string.Empty;
            priorityIndex = -1;
            abilityDuration = 0.0f;
        }

        private bool ToggleAbility(bool start, bool force = false)
        {
            // An empty type name fails before any lookup and leaves the cache untouched.
            if (string.IsNullOrEmpty(abilityType.Value))
            {
                Debug.LogErrorFormat(gameObject, "RunCharacterAbilityForDuration::ToggleAbility - {0} has invalid abilityType.", gameObject.name);
                return false;
            }

            GameObject go = GetDefaultGameObject(targetGameObject.Value);
            // The component and type lookups below run only when the resolved target differs from
            // the last one.
            if (go != prevTarget)
            {
                charAbilities = go.GetComponentInParent<CharacterAbilities>();
                // prevTarget is not updated on this path, so the next call repeats the lookup.
                if (charAbilities == null)
                {
                    Debug.LogErrorFormat(gameObject, "RunCharacterAbilityForDuration::ToggleAbility - {0} has no CharacterAbilities component. Cannot toggle {1}.", gameObject.name, abilityType.Value);
                    return false;
                }

                // Type.GetType needs an assembly-qualified name unless the type lives in the
                // calling assembly or mscorlib. Otherwise it returns null and this call fails.
                System.Type abilityTypeObj = System.Type.GetType(abilityType.Value);
                if (abilityTypeObj == null)
                {
                    Debug.LogErrorFormat(gameObject, "RunCharacterAbilityForDuration::ToggleAbility - {0} has invalid type for {1}.", gameObject.name, abilityType.Value);
                    return false;
                }

                ability = null;
                // Zero components leaves ability null, which returns false below. prevTarget still
                // records this target, so the failure repeats until the target changes.
                Component[] components = charAbilities.GetComponents(abilityTypeObj);

                // Find the correct ability instance if there are multiple instances of the ability type.
                if (components.Length > 1)
                {
                    // If no instance has a matching Index, ability stays null and the call
                    // returns false.
                    if (priorityIndex.Value != -1)
                    {
                        // Example: components with Index 0, 1 and 2 and priorityIndex 1 select the
                        // second one. If several components share an Index, the first match wins.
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
                {
                    ability = components[0] as Ability;
                }

                prevTarget = go;
            }

            if (ability == null)
            {
                return false;
            }

            // Starting an already active ability counts as success without another server request.
            if (start && ability.IsActive)
            {
                return true;
            }

            if (start)
            {
                return charAbilities.ServerTryStartAbility(ability);
            }
            else
            {
                // force is forceStopOnEnd.Value, since OnEnd is the only caller that stops.
                return charAbilities.ServerTryStopAbility(ability, force);
            }
        }
    }
}

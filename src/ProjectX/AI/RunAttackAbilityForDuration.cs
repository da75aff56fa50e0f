/*
 * Runs a bot's attack for a fixed time inside a Behavior Designer tree. OnStart triggers the
 * attack once through the XPlayerAttack found on the target or its ancestors, and records
 * Time.time. OnUpdate compares the elapsed time against abilityDuration. OnEnd clears the started
 * flag, so an OnUpdate without a fresh OnStart fails. Nothing here stops the attack; the task only
 * times it.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using ProjectX.Abilities;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskIcon("Assets/Behavior Designer/Third Party/Third Person Controller/Editor/Icon.png")]
    [TaskCategory("ProjectX/Abilities")]
    [TaskDescription("Starts the attack ability then waits until the requested time has elapsed.")]
    public class RunAttackAbilityForDuration : Action
    {
        public bool debug = false; // should we be sending debug info to Console?

        [Tooltip("A reference to the agent. If null it will be retrieved from the current GameObject.")]
        public SharedGameObject targetGameObject;

        [Tooltip("How long should this ability be run for, in seconds?")]
        public SharedFloat abilityDuration = 0.0f;

        private GameObject prevTarget = null;
        private bool abilityStarted = false;
        /// <summary>
        /// Time.time snapshot taken in OnStart; OnUpdate subtracts it to get the elapsed seconds.
        /// </summary>
        private float abilityStartTime = 0.0f;

        public override void OnStart()
        {
            base.OnStart();
            StartAttack();
            abilityStarted = true;
            abilityStartTime = Time.time;

            if (debug && abilityStarted)
            {
                Debug.LogFormat(gameObject, "{0} started attack ability for {1} seconds.", gameObject.name, abilityDuration.Value);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!abilityStarted)
            {
                return TaskStatus.Failure;
            }

            // With abilityDuration 2.5 and a start at 10.0, this returns Success from 12.5 onward.
            // A duration of 0 or less never passes, so the task stays Running until the tree
            // aborts it.
            if (abilityDuration.Value > 0.0f && Time.time - abilityStartTime >= abilityDuration.Value)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            abilityStarted = false;
        }

        public override void OnReset()
        {
            targetGameObject = null;
            abilityDuration = 0.0f;
        }

        private void StartAttack()
        {
            // GetDefaultGameObject falls back to the task's own GameObject when no target is set.
            GameObject go = GetDefaultGameObject(targetGameObject.Value);
            XPlayerAttack xAttack = go.GetComponentInParent<XPlayerAttack>();
            // A missing component only logs here, and OnStart still marks the ability as started,
            // so the timer runs anyway.
            if (xAttack == null)
            {
                Debug.LogErrorFormat(gameObject, "RunAttackAbilityForDuration::ToggleAbility - {0} has no XPlayerAttack component. Cannot toggle attack ability.", gameObject.name);
                return;
            }

            xAttack.BotStartAttack();
        }
    }
}

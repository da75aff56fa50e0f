/*
 * Utility node that turns the summed utility of its children into a movement speed written to
 * OutBotSpeed. Each time a child runs, blocking states zero the speed; otherwise the clamped
 * utility picks run, fast walk or walk. While fleeing it remembers where the flee began, so the
 * bot drops from run to fast walk once it is twelve units away. GetUtility sums the children,
 * stops at the first vetoing child and clamps to the min/max range.
 */
using UnityEngine;

using Opsive.ThirdPersonController;
using SELDELOR.AI.Utility;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Math = BehaviorDesigner.Runtime.Tasks.Movement.Math;

namespace ProjectX.AI
{
    [TaskDescription("Used to periodically (within limits) determine bot speed according to utility value based on various environmental conditions.")]
    [TaskCategory("EMS/Utility")]
    public class BotSpeedCalculateUtility : CalculateUtility
    {
        [TooltipAttribute("Does current active ability allow movement")]
        public SharedBool CanMove;

        [TooltipAttribute("Is Flee State Active")]
        public SharedBool IsFleeActive;

        [TooltipAttribute("Is Idle State Active")]
        public SharedBool IsIdleActive;

        [TooltipAttribute("Is Vignette State Active")]
        public SharedBool IsVignetteActive;

        [TooltipAttribute("Is Weapon State Active")]
        public SharedBool IsGetWeaponActive;

        [TooltipAttribute("Walk Speed")]
        public SharedFloat WalkSpeed;

        [TooltipAttribute("Fast Walk Speed")]
        public SharedFloat FastWalkSpeed;

        [TooltipAttribute("Run Speed")]
        public SharedFloat RunSpeed;

        [TooltipAttribute("Bot Speed")]
        public SharedFloat OutBotSpeed;

        /// <summary>
        /// Vector3.zero means no flee start is recorded; every non-flee branch resets it, so the
        /// next flee records a fresh start.
        /// </summary>
        private Vector3 fleeStartPosition = Vector3.zero;


        public override void OnAwake()
        {
            base.OnAwake();

            transform = gameObject.transform;
            // The bot moves at walk speed until the first child has run.
            OutBotSpeed.Value = WalkSpeed.Value;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            // Any of these states forces speed 0 and returns before utility is computed, leaving
            // fleeStartPosition as it was.
            if (!CanMove.Value || IsIdleActive.Value || IsVignetteActive.Value || IsGetWeaponActive.Value)
            {
                OutBotSpeed.Value = 0;
                return;
            }

            float utility = GetUtility();

            // Thresholds: above 50 runs, above 0 fast walks, 0 or below walks; for example utility
            // 30 gives FastWalkSpeed and 80 gives RunSpeed.
            if (utility > 50)
            {
                if (IsFleeActive.Value)
                {
                    if (fleeStartPosition == Vector3.zero)
                    {
                        fleeStartPosition = transform.position;
                    }

                    float sqrDis = Vector3.SqrMagnitude(transform.position - fleeStartPosition);

                    // Squared distance is compared with 144, so no square root is needed: 10 units
                    // from the flee start the bot still runs, and at 13 units it slows to
                    // FastWalkSpeed.
                    OutBotSpeed.Value = (sqrDis >= 12f * 12f) ? FastWalkSpeed.Value : RunSpeed.Value;
                }
                else
                {
                    fleeStartPosition = Vector3.zero;
                    OutBotSpeed.Value = RunSpeed.Value;
                }
            }
            else if (utility > 0)
            {
                fleeStartPosition = Vector3.zero;
                OutBotSpeed.Value = FastWalkSpeed.Value;
            }
            else
            {
                fleeStartPosition = Vector3.zero;
                OutBotSpeed.Value = WalkSpeed.Value;
            }
        }

        public override float GetUtility()
        {
            if (Disabled)
            {
                return minUtility;
            }

            float util = 0.0f;
            bool vetoed = false;

            for (int i = 0; i < children.Count; ++i)
            {
                util += children[i].GetUtility();

                // The child's utility is added before its veto is checked, but a veto replaces the
                // whole sum with minUtility below.
                VetoUtilityAction vetoAction = children[i] as VetoUtilityAction;

                if (vetoAction != null)
                {
                    if (vetoAction.HasVetod())
                    {
                        vetoed = true;
                        break;
                    }
                }
            }

            if (vetoed)
            {
                // A veto overrides the debug force-max flag too, which is cleared here.
                debug_forceMaxUtility = false;
                util = minUtility;
            }
            else
            {
                util = Mathf.Clamp(util, minUtility, maxUtility);
            }

            // The last result is kept in the base class's info field so it can be inspected.
            _INFO_currentUtility = util;

            return util;
        }


        public override void OnReset()
        {
            base.OnReset();
            
            // OnAwake reads WalkSpeed and writes OutBotSpeed, so these variables must be bound
            // again before the task runs.
            CanMove = null;
            IsFleeActive = null;
            IsIdleActive = null;
            IsVignetteActive = null;
            IsGetWeaponActive = null;
            WalkSpeed = null;
            FastWalkSpeed = null;
            RunSpeed = null;
            OutBotSpeed = null;
        }
    }
}

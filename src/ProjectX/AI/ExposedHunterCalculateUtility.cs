/*
 * Utility node that arms an attack on an exposed hunter when the summed utility of its children
 * reaches TriggerAttackValue. On a trigger it rolls against ChanceOfSuccess to set the arm flag
 * and victim, then starts a cooldown. During the cooldown it only counts the timer down, and it
 * clears the arm flag when the cooldown ends unless the attack state is active. Utility is summed
 * as in the other calculate nodes, stopping at the first veto.
 */
using UnityEngine;

using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using SELDELOR.AI.Utility;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Math = BehaviorDesigner.Runtime.Tasks.Movement.Math;
using ProjectX.Abilities;

namespace ProjectX.AI
{
    [TaskDescription("Used to periodically (within limits) determine whether or not to attack exposed hunter according to utility values based on various environmental conditions.")]
    [TaskCategory("EMS/Utility")]
    public class ExposedHunterCalculateUtility : CalculateUtility
    {
        [TooltipAttribute("Hunter's gameobject.")]
        public SharedGameObject ExposedHunterGO;

        [TooltipAttribute("Is Attack state active. Attack can be armed but the state isn't yet active.")]
        public SharedBool IsAttacking;
        
        [TooltipAttribute("Utility value that triggers attack")]
        public int TriggerAttackValue = 100;

        [TooltipAttribute("Attack behaviour: (out) arm it")]
        public SharedBool OutArmAttack;

        [TooltipAttribute("Attack victim: (out) set as hunter")]
        public SharedGameObject OutAttackVictim;

        /// <summary>
        /// Clamped to 0..1 in OnAwake; 1 always arms, and 0 arms only when Random.Range returns
        /// exactly 0.
        /// </summary>
        [TooltipAttribute("Chance of event-success [Range: 0, 1]")]
        public float ChanceOfSuccess = 1.0f;

        [TooltipAttribute("Cooldown duration after exposed hunter event-fail")]
        public float CooldownTime = 0f;
        /// <summary>
        /// Seconds of cooldown left; at 0 or less, utility is evaluated again.
        /// </summary>
        private float timer;


        public override void OnAwake()
        {
            base.OnAwake();

            transform = gameObject.transform;
            ChanceOfSuccess = Mathf.Clamp01(ChanceOfSuccess);
        }


        public override void OnChildExecuted(TaskStatus childStatus)
        {
            bool debug = false;

            // Are we in cooldown
            if (timer > 0)
            {
                // Frame time is subtracted only on calls made during the cooldown.
                timer -= Time.deltaTime;
                
                // The arm flag is cleared only on the call where the timer crosses zero, and only
                // if the attack state is not active; if it is active, the flag stays set.
                if (!IsAttacking.Value && timer <= 0)
                {
                    OutArmAttack.Value = false;
                }

                return;
            }

            float utility = GetUtility();
            if(utility >= TriggerAttackValue)
            {
                if (Random.Range(0f, 1f) <= ChanceOfSuccess)
                {
                    OutArmAttack.Value = true;
                    OutAttackVictim.Value = ExposedHunterGO.Value;

                    if (debug) Debug.LogFormat("{0} Expo Hunter Utility: ExpoHunterGO {1}", transform.name, ExposedHunterGO.Value);
                }

                // A cooldown follows every trigger, whether or not the roll armed the attack; for
                // example, CooldownTime 5 blocks evaluation for about 5 seconds. With 0,
                // evaluation resumes on the next call, and this code never clears the arm flag.
                timer = CooldownTime;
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
                debug_forceMaxUtility = false;
                util = minUtility;
            }
            else
            {
                util = Mathf.Clamp(util, minUtility, maxUtility);
            }
            
            _INFO_currentUtility = util;
            
            return util;
        }


        public override void OnReset()
        {
            base.OnReset();

            ExposedHunterGO = null;
            IsAttacking = null;
            OutArmAttack = null;
            OutAttackVictim = null;
            
            // Reset restores the default chance and cooldown, but TriggerAttackValue keeps its
            // current value.
            ChanceOfSuccess = 1f;
            CooldownTime = 0f;
        }
    }
}

/*
 * Computes how likely a bot is to attack its quarry. It starts from a clamped base probability and
 * adds a clamped bonus for each observed quarry behaviour (running, attacking, humiliating) whose
 * flag is true. The result goes to a shared output, and the task always returns Success.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    [TaskDescription("Evaluates the specified probability of quarry chossing to attack their quarry over a random NPC.")]
    [TaskCategory("EMS")]
    public class EvalQuarryProbability : Action
    {
        [Tooltip("Has quarry been running in the last 15 seconds. +10% probability.")]
        public SharedBool IsQuarryRunning;
        [Tooltip("Has quarry been attacking in the last 15 seconds. +10% probability.")]
        public SharedBool IsQuarryAttacking;
        [Tooltip("Has quarry been humiliating in the last 15 seconds. +10% probability.")]
        public SharedBool IsQuarryHumiliating;

        [Tooltip("Default probility that bot will attack their quarry. Range [0, 1.0]")]
        public SharedFloat DefaultProbability;
        [Tooltip("Probability increase if quarry is seen running. Range[0.0, 1.0]")]
        public SharedFloat QuarryRunningProbability = 0.1f;
        [Tooltip("Probability increase if quarry is seen attacking. Range[0.0, 1.0]")]
        public SharedFloat QuarryAttackingProbability = 0.1f;
        [Tooltip("Probability increase if quarry is seen humiliating. Range[0.0, 1.0]")]
        public SharedFloat QuarryHumiliatingProbability = 0.1f;
        [Tooltip("Probability that bot will attack their quarry.")]
        public SharedFloat OutQuarryAttackProbability;

        public override TaskStatus OnUpdate()
        {
            // Each input is clamped to [0, 1] on its own, but the sum is not clamped, so the
            // output can go above 1: a base of 0.9 plus running and attacking bonuses of 0.1 each
            // gives 1.1.
            var attackProbability = Mathf.Clamp01(DefaultProbability.Value);
            var quarryRunningProb = Mathf.Clamp01(QuarryRunningProbability.Value);
            var quarryAttackingProb = Mathf.Clamp01(QuarryAttackingProbability.Value);
            var quarryHumiliateProb = Mathf.Clamp01(QuarryHumiliatingProbability.Value);
            
            // Each true flag adds its bonus once per update. With the default bonuses, a base of
            // 0.5 and all three flags true gives 0.5 + 0.1 + 0.1 + 0.1 = 0.8.
            attackProbability += (IsQuarryRunning.Value ? quarryRunningProb : 0.0f);
            attackProbability += (IsQuarryAttacking.Value ? quarryAttackingProb : 0.0f);
            attackProbability += (IsQuarryHumiliating.Value ? quarryHumiliateProb : 0.0f);

            OutQuarryAttackProbability.Value = attackProbability;

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            IsQuarryRunning = null;
            IsQuarryAttacking = null;
            IsQuarryHumiliating = null;

            OutQuarryAttackProbability = null;
            // Reset nulls the three flags and the output reference and sets the base to 1, but
            // leaves the three bonus amounts as they were.
            DefaultProbability = 1.0f;
        }
    }
}

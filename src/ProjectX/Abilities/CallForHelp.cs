using System.Collections.Generic;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using UnityEngine;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Ability used by guards to call other guards for help. There are responded to with a response ability (CallForHelpResponse).
    /// </summary>
    public class CallForHelp : CharacterAbility
    {
        [Tooltip("A selection of anims that can play when this ability starts. If null or empty \"Anim State Name\" will be used.")]
        [SerializeField]
        private List<string> animStateNames;

        private float abilityStartTime;
        [SerializeField]
        private float abilityDuration = 3;

        public override bool Move()
        {
            return false;
        }

        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            abilityStartTime = Time.time;
        }

        public override bool CanStopAbility()
        {
            // Stopping is refused until abilityDuration seconds have passed, so the call animation
            // is not cut short.
            return (Time.time - abilityStartTime >= abilityDuration);
        }

        /// <summary>
        /// Returns a random entry of animStateNames on the base layer, or the base state if the list is null or empty.
        /// </summary>
        /// <returns></returns>
        public override string GetDestinationState(int layer)
        {
            // The state is on the base layer and the ability has an anim state name.
            if (layer == m_AnimatorMonitor.BaseLayerIndex && animStateNames != null && animStateNames.Count > 0)
            {
                // select random one
                int rnd = Random.Range(0, animStateNames.Count);
                // Integer Random.Range excludes the upper bound, so rnd is always a valid index.
                return animStateNames[rnd];
            }

            return base.GetDestinationState(layer);
            
        }
    }
}

using UnityEngine;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using ProjectX.AI;
using ProjectX.EventSystem;
using ProjectX.Characters;

/// <summary>
/// No Network Settings Needed
/// </summary>
namespace ProjectX.Abilities
{
    /// <summary>
    /// Holds a suspect still, without animator updates or item use, until it is stopped. A respawn
    /// also stops it.
    /// </summary>
    public class ArrestWait : CharacterAbility
    {
        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            // The respawn handler is registered only while active and removed on stop, so it never
            // outlives the ability.
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
            EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.AwaitingArrest));
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
        }

        public override bool Move()
        {
            return false;
        }

        public override bool UpdateAnimator()
        {
            return false;
        }

        /// <summary>
        /// Can the character interact with items?
        /// </summary>
        /// <returns>True if the character can interact with items.</returns>
        public override bool CanInteractItem()
        {
            return false;
        }

        /// <summary>
        /// Can the character use their items?
        /// </summary>
        /// <returns>True if the character can use items.</returns>
        public override bool CanUseItem()
        {
            return false;
        }

        void OnRespawn()
        {
            // IsActive guards against an event arriving after a stop. The stop is forced, so a
            // respawn always ends the wait.
            if (IsActive && CharacterAbilities != null)
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }
    }
}

/*
 * A loadout ability of shield type that can be interrupted at any time and does not take animator
 * control. It listens on its own GameObject for FlashVictimAbilityStarted and then sets the base
 * class's abilityInterrupted flag, leaving the response to LoadoutAbility. Start and stop only add
 * optional debug logging to the base behaviour, and game stats record it as a shield action.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.Player;
using UnityEngine;

namespace ProjectX.Abilities
{
    public class XPlayerRiposte : LoadoutAbility
    {
        public override LoadoutAbilityType AbilityType
        {
            get
            {
                return LoadoutAbilityType.Shield;
            }
        }

        #region Ability Base
        protected override void Awake()
        {
            base.Awake();
            // Registered in Awake and removed in OnDestroy, so the handler stays subscribed for
            // the component's whole lifetime, even while it is disabled.
            EventHandler.RegisterEvent(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted);
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted);
        }


        /// <summary>
        /// May the ability be interrupted locally.
        /// </summary>
        /// <returns></returns>
        public override bool CanBeInterruptedLocal()
        {
            return true;
        }

        /// <summary>
        /// May the ability be interrupted.
        /// </summary>
        /// <returns></returns>
        public override bool CanBeInterrupted()
        {
            // Both interrupt checks always return true, so any request to stop this ability is
            // accepted.
            return true;
        }

        /// <summary>
        /// Does ability have animator control,, usually only required for movement abilities...
        /// </summary>
        /// <returns></returns>
        public override bool HasAnimatorControl()
        {
            // Returning false leaves the animator to other abilities.
            return false;
        }
        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
            if (debug) DebugLog.Log(this, "Riposte Started"); ;
            base.AbilityStarted();
        }

        /// <summary>
        /// The ability has stopped.
        /// </summary>
        protected override void AbilityStopped()
        {
            if (debug) DebugLog.Log(this, "Riposte Stopped"); ;
            base.AbilityStopped();
        }
        #endregion

        private void OnFlashVictimAbilityStarted()
        {
            // Only the base flag is set here; the ability is not stopped directly.
            abilityInterrupted = true;
        }

        internal override GameStatsManager.RecordedGameActionTypes RecordedGameActionType
        {
            get
            {
                // Game stats file this ability under the shield action type.
                return GameStatsManager.RecordedGameActionTypes.shield;
            }
        }
    }
}

using System.Collections;
using SELDELOR.Utils;
using Opsive.ThirdPersonController.Abilities;
using UnityEngine;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Wait To Die can be triggered by Self-inflicted deaths - e.g. 'Falling' during an Attack Animation
    /// </summary>
    public class XWaitToDie : CharacterAbility
    {
        /// <summary>
        /// A self-inflicted death that is never resolved by other means ends after this many
        /// seconds.
        /// </summary>
        private const float MAX_TIME_TO_WAIT = 5.0f;

        public bool debug = false;

        private Coroutine waitingToDie;
        private uint attackerID;
        public uint AttackerID
        {
            get {
                return attackerID;
            }

            set {
                attackerID = value;
            }
        }

        #region Overrides
        /// <summary>
        /// Executed after every other ability - disable character movement. 
        /// </summary>
        /// <returns>False - no other abilities should be executed.</returns>
        public override bool Move()
        {
            return false;
        }

        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
            if (debug)
            {
                DebugLog.Log(this, "Started");
            }

            base.AbilityStarted();
            Enable(true);
         }

        /// <summary>
        /// The ability has stopped.
        /// </summary>
        protected override void AbilityStopped()
        {
            if (debug)
            {
                DebugLog.Log(this, "Stopped");
            }

            base.AbilityStopped();
            Enable(false);
        }
        #endregion

        /// <summary>
        /// Enable or disable the ability.
        /// </summary>
        /// <param name="bEnable">Should the ability be enabled?</param>
        private void Enable(bool bEnable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Enable: {0}", bEnable));
            }

            if (bEnable)
            {
                StartWaitToDieCoroutine();
            }
            else
            {
                ClearWaitToDieCoroutine();
            }
        }

        #region Wait To Die
        /// <summary>
        /// The field is cleared before TryStopAbility because stopping calls
        /// ClearWaitToDieCoroutine, which would otherwise stop this coroutine while it is still
        /// running.
        /// </summary>
        private IEnumerator WaitingToDie(float maxTimeToWait)
        {
            yield return new WaitForSeconds(maxTimeToWait);
            waitingToDie = null;

            // Stop Player Waiting
            if (this.CharacterAbilities != null)
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }

        private void StartWaitToDieCoroutine()
        {
            // Make sure no existing coroutine is running.
            ClearWaitToDieCoroutine();

            waitingToDie = StartCoroutine(WaitingToDie(MAX_TIME_TO_WAIT));
        }

        /// <summary>
        /// Safe to call when nothing is running, which lets StartWaitToDieCoroutine restart the
        /// timer without two timers overlapping.
        /// </summary>
        private void ClearWaitToDieCoroutine()
        {
            if (waitingToDie != null)
            {
                StopCoroutine(waitingToDie);
                waitingToDie = null;
            }
        }
        #endregion
    }
}

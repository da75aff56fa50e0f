/*
 * An idle ability that starts itself when the XActor stops moving and stops itself when the actor
 * moves again. When the animator queries the base-layer state, it answers with a random entry from
 * idleAnims. It then schedules a coroutine that asks the animator monitor to redetermine states
 * after that entry's duration, which queries again and can pick a different idle. At most one
 * delay is pending at a time, and stopping the ability cancels it.
 */
#region Using Directives

using System.Collections;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using UnityEngine;
using ProjectX.Characters;

#endregion

namespace ProjectX.Abilities
{
    public class XIdle : CharacterAbility
    {
        #region Variables

        [System.Serializable]
        private class IdleAnimData
        {
            public string animName = string.Empty;
            public float animDuration = 0f;
        }

        /// <summary>
        /// Each entry pairs an animator state name with how many seconds it plays before another
        /// idle is picked.
        /// </summary>
        [SerializeField] private IdleAnimData[] idleAnims;

        private Coroutine idleChangeCoroutine = null;

        // Local component references
        private XActor actor = null;

        #endregion

        #region Engine Event Overrides

        /// <summary>
        /// Caches the XActor component attached to the character.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            actor = Utility.GetComponentForType<XActor>(gameObject);
            // Without an XActor, the ability disables itself.
            if (actor == null)
            {
                Debug.LogErrorFormat(gameObject, "XIdle::Awake - attached to GO ({0}) with no XActor component!", name);
                enabled = false;
            }
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            StopIdleChangeCoroutine();
        }

        public override void UpdateAbility()
        {
            base.UpdateAbility();

            if (IsActive)
            {
                if (actor != null && actor.IsMoving)
                {
                    CharacterAbilities.TryStopAbility(this, true);
                }
            }
            else
            {
                if (actor != null && !actor.IsMoving)
                {
                    this.CharacterAbilities.TryStartAbility(this);
                }
            }
        }

        #endregion

        public override string GetDestinationState(int layer)
        {
            if(layer == m_AnimatorMonitor.BaseLayerIndex && idleAnims.Length > 0)
            {
                // Random.Range with ints excludes the upper bound: with three entries the index is
                // 0, 1 or 2. An empty array falls back to the base state.
                IdleAnimData animData = idleAnims[UnityEngine.Random.Range(0, idleAnims.Length)];
                StartIdleChangeCoroutine(animData.animDuration);
                return animData.animName;
            }
            else
            {
                return base.GetDestinationState(layer);
            }
        }

        #region Idle change coroutine

        private void StartIdleChangeCoroutine(float delay)
        {
            // Any pending delay is cancelled first, so at most one coroutine is pending at a time.
            StopIdleChangeCoroutine();
            idleChangeCoroutine = StartCoroutine(IdleChangeDelay(delay));
        }

        private void StopIdleChangeCoroutine()
        {
            if (idleChangeCoroutine != null)
            {
                StopCoroutine(idleChangeCoroutine);
                idleChangeCoroutine = null;
            }
        }

        private IEnumerator IdleChangeDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Cleared before DetermineStates, which can re-enter GetDestinationState and start a
            // new delay. The stop call there then finds no coroutine to cancel.
            idleChangeCoroutine = null;
            m_AnimatorMonitor.DetermineStates();
        }

        #endregion
    }
}

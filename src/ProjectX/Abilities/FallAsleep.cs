/*
 * Puts an inactive guard to sleep for a fixed time. Awake prepares a sleep particle effect and a
 * delay. When the ability starts, the end time is recorded and a coroutine waits until the outro
 * is due. The coroutine then asks the animator to re-pick its states, and GetDestinationState
 * answers with the outro anim. UpdateAbility stops the ability once the end time passes. Start and
 * stop both raise the guard status event.
 */
using System.Collections;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using UnityEngine;

namespace ProjectX.Abilities
{
    /// <summary>
    /// ability used by inactive guard to sleep for a period of time.
    /// </summary>
    public class FallAsleep : CharacterAbility
    {
        public bool debug = false;

        [SerializeField]
        private float sleepDuration = 10;

        [SerializeField]
        private GameObject vfxPrefab;

        [SerializeField]
        private string outroAnimName = "GuardActions.Sleep.Sleep-Outro";
        [SerializeField]
        private float outroAnimLength = 1;
        //so we can wait before triggering outro anim
        private WaitForSeconds outroAnimDelay;

        private Coroutine outroDelayCoroutine;
        private ParticleSystem sleepVFX;

        /// <summary>
        /// Returns the current time left while the ability is active.
        /// </summary>
        ///
        /// <returns>The amount of time that the ability has until it will stop, in seconds, or 0 if it is not active.</returns>
        public float SleepTimeRemaining
        {
            get
            {
                if (!IsActive)
                {
                    return 0f;
                }

                return (sleepEndTime - Time.time);
            }
        }
       

        /// <summary>
        /// Holds -1 whenever the guard is not asleep, and Time.time plus sleepDuration while it is.
        /// </summary>
        private float sleepEndTime = -1;

        protected override void Awake()
        {
            base.Awake();

            // The delay is built once here, so it uses the sleepDuration and outroAnimLength
            // values at Awake; with the defaults 10 and 1 the outro is triggered after 9 seconds.
            outroAnimDelay = new WaitForSeconds(sleepDuration - outroAnimLength);

            // create the vfx
            if (vfxPrefab != null)
            {
                // The effect is parented to the guard at zero offset so it follows the sleeper,
                // and is stopped right away so it only plays during sleep.
                var vfx = Instantiate(vfxPrefab);
                vfx.transform.parent = transform;
                vfx.transform.localPosition = Vector3.zero;
                vfx.transform.localRotation = Quaternion.identity;

                sleepVFX = vfx.GetComponent<ParticleSystem>();
                if (sleepVFX != null)
                {
                    sleepVFX.Stop();
                }
            }
        }

        public override bool Move()
        {
            return false;
        }

        public override bool HasAnimatorControl()
        {
            return true;
        }

        protected override void AbilityStarted()
        {
            if (debug) Debug.LogFormat(gameObject, "{0} fell alseep.", gameObject.name);
            // This must be set before base.AbilityStarted: while sleepEndTime is -1, the outro
            // test in GetDestinationState compares Time.time with -2, which always passes, so the
            // outro would be chosen at once.
            sleepEndTime = Time.time + sleepDuration;

            // start outro 
            outroDelayCoroutine = StartCoroutine(TriggerOutro());

            if (sleepVFX)
            {
                sleepVFX.Play();
            }


            EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.UpdateGuardStatus));

            base.AbilityStarted();
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();
            if (debug) Debug.LogFormat(gameObject, "{0} woke up.", gameObject.name);

            sleepEndTime = -1;
            if (outroDelayCoroutine != null)
            {
                // Stopping the coroutine on an early wake-up keeps a later DetermineStates call
                // and VFX stop from running while the guard is no longer asleep.
                StopCoroutine(outroDelayCoroutine);
                outroDelayCoroutine = null;
            }

            if (sleepVFX)
            {
                sleepVFX.Stop();
            }

            EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.UpdateGuardStatus));
        }

        /// <summary>
        /// Stops the ability once the sleep time has run out.
        /// </summary>
        public override void UpdateAbility()
        {
            base.UpdateAbility();

            // UpdateAbility is the only place that ends the sleep; TriggerOutro only changes the
            // animation.
            if (Time.time > sleepEndTime)
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }



        /// <summary>
        /// checks if it is time to play the outro state
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public override string GetDestinationState(int layer)
        {
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                // With sleepDuration 10 and outroAnimLength 1, a start at time 100 switches to the
                // outro from 109 on; anything earlier falls through to the regular sleep state.
                if (Time.time >= sleepEndTime - outroAnimLength)
                {
                    if (debug) Debug.LogFormat(gameObject, "{0} should be playing sleep outro ({1}).", name, outroAnimName);
                    return outroAnimName;
                }
            }

            if (debug) Debug.LogFormat(gameObject, "{0} should be playing regular sleep anim ({1}).", name, animStateName);

            return base.GetDestinationState(layer);
        }

        #region event functions
        IEnumerator TriggerOutro()
        {
            yield return outroAnimDelay;

            if (debug) Debug.LogFormat(this.gameObject, "{0} should be triggering sleep outro.", this.name);
            // This forces the animator to ask GetDestinationState again, and by now the time check
            // selects the outro state.
            m_AnimatorMonitor.DetermineStates();

            if (sleepVFX)
            {
                sleepVFX.Stop();
            }
        }
        #endregion
    }
}

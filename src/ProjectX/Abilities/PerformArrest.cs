/*
 * A guard's arrest action: a timed ability that blocks movement and can only stop once
 * arrestingDuration seconds have passed since it started. Starting raises UpdateGuardStatus.
 * Stopping clears the guard's arrested player by passing 0 and raises the same event again.
 */
using UnityEngine;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using ProjectX.AI;
using ProjectX.EventSystem;

/// <summary>
/// Guard can perform an arrest.
/// </summary>
namespace ProjectX.Abilities
{
    public class PerformArrest : CharacterAbility
    {
        [SerializeField]
        float arrestingDuration = 5;

        /// <summary>
        /// Static, so this one flag switches logging for every PerformArrest at once.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Set to the start time plus arrestingDuration. The initial -1 lets CanStopAbility return
        /// true before any start.
        /// </summary>
        float endTime = -1f;

        public float ArrestTimeRemaining
        {
            get
            {
                if(!IsActive)
                {
                    return 0;
                }

                // Example: a start at 10 s with a duration of 5 gives an endTime of 15, so at 12 s
                // this returns 3. While the ability is still active past endTime, the value goes
                // negative.
                return endTime - Time.time;
            }
        }

        public override bool CanStartAbility()
        {
            return true;
        }

        public override bool CanStopAbility()
        {
            return Time.time >= endTime;
        }

        public override bool Move()
        {
            return false;
        }

        public override bool HasAnimatorControl()
        {
            return base.HasAnimatorControl();
        }

        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            if (debug)
                Debug.LogFormat("PerformArrest::AbilityStarted - {0} started performing arrest.", name );

            endTime = Time.time + arrestingDuration;

            EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.UpdateGuardStatus));
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            if (debug)
                Debug.LogFormat("PerformArrest::AbilityStopped - {0} stopped performing arrest.", name);

            // Without a Guard component, nothing is cleared and no status event is raised on stop.
            Guard guard = Utility.GetComponentForType<Guard>(gameObject);
            if(guard)
            {
                guard.SetArrestedPlayer(0);
                EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.UpdateGuardStatus));
            }
        }
    }
}

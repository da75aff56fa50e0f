using ProjectX.Networking;
using UnityEngine;

namespace ProjectX.AI
{
    /// <summary>
    /// Handles Guard sensing.
    /// </summary>
    public class GuardSenses : CharacterSenses
    {
        private GuardSight guardSight;
        private Abilities.PerformArrest arrestAbility;
        private Abilities.FallAsleep sleepAbility;

        protected override void Start()
        {
            base.Start();
            
            guardSight = Opsive.ThirdPersonController.Utility.GetComponentForType<GuardSight>(this.gameObject);
            if(guardSight == null)
                Debug.LogErrorFormat(this.gameObject, "GuardSenses::Start - {0} has no GuardSight component.", this.name);

            arrestAbility = Opsive.ThirdPersonController.Utility.GetComponentForType<Abilities.PerformArrest>(this.gameObject);
            if(arrestAbility == null)
                Debug.LogErrorFormat(this.gameObject, "GuardSenses::Start - {0} has no PerformArrest component.", this.name);

            sleepAbility = Opsive.ThirdPersonController.Utility.GetComponentForType<Abilities.FallAsleep>(this.gameObject);
            if(sleepAbility == null)
                Debug.LogErrorFormat(this.gameObject, "GuardSenses::Start - {0} has no FallAsleep component.", this.name);
        }

        protected override bool IsRelevantEvent(GameObject sourceObject, EventSystem.EnvironmentEvent envEvent, GameObject secondaryObject)
        {
            // Flashbang and reveal are not really relevant to my guards.
            if(envEvent.EventType == EventSystem.EnvironmentEventType.FlashBang || envEvent.EventType == EventSystem.EnvironmentEventType.Reveal)
                return false;

            // Don't bother with any of this if there is no GuardManager or we don't have security.
            if(SELDELOR.AI.GuardManager.Instance == null || SELDELOR.AI.GuardManager.Instance.SecurityEnabled == false)
            {
                return false;
            }

            if(SELDELOR.AI.GuardManager.Instance.IsObjectIgnored(sourceObject))
            {
                return false;
            }

            // Always hear alarm data
            if (secondaryObject != null)
            {
                // Ignored secondary objects reject the whole event, even when the source itself is
                // not ignored.
                if (SELDELOR.AI.GuardManager.Instance.IsObjectIgnored(secondaryObject))
                {
                    return false;
                }

                // An object on the AlarmContainer layer is accepted before the illegal and audio
                // checks, so alarm data reaches the guard regardless of hearing range.
                if (secondaryObject.layer == (int)LayerList.AlarmContainer)
                {
                    return true;
                }
            }

            // Always perceive an Illegal event. The guard will determine if its in vision later or not.
            if(envEvent.Illegal || envEvent.EventType == EventSystem.EnvironmentEventType.PerformingHullabaloo_Illegal)
            {
                return true;
            }

            // Discard this event if its not relevant to us as an AudioListener.
            if(ShouldReceiveEvent(sourceObject) == false)
            {
                return false;
            }
            return base.IsRelevantEvent(sourceObject, envEvent, secondaryObject);
        }
            
        /// <summary>
        /// Returns false whenever an arrest or sleep is active, before any layer check, so a busy
        /// guard ignores every event that got past IsRelevantEvent. Both abilities must exist,
        /// since Start only logs when they are missing.
        /// </summary>
        protected override bool ShouldReactToEvent(GameObject sourceObject, Vector3 sourcePosition, EventSystem.EnvironmentEvent envEvent)
        {
            // Cannot react to player events if currently engaged with a player! We can only react to their hullabaloo and flashbang etc.
            if (arrestAbility.IsActive || sleepAbility.IsActive)
            {
                return false;
            }

            // Check if we're looking at a player.

            // Hear player.
            if(sourceObject.layer == (int)LayerList.Player)
            {
                return guardSight.CanSeePlayer(sourceObject);
            }

            return base.ShouldReactToEvent(sourceObject, sourcePosition, envEvent);
        }
    }
}

/*
 * Runs a weapon pickup ability. It tracks the WeaponPickupInteractable reported by HasInteractable
 * events and turns interaction on for the local player when in range and holding a different
 * weapon set. When the ability starts, the character turns toward the pickup, plays its interact
 * animation and, after pickupWaitTime, raises PickupWeaponComplete with the offered set before
 * stopping itself. isPickingUpWeapon freezes the tracked interactable and weapon set during a
 * pickup. An Attacked event stops the ability early and cancels the pending completion.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using System.Collections;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Weapons;

namespace ProjectX.Abilities
{
    public class XWeaponPickup : CharacterAbility
    {
        public bool debug = false;
        public bool debugInteraction = false;

        [Tooltip("Time in seconds to wait after starting pickup animation to pick up the weapon.")]
        [SerializeField]
        private float pickupWaitTime = 0.5f;

        /// <summary>
        /// True from Enable(true) until Enable(false). While set, HasInteractable events and
        /// UpdateInteraction do not change the tracked pickup.
        /// </summary>
        private bool isPickingUpWeapon = false;
        /// <summary>
        /// Kept so Enable(false) can stop a pending completion.
        /// </summary>
        private IEnumerator waitForPickupCR = null;
        private WeaponPickupInteractable weaponPickupInteractable = null;
        /// <summary>
        /// The set offered by the tracked pickup, refreshed by UpdateInteraction. None means
        /// nothing can be picked up.
        /// </summary>
        private WeaponSet interactionWeaponSet = WeaponSet.None;
        private XPlayer _player = null;
        private XPlayer Player
        {
            get
            {
                // The lookup is cached only once it succeeds. While no XPlayer exists, every
                // access repeats the lookup and logs the error again.
                if (_player == null)
                {
                    _player = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(gameObject);
                    if (_player == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XWeaponPickup ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", name);
                    }
                }

                return _player;
            }
        }
        
        private bool HasControl
        {
            get
            {
                // Reports control when there is no CharacterAbilities component at all.
                if (CharacterAbilities == null || CharacterAbilities.HasControl() == true)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The two handlers are registered on enable and removed on disable, so an inactive
        /// component gets neither event.
        /// </summary>
        private void OnEnable() 
        {
            EventHandler.RegisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventID.HasInteractable), OnHasInteractable);
            EventHandler.RegisterEvent<uint>(m_GameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked);
        }

        private void OnDisable() 
        {
            EventHandler.UnregisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventID.HasInteractable), OnHasInteractable);
            EventHandler.UnregisterEvent<uint>(m_GameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked);
        }

        public override bool CanStartAbility()
        {
            // Refreshes the weapon set and distance state first, so the check uses current values.
            UpdateInteraction();

            if (CanInteract() == true)
            {
                return true;
            }

            if (debugInteraction == true)
            {
                if (weaponPickupInteractable == null)
                {
                    DebugLog.Log(this, "weaponPickupInteractable is NULL");
                }

                if (interactionWeaponSet == WeaponSet.None)
                {
                    DebugLog.Log(this, "interactionWeaponSet is None");
                }

                // Logged when the offered set is already held, since no pickup is needed then.
                if (CurrentWeaponSet() == interactionWeaponSet)
                {
                    DebugLog.Log(this, string.Format("interactionWeaponSet is same as current: {0}", interactionWeaponSet.ToString()));
                }
            }

            return false;
        }

        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            if (debug == true)
            {
                DebugLog.Log(this, "Started");
            }

            EnvironmentEventGenerator envGenerator = Opsive.ThirdPersonController.Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
            if (envGenerator != null)
            {
                // Started with no source object and stopped in AbilityStopped, so it lasts exactly
                // as long as the ability.
                envGenerator.StartGeneratingEvent(EnvironmentEventType.PickingUpWeapon, null);
            }

            Enable(true);
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            if (debug == true)
            {
                DebugLog.Log(this, "Stopped");
            }

            EnvironmentEventGenerator envGenerator = Opsive.ThirdPersonController.Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
            if (envGenerator != null)
            {
                envGenerator.StopGeneratingEvent(EnvironmentEventType.PickingUpWeapon);
            }

            Enable(false);
        }

        public override void UpdateAbility()
        {
            base.UpdateAbility();

            UpdateInteraction();
        }

        public override string GetDestinationState(int layer)
        {
            // Only the base layer with a tracked pickup gets a state, which is that pickup's
            // interact animation for this player. Other layers get empty.
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                if (weaponPickupInteractable != null)
                {
                    animStateName = weaponPickupInteractable.GetInteractAnim(Player.PlayerID);
                    return animStateName;
                }
            }
            
            return string.Empty;
        }

        public override bool Move()
        {
            // The character's normal movement stops while picking up.
            return false;
        }

        public override bool CanInteractItem()
        {
            // Item interaction is blocked for the length of a pickup.
            return !isPickingUpWeapon;
        }

        public override bool CanBeInterrupted()
        {
            return true;
        }

        private void OnAttacked(uint playerID)
        {
            // Any Attacked event stops an active pickup. AbilityStopped then runs Enable(false),
            // which cancels the wait, so PickupComplete never runs.
            if (debug == true)
            {
                DebugLog.Log(this, "Attacked");
            }

            if (IsActive == true && CharacterAbilities != null)// Check to see if we are already in this ability, and try to stop the ability
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }

        private WeaponSet CurrentWeaponSet()
        {
            // Without a PlayerWeapons component this reports None. CanInteract then needs the
            // offered set to be anything but None.
            PlayerWeapons playerWeapons = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if (playerWeapons != null)
            {
                return playerWeapons.CurrentWeaponSet;
            }
            
            return WeaponSet.None;
        }
        
        private void Enable(bool bEnable)
        {
            if (debug == true)
            {
                DebugLog.Log(this, string.Format("Enable: {0}", bEnable));
            }

            if (bEnable == true)
            {
                // The flag is set first so the tracked pickup cannot change while Interact and
                // DetermineStates use it.
                isPickingUpWeapon = true;

                EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.PickupWeaponStarted));

                Interact();

                m_AnimatorMonitor.DetermineStates();
            }
            else
            {
                isPickingUpWeapon = false;

                // Stops only the completion coroutine; the pickup may have already completed.
                if (waitForPickupCR != null)
                {
                    StopCoroutine(waitForPickupCR);
                    waitForPickupCR = null;
                }
            }
        }

        private void OnHasInteractable(XInteractable interactable)
        {
            if (isPickingUpWeapon == false)
            {
                SetInteractable(interactable);
            }
            else if(debug == true)
            {
                Debug.LogFormat(gameObject, "XWeaponPickup::OnHasInteractable - {0} did not set interactable because they are already picking up a weapon.", name);
            }
        }

        /// <summary>
        /// A non-null interactable without a WeaponPickupInteractable is ignored, keeping the
        /// earlier pickup. Null clears the tracked pickup, first turning interaction off on it for
        /// the local player.
        /// </summary>
        private void SetInteractable(XInteractable interactable)
        {
            if (interactable != null)
            {
                WeaponPickupInteractable weaponInteractable = Opsive.ThirdPersonController.Utility.GetComponentForType<WeaponPickupInteractable>(interactable.gameObject);
                if (weaponInteractable != null)
                {
                    weaponPickupInteractable = weaponInteractable;

                    if (debug == true)
                    {
                        Debug.LogFormat(gameObject, "XWeaponPickup::SetInteractable - weaponPickupInteractable of {0} now set to {1}", gameObject.name, weaponPickupInteractable.name);
                    }
                }
            }
            else
            {
                if (debug == true)
                {
                    DebugLog.Log(this, "Disable Interaction");
                }

                interactionWeaponSet = WeaponSet.None;

                if (weaponPickupInteractable != null && Player != null && Player.isLocalPlayer == true)
                {
                    weaponPickupInteractable.EnableInteraction(false, Player.PlayerID);
                }

                weaponPickupInteractable = null;

                if (debug == true)
                {
                    Debug.LogFormat(gameObject, "XWeaponPickup::SetInteractable - weaponPickupInteractable of {0} now set to null.", gameObject.name);
                }
            }
        }

        private bool CanInteract()
        {
            // A non-local player always passes, so remote requests to start are not range-checked
            // here.
            if (Player != null && Player.isLocalPlayer == false)
            {
                return true;
            }

            if (weaponPickupInteractable != null)
            {
                // Needs an offered set other than None that differs from the current one. Holding
                // the same set blocks the pickup.
                if (interactionWeaponSet != WeaponSet.None && CurrentWeaponSet() != interactionWeaponSet)
                {
                    Vector3 ourPos = transform.position;
                    if (OffsetPos != null)
                    {
                        ourPos = OffsetPos.GetOffsetPosition();
                    }

                    Vector3 iPos = weaponPickupInteractable.transform.position;
                    OffsetPosition offsetPosition = Opsive.ThirdPersonController.Utility.GetComponentForType<OffsetPosition>(weaponPickupInteractable.gameObject);
                    if (offsetPosition != null)
                    {
                        iPos = offsetPosition.GetOffsetPosition();
                    }

                    // Squared distances again: with an interaction range of 2 the limit is 4, so
                    // the pickup is allowed at 1.5 units (2.25) but not at 2.5 (6.25).
                    float distBetween = (ourPos - iPos).sqrMagnitude;
                    float interactDist = weaponPickupInteractable.GetInteractionRange(gameObject);
                    if (distBetween <= (interactDist * interactDist))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        private void Interact()
        {
            if (debug == true)
            {
                DebugLog.Log(this, "Interact");
            }

            if (weaponPickupInteractable != null)
            {
                // LookAt can tilt the character. Zeroing the x angle afterwards keeps only the
                // horizontal turn.
                transform.LookAt(weaponPickupInteractable.transform);
                Vector3 ourEuler = transform.rotation.eulerAngles;
                ourEuler.x = 0;
                transform.rotation = Quaternion.Euler(ourEuler);

                WaitForPickup();
            }
        }

        private void WaitForPickup()
        {
            // With a wait of zero or less no coroutine starts, so PickupComplete is not reached
            // from here.
            if (pickupWaitTime > 0)
            {
                waitForPickupCR = WaitForPickup(pickupWaitTime);
                StartCoroutine(waitForPickupCR);
            }
            else if (debug == true)
            {
                DebugLog.LogWarning(this, "Waiting For Pickup - Length is zero!");
            }
        }

        private IEnumerator WaitForPickup(float waitTime)
        {
            if (debug == true)
            {
                DebugLog.Log(this, string.Format("Waiting For Pickup for {0} secs", waitTime));
            }

            // Re-determines states at the start of the wait, then completes after waitTime in
            // scaled seconds.
            m_AnimatorMonitor.DetermineStates();

            yield return new WaitForSeconds(waitTime);

            PickupComplete();
        }

        private void PickupComplete()
        {
            if (debug == true)
            {
                DebugLog.Log(this, "Pickup Complete");
            }

            // PickupWeaponComplete is raised only when the character has control and a set is on
            // offer. The ability is stopped either way.
            if (HasControl == true && interactionWeaponSet != WeaponSet.None)
            {
                if (debug == true)
                {
                    DebugLog.Log(this, string.Format("Pickup Complete - Weapon: {0}", interactionWeaponSet.ToString()));
                }

                EventHandler.ExecuteEvent<WeaponSet>(gameObject, Events.GetEventIDString(EventID.PickupWeaponComplete), interactionWeaponSet);
            }

            if (CharacterAbilities != null)
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }

        private void UpdateInteraction() 
        {
            // Skipped during a pickup, so the set passed to PickupWeaponComplete is the one
            // captured before it began.
            if (isPickingUpWeapon == false && weaponPickupInteractable != null)
            {
                interactionWeaponSet = weaponPickupInteractable.GetDefaultWeaponSet();

                if (Player != null && Player.isLocalPlayer == true)
                {
                    bool canInteract = CanInteract();

                    if (debugInteraction == true)
                    {
                        DebugLog.Log(this, string.Format("UpdateInteraction: {0}, Weapon Set: {1}, Can Interact: {2}", weaponPickupInteractable.name, interactionWeaponSet.ToString(), canInteract.ToString()));
                        Debug.LogFormat(weaponPickupInteractable, "UpdateInteraction: {0}, Can Interact: {1}", weaponPickupInteractable.name, canInteract);
                    }
                    
                    // Runs on every refresh, so interaction on the pickup switches on and off as
                    // the local player moves in and out of range or changes weapon set.
                    weaponPickupInteractable.EnableInteraction(canInteract, Player.PlayerID);
                }
            }
        }
    }
}

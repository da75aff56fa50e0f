/*
 * Shows a guard's caution status as an icon and, while the guard is disabled with time left, as a
 * whole-second countdown. The status is read once from the Guard component when Indicatee is set.
 * After that it comes from the GuardStatusChanged event, registered in Awake, unregistered in
 * OnDestroy, and filtered to this indicatee. UpdateGuardStatus stores the status and the end time,
 * then UpdateIcon starts or stops a coroutine that rewrites the text only when the shown second
 * changes.
 */
namespace ProjectX.UI.HUD
{
    using AI;
    using SELDELOR.AI;
    using Networking;
    using Opsive.ThirdPersonController;
    using System.Collections;
    using UnityEngine;
    using TMPro;

    public class UIIndicatorGuard : UIIndicator
    {
        [SerializeField]
        private Sprite guardWatchingIcon = null;
        [SerializeField]
        private Sprite guardArrestingIcon = null;
        [SerializeField]
        private Sprite guardSleepingIcon = null;
        [SerializeField]
        private GameObject guardDisabledTimerObj = null;
        [SerializeField]
        private TextMeshProUGUI guardDisabledTimerText = null;

        private CautionStatus currentStatus;
        /// <summary>
        /// Absolute Time.time at which the guard's disabled period ends; 0 means there is none.
        /// </summary>
        private float expectedDisabledEndTime = 0.0f;
        private Coroutine disabledTimerCoroutine = null;
        /// <summary>
        /// -1 can never equal the countdown, which is clamped to 0 or more, so the first tick after
        /// a restart always writes the text.
        /// </summary>
        private int currentDisabledTimeShown = -1;

        protected override void Awake()
        {
            base.Awake();

            EventHandler.RegisterEvent<uint, CautionStatus>(EventSystem.Events.GetEventIDString(EventSystem.EventID.GuardStatusChanged), OnGuardStatusChanged);
        }

        /// <summary>
        /// Removes the handler registered in Awake so the event stops calling into this object
        /// after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<uint, CautionStatus>(EventSystem.Events.GetEventIDString(EventSystem.EventID.GuardStatusChanged), OnGuardStatusChanged);
        }

        protected override void ShowOnScreen()
        {
            Show(false, true, true, true, false);
        }
        protected override void ShowOffScreen()
        {
            Show(false, true, false, true, true);
        }

        /// <summary>
        /// Seeds the status straight from the guard, because the event only reports later changes.
        /// </summary>
        protected override void OnIndicateeSet()
        {
            base.OnIndicateeSet();

            if (Indicatee != null)
            {
                Guard guard = Utility.GetComponentForType<Guard>(Indicatee);
                if(guard != null)
                {
                    UpdateGuardStatus(guard, guard.GetGuardStatus());
                }
                else
                {
                    Debug.LogErrorFormat(Indicatee, "UIIndicatorGuard::Awake - indicator attached to {0} which does not have a Guard component!", Indicatee.name);
                }
            }
        }

        private void UpdateIcon()
        {
            // Statuses not listed leave the icon and timer as they are. Chasing always has an end
            // time of 0, so it always hides the timer.
            switch (currentStatus)
            {
                case CautionStatus.GuardWatching:
                    icon.sprite = guardWatchingIcon;
                    guardDisabledTimerObj.SetActive(false);
                    StopUpdatingDisabledTimer();
                    break;
                case CautionStatus.GuardSleeping:
                    icon.sprite = guardSleepingIcon;
                    guardDisabledTimerObj.SetActive(true);
                    StartUpdatingDisabledTimer();
                    break;
                case CautionStatus.GuardChasing:
                case CautionStatus.GuardArresting:
                    icon.sprite = guardArrestingIcon;
                    if(expectedDisabledEndTime > Time.time)
                    {
                        guardDisabledTimerObj.SetActive(true);
                        StartUpdatingDisabledTimer();
                    }
                    else
                    {
                        guardDisabledTimerObj.SetActive(false);
                        StopUpdatingDisabledTimer();
                    }
                    break;
            }
        }

        /// <summary>
        /// The event fires for every guard, so each indicator looks up the ID and ignores guards
        /// other than its own indicatee. It returns quietly when there is no GuardManager.
        /// </summary>
        private void OnGuardStatusChanged(uint guardID, CautionStatus newStatus)
        {
            if(GuardManager.Instance == null)
            {
                return;
            }

            Guard guard = GuardManager.Instance.GetGuardByID(guardID);
            if(guard == null)
            {
                Debug.LogErrorFormat("UIIndicatorGuard::OnGuardStatusChanged - No guard found with ID {0}!", guardID);
                return;
            }

            if (guard.gameObject == Indicatee)
            {
                UpdateGuardStatus(guard, newStatus);
            }
        }

        /// <summary>
        /// Example: sleeping with 7.3 s remaining at Time.time 100 sets the end time to 107.3, and
        /// the countdown first shows 8.
        /// </summary>
        private void UpdateGuardStatus(Guard guard, CautionStatus newStatus)
        {
            currentStatus = newStatus;
            
            if(currentStatus == CautionStatus.GuardSleeping || currentStatus == CautionStatus.GuardArresting)
            {
                expectedDisabledEndTime = Time.time + guard.GetDisabledTimeRemaining();
            }
            else
            {
                expectedDisabledEndTime = 0.0f;
            }

            UpdateIcon();
        }

        private void StartUpdatingDisabledTimer()
        {
            // Stops any running coroutine first so only one countdown runs; stopping also resets
            // the shown value, so the new countdown writes at once.
            if (disabledTimerCoroutine != null)
            {
                StopUpdatingDisabledTimer();
            }
            disabledTimerCoroutine = StartCoroutine(DisabledTimerUpdate());
        }

        private void StopUpdatingDisabledTimer()
        {
            if (disabledTimerCoroutine != null)
            {
                StopCoroutine(disabledTimerCoroutine);
                disabledTimerCoroutine = null;
                currentDisabledTimeShown = -1;
            }
        }

        /// <summary>
        /// Ticks every frame until stopped. Example: 107.3 - 105.9 = 1.4 rounds up to 2. After the
        /// end time it keeps showing 0; only UpdateIcon stops the coroutine or hides the timer.
        /// </summary>
        private IEnumerator DisabledTimerUpdate()
        {
            while (true)
            {
                int secondsRemaining = Mathf.CeilToInt(expectedDisabledEndTime - Time.time);
                if (secondsRemaining < 0)
                {
                    secondsRemaining = 0;
                }

                if(secondsRemaining != currentDisabledTimeShown)
                {
                    UpdateDisabledTimerText(secondsRemaining);
                }

                yield return null;
            }
        }

        private void UpdateDisabledTimerText(int seconds)
        {
            // Caches the value before writing it, so the coroutine skips frames where the second
            // has not changed.
            currentDisabledTimeShown = seconds;
            guardDisabledTimerText.text = currentDisabledTimeShown.ToString();
        }

    }
}

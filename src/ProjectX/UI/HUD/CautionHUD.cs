/*
 * Shows the local player's caution state as an icon, a localized text term and, while a guard is
 * sleeping, a countdown in whole seconds. Three events drive it: status changes and timer changes
 * are accepted only for PlayerManager's local player ID, and a hide event sets the alpha to zero.
 * ChangeStatus runs the old state's exit handler, stores the new status, then runs the new state's
 * enter handler, and Update calls the current state's per-frame handler. expectedSleepEndTime and
 * currentSleepTimeShown are shared by the timer event, the sleeping state handlers and
 * UpdateSleepTimer.
 */
namespace ProjectX.UI.HUD
{
    using UnityEngine;
	using TMPro;
	using Opsive.ThirdPersonController;
	using SELDELOR.Utils;
	using ProjectX.Player;
	using ProjectX.EventSystem;
	using UnityEngine.UI;
	using Networking;
	using I2.Loc;

    [RequireComponent(typeof(CanvasGroup))]
    public class CautionHUD : MonoBehaviour
    {
        /// <summary>
        /// When true, ChangeStatus logs every status it switches to.
        /// </summary>
        public bool debug = false;

        [Header("Icons")]
        [SerializeField] private Sprite guardWatchingIcon;
        [SerializeField] private Sprite guardArrestingIcon;
        [SerializeField] private Sprite guardSleepingIcon;
        [SerializeField] private Image cautionImage;
        [SerializeField] private GameObject sleepingTimerObj;
        [SerializeField] private TextMeshProUGUI sleepingTimerText;

        [Header("Localisation")]
        [TermsPopup] [SerializeField] private string guardWatchingText;
        [TermsPopup] [SerializeField] private string guardArrestingText;
        [TermsPopup] [SerializeField] private string guardSleepingText;
        [SerializeField] private Localize cautionText;

        [SerializeField] private bool hideOnEnable = true;

        private CanvasGroup canvasGroup;
        private Animator animator;

        /// <summary>
        /// Absolute Time.time at which the sleep countdown reaches zero; only OnCautionTimerChanged
        /// sets it.
        /// </summary>
        private float expectedSleepEndTime;
        /// <summary>
        /// Last whole-second value written to sleepingTimerText. The value -1 means nothing has
        /// been written since startup or since the last exit from GuardSleeping, and
        /// EnterState_GuardSleeping checks for it.
        /// </summary>
        private int currentSleepTimeShown = -1;
        
        /// <summary>
        /// Starts as None, so the first non-None status runs ExitState_None, which makes the HUD
        /// visible.
        /// </summary>
        private CautionStatus currentStatus = CautionStatus.None;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            animator = GetComponentInChildren<Animator>();

            // The timer object stays hidden until a timer value arrives while the guard is
            // sleeping.
            if(sleepingTimerObj != null)
            {
                sleepingTimerObj.SetActive(false);
            }

			// Subscriptions last from Awake to OnDestroy instead of following OnEnable and
			// OnDisable.
			EventHandler.RegisterEvent<uint, CautionStatus>(Events.GetEventIDString(EventID.CautionStatusChanged), OnCautionStatusChanged);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.HudCautionHide), OnHudCautionHide);
            EventHandler.RegisterEvent<uint, float>(Events.GetEventIDString(EventID.CautionTimerChanged), OnCautionTimerChanged);
        }

        private void OnEnable()
        {
            if (hideOnEnable)
            {
				if(canvasGroup != null)
				    canvasGroup.alpha = 0f;

                // The reset is skipped when already None, so Close is not replayed. Otherwise the
                // current state's exit handler runs, then EnterState_None.
                if (currentStatus != CautionStatus.None)
                {
                    ChangeStatus(CautionStatus.None);
                }
            }
        }

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<uint, CautionStatus>(Events.GetEventIDString(EventID.CautionStatusChanged), OnCautionStatusChanged);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.HudCautionHide), OnHudCautionHide);
            EventHandler.UnregisterEvent<uint, float>(Events.GetEventIDString(EventID.CautionTimerChanged), OnCautionTimerChanged);
		}

        private void OnCautionStatusChanged(uint playerID, CautionStatus newStatus)
        {
            // Events for other players are dropped, and so is every event while
            // PlayerManager.Instance is null.
            if(PlayerManager.Instance != null && playerID == PlayerManager.Instance.LocalPlayerID)
            {
                ChangeStatus(newStatus);
            }
        }

        private void OnCautionTimerChanged(uint playerID, float duration)
        {
            if(PlayerManager.Instance != null && playerID == PlayerManager.Instance.LocalPlayerID)
            {
                // Converts the relative duration into an end time. For example, at Time.time 12.3
                // with duration 5 the end is 17.3, and the call below shows 5 at once.
                expectedSleepEndTime = Time.time + duration;
                UpdateSleepTimer();

                // The timer object is shown here only if the guard is already sleeping. A timer
                // that arrives first is shown by EnterState_GuardSleeping, but only if
                // sleepingTimerText is set, because otherwise UpdateSleepTimer leaves
                // currentSleepTimeShown at -1.
                if (currentStatus == CautionStatus.GuardSleeping && sleepingTimerObj != null)
                {
                    sleepingTimerObj.SetActive(true);
                }
            }
        }

        private void ChangeStatus(CautionStatus newStatus)
        {
			// Exit must run before currentStatus is overwritten. Switching to the same status
			// still runs its exit and enter handlers. For GuardSleeping that hides the timer until
			// the next timer event.
			switch (currentStatus)
			{
				case CautionStatus.None: ExitState_None(); break;
				case CautionStatus.GuardWatching: ExitState_GuardWatching(); break;
				case CautionStatus.GuardArresting: ExitState_GuardArresting(); break;
				case CautionStatus.GuardSleeping: ExitState_GuardSleeping(); break;
			}
            if (debug)
            {
                Debug.Log("ChangeStatus to " + newStatus.ToString());
            }
			currentStatus = newStatus;
			switch (currentStatus)
			{
				case CautionStatus.None: EnterState_None(); break;
				case CautionStatus.GuardWatching: EnterState_GuardWatching(); break;
				case CautionStatus.GuardArresting: EnterState_GuardArresting(); break;
				case CautionStatus.GuardSleeping: EnterState_GuardSleeping(); break;
			}
        }

		private void Update()
		{
			// Only GuardSleeping does per-frame work, which is refreshing the countdown.
			switch (currentStatus)
			{
				case CautionStatus.None: UpdateState_None(); break;
				case CautionStatus.GuardWatching: UpdateState_GuardWatching(); break;
				case CautionStatus.GuardArresting: UpdateState_GuardArresting(); break;
				case CautionStatus.GuardSleeping: UpdateState_GuardSleeping(); break;
			}
		}

		private void EnterState_None()
		{
            // Entering None plays Close but leaves canvasGroup alpha unchanged.
            if(animator != null)
            {
                animator.Play("Close");
            }
		}

		private void UpdateState_None()
		{

		}

		private void ExitState_None()
		{
            // Leaving None shows the HUD for whichever status follows. Only this path sets alpha
            // back to 1.
            if(canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
            }

            if (animator != null)
            {
                animator.Play("Appear");
            }
		}

		private void EnterState_GuardWatching()
		{
            if(cautionImage != null)
            {
                cautionImage.sprite = guardWatchingIcon;
            }

            if(cautionText != null)
            {
                cautionText.SetTerm(guardWatchingText);
            }
		}

		private void UpdateState_GuardWatching()
		{

		}

		private void ExitState_GuardWatching()
		{

		}

		private void EnterState_GuardArresting()
		{
            if(cautionImage != null)
            {
                cautionImage.sprite = guardArrestingIcon;
            }

            if(cautionText != null)
            {
                cautionText.SetTerm(guardArrestingText);
            }
		}

		private void UpdateState_GuardArresting()
		{

		}

		private void ExitState_GuardArresting()
		{

		}

		private void EnterState_GuardSleeping()
		{
            if (cautionImage != null)
            {
                cautionImage.sprite = guardSleepingIcon;
            }

            if(cautionText != null)
            {
                cautionText.SetTerm(guardSleepingText);
            }

            //Activate timer
            if(currentSleepTimeShown != -1 && sleepingTimerObj != null)
            {
                sleepingTimerObj.SetActive(true);
            }
		}

		private void UpdateState_GuardSleeping()
		{
            UpdateSleepTimer();
		}

		private void ExitState_GuardSleeping()
		{
            //Disable timer
            if (sleepingTimerObj != null)
            {
                sleepingTimerObj.SetActive(false);
            }
            // Cleared so that the next sleep does not show the timer until a fresh timer event
            // arrives.
            currentSleepTimeShown = -1;
		}

        private void UpdateSleepTimer()
        {
            if (sleepingTimerText == null)
                return;

            // Rounds up partial seconds: 2.1 s left shows 3 and 0.4 s shows 1. The display reaches
            // 0 only once the end time has passed, and negative values are clamped to 0.
            int timeLeft = Mathf.CeilToInt(expectedSleepEndTime - Time.time);
            if (timeLeft < 0)
            {
                timeLeft = 0;
            }

            // Text is assigned only when the whole-second value changes, not every frame.
            if(currentSleepTimeShown != timeLeft)
            {
                sleepingTimerText.text = timeLeft.ToString();
                currentSleepTimeShown = timeLeft;
            }
        }

        /// <summary>
        /// Hides by alpha only and leaves currentStatus unchanged. A later change between two
        /// non-None statuses does not restore the alpha.
        /// </summary>
        private void OnHudCautionHide()
        {
			if(canvasGroup != null)
				canvasGroup.alpha = 0f;
        }
    }
}

/*
 * Shows a countdown popup when the ShowAFKWarning event arrives and hides it on CancelAFKWarning.
 * The warning handler sets an end time, and Update recomputes the whole seconds left each frame,
 * rewriting the mm:ss text only when that number changes. The showAFKPopup flag remembers an open
 * popup so that re-enabling the object replays the show animation.
 */
using SELDELOR.UI;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.UI
{
	public class UIAFKKickPopup : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI timerText;

		[SerializeField]
		private UIAnimatedPanel animatedPanel;

		private bool showAFKPopup;

		private float warningEndTime;

		private int displayedWarningTime;

		private void Start()
		{
			EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.ShowAFKWarning), OnShowAFKWarning);
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.CancelAFKWarning), OnCancelAFKWarning);
		}

		private void OnEnable()
		{
			if (showAFKPopup)
			{
				animatedPanel.ShowAnimate();
			}
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.ShowAFKWarning), OnShowAFKWarning);
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.CancelAFKWarning), OnCancelAFKWarning);
		}

		private void OnShowAFKWarning(float warningTime)
		{
			warningEndTime = Time.time + warningTime;
			// On a server the timer is hidden and the end time is zeroed, which stops Update from
			// counting down.
			if (NetworkServer.active)
			{
				timerText.gameObject.SetActive(false);
				warningEndTime = 0f;
			}
			else
			{
				timerText.gameObject.SetActive(true);
				timerText.SetText(warningTime.ToString());
			}
			animatedPanel.ShowAnimate();
			showAFKPopup = true;
		}

		private void OnCancelAFKWarning()
		{
			showAFKPopup = false;
			animatedPanel.HideAnimate();
		}

		private void UpdateTimerText(int warningTime)
		{
			displayedWarningTime = warningTime;
			// For example, 125 seconds shows as 02:05.
			timerText.text = $"{displayedWarningTime / 60:00}:{displayedWarningTime % 60:00}";
		}

		private int CalculateWarningTimeSeconds()
		{
			// Rounds up so 4.2 seconds left shows as 5, and clamps to zero once the end time has
			// passed.
			int num = Mathf.CeilToInt(warningEndTime - Time.time);
			if (num < 0)
			{
				num = 0;
			}
			return num;
		}

		private void Update()
		{
			if (base.isActiveAndEnabled && warningEndTime > 0f)
			{
				int num = CalculateWarningTimeSeconds();
				if (num != displayedWarningTime)
				{
					UpdateTimerText(num);
				}
			}
		}
	}
}

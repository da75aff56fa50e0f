using Opsive.ThirdPersonController;

using UnityEngine;

using ProjectX.EventSystem;
using System.Collections;
using ProjectX.Networking;
using SELDELOR.UI.SceneManagement;

namespace SELDELOR.UI
{
    public class UIOffline : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup = null;

        private void OnEnable()
        {
			// Restarts on every enable, so the state is checked again each time this UI is shown.
			StartCoroutine(CheckForInternetConnection());
		}

		private IEnumerator CheckForInternetConnection()
		{
			// There is a race condition here - but notihing should be possible in our UIOffline scene until the game has fully loaded at this point
			// Eventually the player will be shown either this UI or can proceed, but since both could never be triggered - this is unlikely to be an issue
			yield return null;

			// Uses the state recorded at launch, so a connection regained later does not enable
			// the buttons.
			if (UNetManager.Instance != null && UNetManager.Instance.HadInternetConnectionAtLaunch)
            {
				ToggleButtons(true);

				if (canvasGroup != null)
                {
					// Alpha 0 only hides the offline notice; it may still take input if the group
					// is set to do so.
					canvasGroup.alpha = 0.0f;
                }
			}
            else
            {
				ToggleButtons(false);

				if (canvasGroup != null)
				{
					canvasGroup.alpha = 1.0f;
				}
			}
		}

		private void ToggleButtons(bool enable)
        {
			EventHandler.ExecuteEvent<UISceneButton.UISceneButtonType, bool>(Events.GetEventIDString(EventID.ToggleSceneButtonInteractable), UISceneButton.UISceneButtonType.Play, enable);
			EventHandler.ExecuteEvent<UISceneButton.UISceneButtonType, bool>(Events.GetEventIDString(EventID.ToggleSceneButtonInteractable), UISceneButton.UISceneButtonType.CustomGame, enable);
		}
    }
}

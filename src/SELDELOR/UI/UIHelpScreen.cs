/*
 * Runs a paged help screen in which each page is a GameObject and only the current one is active.
 * When the UI scene manager switches to this screen's scene, the index returns to the first page,
 * and Next/Previous step through pages with the index clamped to the list's range. Each page
 * change rewrites the localized page counter and enables or disables the arrow buttons. An EndGame
 * network message that arrives while the screen is active navigates back as if the back button
 * were pressed.
 */
using SELDELOR.UI.SceneManagement;
using SELDELOR.Utils;
using SELDELOR.Localisation;
using ProjectX.EventSystem;
using ProjectX.UI;
using ProjectX.Utils;
using static NetworkMessageData;
using Opsive.ThirdPersonController;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

namespace SELDELOR.UI
{
    public class UIHelpScreen : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> helpPages;

        [SerializeField]
        private TextMeshProUGUI currentPageText;

        [SerializeField]
        private Button nextPageButton;

        [SerializeField]
        private Button previousPageButton;

        /// <summary>
        /// Index into helpPages, kept between 0 and Count-1 by SetPage.
        /// </summary>
        private int currentPageIdx = 0;

        void Awake()
        {
            // Awake only sets the counter and button states; pages are switched on when the
            // screen's scene becomes the active UI scene.
            UppdateCurrentPageUI();
            EventHandler.RegisterEvent<MessageData>(EventID.ReceivedNetworkMessage.GetEventIDString(), OnReceivedNetworkMessage);

            UISceneManager.UISceneChanged += UISceneChanged;
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent<MessageData>(EventID.ReceivedNetworkMessage.GetEventIDString(), OnReceivedNetworkMessage);
            UISceneManager.UISceneChanged -= UISceneChanged;
        }

        void UISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            // Compares against this object's own scene, so the reset happens only when this screen
            // is the one being switched to.
            if (newUIScene == gameObject.scene)
            {
                // this screen is now visible so reset to page one
                currentPageIdx = 0;

                for (int i = 0; i < helpPages.Count; ++i)
                {
                    if (helpPages[i] != null)
                    {
                        helpPages[i].SetActive(i == currentPageIdx);
                    }
                }
                UppdateCurrentPageUI();
            }
        }

        void OnReceivedNetworkMessage(NetworkMessageData.MessageData messageData)
        {
            if (gameObject.activeInHierarchy == true)
            {
                if (messageData.messageType == ProjectX.NetworkMessageType.EndGame)
                {
                    Singleton<UISceneManager>.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.Back);
                }
            }
        }

        public void UppdateCurrentPageUI()
        {
            if (currentPageText != null)
            {
                string PageNumberMessage = LocalisationManager.GetLocalisedString("Help/PageNumber");
                if (PageNumberMessage != null)
                {
                    // The localized message gets a 1-based page number and the page count; index 1
                    // of 4 pages passes 2 and 4.
                    currentPageText.text = string.Format(PageNumberMessage, (currentPageIdx + 1), helpPages.Count);
                }
            }

            if (nextPageButton != null)
            {
                // With 4 pages, index 3 disables Next and index 0 disables Previous.
                SetButtonEnabled(nextPageButton, (currentPageIdx < helpPages.Count-1));
            }

            if (previousPageButton != null)
            {
                SetButtonEnabled(previousPageButton, (currentPageIdx > 0));
            }
        }

        private void SetButtonEnabled(Button b, bool enable)
        {
            b.interactable = enable;

            // The Disabled trigger is fired only when disabling, on the button's own animator.
            if (!enable)
            {
                // Play Disabled anim on the animator attached to the button
                b.animator.SetTrigger("Disabled");
            }
        }

        private void SetPage(int _newPageIdx)
        {
            if (helpPages[currentPageIdx] != null)
            {
                helpPages[currentPageIdx].SetActive(false);
            }

            // Clamping turns a step past either end into the same page; NextPage on the last of 4
            // asks for index 4 and stays on 3, switching that page off and back on.
            currentPageIdx = Mathf.Clamp(_newPageIdx, 0, helpPages.Count - 1);

            if (helpPages[currentPageIdx] != null)
            {
                helpPages[currentPageIdx].SetActive(true);
            }

            UppdateCurrentPageUI();
        }

        public void NextPage()
        {
            SetPage(currentPageIdx+1);
        }

        public void PreviousPage()
        {
            SetPage(currentPageIdx-1);
        }
    }
}

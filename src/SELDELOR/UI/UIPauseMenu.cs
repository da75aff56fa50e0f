/*
 * Follows the pause menu's UI scene as it becomes or stops being the current UI panel. Opening
 * sets the console's LocalInPauseMenu flag and plays the menu-in sound. Closing clears the flag,
 * plays the menu-out sound and closes the popup, and it also runs when a panel is hidden and when
 * this object is destroyed. The exit buttons open confirmation popups. Confirming exit to menu
 * stops a pure client and then starts the main-menu loading screen, and confirming exit to desktop
 * quits the application.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;
using ProjectX.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Console;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.UI;

namespace SELDELOR.UI
{
    public class UIPauseMenu : MonoBehaviour
    {
        public static bool debug = false;

        [SerializeField]
        private UIPopupBox popup;

        [SerializeField]
        private PopupData exitMenuPopupData;

        [SerializeField]
        private PopupData exitDesktopPopupData;

        //
        // Unity functions
        //

        private void Awake()
        {
            // This is a static event, so it must be removed in OnDestroy or it keeps calling into
            // the destroyed component.
            UISceneManager.UIScenePanelChanged += UISceneChanged;

            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.UIScenePanelHidden), UIScenePanelHidden);
        }

        private void OnDestroy()
        {
            UISceneManager.UIScenePanelChanged -= UISceneChanged;

            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.UIScenePanelHidden), UIScenePanelHidden);

            // Closing on destroy makes sure the console flag is not left set after the menu is
            // gone.
            PauseScreenClosed();
        }

        //
        // Local functions
        //

        private void UISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            // The comparison is with the scene this component lives in, so the menu reacts only
            // when its own scene is entered or left.
            if (newUIScene == gameObject.scene)
            {
                PauseScreenOpened();
            }
            else if (previousUIScene == gameObject.scene)
            {
                PauseScreenClosed();
            }
        }

        /// <summary>
        /// The argument is ignored; hiding any panel counts as closing the pause screen.
        /// </summary>
        private void UIScenePanelHidden(bool preventPlayerInput)
        {
            PauseScreenClosed();
        }

        private void PauseScreenOpened()
        {
            ConsoleManager.Instance.LocalInPauseMenu = true;
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_ESCMENUIN, gameObject);
        }

        private void PauseScreenClosed()
        {
            if (ConsoleManager.Instance != null)
            {
                ConsoleManager.Instance.LocalInPauseMenu = false;
            }
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_ESCMENUOUT, gameObject);

            popup.Close();
        }

        // ExitMenuButton
        public void OpenExitMenuPopup()
        {
            if (popup != null && exitMenuPopupData != null)
            {
                popup.Setup(exitMenuPopupData.info, ExitMenuPopupSuccess);
            }
        }

        // ExitDesktopButton
        public void OpenExitDesktopPopup()
        {
            if (popup != null && exitDesktopPopupData != null)
            {
                popup.Setup(exitDesktopPopupData.info, ExitDesktopPopupSuccess);
            }
        }

        // ExitMenuPopupData.success
        private void ExitMenuPopupSuccess(object output)
        {
            // Only a client with no active server is stopped here; a host skips this step.
            if (NetworkClient.active &&
                !NetworkServer.active &&
                UNetManager.Instance != null)
            {
                if (debug)
                {
                    DebugLog.Log(this, "Stop Client - Going to Main Menu");
                }
                UNetManager.Instance.StopClient();
            }

            // The main-menu loading screen starts in every case, whether or not the client was
            // stopped.
            XUILoadingScreenManager.Instance.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);
        }

        // ExitDesktopPopupData.success
        private void ExitDesktopPopupSuccess(object output)
        {
            // Application.Quit has no effect in the Unity editor.
            Application.Quit();
        }
    }
}

/*
 * A button that reports a typed click to UISceneManager and can be enabled or disabled by type.
 * Awake caches the Button and subscribes to the ToggleSceneButtonInteractable event, which carries
 * a button type and a bool. Start adds the click listener, which passes buttonType to
 * UISceneManager.OnUISceneButtonClick when the manager exists.
 */
using UnityEngine;
using UnityEngine.UI;

using SELDELOR.Utils;

namespace SELDELOR.UI.SceneManagement
{
    [RequireComponent(typeof(Button))]
    public class UISceneButton : MonoBehaviour
    {
        /// <summary>
        /// Unity serializes enum fields as their numeric values, so inserting or reordering entries
        /// changes which type existing buttons and UISceneGroupData assets refer to.
        /// </summary>
        public enum UISceneButtonType
        {
            Apply,
            Back,
            Cancel,
            CreateGame,
            Default,
            Easy,
            Exit,
            FindGame,
            Help,
            Hard,
            JoinPrivateGame,
            JoinPublicGame,
            Leave,
            Medium,
            Multiplayer,
            No,
            Ok,
            Options,
            Play,
            Resume,
            Solo,
            Sulk,
            ViewRules,
            Yes,
            PatchNotes,
            Pause,
            ScorePanelOpen,
            ScorePanelClose,
            Lobby,
            WinnersScreen,
            RFKOpen,
            RFKClose,
            QuickPlay,
            VersusBots,
            CreateCustomGame,
            CustomGame,
            Credits,
            ScoreBoardScreen,
            PlayerProfile
        };

        public static bool bDebug = false;

        public UISceneButtonType buttonType; 
        private Button button;

        private void Awake()
        {
            button = GetComponent<Button>();

            Opsive.ThirdPersonController.EventHandler.RegisterEvent<UISceneButtonType, bool>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ToggleSceneButtonInteractable), OnToggleSceneButtonInteractable);

        }

        private void OnDestroy()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<UISceneButtonType, bool>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ToggleSceneButtonInteractable), OnToggleSceneButtonInteractable);
        }

        private void Start()
        {
            // Added in Start, after Awake has cached the Button.
            button.onClick.AddListener(() => { OnClick(); });
        }

        private void OnClick()
        {
            if (bDebug)
            {
                Debug.LogFormat("UISceneButton - OnClick button of type '{0}'.", buttonType);
            }

            if(UISceneManager.Instance != null)
            {
                UISceneManager.Instance.OnUISceneButtonClick(buttonType);
            }
        }

        private void OnToggleSceneButtonInteractable(UISceneButtonType typeToToggle, bool isInteractable)
        {
            // Buttons inactive in the hierarchy ignore the event, so a button hidden when the
            // event fires keeps its old interactable state.
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }

            // Every active button whose type matches is changed, not only the first one.
            if (buttonType == typeToToggle && button)
            {
                button.interactable = isInteractable;
            }
        }
    }
}

/*
 * Lets one component serve as a Save, SaveAs or Delete button: each click is forwarded to the
 * matching ServerConfigManager method. It also listens for the manager's selection events. Save
 * and Delete become non-interactable when a preset is selected and interactable when a
 * user-generated config is selected. SaveAs is never toggled here.
 */
using UnityEngine;
using UnityEngine.UI;
using SELDELOR.Utils;

namespace ServerConfigList
{
    [RequireComponent(typeof(Button))]
    public class ServerConfigButton : MonoBehaviour
    {
        public enum ServerConfigButtonType
        {
            Save,
            SaveAs,
            Delete
        }

        public ServerConfigButtonType buttonType;
        private Button serverConfigButton;

        private void Awake()
        {
            serverConfigButton = GetComponent<Button>();

            if (serverConfigButton != null)
            {
                // The listener calls ButtonPressed, which reads buttonType at click time, so a
                // type changed later still takes effect.
                serverConfigButton.onClick.AddListener(delegate () { ButtonPressed(); });
            }

            // The manager must already exist in Awake, or this button never receives selection
            // events.
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                Singleton<ServerConfigManager>.Instance.ServerConfigPresetSelected += OnServerConfigPresetSelected;
                Singleton<ServerConfigManager>.Instance.ServerConfigUserGeneratedSelected += OnServerConfigUserGeneratedSelected;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes with the same handlers so the manager does not keep calling a destroyed
            // button.
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                Singleton<ServerConfigManager>.Instance.ServerConfigPresetSelected -= OnServerConfigPresetSelected;
                Singleton<ServerConfigManager>.Instance.ServerConfigUserGeneratedSelected -= OnServerConfigUserGeneratedSelected;
            }
        }

        private void ButtonPressed()
        {
            // With no manager, a click does nothing.
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                if (buttonType == ServerConfigButtonType.Save)
                {
                    Singleton<ServerConfigManager>.Instance.SavePresetButton();
                }
                else if (buttonType == ServerConfigButtonType.SaveAs)
                {
                    Singleton<ServerConfigManager>.Instance.SaveAsPresetButton();
                }
                else if (buttonType == ServerConfigButtonType.Delete)
                {
                    Singleton<ServerConfigManager>.Instance.DeletePresetButton();
                }
            }
        }

        public void OnServerConfigPresetSelected(ServerConfig presetServerConfig)
        {
            // Selecting a preset disables Save and Delete.
            if (buttonType == ServerConfigButtonType.Delete || buttonType == ServerConfigButtonType.Save)
            {
                SetInteractableState(false);
            }
        }

        public void OnServerConfigUserGeneratedSelected(string userGeneratedJson, string configName)
        {
            // Selecting a user-generated config re-enables Save and Delete.
            if (buttonType == ServerConfigButtonType.Delete || buttonType == ServerConfigButtonType.Save)
            {
                SetInteractableState(true);
            }
        }

        private void SetInteractableState(bool state)
        {
            serverConfigButton.interactable = state;
        }
    }
}

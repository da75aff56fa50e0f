using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using SELDELOR.Utils;
using UnityEngine.SceneManagement;
using SELDELOR.UI.SceneManagement;

namespace ServerConfigList
{
    /// <summary>
    /// This component-based script houses the basics needed to execute the manipulation of the Dropdowns in the TestConfig Groups.
    /// </summary>
    public class ServerConfigPresetsDropdown : MonoBehaviour
    {
        // Globally-set debug bool for the class
        public static bool bDebug = false;

        // Component references
        private Dropdown serverConfigDropdown;
        /// <summary>
        /// Only one of the two dropdowns is used; the TMP one wins when both exist.
        /// </summary>
        private TMP_Dropdown serverConfigTMPDropdown;

        /// <summary>
        /// Options are cleared here so the first entry to the scene sees a count of 0 and asks for
        /// the top entry.
        /// </summary>
        private void Awake()
        {
            // Fetch component references
            serverConfigDropdown = GetComponentInChildren<Dropdown>();
            serverConfigTMPDropdown = GetComponentInChildren<TMP_Dropdown>();

            // Add listeners for whenever the value is changed in our dropdowns
            if (serverConfigTMPDropdown != null)
            {
                serverConfigTMPDropdown.ClearOptions();
                // The handler takes the component as an argument so both dropdown kinds can share
                // SendDropdownValue.
                serverConfigTMPDropdown.onValueChanged.AddListener(delegate { DropdownValueChange(serverConfigTMPDropdown); });
            }
            else if (serverConfigDropdown != null)
            {
                serverConfigDropdown.ClearOptions();
                serverConfigDropdown.onValueChanged.AddListener(delegate { DropdownValueChange(serverConfigDropdown); });
            }
            else
            {
                Debug.LogError("ServerConfigPresetsDropdown - No Dropdown component found!");
            }

            // If they have an instance (should do), register our listeners
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                // Register our listeners
                Singleton<ServerConfigManager>.Instance.UpdateDropdownOptions += UpdateDropdownOptions;
                // Both handlers are removed in OnDestroy; keep the lists in step.
                Singleton<ServerConfigManager>.Instance.SetDropdownSelected += SetDropdownSelected;
            }

            // Attach a Scene-wide listener for when the UIScene changes; useful for when we enter the scene for the first time
            // and need to grab data from disk
            UISceneManager.UISceneChanged += UISceneChanged;
        }

        // Un-hook any listeners
        private void OnDestroy()
        {
            // If they have an instance, unregister our listeners
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                // Un-hook our listeners
                Singleton<ServerConfigManager>.Instance.UpdateDropdownOptions -= UpdateDropdownOptions;
                // Without this, the manager's events would call into a destroyed component.
                Singleton<ServerConfigManager>.Instance.SetDropdownSelected -= SetDropdownSelected;
            }

            // Remove our Scene-based hook as we're now destroying
            UISceneManager.UISceneChanged -= UISceneChanged;
        }

        // Called when the manager returns the options we need
        private void UpdateDropdownOptions(List<Dropdown.OptionData> options)
        {
            // Strips user entries first so the options appended next aren't added twice on
            // repeated refreshes.
            ClearUserServerConfigs();

            // Add the options to this specific Dropdown
            if (serverConfigTMPDropdown != null)
            {
                List<TMP_Dropdown.OptionData> tmpOptions;
                // TMP takes its own option type; only the text is carried over, so images are
                // dropped.
                ConvertToTMPDropdownOptions(options, out tmpOptions);
                serverConfigTMPDropdown.AddOptions(tmpOptions);
            }
            else if (serverConfigDropdown != null)
            {
                // The options are appended after what is left, so the manager is expected to send
                // only entries beyond the presets.
                serverConfigDropdown.AddOptions(options);
            }
        }

        // Convenience function for TMPro Dropdown fields
        private void ConvertToTMPDropdownOptions(List<Dropdown.OptionData> options, out List<TMP_Dropdown.OptionData> tmpOptions)
        {
            // Ensure the list is there
            tmpOptions = new List<TMP_Dropdown.OptionData>();

            // A null list gives an empty result rather than an exception.
            if (options != null)
            {
                // Loop through all options in the default UI Dropdown; passed to us with the contents the manager has
                foreach (var item in options)
                {
                    // Add the text to the TMPro option data
                    tmpOptions.Add(new TMP_Dropdown.OptionData(item.text));
                }
            }
        }

        // Force the dropdown to a certain index
        private void SetDropdownSelected(int index)
        {
            if (serverConfigTMPDropdown != null)
            {
                // Setting value fires onValueChanged when the index differs, which sends the index
                // back to the manager.
                serverConfigTMPDropdown.value = index;
            }
            else if (serverConfigDropdown != null)
            {
                serverConfigDropdown.value = index;
            }
        }

        // Return the index that this Dropdown has currently settled on
        private int GetDropdownSelected()
        {
            if (serverConfigTMPDropdown != null)
            {
                return serverConfigTMPDropdown.value;
            }
            else if (serverConfigDropdown != null)
            {
                return serverConfigDropdown.value;
            }

            // -1 means no dropdown was found; the manager receives it as is.
            return -1;
        }

        // Called when the scene changes -- we want to automatically get the user's data when they enter
        private void UISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            // If this GO isn't null
            if (gameObject != null)
            {
                // Check if the new UIScene is this object's scene
                if (newUIScene == gameObject.scene)
                {
                    // The check against gameObject.scene means the event reaches every dropdown,
                    // but only the one in the entered scene runs its setup.
                    if (bDebug)
                    {
                        Debug.LogFormat("ServerConfigPresetsDropdown - UISceneChanged listener called; Moving to UIScene '{0}'.", gameObject.scene.name);
                    }

                    // Init this drowdown
                    EnteringUIScene();
                }
                // Else if the previous one was this object's scene
                else if (previousUIScene == gameObject.scene)
                {
                    if (bDebug)
                    {
                        Debug.LogFormat("ServerConfigPresetsDropdown - UISceneChanged listener called; Moving away from UIScene '{0}'.", gameObject.scene.name);
                    }

                    // De-init.
                    LeavingUIScene();
                }
            }
        }

        // Called when a Dropdown's value changes
        private void DropdownValueChange(Dropdown dropdown)
        {
            // Send the dropdown value, we do not want to force this
            SendDropdownValue(dropdown.value);
        }

        // Called when a TMP_Dropdown's value changes
        private void DropdownValueChange(TMP_Dropdown dropdown)
        {
            // Send the dropdown value, we do not want to force this
            SendDropdownValue(dropdown.value);
        }

        // Called when this UIScene is entered
        private void EnteringUIScene()
        {
            // Grab user configs if we can, and if we don't already have them
            GetUserServerConfigs();

            // Send the value of the dropdown; prompt loading of user configs, or preset configs if nothing else
            // has been loaded.
            SendDropdownValue(GetDropdownSelected(), true);
        }

        // Called when this UIScene is left
        private void LeavingUIScene()
        {
            // Presets stay; only user-generated entries after them are dropped, so files added
            // while away are reloaded on re-entry.
            ClearUserServerConfigs();
        }

        // Called when we want to load any 'User Generated Configs', which are ServerConfigs on disk, that the local user wants to keep
        private void GetUserServerConfigs()
        {
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                // An empty dropdown means first entry, so the manager is asked to force the
                // selection to the top.
                bool forceDropdownsToTop = false;

                // If they have an options count of 0
                if (serverConfigTMPDropdown != null)
                {
                    forceDropdownsToTop = (serverConfigTMPDropdown.options.Count == 0);
                }
                else if (serverConfigDropdown != null)
                {
                    forceDropdownsToTop = (serverConfigDropdown.options.Count == 0);
                }

                // Ask the manager to send us the options
                Singleton<ServerConfigManager>.Instance.DropdownRequestsOptionsData(forceDropdownsToTop);

                // Fetch preferred index
                int lastUsedPreset = Singleton<ServerConfigManager>.Instance.GetDropdownIndexForLastUsedServerConfig();
                // A negative index means no last used config was found, so the current selection
                // is kept.
                if (lastUsedPreset >= 0)
                {
                    // This may raise onValueChanged and send a non-forced selection before
                    // EnteringUIScene sends its forced one.
                    SetDropdownSelected(lastUsedPreset);
                }
            }
        }

        // This dropdowns value has changed and we need to send it to the manager
        private void SendDropdownValue(int index, bool force = false)
        {
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                // Force is only true on scene entry, so the manager loads the selection even when
                // the index is unchanged.
                Singleton<ServerConfigManager>.Instance.DropdownSelected(index, force);
            }
        }

        // Called when we need to clear all of our user server configs
        private void ClearUserServerConfigs()
        {
            if (serverConfigTMPDropdown != null)
            {
                // If we have more than our total count of presets
                if (serverConfigTMPDropdown.options.Count > Singleton<ServerConfigManager>.Instance.numberOfPresets)
                {
                    // Grab all of those following the total number of presets
                    int removalLength = serverConfigTMPDropdown.options.Count - Singleton<ServerConfigManager>.Instance.numberOfPresets;
                    // Entries are kept in order with presets first: with 3 presets and 7 options,
                    // index 3 onward (4 entries) is removed.
                    serverConfigTMPDropdown.options.RemoveRange(Singleton<ServerConfigManager>.Instance.numberOfPresets, removalLength);
                }
            }
            else if (serverConfigDropdown != null)
            {
                // If we have more than our total count of presets
                if (serverConfigDropdown.options.Count > Singleton<ServerConfigManager>.Instance.numberOfPresets)
                {
                    // Grab all of those following the total number of presets
                    int removalLength = serverConfigDropdown.options.Count - Singleton<ServerConfigManager>.Instance.numberOfPresets;
                    serverConfigDropdown.options.RemoveRange(Singleton<ServerConfigManager>.Instance.numberOfPresets, removalLength);
                }
            }
        }

        // Called when the language changes
        public void OnLocalizeEvent()
        {
            // A language change rebuilds the whole list, presets included, since their text is
            // localised.
            if (serverConfigTMPDropdown != null)
            {
                serverConfigTMPDropdown.ClearOptions();
            }
            else if(serverConfigDropdown != null)
            {
                serverConfigDropdown.ClearOptions();
            }
            else
            {
                // Without any dropdown there is nothing to refill, so the manager isn't asked.
                return;
            }

            // Passes true, as the list was just emptied.
            Singleton<ServerConfigManager>.Instance.DropdownRequestsOptionsData(true);
        }
    }
}

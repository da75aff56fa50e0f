using UnityEngine;
using SELDELOR.Utils;
using BrareBex.UIListView;

namespace ServerConfigList
{
    /// <summary>
    /// The Server Config is a UI List view that stores specific properties that need to be set for the server to launch
    /// relevant to what kind of server it is.
    /// 
    /// Server-Type (core, frv, etc) and other import information required for the application to launch correctly on the
    /// desired machine, is contained within a .json file. This is then translated into usable data which we can then send
    /// back to either the Server Config Controller; or write to a specific local json file which we can then load in.
    /// 
    /// These json files can then be sent to the dedicated server, ready to be loaded in on its subsequent restart.
    /// </summary>
    public class ServerConfigListView : UIListView<ServerConfig, ServerConfig.ServerConfigCategory>
    {
        // Fields for users to mark with an asterisk to denote them as requiring an application restart
        [SerializeField]
        private string[] asteriskFields;

        // Called when we need to assign a different default category
        protected override ServerConfig.ServerConfigCategory DefaultCategory()
        {
            // Fields with no category of their own fall back to the server-values group.
            return ServerConfig.ServerConfigCategory.ServerValues;
        }

        // Called upon the Awake of the MonoBehaviour
        protected void Awake()
        {
            // Register our listeners
            Singleton<ServerConfigManager>.Instance.ServerConfigPresetSelected += ServerConfigPresetSelected;
            // Each handler added here is removed again in OnDestroy; the two lists must stay in
            // step or the manager keeps a reference to a destroyed view.
            Singleton<ServerConfigManager>.Instance.ServerConfigUserGeneratedSelected += ServerConfigUserGeneratedSelected;
            Singleton<ServerConfigManager>.Instance.ServerConfigWriteData += WriteServerConfigFile;
            Singleton<ServerConfigManager>.Instance.ServerConfigDeleteData += DeleteServerConfigFile;
            Singleton<ServerConfigManager>.Instance.ServerConfigListViewHasChanges += CheckListViewChanges;
        }

        // Called upon the creation of the UI elements
        protected override void CreateUIListView()
        {
            // The base call builds elementList; the asterisk lookup below needs it filled first.
            base.CreateUIListView();

            // If we have elements that require asterisks
            if (asteriskFields != null && asteriskFields.Length > 0)
            {
                // Loop through all of them
                for (int index = 0; index < asteriskFields.Length; ++index)
                {
                    // Find the element in the list that matches the field name, and is the right kind of type
                    UIListViewElement element = elementList.Find(x => (x.fieldName == asteriskFields[index]));

                    // If we found one
                    if (element != null)
                    {
                        // Adjust localisation accordingly
                        element.TitleLocalisation.TermSuffix = "*";
                        // Forces a refresh so the suffix shows now rather than on the next
                        // language change.
                        element.TitleLocalisation.OnLocalize(true);
                    }
                }
            }

            // Pass the view off to the manager now that it's created
            Singleton<ServerConfigManager>.Instance.OnListViewCreated(this);
        }

        // Un-hook any and all listeners
        private void OnDestroy()
        {
            // The manager may already be gone during scene teardown, so the unhooking is skipped
            // then.
            if (Singleton<ServerConfigManager>.Instance)
            {
                Singleton<ServerConfigManager>.Instance.ServerConfigPresetSelected -= ServerConfigPresetSelected;
                Singleton<ServerConfigManager>.Instance.ServerConfigUserGeneratedSelected -= ServerConfigUserGeneratedSelected;
                Singleton<ServerConfigManager>.Instance.ServerConfigWriteData -= WriteServerConfigFile;
                Singleton<ServerConfigManager>.Instance.ServerConfigDeleteData -= DeleteServerConfigFile;
                Singleton<ServerConfigManager>.Instance.ServerConfigListViewHasChanges -= CheckListViewChanges;
            }
        }

        // Called when a new element is added and we need to set its' UI values to a certain state
        public override void SetDefaultElementData(ServerConfig soData)
        {
            // If we're default-constructed, we should have data passed through from the manager
            if (Singleton<ServerConfigManager>.Instance != null)
            {
                ServerConfig.Copy(Singleton<ServerConfigManager>.Instance.DefaultConfig, ref soData);
                soData.serverPort = Singleton<ServerConfigManager>.Instance.DefaultServerPort;
            }
        }

        // Called when the manager needs the serverdata to be kept and hold in its instance
        public void ManagerHoldServerData()
        {
            // Update the data in the SO
            UpdateScriptableObjectData();
            // Pass the data to the manager
            Singleton<ServerConfigManager>.Instance.CurrentServerConfig = data;
        }

        // Locally-scoped dictionary function called when we want to load a server config from a preset
        private void ServerConfigPresetSelected(ServerConfig configPreset)
        {
            // If not found return, as we won't have anything to copy over
            if (configPreset == null)
            {
                // Returns before Copy so the current values stay in the list untouched.
                Debug.LogError("ServerConfigListView - configPreset was null; cannot copy data.");
                return;
            }

            // Copies into the existing data object by ref, so the list keeps its binding to the
            // same instance.
            ServerConfig.Copy(configPreset, ref data);

            UpdateElementData(data);
        }

        // Called when we need to load a user-generated server config
        private void ServerConfigUserGeneratedSelected(string json, string configName)
        {
            // Only a warning; an empty string still goes to ParseJson below.
            if (string.IsNullOrEmpty(json))
            {
                Debug.LogWarning("ServerConfigListView - json information was null or empty; file may be empty, or an error occured.");
            }

            // The write-back runs only when ParseJson returns false, and it saves under the given
            // name with overwrite on.
            if (!ParseJson(json, ref data))
            {
                // Update the visual data with the new information
                UpdateElementData(data);

                // If we have a name, force the data to the new file
                if (!string.IsNullOrEmpty(configName))
                {
                    WriteServerConfigFile(configName, true);
                }
            }

            // Runs on every path, so after a write-back the list is refreshed twice.
            UpdateElementData(data);
        }

        // Called when we need to write the data from the list UI view
        private void WriteServerConfigFile(string configName, bool overwrite = false)
        {
            // Pulls the edited UI values into data first; otherwise the file would hold the values
            // from before the edits.
            UpdateScriptableObjectData();

            // Ensure our folders are there
            CheckUserConfigDirectoryExists();

            // Rewrite the file
            string json = JsonUtility.ToJson(data);
            // With overwrite off, a taken name gets a counter suffix: if "Arena" and "Arena1"
            // exist, the file becomes "Arena2".
            string generatedName = configName;
            if (!overwrite)
            {
                if (System.IO.File.Exists(ServerConfigManager.ServerConfigUserPath + generatedName + Singleton<ServerConfigManager>.Instance.serverConfigExtension))
                {
                    // The loop starts at 1 because the unsuffixed name has already been found
                    // taken.
                    int index = 0;
                    while (System.IO.File.Exists(ServerConfigManager.ServerConfigUserPath + generatedName + Singleton<ServerConfigManager>.Instance.serverConfigExtension))
                    {
                        ++index;
                        generatedName = configName + index;
                    }
                }
            }

            // Append is false, so an existing file of the same name is replaced in full.
            System.IO.StreamWriter fileWriter = new System.IO.StreamWriter(ServerConfigManager.ServerConfigUserPath + generatedName + Singleton<ServerConfigManager>.Instance.serverConfigExtension, false);
            fileWriter.Write(json);
            fileWriter.Close();

            // Records the name of the file actually written, suffix included.
            ProjectX.UserPrefs.SetLastUsedServerConfig(generatedName);
        }

        // Ensure the user has their server configs folder
        private void CheckUserConfigDirectoryExists()
        {
            if (!System.IO.Directory.Exists(ServerConfigManager.ServerConfigUserPath))
            {
                System.IO.Directory.CreateDirectory(ServerConfigManager.ServerConfigUserPath);
            }
        }

        // Called when we need to delete a server config file
        private void DeleteServerConfigFile(string fileName)
        {
            // The name is joined to the user path and extension as given, with no checks on its
            // characters.
            string filePath = ServerConfigManager.ServerConfigUserPath + fileName + Singleton<ServerConfigManager>.Instance.serverConfigExtension;
            // If the configured fileName matches an existing file
            if (System.IO.File.Exists(filePath))
            {
                // Attempt the File.Delete
                try
                {
                    System.IO.File.Delete(filePath);
                }
                catch (System.UnauthorizedAccessException)
                {
                    // Logs and falls through; the method ends here in any case.
                    Debug.LogErrorFormat("ServerConfigListView - Could not delete file '{0}'. Possibly read-only, " +
                                         "or lacking the required permissions.", filePath);
                }
                catch (System.Exception ex)
                {
                    Debug.LogErrorFormat("ServerConfigListView - Exception '{0}' occured when attempting File.Delete on '{1}'.",
                                         ex.GetType().ToString(), filePath);

                    return;
                }
            }
            else
            {
                // A missing file is only logged; nothing is thrown to the manager.
                Debug.LogErrorFormat("ServerConfigListView - no file found with the name '{0}'; could not delete.", fileName);
            }
        }

        // Called when we need to compare our current list view to the current scriptable object that we have that we tell the server to use
        private void CheckListViewChanges()
        {
            // Compare the two pieces of data to check for any changes we need to make
            string[] excludedFields = 
            {
                "map",
            };

            // "map" is left out of the comparison, so changing only the map never reports unsaved
            // changes.
            Singleton<ServerConfigManager>.Instance.OnServerConfigHasChanges(CompareDataToUIElements(excludedFields));
        }

        // Return any value from our list view that we have created
        public string GetStringElementValue(string elementName)
        {
            // An unknown field name yields an empty string, not null.
            string info = string.Empty;

            // Find the information that we need to use
            UIListViewElement element = elementList.Find(x => (x.fieldName == elementName));
            if (element != null)
            {
                // The cast throws if the element holds a non-string value.
                info = (string)element.GetValue();
            }

            return info;
        }

        // Return any value from our list view that we have created
        public int GetIntElementValue(string elementName)
        {
            // An unknown field name yields 0, which can't be told apart from a real zero.
            int info = 0;

            // Find the information that we need to use
            UIListViewElement element = elementList.Find(x => (x.fieldName == elementName));
            if (element != null)
            {
                // Unboxing to int throws if the element holds any other type, even a long or
                // float.
                info = (int)element.GetValue();
            }

            return info;
        }
    }
}

/*
 * Builds grid menus whose buttons are split into typed groups, with one group visible at a time.
 * On Awake, UIButtonGroup clones each configured prefab or listed scene object into its grid,
 * files the clone under its group type, and then shows the starting group. A UIButtonGroupButton
 * on a clone raises the group-clicked event with its target group, and ChangeButtonGroup then
 * turns that group on and all others off. The starting group is shown again whenever this object's
 * scene becomes the active UI scene.
 */
using SELDELOR.UI.SceneManagement;
using ProjectX.EventSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace SELDELOR.UI
{
    public class UIButtonGroup : MonoBehaviour
    {
        public UIButtonGroupsData groupData;
        public GridLayoutGroup layoutGroup;
        /// <summary>
        /// Scene objects that groupings refer to by sceneObjectIndex; they are cloned into the grid
        /// rather than moved, so the originals stay where they are.
        /// </summary>
        public List<GameObject> sceneElements;

        /// <summary>
        /// Maps each group type named in the data to the clones made for it; a type with no entry
        /// has no buttons and is skipped when switching.
        /// </summary>
        private Dictionary<ButtonGroupType, List<GameObject>> groupElements = new Dictionary<ButtonGroupType, List<GameObject>>();

        private void Awake()
        {
            // Both subscriptions are removed in OnDestroy; otherwise the static scene-change event
            // would keep calling into a destroyed object.
            EventHandler.RegisterEvent<ButtonGroupType>(Events.GetEventIDString(EventID.UIButtonGroupClicked), ChangeButtonGroup);
            UISceneManager.UISceneChanged += UISceneChanged;

            // Replaces any inspector value; GetComponentInChildren also checks this object itself,
            // and a null result leaves the clones unparented.
            layoutGroup = GetComponentInChildren<GridLayoutGroup>();

            if (groupData != null)
            {
                SetupButtonGroups();
            }
            else
            {
                Debug.LogError("UIButtonGroup::Awake - groupData is null; cannot setup.");
            }
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<ButtonGroupType>(Events.GetEventIDString(EventID.UIButtonGroupClicked), ChangeButtonGroup);
            UISceneManager.UISceneChanged -= UISceneChanged;
        }

        private void UISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            // reset to the starting group when this scene becomes the active ui scene
            if (newUIScene == gameObject.scene && groupData != null)
            {
                ChangeButtonGroup(groupData.startingGroup);
            }
        }

        private void SetupButtonGroups()
        {
            if (groupData == null || groupData.buttonGroupLists == null)
            {
                return;
            }

            for (int listIndex = 0; listIndex < groupData.buttonGroupLists.Count; listIndex++)
            {
                UIButtonGroupList groupList = groupData.buttonGroupLists[listIndex];

                // When two lists share a type, the first one wins and the later list is skipped
                // whole, with a warning.
                if (groupElements.ContainsKey(groupList.buttonGroupType))
                {
                    Debug.LogWarningFormat("UIButtonGroup::SetupButtonGroups - More than one setup for group {0}", groupList.buttonGroupType.ToString());
                    continue;
                }

                groupElements.Add(groupList.buttonGroupType, new List<GameObject>());

                for (int groupingIndex = 0; groupingIndex < groupList.buttonGroupings.Count; groupingIndex++)
                {
                    UIButtonGrouping grouping = groupList.buttonGroupings[groupingIndex];
                    if (grouping == null)
                    {
                        Debug.LogErrorFormat("UIButtonGroup::SetupButtonGroups - buttonGroupings is null for index {0}", groupingIndex);
                        continue;
                    }

                    // a prefab takes priority over an element already in the scene
                    if (grouping.element != null)
                    {
                        AddUIGroupButton(groupList.buttonGroupType, grouping.element, grouping.goToGroup);
                    }
                    else if (grouping.sceneObjectIndex >= 0 && grouping.sceneObjectIndex < sceneElements.Count)
                    {
                        // Index 0 picks the first sceneElements entry; a negative or too-large
                        // index falls to the error branch, while a null entry at a valid index is
                        // skipped without a log.
                        GameObject sceneElement = sceneElements[grouping.sceneObjectIndex];
                        if (sceneElement != null)
                        {
                            AddUIGroupButton(groupList.buttonGroupType, sceneElement, grouping.goToGroup);
                        }
                    }
                    else
                    {
                        Debug.LogError("UIButtonGroup::SetupButtonGroups - no prefab or scene element set.");
                    }
                }
            }

            // Runs after every list is built, so all clones outside the starting group end up
            // hidden, including those just activated.
            ChangeButtonGroup(groupData.startingGroup);
        }

        private void AddUIGroupButton(ButtonGroupType type, GameObject obj, ButtonGroupType goToGroup)
        {
            if (obj == null)
            {
                return;
            }

            // Cloned with no parent and then re-parented; SetParent keeps the world transform, so
            // the lines below reset scale and depth so the clone sits flat in the grid at unit
            // scale.
            GameObject buttonObject = Instantiate(obj, Vector3.zero, Quaternion.identity, null);
            groupElements[type].Add(buttonObject);
            // Activated here in case the source was inactive; ChangeButtonGroup later hides it if
            // its group is not the current one.
            buttonObject.SetActive(true);

            if (layoutGroup != null)
            {
                buttonObject.transform.SetParent(layoutGroup.transform);
                buttonObject.transform.localScale = Vector3.one;

                Vector3 localPosition = buttonObject.transform.localPosition;
                localPosition.z = 0f;
                buttonObject.transform.localPosition = localPosition;
            }

            // The enum's zero value means no target; Setup is then not called and the button keeps
            // its default goToGroup.
            if (goToGroup != default(ButtonGroupType))
            {
                UIButtonGroupButton groupButton = buttonObject.GetComponent<UIButtonGroupButton>();
                if (groupButton != null)
                {
                    groupButton.Setup(goToGroup);
                }
            }
        }

        private void ChangeButtonGroup(ButtonGroupType type)
        {
            // Walks every enum value rather than the dictionary keys: the clones of the requested
            // type are activated and all other groups' clones deactivated, and a type with no
            // entry leaves every button hidden.
            ButtonGroupType[] groupTypes = (ButtonGroupType[])Enum.GetValues(typeof(ButtonGroupType));
            for (int typeIndex = 0; typeIndex < groupTypes.Length; typeIndex++)
            {
                ButtonGroupType groupType = groupTypes[typeIndex];
                if (!groupElements.ContainsKey(groupType))
                {
                    continue;
                }

                List<GameObject> elements = groupElements[groupType];
                for (int elementIndex = 0; elementIndex < elements.Count; elementIndex++)
                {
                    elements[elementIndex].SetActive(groupType == type);
                }
            }
        }
    }

    /// <summary>
    /// Lets a cloned button switch groups: Awake hooks the Button's click, and each click raises
    /// the group-clicked event carrying goToGroup, which UIButtonGroup handles in
    /// ChangeButtonGroup.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class UIButtonGroupButton : MonoBehaviour
    {
        private Button button;
        private ButtonGroupType goToGroup;

        private void Awake()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(() => OnUIButtonClick());
        }

        public void Setup(ButtonGroupType setGoToGroup)
        {
            goToGroup = setGoToGroup;
        }

        private void OnUIButtonClick()
        {
            EventHandler.ExecuteEvent<ButtonGroupType>(Events.GetEventIDString(EventID.UIButtonGroupClicked), goToGroup);
        }
    }

    /// <summary>
    /// Asset holding the group layout: one UIButtonGroupList per group type, plus the group shown
    /// first.
    /// </summary>
    [CreateAssetMenu(fileName = "UIButtonGroupingsData", menuName = "SELDELOR/UIButtonGroups/UIButtonGroupingsData", order = 1)]
    public class UIButtonGroupsData : ScriptableObject
    {
        public List<UIButtonGroupList> buttonGroupLists;
        public ButtonGroupType startingGroup = ButtonGroupType.group1;
    }

    [Serializable]
    public class UIButtonGroupList
    {
        public ButtonGroupType buttonGroupType;
        public List<UIButtonGrouping> buttonGroupings;
    }

    [Serializable]
    public class UIButtonGrouping
    {
        public GameObject element;
        /// <summary>
        /// Read only when element is null; it indexes into UIButtonGroup.sceneElements.
        /// </summary>
        public int sceneObjectIndex;
        public ButtonGroupType goToGroup;
    }
}

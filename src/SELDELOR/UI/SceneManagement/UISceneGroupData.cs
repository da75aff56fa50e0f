/*
 * Data asset that describes UI scene flow: the first scene name, and for each scene a mapping from
 * button types to target scene names. Each scene also has a list of names for
 * ignoreSceneChangeIfPanel, and the asset keeps a separate list of hidden button mappings. It
 * holds data only, for other code to read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SELDELOR.UI.SceneManagement
{
    [CreateAssetMenu(fileName = "UISceneDataGroup", menuName = "ProjectX/UISceneManagement/UISceneDataGroup", order = 1)]
    public class UISceneGroupData : ScriptableObject
    {
        [System.Serializable]
        public struct UIButtonTypeSceneRef
        {
            public UISceneButton.UISceneButtonType buttonType;
            public string buttonScene;
        }

        [System.Serializable]
        public struct UISceneButtonRef
        {
            public string scene;
            public List<UIButtonTypeSceneRef> buttonStates;
            public List<string> ignoreSceneChangeIfPanel;
        }

        public string firstScene;
        public List<UISceneButtonRef> sceneButtonData = new List<UISceneButtonRef>();
        public List<UIButtonTypeSceneRef> hiddenButtonData = new List<UIButtonTypeSceneRef>();
    }
}

/*
 * Two components for UI scenes. UIScene sits on a scene's canvas and exposes its panel,
 * input-blocking and fullscreen flags to other code. It switches itself and its registered root
 * objects together. It can also stop blocking raycasts while a loading screen is up, through the
 * static UILoadingScreenEnabled event. UISceneBase holds the base camera and base objects, starts
 * them hidden in Awake, and can switch the camera's post-processing.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

using System.Collections.Generic;

using ProjectX.UI;

namespace SELDELOR.UI.SceneManagement
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIScene : MonoBehaviour
    {
        public const string uiBaseScene = "Screen_UIBase";

        [SerializeField]
        private bool isPanel;
        [SerializeField]
        private bool preventPlayerInput;
        [SerializeField]
        private bool loadingScreensBlockRaycasts;

        private CanvasGroup canvasGroup;
        /// <summary>
        /// CanvasGroup is guaranteed by RequireComponent, but no Canvas is required, so this can be
        /// null.
        /// </summary>
        public Canvas canvas { get; private set; }

        [SerializeField]
        private bool isFullscreenUI = true;

        public bool IsFullscreenUI
        {
            get
            {
                return isFullscreenUI;
            }
        }

        public bool IsPanel
        {
            get
            {
                return isPanel;
            }
        }

        public bool PreventPlayerInput
        {
            get
            {
                return preventPlayerInput;
            }
        }

        private List<UISceneRootObject> rootObjects = new List<UISceneRootObject>();

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            canvasGroup = GetComponent<CanvasGroup>();

            UILoadingScreenManager<XUILoadingScreenManager>.UILoadingScreenEnabled += OnUILoadingScreenEnabled;
        }

        private void OnDestroy()
        {
            UILoadingScreenManager<XUILoadingScreenManager>.UILoadingScreenEnabled -= OnUILoadingScreenEnabled;
        }

        public void SetUISceneActive(bool set)
        {
            this.gameObject.SetActive(set);

            // Root objects follow the scene's state even when they live outside its hierarchy.
            foreach(UISceneRootObject rootObject in rootObjects)
            {
                rootObject.SetRootGameObjectActive(set);
            }
        }

        public void AddUISceneRootGameObject(UISceneRootObject uiSceneRootGO)
        {
            if(uiSceneRootGO == null)
            {
                Debug.LogError("UIScene - UISceneRootGameObject was null");
                return;
            }

            rootObjects.Add(uiSceneRootGO);
            // A newly added root immediately matches the scene's activeSelf, so adding it while
            // the scene is hidden hides it.
            uiSceneRootGO.SetRootGameObjectActive(gameObject.activeSelf);
        }

        private void OnUILoadingScreenEnabled(bool set)
        {
            if (loadingScreensBlockRaycasts)
            {
                // A loading screen turning on sets blocksRaycasts to false, and turning off sets
                // it to true. Without the flag, the CanvasGroup is left alone.
                canvasGroup.blocksRaycasts = !set;
            }
        }
    }

    public class UISceneBase : MonoBehaviour
    {
        [SerializeField]
        private Camera uiBaseCamera;

        [SerializeField]
        private GameObject[] uiBaseGameObjects;

        [SerializeField]
        private PostProcessingBehaviour uiPostProcessing;

        public Camera UIBaseCamera
        {
            get
            {
                if(uiBaseCamera == null)
                {
                    Debug.LogWarning("UISceneBase - Camera not set by default in the UI base scene.");
                    // Camera.current is whichever camera is rendering at that moment, so the
                    // result depends on when the getter first runs. The found camera is then
                    // cached in the field.
                    uiBaseCamera = Camera.current;
                }

                return uiBaseCamera;
            }
        }

        private void Awake()
        {
            // The base scene, its camera and objects stay hidden until SetUISceneActive(true) is
            // called.
            SetUISceneActive(false);
        }

        public void SetUISceneActive(bool set)
        {
            this.gameObject.SetActive(set);

            // Uses the field directly, not the UIBaseCamera getter, so the Camera.current fallback
            // does not apply here.
            uiBaseCamera.gameObject.SetActive(set);

            foreach(GameObject go in uiBaseGameObjects)
            {
                go.SetActive(set);
            }
        }

        public void EnableCamereaPostProcessing(bool bEnable)
        {
            // Does nothing when no post-processing component is assigned.
            if (uiPostProcessing != null)
            {
                uiPostProcessing.enabled = bEnable;
            }
        }
    }
}

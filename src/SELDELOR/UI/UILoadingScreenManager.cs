/*
 * Runs a persistent loading-screen overlay as a state machine: a request fades a template in from
 * Hidden or cross-fades it over the screen already up, and EndUILoadingScreen fades it out. Each
 * start or end call first settles any fade in progress through StopLoadingScreen and then sets the
 * new state. Update drives the matching per-frame fade step, and each Finished method sets the
 * final state and destroys templates no longer shown. Subclasses supply the concrete type T, which
 * is also the type of Instance, and can hook the virtual Started and Finished methods.
 */
using SELDELOR;
using SELDELOR.Localisation;
using SELDELOR.UI;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Matchmaking;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELDELOR.UI
{
    /// <summary>
    /// T is the subclass itself, so Instance hands back that subclass without a cast at call sites.
    /// </summary>
    public class UILoadingScreenManager<T> : MonoBehaviour where T : UILoadingScreenManager<T>
    {
        [HeaderAttribute("UI Elements")]
        [SerializeField] private Transform hookTransform = default;

        [HeaderAttribute("Data")]
        [SerializeField] private UILoadingScreenBasicData basicData = default;

        [HeaderAttribute("Public Values")]
        [SerializeField] private float screenAlphaSpeed = 1f;

        /// <summary>
        /// The template now shown or fading in; during a transition the outgoing one is moved to
        /// secondaryTemplate.
        /// </summary>
        private UILoadingScreenTemplate instantiatedTemplate;
        private UILoadingScreenTemplate secondaryTemplate;
        /// <summary>
        /// Speed for the current screen, taken from the data item's override or from
        /// screenAlphaSpeed; 0 means an instant fade.
        /// </summary>
        private float currentAlphaSpeed;

        public static bool debug = false;

        private enum LoadingScreenState
        {
            Hidden,
            Shown,
            Hiding,
            Showing,
            Transitioning
        }

        /// <summary>
        /// Starts as Hidden, the enum's first member.
        /// </summary>
        private LoadingScreenState currentState;

        private static T instance;
        public static T Instance { get { return instance; } }

        public delegate void UILoadingScreenEnabledHandler(bool set);
        /// <summary>
        /// Raised with true when a fade-in begins and with false when a fade-out reaches zero
        /// alpha.
        /// </summary>
        public static event UILoadingScreenEnabledHandler UILoadingScreenEnabled;

        public static void OnUILoadingScreenEnabled(bool set)
        {
            if (UILoadingScreenEnabled != null)
            {
                UILoadingScreenEnabled(set);
            }
        }

        private UILoadingScreenAbstractDataItem currentLoadingScreen;
        protected UILoadingScreenAbstractDataItem CurrentLoadingScreen { get { return currentLoadingScreen; } }

        protected virtual void Awake()
        {
            // Keeps the overlay alive across scene loads; a second manager logs an error but is
            // kept, and Instance stays the first one.
            DontDestroyOnLoad(this);
            if (instance == null)
            {
                instance = this as T;

            }
            else
            {
                DebugLog.LogError(this, "Awake - instance was already set; two managers in the scene?");
            }
        }

        public void StartUILoadingScreen(UILoadingScreenBasicType type)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("StartUILoadingScreen - Type: {0}", type.ToString()));
            }

            if (basicData == null)
            {
                DebugLog.LogError(this, "StartUILoadingScreen - basicData is null.");
                return;
            }

            // Takes the first entry of that type; List.Find returns null when none matches, which
            // is reported below.
            UILoadingScreenBasicDataItem dataItem = basicData.data.Find(x => x.type == type);
            if (dataItem == null)
            {
                DebugLog.LogError(this, string.Format("StartUILoadingScreen - no data could be found for type: {0}.", type.ToString()));
                return;
            }

            StartUILoadingScreen(dataItem);
        }

        protected void StartUILoadingScreen(UILoadingScreenAbstractDataItem data)
        {
            if (data == null)
            {
                DebugLog.LogError(this, "StartUILoadingScreen - given data item is null.");
                return;
            }

            if (debug)
            {
                DebugLog.Log(this, string.Format("StartUILoadingScreen - Title: {0}", data.titleText));
            }

            // Settles the previous fade first; the state it leaves decides the branch below, so
            // any state but Hidden, including Hiding, leads to a cross-fade.
            StopLoadingScreen();

            currentLoadingScreen = data;

            if (currentState == LoadingScreenState.Hidden)
            {
                StartFadeAlphaToFull();
            }
            else
            {
                StartTransitionToNew();
            }
        }

        /// <summary>
        /// Fades out whatever is showing and then calls ConnectToPendingServer on every end.
        /// </summary>
        public void EndUILoadingScreen(bool overrideCurrentLoading = true)
        {
            if (debug)
            {
                DebugLog.Log(this, "EndUILoadingScreen");
            }

            StopLoadingScreen();
            StartFadeAlphaToNone();

            // try and join multiplayer
            Singleton<MatchmakingManager>.Instance.ConnectToPendingServer();
        }

        /// <summary>
        /// True while showing, shown, transitioning or hiding; only the end of a fade-out returns
        /// it to false.
        /// </summary>
        internal bool LoadingScreenActive()
        {
            return currentState != LoadingScreenState.Hidden;
        }

        private void StartFadeAlphaToFull()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("StartFadeAlphaToFull - Title: {0}", currentLoadingScreen.titleText));
            }

            currentState = LoadingScreenState.Showing;

            // callbacks
            OnUILoadingScreenEnabled(true);

            // setup template that appears
            if (currentLoadingScreen.template != null)
            {
                // remove the instantiated template if there already is one since its being overwritten
                if (instantiatedTemplate != null)
                {
                    Destroy(instantiatedTemplate.gameObject);
                    instantiatedTemplate = null;
                }

                // instantiate
                instantiatedTemplate = Instantiate(currentLoadingScreen.template, Vector3.zero, Quaternion.identity, null);
                instantiatedTemplate.CanvasGroup.alpha = 0f;
                // SetParent keeps the world pose, so local position and scale are reset to place
                // the template at the hook at unit scale.
                instantiatedTemplate.transform.SetParent(hookTransform);
                instantiatedTemplate.transform.localPosition = Vector3.zero;
                instantiatedTemplate.transform.localScale = Vector3.one;

                // setup
                instantiatedTemplate.Setup(currentLoadingScreen);

                // set alpha depending on if the speed is 0 or not
                if (currentLoadingScreen.fadeSpeedOverride >= 0)
                {
                    // A negative override means use the manager default; 0 or more is taken as is,
                    // so an override of 0 forces an instant fade.
                    currentAlphaSpeed = currentLoadingScreen.fadeSpeedOverride;
                }
                else
                {
                    currentAlphaSpeed = screenAlphaSpeed;
                }
                // With a speed of 0 the alpha starts at 1, and the next update finishes the fade.
                instantiatedTemplate.CanvasGroup.alpha = currentAlphaSpeed == 0 ? 1f : 0f;

                // register for scene change
                RegisterForActiveSceneChange();
            }
            else
            {
                Debug.LogError("UILoadingScreenManager::FadeAlphaToFull - data given has no template assigned to it; unsure how to display the template.");
            }
        }

        private void UpdateFadeAlphaToFull()
        {
            // Worked case: speed 0.5 and deltaTime 0.02 add 0.04 per frame, so about 25 frames
            // reach 1; with speed 0 the float division 1/0 is infinite and the clamp turns it into
            // a single step of 1.
            if (instantiatedTemplate != null && instantiatedTemplate.CanvasGroup != null && (instantiatedTemplate.CanvasGroup.alpha < 1f || currentAlphaSpeed == 0))
            {
                instantiatedTemplate.CanvasGroup.alpha += Mathf.Clamp((1 / currentAlphaSpeed) * Time.deltaTime, 0f, 1f);
                if (instantiatedTemplate.CanvasGroup.alpha >= 1)
                {
                    FinishedFadeAlphaToFull();
                }
            }
        }

        private void StartFadeAlphaToNone()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("StartFadeAlphaToNone - Title: {0}", currentLoadingScreen.titleText));
            }

            // Subclass hook, called before the state changes to Hiding.
            StartedFadeAlphaToNone();

            currentState = LoadingScreenState.Hiding;

            if (instantiatedTemplate != null && instantiatedTemplate.CanvasGroup != null)
            {
                // Starts from fully opaque, or at 0 when instant, so the next update finishes
                // the fade at once; see FinishedFadeAlphaToNone below.
                instantiatedTemplate.CanvasGroup.alpha = currentAlphaSpeed == 0 ? 0f : 1f;

                // register for scene change
                RegisterForActiveSceneChange();
            }
            else
            {
                // With no template there is nothing to fade, so the screen is marked Hidden at
                // once.
                FinishedFadeAlphaToNone();
            }
        }

        private void UpdateFadeAlphaToNone()
        {
            if (instantiatedTemplate != null && instantiatedTemplate.CanvasGroup != null)
            {
                // With an instant fade the alpha is already 0, but this branch still runs so the
                // screen is torn down here.
                if (instantiatedTemplate.CanvasGroup.alpha > 0f || currentAlphaSpeed == 0)
                {
                    instantiatedTemplate.CanvasGroup.alpha -= Mathf.Clamp((1 / currentAlphaSpeed) * Time.deltaTime, 0f, 1f);
                    if (instantiatedTemplate.CanvasGroup.alpha <= 0)
                    {
                        // The false callback is raised on this path, once alpha reaches 0.
                        OnUILoadingScreenEnabled(false);
                        FinishedFadeAlphaToNone();
                    }
                }   
            }     
        }

        private void StartTransitionToNew()
        {
            if (currentLoadingScreen == null)
            {
                Debug.LogError("UILoadingScreenManager::StartTransitionToNew - currentLoadingScreen is null!");
                return;
            }

            if (debug)
            {
                DebugLog.Log(this, string.Format("StartTransitionToNew - Title: {0}", currentLoadingScreen.titleText));
            }

            currentState = LoadingScreenState.Transitioning;

            if (currentLoadingScreen.template != null)
            {
                // remove the instantiated template if there already is one since its being overwritten
                if (secondaryTemplate != null)
                {
                    Destroy(secondaryTemplate.gameObject);
                    secondaryTemplate = null;
                }

                // set instantiated template to the secondary template since the one we are making currently becomes the primary
                secondaryTemplate = instantiatedTemplate;

                // instantiate
                instantiatedTemplate = Instantiate(currentLoadingScreen.template, Vector3.zero, Quaternion.identity, null);
                instantiatedTemplate.transform.SetParent(hookTransform);
                instantiatedTemplate.transform.localPosition = Vector3.zero;
                instantiatedTemplate.transform.localScale = Vector3.one;
                // As the first sibling it draws underneath the outgoing template, so the new
                // screen shows through as the old one fades above it; its own alpha is left as the
                // prefab sets it.
                instantiatedTemplate.transform.SetAsFirstSibling();

                // setup
                instantiatedTemplate.Setup(currentLoadingScreen);

                // set alpha depending on if the speed is 0 or not
                if (currentLoadingScreen.fadeSpeedOverride >= 0)
                {
                    currentAlphaSpeed = currentLoadingScreen.fadeSpeedOverride;
                }
                else
                {
                    currentAlphaSpeed = screenAlphaSpeed;
                }
                if (secondaryTemplate != null)
                {
                    // The outgoing template starts opaque, or at 0 for an instant switch, so the
                    // next update ends the transition.
                    secondaryTemplate.CanvasGroup.alpha = currentAlphaSpeed == 0 ? 0f : 1f;
                }

                // register for scene change
                RegisterForActiveSceneChange();
            }
            else
            {
                Debug.LogError("UILoadingScreenManager::FadeAlphaToFull - data given has no template assigned to it; unsure how to display the template.");
            }
        }

        /// <summary>
        /// Only the outgoing template fades; when there is none, the transition finishes on the
        /// next frame.
        /// </summary>
        private void UpdateTransitionToNew()
        {
            if (secondaryTemplate != null && secondaryTemplate.CanvasGroup != null)
            {
                if (secondaryTemplate.CanvasGroup.alpha > 0 || currentAlphaSpeed == 0)
                {
                    secondaryTemplate.CanvasGroup.alpha -= Mathf.Clamp((1 / currentAlphaSpeed) * Time.deltaTime, 0, 1f);
                    if (secondaryTemplate.CanvasGroup.alpha <= 0)
                    {
                        FinishedTransitionToNew();
                    }
                }
            }
            else
            {
                FinishedTransitionToNew();
            }
        }

        /// <summary>
        /// Empty by default; runs at the start of every fade-out.
        /// </summary>
        protected virtual void StartedFadeAlphaToNone()
        {

        }

        protected virtual void FinishedFadeAlphaToFull()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("FinishedFadeAlphaToFull - Title: {0}", currentLoadingScreen.titleText));
            }

            currentState = LoadingScreenState.Shown;

            // unregister for scene change
            UnRegisterForActiveSceneChange();
        }

        /// <summary>
        /// Destroys the shown template and drops the data item, so the next start finds state
        /// Hidden and fades in from scratch.
        /// </summary>
        protected virtual void FinishedFadeAlphaToNone()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("FinishedFadeAlphaToNone"));
            }

            currentState = LoadingScreenState.Hidden;

            // remove the instantiated template
            if (instantiatedTemplate != null)
            {
                Destroy(instantiatedTemplate.gameObject);
                instantiatedTemplate = null;
            }
            currentLoadingScreen = null;

            // unregister for scene change
            UnRegisterForActiveSceneChange();
        }

        protected virtual void FinishedTransitionToNew()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("FinishedTransitionToNew - Title : {0}", currentLoadingScreen.titleText));
            }

            currentState = LoadingScreenState.Shown;

            // remove the secondary template
            if (secondaryTemplate != null)
            {
                Destroy(secondaryTemplate.gameObject);
                secondaryTemplate = null;
            }

            // unregister for scene change
            UnRegisterForActiveSceneChange();
        }

        /// <summary>
        /// Snaps the fade in progress to its end without changing the state: a fade-in jumps to
        /// opaque, a fade-out to transparent, and a transition drops the outgoing template at once;
        /// Hidden and Shown are left alone.
        /// </summary>
        private void StopLoadingScreen()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("StopLoadingScreen - State: {0}", currentState));
            }

            switch (currentState)
            {
                case LoadingScreenState.Showing:
                    if (instantiatedTemplate != null)
                    {
                        instantiatedTemplate.CanvasGroup.alpha = 1f;
                    }
                    break;
                case LoadingScreenState.Hiding:
                    if (instantiatedTemplate != null)
                    {
                        instantiatedTemplate.CanvasGroup.alpha = 0f;
                    }
                    break;
                case LoadingScreenState.Transitioning:
                    if (secondaryTemplate != null)
                    {
                        Destroy(secondaryTemplate.gameObject);
                        secondaryTemplate = null;
                    }
                    break;
            }
        }

        private void Update()
        {
            UpdateLoadingScreen();
        }

        private void UpdateLoadingScreen()
        {
            // Hidden and Shown need no per-frame work.
            switch (currentState)
            {
                case LoadingScreenState.Showing:
                    UpdateFadeAlphaToFull();
                    break;
                case LoadingScreenState.Hiding:
                    UpdateFadeAlphaToNone();
                    break;
                case LoadingScreenState.Transitioning:
                    UpdateTransitionToNew();
                    break;
            }
        }

        private void RegisterForActiveSceneChange()
        {
            if (debug)
            {
                DebugLog.Log(this, "RegisterForActiveSceneChange");
            }

            // Paired with UnRegisterForActiveSceneChange in each Finished method; a C# event keeps
            // one entry per += and each -= removes one.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        private void UnRegisterForActiveSceneChange()
        {
            if (debug)
            {
                DebugLog.Log(this, "UnRegisterForActiveSceneChange");
            }

            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }

        private void OnActiveSceneChanged(Scene prevScene, Scene newScene)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("OnActiveSceneChanged - State: {0}", currentState));
            }

            // Only a fade-in or cross-fade reacts, raising FadeUIDown with 0 and FadeAll while the
            // loading screen is coming up.
            if (currentState == LoadingScreenState.Showing ||
                currentState == LoadingScreenState.Transitioning)
            {
                // UI
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), 0f, ProjectX.UI.FadeID.FadeAll);
            }
        }
    }
}

/*
 * Binds the settings screen's list elements to a SettingsConfig object, tracks unsaved edits, and
 * routes the Apply, Default, Back and Clear Cache actions through confirmation popups. Awake takes
 * the manager's config and registers event handlers. Whenever the view's UI scene becomes the
 * active one, OnUISceneChanged reloads stored settings and Rewired data, refreshes the graphics
 * and input elements, and rebuilds the resolution and input-type dropdowns. Element edits arrive
 * through ValueChangeCheck, which marks the view dirty, pushes some values to
 * SettingsConfigManager at once, and uses currentState to skip the callbacks caused by its own
 * writes to elements. The popup callbacks then save, revert or reset data and clear the dirty
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using System.Reflection;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.EventSystem;
using SELDELOR.UI;
using SELDELOR.UI.SceneManagement;
using BrareBex.UIListView;
using SELDELOR.Utils;

public class SettingsConfigListView : UIListView<SettingsConfig, SettingsConfig.SettingsConfigCategory> 
{
    /// <summary>
    /// Static, so shared by every instance; each flag only gates log output: general flow,
    /// per-element control binding, and joystick connect or disconnect handling.
    /// </summary>
    public static bool debug = false;
    public static bool debugUpdateControls = false;
    public static bool debugJoystick = false;

    /// <summary>
    /// Every confirmation on this screen goes through this box, and IsPopupOpen reads its
    /// GameObject's active flag directly, so Update relies on it being assigned.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the UIPopup.")]
    private UIPopupBox uiPopupBox;

    /// <summary>
    /// Each PopupData below supplies the info passed to uiPopupBox.Setup; if one is left null,
    /// SetupPopup shows nothing for that action and its confirm callback is never reached.
    /// </summary>
    [Header("Popup Data")]
    [Tooltip("Popup data for the 'Are you sure you want to apply changes ?' popup.")]
    [SerializeField]
    private PopupData savePopupData;

    [SerializeField]
    [Tooltip("Popup data for the 'Are you sure you want to revert to default?' popup.")]
    private PopupData defaultPopupData;

    [Tooltip("Popup data for the 'Are you sure ? changes will be lost ?' popup.")]
    [SerializeField]
    private PopupData changesLostPopupData;

    [SerializeField]
    [Tooltip("Popup data for the 'Some changes require a restart' popup.")]
    private PopupData restartRequiredPopupData;

    [SerializeField]
    [Tooltip("Popup data for the 'Is this resolution displaying correctly ?' popup.")]
    private PopupData resolutionChangePopupData;

    [SerializeField]
    [Tooltip("Popup data for the 'Are you sure you want to Clear Cache ?' popup.")]
    private PopupData clearCachePopupData;

    /// <summary>
    /// Interactable state follows isDirty through SetDirty, so Apply can only be clicked while
    /// unsaved edits exist.
    /// </summary>
    [Header("Buttons")]
    [Tooltip("Apply Button.")]
    [SerializeField]
    private Button applyButton;

    /// <summary>
    /// Toggled through EnableDefaultButton: disabled after defaults are applied, enabled after a
    /// save, and otherwise set to the opposite of LoadSettings' result.
    /// </summary>
    [Tooltip("Default Button.")]
    [SerializeField]
    private Button defaultButton;

    /// <summary>
    /// Guards ValueChangeCheck. CurrentlyHidden means the view's scene is not shown and edits are
    /// ignored; the ChangingPreset and ChangingGraphicSpecificElement states are set while the view
    /// writes element values itself, so callbacks fired by those writes fail the None check and do
    /// not run again.
    /// </summary>
    private enum CurrentState
    {
        None,
        CurrentlyHidden,
        ChangingPreset,
        ChangingGraphicSpecificElement,
        ChangingControlsSpecificElement
    }

    /// <summary>
    /// Taken from the RewiredSettings singleton in Awake; it is null-checked before most uses,
    /// because several methods run without it.
    /// </summary>
    private RewiredSettings rewiredSettings;

    /// <summary>
    /// -1 means no resolution change is pending. The first resolution edit stores the old index
    /// here, so cancel and revert can restore it; a save or revert puts it back to -1.
    /// </summary>
    private int previousResolutionIndex = -1;
    /// <summary>
    /// True while edits have not been saved or reverted; Save does nothing and Back leaves at once
    /// when it is false.
    /// </summary>
    private bool isDirty;
    /// <summary>
    /// Set for one second by IgnoreBackCR; while it is true, Update does not treat the back button
    /// as Back.
    /// </summary>
    private bool ignoreBack;

    /// <summary>
    /// Starts hidden, so element value changes made before the scene is first shown are ignored by
    /// ValueChangeCheck.
    /// </summary>
    private CurrentState currentState = CurrentState.CurrentlyHidden;
    /// <summary>
    /// Advanced graphics options. These names are matched against element.fieldName and against
    /// public SettingsConfig fields by reflection, every preset change rewrites them, and they are
    /// hidden unless the last quality level is chosen.
    /// </summary>
    private List<string> graphicsElementNames = new List<string>()
    {
        "antiAliasing",
        "ambientOcclusion",
        "depthOfField",
        "eyeAdaption",
        "bloom",
        "modelDetail",
        "textureQuality",
        "anisotropicTextures",
        "shadowQuality",
        "lightingQuality"
    };
    /// <summary>
    /// Key binding elements. Each name is also the key into rewiredSettings.ControlActionIDs that
    /// gives the action shown by that element.
    /// </summary>
    private List<string> inputElementNames = new List<string>()
    {
        "inputMoveForward",
        "inputMoveBack",
        "inputMoveLeft",
        "inputMoveRight",
        "inputSprint",
        "inputFastWalk",
        "inputAttack",
        "inputInteract",
        "inputAbility1",
        "inputAbility2",
        "inputGameMenu",
        "inputScoreboard",
        "inputFavourTable",
        "inputCloseHints",
        "inputChat"
    };
    /// <summary>
    /// Shown only while the input type dropdown is set to Mouse.
    /// </summary>
    private List<string> mouseElementNames = new List<string>()
    {
        "mouseSensitivity",
        "mouseInvert"
    };
    /// <summary>
    /// Shown only while the input type dropdown is set to Controller.
    /// </summary>
    private List<string> joystickElementNames = new List<string>()
    {
        "controllerSensitivity",
        "controllerInvert",
        "useController"
    };

    /// <summary>
    /// One float per SettingsConfig.AspectRatio value, filled in Awake. Screen resolutions are
    /// listed only when their width/height float is exactly contained here, so 1920x1080
    /// (1920f/1080f) appears only if GetAspectRatioFloat returns that same float.
    /// </summary>
    private List<float> supportedAspectRatioFloats = new List<float>();

    /// <summary>
    /// The Video category is the one the base list view falls back to.
    /// </summary>
    protected override SettingsConfig.SettingsConfigCategory DefaultCategory()
    {
        return SettingsConfig.SettingsConfigCategory.Video;
    }

    /// <summary>
    /// Both scene events are subscribed only when UISceneManager exists; without it
    /// OnUISceneChanged never runs and the view stays in CurrentlyHidden. Each registration here
    /// has a matching unregistration in OnDestroy.
    /// </summary>
    private void Awake() 
    {
        if (UISceneManager.Instance != null)
        {
            UISceneManager.UISceneChanged += OnUISceneChanged;
            UISceneManager.UIScenePanelChanged += OnUISceneChanged;
        }

        data = SettingsConfigManager.Instance.SettingsConfig;

        SetSupportedAspectRatioFloats();

        // The four generic type arguments must match those used by whoever raises
        // SettingsPopupOpen and by the matching UnregisterEvent call, or the handler is not paired
        // with the event.
        EventHandler.RegisterEvent<PopupData, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate>(Events.GetEventIDString(EventID.SettingsPopupOpen), OnSettingsPopupOpen);
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SettingsPopupClose), OnSettingsPopupClose);
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SettingsIgnoreBack), OnSettingsIgnoreBack);
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SettingsUpdateControls), OnSettingsUpdateControls);
        EventHandler.RegisterEvent<string>(Events.GetEventIDString(EventID.JoystickConnected), OnJoystickConnected);
        EventHandler.RegisterEvent<string>(Events.GetEventIDString(EventID.JoystickDisconnected), OnJoystickDisconnected);
        rewiredSettings = RewiredSettings.Instance;
    }

    /// <summary>
    /// Undoes every subscription made in Awake, with the same event IDs and signatures, so a
    /// destroyed view gets no more callbacks.
    /// </summary>
    private void OnDestroy()
    {
        if (UISceneManager.Instance != null)
        {
            UISceneManager.UISceneChanged -= OnUISceneChanged;
            UISceneManager.UIScenePanelChanged -= OnUISceneChanged;
        }

        EventHandler.UnregisterEvent<PopupData, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate, UIPopupBox.PopupButtonDelegate>(Events.GetEventIDString(EventID.SettingsPopupOpen), OnSettingsPopupOpen);
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SettingsPopupClose), OnSettingsPopupClose);
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SettingsIgnoreBack), OnSettingsIgnoreBack);
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SettingsUpdateControls), OnSettingsUpdateControls);
        EventHandler.UnregisterEvent<string>(Events.GetEventIDString(EventID.JoystickConnected), OnJoystickConnected);
        EventHandler.UnregisterEvent<string>(Events.GetEventIDString(EventID.JoystickDisconnected), OnJoystickDisconnected);
    }

    /// <summary>
    /// Each frame, a press of Rewired button 12 acts as Back, unless a popup is open or the
    /// one-second ignoreBack window is running.
    /// </summary>
    private void Update() 
    {
        if (rewiredSettings && rewiredSettings.GetButtonDown(12) && !IsPopupOpen() && !ignoreBack)
        {
            if (debug) { Debug.Log("ESC Pressed - Back"); }
            SettingsButtonPressed(SettingsConfigButton.SettingsConfigButtonType.Back);
        }

        // Recomputed every frame from popup visibility, so this overrides the value written by
        // SetupPopup or PopupClose within one frame.
        if (rewiredSettings != null)
        {
            rewiredSettings.canChangeControls = !IsPopupOpen();
        }
    }

    /// <summary>
    /// Runs for both scene and panel changes. When this view's scene becomes the new one, it
    /// rebuilds everything from stored settings; currentState stays as it was until the final line,
    /// so coming from hidden, the value changes fired while refreshing do not mark the view dirty.
    /// </summary>
    private void OnUISceneChanged(UnityEngine.SceneManagement.Scene previousUIScene, UnityEngine.SceneManagement.Scene newUIScene)
    {
        if (newUIScene == gameObject.scene)
        {
            if (debug) { DebugLog.Log(this, string.Format("OnUISceneChanged: {0}", gameObject.scene.name)); }
            
            CheckOpenAtStart();
            SetDirty(false);

            if (Rewired.ReInput.userDataStore != null)
            {
                // Rewired's stored maps are loaded before UpdateElementsForControls reads action
                // names and key codes from them.
                Rewired.ReInput.userDataStore.Load();
            }

            bool bLoadedSettings = SettingsConfigManager.Instance.LoadSettings(ref data);
            // The Default button is enabled only when LoadSettings returns false.
            EnableDefaultButton(!bLoadedSettings);

            // The preset for the stored quality index overwrites data's graphics fields first, so
            // the graphics elements refreshed from data just below show that preset's values.
            int qualityIndex = UserPrefs.GetQualityIndex();
            UpdateElementsForGraphics(qualityIndex);

            List<string> elementNames = new List<string>();
            elementNames.AddRange(graphicsElementNames);
            elementNames.AddRange(inputElementNames);
            UpdateElementData(data, elementNames);

            // Runs after UpdateElementData so the key names come from Rewired rather than from
            // data.
            UpdateElementsForControls();

            SetupResolutionDropdown();
            // Rebuilt on every entry because a joystick may have been connected or removed while
            // the screen was hidden.
            UpdatePlayerControllerTypeForJoystick();

            currentState = CurrentState.None;
        }
        else if (previousUIScene == gameObject.scene)
        {
            currentState = CurrentState.CurrentlyHidden;
        }
    }

    /// <summary>
    /// When openCategoryAtStart is set, expands only the title whose position equals
    /// startingCategory's integer value and collapses the rest. For example, category value 1 with
    /// four titles shows title 1 and hides 0, 2 and 3; an out-of-range value changes nothing.
    /// </summary>
    private void CheckOpenAtStart()
    {
        if (openCategoryAtStart)
        {
            int categoryInt = Convert.ToInt32(startingCategory);
            if (titleElementList != null && titleElementList.Count > categoryInt)
            {
                for (int i = 0; i < titleElementList.Count; ++i)
                {
                    if (i == categoryInt)
                    {
                        titleElementList[i].ShowChildren();
                    }
                    else
                    {
                        titleElementList[i].HideChildren();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces the base hook with logging only; no element or data value is changed here.
    /// </summary>
    public override void SetDefaultElementData(SettingsConfig soData)
    {
        if (debug) { DebugLog.Log(this, string.Format("SetDefaultElementData: {0}", soData.name)); }
    }

    /// <summary>
    /// Called by the settings buttons and by Update's back key. Each case opens a popup whose
    /// callbacks do the work; only Back with no unsaved edits acts at once by changing scene.
    /// </summary>
    public void SettingsButtonPressed(SettingsConfigButton.SettingsConfigButtonType buttonType)
    {
        switch (buttonType)
        {
            case SettingsConfigButton.SettingsConfigButtonType.Default:
                {
                    if (debug) { Debug.Log("SettingsButtonPressed - Default"); }
                    SetupPopup(defaultPopupData, OnDefaultPopupConfirm, null);                    
                    break;
                }
            case SettingsConfigButton.SettingsConfigButtonType.Save:
                {
                    if (debug) { Debug.Log("SettingsButtonPressed - Save"); }
                    // Save needs unsaved edits; when none exist it does nothing.
                    if (isDirty)
                    {
                        // A resolution change is applied live, without saving, so the player sees
                        // it before confirming. For example, previousResolutionIndex 3 with
                        // data.resolution 5 opens the resolution popup; if the player picked 3
                        // again, the plain save popup opens.
                        if (previousResolutionIndex >= 0 && previousResolutionIndex != data.resolution)
                        {
                            SettingsConfigManager.Instance.ApplySettings(data, false);
                            SetupPopup(resolutionChangePopupData, OnResolutionChangePopupConfirm, OnResolutionChangePopupCancel);
                        }
                        else
                        {
                            SetupPopup(savePopupData, OnSavePopupConfirm, OnSavePopupRevert);
                        }
                    }
                    
                    break;
                }
            case SettingsConfigButton.SettingsConfigButtonType.Back:
                {
                    if (debug) { Debug.Log("SettingsButtonPressed - Back"); }
                    if (isDirty)
                    {
                        SetupPopup(changesLostPopupData, OnChangesLostPopupConfirm, null);
                    }
                    else
                    {
                        UISceneManager.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.Back);
                    }
                    break;
                }
            case SettingsConfigButton.SettingsConfigButtonType.ClearCache:
            {
                if (debug) { Debug.Log("SettingsButtonPressed - ClearCache"); }
                SetupPopup(clearCachePopupData, OnClearCacheConfirm, null);
                break;
            }
            default:
                {
                    // Any other button type only logs an error, and no popup opens.
                    Debug.LogErrorFormat("SettingsConfigListView::SettingsButtonPressed - buttonType {0} is not currently handled", buttonType.ToString());
                    break;
                }
        }
    }

    /// <summary>
    /// The data parameter hides the data field inside this method. A null PopupData shows nothing
    /// and leaves canChangeControls as it was; otherwise the box gets up to three callbacks and
    /// control rebinding is blocked while it is open.
    /// </summary>
    private void SetupPopup(PopupData data, UIPopupBox.PopupButtonDelegate buttonOneEventDel, UIPopupBox.PopupButtonDelegate buttonTwoEventDel, UIPopupBox.PopupButtonDelegate buttonThreeEventDel = null)
    {
        if (debug) { Debug.Log("SetupPopup"); }

        if (data != null)
        {
            UIPopupBox.PopupInfo settingsPopupResetInfo = data.info;
            uiPopupBox.Setup(settingsPopupResetInfo, buttonOneEventDel, buttonTwoEventDel, buttonThreeEventDel);

            if (rewiredSettings != null)
            {
                rewiredSettings.canChangeControls = false;
            }
        }
    }

    /// <summary>
    /// Lets other components show their popups through this view's box by raising the
    /// SettingsPopupOpen event.
    /// </summary>
    private void OnSettingsPopupOpen(PopupData data, UIPopupBox.PopupButtonDelegate buttonOneEventDel, UIPopupBox.PopupButtonDelegate buttonTwoEventDel, UIPopupBox.PopupButtonDelegate buttonThreeEventDel)
    {
        if(debug) { Debug.Log("OnSettingsPopupOpen"); }
        SetupPopup(data, buttonOneEventDel, buttonTwoEventDel, buttonThreeEventDel);
    }

    /// <summary>
    /// Handler for SettingsPopupClose; closes the box and allows control changes again.
    /// </summary>
    private void OnSettingsPopupClose()
    {
        if(debug) { Debug.Log("OnSettingsPopupClose"); }
        PopupClose();
    }

    /// <summary>
    /// Handler for SettingsIgnoreBack; starts the one-second window in which Update ignores the
    /// back button.
    /// </summary>
    private void OnSettingsIgnoreBack()
    {
        if(debug) { Debug.Log("OnSettingsIgnoreBack"); }
        IgnoreBack();
    }

    private void IgnoreBack()
    {
        if(debug) { Debug.Log("IgnoreBack"); }
        StartCoroutine(IgnoreBackCR());
    }

    /// <summary>
    /// Each call starts its own coroutine, so overlapping calls end early: calls at 0 s and 0.5 s
    /// both set the flag, and the first one clears it at 1 s, not 1.5 s.
    /// </summary>
    private IEnumerator IgnoreBackCR()
    {
        ignoreBack = true;
        yield return new WaitForSeconds(1f);
        ignoreBack = false;
    }

    /// <summary>
    /// Both the box and rewiredSettings are null-checked, so this can be called from any popup
    /// callback.
    /// </summary>
    private void PopupClose()
    {
        if(debug) { Debug.Log("PopupClose"); }
        if (uiPopupBox != null)
        {
            uiPopupBox.Close();
        }
        if (rewiredSettings != null)
        {
            rewiredSettings.canChangeControls = true;
        }
    }

    /// <summary>
    /// Uses activeSelf, so the popup counts as open whenever its own GameObject is flagged active,
    /// whatever its parents' state.
    /// </summary>
    private bool IsPopupOpen()
    {
        return uiPopupBox.gameObject.activeSelf;
    }

    /// <summary>
    /// Order matters here. Defaults are written and reloaded into data, then Rewired's default maps
    /// are loaded and SettingsUpdateControls is raised, which this view's own handler uses to mark
    /// it dirty. The later SetDirty(false) clears that again, so the reset ends with nothing left
    /// to apply.
    /// </summary>
    private void OnDefaultPopupConfirm(System.Object output)
    {
        if(debug) { Debug.Log("OnDefaultPopupConfirm"); }
        SettingsConfigManager.Instance.ApplyDefaultSettings();
        SettingsConfigManager.Instance.LoadSettings(ref data);

        if (rewiredSettings != null)
        {
            rewiredSettings.LoadDefaultMaps();
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsUpdateControls));
        }

        bool bIsDefaultFullScreen = SettingsConfigManager.Instance.DefaultFullscreen;
        if (debug) { DebugLog.Log(this, string.Format("OnDefaultPopupConfirm - Default Fullscreen: {0}", bIsDefaultFullScreen)); }
        // data stores fullscreen as an int, 1 or 0, not as a bool.
        data.fullScreen = bIsDefaultFullScreen ? 1 : 0;
        int defaultResoltion = SettingsConfigManager.Instance.GetDefaultResolution();
        // A negative default resolution means none was found, and data keeps its loaded value.
        if (defaultResoltion >= 0)
        {
            if (debug) { DebugLog.Log(this, string.Format("OnDefaultPopupConfirm - Default Resolution: {0}", defaultResoltion)); }
            data.resolution = defaultResoltion;
        }

        // Only the input element names are passed to UpdateElementData here.
        List<string> elementNames = new List<string>();
        elementNames.AddRange(inputElementNames);
        UpdateElementData(data, elementNames);

        UpdateElementsForControls();

        // Saving straight away makes the default maps the stored ones.
        if (Rewired.ReInput.userDataStore != null)
        {
            Rewired.ReInput.userDataStore.Save();
        }

        SetDirty(false);
        EnableDefaultButton(false);

        PopupClose();
    }

    /// <summary>
    /// Clears the manager's cache and closes the popup; dirty state and element values are not
    /// touched.
    /// </summary>
    private void OnClearCacheConfirm(System.Object output)
    {
        if(debug) { Debug.Log("OnClearCacheConfirm"); }
        SettingsConfigManager.Instance.ClearCache();
        PopupClose();
    }

    /// <summary>
    /// UpdateScriptableObjectData runs first so that SaveSettings and ApplySettings see it.
    /// Resetting previousResolutionIndex afterwards makes the saved resolution the baseline for the
    /// next change.
    /// </summary>
    private void OnSavePopupConfirm(System.Object output)
    {
        if(debug) { Debug.Log("OnSavePopupConfirm"); }
        UpdateScriptableObjectData();

        SettingsConfigManager.Instance.SaveSettings(data, false);
        SettingsConfigManager.Instance.ApplySettings(data, false);

        if (Rewired.ReInput.userDataStore != null)
        {
            Rewired.ReInput.userDataStore.Save();
        }

        SetDirty(false);
        EnableDefaultButton(true);

        previousResolutionIndex = -1;

        PopupClose();
    }

    /// <summary>
    /// Reloads stored settings but restores the pre-change resolution index when one was recorded,
    /// then applies them, passing LoadSettings' result to ApplySettings. Rewired maps, input
    /// elements and the resolution dropdown are then rebuilt, and the dropdown selects the width
    /// and height of the restored index.
    /// </summary>
    private void OnSavePopupRevert(System.Object output)
    {
        if(debug) { Debug.Log("OnSavePopupRevert"); }
        bool bLoadedSettings = SettingsConfigManager.Instance.LoadSettings(ref data);

        if (previousResolutionIndex != -1)
        {
            data.resolution = previousResolutionIndex;
        }

        SettingsConfigManager.Instance.ApplySettings(data, bLoadedSettings);

        if (Rewired.ReInput.userDataStore != null)
        {
            Rewired.ReInput.userDataStore.Load();
        }
        List<string> elementNames = new List<string>();
        elementNames.AddRange(inputElementNames);
        UpdateElementData(data, elementNames);

        UpdateElementsForControls();

        int previousResolutionWidth = -1;
        int previousResolutionHeight = -1;
        // Width and height start at -1; if GetCurrentResWidthAndHeight leaves them unchanged,
        // SetupResolutionDropdown falls back to the UserPrefs values.
        SettingsConfigManager.Instance.GetCurrentResWidthAndHeight(data.resolution, ref previousResolutionWidth, ref previousResolutionHeight);
        SetupResolutionDropdown(previousResolutionWidth, previousResolutionHeight);

        EnableDefaultButton(!bLoadedSettings);
        SetDirty(false);

        PopupClose();
        previousResolutionIndex = -1;
    }

    /// <summary>
    /// The popup is closed before the reload and scene change, so control changes are allowed again
    /// by the time the back navigation starts. The stored settings are loaded into data and applied
    /// before leaving.
    /// </summary>
    private void OnChangesLostPopupConfirm(System.Object output)
    {
        if(debug) { Debug.Log("OnChangesLostPopupConfirm"); }
        PopupClose();
        bool bLoadedSettings = SettingsConfigManager.Instance.LoadSettings(ref data);
        SettingsConfigManager.Instance.ApplySettings(data, bLoadedSettings);
        SetDirty(false);
        EnableDefaultButton(!bLoadedSettings);
        UISceneManager.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.Back);
    }

    /// <summary>
    /// Restores the recorded resolution if one exists, saves and applies data, and refreshes the
    /// input elements. The dropdown is then rebuilt so it selects the restored width and height.
    /// </summary>
    private void OnResolutionChangePopupCancel(System.Object output)
    {
        if(debug) { Debug.Log("OnResolutionChangePopupCancel"); }
        if (previousResolutionIndex >= 0)
        {
            data.resolution = previousResolutionIndex;
        }
        SettingsConfigManager.Instance.SaveSettings(data, false);
        SettingsConfigManager.Instance.ApplySettings(data, false);

        int previousResolutionWidth = -1;
        int previousResolutionHeight = -1;
        SettingsConfigManager.Instance.GetCurrentResWidthAndHeight(data.resolution, ref previousResolutionWidth, ref previousResolutionHeight);

        List<string> elementNames = new List<string>();
        elementNames.AddRange(inputElementNames);
        UpdateElementData(data, elementNames);

        UpdateElementsForControls();

        SetupResolutionDropdown(previousResolutionWidth, previousResolutionHeight);

        PopupClose();
    }
    /// <summary>
    /// Confirming that the new resolution looks right leads on to the normal save popup; saving
    /// happens only in OnSavePopupConfirm, and choosing revert there restores
    /// previousResolutionIndex.
    /// </summary>
    private void OnResolutionChangePopupConfirm(System.Object output)
    {
        if(debug) { Debug.Log("OnResolutionChangePopupConfirm"); }
        SetupPopup(savePopupData, OnSavePopupConfirm, OnSavePopupRevert);
    }

    /// <summary>
    /// Called for every element value change. While hidden, nothing happens here except the base
    /// call. Otherwise the branch is picked by fieldName; preset and graphics branches run only in
    /// the None state and switch state while they write elements, so the callbacks their writes
    /// cause skip this work.
    /// </summary>
    public override void ValueChangeCheck(UIListViewElement element)
    {
        if (currentState != CurrentState.CurrentlyHidden)
        {
            if (debug) { DebugLog.Log(this, string.Format("ValueChangeCheck: {0}, Val: {1}", element.fieldName, element.GetValue().ToString())); }
            // A quality change marks the view dirty, shows or hides the advanced options, and
            // loads that level's preset into data and the graphics elements.
            if (element.fieldName == "graphicQuality")
            {
                if (currentState == CurrentState.None)
                {
                    SetDirty(true);
                    currentState = CurrentState.ChangingPreset;
                    UpdateChildrenVisibilityForGraphics(element);
                    int val = (int)element.GetValue();
                    UpdateElementsForGraphics(val);
                    currentState = CurrentState.None;
                }
            }
            else if (element.fieldName == "playerInputType")
            {
                if (currentState == CurrentState.None)
                {
                    currentState = CurrentState.ChangingPreset;
                    UpdateChildrenVisibilityForControls(element);
                    UpdateElementsForControls();
                    currentState = CurrentState.None;
                }
            }
            else if (IsGraphicsElement(element))
            {
                if (currentState == CurrentState.None)
                {
                    SetDirty(true);
                    if (debug) { DebugLog.Log(this, string.Format("ValueChangeCheck - Graphics Element: {0}, Val: {1}", element.fieldName, element.GetValue().ToString())); }
                    currentState = CurrentState.ChangingGraphicSpecificElement;
                    int graphicsQuailty = GetCurrentGraphicQuality();
                    UpdateElementsForGraphics(graphicsQuailty);
                    currentState = CurrentState.None;
                }
            }
            else if (IsInputControlsElement(element))
            {
                if (currentState == CurrentState.None)
                {
                    SetDirty(true);
                    if (debug) { DebugLog.Log(this, string.Format("ValueChangeCheck - Input Controls Element: {0}, Val: {1}", element.fieldName, element.GetValue().ToString())); }
                }
            }
            else if (element.fieldName == "resolution")
            {
                SetDirty(true);
                if (previousResolutionIndex == -1)
                {
                    if (debug) { DebugLog.Log(this, string.Format("ValueChangeCheck - First Res: {0}", data.resolution)); }
                    previousResolutionIndex = data.resolution;
                }
                data.resolution = (int)element.GetValue();
            }
            else if (element.fieldName == "fullScreen")
            {
                SetDirty(true);
            }
            else if (element.fieldName == "masterVolume")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetMainVolume((float)element.GetValue());
            }
            else if (element.fieldName == "sfxVolume")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetSfxVolume((float)element.GetValue());
            }
            else if (element.fieldName == "musicVolume")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetMusicVolume((float)element.GetValue());
            }
            else if (element.fieldName == "voiceVolume")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetVoiceVolume((float)element.GetValue());
            }
            else if (element.fieldName == "mouseSensitivity")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetMouseSensitivity((float)element.GetValue());
            }
            else if (element.fieldName == "mouseInvert")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetMouseInvert((bool)element.GetValue());
            }
            else if (element.fieldName == "controllerSensitivity")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetControllerSensitivity((float)element.GetValue());
            }
            else if (element.fieldName == "controllerInvert")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetControllerInvert((bool)element.GetValue());
            }
            else if (element.fieldName == "useController")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.SetUseController((bool)element.GetValue());
            }
            else if (element.fieldName == "disableHints")
            {
                SetDirty(true);
                SettingsConfigManager.Instance.DisableHints((bool)element.GetValue());
            }
            else if (element.fieldName == "defaultServerPort")
            {
                int defaultServerPort = 0;
                if(int.TryParse((string)element.GetValue(), out defaultServerPort))
                {
                    if (defaultServerPort >= 0)
                    {
                        SetDirty(true);
                        SettingsConfigManager.Instance.SetDefaultServerPort(defaultServerPort);
                    }
                }
            }
            else if (element.fieldName == "vsync")
            {
                SetDirty(true);
            }
            else if (element.fieldName == "languageType")
            {
                SetDirty(true);
            } 
        }
        // Runs in every case, hidden or not.
        base.ValueChangeCheck(element);
    }

    /// <summary>
    /// After the base handling, re-applies the visibility rules for whichever category was opened;
    /// the graphics check runs first, and a match skips the controls check.
    /// </summary>
    public override void CategorySelected(UIListViewTitleElement titleElement)
    {
        base.CategorySelected(titleElement);

        if (CheckForGraphicsCategory(titleElement))
        {
            return;
        }

        if (CheckForControlsCategory(titleElement))
        {
            return;
        }
    }

    /// <summary>
    /// Matches by position: only the title at index 1, when its children are shown, counts as
    /// graphics. The advanced options are then hidden again or shown to match the graphicQuality
    /// value.
    /// </summary>
    private bool CheckForGraphicsCategory(UIListViewTitleElement titleElement)
    {
        for (int i = 0; i < titleElementList.Count; ++i)
        {
            if (titleElementList[i] == titleElement && titleElement.ChildrenShown)
            {
                if (i == 1)
                {
                    UIListViewElement qualityElement = elementList.Find(x => x.fieldName == "graphicQuality");
                    if(debug) { Debug.LogFormat(qualityElement, "CheckForGraphicsCategory - Found"); }
                    if (qualityElement != null)
                    {
                        UpdateChildrenVisibilityForGraphics(qualityElement);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// As CheckForGraphicsCategory, but the title at index 3 counts as controls, and the mouse or
    /// controller elements follow playerInputType.
    /// </summary>
    private bool CheckForControlsCategory(UIListViewTitleElement titleElement)
    {
        for (int i = 0; i < titleElementList.Count; ++i)
        {
            if (titleElementList[i] == titleElement && titleElement.ChildrenShown)
            {
                if (i == 3)
                {
                    UIListViewElement playerTypeElement = elementList.Find(x => x.fieldName == "playerInputType");
                     if(debug) { Debug.LogFormat(playerTypeElement, "CheckForControlsCategory - Found"); }
                    if (playerTypeElement != null)
                    {
                        UpdateChildrenVisibilityForControls(playerTypeElement);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Advanced options are shown only for the last quality level. With four QualitySettings names
    /// (indices 0 to 3), value 3 shows them and 0 to 2 hide them.
    /// </summary>
    private void UpdateChildrenVisibilityForGraphics(UIListViewElement element)
    {
        if (debug) { DebugLog.Log(this, string.Format("UpdateChildrenVisibilityForGraphics: {0}", element.fieldName)); }
        int graphicsQualty = (int)element.GetValue();

        if (graphicsQualty < (QualitySettings.names.Length-1))
        {
            EnableAdvancedGraphicsOptions(false);
        }
        else
        {
            EnableAdvancedGraphicsOptions(true);
        }
    }

    /// <summary>
    /// Toggles the GameObject of every element in graphicsElementNames; null entries are skipped.
    /// </summary>
    private void EnableAdvancedGraphicsOptions(bool bEnable)
    {
        for (int i = 0; i < elementList.Count; ++i)
        {
            UIListViewElement element = elementList[i];
            if (element != null && IsGraphicsElement(element))
            {
                if(debug) { Debug.LogFormat(element, "EnableAdvancedGraphicsOptions: {0}, {1}", element.fieldName, bEnable); }
                element.gameObject.SetActive(bEnable);
            }
        }
    }

    /// <summary>
    /// Returns 0 when no graphicQuality element exists or it is not a dropdown, which selects the
    /// first preset.
    /// </summary>
    private int GetCurrentGraphicQuality()
    {
        UIListViewDropdownElement graphicElement = elementList.Find(x => x.fieldName == "graphicQuality") as UIListViewDropdownElement;
        if (graphicElement != null)
        {
            int returnVal = (int)graphicElement.GetValue();
            return returnVal;
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 when the playerInputType dropdown is missing; UpdateElementsForControls then casts
    /// that 0 to ControllerType.
    /// </summary>
    private int GetCurrentPlayerControllerType()
    {
        UIListViewDropdownElement playerInputTypeElement = elementList.Find(x => x.fieldName == "playerInputType") as UIListViewDropdownElement;
        if (playerInputTypeElement != null)
        {
            int returnVal = (int)playerInputTypeElement.GetValue();
            return returnVal;
        }

        return 0;
    }

    /// <summary>
    /// A width or height of -1 means the value is taken from UserPrefs; the call is skipped when no
    /// resolution dropdown exists.
    /// </summary>
    private void SetupResolutionDropdown(int width = -1, int heigth = -1)
    {
        UIListViewElement resolutionElement = elementList.Find(x => x.fieldName == "resolution");
        if (resolutionElement != null)
        {
            UIListViewDropdownElement resolutionDropdown = resolutionElement as UIListViewDropdownElement;
            if (resolutionDropdown != null)
            {
                SetupResolutionDropdown(resolutionDropdown, width, heigth);
            }
        }
    }

    /// <summary>
    /// The option text is each resolution's ToString, and the int list holds its position in
    /// Screen.resolutions. For example, with [1280x1024, 1280x720, 1920x1080] and only 16:9
    /// supported, the ints are [1, 2]; a saved 1920x1080 gives selected position 1. If no entry
    /// matches, -1 is passed.
    /// </summary>
    private void SetupResolutionDropdown(UIListViewDropdownElement dropdownElement, int width = -1, int heigth = -1)
    {
        int resWidth = 1920;
        int resHeight = 1080;
        int resolutionIndex = -1;

        resWidth = width;
        resHeight = heigth;

        if (resWidth == -1)
        {
            resWidth = UserPrefs.GetResolutionWidth();
        }

        if (resHeight == -1)
        {
            resHeight = UserPrefs.GetResolutionHeight();
        }

        List<string> resolutionList = new List<string>();
        List<int> resolutionListIndices = new List<int>();

        Resolution[] resolutions = Screen.resolutions;



        for (int i = 0; i < resolutions.Length; ++i)
        {
            float aspect = (float)resolutions[i].width / (float)resolutions[i].height;
            if (supportedAspectRatioFloats.Contains(aspect))
            {
                // Entries with the same text are listed once; the first matching position is kept.
                if (!resolutionList.Contains(resolutions[i].ToString()))
                {
                    resolutionList.Add(resolutions[i].ToString());

                    resolutionListIndices.Add(i);

                    if (resWidth == resolutions[i].width && resHeight == resolutions[i].height)
                    {
                        resolutionIndex = resolutionListIndices.Count - 1;
                    }
                    if (debug) { DebugLog.Log(this, string.Format("SetupResolutionDropdown - Adding Resolution - W: {0}, H: {1}", resolutions[i].width, resolutions[i].height)); }
                }
            }
        }

        dropdownElement.ChangeDropdownElement(resolutionListIndices, resolutionList, resolutionIndex);
    }

    /// <summary>
    /// Called only from Awake; it appends, so calling it again would add each ratio a second time.
    /// </summary>
    private void SetSupportedAspectRatioFloats()
    {
        foreach (SettingsConfig.AspectRatio aspectRatio in Enum.GetValues(typeof(SettingsConfig.AspectRatio)))
        {
            float supportedAspectRatioFloat = SettingsConfig.GetAspectRatioFloat(aspectRatio);
            supportedAspectRatioFloats.Add(supportedAspectRatioFloat);
            if (debug) { DebugLog.Log(this, string.Format("SetSupportedAspectRatioFloats - Adding Aspect Ratio Float: {0}", supportedAspectRatioFloat)); }
        }
    }
    
    /// <summary>
    /// Copies the chosen preset's quality index and every advanced graphics field into data, then
    /// pushes them to the elements. When the manager has no config for the index, neither data nor
    /// the elements change.
    /// </summary>
    private void UpdateElementsForGraphics(int graphicsIndex)
    {
        if (debug) { DebugLog.Log(this, string.Format("UpdateElementsForGraphics: {0}", graphicsIndex)); }

        SettingsConfig graphicsQualityConfig = SettingsConfigManager.Instance.GetConfigForQualitySetting(graphicsIndex);
        if (graphicsQualityConfig != null)
        {
            data.graphicQuality = graphicsQualityConfig.graphicQuality;
            data.antiAliasing = graphicsQualityConfig.antiAliasing;
            data.ambientOcclusion = graphicsQualityConfig.ambientOcclusion;
            data.depthOfField = graphicsQualityConfig.depthOfField;
            data.eyeAdaption = graphicsQualityConfig.eyeAdaption;
            data.bloom = graphicsQualityConfig.bloom;

            data.modelDetail = graphicsQualityConfig.modelDetail;
            data.textureQuality = graphicsQualityConfig.textureQuality;
            data.anisotropicTextures = graphicsQualityConfig.anisotropicTextures;
            data.shadowQuality = graphicsQualityConfig.shadowQuality;
            data.lightingQuality = graphicsQualityConfig.lightingQuality;

            UpdateQualityElementData(data);
        }
    }

    /// <summary>
    /// Uses reflection: an element gets the value of the public SettingsConfig field with the same
    /// name, and elements with no such field are left as they are.
    /// </summary>
    private void UpdateQualityElementData(SettingsConfig soData)
    {
        if (debug) { DebugLog.Log(this, string.Format("UpdateQualityElementData: {0}", soData.name)); }

        foreach (UIListViewElement element in elementList)
        {
            if (IsGraphicsElement(element))
            {
                FieldInfo field = typeof(SettingsConfig).GetField(element.fieldName);
                if (field != null)
                {
                    element.SetValue(field.GetValue(soData));
                }
            }
        }
    }

    /// <summary>
    /// Raised by other components and by OnDefaultPopupConfirm; it marks the view dirty and
    /// re-reads every binding from Rewired.
    /// </summary>
    private void OnSettingsUpdateControls()
    {
        if (debug) { Debug.Log("OnSettingsUpdateControls"); }
        SetDirty(true);
        UpdateElementsForControls();
    }

    /// <summary>
    /// First tells Rewired which controller type the input dropdown selects, then, for each input
    /// element with an entry in ControlActionIDs, passes the action id, action name and key code to
    /// SetValue in that order. The reflection lookup only checks that SettingsConfig has a public
    /// field of the same name.
    /// </summary>
    private void UpdateElementsForControls()
    {
        if (rewiredSettings == null)
        {
            Debug.LogWarning("UpdateElementsForControls - Rewired Settings is NULL!!");
            return;
        }

        int controllerType = GetCurrentPlayerControllerType();
        if (debug) { DebugLog.Log(this, string.Format("UpdateElementsForControls - Controller: {0}", controllerType)); }
        rewiredSettings.SetSelectedController((ControllerType)controllerType);

        foreach (UIListViewElement element in elementList)
        {
            if (IsInputControlsElement(element))
            {
                if(debugUpdateControls) { DebugLog.Log(this, string.Format("UpdateElementsForControls - Element: {0}", element.fieldName)); }
                if (rewiredSettings.ControlActionIDs.ContainsKey(element.fieldName))
                {
                    string actionName = rewiredSettings.GetInputActionName(rewiredSettings.ControlActionIDs[element.fieldName].actionId);
                    KeyCode actionKeyCode = rewiredSettings.GetInputActionKeyCode(rewiredSettings.ControlActionIDs[element.fieldName].actionId);
                    if(debugUpdateControls) { DebugLog.Log(this, string.Format("UpdateElementsForControls - Action ID: {0}, Action Name: {1}, Action KeyCode: {2}", rewiredSettings.ControlActionIDs[element.fieldName].actionId, actionName, actionKeyCode)); }
                    FieldInfo field = typeof(SettingsConfig).GetField(element.fieldName);
                    if (field != null)
                    {
                        element.SetValue(rewiredSettings.ControlActionIDs[element.fieldName].actionId);
                        element.SetValue(actionName);
                        element.SetValue(actionKeyCode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mouse elements are active only for Mouse and joystick elements only for Controller; with any
    /// other input type both groups are hidden. Elements in neither list are left alone.
    /// </summary>
    private void UpdateChildrenVisibilityForControls(UIListViewElement controllerTypeElement)
    {
        if(debug) { DebugLog.Log(this, string.Format("UpdateChildrenVisibilityForControls: {0}", controllerTypeElement.fieldName)); }
        int playerType = (int)controllerTypeElement.GetValue();
        SettingsConfig.PlayerInputType currentType = (SettingsConfig.PlayerInputType)playerType;

        for (int i = 0; i < elementList.Count; ++i)
        {
            UIListViewElement element = elementList[i];
            if (element != null)
            {
                if (IsMouseControlsElement(element))
                {
                    element.gameObject.SetActive(currentType == SettingsConfig.PlayerInputType.Mouse);
                }
                else if (IsJoystickControlsElement(element))
                {
                    element.gameObject.SetActive(currentType == SettingsConfig.PlayerInputType.Controller);
                }
            }
        }
    }

    /// <summary>
    /// This predicate and the three below return false for a null element and otherwise check
    /// membership in their name list.
    /// </summary>
    private bool IsGraphicsElement(UIListViewElement element)
    {
        if (element != null)
        {
           return graphicsElementNames.Contains(element.fieldName);
        }
        return false;
    }

    private bool IsInputControlsElement(UIListViewElement element)
    {
        if (element != null)
        {
            return inputElementNames.Contains(element.fieldName);
        }
        return false;
    }

    private bool IsMouseControlsElement(UIListViewElement element)
    {
        if (element != null)
        {
            return mouseElementNames.Contains(element.fieldName);
        }
        return false;
    }

    private bool IsJoystickControlsElement(UIListViewElement element)
    {
        if (element != null)
        {
            return joystickElementNames.Contains(element.fieldName);
        }
        return false;
    }

    /// <summary>
    /// The single place isDirty changes, which keeps the Apply button's interactable state in step
    /// with it.
    /// </summary>
    private void SetDirty(bool bDirty)
    {
        if (debug) { DebugLog.Log(this, string.Format("SetDirty: {0}", bDirty)); }
        isDirty = bDirty;
        EnableApplyButton(isDirty);
    }

    private void EnableApplyButton(bool bEnable)
    {
        if (applyButton != null)
        {
            applyButton.interactable = bEnable;
        }
    }

     private void EnableDefaultButton(bool bEnable)
    {
        if (defaultButton != null)
        {
            defaultButton.interactable = bEnable;
        }
    }

    /// <summary>
    /// Rebuilds the input-type dropdown so the Controller option appears only while a joystick is
    /// connected. The int values are the enum's declaration positions, counted even for skipped
    /// entries. The selection passed is the current value cast to int, except that Controller falls
    /// back to 0 when no joystick is connected.
    /// </summary>
    private void UpdatePlayerControllerTypeForJoystick()
    {
        if (debugJoystick) { DebugLog.Log(this, "UpdatePlayerControllerTypeForJoystick"); }
        if(rewiredSettings != null)
        {
            UIListViewDropdownElement dropdown = elementList.Find(x => x.fieldName == "playerInputType") as UIListViewDropdownElement;
            if (dropdown != null)
            {
                SettingsConfig.PlayerInputType currentType = (SettingsConfig.PlayerInputType)dropdown.GetValue();
                
                List<int> dropdownOptionsIntList = new List<int>();
                List<string> dropdownOptionsStringList = new List<string>();
                int index = 0;
                foreach (SettingsConfig.PlayerInputType inputType in Enum.GetValues(typeof(SettingsConfig.PlayerInputType)))
                {
                    if (inputType != SettingsConfig.PlayerInputType.Controller || (rewiredSettings != null && rewiredSettings.IsJoystickConnected))
                    {
                        dropdownOptionsIntList.Add(index);
                        dropdownOptionsStringList.Add(inputType.ToString());
                    }

                    index++;
                }

                int currentlySelectedIndex = 0;
                if (rewiredSettings != null && !rewiredSettings.IsJoystickConnected)
                {
                    if (currentType == SettingsConfig.PlayerInputType.Controller)
                    {
                        currentlySelectedIndex = 0;
                    }
                    else
                    {
                        currentlySelectedIndex = (int)currentType;
                    }
                    if(debugJoystick) { DebugLog.Log(this, "UpdatePlayerControllerTypeForJoystick - Removing Joystick Option"); }
                }
                else
                {
                    currentlySelectedIndex = (int)currentType;
                    if(debugJoystick) { DebugLog.Log(this, "UpdatePlayerControllerTypeForJoystick - Adding Joystick Option"); }            
                }

                dropdown.ChangeDropdownElement(dropdownOptionsIntList, dropdownOptionsStringList, currentlySelectedIndex);
            }
        }
    }

    /// <summary>
    /// The joystick name is used only for logging; connect and disconnect both trigger the same
    /// full dropdown rebuild.
    /// </summary>
    void OnJoystickConnected(string joystickName)
    {
        if(debugJoystick) { DebugLog.Log(this, string.Format("OnJoystickConnected - Name: {0}", joystickName)); }
        UpdatePlayerControllerTypeForJoystick();
    }

    void OnJoystickDisconnected(string joystickName)
    {
        if(debugJoystick) { DebugLog.Log(this, string.Format("OnJoystickDisconnected - Name: {0}", joystickName)); }
        UpdatePlayerControllerTypeForJoystick();
    }
}

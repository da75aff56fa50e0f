/*
 * Shows a localized hint panel when ShowHint arrives and hides it when HideHint arrives. A hint
 * token becomes the body text's term before the panel animates in, and the close label keeps a
 * fixed term that is applied again whenever control settings change. The component broadcasts
 * UIHintsActive with true or false as it is enabled or disabled.
 */
using SELDELOR.Utils;
using SELDELOR.UI;
using I2.Loc;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using Opsive.ThirdPersonController;
using UnityEngine;

namespace ProjectX.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIHints : MonoBehaviour
    {
        /// <summary>
        /// A static flag, so it turns on hint logging for every instance together.
        /// </summary>
        public static bool debug = false;

        [SerializeField]
        private Localize hintTextBody;

        [SerializeField]
        private Localize hintTextClose;

        [SerializeField]
        private UIAnimatedPanel animatedPanel;

        #region Unity Methods

        /// <summary>
        /// Registration spans from Awake to OnDestroy, not just the enabled period, so events are
        /// handled while the object is disabled too.
        /// </summary>
        void Awake()
        {
            EventHandler.RegisterEvent<string>(EventID.ShowHint.GetEventIDString(), OnShowHint);
            EventHandler.RegisterEvent(EventID.HideHint.GetEventIDString(), OnHideHint);
            EventHandler.RegisterEvent(EventID.SettingsUpdateControls.GetEventIDString(), OnSettingsUpdateControls);

            UpdateCloseText();
        }

        void OnEnable()
        {
            EventHandler.ExecuteEvent(EventID.UIHintsActive.GetEventIDString(), true);
        }

        void OnDisable()
        {
            EventHandler.ExecuteEvent(EventID.UIHintsActive.GetEventIDString(), false);
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent<string>(EventID.ShowHint.GetEventIDString(), OnShowHint);
            EventHandler.UnregisterEvent(EventID.HideHint.GetEventIDString(), OnHideHint);
            EventHandler.UnregisterEvent(EventID.SettingsUpdateControls.GetEventIDString(), OnSettingsUpdateControls);
        }

        #endregion Unity Methods

        #region Event Handlers
        void OnShowHint(string hintToken)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Show Hint: {0}", hintToken));
            }

            if (hintTextBody != null)
            {
                hintTextBody.SetTerm(hintToken);
            }

            // A hint arriving while the panel is already shown goes through ToggleAnimate instead
            // of ShowAnimate.
            if (animatedPanel.GetShown())
            {
                animatedPanel.ToggleAnimate();
            }
            else
            {
                animatedPanel.ShowAnimate();
            }
        }

        void OnHideHint()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Hide Hint"));
            }

            animatedPanel.HideAnimate();
        }    
        #endregion Event Handlers

        #region Class Methods
        void UpdateCloseText()
        {
            if (debug)
            {
                Debug.Log("UIHints - UpdateCloseText");
            }

            if (hintTextClose != null)
            {
                // The close label always uses this one term, whatever hint is being shown.
                hintTextClose.SetTerm("Hints/HintClose");
            }
        }
        #endregion Class Methods

        #region Event Handlers
        void OnSettingsUpdateControls()
        {
            if (debug)
            {
                Debug.Log("UIHints - OnSettingsUpdateControls");
            }

            UpdateCloseText();
        }
        #endregion Event Handlers
    }
}

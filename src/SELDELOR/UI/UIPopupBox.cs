/*
 * Drives a reusable modal popup whose layout is picked for each showing from a PopupInfo. A caller
 * passes the info and up to three callbacks to Setup. Setup stops any earlier countdown, activates
 * the object, then dispatches on the popup type to a layout method. That method toggles the title,
 * body, timer, input field, buttons and divider, then fills in localised text. Clicks go through
 * fixed listeners that read the current callback fields at click time, so each Setup rebinds them.
 * Timer types run a coroutine that ends by acting as a button-two press, and Close either destroys
 * the popup or hides and resets it.
 */
using System.Collections;
using SELDELOR.Localisation;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace SELDELOR.UI
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;
    public class UIPopupBox : MonoBehaviour
    {
        /// <summary>
        /// Most uses of these serialized references are guarded by null checks, so a prefab variant
        /// can leave out pieces that its popup types never show.
        /// </summary>
        [SerializeField] private TextMeshProUGUI topTitle;
        [SerializeField] private TextMeshProUGUI middleBody;
        /// <summary>
        /// Large countdown label shown only by TimerWithBodyNoButtons; StartTimer writes into it
        /// whenever it is active.
        /// </summary>
        [SerializeField] private TextMeshProUGUI fullTimer;
        [SerializeField] private TMP_InputField middleInputField;
        /// <summary>
        /// Body label used in place of middleBody by TimerWithBodyNoButtons.
        /// </summary>
        [SerializeField] private TextMeshProUGUI fullBody;

        /// <summary>
        /// Button one is the only button whose output can be non-null: the input text in the
        /// ChoiceInputField layout.
        /// </summary>
        [SerializeField] private Button bottomButtonOne;
        [SerializeField] private Button bottomButtonTwo;
        [SerializeField] private Button bottomButtonThree;
        /// <summary>
        /// Each button has a main and a top label, and both always receive the same text.
        /// </summary>
        [SerializeField] private TextMeshProUGUI buttonOneLabel;
        [SerializeField] private TextMeshProUGUI buttonOneTopLabel;
        [SerializeField] private TextMeshProUGUI buttonTwoLabel;
        [SerializeField] private TextMeshProUGUI buttonTwoTopLabel;
        [SerializeField] private TextMeshProUGUI buttonThreeLabel;
        [SerializeField] private TextMeshProUGUI buttonThreeTopLabel;
        /// <summary>
        /// Divider shown by every layout except TimerWithBodyNoButtons.
        /// </summary>
        [SerializeField] private GameObject midLine;

        /// <summary>
        /// Layout chosen by the last Setup; GetButtonOneOutput reads it to decide whether to return
        /// the input text.
        /// </summary>
        private PopupType type;

        /// <summary>
        /// When true, Close destroys the GameObject instead of hiding and resetting it.
        /// </summary>
        private bool instantiated;

        /// <summary>
        /// Receives the clicked button's output value, which is the input field text for button one
        /// in ChoiceInputField and null in every other case.
        /// </summary>
        public delegate void PopupButtonDelegate(object output);
        /// <summary>
        /// Read only when a click happens. A null delegate makes the click just close the popup. A
        /// non-null one is called instead of closing, so the popup stays open unless the delegate
        /// closes it.
        /// </summary>
        public PopupButtonDelegate ButtonOneDelegate;
        public PopupButtonDelegate ButtonTwoDelegate;
        public PopupButtonDelegate ButtonThreeDelegate;

        /// <summary>
        /// Selects the layout. Confirm shows one button. Choice and TimerChoice show two, and
        /// TimerChoice adds a countdown in the body. ChoiceInputField swaps the body for an
        /// editable field. ChoiceCustomButtons and ChoiceCustomThreeButtons use caller-provided
        /// labels. TimerWithBodyNoButtons shows only the title, a full body and a large countdown.
        /// </summary>
        public enum PopupType
        {
            Confirm,
            Choice,
            ChoiceInputField,
            TimerChoice,
            ChoiceCustomButtons,
            TimerWithBodyNoButtons,
            ChoiceCustomThreeButtons
        }

        [System.Serializable]
        public struct PopupInfo
        {
            public PopupType type;
            public string titleText;

            [HideInInspector]
            public string[] titleTextFormats;
            public string bodyText;

            [HideInInspector]
            public string[] bodyTextFormats;
            /// <summary>
            /// Countdown length in seconds for the two timer types; no other type reads it.
            /// </summary>
            public float additionalInfo;
            /// <summary>
            /// Localisation keys for buttons one and two in the custom-button types; button three
            /// keeps the Cancel key.
            /// </summary>
            public string customButtonOneText;
            public string customButtonTwoText;
        }

        /// <summary>
        /// Listeners are added once and call the ...Selected methods, which read the delegate
        /// fields at click time. Later Setup calls therefore never need to touch the buttons'
        /// onClick lists. The final Close leaves the popup hidden until Setup opens it.
        /// </summary>
        protected virtual void Awake()
        {
            if (bottomButtonOne != null)
            {
                bottomButtonOne.onClick.AddListener(() => { ButtonOneSelected(); });
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.onClick.AddListener(() => { ButtonTwoSelected(); });
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.onClick.AddListener(() => { ButtonThreeSelected(); });
            }

            Close();
        }

        /// <summary>
        /// Public entry point. Example: Setup(info, onOk, onCancel) with info.type Choice shows two
        /// buttons; clicking OK calls onOk with null.
        /// </summary>
        public void Setup(PopupInfo popupInfo, PopupButtonDelegate buttonOneEventDel, PopupButtonDelegate buttonTwoEventDel = null, PopupButtonDelegate buttonThreeEventDel = null)
        {
            ButtonOneDelegate = buttonOneEventDel;
            ButtonTwoDelegate = buttonTwoEventDel;
            ButtonThreeDelegate = buttonThreeEventDel;

            // A reused popup may still be running a countdown from an earlier showing; stopping it
            // keeps that old timer from firing button two against the new content.
            if (TimerCoroutine != null)
            {
                this.StopCoroutine(TimerCoroutine);
            }

            // Opening first matters: Unity cannot start a coroutine on an inactive GameObject, and
            // the input-field layout selects its field, so the layout step has to run on an active
            // object.
            Open();
            Setup(popupInfo);
        }

        private void Setup(PopupInfo popupInfo)
        {
            type = popupInfo.type;
            switch (type)
            {
                case PopupType.Confirm:
                    SetupBlank(popupInfo);
                    break;
                case PopupType.Choice:
                    SetupChoice(popupInfo);
                    break;
                case PopupType.ChoiceInputField:
                    SetupInputField(popupInfo);
                    break;
                case PopupType.TimerChoice:
                    SetupTimer(popupInfo);
                    break;
                case PopupType.ChoiceCustomButtons:
                    SetupChoiceCustomButtons(popupInfo);
                    break;
                case PopupType.TimerWithBodyNoButtons:
                    SetupTimerWithBodyNoButtons(popupInfo);
                    break;
                case PopupType.ChoiceCustomThreeButtons:
                    SetupChoiceCustomThreeButtons(popupInfo);
                    break;
                // Every enum member has its own case, so this branch runs only for a value cast
                // from an out-of-range integer.
                default:
                    Debug.LogWarning("UIPopupBox - PopupType is currently not handled. Closing down the popup.");
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Looks up the title key, then substitutes format arguments only if some exist. Example:
        /// localised text "Round {0} of {1}" with formats ["2","5"] gives "Round 2 of 5". Without
        /// arguments, braces in the text are left untouched; with too few arguments, string.Format
        /// throws a FormatException.
        /// </summary>
        private string GetTitleLocalisedText(PopupInfo popupInfo)
        {
            string output = LocalisationManager.GetLocalisedString(popupInfo.titleText, true);
            if (popupInfo.titleTextFormats != null && popupInfo.titleTextFormats.Length > 0)
            {
                output = string.Format(output, popupInfo.titleTextFormats);
            }

            return output;
        }

        /// <summary>
        /// Same lookup and formatting as the title, applied to bodyText and bodyTextFormats.
        /// </summary>
        private string GetBodyLocalisedText(PopupInfo popupInfo)
        {
            string output = LocalisationManager.GetLocalisedString(popupInfo.bodyText, true);
            if (popupInfo.bodyTextFormats != null && popupInfo.bodyTextFormats.Length > 0)
            {
                output = string.Format(output, popupInfo.bodyTextFormats);
            }

            return output;
        }

        /// <summary>
        /// Confirm layout: title, body and divider, with only button one showing the default OK
        /// text. Every layout method follows the same order: visibility toggles, then button
        /// labels, then text.
        /// </summary>
        private void SetupBlank(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(true);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(false);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(false);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(false);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(true);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(false);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(false);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(true);
            }

            // Labels are reset on each showing because an earlier custom-button popup may have
            // left its own texts on these shared labels.
            SetDefaultButtonText();

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            if (middleBody != null)
            {
                middleBody.text = GetBodyLocalisedText(popupInfo);
            }
        }

        /// <summary>
        /// Choice layout: as Confirm, but with buttons one and two showing the default OK and
        /// Cancel labels.
        /// </summary>
        private void SetupChoice(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(true);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(false);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(false);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(false);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(true);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(true);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(false);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(true);
            }

            SetDefaultButtonText();

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            if (middleBody != null)
            {
                middleBody.text = GetBodyLocalisedText(popupInfo);
            }
        }

        /// <summary>
        /// Input layout: hides the body label and shows the input field, which is prefilled from
        /// the body text instead.
        /// </summary>
        private void SetupInputField(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(false);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(false);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(false);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(true);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(true);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(true);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(false);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(true);
            }

            SetDefaultButtonText();

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            // Deal with hooking up the input if it has it.
            if (!string.IsNullOrEmpty(popupInfo.bodyText))
            {
                // Without a body key the field is set empty, which also overwrites any text left
                // from before.
                middleInputField.text = GetBodyLocalisedText(popupInfo);
            }
            else
            {
                middleInputField.text = string.Empty;
            }

            // Selecting the field and sending it a synthetic click gives it focus, so typing can
            // start without the user clicking it first.
            EventSystem.current.SetSelectedGameObject(middleInputField.gameObject);
            middleInputField.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// TimerChoice shows the same parts as Choice plus a countdown. Because fullTimer stays
        /// hidden, StartTimer writes the remaining seconds into middleBody, replacing the body
        /// text. When time runs out it acts as a button-two press.
        /// </summary>
        private void SetupTimer(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(true);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(false);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(false);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(false);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(true);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(true);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(false);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(true);
            }

            SetDefaultButtonText();

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            if (middleBody != null)
            {
                middleBody.text = GetBodyLocalisedText(popupInfo);
            }

            // The handle is kept so that a later Setup or Close can stop this countdown.
            TimerCoroutine = StartCoroutine(StartTimer(popupInfo.additionalInfo));
        }

        /// <summary>
        /// Two-button choice whose labels come from customButtonOneText and customButtonTwoText.
        /// </summary>
        private void SetupChoiceCustomButtons(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(true);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(false);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(false);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(false);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(true);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(true);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(false);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(true);
            }

            SetCustomButtonText(popupInfo);

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            if (middleBody != null)
            {
                middleBody.text = GetBodyLocalisedText(popupInfo);
            }
        }

        /// <summary>
        /// Countdown-only layout: title, full body and large timer, with every button and the
        /// divider hidden. With no button to press, it ends when the timer runs out, which takes
        /// the button-two path.
        /// </summary>
        private void SetupTimerWithBodyNoButtons(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(false);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(true);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(true);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(false);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(false);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(false);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(false);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(false);
            }

            // The buttons are hidden here, but their labels are still reset to the defaults.
            SetDefaultButtonText();

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            if (fullBody != null)
            {
                fullBody.text = GetBodyLocalisedText(popupInfo);
            }

            TimerCoroutine = StartCoroutine(StartTimer(popupInfo.additionalInfo));
        }

        /// <summary>
        /// Three-button variant of the custom-button layout; button three shows the default Cancel
        /// text.
        /// </summary>
        private void SetupChoiceCustomThreeButtons(PopupInfo popupInfo)
        {
            if (topTitle != null)
            {
                topTitle.gameObject.SetActive(true);
            }

            if (middleBody != null)
            {
                middleBody.gameObject.SetActive(true);
            }

            if (fullTimer != null)
            {
                fullTimer.gameObject.SetActive(false);
            }

            if (fullBody != null)
            {
                fullBody.gameObject.SetActive(false);
            }

            if (middleInputField != null)
            {
                middleInputField.gameObject.SetActive(false);
            }

            if (bottomButtonOne != null)
            {
                bottomButtonOne.gameObject.SetActive(true);
            }

            if (bottomButtonTwo != null)
            {
                bottomButtonTwo.gameObject.SetActive(true);
            }

            if (bottomButtonThree != null)
            {
                bottomButtonThree.gameObject.SetActive(true);
            }

            if (midLine != null)
            {
                midLine.gameObject.SetActive(true);
            }

            SetCustomButtonText(popupInfo);

            if (topTitle != null)
            {
                topTitle.text = GetTitleLocalisedText(popupInfo);
            }

            if (middleBody != null)
            {
                middleBody.text = GetBodyLocalisedText(popupInfo);
            }
        }

        /// <summary>
        /// Button one gets the OK key and buttons two and three the Cancel key, on both main and
        /// top labels.
        /// </summary>
        private void SetDefaultButtonText()
        {
            if (buttonOneLabel != null)
            {
                buttonOneLabel.text = LocalisationManager.GetLocalisedString("UIButton/OkButton", false);
            }

            if (buttonOneTopLabel != null)
            {
                buttonOneTopLabel.text = LocalisationManager.GetLocalisedString("UIButton/OkButton", false);
            }

            if (buttonTwoLabel != null)
            {
                buttonTwoLabel.text = LocalisationManager.GetLocalisedString("UIButton/CancelButton", false);
            }

            if (buttonTwoTopLabel != null)
            {
                buttonTwoTopLabel.text = LocalisationManager.GetLocalisedString("UIButton/CancelButton", false);
            }

            if (buttonThreeLabel != null)
            {
                buttonThreeLabel.text = LocalisationManager.GetLocalisedString("UIButton/CancelButton", false);
            }

            if (buttonThreeTopLabel != null)
            {
                buttonThreeTopLabel.text = LocalisationManager.GetLocalisedString("UIButton/CancelButton", false);
            }
        }

        /// <summary>
        /// Passes the caller's keys straight to localisation; button three cannot be customised and
        /// keeps Cancel.
        /// </summary>
        private void SetCustomButtonText(PopupInfo popupInfo)
        {
            if (buttonOneLabel != null)
            {
                buttonOneLabel.text = LocalisationManager.GetLocalisedString(popupInfo.customButtonOneText, false);
            }

            if (buttonOneTopLabel != null)
            {
                buttonOneTopLabel.text = LocalisationManager.GetLocalisedString(popupInfo.customButtonOneText, false);
            }

            if (buttonTwoLabel != null)
            {
                buttonTwoLabel.text = LocalisationManager.GetLocalisedString(popupInfo.customButtonTwoText, false);
            }

            if (buttonTwoTopLabel != null)
            {
                buttonTwoTopLabel.text = LocalisationManager.GetLocalisedString(popupInfo.customButtonTwoText, false);
            }

            if (buttonThreeLabel != null)
            {
                buttonThreeLabel.text = LocalisationManager.GetLocalisedString("UIButton/CancelButton", false);
            }

            if (buttonThreeTopLabel != null)
            {
                buttonThreeTopLabel.text = LocalisationManager.GetLocalisedString("UIButton/CancelButton", false);
            }
        }

        /// <summary>
        /// A bound delegate receives the output and the popup stays open, leaving closing to the
        /// delegate. With no delegate, the click simply closes the popup.
        /// </summary>
        private void ButtonOneSelected()
        {
            if (ButtonOneDelegate != null)
            {
                ButtonOneDelegate(GetButtonOneOutput());
            }
            else
            {
                Close();
            }
        }

        private void ButtonTwoSelected()
        {
            if (ButtonTwoDelegate != null)
            {
                ButtonTwoDelegate(GetButtonTwoOutput());
            }
            else
            {
                Close();
            }
        }

        private void ButtonThreeSelected()
        {
            if (ButtonThreeDelegate != null)
            {
                ButtonThreeDelegate(GetButtonThreeOutput());
            }
            else
            {
                Close();
            }
        }

        private void Open()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Instantiated popups are destroyed. Otherwise the object is hidden and reset for reuse:
        /// the button one and two delegates are cleared, the input text is emptied and any
        /// countdown is stopped.
        /// </summary>
        public void Close()
        {
            if (instantiated)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
                ButtonOneDelegate = null;
                ButtonTwoDelegate = null;
                ClearFields();
                if (TimerCoroutine != null)
                {
                    this.StopCoroutine(TimerCoroutine);
                }
            }
        }

        #region Data Retrieval

        /// <summary>
        /// Empties the input field so the next showing does not start with old text.
        /// </summary>
        private void ClearFields()
        {
            if (middleInputField != null)
            {
                middleInputField.text = string.Empty;
            }
        }

        /// <summary>
        /// Only the input-field layout produces a value: the current input text, which may be
        /// empty. Every other popup type gives null here.
        /// </summary>
        private object GetButtonOneOutput()
        {
            if (type == PopupType.ChoiceInputField && middleInputField != null)
            {
                return middleInputField.text;
            }
            return null;
        }

        private object GetButtonTwoOutput()
        {
            return null;
        }

        private object GetButtonThreeOutput()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Handle of the last started countdown, shared by Setup, the timer layouts and Close.
        /// </summary>
        private Coroutine TimerCoroutine;

        /// <summary>
        /// Counts down using scaled Time.time, so it pauses while Time.timeScale is 0, and ends by
        /// calling ButtonTwoSelected.
        /// </summary>
        private IEnumerator StartTimer(float duration)
        {
            float startTime = Time.time;

            // With a duration of zero or less the loop never runs, so ButtonTwoSelected fires
            // during the StartCoroutine call, before Setup returns.
            while (Time.time < startTime + duration)
            {
                // Each side is truncated to whole seconds before subtracting. Example: start 10.4
                // and duration 5 give an end of 15.4. At 10.4 this shows 5 and at 14.9 it shows 1.
                // At 15.0 the result is 0 and the loop breaks, so the countdown finishes up to
                // almost a second early.
                int secondsRemaining = (int)(startTime + duration) - (int)Time.time;
                if (secondsRemaining <= 0)
                {
                    break;
                }

                // fullTimer is active only in TimerWithBodyNoButtons; otherwise the count goes
                // into middleBody when that label is visible. The comparison avoids reassigning
                // identical text every frame.
                if (fullTimer != null && fullTimer.gameObject.activeSelf)
                {
                    if (fullTimer.text != secondsRemaining.ToString())
                    {
                        fullTimer.text = secondsRemaining.ToString();
                    }
                }
                else if (middleBody != null && middleBody.gameObject.activeSelf && middleBody.text != secondsRemaining.ToString())
                {
                    middleBody.text = secondsRemaining.ToString();
                }

                // Waits one frame between checks.
                yield return null;
            }

            // Expiry is handled like a button-two press: the second delegate receives null, or the
            // popup closes if no delegate is set.
            ButtonTwoSelected();
        }
    }
}

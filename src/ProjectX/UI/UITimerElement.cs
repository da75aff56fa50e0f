using SELDELOR.Utils;
using I2.Loc;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Networking;
using UnityEngine;

namespace ProjectX.UI
{
    /// <summary>
    /// Shows one countdown of a given TimerType; on the server it also fires the configured timer
    /// call events as the countdown passes their thresholds.
    /// </summary>
    public class UITimerElement : MonoBehaviour
    {
        public enum TimerType
        {
            Lobby,
            Gameplay,
            Leaderboard,
            MatchStart,
        }

        [SerializeField] [Header("UI Elements")] private TextMeshProUGUI uiTimerText;
        [SerializeField] private Localize        uiTimerNameLocalize;

        private double runningEndTime;

        [Header("Settings")]
        public TimerType elementType;

        [Header("Final Countdown Tick")]
        [SerializeField]
        [Tooltip("Reference to the time remaining on the timer before playing the tick noise.")]
        int        finalCountdownTrigger;

        [SerializeField] [Tooltip("Reference to the timerID that this final countdown tick/colour will activate on.")]
        TimerInfo.TimerID finalCountdownID;

        [SerializeField] [Tooltip("The colour the text should be during the final countdown.")]
        Color finalCountdownColour = Color.clear;

        [SerializeField]
        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        [Tooltip("The sound to be played each tick during the final countdown.")]
        uint     finalCountdownSound;

        private      bool finalCountdownActive = false;
        private      bool playTickSound;

        [SerializeField]
        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        private uint tickSound;

        private TimerInfo.TimerID currentTimerID;
        private int        prevTimeRemaining = -1;
        private Color      defaultColour;

        [SerializeField]
        private bool disableElementsOnTimerEnd = true;

        [SerializeField]
        [Header("Events")]
        private List<TimerCallEvent> timerCallEvents = new List<TimerCallEvent>();

        /// <summary>
        /// defaultColour is captured here so StartTimer can restore it after a final-countdown
        /// colour change.
        /// </summary>
        private void Awake()
        {
            EventHandler.RegisterEvent<TimerType, TimerInfo.TimerID, double>(Events.GetEventIDString(EventID.StartTimer), StartTimer);
            EventHandler.RegisterEvent<TimerType>(Events.GetEventIDString(EventID.StopTimer), StopTimer);

            if (uiTimerText != null)
            {
                defaultColour = uiTimerText.color;
            }
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<TimerType, TimerInfo.TimerID, double>(Events.GetEventIDString(EventID.StartTimer), StartTimer);
            EventHandler.UnregisterEvent<TimerType>(Events.GetEventIDString(EventID.StopTimer), StopTimer);

        }

        private void Update()
        {
            UpdateTimerUI();
            CheckTimerCallEvents();
        }

        /// <summary>
        /// runningEndTime is 0 until a timer starts or after StopTimer, so the else branch also
        /// handles the idle state.
        /// </summary>
        private void UpdateTimerUI()
        {
            // Check if timer is still running.
            if (Network.time < runningEndTime)
            {
                // Timer has not ran out.
                // Check if uiTimerText is null.
                if (uiTimerText != null)
                {
                    // Timer Text is not null.
                    // Check if Timer text is active.
                    if (!uiTimerText.gameObject.activeSelf)
                    {
                        // Activate text gameObject.
                        uiTimerText.gameObject.SetActive(true);
                    }

                    // Calculate time remaining, then convert it to a string.
                    // Check if time remaining has changed since last frame.
                    int timeElapsed = Mathf.CeilToInt((float)(runningEndTime - Network.time));
                    // Text and tick sounds only run when the whole-second value changes, so each
                    // second ticks once however many frames it spans.
                    if (timeElapsed != prevTimeRemaining)
                    {
                        // Check if the final countdown is not yet active, and the trigger has been tripped.
                        if (finalCountdownActive == false && finalCountdownTrigger > 0 && timeElapsed <= finalCountdownTrigger && currentTimerID == finalCountdownID)
                        {
                            finalCountdownActive = true;
                            uiTimerText.color    = finalCountdownColour;
                        }

                        string timeRemainingStr = GetTimeRemainingAsStr(timeElapsed);

                        // Check if the time has actually changed.
                        if (uiTimerText.text != timeRemainingStr)
                        {
                            uiTimerText.text = timeRemainingStr;

                            // Check if the final countdown is active, if so, the sound we play is of a higher priority
                            if (finalCountdownActive)
                            {
                                AkSoundEngine.PostEvent(finalCountdownSound, gameObject);
                            }
                            else
                            {
                                // Check if sound is enabled for the tick sound, and play it.
                                if (playTickSound && tickSound != 0)
                                {
                                    AkSoundEngine.PostEvent(tickSound, gameObject);
                                }
                            }
                        }

                        // Set timer value state for next frame.
                        prevTimeRemaining = timeElapsed;
                    }
                }

                // Check if element name localize is not null.
                if (uiTimerNameLocalize != null)
                {
                    // Element name localize is not null.
                    // Check if element name localize is not active.
                    if (!uiTimerNameLocalize.gameObject.activeSelf)
                    {
                        // Activate localize gameObject.
                        uiTimerNameLocalize.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                // Timer has run out.
                // Check to make sure that we didn't already disable these elements - so we only run once.
                // Check if we should disable elements on zero.
                if (disableElementsOnTimerEnd && (uiTimerText == null || uiTimerText.gameObject.activeSelf))
                {
                    // Disable elements on zero.
                    // Deactivate gameObject for timer text.
                    if (uiTimerText != null && uiTimerText.gameObject.activeSelf)
                    {
                        uiTimerText.gameObject.SetActive(false);
                    }

                    // Deactivate gameObject for timer name localize.
                    if (uiTimerNameLocalize != null && uiTimerNameLocalize.gameObject.activeSelf)
                    {
                        uiTimerNameLocalize.gameObject.SetActive(false);
                    }

                    // Clearing this stops leftover tick sounds carrying into the next timer until
                    // a call event enables them again.
                    playTickSound = false;
                }
            }
        }

        /// <summary>
        /// Non-positive input always gives 00:00; hours appear only for an hour or more, e.g. 3725
        /// gives 01:02:05 and 125 gives 02:05.
        /// </summary>
        public string GetTimeRemainingAsStr(int totalSeconds)
        {
            if (totalSeconds > 0)
            {
                // Convert seconds into hours, minutes, seconds format.
                int hours;
                int minutes;
                int seconds;
                MathUtils.GetSecondsAsHoursMinsSecs(totalSeconds, out hours, out minutes, out seconds);

                if (hours > 0)
                {
                    // We have hours - time is greater than an hour.
                    // Includes: hours, minutes, seconds.
                    return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
                }

                // Time is less than an hour.
                // Only includes minutes and seconds
                return string.Format("{0:00}:{1:00}", minutes, seconds);
            }

            return "00:00";
        }

        // Start ticking.
        private void StartTimer(TimerType timerEvent, TimerInfo.TimerID timerId, double timeRemaining)
        {
            if (elementType != timerEvent)
                return; // Not this particular type of timer

            // Set end time for timer.
            runningEndTime    = Network.time + timeRemaining;
            currentTimerID    = timerId;

            finalCountdownActive = false;
            // Reset here so a colour left from a previous timer's final countdown does not carry
            // over.
            if (uiTimerText != null)
            {
                uiTimerText.color = defaultColour;
            }

            if (uiTimerNameLocalize != null)
            {
                // The timer name comes from a localisation term built from the enum name, so
                // renaming a TimerID needs a matching term.
                uiTimerNameLocalize.Term = string.Format("Timer/{0}", timerId.ToString());
            }

            // Mark all events with that ID as in use for the duration of this timer.
            if (NetworkServer.active)
            {
                if (timerCallEvents.Count > 0)
                {
                    for (int i = 0; i < timerCallEvents.Count; ++i)
                    {
                        if (timerCallEvents[i].timerID == timerId)
                        {
                            timerCallEvents[i].beingUsed    = true;
                            timerCallEvents[i].hasBeenCalled = false;
                        }
                        else
                        {
                            timerCallEvents[i].beingUsed = false;
                        }
                    }
                }
            }
        }

        // Stop ticking.
        private void StopTimer(TimerType timerType)
        {
            if (elementType != timerType)
                return; // Not this particular type of timer

            // Setting the end to 0 makes Update treat the timer as expired and hide the elements
            // on the next frame.
            runningEndTime = 0.0;

            for (int i = 0; i < timerCallEvents.Count; ++i)
            {
                timerCallEvents[i].beingUsed = false;
            }
        }

        // Call timer call events if they need to happen.
        private void CheckTimerCallEvents()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            if (timerCallEvents.Count > 0)
            {
                for (int i = 0; i < timerCallEvents.Count; ++i)
                {
                    if (timerCallEvents[i].beingUsed == false)
                    {
                        continue;
                    }

                    if (timerCallEvents[i].hasBeenCalled == false)
                    {
                        // Not been called yet, check if we need to trigger the event.
                        if (runningEndTime - Network.time <= timerCallEvents[i].callAtTimeLeft)
                        {
                            // Call event
                            NetworkMessageType msgType = UITimerEventConverter.ConvertToNetworkMessageType(timerCallEvents[i].networkMsgType);
                            MessageNetworkManager.NetworkMsgManagerMessage msg = new MessageNetworkManager.NetworkMsgManagerMessage();
                            msg.messageType = msgType;
                            if (PlayerManager.Instance != null)
                            {
                                // Sent to all clients through the player manager; hasBeenCalled is
                                // still set when there is no manager, so the message is dropped
                                // rather than retried.
                                PlayerManager.Instance.SafeSendToAll(56, msg);
                            }

                            timerCallEvents[i].hasBeenCalled = true;
                            // The last event fired decides whether ordinary ticks play for the
                            // rest of this timer.
                            playTickSound = timerCallEvents[i].playTickSound;
                        }
                    }
                }
            }
        }
    }
}

using SELDELOR.Utils;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Weapons;
using UnityEngine;

namespace ProjectX.Hints
{
    public class HintManager : Singleton<HintManager>
    {
        /// <summary> do we want debugging turned on</summary>
        public bool debug;
        /// <summary> Reference to Scriptable Object containing all data for context sensitive hints.</summary>
        [Tooltip("Reference to Scriptable Object containing all data for context sensitive hints.")]
        [SerializeField]
        ContextSensitiveHintData hintsData;
        /// <summary>Use this to enable / disable hints time check.</summary>
        [Tooltip("Use this to enable / disable hints time check.")]
        [SerializeField]
        bool disableHintsTimeSaveCheck = true;
        /// <summary>Time in seconds a hint remains visible before auto hiding.</summary>
        [Tooltip("Time in seconds a hint remains visible before auto hiding.")]
        [SerializeField]
        float timeHintsActive = 30f;
        /// <summary> If true allows interrupted hints to be re-shown after the interrupting hint is closed </summary>
        [Tooltip("If true allows interrupted hints to be re-shown after the interrupting hint is closed")]
        [SerializeField]
        bool showInterruptedHints = false;

        /// <summary> current weapon the local player has selected </summary>
        WeaponType currentWeapon;
        /// <summary> hint is shown until set to true, on player respawn then set to false</summary>
        bool[] hintDisplayed = new bool[11];
        /// <summary> list of hints that are to be displayed</summary>
        System.Collections.Generic.List<HintType> hintDisplayList = new System.Collections.Generic.List<HintType>(11);
        /// <summary> has the player killed an agent yet,if yes the Low score weapon hint will trigger</summary>
        bool playerHasKilled;
        /// <summary> time until the weapon score is sampled to ensure player has got a kill</summary>
        float lowRFKHintTime;
        // cached reference for player input. (use PlayerInput property)
        XPlayerInput playerInput;
        public XPlayerInput PlayerInput
        {
            set { playerInput = value; }
            get
            {
                if (playerInput == null)
                {
                    XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
                    if (localPlayer != null)
                    {
                        playerInput = Utility.GetComponentForType<XPlayerInput>(localPlayer.gameObject);
                    }
                }
                return playerInput;
            }
        }

        double hideCurrentHintTime;

        static CCommand clear_hintSaveData;

        void Awake()
        {
            if (debug)
                DebugLog.Log(this, "HintManager::Awake - Registering for events.");

            EventHandler.RegisterEvent<float, bool>(Events.GetEventIDString(EventSystem.EventID.ExposureValueChanged), ExposureValueChanged);
            EventHandler.RegisterEvent<NetworkMessageData.MessageData>(Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            EventHandler.RegisterEvent<WeaponType>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerWeaponChanged), OnLocalPlayerWeaponChanged);
            EventHandler.RegisterEvent<System.Collections.Generic.List<WeaponSet>>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerRFKChanged), OnLocalPlayerRFKChanged);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventSystem.EventID.StartVignette), OnPlayerEnteredVignette);
            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventSystem.EventID.StopVignette), OnPlayerLeftVignette);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventSystem.EventID.SettingsHintsDisabled), OnHintsDisabled);
            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventSystem.EventID.UIHintsActive), OnUIHintsActive);// is the UI interface open, so hints can be displayed

            LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;

            InitialiseConCommands();
        }

        protected override void OnDestroy()
        {
            if (debug)
                DebugLog.Log(this, "HintManager::onDestroy - Unregistering for events.");
            base.OnDestroy();

            EventHandler.UnregisterEvent<float, bool>(Events.GetEventIDString(EventSystem.EventID.ExposureValueChanged), ExposureValueChanged);
            EventHandler.UnregisterEvent<NetworkMessageData.MessageData>(Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            EventHandler.UnregisterEvent<WeaponType>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerWeaponChanged), OnLocalPlayerWeaponChanged);
            EventHandler.UnregisterEvent<System.Collections.Generic.List<WeaponSet>>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerRFKChanged), OnLocalPlayerRFKChanged);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventSystem.EventID.StartVignette), OnPlayerEnteredVignette);
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventSystem.EventID.StopVignette), OnPlayerLeftVignette);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventSystem.EventID.SettingsHintsDisabled), OnHintsDisabled);
            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventSystem.EventID.UIHintsActive), OnUIHintsActive);

            LocalizationManager.OnLocalizeEvent -= OnLocalizeEvent;

            UnregisterConCommands();
        }

        void InitialiseConCommands()
        {
            if (Debug.isDebugBuild)
            {
                clear_hintSaveData = new CCommand("clear_hintsavedata", "Clears the save data for hints", "clear_hintsavedata", CCommandFlags.None);
                clear_hintSaveData.CommandExecuted += CCClearHintSaveData;
            }
        }

        void UnregisterConCommands()
        {
            if (clear_hintSaveData != null)
            { clear_hintSaveData.Unregister(); }
        }

        bool CCClearHintSaveData(string[] args)
        {
            UserPrefs.ResetHintsDisplayed();
            for (int hintIndex = 0; hintIndex < 11; ++hintIndex)
            {
                hintDisplayed[hintIndex] = false;
            }
            UConsole.Log(string.Format("hint save data has been cleared!"));
            return true;
        }

        void ResetHintManager()
        {
#if DEBUG
            if (debug)
                DebugLog.Log(this, "HintManager::ResetHintManager");
#endif
            for (int hintIndex = 0; hintIndex < 11; ++hintIndex)
            {
                hintDisplayed[hintIndex] = false;
            }
            hintDisplayList.Clear();
            currentWeapon = WeaponType.None;
            playerHasKilled = false;
            lowRFKHintTime = 0f;
        }

        void OnPlayerEnteredVignette(uint playerID, VignetteInteractable vignetteInteractable)
        {
            XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);
            if (player == null || !player.isLocalPlayer)
            {
                return;
            }

#if DEBUG
            if (debug)
                DebugLog.Log(this, "HintManager::OnPlayerEnteredVignette message recieved for local player");
#endif
        }

        void OnPlayerLeftVignette(uint playerID, VignetteInteractable vignetteInteractable)
        {
            if (PlayerManager.Instance != null)
            {
                XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);

                if (player == null || !player.isLocalPlayer || !CanDisplayHint(HintType.VignetteNotUsed))
                {
                    return;
                }
#if DEBUG
                if (debug)
                    DebugLog.Log(this, "HintManager::OnPlayerLeftVignette message recieved for local player");
#endif
            }
        }

        void OnLocalPlayerWeaponChanged(WeaponType weaponType)
        {
            currentWeapon = weaponType;
            if (!playerHasKilled || !CanDisplayHint(HintType.LowScoringWeapon))//has the player killed this round
            {
                return;
            }
#if DEBUG
            if (debug)
                DebugLog.Log(this, "HintManager::OnLocalPlayerWeaponChanged message recieved for local player");
#endif
            CheckLowWeaponReward();
        }

        void OnLocalPlayerRFKChanged(System.Collections.Generic.List<WeaponSet> updatedRFK)
        {
#if DEBUG
            if (debug)
                DebugLog.Log(this, "HintManager::OnLocalPlayerRFKChanged message recieved for local player");
#endif
            if (playerHasKilled && currentWeapon != WeaponType.None && CanDisplayHint(HintType.LowScoringWeapon))//has the player killed this round
                CheckLowWeaponReward();
        }

        void CheckLowWeaponReward()
        {// check if the weapon has rewarded enough RFK to avoid the low weapon reward hint, timer started when weapon is first equipped
            int rewardForWeapon = RewardManager.Instance.GetRewardForWeapon(PlayerManager.Instance.LocalPlayerID, currentWeapon);
            if (lowRFKHintTime == 0f && rewardForWeapon <= hintsData.LowRFKScore)
                lowRFKHintTime = Time.time + GetHintTimer(HintType.LowScoringWeapon);
            else
                lowRFKHintTime = 0f;
        }

        void ExposureValueChanged(float newExposureValue, bool useLerp)
        {
            if (newExposureValue == 100f)
                TriggerHint(HintType.FullExposure);
        }

        void OnReceivedNetworkMessage(NetworkMessageData.MessageData messageData)
        {
#if DEBUG
            if (debug)
                DebugLog.Log(this, string.Format("HintManager::OnReceivedNetworkMessage message recieved Type: {0}", messageData.messageType.ToString()));
#endif
            switch (messageData.messageType)
            {
                case NetworkMessageType.StartGame:
                    TriggerHint(HintType.FirstEntry);
                    break;
                case NetworkMessageType.QuarryKill:
                    if (MessageNetworkManager.IsLocalPlayerKiller(messageData))
                    {
                        playerHasKilled = true;
                        CheckLowWeaponReward();
                        TriggerHint(HintType.SuccessfulKill);
                    }
                    break;
                case NetworkMessageType.HunterKill:
                    if (MessageNetworkManager.IsLocalPlayerKiller(messageData))
                    {
                        playerHasKilled = true;
                        CheckLowWeaponReward();
                    }
                    break;
                case NetworkMessageType.InnocentKill:
                    if (MessageNetworkManager.IsLocalPlayerKiller(messageData))
                    {
                        TriggerHint(HintType.InnocentKill);
                    }
                    break;
                case NetworkMessageType.AttemptedInnocentKill:
                    TriggerHint(HintType.InnocentKill);
                    break;
                case NetworkMessageType.KilledByHunter:
                    if (MessageNetworkManager.IsLocalPlayerVictim(messageData))
                    {
                        TriggerHint(HintType.KilledByHunter);
                    }
                    break;
                case NetworkMessageType.HonourRejoinWarning:
                    TriggerHint(HintType.HonourRejoinWarning);
                    break;
                case NetworkMessageType.KilledByQuarry:
                    TriggerHint(HintType.StunnedByQuarry);
                    break;
                case NetworkMessageType.ArrestedDuringAttack:
                case NetworkMessageType.ArrestedDuringHumiliation:
                case NetworkMessageType.ArrestedPreAttack:
                    if (MessageNetworkManager.IsLocalPlayerKiller(messageData))
                    {
                        TriggerHint(HintType.Arrested);
                    }
                    break;
            }
        }

        void OnLocalizeEvent()
        {
            if (hintDisplayList.Count > 0)
            {
#if DEBUG
                if (debug)
                    DebugLog.Log(this, string.Format("HintManager::OnLocalizeEvent send show hint event to HUD, hint : {0}", hintDisplayList[hintDisplayList.Count - 1].ToString()));
#endif
                EventHandler.ExecuteEvent<string>(Events.GetEventIDString(EventSystem.EventID.ShowHint), GetHintText(hintDisplayList[hintDisplayList.Count - 1]));
            }
        }

        void TriggerHint(HintType hintType)
        {
            if (CanDisplayHint(hintType))
            {
#if DEBUG
                if (debug)
                    DebugLog.Log(this, string.Format("HintManager::triggerHint send show hint event to HUD, hint : {0}", hintType.ToString()));
#endif
                ShowHint(hintType);
                if (!showInterruptedHints)
                    hintDisplayList.Clear();
                hintDisplayList.Add(hintType);

                if (!disableHintsTimeSaveCheck)
                    UserPrefs.IncHintDisplayed(hintType);

                hintDisplayed[(int)hintType] = true;
            }
        }

        void ShowHint(HintType hintType)
        {//only update state if ui hints are active 
            if (uiHintsState)
            {
                EventHandler.ExecuteEvent<string>(Events.GetEventIDString(EventSystem.EventID.ShowHint), GetHintText(hintType));
                hideCurrentHintTime = Time.time + timeHintsActive;
            }
        }

        bool CanDisplayHint(HintType hintType)
        {
            if (UserPrefs.GetHintsDisabled())
            {
                return false; //do not display hints to player id hints are disabled
            }
            // Check for no hints data for this hint and log error
            if (!HasHintData(hintType))
            {
#if DEBUG
                if (debug)
                    Debug.LogWarningFormat("HintManager::CanDisplayHint No hint data for hint type {0}", hintType.ToString());
#endif
                return false;
            }
            // check if hint already displayed
            if (hintDisplayed[(int)hintType])
            {
                return false;
            }
            if (!disableHintsTimeSaveCheck)
            {
                //Check to see if the hint has already been displayed enough times
                if (UserPrefs.GetTimesHintDisplayed(hintType) >= GetTimesToShowHint(hintType))
                {
                    return false;
                }
            }
            return true;
        }

        bool HasHintData(HintType hintType)
        {
            for (int index = 0; index < hintsData.hintData.Count; ++index)
            {
                if (hintsData.hintData[index].HintType == hintType)
                {// we do have the hint data we need
                    return true;
                }
            }
            return false;
        }

        string GetHintText(HintType hintType)
        {
            for (int index = 0; index < hintsData.hintData.Count; ++index)
            {
                if (hintsData.hintData[index].HintType == hintType)
                {// we do have the hint data we need
                    return hintsData.hintData[index].HintText;
                }
            }
            DebugLog.LogWarning(this, string.Format("missing data for hint type {0}", hintType.ToString()));
            return "missing data for hint type" + hintType.ToString();
        }

        float GetHintTimer(HintType hintType)
        {
            for (int index = 0; index < hintsData.hintData.Count; ++index)
            {
                if (hintsData.hintData[index].HintType == hintType)
                {// we do have the hint data we need
                    return hintsData.hintData[index].TimeForHint;
                }
            }
            return 0f;
        }

        int GetTimesToShowHint(HintType hintType)
        {
            for (int index = 0; index < hintsData.hintData.Count; ++index)
            {
                if (hintsData.hintData[index].HintType == hintType)
                {// we do have the hint data we need
                    return hintsData.hintData[index].TimesToShow;
                }
            }
            return 0;
        }

        void OnHintsDisabled()
        {
            if (hintDisplayList.Count > 0)
            {
#if DEBUG
                if (debug)
                    DebugLog.Log(this, "HintManager::OnHintsDisabled send hide hint event to HUD");
#endif
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventSystem.EventID.HideHint));
                hintDisplayList.Clear();
            }
        }

        void OnUIHintsActive(bool active)
        {
            if (active != uiHintsState)
            {
                uiHintsState = active;
                if (uiHintsState)
                {
                    ShowCurrentHint();
                }
                else
                {
                    ResetHintManager();
                }
            }
        }

        bool uiHintsState;
        void Update()
        {
            UpdateActiveHints();
        }

        void UpdateActiveHints()
        {
            if (hintDisplayList.Count == 0) //no active hints
            {
                return;
            }
            if (!uiHintsState) //we're playing behind the menu so just bail out
            {
                return;
            }
            if ((PlayerInput != null && !PlayerInput.ChatActive && PlayerInput.GetButtonDown(15)) || (hideCurrentHintTime < Time.time))
            {
                HideCurrentHint();
            }
        }

        /// <summary> show the current hint </summary>
        void ShowCurrentHint()
        {
            if (hintDisplayList.Count > 0)
            {
                ShowHint(hintDisplayList[hintDisplayList.Count - 1]);
            }
        }

        /// <summary> hide current hint and if another hint is pending show that.</summary>
        void HideCurrentHint()
        {
            if (hintDisplayList.Count > 0)
            {
                //hide hint
#if DEBUG
                if (debug)
                    DebugLog.Log(this, "HintManager::update send hide hint event to HUD");
#endif
                if (hintDisplayList.Count == 1)
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventSystem.EventID.HideHint));
                }
                hintDisplayList.RemoveAt(hintDisplayList.Count - 1);
                if (hintDisplayList.Count > 0) // to trigger interrupted hints again, the last interrupted hint is shown
                {
#if DEBUG
                    if (debug)
                        DebugLog.Log(this, string.Format("HintManager::update send show hint event to HUD, hint : {0}", hintDisplayList[hintDisplayList.Count - 1].ToString()));
#endif
                    ShowHint(hintDisplayList[hintDisplayList.Count - 1]);
                }
            }
        }
    }
}

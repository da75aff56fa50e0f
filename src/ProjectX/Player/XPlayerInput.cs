/*
 * Reads one Rewired player's input for the local player and turns it into gameplay, chat,
 * scoreboard and away-from-keyboard (AFK) handling. The public Get* wrappers return false or 0
 * until OnStartLocalPlayer fetches the Rewired player, so remote copies of this component never
 * see input. Each frame, Update first handles chat and AFK timing, then gives up if input is
 * disabled, and otherwise toggles the favour and scoreboard views and opens chat. AFK tracking is
 * armed by the StartGame network message, disarmed by GameOver, and cut short by a network
 * shutdown once the kick time is reached. A Command also lets the client ask the server to
 * re-enable its input once the game is running and it has left the lobby.
 */
using UnityEngine;
using UnityEngine.Networking;
using Rewired;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Abilities.Items;
using ProjectX.Console;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using System.Collections;
using System.Collections.Generic;
using SELDELOR.UI.SceneManagement;
using SELDELOR.Utils;
using ProjectX.Networking;

namespace ProjectX.Player
{

    public class XPlayerInput : NetworkBehaviour
    {
        /// <summary>
        /// Both times are in seconds of accumulated no-input time. With the defaults, the warning
        /// appears at 50 s and announces 70 - 50 = 20 s before the kick.
        /// </summary>
        [SerializeField, Tooltip("How long in game without input before warning a player they will be kicked")] float AFKWarningTime = 50.0f;
        [SerializeField, Tooltip("How long in game without input before kicking a player")] float AFKKickTime = 70.0f;
        //---------------------------------------------

        Rewired.Player rwPlayer;
        /// <summary>
        /// This field is never assigned in this class, so it keeps its default of 0, and
        /// OnStartLocalPlayer fetches Rewired player 0.
        /// </summary>
        int rwPlayerId;
        /// <summary>
        /// Set false in OnStartClient and true only in OnStartLocalPlayer, so InputIsDisabled
        /// passes only for the local player.
        /// </summary>
        bool inputEnabled;

        /// <summary>
        /// Set by the OnAllowGameplayInput event. It controls cursor locking and pausing on focus
        /// loss, but not InputIsDisabled.
        /// </summary>
        bool _inputAllowed = true;
        /// <summary>
        /// False while a HUD-driven scoreboard display is running. Clearing it forces an open
        /// scoreboard panel to close.
        /// </summary>
        bool canShowScoreboard = true;
        bool chatActive;
        /// <summary>
        /// Records that this script opened the score panel, so that one close follows each open.
        /// </summary>
        bool scoreboardShowing;

        /// <summary>
        /// Compared with Input.mousePosition each frame to detect mouse movement for the AFK timer.
        /// </summary>
        Vector3 lastMousePos;
        
        /// <summary>
        /// The axis values from the previous HasAnyJoystickMoved call. Any difference from them
        /// counts as input.
        /// </summary>
        float joyLastMoveHorizontal;
        float joyLastMoveVertical;
        float joyLastLookHorizontal;
        float joyLastLookVertical;

        /// <summary>
        /// Seconds without input, which grow only while doAFKCheck is true and the AFK block in
        /// Update runs.
        /// </summary>
        float noInputTime;
        bool doAFKCheck;
        //---------------------------------------------

        public bool ChatActive { get { return chatActive; } }
        public bool InputAllowed { get { return _inputAllowed; } }
        //---------------------------------------------


        XCharacterMovement charMovement;
        public XCharacterMovement CharMovement
        {
            get
            {
                // Retried on every access while no XCharacterMovement is found. InputIsDisabled
                // treats a missing one as disabled input.
                if(charMovement == null)
                {
                    charMovement = Utility.GetComponentForType<XCharacterMovement>(gameObject);
                }

                return charMovement;
            }
        }

        //---------------------------------------------

        public bool debug = false;
        //---------------------------------------------
      
        void Awake()
        {
            // These are registered per game object in Awake, so every copy, local or remote,
            // tracks the gameplay-allowed and chat flags.
            EventHandler.RegisterEvent<bool>(gameObject, "OnAllowGameplayInput", AllowGameplayInput);
            EventHandler.RegisterEvent<bool>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatActive), OnChatActive);
        }

        //---------------------------------------------

        void OnDestroy()
        {
            // Only the local player has a Rewired player, so only it cancels a pending AFK warning
            // when destroyed.
            if (rwPlayer != null)
            {
                EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.CancelAFKWarning));
            }

            EventHandler.UnregisterEvent<bool>(gameObject, "OnAllowGameplayInput", AllowGameplayInput);
            EventHandler.UnregisterEvent<bool>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatActive), OnChatActive);
            // These three global events are registered only in OnStartLocalPlayer, but they are
            // unregistered on every instance.
            EventHandler.UnregisterEvent<float>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ShowHudScoreBoard), HudScoreboardShow);
            EventHandler.UnregisterEvent<NetworkMessageData.MessageData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.EndGameHideScores), OnEndGameHideScores);
        }

        //---------------------------------------------

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Every client copy starts with input disabled. The local player's copy depends on
            // OnStartLocalPlayer running after this to turn it back on.
            EnableInput(false);
        }

        //---------------------------------------------

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            rwPlayer = ReInput.players.GetPlayer(rwPlayerId);

            // Unlike the Awake registrations, these listen globally rather than on this game
            // object.
            EventHandler.RegisterEvent<float>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ShowHudScoreBoard), HudScoreboardShow);
            EventHandler.RegisterEvent<NetworkMessageData.MessageData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReceivedNetworkMessage), OnReceivedNetworkMessage);
            EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.EndGameHideScores), OnEndGameHideScores);
            
            EnableInput(true);
            
            // Resets the AFK state. The check stays off until a StartGame network message arms it.
            noInputTime = 0;
            lastMousePos = Vector3.zero;
            ClearLastJoystickPos();
            doAFKCheck = false;
        }

        //---------------------------------------------

        void EnableInput(bool bEnable)
        {
            inputEnabled = bEnable;
        }

        //---------------------------------------------
        void AllowGameplayInput(bool allow)
        {
            _inputAllowed = allow;

            // The cursor lock changes only while the window is focused, but visibility is always
            // updated. When unfocused, the focus-loss path is run by hand so that allowing input
            // while in the background still pauses.
            if (Application.isFocused)
            {
                Cursor.lockState = (allow ? CursorLockMode.Locked : CursorLockMode.None);
            }
            Cursor.visible = !allow;
            if(!Application.isFocused)
            {
                OnApplicationFocus(false);
            }

            if (debug) { DebugLog.Log(this, string.Format("AllowGameplayInput - Allow: {0}, Cursor Visible: {1}, isFocused {2}", allow, Cursor.visible, Application.isFocused)); }
        }
        //---------------------------------------------
        void OnApplicationFocus(bool hasFocus)
        {
            if (debug) { DebugLog.Log(this, string.Format("OnApplicationFocus - hasFocus: {0}, rwPlayer {1}, inputAllowed {2}", hasFocus, rwPlayer, _inputAllowed)); }

            if (!hasFocus)
            {
                // Remote copies ignore focus loss. The local player pauses only if gameplay input
                // is currently allowed, so an open menu is not replaced by the pause scene.
                if (rwPlayer != null)
                {
                    if (_inputAllowed)
                    {
                        Singleton<UISceneManager>.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.Pause);

                        if (debug) { Debug.Log("Game window lost focus"); }
                    }

                }
            }

        }
        //---------------------------------------------

        public bool GetButtonDown(int actionID)
        {
            // Like every wrapper below, this reports no input (false, or 0 for axes) until the
            // Rewired player exists.
            if(rwPlayer != null)
            {
                return rwPlayer.GetButtonDown(actionID);
            }

            return false;
        }

        //---------------------------------------------

        public bool GetButtonDown(string actionStr)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButtonDown(actionStr);
            }

            return false;
        }

        //---------------------------------------------

        public bool GetButtonUp(int actionID)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButtonUp(actionID);
            }

            return false;
        }

        //---------------------------------------------

        public bool GetButtonUp(string actionStr)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButtonUp(actionStr);
            }

            return false;
        }

//---------------------------------------------

public bool GetButton(int actionID)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButton(actionID);
            }

            return false;
        }

        //---------------------------------------------

        public bool GetButton(string actionStr)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButton(actionStr);
            }

            return false;
        }

        //---------------------------------------------

        public bool GetDoublePress(int actionID)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButtonDoublePressDown(actionID);
            }

            return false;
        }

        //---------------------------------------------

        public bool GetDoublePress(string actionStr)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetButtonDoublePressDown(actionStr);
            }

            return false;
        }
        //---------------------------------------------

        public float GetAxis(int actionID)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetAxis(actionID);
            }

            return 0;
        }

        //---------------------------------------------

        public float GetAxis(string actionStr)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetAxis(actionStr);
            }

            return 0;
        }

        //---------------------------------------------

        public float GetAxisRaw(int actionID)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetAxisRaw(actionID);
            }

            return 0;
        }

        //---------------------------------------------

        public float GetAxisRaw(string actionStr)
        {
            if (rwPlayer != null)
            {
                return rwPlayer.GetAxisRaw(actionStr);
            }

            return 0;
        }

        //---------------------------------------------

        void Update()
        {
            // Sampled before the chat and AFK block, so AFK timing still runs while the console is
            // open or the character is frozen.
            bool inputDisabled = InputIsDisabled();

            // Arcade mode skips chat handling and AFK tracking entirely.
            if (!UNetManager.Instance.IsArcadeMode)
            {
                // While chat is active, only Chat (close chat) and Menu (cancel chat) are handled.
                // The early return also skips AFK timing, so noInputTime does not grow while
                // chatting.
                if (chatActive)
                {
                    if (GetButtonDown((int)RewiredConsts.Action.Chat))
                    {
                        if (debug) { DebugLog.Log(this, "Chat Pressed"); }

                        EventHandler.ExecuteEvent<bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatEnable), false);
                    }

                    if (GetButtonDown((int)RewiredConsts.Action.Menu))
                    {
                        if (debug) { DebugLog.Log(this, "Menu Pressed - Cancelling Chat ..."); }

                        EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatCancel));
                    }
                    return;
                }

                
                if(CharMovement != null)
                {
                    // A frozen character fails InputIsDisabled, so this is the only place where it
                    // can open chat.
                    if(CharMovement.IsFrozen && GetButtonDown((int)RewiredConsts.Action.Chat))
                    {
                        if (debug) { DebugLog.Log(this, "Chat Pressed"); }

                        EventHandler.ExecuteEvent<bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatEnable), true);
                    }
                }
                


                //---------------------------
                // Gotta do it this way as there is no functionality yet to figure out what the actual axis value is when a button is pressed
                // This is overly complicated because we also have to check each have a joystick or a mouse has moved recently (within last frame].  Yuck.

                if (rwPlayer != null && !UnityEngine.Debug.isDebugBuild && !Singleton<GameConfig>.Instance.disableAFKKick)
                {
                    // An unfocused window counts as no input. Because of short-circuiting,
                    // HasAnyJoystickMoved runs only when no key was pressed and the mouse stayed
                    // still, so the stored axis values are not refreshed on those other frames.
                    if ((Application.isFocused && (Input.anyKeyDown || Input.mousePosition != lastMousePos || HasAnyJoystickMoved())))
                    {
                        // The cancel event is sent only if the warning threshold had been reached.
                        if (noInputTime >= AFKWarningTime)
                        {
                            EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.CancelAFKWarning));
                        }
                        noInputTime = 0;
                    }
                    else if (doAFKCheck)
                    {
                        // Comparing the old and new times makes each event fire only on the frame
                        // its threshold is crossed. With 49.99 to 50.01 the warning fires once,
                        // and with 69.99 to 70.01 the kick fires. The kick is tested first, so a
                        // single frame that crosses both thresholds only kicks.
                        float prevInputTime = noInputTime;

                        noInputTime += Time.deltaTime;

                        // Check to see if we've hit the AFK KICK time.
                        if (prevInputTime < AFKKickTime && noInputTime >= AFKKickTime)
                        {
                            // Only a pure client shuts down here. On a host the timer keeps
                            // growing, and OnEndGameHideScores is the other place a shutdown can
                            // come from.
                            if (!NetworkServer.active && UNetManager.Instance != null)
                            {
                                UNetManager.Instance.ShutDownNetwork(true, false);
                            }
                        }
                        // Otherwise check to see if we've hit the AFK WARNING time.
                        else if (prevInputTime < AFKWarningTime && noInputTime >= AFKWarningTime)
                        {
                            EventHandler.ExecuteEvent<float>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ShowAFKWarning), (AFKKickTime - AFKWarningTime));
                        }
                    }

                    // Stored every frame that the block runs, so the next frame compares against
                    // this frame's position.
                    lastMousePos = Input.mousePosition;
                }
            }

            if (inputDisabled)
            {
                return;
            }
            //---------------------------

            if (GetButtonDown((int)RewiredConsts.Action.Show_Favour))
            {
                if (debug) { DebugLog.Log(this, "Show Favour Pressed"); }
                EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RFKOpen));
            }
            else if (GetButtonUp((int)RewiredConsts.Action.Show_Favour))
            {
                if (debug) { DebugLog.Log(this, "Show Favour Released"); }
                EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RFKClose));
            }

            //---------------------------

            if ((canShowScoreboard && !scoreboardShowing && GetButtonDown((int)RewiredConsts.Action.Show_Scoreboard)))
            {
                if (debug) { DebugLog.Log(this, "Show Scoreboard Pressed"); }
                scoreboardShowing = true;
                Singleton<UISceneManager>.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.ScorePanelOpen);
            }
            else if (scoreboardShowing)
            {
                if (!canShowScoreboard || GetButtonUp((int)RewiredConsts.Action.Show_Scoreboard))
                {
                    if (debug) { DebugLog.Log(this, "Show Scoreboard Released"); }
                    scoreboardShowing = false;
                    Singleton<UISceneManager>.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.ScorePanelClose);
                }
            }

            //---------------------------
            if (!UNetManager.Instance.IsArcadeMode && GetButtonDown((int)RewiredConsts.Action.Chat))
            {
                if (debug) { DebugLog.Log(this, "Chat Pressed"); }

                EventHandler.ExecuteEvent<bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatEnable), true);
            }
            //---------------------------
        }

        //---------------------------------------------

        bool InputIsDisabled()
        {
            // If any one check holds, input is treated as disabled. A missing XCharacterMovement
            // also disables it.
            if (Singleton<ConsoleManager>.Instance.ConsoleEnabled)
            {
                return true;
            }

            if (CharMovement == null || CharMovement.IsFrozen)
            {
                return true;
            }

            if(!inputEnabled)
            {
                return true;
            }

            return false;
        }
        //---------------------------------------------

        public void RequestPlayerGamePlayInput()
        {
            // Called on the client. The Command below runs on the server for this player's
            // connection.
            CmdRequestPlayerGamePlayInput();
        }

        //---------------------------------------------

        [Command]
        void CmdRequestPlayerGamePlayInput()
        {
            // The request is silently dropped unless a game is running. The lobby check applies
            // only when a LobbyNetworkManager exists.
            if (!GameManager.Instance.IsGameRunning())
            {
                return;
            }

            // Make sure this players id is valid and he has left the lobby
            if (LobbyNetworkManager.Instance != null)
            {
                LobbyPlayerData playerData = LobbyNetworkManager.Instance.GetPlayerData(connectionToClient.connectionId);
                if (playerData == null || playerData.InLobbyScene)
                {
                    return;
                }
            }

            PlayerManager.SendEnableLocalPlayerInput(connectionToClient.connectionId);
        }

        //---------------------------------------------

        public void GetMovementInput(out float forward, out float sides)
        {
            // Digital movement gives right priority over left and forward over back, so holding
            // both left and right yields sides = 1.
            sides = 0.0f;
            if (GetButton((int)RewiredConsts.Action.MoveRight))
            {
                sides = 1;
            }
            else if (GetButton((int)RewiredConsts.Action.MoveLeft))
            {
                sides = -1;
            }

            forward = 0.0f;
            if (GetButton((int)RewiredConsts.Action.MoveForward))
            {
                forward = 1;
            }
            else if (GetButton((int)RewiredConsts.Action.MoveBack))
            {
                forward = -1;
            }
        }

        //---------------------------------------------

        private bool HasAnyJoystickMoved()
        {
            float x;
            float y;

            // The movement axes are read through the analog path, so any change in stick values
            // counts as activity.
            GetMovementAxisInput(out x, out y);

            float lookX = GetAxis((int)RewiredConsts.Action.LookHorizontal);
            float lookY = GetAxis((int)RewiredConsts.Action.LookVertical);

            bool result = false;
            // The floats are compared exactly, so any tiny change counts. After
            // ClearLastJoystickPos, the first call compares against zeros.
            if (joyLastMoveHorizontal != x || joyLastMoveVertical != y || joyLastLookHorizontal != lookX || joyLastLookVertical != lookY)
            {
                result = true;
            }

            joyLastMoveHorizontal = x;
            joyLastMoveVertical = y;
            joyLastLookHorizontal = lookX;
            joyLastLookVertical = lookY;

            return result;
        }

        //---------------------------------------------

        private void ClearLastJoystickPos()
        {
            joyLastMoveHorizontal = 0;
            joyLastMoveVertical = 0;
            joyLastLookHorizontal = 0;
            joyLastLookVertical = 0;
        }

        //---------------------------------------------

        public void GetMovementAxisInput(out float forward, out float sides, bool doScale = false)
        {
            // Each direction's axis is read as a positive magnitude. Right wins over left whenever
            // it is above 0, so right 0.3 with left 0.8 gives sides = 0.3.
            float moveRight = GetAxis((int)RewiredConsts.Action.MoveRight);
            float moveLeft = GetAxis((int)RewiredConsts.Action.MoveLeft);

            float moveForward = GetAxis((int)RewiredConsts.Action.MoveForward);
            float moveBackward = GetAxis((int)RewiredConsts.Action.MoveBack);

            if (debug)
            {
                if (moveRight > 0f || moveLeft > 0f || moveForward > 0f || moveBackward > 0f)
                {
                    DebugLog.Log(this, string.Format("R: {0}, L: {1}, F: {2}, B: {3}", moveRight, moveLeft, moveForward, moveBackward));
                }
            }

            sides = 0.0f;
            if (moveRight > 0f)
            {
                sides = moveRight;
            }
            else if (moveLeft > 0f)
            {
                sides = -moveLeft;
            }

            forward = 0.0f;
            if (moveForward > 0f)
            {
                forward = moveForward;
            }
            else if (moveBackward > 0f)
            {
                forward = -moveBackward;
            }

        }

        //---------------------------------------------

        void OnChatActive(bool bActive)
        {
            if(debug) { DebugLog.Log(this, string.Format("OnChatActive: {0}", bActive)); }

            chatActive = bActive;
        }
        //---------------------------------------------

        void HudScoreboardShow(float duration)
        {
            // Each call starts its own coroutine, and the first one to finish re-enables the
            // scoreboard. A 5 s call at t=0 followed by a 10 s call at t=3 re-enables it at t=5.
            canShowScoreboard = false;
            StartCoroutine(AllowScoreboardAgainAfterDelay(duration));
        }

        //---------------------------------------------

        private void OnReceivedNetworkMessage(NetworkMessageData.MessageData messageData)
        {
            if (debug){ DebugLog.Log(this, "XPlayerInput::OnReceivedNetworkMessage message received Type: " + messageData.messageType.ToString()); }

            switch (messageData.messageType)
            {
                // Returning in arcade or LAN mode leaves doAFKCheck as it was, which is false
                // since OnStartLocalPlayer.
                case NetworkMessageType.StartGame:
                    // Don't start AFK check if this is arcade machine, or we're testing off-line / LAN.
                    if (UNetManager.Instance)
                    {
                        if (UNetManager.Instance.IsArcadeMode || UNetManager.Instance.IsLan)
                        {
                            return;
                        }
                    }

                    noInputTime = 0;
                    lastMousePos = Vector3.zero;
                    ClearLastJoystickPos();
                    doAFKCheck = true;
                    break;

                case NetworkMessageType.GameOver:
                    // Cancel any AFK kick warnings
                    if (noInputTime > AFKWarningTime && noInputTime < AFKKickTime)
                    {
                        EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.CancelAFKWarning));
                    }

                    doAFKCheck = false;
                    break;
            };
        }

        //---------------------------------------------

        void OnEndGameHideScores()
        {
            // Runs on both host and client, because unlike the kick in Update it has no server
            // check.
            if(noInputTime >= AFKKickTime)
            {
                if(UNetManager.Instance != null)
                {
                    UNetManager.Instance.ShutDownNetwork(true, false);
                }
            }
        }
        //---------------------------------------------

        IEnumerator AllowScoreboardAgainAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            canShowScoreboard = true;
        }
    }
}

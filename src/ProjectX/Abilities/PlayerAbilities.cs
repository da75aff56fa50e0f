/*
 * Extends the character ability manager for networked players. Only the local player reads input.
 * Each ability it starts or stops locally is mirrored through a Command when this instance is not
 * the server, or through a ClientRpc when it is. Abilities register extra input names through
 * gameObject events, and UpdateInput polls these before each base ability update. Loadouts travel
 * from server to client and back: a game start or a late join triggers RpcSetLoadout, the owning
 * client applies its saved pair, and it sends the pair to the server through CmdSetLoadout.
 */
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Abilities.Items;
using UnityEngine;
using ProjectX.Characters;
using System.Collections.Generic;
using Opsive.ThirdPersonController.Abilities.Stats;
using UnityEngine.Networking;
using ProjectX.Player;
using Opsive.ThirdPersonController.Input;
using SELDELOR.Utils;
using ProjectX.EventSystem;

/// <summary>
/// No Network Settings here! Hints
/// 1. Need to disable(depending on the mechanic) so it doesn't run logic on the client AND Server!
/// </summary>
namespace ProjectX.Abilities
{
    public class PlayerAbilities : CharacterAbilities
    {
        private XPlayerInput m_PlayerInput;
        private NetworkMovement netMovement;

        /// <summary>
        /// Index i in this list and in the two event lists together describe one registration;
        /// every add and remove touches all three lists at the same index.
        /// </summary>
        private List<string> m_AbilityInputName;    // The list of ability input names.
        private List<string> m_AbilityDownInputEvent;  // The list of ability button down event names.
        private List<string> m_AbilityUpInputEvent;    // The list of ability button up event names.
        /// <summary>
        /// Changed through the OnAllowGameplayInput event. While it is false, neither UpdateInput
        /// nor the start/stop polling reads any buttons.
        /// </summary>
        private bool m_AllowGameplayInput = true;   // Determines whether the character has control during game play.

        protected override void Awake()
        {
            base.Awake();

            m_PlayerInput = GetComponent<XPlayerInput>();

            // The AbilityKeyPress should be registered for the abilities to be able to respond to ability specific input.
            EventHandler.RegisterEvent<string, string, string>(gameObject, "OnAbilityRegisterInput", RegisterAbilityInput);
            EventHandler.RegisterEvent<string, string, string>(gameObject, "OnAbilityUnregisterInput", UnregisterAbilityInput);
            EventHandler.RegisterEvent<bool>(gameObject, "OnAllowGameplayInput", AllowGameplayInput);

            // These two handlers are registered without a gameObject, so every PlayerAbilities
            // instance hears every game start and every late join. OnJoinGameInProgress filters by
            // netId.
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), OnJoinGameInProgress);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        protected override void OnDestroy()
        {
            // The unregistrations below must match Awake's registrations one for one, in the same
            // event names and type arguments, so no handler outlives this object.
            base.OnDestroy();

            // The ability needs to be unregistered for the respond events as they are being destroyed.
            EventHandler.UnregisterEvent<string, string, string>(gameObject, "OnAbilityRegisterInput", RegisterAbilityInput);
            EventHandler.UnregisterEvent<string, string, string>(gameObject, "OnAbilityUnregisterInput", UnregisterAbilityInput);
            EventHandler.UnregisterEvent<bool>(gameObject, "OnAllowGameplayInput", AllowGameplayInput);

            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), OnJoinGameInProgress);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        /// <summary>
        /// Only the local player's instance takes control; the other copies of the same player
        /// return false.
        /// </summary>
        public override bool HasControl()
        {
            return isLocalPlayer;
        }

        public override bool HasGUIControl()
        {
            return isLocalPlayer;
        }

        /// <summary>
        /// [Server] keeps the body from running on clients. The server then asks every client copy
        /// of this player to apply its loadout.
        /// </summary>
        [Server]
        void OnGameStart()
        {
            if (debug)
                Debug.LogFormat(gameObject, "PlayerAbilities::OnGameStart - {0}", name);

            RpcSetLoadout();
        }

        [Server]
        void OnJoinGameInProgress( uint playerID )
        {
            // Every instance receives the late-join event, but only the one whose netId matches
            // acts. For example, playerID 5 reaches all players, and only the object with netId 5
            // sends the RPC.
            if(netId.Value == playerID)
            {
                if (debug)
                    Debug.LogFormat(gameObject, "PlayerAbilities::OnJoinGameInProgress - playerID = {0}", playerID);

                RpcSetLoadout();
            }
        }

        /// <summary>
        /// Runs on the server with the pair chosen by the owning client, so the server applies the
        /// same loadout the client has already applied locally.
        /// </summary>
        [Command]
        protected void CmdSetLoadout( LoadoutAbilityType ability1, LoadoutAbilityType ability2 )
        {
            if (debug)
                Debug.LogFormat(gameObject, "PlayerAbilities::CmdSetLoadout - {0} chose {1} and {2}", name, ability1.ToString(), ability2.ToString());

            SetLoadout(ability1, ability2);
        }

        [ClientRpc]
        void RpcSetLoadout()
        {
            // The RPC reaches every client's copy of this player, but only the owner reads its
            // saved choices, applies them and forwards them.
            if (isLocalPlayer)
            {
                // UserPrefs returns the stored choices as numbers, and they are cast straight to
                // LoadoutAbilityType.
                LoadoutAbilityType ability1 = (LoadoutAbilityType)UserPrefs.GetLastUsedAbility1();
                LoadoutAbilityType ability2 = (LoadoutAbilityType)UserPrefs.GetLastUsedAbility2();
                SetLoadout(ability1, ability2);
                CmdSetLoadout(ability1, ability2);
            }
        }

        /// <summary>
        /// Update the ability input, then all of the abilities.
        /// </summary>
        protected override void UpdateAbilities(bool updateAll)
        {
            // Input events are raised before the abilities update, so an ability that reacts to a
            // button sees it in the same update.
            UpdateInput();
            base.UpdateAbilities(updateAll);
        }

        /// <summary>
        /// Should any ability button events be sent?
        /// </summary>
        private void UpdateInput()
        {
            // Nothing is polled when no input is registered, when there is no XPlayerInput, when
            // gameplay input is disallowed, or while chat is active.
            if (m_AbilityInputName != null && m_PlayerInput != null && m_AllowGameplayInput && !m_PlayerInput.ChatActive)
            {
                for (int i = 0; i < m_AbilityInputName.Count; ++i)
                {
                    if (m_PlayerInput.GetButtonDown(m_AbilityInputName[i]))
                    {
                        // An empty or null down-event name sends nothing on press.
                        if (!string.IsNullOrEmpty(m_AbilityDownInputEvent[i]))
                        {
                            CmdExecuteAbilityEvent(m_AbilityDownInputEvent[i]);
                            // The event name is sent to the server with CmdExecuteAbilityEvent. An
                            // instance that is not a client also raises the event locally at once.
                            if (!isClient)
                            {
                                EventHandler.ExecuteEvent(gameObject, m_AbilityDownInputEvent[i]);
                            }
                        }
                    }
                    else if (m_PlayerInput.GetButtonUp(m_AbilityInputName[i]))
                    {
                        CmdExecuteAbilityEvent(m_AbilityUpInputEvent[i]);
                        if (!isClient)
                        {
                            EventHandler.ExecuteEvent(gameObject, m_AbilityUpInputEvent[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the ability has a button interaction.
        /// </summary>
        protected override void UpdateStartStop()
        {
            // The base start/stop handling runs first. This pass then handles the button-driven
            // start and stop types from local input.
            base.UpdateStartStop();

            if (m_Abilities != null && m_PlayerInput != null && m_AllowGameplayInput && !m_PlayerInput.ChatActive)
            {
                for (int i = 0; i < m_Abilities.Length; ++i)
                {
                    if (m_Abilities[i] == null || !m_Abilities[i].enabled) { continue; }

                    // One press either starts an inactive ButtonDown ability or stops a
                    // ButtonToggle ability. The continue below then skips the release and
                    // double-press checks for that ability in the same frame.
                    if (m_Abilities[i].StartType == Ability.AbilityStartType.ButtonDown || m_Abilities[i].StopType == Ability.AbilityStopType.ButtonToggle)
                    {
                        if (m_PlayerInput.GetButtonDown(m_Abilities[i].InputName))
                        {
                            // An active ability whose StopType is ButtonToggle falls through to
                            // the else branch, so the same press stops it.
                            if (!m_Abilities[i].IsActive && m_Abilities[i].StartType == Ability.AbilityStartType.ButtonDown)
                            {
                                if (debug || debugWait)
                                {
                                    Log(string.Format("UpdateStartStop - ButDown - TryStart - Ability Index: {0}, Pos: {1}", i, transform.position.ToString()));
                                }

                                if (TryStartAbility(m_Abilities[i]))
                                {
                                    // A successful local start is sent on by index: a non-server
                                    // instance uses a Command, and the server uses a ClientRpc.
                                    // Abilities that wait for a position also send the current
                                    // transform position.
                                    if (m_Abilities[i].UseWaitForPos())
                                    {
                                        if (!isServer)
                                        {
                                            CmdTryStartAbilityWaitForPos(i, transform.position);
                                        }
                                        else
                                        {
                                            RpcTryStartAbilityWaitForPos(i, transform.position);
                                        }
                                    }
                                    else
                                    {
                                        if (!isServer)
                                        {
                                            CmdTryStartAbility(i, false);
                                        }
                                        else
                                        {
                                            RpcTryStartAbility(i);
                                        }
                                    }

                                }
                            }
                            else if (m_Abilities[i].StopType == Ability.AbilityStopType.ButtonToggle)
                            {
                                if (debug || debugWait)
                                {
                                    Log(string.Format("UpdateStartStop - ButToggle - TryStop - Ability Index: {0}, Pos: {1}", i, transform.position.ToString()));
                                }

                                // The stop is mirrored in the same way as a start, and only when
                                // the local stop succeeded.
                                if (TryStopAbility(m_Abilities[i]))
                                {
                                    if (!isServer)
                                    {
                                        CmdTryStopAbility(i);
                                    }
                                    else
                                    {
                                        RpcTryStopAbility(i);
                                    }

                                }
                            }

                            continue;
                        }
                    }

                    // ButtonUp stops are reached only when the press branch above did not continue
                    // in this frame.
                    if (m_Abilities[i].StopType == Ability.AbilityStopType.ButtonUp && m_PlayerInput.GetButtonUp(m_Abilities[i].InputName))
                    {
                        if (debug || debugWait)
                        {
                            Log(string.Format("UpdateStartStop - ButUp - TryStop - Ability Index: {0}, Pos: {1}", i, transform.position.ToString()));
                        }

                        if (TryStopAbility(m_Abilities[i]))
                        {
                            if (!isServer)
                            {
                                CmdTryStopAbility(i);
                            }
                            else
                            {
                                RpcTryStopAbility(i);
                            }

                        }
                    }
                    else if (m_Abilities[i].StartType == Ability.AbilityStartType.DoublePress && m_PlayerInput.GetDoublePress(m_Abilities[i].InputName) && !m_Abilities[i].IsActive)
                    {
                        if (debug || debugWait)
                        {
                            Log(string.Format("UpdateStartStop - DoublePress - TryStart - Ability Index: {0}, Pos: {1}", i, transform.position.ToString()));
                        }

                        // The double press is tried locally only; this branch sends no Command or
                        // ClientRpc.
                        TryStartAbility(m_Abilities[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Abilities registering with the keypress event results in being able to get the input by calling the character's GetAbilityInput method.
        /// </summary>
        /// <param name="inputName">The name of the input event.</param>
        /// <param name="buttonDownEventName">An optional event sent when the key is down.</param>
        /// <param name="buttonUpEventName">An optional event sent when the key is released.</param>
        private void RegisterAbilityInput(string inputName, string buttonDownEventName, string buttonUpEventName)
        {
            // The lists are created on the first registration, so they stay null for characters
            // whose abilities register no input.
            if (m_AbilityInputName == null)
            {
                m_AbilityInputName = new List<string>();
                m_AbilityDownInputEvent = new List<string>();
                m_AbilityUpInputEvent = new List<string>();
            }

            // Duplicates are allowed: the same triple registered twice is polled twice.
            m_AbilityInputName.Add(inputName);
            m_AbilityDownInputEvent.Add(buttonDownEventName);
            m_AbilityUpInputEvent.Add(buttonUpEventName);
        }

        /// <summary>
        /// Abilites are being unregistered.
        /// </summary>
        /// <param name="inputName">The name of the key input.</param>
        /// <param name="buttonDownEventName">An optional event sent when the key is down.</param>
        /// <param name="buttonUpEventName">An optional event sent when the key is released.</param>
        private void UnregisterAbilityInput(string inputName, string buttonDownEventName, string buttonUpEventName)
        {
            // Walks backwards and removes only the last entry whose three strings all match. If a
            // triple was registered twice, one copy remains after one call.
            for (int i = m_AbilityInputName.Count - 1; i > -1; --i)
            {
                if (string.Equals(inputName, m_AbilityInputName[i]) && string.Equals(buttonDownEventName, m_AbilityDownInputEvent[i]) && string.Equals(buttonUpEventName, m_AbilityUpInputEvent[i]))
                {
                    m_AbilityInputName.RemoveAt(i);
                    m_AbilityDownInputEvent.RemoveAt(i);
                    m_AbilityUpInputEvent.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Allows the character to accept gameplay input.
        /// </summary>
        /// <param name="allow">Determines if gameplay input should update 'm_AllowGameplayInput'</param>
        private void AllowGameplayInput(bool allow)
        {
            m_AllowGameplayInput = allow;
        }

        protected override void Freeze()
        {
            if (debug || debugWait)
            {
                Log(string.Format("Freeze"));
            }

            // Freezing is handed to PlayerManager for this player; without an XPlayer component
            // the call does nothing.
            XPlayer player = Utility.GetComponentForType<XPlayer>(gameObject);
            if (player != null)
            {
                PlayerManager.Instance.FreezePlayer(player);
            }
        }

        protected override void UnFreeze()
        {
            if (debug || debugWait)
            {
                Log(string.Format("UnFreeze"));
            }

            XPlayer player = Utility.GetComponentForType<XPlayer>(gameObject);
            if (player != null)
            {
                PlayerManager.Instance.UnFreezePlayer(player);
            }
        }

        protected override void MoveToPosition(Vector3 targetPos)
        {
            // Eases toward the target rather than snapping to it. At 60 fps the factor is 5 ×
            // 0.0167 ≈ 0.083, which closes about 8% of the remaining gap each frame. Vector3.Lerp
            // clamps the factor, so a frame of 0.2 s or longer lands exactly on the target.
            transform.position = Vector3.Lerp(transform.position, targetPos, 5 * Time.deltaTime);

            if (debug || debugWait)
            {
                Log(string.Format("MoveToPosition - Target Pos: {0}, Pos: {1}", targetPos.ToString(), transform.position.ToString()));
            }
        }
    }
}

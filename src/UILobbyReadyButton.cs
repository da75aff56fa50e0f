/*
 * Mirrors the local player's lobby ready state on a button and controls whether it can be clicked.
 * Awake caches the child Localize components, the Animator and the Button, then subscribes to
 * ready-state, waiting-player-count and timer events; OnDestroy unsubscribes the same three. A
 * ready change for the local player sets the animator bool and swaps the label terms, while timer
 * and waiting-count events toggle interactability. Start applies the lobby manager's current
 * waiting count once, so the button begins interactable when that manager exists.
 */
using I2.Loc;

using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.Player;
using ProjectX.UI;

using UnityEngine;
using UnityEngine.UI;

using Events = ProjectX.EventSystem.Events;
using EventSystem = ProjectX.EventSystem;

public class UILobbyReadyButton : MonoBehaviour
{
    // I2 Localisation
    private const string locReadyTerm = "UIButton/ReadyButton";
    private const string locUnreadyTerm = "UIButton/UnreadyButton";
    private Localize[] localisationComponents;

    /// <summary>
    /// Hashed once and shared by every instance, so SetBool does not hash the parameter name on
    /// each call.
    /// </summary>
    private static int animatorReadyBool = Animator.StringToHash("Ready");
    private Animator animator;
    private Button button;

    private void Awake()
    {
        this.localisationComponents = this.GetComponentsInChildren<Localize>();
        this.animator = this.GetComponent<Animator>();
        this.button = this.GetComponent<Button>();

        // Registering in Awake rather than Start lets events raised before Start still reach this
        // button.
        EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventSystem.EventID.ReadyStateChanged), this.OnReadyStateChanged);
        EventHandler.RegisterEvent<int>(Events.GetEventIDString(EventSystem.EventID.LobbyWaitingPlayersNumberChange), this.WaitingPlayersChanged);
        EventHandler.RegisterEvent<UITimerElement.TimerType, TimerInfo.TimerID, double>(Events.GetEventIDString(EventSystem.EventID.StartTimer), this.OnStartTimer);
    }

    private void Start()
    {
        if (LobbyNetworkManager.Instance != null)
        {
            this.WaitingPlayersChanged(LobbyNetworkManager.Instance.lobbyWaitingPlayerCount);
        }
    }

    private void OnDestroy()
    {
        EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventSystem.EventID.ReadyStateChanged), this.OnReadyStateChanged);
        EventHandler.UnregisterEvent<int>(Events.GetEventIDString(EventSystem.EventID.LobbyWaitingPlayersNumberChange), this.WaitingPlayersChanged);
        EventHandler.UnregisterEvent<UITimerElement.TimerType, TimerInfo.TimerID, double>(Events.GetEventIDString(EventSystem.EventID.StartTimer), this.OnStartTimer);
    }

    /// <summary>
    /// Whenever a ready state is recieved, set the ready state of the button
    /// </summary>
    private void OnReadyStateChanged(uint ownerPlayerID, bool isReady)
    {
        // Ready changes for every player arrive here, and only the one whose owner ID matches the
        // local player changes this button.
        XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
        if (localPlayer != null)
        {
            if (localPlayer.PlayerID == ownerPlayerID)
            {
                this.SetButtonState(isReady);
            }
        }
        else
        {
            Debug.LogError("UILobbyReadyButton::OnReadyStateChanged - local player is null");
        }
    }

    /// <summary>
    /// Updates the ready button's animation and label to reflect the ready state.
    /// </summary>
    private void SetButtonState(bool ready)
    {
        // Trigger transition state
        if (this.animator != null)
        {
            this.animator.SetBool(animatorReadyBool, ready);
        }

        // Update localised terms
        if (this.button != null)
        {
            // Labels change only when a Button component was found, so without one the animator
            // still updates but the text does not. While ready, the label shows the unready term
            // because pressing the button would undo readiness.
            for (int i = 0; i < this.localisationComponents.Length; i++)
            {
                if (ready)
                {
                    this.localisationComponents[i].SetTerm(locUnreadyTerm);
                }
                else
                {
                    this.localisationComponents[i].SetTerm(locReadyTerm);
                }
            }
        }
    }

    /// <summary>
    /// When Timers start, will enable or disable the ready button
    /// </summary>
    private void OnStartTimer(UITimerElement.TimerType timerEvent, TimerInfo.TimerID timerId, double timeRemaining)
    {
        // Only lobby timers matter: the all-players-ready timer locks the button and any other
        // lobby timer unlocks it.
        if (timerEvent == UITimerElement.TimerType.Lobby)
        {
            if (timerId == TimerInfo.TimerID.LobbyAllPlayersReady)
            {
                // Disable the ready button if the timer is generated from everyone readying up.
                this.SetInteractableState(false);
            }
            else
            {
                this.SetInteractableState(true);
            }
        }
    }

    /// <summary>
    /// When the amount of waiting players change, set the ready button to interactable
    /// </summary>
    private void WaitingPlayersChanged(int players)
    {
        // The count itself is ignored, and any change re-enables the button.
        this.SetInteractableState(true);
    }

    private void SetInteractableState(bool setInteractable)
    {
        // Comparing with the current value makes repeated calls do nothing, so the reset below
        // runs only when the button becomes non-interactable, leaving it shown in its ready state.
        if (this.button != null && this.button.interactable != setInteractable)
        {
            this.button.interactable = setInteractable;

            if (setInteractable == false)
            {
                // Reset state
                this.SetButtonState(true);
            }
        }
    }
}

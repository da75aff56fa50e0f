/*
 * Fires the trigger delegate with this GameObject whenever the selected game-flow event is raised.
 * The chosen audio event is first converted to an EventID, and values that convert to None are
 * never registered.
 */
using UnityEngine;
using SELDELOR.Utils;
using SELDELOR.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;

[DisallowMultipleComponent]
public class XAKTriggerGameEvent : AkTriggerBase
{

    [SerializeField]
    AKAudioGameFlowEvents listeningEvent;
    public AKAudioGameFlowEvents ListeningEvent {

        get { return listeningEvent; }
        // Changing the event unsubscribes from the old one before subscribing to the new one.
        // Assigning the same value does nothing.
        set {
            if(listeningEvent != value)
            {
                UnregisterEvent(listeningEvent);
                listeningEvent = value;
                RegisterForEvent(listeningEvent);
            }
        }
    }

    /// <summary>
    /// Subscribes in Awake and unsubscribes in OnDestroy, so the listener lasts for the component's
    /// lifetime.
    /// </summary>
    void Awake()
    {
        RegisterForEvent(listeningEvent);
    }

    void OnDestroy()
    {
        UnregisterEvent(listeningEvent);
    }

    void RegisterForEvent(AKAudioGameFlowEvents newEvent)
    {
        EventID convertedEvent = GameFlowEventConverter.ConvertToEventID(newEvent);
        if (convertedEvent != EventID.None)
        {
            EventHandler.RegisterEvent(Events.GetEventIDString(convertedEvent), TakeAction);
        }
    }

    void UnregisterEvent(AKAudioGameFlowEvents oldEvent)
    {
        EventID convertedEvent = GameFlowEventConverter.ConvertToEventID(oldEvent);
        if (convertedEvent != EventID.None)
        {
            EventHandler.UnregisterEvent(convertedEvent.ToString(), TakeAction);
        }
    }

    void TakeAction()
    {
        triggerDelegate(this.gameObject);
    }

}

// Stand-in for the Wwise Unity integration's components (AkTriggerBase, AkUnityEventHandler, AkAudioListener), so the game's sound triggers run outside the engine.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the trigger components: raises triggerDelegate with the GameObject that set it off.</summary>
public abstract class AkTriggerBase : MonoBehaviour
{
    public delegate void Trigger(GameObject in_gameObject);

    public Trigger triggerDelegate = null;
}

/// <summary>
/// A component that does something (HandleEvent) when one of its triggers fires. Triggers are named in
/// triggerList: "Awake", "Start", "Destroy", or the type name of an AkTriggerBase component on the same GameObject.
/// </summary>
public abstract class AkUnityEventHandler : MonoBehaviour
{
    public List<string> triggerList = new List<string> { "Start" };
    /// <summary>Hand HandleEvent the GameObject that set the trigger off instead of this one.</summary>
    public bool useOtherObject = false;

    private readonly List<AkTriggerBase> registered = new List<AkTriggerBase>();

    public abstract void HandleEvent(GameObject in_gameObject);

    protected virtual void Awake()
    {
        foreach (AkTriggerBase trigger in GetComponents<AkTriggerBase>())
        {
            if (!triggerList.Contains(trigger.GetType().Name)) continue;
            trigger.triggerDelegate += OnTrigger;
            registered.Add(trigger);
        }
        if (triggerList.Contains("Awake")) HandleEvent(gameObject);
    }

    protected virtual void Start()
    {
        if (triggerList.Contains("Start")) HandleEvent(gameObject);
    }

    protected virtual void OnDestroy()
    {
        foreach (AkTriggerBase trigger in registered) if (trigger != null) trigger.triggerDelegate -= OnTrigger;
        registered.Clear();
        if (triggerList.Contains("Destroy")) HandleEvent(gameObject);
    }

    private void OnTrigger(GameObject other)
    {
        HandleEvent(useOtherObject && other != null ? other : gameObject);
    }
}

/// <summary>Marks the GameObject that hears the sound; nothing is heard here.</summary>
public class AkAudioListener : MonoBehaviour
{
}

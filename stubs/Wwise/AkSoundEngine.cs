// Stand-in for the Wwise Unity integration's sound engine API (AkSoundEngine, AKRESULT, AkCallbackType), so the game's audio calls run outside the engine: events, switches, states and RTPCs are recorded, nothing is played.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
    AK_PartialSuccess = 3,
    AK_NotCompatible = 4,
    AK_IDNotFound = 15,
    AK_InvalidParameter = 31,
    AK_BankAlreadyLoaded = 61,
}

public enum AkCallbackType
{
    AK_EndOfEvent = 0x1,
    AK_EndOfDynamicSequenceItem = 0x2,
    AK_Marker = 0x4,
    AK_Duration = 0x8,
    AK_SpeakerVolumeMatrix = 0x10,
    AK_Starvation = 0x20,
    AK_MusicPlaylistSelect = 0x40,
    AK_MusicPlayStarted = 0x80,
    AK_MusicSyncBeat = 0x100,
    AK_MusicSyncBar = 0x200,
    AK_MusicSyncEntry = 0x400,
    AK_MusicSyncExit = 0x800,
    AK_MusicSyncGrid = 0x1000,
    AK_MusicSyncUserCue = 0x2000,
    AK_MusicSyncPoint = 0x4000,
    AK_MusicSyncAll = 0x7f00,
    AK_MIDIEvent = 0x10000,
    AK_CallbackBits = 0xfffff,
    AK_EnableGetSourcePlayPosition = 0x100000,
    AK_EnableGetMusicPlayPosition = 0x200000,
    AK_EnableGetSourceStreamBuffering = 0x400000,
    AK_Monitoring = 0x20000000,
    AK_Bank = 0x40000000,
}

/// <summary>
/// The sound engine. Every call is recorded and can be read back (PostedEvents, GetRTPCValue, IsBankLoaded);
/// events have no length, so each one ends on the next frame, when its AK_EndOfEvent
/// callback (if asked for) is delivered.
/// </summary>
public static class AkSoundEngine
{
    public const int AK_DEFAULT_POOL_ID = -1;
    /// <summary>How many posted events are remembered (the oldest are dropped first).</summary>
    public const int MaxRecorded = 10000;

    /// <summary>One posted event.</summary>
    public class PostedEvent
    {
        public string eventName;
        public GameObject gameObject;
        public uint playingID;
        public int frame;
    }

    private class Playing
    {
        public PostedEvent posted;
        public AkCallbackManager.EventCallbackPackage package;
        public bool stopped;
    }

    private static readonly List<PostedEvent> s_Posted = new List<PostedEvent>();
    private static readonly List<Playing> s_Playing = new List<Playing>();
    private static readonly Dictionary<string, float> s_GlobalRTPC = new Dictionary<string, float>();
    private static readonly Dictionary<string, int> s_Banks = new Dictionary<string, int>();
    private static Dictionary<uint, string> s_EventNames;
    private static uint s_NextPlayingID = 1;
    private static GameObject s_Pump;

    /// <summary>The events posted so far (the last MaxRecorded), oldest first.</summary>
    public static IList<PostedEvent> PostedEvents { get { return s_Posted.AsReadOnly(); } }

    /// <summary>Wwise's id of a name: the 32-bit FNV-1 hash of the lower-cased name.</summary>
    public static uint GetIDFromString(string name)
    {
        uint h = 2166136261;
        foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name.ToLowerInvariant()))
        {
            h *= 16777619;
            h ^= b;
        }
        return h;
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        return Post(GetIDFromString(eventName), eventName, gameObject, 0, null, null);
    }

    public static uint PostEvent(uint eventID, GameObject gameObject)
    {
        return Post(eventID, NameOf(eventID), gameObject, 0, null, null);
    }

    public static uint PostEvent(string eventName, GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie)
    {
        return Post(GetIDFromString(eventName), eventName, gameObject, flags, callback, cookie);
    }

    public static uint PostEvent(uint eventID, GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie)
    {
        return Post(eventID, NameOf(eventID), gameObject, flags, callback, cookie);
    }

    private static uint Post(uint id, string name, GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie)
    {
        PostedEvent e = new PostedEvent { eventName = name, gameObject = gameObject, playingID = s_NextPlayingID++, frame = Time.frameCount };
        s_Posted.Add(e);
        if (s_Posted.Count > MaxRecorded) s_Posted.RemoveRange(0, s_Posted.Count - MaxRecorded);
        Playing p = new Playing { posted = e };
        if (callback != null)
            p.package = new AkCallbackManager.EventCallbackPackage { m_Callback = callback, m_Cookie = cookie, m_playingID = e.playingID, m_bNotifyEndOfEvent = (flags & (uint)AkCallbackType.AK_EndOfEvent) != 0 };
        s_Playing.Add(p);
        EnsurePump();
        return e.playingID;
    }

    private static string NameOf(uint id)
    {
        if (s_EventNames == null)
        {
            s_EventNames = new Dictionary<uint, string>();
            foreach (FieldInfo f in typeof(AK.EVENTS).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (f.FieldType == typeof(uint)) s_EventNames[(uint)f.GetValue(null)] = f.Name;
        }
        string n;
        return s_EventNames.TryGetValue(id, out n) ? n : id.ToString();
    }

    /// <summary>Stops the object's events; their end-of-event callbacks still come on the next frame.</summary>
    public static void StopAll(GameObject gameObject)
    {
        foreach (Playing p in s_Playing) if (p.posted.gameObject == gameObject) p.stopped = true;
    }

    public static void StopPlayingID(uint playingID, int transitionDuration)
    {
        foreach (Playing p in s_Playing) if (p.posted.playingID == playingID) p.stopped = true;
    }

    public static void CancelEventCallback(uint playingID)
    {
        foreach (Playing p in s_Playing) if (p.posted.playingID == playingID) p.package = null;
    }

    public static AKRESULT SetSwitch(string switchGroup, string switchState, GameObject gameObject) { return AKRESULT.AK_Success; }

    public static AKRESULT SetRTPCValue(string rtpcName, float value)
    {
        s_GlobalRTPC[rtpcName] = value;
        return AKRESULT.AK_Success;
    }

    /// <summary>The value last set (values are only set globally here); AK_IDNotFound if none was set.</summary>
    public static AKRESULT GetRTPCValue(string rtpcName, GameObject gameObject, out float value)
    {
        if (s_GlobalRTPC.TryGetValue(rtpcName, out value)) return AKRESULT.AK_Success;
        value = 0f;
        return AKRESULT.AK_IDNotFound;
    }

    /// <summary>Banks are counted: each load needs an unload (there is no bank data; loading always succeeds).</summary>
    public static AKRESULT LoadBank(string bankName, int memPoolId, out uint bankID)
    {
        bankID = GetIDFromString(bankName);
        int count;
        s_Banks.TryGetValue(bankName, out count);
        s_Banks[bankName] = count + 1;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnloadBank(string bankName, IntPtr inMemoryBankPtr)
    {
        int count;
        if (!s_Banks.TryGetValue(bankName, out count)) return AKRESULT.AK_Fail;
        if (count <= 1) s_Banks.Remove(bankName); else s_Banks[bankName] = count - 1;
        return AKRESULT.AK_Success;
    }

    public static bool IsBankLoaded(string bankName) { return s_Banks.ContainsKey(bankName); }

    /// <summary>The largest attenuation radius of the events on the object; no sound data is loaded, so 0.</summary>
    public static float GetMaxRadius(GameObject gameObject) { return 0f; }

    public static AKRESULT SetObjectObstructionAndOcclusion(GameObject gameObject, uint listener, float obstructionLevel, float occlusionLevel) { return AKRESULT.AK_Success; }


    /// <summary>Ends the events posted before this frame (or stopped) and delivers their end-of-event callbacks.</summary>
    internal static void EndFinishedEvents()
    {
        int frame = Time.frameCount;
        List<Playing> done = null;
        for (int i = s_Playing.Count - 1; i >= 0; i--)
        {
            if (s_Playing[i].posted.frame >= frame && !s_Playing[i].stopped) continue;
            if (done == null) done = new List<Playing>();
            done.Add(s_Playing[i]);
            s_Playing.RemoveAt(i);
        }
        if (done == null) return;
        for (int i = done.Count - 1; i >= 0; i--)
        {
            AkCallbackManager.EventCallbackPackage pkg = done[i].package;
            if (pkg == null || !pkg.m_bNotifyEndOfEvent) continue;
            AkCallbackManager.AkEventCallbackInfo info = new AkCallbackManager.AkEventCallbackInfo();
            try { pkg.m_Callback(pkg.m_Cookie, AkCallbackType.AK_EndOfEvent, info); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }

    private static void EnsurePump()
    {
        if (s_Pump != null) return;
        s_Pump = new GameObject("AkSoundEngine");
        s_Pump.hideFlags = HideFlags.HideAndDontSave;
        s_Pump.AddComponent<AkCallbackPump>();
        UnityEngine.Object.DontDestroyOnLoad(s_Pump);
    }
}

/// <summary>Delivers the sound engine's callbacks once per frame.</summary>
[AddComponentMenu("")]
public class AkCallbackPump : MonoBehaviour
{
    private void Update() { AkSoundEngine.EndFinishedEvents(); }
}

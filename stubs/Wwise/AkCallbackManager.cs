// Stand-in for the Wwise Unity integration's AkCallbackManager (event callback delegate, callback package and info types), so the game's sound callbacks run outside the engine.

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    /// <summary>What PostEvent keeps for an event posted with a callback.</summary>
    public class EventCallbackPackage
    {
        public object m_Cookie;
        public uint m_playingID;
        public EventCallback m_Callback;
        public bool m_bNotifyEndOfEvent;
    }

    /// <summary>Info handed with AK_EndOfEvent.</summary>
    public class AkEventCallbackInfo
    {
    }

    /// <summary>Info handed with AK_Marker (markers come from sound data, which is never played here).</summary>
    public class AkMarkerCallbackInfo : AkEventCallbackInfo
    {
        public string strLabel = "";
    }
}

using ProjectX.EventSystem;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// Network message ids of the GameManager, numbered as their NetworkEventID counterparts.
    /// </summary>
    public enum CustomMsgType : short
    {
        EGameInitialCountdown = (short)NetworkEventID.GameInitialCountdown,
        EGameStart = (short)NetworkEventID.GameStarted,
        EGameCompleted = (short)NetworkEventID.GameCompleted,
        EnableLocalPlayerInput = (short)NetworkEventID.EnableLocalPlayerInput,
    }
}

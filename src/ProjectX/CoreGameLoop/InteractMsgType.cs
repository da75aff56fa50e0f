using ProjectX.EventSystem;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// Network message ids of the ExposureManager, numbered as their NetworkEventID counterparts.
    /// </summary>
    public enum InteractMsgType : short
    {
        RecievedExposureManagerData = (short)NetworkEventID.ExposureManagerData,
        ClearExposedPlayers = (short)NetworkEventID.ClearExposedPlayers,
    }
}

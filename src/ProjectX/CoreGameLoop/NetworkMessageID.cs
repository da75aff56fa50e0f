using ProjectX.EventSystem;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// Network message ids of the RewardManager, numbered as their NetworkEventID counterparts.
    /// </summary>
    public enum NetworkMessageID : short
    {
        RewardManagerCommunication = (short)NetworkEventID.RewardManagerData,
    }
}

/*
 * How a scoreboard entry stands for kicking; TOTAL is 3.
 */
namespace ProjectX
{
    public enum ScoreboardKickStatus
    {
        CANT_BE_KICKED,
        CAN_BE_KICKED,
        BEING_VOTED_AGAINST,
        TOTAL
    }
}

/*
 * Kick states of a player; TOTAL is 5, the count before it.
 */
namespace ProjectX
{
    public enum KickStatus
    {
        NONE,
        WARNED,
        BEEN_KICKED,
        LEFT_WHILE_VOTEKICK_IN_PROGRESS,
        LEFT_AND_VOTEKICKED,
        TOTAL,
    }
}

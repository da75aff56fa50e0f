/*
 * Kinds of kill; TOTAL is 7, the count of kinds before it.
 */
namespace ProjectX
{
    public enum KillType
    {
        NONE,
        KILL_QUARRY,
        KILL_INNOCENT,
        KILL_HUNTER,
        KILL_SELFDEFENSE,
        KILL_SUICIDE,
        KILL_DEATH_TRIGGER,
        TOTAL,
    }
}

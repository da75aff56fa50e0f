/*
 * How a spawn point is chosen; Random is the zero default.
 */
namespace ProjectX
{
    public enum SpawnMode
    {
        Random,
        Sequence,
        Furthest,
    }
}

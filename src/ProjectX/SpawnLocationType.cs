/*
 * Where spawn points are taken from; Normal is the zero default.
 */
namespace ProjectX
{
    public enum SpawnLocationType
    {
        Normal,
        Dev,
        GameConfig,
    }
}

/*
 * Numbers the levels: three base areas, then four named variants, with Total equal to eight.
 */
namespace ProjectX.Levels
{
    /// <summary>
    /// Enumeration of level/level types
    /// </summary>
    public enum LevelType
    {
        None,
        Dancehall,
        UpperClass,
        Engineering,

        Dancehall_Music_Hall,
        UpperClass_Museum,
        Engineering_Shanty_Town,
        Dancehall_Backstage,

        Total
    };
}

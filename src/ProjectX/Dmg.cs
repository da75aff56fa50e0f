/*
 * Damage kinds as combinable bits; GENERIC is zero and sets no bit.
 */
namespace ProjectX
{
    using System;
    [Flags]
    public enum Dmg
    {
        GENERIC = 0,
        BLAST = 1 << 0,
        BULLET = 1 << 1,
        CLUB = 1 << 2,
        PARALYZE = 1 << 3,
        POISON = 1 << 4,
        SLASH = 1 << 5
    }
}

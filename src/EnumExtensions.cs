using System;
using UnityEngine;

public static class EnumExtensions
{
    /// <summary>
    /// C# prefers instance methods, so x.HasFlag(y) binds to Enum.HasFlag. This one runs only when
    /// called as a static method.
    /// </summary>
    public static bool HasFlag(this Enum self, Enum flag)
    {
        // Ensure both enums are of the same type, and if so, convert this enum to a flag
        if (self.GetType() != flag.GetType())
        {
            throw new ArgumentException("HasFlag : Flag is not of the type of Enum");
        }

        // Convert.ToUInt64 throws for enums with negative values.
        ulong a = Convert.ToUInt64(self);
        ulong b = Convert.ToUInt64(flag);

        // Every bit of flag must be set, so a flag of 0 is always true.
        return (a & b) == b;
    }
}

using UnityEngine;

///<summary>
/// A custom Enum Flags property attribute
///</summary>
public class EnumFlagsAttribute : PropertyAttribute
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public EnumFlagsAttribute()
    {
    }
}

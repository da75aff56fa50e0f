using System;

public delegate void OnValueChanged(ValueContainer oldValues, CVar cvar);

/// <summary>
/// Flags combine by OR, e.g. Archive | ReadOnly is 3; test each with a bitwise AND.
/// </summary>
[Flags]
public enum CVarFlags
{ 
    /// <summary>Command is none</summary>
    None = 0,
    /// <summary>Should be saved when .archive is called</summary>
    Archive = 1 << 0,
    /// <summary>Can't be changed</summary>
    ReadOnly = 1 << 1,
    /// <summary>Cheats only</summary>
    Cheat = 1 << 2,
    /// <summary>Single Player Only</summary>
    SP_Only = 1 << 3,
    /// <summary>Multi Player Only</summary>
    MP_Only = 1 << 4,
}

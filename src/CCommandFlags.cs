using System;

/// <summary>
/// Flags combine, e.g. RequireArgs | RequireSelectedObj is 3; a check must test each set bit.
/// </summary>
[Flags]
public enum CCommandFlags
{
    /// <summary>Command is none</summary>
    None = 0,
    /// <summary>Command requires an args input</summary>
    RequireArgs = 1 << 0,
    /// <summary>Command requires a selected GameObject when executed</summary>
    RequireSelectedObj = 1 << 1,
    /// <summary>Command requires a selected Component when executed. Sets the SelectedGameObj</summary>
    RequireSelectedComponent = 1 << 2,
    /// <summary>Command can only be executed in the editor</summary>
    EditorOnly = 1 << 3,
    /// <summary>Command can only be executed in a build</summary>
    BuildOnly = 1 << 4,
}

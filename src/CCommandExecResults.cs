using System;

/// <summary>
/// Results are bits, so one outcome can report several failures, e.g. MissingArgs |
/// NoSelectedGameObj is 12.
/// </summary>
[Flags]
public enum CCommandExecResults
{
    /// <summary>No result</summary>
    None = 0,
    /// <summary>Command executed successfully</summary>
    Success = 1 << 0,
    /// <summary>Command failed</summary>
    GenericFailure = 1 << 1,
    /// <summary>Command required args that were not given</summary>
    MissingArgs = 1 << 2,
    /// <summary>Command required a selected GameObject</summary>
    NoSelectedGameObj = 1 << 3,
    /// <summary>Command required a selected Component</summary>
    NoSelectedComponent = 1 << 4,
    /// <summary>Command can only be executed in the editor</summary>
    NotInEditor = 1 << 5,
    /// <summary>Command can only be executed in a build</summary>
    NotInBuild = 1 << 6,
}

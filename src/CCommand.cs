using UnityEngine;

/// <summary>
/// A named console command. It registers itself with UConsoleDB when made and, when run, hands
/// the split arguments to every CommandExecuted handler, after checking its flags.
/// </summary>
public class CCommand
{
    public readonly string alias;
    public readonly string help;
    public readonly string usage;
    public readonly CCommandFlags flags;

    public event CommandExecuted CommandExecuted;

    public CCommand(string alias, string help) : this(alias, help, alias, CCommandFlags.None)
    {
    }

    public CCommand(string alias, string help, string usage) : this(alias, help, usage, CCommandFlags.None)
    {
    }

    public CCommand(string alias, string help, string usage, CCommandFlags flags)
    {
        this.alias = alias;
        this.help = help;
        this.usage = usage;
        this.flags = flags;
        UConsoleDB.Register(this);
    }

    /// <summary>
    /// Runs the handlers with the arguments. Each failed requirement sets its own bit; a handler
    /// that returns false makes the result a GenericFailure.
    /// </summary>
    public CCommandExecResults Execute(string[] arguments)
    {
        CCommandExecResults result = CCommandExecResults.None;
        if ((flags & CCommandFlags.RequireArgs) != 0 && (arguments == null || arguments.Length == 0))
            result |= CCommandExecResults.MissingArgs;
        if ((flags & CCommandFlags.RequireSelectedObj) != 0)
            result |= CCommandExecResults.NoSelectedGameObj;
        if ((flags & CCommandFlags.RequireSelectedComponent) != 0)
            result |= CCommandExecResults.NoSelectedComponent;
        if ((flags & CCommandFlags.EditorOnly) != 0 && !Application.isEditor)
            result |= CCommandExecResults.NotInEditor;
        if ((flags & CCommandFlags.BuildOnly) != 0 && Application.isEditor)
            result |= CCommandExecResults.NotInBuild;
        if (result != CCommandExecResults.None)
            return result;

        bool success = true;
        if (CommandExecuted != null)
        {
            foreach (CommandExecuted handler in CommandExecuted.GetInvocationList())
                success &= handler(arguments ?? new string[0]);
        }
        return success ? CCommandExecResults.Success : CCommandExecResults.GenericFailure;
    }

    public void Unregister()
    {
        UConsoleDB.Unregister(this);
    }
}

using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The registry of console commands and variables, and the dispatcher of typed lines. A line is an
/// alias followed by its arguments, separated by spaces; double quotes keep spaces in one argument.
/// A CVar's alias alone prints its value; with an argument it sets the value.
/// </summary>
public static class UConsoleDB
{
    /// <summary>
    /// Lookups ignore case, so "FOV" and "fov" are the same entry. One alias names either a command
    /// or a variable, never both.
    /// </summary>
    private static readonly Dictionary<string, CCommand> commands = new Dictionary<string, CCommand>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, CVar> cvars = new Dictionary<string, CVar>(StringComparer.OrdinalIgnoreCase);

    public static IEnumerable<CCommand> Commands { get { return commands.Values; } }
    public static IEnumerable<CVar> CVars { get { return cvars.Values; } }

    public static void Register(CCommand command)
    {
        if (commands.ContainsKey(command.alias) || cvars.ContainsKey(command.alias))
            UConsole.LogWarn(string.Format("'{0}' is already registered; the new command replaces it.", command.alias));
        // Dropping a variable with the same alias keeps one entry per alias. Execute tries
        // commands first, so that variable could not be reached anyway.
        cvars.Remove(command.alias);
        commands[command.alias] = command;
    }

    public static void Register(CVar cvar)
    {
        if (commands.ContainsKey(cvar.alias) || cvars.ContainsKey(cvar.alias))
            UConsole.LogWarn(string.Format("'{0}' is already registered; the new variable replaces it.", cvar.alias));
        commands.Remove(cvar.alias);
        cvars[cvar.alias] = cvar;
    }

    public static void Unregister(CCommand command)
    {
        CCommand registered;
        // Removes only this exact instance, so unregistering an object that has since been
        // replaced leaves its replacement registered.
        if (commands.TryGetValue(command.alias, out registered) && registered == command)
            commands.Remove(command.alias);
    }

    public static void Unregister(CVar cvar)
    {
        CVar registered;
        if (cvars.TryGetValue(cvar.alias, out registered) && registered == cvar)
            cvars.Remove(cvar.alias);
    }

    public static CCommand GetCommand(string alias)
    {
        CCommand command;
        return commands.TryGetValue(alias, out command) ? command : null;
    }

    public static CVar GetCVar(string alias)
    {
        CVar cvar;
        return cvars.TryGetValue(alias, out cvar) ? cvar : null;
    }

    /// <summary>
    /// Splits a typed line into its alias and argument string and runs it.
    /// </summary>
    public static CCommandExecResults ExecuteFromInput(string line)
    {
        // Null or blank input returns None and logs nothing.
        line = (line ?? string.Empty).Trim();
        if (line.Length == 0)
            return CCommandExecResults.None;

        // Only the first space or tab ends the alias. For example, fov   90 "a b" gives alias fov
        // and argString 90 "a b".
        int space = line.IndexOfAny(new[] { ' ', '\t' });
        string alias = space < 0 ? line : line.Substring(0, space);
        string argString = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        return Execute(alias, argString);
    }

    /// <summary>
    /// Runs a command or reads or sets a variable, and reports the outcome on the console.
    /// </summary>
    public static CCommandExecResults Execute(string alias, string argString)
    {
        string[] arguments = SplitArguments(argString);

        CCommand command = GetCommand(alias);
        if (command != null)
        {
            CCommandExecResults result = command.Execute(arguments);
            // The result is a set of flags, so one run can log several of these errors.
            // GenericFailure is logged only when it is the sole flag.
            if ((result & CCommandExecResults.MissingArgs) != 0)
                UConsole.LogErr(string.Format("{0} needs arguments. Usage: {1}", alias, command.usage));
            if ((result & CCommandExecResults.NoSelectedGameObj) != 0)
                UConsole.LogErr(string.Format("{0} needs a selected GameObject.", alias));
            if ((result & CCommandExecResults.NoSelectedComponent) != 0)
                UConsole.LogErr(string.Format("{0} needs a selected Component.", alias));
            if ((result & CCommandExecResults.NotInEditor) != 0)
                UConsole.LogErr(string.Format("{0} can only be run in the editor.", alias));
            if ((result & CCommandExecResults.NotInBuild) != 0)
                UConsole.LogErr(string.Format("{0} can only be run in a build.", alias));
            if (result == CCommandExecResults.GenericFailure)
                UConsole.LogErr(string.Format("{0} failed. Usage: {1}", alias, command.usage));
            return result;
        }

        CVar cvar = GetCVar(alias);
        if (cvar != null)
        {
            // A bare alias prints the value, even for read-only and cheat variables.
            if (arguments.Length == 0)
            {
                UConsole.Log(cvar.ToString());
                return CCommandExecResults.Success;
            }
            if ((cvar.flags & CVarFlags.ReadOnly) != 0)
            {
                UConsole.LogErr(string.Format("{0} is read-only.", alias));
                return CCommandExecResults.GenericFailure;
            }
            if ((cvar.flags & CVarFlags.Cheat) != 0 && !CheatsEnabled)
            {
                UConsole.LogErr(string.Format("{0} is a cheat; set sv_cheats 1 first.", alias));
                return CCommandExecResults.GenericFailure;
            }
            // Only the first argument is used. name John Smith sets John, while name "John Smith"
            // sets both words.
            cvar.SetValue(arguments[0]);
            UConsole.Log(cvar.ToString());
            return CCommandExecResults.Success;
        }

        UConsole.LogErr(string.Format("Unknown command or variable: {0}", alias));
        return CCommandExecResults.GenericFailure;
    }

    /// <summary>
    /// True while a variable named sv_cheats is registered and not 0.
    /// </summary>
    public static bool CheatsEnabled
    {
        get
        {
            // Looked up on every call, so registering or replacing sv_cheats takes effect at once.
            CVar cheats = GetCVar("sv_cheats");
            return cheats != null && cheats.iVal != 0;
        }
    }

    public static string[] SplitArguments(string argString)
    {
        List<string> arguments = new List<string>();
        StringBuilder current = new StringBuilder();
        bool quoted = false, hasToken = false;
        // Quotes are dropped and only decide whether whitespace splits; a pair of quotes alone
        // still makes a token. For example, a "b c"d "" gives a, b cd and an empty string. An
        // unclosed quote runs to the end.
        foreach (char c in argString ?? string.Empty)
        {
            if (c == '"')
            {
                quoted = !quoted;
                hasToken = true;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (hasToken)
                    arguments.Add(current.ToString());
                current.Clear();
                hasToken = false;
            }
            else
            {
                current.Append(c);
                hasToken = true;
            }
        }
        if (hasToken)
            arguments.Add(current.ToString());
        return arguments.ToArray();
    }
}

using System.Linq;

/// <summary>
/// The console's built-in commands: help, which lists what is registered, and revert_cheats, which
/// puts every cheat variable back to its default.
/// </summary>
public static class DefaultCommands
{
    private static CCommand help;
    private static CCommand revertCheats;

    public static void Load()
    {
        if (help != null)
            return;

        help = new CCommand("help", "Lists the registered commands and variables, or describes one.", "help [alias]");
        help.CommandExecuted += Help;

        revertCheats = new CCommand("revert_cheats", "Puts every cheat variable back to its default value.", "revert_cheats");
        revertCheats.CommandExecuted += RevertCheats;
    }

    private static bool Help(string[] arguments)
    {
        if (arguments.Length > 0)
        {
            CCommand command = UConsoleDB.GetCommand(arguments[0]);
            CVar cvar = UConsoleDB.GetCVar(arguments[0]);
            if (command != null)
                UConsole.Log(string.Format("{0} - {1} Usage: {2}", command.alias, command.help, command.usage));
            else if (cvar != null)
                UConsole.Log(cvar.ToString());
            else
                return false;
            return true;
        }

        foreach (CCommand command in UConsoleDB.Commands.OrderBy(c => c.alias))
            UConsole.Log(string.Format("{0} - {1}", command.alias, command.help));
        foreach (CVar cvar in UConsoleDB.CVars.OrderBy(c => c.alias))
            UConsole.Log(cvar.ToString());
        return true;
    }

    private static bool RevertCheats(string[] arguments)
    {
        foreach (CVar cvar in UConsoleDB.CVars.Where(c => (c.flags & CVarFlags.Cheat) != 0).ToList())
            cvar.SetValue(cvar.DefaultValue);
        return true;
    }
}

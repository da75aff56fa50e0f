/// <summary>
/// Runs a console command with its argument strings and returns a bool.
/// </summary>
public delegate bool CommandExecuted(string[] arguments);

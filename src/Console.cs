/// <summary>
/// Callbacks for logged console lines, console open state and submitted commands.
/// </summary>
public delegate void OnConsoleLog(string line);
public delegate void OnToggleConsole(bool isOpen);
public delegate void OnSubmitCommand(string alias, string argString);

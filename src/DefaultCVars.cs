/// <summary>
/// The console's built-in variables. The game registers its own (sv_cheats in ConsoleManager, and
/// the managers' variables); the console itself names none beyond them, so Load registers nothing.
/// </summary>
public static class DefaultCVars
{
    public static void Load()
    {
    }
}

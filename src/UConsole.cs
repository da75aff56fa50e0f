using UnityEngine;

/// <summary>
/// The static front end of the developer console: it creates the console UI from its prefab and
/// writes log lines with a severity. Every line is raised through OnConsoleLog, added to the
/// console's output and written to the engine's log.
/// </summary>
public static class UConsole
{
    public static UConsoleController controller { get; private set; }

    public static event OnConsoleLog OnConsoleLog;

    /// <summary>
    /// Instantiates the console prefab once and takes the UConsoleController found in it; with
    /// no controller in the prefab, controller stays null and the caller may try again.
    /// </summary>
    public static void Create(GameObject prefab)
    {
        if (controller != null || prefab == null)
            return;

        GameObject console = Object.Instantiate(prefab);
        Object.DontDestroyOnLoad(console);
        controller = console.GetComponentInChildren<UConsoleController>(true);
        if (controller == null)
            Object.Destroy(console);
    }

    public static void Log(string line)
    {
        Write(line);
        Debug.Log(line);
    }

    public static void LogWarn(string line)
    {
        Write(line);
        Debug.LogWarning(line);
    }

    public static void LogErr(string line)
    {
        Write(line);
        Debug.LogError(line);
    }

    public static void LogSuccess(string line)
    {
        Write(line);
        Debug.Log(line);
    }

    private static void Write(string line)
    {
        if (controller != null)
            controller.AppendOutput(line);
        if (OnConsoleLog != null)
            OnConsoleLog(line);
    }
}

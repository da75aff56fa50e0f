// Stand-in for UberLogger's UberDebug front end, so the game's channel logging goes to UnityEngine.Debug outside the engine.
using UnityEngine;

/// <summary>Channel logging: the message is formatted and written to UnityEngine.Debug as "[channel] message".</summary>
public static class UberDebug
{
    public static void LogChannel(Object context, string channel, string message, params object[] par)
    {
        Debug.Log(Format(channel, message, par), context);
    }

    public static void LogWarningChannel(Object context, string channel, string message, params object[] par)
    {
        Debug.LogWarning(Format(channel, message, par), context);
    }

    public static void LogErrorChannel(Object context, string channel, string message, params object[] par)
    {
        Debug.LogError(Format(channel, message, par), context);
    }

    private static string Format(string channel, string message, object[] par)
    {
        string text = par != null && par.Length > 0 ? string.Format(message, par) : message;
        return string.IsNullOrEmpty(channel) ? text : "[" + channel + "] " + text;
    }
}

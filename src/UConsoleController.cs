using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The console window: it opens and closes on its toggle key, keeps the output lines, and hands
/// each line submitted in its input field to UConsoleDB.
/// </summary>
public class UConsoleController : MonoBehaviour
{
    public InputField input;
    public KeyCode toggleKey = KeyCode.BackQuote;

    public event OnToggleConsole OnToggleConsole;
    public event OnSubmitCommand OnSubmitCommand;

    private readonly List<string> output = new List<string>();
    public IList<string> Output { get { return output; } }

    public bool IsOpen { get; private set; }

    private void Awake()
    {
        OnSubmitCommand += (alias, argString) => UConsoleDB.Execute(alias, argString);
        if (input != null)
            input.onEndEdit.AddListener(Submit);
    }

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey))
            SetOpen(!IsOpen);
    }

    public void SetOpen(bool open)
    {
        IsOpen = open;
        if (OnToggleConsole != null)
            OnToggleConsole(open);
    }

    /// <summary>
    /// Splits the line into its alias and argument string, as OnSubmitCommand takes them.
    /// </summary>
    public void Submit(string line)
    {
        line = (line ?? string.Empty).Trim();
        if (line.Length == 0)
            return;
        int space = line.IndexOf(' ');
        if (OnSubmitCommand != null)
            OnSubmitCommand(space < 0 ? line : line.Substring(0, space), space < 0 ? string.Empty : line.Substring(space + 1).Trim());
        if (input != null)
            input.text = string.Empty;
    }

    public void AppendOutput(string line)
    {
        output.Add(line);
    }

    public void ClearOutput()
    {
        output.Clear();
    }
}

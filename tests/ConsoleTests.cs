using System.Linq;
using ProjectX.Console;
using UnityEngine;
using Xunit;

public class ConsoleTests : GameTest
{
    /// <summary>The console's prefab as the boot scene hands it to ConsoleManager.</summary>
    static GameObject ConsolePrefab()
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject canvas = new GameObject("UConsoleCanvas");
        canvas.transform.SetParent(holder.transform, false);
        GameObject window = new GameObject("UConsole");
        window.transform.SetParent(canvas.transform, false);
        window.AddComponent<UConsoleController>().input = window.AddComponent<UnityEngine.UI.InputField>();
        return canvas;
    }

    [Fact]
    public void Typed_lines_reach_the_commands_and_variables_of_a_development_build()
    {
        Create<ConsoleManager>("ConsoleManager", ("UConsolePrefab", ConsolePrefab()));
        // Two frames let the manager bring up its console copy, so the controller is set.
        Frames(2);
        Assert.NotNull(UConsole.controller);

        UConsoleDB.ExecuteFromInput("help");
        Assert.Contains(Log, l => l.StartsWith("revert_cheats"));
        Assert.Contains(Log, l => l.StartsWith("sv_cheats"));

        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("sv_cheats 1"));
        Assert.Equal(1, ConsoleManager.sv_cheats.iVal);
        // sv_cheats is put back to 0 so that no later test starts with cheats on.
        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("sv_cheats 0"));

        // An unknown word fails, is logged, and is echoed into the console's own output.
        Assert.Equal(CCommandExecResults.GenericFailure, UConsoleDB.ExecuteFromInput("no_such_word"));
        Assert.Contains(Log, l => l.Contains("Unknown command or variable: no_such_word"));
        Assert.Contains(UConsole.controller.Output, l => l.Contains("no_such_word"));
    }

    [Fact]
    public void A_line_is_split_into_arguments_and_the_flags_are_checked_first()
    {
        string[] received = null;
        CCommand say = new CCommand("test_say", "help", "test_say <a> <b>", CCommandFlags.RequireArgs);
        say.CommandExecuted += args => { received = args; return true; };
        CCommand editor = new CCommand("test_editor", "help", "test_editor", CCommandFlags.EditorOnly);
        bool editorRan = false;
        editor.CommandExecuted += args => editorRan = true;
        try
        {
            // RequireArgs refuses a bare command with MissingArgs before the handler runs, so
            // received stays null.
            Assert.Equal(CCommandExecResults.MissingArgs, UConsoleDB.ExecuteFromInput("test_say"));
            Assert.Null(received);

            // Leading, trailing and repeated spaces are dropped. The name matches in any case, and
            // double quotes keep "two three" as one argument.
            Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("  TEST_SAY one   \"two three\" "));
            Assert.Equal(new[] { "one", "two three" }, received);

            // The test runs outside the editor, so an EditorOnly command is refused and its
            // handler never runs.
            Assert.Equal(CCommandExecResults.NotInEditor, UConsoleDB.ExecuteFromInput("test_editor"));
            Assert.False(editorRan);

            say.Unregister();
            // After Unregister the name is unknown and gives GenericFailure. The finally block
            // unregisters again, so a repeat call has to be harmless.
            Assert.Equal(CCommandExecResults.GenericFailure, UConsoleDB.ExecuteFromInput("test_say x"));
        }
        finally
        {
            say.Unregister();
            editor.Unregister();
        }
    }

    [Fact]
    public void A_variable_raises_its_change_with_the_old_value_and_a_handler_can_revert_it_silently()
    {
        // The variable starts at 1.
        CVar cvar = new CVar("test_range", "0 or 1", 1);
        int raised = 0, oldValue = -1;
        cvar.CVarValueChanged += (old, changed) =>
        {
            raised++;
            oldValue = old.iVal;
            // The handler runs with the new value already set. Writing the old value back with
            // false reverts it without raising the change again: 0 → 7 raises once with old value
            // 0 and leaves 0, so raised only reaches 2.
            if (!ConsoleManager.ValidateCVar_iVal(changed, 0, 1))
                changed.SetValue(old.iVal, false);
        };
        try
        {
            UConsoleDB.ExecuteFromInput("test_range 0");
            Assert.Equal((1, 1, 0), (raised, oldValue, cvar.iVal));

            UConsoleDB.ExecuteFromInput("test_range 7");
            Assert.Equal((2, 0, 0), (raised, oldValue, cvar.iVal));
            Assert.Contains(Log, l => l.Contains("7 is not a valid value for test_range"));

            // A fractional value is kept in fVal. The handler checks only iVal.
            UConsoleDB.ExecuteFromInput("test_range 0.5");
            Assert.Equal(0.5f, cvar.fVal);
        }
        finally
        {
            cvar.Unregister();
        }
    }
}

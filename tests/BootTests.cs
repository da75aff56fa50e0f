using System.Collections.Generic;
using System.IO;
using ProjectX;
using SELDELOR.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void The_start_reaches_the_splash_and_its_loading_screen_keeping_the_boot_managers_with_the_console_answering_and_its_network_manager_hosting()
    {
        var shown = new List<bool>();
        // The handler is kept in a local so that the removal through undo names the same delegate
        // that was added to the static event.
        ProjectX.UI.XUILoadingScreenManager.UILoadingScreenEnabledHandler onShown = shown.Add;
        ProjectX.UI.XUILoadingScreenManager.UILoadingScreenEnabled += onShown;
        undo.Add(() => ProjectX.UI.XUILoadingScreenManager.UILoadingScreenEnabled -= onShown);

        BootScene.Load();
        // The boot scene's root objects are captured right after the load, before the switch to
        // the splash scene, so the check further down can show they survived it.
        GameObject[] persistent = GameObject.Find("UNetManager").scene.GetRootGameObjects();
        // This waits at most 1200 frames for the loading screen to report itself shown. A boot
        // that never shows it fails the assertions below instead of hanging the test.
        for (int i = 0; i < 1200 && !shown.Contains(true); i++) Frames();

        Assert.Equal(BootScene.SplashSceneName, SceneManager.GetActiveScene().name);
        Assert.Contains(true, shown);
        // Unity's overloaded == reports a destroyed object as null, so this checks that every
        // captured root object still exists.
        Assert.All(persistent, go => Assert.True(go != null));
        Assert.Equal(CCommandExecResults.Success, UConsoleDB.ExecuteFromInput("help"));
        // The help listing goes to Log. A line starting with next_level shows that the boot
        // registered that command.
        Assert.Contains(Log, l => l.StartsWith("next_level"));

        // Its network manager hosts a listen game that a client of this process joins; every level offered has a name.
        ProjectX.Networking.UNetManager net = ProjectX.Networking.UNetManager.Instance;
        // Port 7868 is the same port the client joins on below.
        Assert.True(net.CreateGame(7868, ServerType.Listen, "Engineering", "Test", ProjectX.Levels.LevelType.Engineering, 0, ""));
        net.StartGame();
        Frames(5);
        UnityEngine.Networking.NetworkClient remote = Join(frames: 5, port: 7868);
        Assert.True(net.IsClientConnected());
        Assert.True(remote.isConnected);
        Assert.Equal(2, ((System.Collections.ICollection)Get(net, "waitingToJoin")).Count);   // both approved, waiting for the level
        Assert.All(ProjectX.Levels.LevelManager.Instance.GetAvailableLevelTypes(), l => Assert.NotEmpty(ProjectX.Levels.LevelManager.Instance.GetLevelLocalisedName(l)));
    }

    [Fact]
    public void Game_config_takes_the_region_from_the_line_after_its_key()
    {
        // The config file sits in the parent of the data folder, so the data folder is created
        // first and the path through .. exists.
        Directory.CreateDirectory(Application.dataPath);
        // The value sits on the line after the key, not beside it. A comment line comes first to
        // show that lines before the key do not disturb the lookup.
        File.WriteAllLines(Path.Combine(Application.dataPath, "..", "game_config.txt"), new[] { "# settings", "region", "eu-west-1" });

        GameConfig config = Create<GameConfig>();
        // One frame lets the component's start-up read of the file run.
        Frames(1);

        Assert.Equal("eu-west-1", config.awsRegionOverride);
    }

    [Fact]
    public void A_manager_asked_for_before_its_scene_object_exists_is_made_once()
    {
        // No GameConfig exists yet, so asking for Instance creates one. A second lookup through
        // the generic singleton must return the same object, not make another.
        GameConfig first = GameConfig.Instance;
        Assert.NotNull(first);
        Assert.Same(first, SELDELOR.Utils.Singleton<GameConfig>.Instance);
        Assert.Single(Object.FindObjectsOfType<GameConfig>());

        // Unity destroys the object only at the end of the frame. The frame is needed before
        // Instance sees it gone and makes a fresh one.
        Object.Destroy(first.gameObject);
        Frames(1);
        Assert.NotSame(first, GameConfig.Instance);
    }

    class Debuggable : DebugManager.IDebugBasic
    {
        public bool DebugEnabled { get; set; }
    }

    [Fact]
    public void A_debug_toggle_is_a_console_command_that_sets_flips_and_reads_the_flag()
    {
        Debuggable target = new Debuggable();
        DebugManager.Instance.RegisterDebugger("test_toggle_debug", target);
        try
        {
            UConsoleDB.ExecuteFromInput("test_toggle_debug on");
            Assert.True(target.DebugEnabled);
            UConsoleDB.ExecuteFromInput("test_toggle_debug off");
            Assert.False(target.DebugEnabled);
            // With no argument, the command flips the flag.
            UConsoleDB.ExecuteFromInput("test_toggle_debug");
            Assert.True(target.DebugEnabled);
        }
        finally
        {
            // The toggle is removed in finally so that a failed assert does not leave the command
            // registered for later tests. After removal the word is unknown, which gives
            // GenericFailure.
            DebugManager.Instance.RemoveDebugger("test_toggle_debug", target);
        }
        Assert.Equal(CCommandExecResults.GenericFailure, UConsoleDB.ExecuteFromInput("test_toggle_debug on"));
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareBex.UIListView;
using I2.Loc;
using ProjectX;
using ProjectX.Chat;
using ProjectX.Controls;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Localisation;
using ProjectX.Networking;
using ProjectX.Player;
using ProjectX.Ragdoll;
using ProjectX.UI;
using ProjectX.XAnalytics;
using SELDELOR.UI;
using SELDELOR.UI.SceneManagement;
using ServerConfigList;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Object = UnityEngine.Object;

/// <summary>
/// The game's screens and what they drive: the list view and its
/// rows built from code-made prefabs, key bindings in localised text and their remapping, the
/// server-config dropdown, chat over a listen host, analytics events, the pause menu and the help pages.
/// </summary>
public class ScreensTests : GameTest
{
    /// <summary>
    /// The listen host opens this port and the remote client in the chat test joins it, so both
    /// sides must use this one value.
    /// </summary>
    const int Port = 7860;
    public ScreensTests()
    {
        // Loads the term table so lookups such as "Hints/HintClose" resolve to their English text.
        LocalizationManager.LoadCsv(LocalisationTests.TermFile());
    }

    /// <summary>
    /// Returns the names of sound events posted after the first `from` ones; read the count before
    /// acting so earlier sounds in the shared log are skipped.
    /// </summary>
    static string[] PostedSince(int from) => AkSoundEngine.PostedEvents.Skip(from).Select(e => e.eventName).ToArray();

    /// <summary>
    /// Presses the button as a submit would, with no pointer or event system involved.
    /// </summary>
    static void Click(Button button) => button.OnSubmit(null);

    // ---- the help screen ----

    [Fact]
    public void The_help_screen_pages_on_within_its_ends_and_starts_again_on_page_one_when_reentered()
    {
        // Built inactive so the serialized fields are set before the component's enable logic
        // runs; activating it at the end runs that logic with them in place.
        GameObject go = new GameObject("Help");
        go.SetActive(false);
        var pages = Enumerable.Range(1, 3).Select(i => Child(go, "Page" + i)).ToList();
        TextMeshProUGUI counter = Child(go, "Counter").AddComponent<TextMeshProUGUI>();
        Button next = Child(go, "Next").AddComponent<Button>(), previous = Child(go, "Previous").AddComponent<Button>();
        next.gameObject.AddComponent<Animator>();
        previous.gameObject.AddComponent<Animator>();
        UIHelpScreen help = go.AddComponent<UIHelpScreen>();
        Set(help, "helpPages", pages);
        Set(help, "currentPageText", counter);
        Set(help, "nextPageButton", next);
        Set(help, "previousPageButton", previous);
        go.SetActive(true);

        // On enable it shows the first of three pages, with only Next usable.
        Assert.Equal("Page 1 of 3", counter.text);
        Assert.Equal((true, false), (next.interactable, previous.interactable));
        help.NextPage();
        help.NextPage();
        help.NextPage();                                              // past the end: stays on the last page
        Assert.Equal("Page 3 of 3", counter.text);
        // Only the current page is active.
        Assert.Equal(new[] { false, false, true }, pages.Select(p => p.activeSelf));
        Assert.Equal((false, true), (next.interactable, previous.interactable));

        // A UI scene change involving the help screen's scene sends it back to page one.
        UISceneManager.OnUISceneChanged(SceneManager.CreateScene("Screen_Pause"), go.scene);
        Assert.Equal("Page 1 of 3", counter.text);
        Assert.Equal(new[] { true, false, false }, pages.Select(p => p.activeSelf));
        help.PreviousPage();                                          // before the start: stays on page one
        Assert.Equal((true, false), (next.interactable, previous.interactable));
    }

    // ---- the pause menu ----

    static PopupData PopupAsset(UIPopupBox.PopupType type, string title)
    {
        PopupData data = ScriptableObject.CreateInstance<PopupData>();
        data.info = new UIPopupBox.PopupInfo { type = type, titleText = title };
        return data;
    }

    /// <summary>The boot scene's loading-screen manager with a main-menu screen.</summary>
    static XUILoadingScreenManager LoadingScreens()
    {
        // The inactive holder keeps the template out of the live hierarchy, as a prefab asset
        // would be.
        GameObject holder = new GameObject("Template (asset)");
        holder.SetActive(false);
        GameObject go = Child(holder, "LoadingScreenTemplate");
        go.AddComponent<CanvasGroup>();
        UILoadingScreenTemplate template = go.AddComponent<UILoadingScreenTemplate>();
        Set(template, "titleTMP", Child(go, "Title").AddComponent<TextMeshProUGUI>());
        Set(template, "detailsTMP", Child(go, "Details").AddComponent<TextMeshProUGUI>());
        Set(template, "backgroundImage", Child(go, "Background").AddComponent<Image>());
        var basic = ScriptableObject.CreateInstance<UILoadingScreenBasicData>();
        // The only basic entry is the main-menu screen, so the exit to the menu can only show this
        // one.
        basic.data = new List<UILoadingScreenBasicDataItem> { new UILoadingScreenBasicDataItem { type = UILoadingScreenBasicType.MainMenu, template = template, titleText = "UIButton/CancelButton", fadeSpeedOverride = 0.1f } };
        var levels = ScriptableObject.CreateInstance<XUILoadingScreenLevelData>();
        // No level-specific loading screens.
        levels.data = new List<XUILoadingScreenLevelDataItem>();
        return Create<XUILoadingScreenManager>(null, ("hookTransform", new GameObject("Hook").transform), ("basicData", basic), ("levelData", levels));
    }

    [Fact]
    public void The_pause_menu_marks_the_player_paused_while_open_and_its_exit_goes_back_through_the_main_menu_screen()
    {
        XUILoadingScreenManager screens = LoadingScreens();
        UIPopupBox popup = Popup(out Button[] buttons, out TextMeshProUGUI title);
        UIPauseMenu pause = Create<UIPauseMenu>(null, ("popup", popup),
            ("exitMenuPopupData", PopupAsset(UIPopupBox.PopupType.Choice, "Menu/ExitTitle")),
            ("exitDesktopPopupData", PopupAsset(UIPopupBox.PopupType.Choice, "Menu/QuitTitle")));
        Scene hud = SceneManager.CreateScene("Screen_HUD");
        // Counted before the menu opens so only this test's sounds are checked.
        int from = AkSoundEngine.PostedEvents.Count;

        // Showing the pause panel over the HUD marks the local player paused and plays the menu-in
        // sound.
        UISceneManager.OnUIScenePanelChanged(hud, pause.gameObject.scene);
        Assert.True(ProjectX.Console.ConsoleManager.Instance.LocalInPauseMenu);
        Assert.Equal(new[] { "PLAY_ESCMENUIN" }, PostedSince(from));

        pause.OpenExitMenuPopup();
        Assert.Equal("Menu/ExitTitle", title.text);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.UIScenePanelHidden), true);   // the panel is closed
        Assert.False(ProjectX.Console.ConsoleManager.Instance.LocalInPauseMenu);
        // Hiding the panel also closes a popup left open on it.
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(new[] { "PLAY_ESCMENUIN", "PLAY_ESCMENUOUT" }, PostedSince(from));

        UISceneManager.OnUIScenePanelChanged(hud, pause.gameObject.scene);
        pause.OpenExitMenuPopup();
        Assert.False(screens.LoadingScreenActive());
        // The first choice button confirms the exit.
        Click(buttons[0]);
        Assert.True(screens.LoadingScreenActive());                   // leaving for the main menu

        pause.OpenExitDesktopPopup();
        Click(buttons[1]);                                            // cancel
        // Cancel requests nothing; only the confirm button asks to quit.
        Assert.False(EngineLoop.QuitRequested);
        pause.OpenExitDesktopPopup();
        Click(buttons[0]);
        Assert.True(EngineLoop.QuitRequested);
    }

    // ---- key glyphs in localised text ----

    [Fact]
    public void Localised_text_shows_the_key_bound_to_the_action_now_and_nothing_once_the_provider_is_off()
    {
        Create<RewiredUtils>();
        // The default provider answers for any controller, which is why the attack action shows a
        // mouse button.
        var any = Create<KeybindingLocalisationParameters>("AnyControllerKeys");
        // The second provider is limited by a non-public nested enum, so its value is built
        // through reflection.
        Create<KeybindingLocalisationParameters>("KeyboardKeys", ("inputControllerType", Enum.ToObject(typeof(KeybindingLocalisationParameters).GetNestedType("InputControllerType", System.Reflection.BindingFlags.NonPublic), 1)));
        // Parameters must be applied, or the {[...]} placeholders stay in the text.
        string Text(string term) => LocalizationManager.GetTranslation(term, applyParameters: true);

        Assert.Equal("Press H to close hints", Text("Hints/HintClose"));
        Assert.Equal("Attack: Left Mouse Button", LocalizationManager.ApplyParameters("Attack: {[Input_Attack]}", null));   // no key: the mouse button

        // Player 0's keyboard map in the "Default" category and layout.
        Rewired.ControllerMap keys = Rewired.ReInput.players.GetPlayer(0).controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, "Default", "Default");
        Rewired.ActionElementMap hint = keys.ElementMapsWithAction(RewiredConsts.Action.Close_Hint)[0];
        // Reusing the existing element map id replaces the close-hint binding instead of adding a
        // second key for it.
        keys.ReplaceOrCreateElementMap(new Rewired.ElementAssignment { elementMapId = hint.id, actionId = hint.actionId, elementType = Rewired.ControllerElementType.Button,
            elementIdentifierId = (int)KeyCode.F1, keyboardKey = KeyCode.F1 });
        // The text follows the new binding with no re-localising step.
        Assert.Equal("Press F1 to close hints", Text("Hints/HintClose"));

        any.enabled = false;
        Assert.Equal("Attack: {[Input_Attack]}", LocalizationManager.ApplyParameters("Attack: {[Input_Attack]}", null));   // the keyboard-only one has none
        Assert.Equal("Press F1 to close hints", Text("Hints/HintClose"));
        // Destroy takes effect at the end of the frame, so a frame passes before the provider is
        // gone.
        Object.Destroy(LocalizationManager.ParamManagers.OfType<KeybindingLocalisationParameters>().Single().gameObject);
        Frames(1);
        // With no provider left, the placeholder is shown as written.
        Assert.Equal("Press {[Input_Close_Hints]} to close hints", Text("Hints/HintClose"));
    }

    // ---- analytics ----

    [Fact]
    public void Analytics_sends_the_device_once_Steam_is_up_and_the_game_start_typed_by_its_config_unless_switched_off()
    {
        // Kept so the undo step can restore it.
        string dirBefore = Environment.GetEnvironmentVariable("STEAM_STATS_DIR");
        // Steam starts down whatever an earlier test left running.
        Steamworks.SteamAPI.Shutdown();
        // Registered before the variable changes, so the cleanup runs even if an assertion fails.
        undo.Add(() => { Steamworks.SteamAPI.Shutdown(); Environment.SetEnvironmentVariable("STEAM_STATS_DIR", dirBefore); });
        // Steam's stats go under this test's folder.
        Environment.SetEnvironmentVariable("STEAM_STATS_DIR", Path.Combine(Folder, "steam"));
        var levels = ScriptableObject.CreateInstance<LevelsData>();
        levels.levelData = new List<LevelData>();
        Create<LevelManager>("LevelManager", ("levelsData", levels));
        ServerConfig preset = ScriptableObject.CreateInstance<ServerConfig>();
        ServerConfigManager servers = Create<ServerConfigManager>(null, ("serverConfigPresets", new[] { preset }));
        // A copy of the only preset, so the first game start counts as quick play.
        servers.CurrentServerConfig = Object.Instantiate(preset);
        AnalyticsManager analytics = Create<AnalyticsManager>();
        string[] Sent() => Log.Where(l => l.StartsWith("Analytics event '")).ToArray();

        // Five seconds without Steam: the device event is held back.
        for (int i = 0; i < 5; i++) EngineLoop.Step(1f);
        Assert.Empty(Sent());                                         // waits for Steam (the country)
        Create<SteamManager>();
        for (int i = 0; i < 3; i++) EngineLoop.Step(1f);
        // Sent exactly once, even after further steps.
        string device = Assert.Single(Sent());
        Assert.StartsWith("Analytics event 'detailed_device_info':", device);
        Assert.Contains(" country=", device);

        analytics.SendGameStart();
        Assert.StartsWith("Analytics event 'game_start':", Sent().Last());
        Assert.Contains(" game_type=quickplay", Sent().Last());
        // Any setting that differs from the preset makes the game custom.
        servers.CurrentServerConfig.numberOfBots = 5;
        analytics.SendGameStart();
        Assert.Contains(" game_type=custom", Sent().Last());
        Assert.Contains(" num_bots=0", Sent().Last());

        UConsoleDB.ExecuteFromInput("send_analytics off");
        analytics.SendGameStart();
        // The device event and two game starts; the third game start is not sent.
        Assert.Equal(3, Sent().Length);
    }

    // ---- chat ----

    /// <summary>The boot scene's network objects and a "Lobby" level; the listen host started as LevelManager does.</summary>
    static UNetManager Host()
    {
        LobbyLevel(2);
        Create<ServerConfigManager>().CurrentServerConfig = ScriptableObject.CreateInstance<ServerConfig>();
        NetworkMessageData messageData = ScriptableObject.CreateInstance<NetworkMessageData>();
        messageData.messageDatas = new List<NetworkMessageData.MessageData>();
        UNetManager net = NetworkManagerObject(messageData);
        // Frames for the network manager to start before a game is created.
        Frames(2);
        Assert.True(net.CreateGame(Port, ServerType.Listen, "Lobby", "Test", LevelType.None, 0, ""));
        net.StartGame();
        Frames(3);
        // Marked ready last, after the started game has had frames; the caller joins right after
        // this returns.
        net.SetGameReadyForPlayersToConnect(true);
        return net;
    }

    [Fact]
    public void Chat_typed_on_the_host_or_by_a_client_as_itself_reaches_everyone_and_a_forged_sender_or_a_draft_does_not()
    {
        Host();
        var atRemote = new List<(uint, string)>();
        // The remote unwraps each generic message to its chat record and keeps sender and text.
        NetworkClient remote = Join(port: Port, listen: r => r.RegisterHandler((short)FavourNetworkMsgType.GenericMessage, m =>
        {
            ChatRecord record = (ChatRecord)Get(GenericMessage.ReadData(m.ReadMessage<ByteMessage>().data), "chatInfo");
            atRemote.Add((record.PlayerID, record.Message));
        }));
        // The host's own player ID, and the one the server gave the remote client's player.
        uint hostPlayer = PlayerManager.Instance.LocalPlayerID;
        uint remotePlayer = NetworkServer.connections[remote.connection.connectionId].playerControllers[0].gameObject.GetComponent<XPlayer>().PlayerID;

        Create<ChatManager>();
        GameObject chat = new GameObject("Chat");
        // Inactive while its fields are set, as with the help screen.
        chat.SetActive(false);
        TMP_InputField field = Child(chat, "Input").AddComponent<TMP_InputField>();
        GameObject box = Child(chat, "Box"), prompt = Child(chat, "Prompt");
        UIChat ui = chat.AddComponent<UIChat>();
        Set(ui, "inputField", field);
        Set(ui, "chatBox", box);
        Set(ui, "chatPrompt", prompt);
        chat.SetActive(true);
        var atHost = new List<(uint, string)>();
        On<uint, string>(EventID.ChatMessage, (id, text) => atHost.Add((id, text)));
        void Enable(bool on) => EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ChatEnable), on);
        // Chat starts hidden.
        Assert.False(field.gameObject.activeSelf || box.activeSelf);

        Enable(true);
        Assert.True(field.gameObject.activeSelf && box.activeSelf && !prompt.activeSelf);
        field.text = "hello all";
        Enable(false);                                                // closing sends
        Frames(3);
        // The host's line reaches both ends under the host's ID.
        Assert.Equal(new[] { (hostPlayer, "hello all") }, atHost);
        Assert.Equal(new[] { (hostPlayer, "hello all") }, atRemote);

        // Any sender ID can be written into the record, so the host has to check it against the
        // connection it came from.
        void SendAs(uint sender, string text) => remote.Send((short)FavourNetworkMsgType.GenericMessage, ByteMessage.GetByteMessage(new ChatMessage(new ChatRecord(sender, text))));
        SendAs(hostPlayer, "I am the host");                          // forged: dropped by the host
        SendAs(remotePlayer, "hi");
        Frames(4);
        Assert.Equal((remotePlayer, "hi"), atHost.Last());
        Assert.Equal((remotePlayer, "hi"), atRemote.Last());
        // Two lines only, which shows the forged one was dropped.
        Assert.Equal(2, atHost.Count);

        Enable(true);
        field.text = "a draft";
        // A UI scene change while the chat is open and holds a draft.
        UISceneManager.OnUISceneChanged(SceneManager.CreateScene("Screen_HUD"), SceneManager.CreateScene("Screen_Pause"));
        Enable(false);
        Frames(3);
        Assert.Equal(2, atHost.Count);                                // a scene change discards the draft
        Assert.False(field.gameObject.activeSelf);
    }

    // ---- the list view ----

    /// <summary>The create-server screen's list view over a server config, with every row prefab made in code; it builds its rows on its first frame.</summary>
    static ServerConfigListView ListView(ServerConfig data)
    {
        // The "Server" category prefixes each row's title term, as in "Server/serverName".
        var view = Create<ServerConfigListView>("ServerConfigListView", RowPrefabs().Concat(new (string, object)[] { ("data", data), ("localisationCategory", "Server") }).ToArray());
        // Rows are built on the first frame, so callers can read them on return.
        Frames(1);
        return view;
    }

    /// <summary>A config asset as the editor holds one: its winning score inside the slider's range (the class default, 15, is below it).</summary>
    static ServerConfig Config()
    {
        ServerConfig config = ScriptableObject.CreateInstance<ServerConfig>();
        config.winningScore = 50;
        return config;
    }

    static LevelManager Levels(params LevelType[] types)
    {
        var levels = ScriptableObject.CreateInstance<LevelsData>();
        // Each level gets a type and a "Server/" name term; the map dropdown shows their
        // translations, such as "Upper Class".
        levels.levelData = types.Select(t => { var l = new LevelData(); Set(l, "levelType", t); Set(l, "nameToken", "Server/" + t); return l; }).ToList();
        return Create<LevelManager>("LevelManager", ("levelsData", levels));
    }

    [Fact]
    public void The_list_view_builds_a_row_per_field_by_its_type_under_its_category_and_rows_follow_their_dependencies()
    {
        // Two levels, so the map dropdown has two options in this order.
        Levels(LevelType.Dancehall, LevelType.UpperClass);
        ServerConfig preset = ScriptableObject.CreateInstance<ServerConfig>();
        Create<ServerConfigManager>(null, ("serverConfigPresets", new[] { preset }));
        ServerConfig data = ScriptableObject.CreateInstance<ServerConfig>();
        data.serverName = "Friday";
        ServerConfigListView view = ListView(data);
        // Inactive rows are included, since categories start closed.
        UIListViewElement[] rows = view.GetComponentsInChildren<UIListViewElement>(true);
        UIListViewElement RowOf(string field) => rows.Single(r => r.fieldName == field);
        UIListViewTitleElement[] titles = view.GetComponentsInChildren<UIListViewTitleElement>(true);

        Assert.Equal(new[] { "Server/ServerValues", "Server/Maps", "Server/GameSettings" }, titles.Select(t => ((Localize)Get(t, "TextLocalisationElement")).Term));
        Assert.IsType<UIListViewDropdownElement>(RowOf("serverType"));
        Assert.IsType<UIListViewInputElement>(RowOf("serverName"));
        Assert.IsType<UIListViewSliderElement>(RowOf("lobbyCountdownSecs"));
        Assert.IsType<UIListViewToggleElement>(RowOf("mapCycle"));
        Assert.IsType<UIListViewDropdownElement>(RowOf("map"));
        Assert.Equal("Friday", RowOf("serverName").GetValue());
        Assert.Equal("Server/serverName", RowOf("serverName").TitleLocalisation.Term);
        Assert.Equal(new[] { "Dancehall", "Upper Class" }, ((UIListViewDropdownElement)RowOf("map")).tmpDropdownField.options.Select(o => o.text));
        // The lobby countdown slider runs from 15 to 300 seconds.
        Assert.Equal(new[] { 15f, 300f }, new[] { ((UIListViewSliderElement)RowOf("lobbyCountdownSecs")).sliderField.minValue, ((UIListViewSliderElement)RowOf("lobbyCountdownSecs")).sliderField.maxValue });

        Assert.True(RowOf("serverPort").IsInteractable());            // Listen: the port is the player's
        Assert.True(RowOf("gameCountdownMins").IsInteractable());     // a round on time
        Assert.False(RowOf("winningScore").IsInteractable());
        ((UIListViewDropdownElement)RowOf("serverType")).tmpDropdownField.value = 1;     // LAN
        ((UIListViewDropdownElement)RowOf("gameEndCondition")).tmpDropdownField.value = 1;   // to a score
        Assert.False(RowOf("serverPort").IsInteractable());
        Assert.False(RowOf("gameCountdownMins").IsInteractable());
        Assert.True(RowOf("winningScore").IsInteractable());

        Assert.False(RowOf("serverName").gameObject.activeSelf);      // categories start closed
        titles[0].OnClick();
        Assert.True(RowOf("serverName").gameObject.activeSelf);
        titles[2].OnClick();                                          // one open at a time
        Assert.False(RowOf("serverName").gameObject.activeSelf);
        Assert.True(RowOf("winningScore").gameObject.activeSelf);

        // True while the rows hold values the data does not.
        Assert.True(view.CompareDataToUIElements());
        view.ManagerHoldServerData();
        // The enum choices are written back as their int values.
        Assert.Equal(((int)ServerConfig.ServerType.LAN, (int)ServerConfig.GameEndCondition.Score), (data.serverType, data.gameEndCondition));
        Assert.False(view.CompareDataToUIElements());
    }

    // ---- server config presets ----

    [Fact]
    public void The_presets_dropdown_lists_presets_then_saved_configs_selects_the_last_used_and_asks_before_dropping_changes()
    {
        Levels(LevelType.Dancehall, LevelType.UpperClass);
        ServerConfig dancehall = Config(), engineering = Config();
        dancehall.name = "Dancehall";
        engineering.name = "Engineering";
        ServerConfigManager manager = Create<ServerConfigManager>(null, ("serverConfigPresets", new[] { dancehall, engineering }),
            ("loseDataPopupData", PopupAsset(UIPopupBox.PopupType.Choice, "Menu/LoseChanges")));
        // The path is joined by concatenation, so it must end in a separator.
        string dir = ServerConfigManager.ServerConfigUserPath;
        Directory.CreateDirectory(dir);
        ServerConfig saved = Config();
        saved.serverName = "Friday Night";
        File.WriteAllText(dir + "Friday.json", JsonUtility.ToJson(saved));
        // The same object is written again under another file with a new name.
        saved.serverName = "Zed's";
        File.WriteAllText(dir + "Zed.json", JsonUtility.ToJson(saved));
        // A file that is not JSON is left out of the dropdown.
        File.WriteAllText(dir + "notes.txt", "not a config");
        UserPrefs.SetLastUsedServerConfig("Friday");
        ServerConfigListView view = ListView(Config());
        GameObject go = new GameObject("PresetsDropdown");
        go.SetActive(false);
        TMP_Dropdown dropdown = Child(go, "Dropdown").AddComponent<TMP_Dropdown>();
        go.AddComponent<ServerConfigPresetsDropdown>();
        go.SetActive(true);
        var popups = new List<UIPopupBox.PopupButtonDelegate>();
        // Keeps the confirm callback of every popup that would be shown.
        manager.SetupPopup += (info, one, two, three) => popups.Add(one);
        Scene menu = SceneManager.CreateScene("Screen_MainMenu");

        // Entering the main menu fills the dropdown: presets marked "* ", then the saved files by
        // name.
        UISceneManager.OnUISceneChanged(menu, go.scene);
        Assert.Equal(new[] { "* Dancehall", "* Engineering", "Friday", "Zed" }, dropdown.options.Select(o => o.text));
        // Index 2 is "Friday", after the two presets.
        Assert.Equal(2, dropdown.value);
        Assert.Equal("Friday Night", view.data.serverName);           // the last used one is loaded into the screen
        Assert.Empty(popups);

        ((TMP_InputField)((UIListViewInputElement)view.GetComponentsInChildren<UIListViewElement>(true).Single(r => r.fieldName == "serverName")).tmpInputField).text = "edited";
        dropdown.value = 3;
        Assert.Single(popups);                                        // unsaved changes: asked first
        Assert.Equal("Friday Night", view.data.serverName);
        // Confirming drops the edit and loads the chosen config.
        popups[0](null);
        Assert.Equal("Zed's", view.data.serverName);
        dropdown.value = 0;                                           // nothing changed: switched at once
        Assert.Single(popups);
        // Preset 0 has an empty server name.
        Assert.Equal(string.Empty, view.data.serverName);

        // Leaving the menu drops the saved configs and keeps the presets.
        UISceneManager.OnUISceneChanged(go.scene, menu);
        Assert.Equal(new[] { "* Dancehall", "* Engineering" }, dropdown.options.Select(o => o.text));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrareBex.Achievements;
using BrareBex.Utils;
using I2.Loc;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Hints;
using ProjectX.Levels;
using ProjectX.UI;
using SELDELOR.Audio;
using SELDELOR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

/// <summary>
/// The front end: the game's menus, loading
/// screens, popups, banners, chat, profile statistics, analytics and music, built as the boot and UI
/// scenes hold them and driven through the calls and events the program uses.
/// </summary>
public class FrontEndTests : GameTest
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test loads the term file. Terms such as
    /// "Help/PageNumber" then resolve to their localised text.
    /// </summary>
    public FrontEndTests()
    {
        LocalizationManager.LoadCsv(LocalisationTests.TermFile());
    }

    /// <summary>Names of the Wwise events posted since the given count.</summary>
    static string[] PostedSince(int from) => AkSoundEngine.PostedEvents.Skip(from).Select(e => e.eventName).ToArray();

    static TextMeshProUGUI Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();

    // ---- patch notes, build label, fade overlay ----

    [Fact]
    public void The_patch_notes_screen_shows_the_PatchNotes_text_asset()
    {
        Resources.Register("PatchNotes", new TextAsset("v1.2: faster menus"));
        TextMeshProUGUI text = Text("PatchNotesText");
        Create<UIPatchNotes>(null, ("patchNotesTMP", text));
        Assert.Equal("v1.2: faster menus", text.text);
    }

    [Fact]
    public void The_menu_build_label_shows_the_game_s_version_in_its_localised_format()
    {
        Version v = typeof(VersionNumber).Assembly.GetName().Version;
        // The expected label uses major.minor.build of the assembly holding VersionNumber. The
        // revision is left out.
        string version = $"{v.Major}.{v.Minor}.{v.Build}";
        TextMeshProUGUI build = Text("Build"), alpha = Text("Alpha");
        Create<VersionNumber>();
        Create<MenuVersionNumber>(null, ("version", build));
        Create<MenuVersionNumber>(null, ("version", alpha), ("isAlpha", true));
        // One frame lets both labels fill in their text.
        Frames(1);
        Assert.Equal("Build: " + version, build.text);
        Assert.Equal("Alpha: " + version, alpha.text);
    }

    [Fact]
    public void The_fade_overlay_fades_to_black_and_back_for_its_own_fade_id_only()
    {
        Image image = new GameObject("Black").AddComponent<Image>();
        Create<FadeBlackUI>(null, ("FadeImg", image));
        Assert.False(image.enabled);

        // This overlay answers only to FadeAll. A FadeHUD fade leaves it untouched however long it
        // runs.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), 0.1f, FadeID.FadeHUD);
        Frames(10);
        Assert.False(image.enabled);                                  // another overlay's fade

        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), 0.1f, FadeID.FadeAll);
        Assert.True(image.enabled);
        Assert.Equal(Color.clear, image.color);
        Frames(3);
        Assert.True(image.color.a > 0f && image.color.a < 1f);        // part way
        Frames(6);
        Assert.Equal(Color.black, image.color);

        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIUp), 0.1f, FadeID.FadeAll);
        Frames(3);
        Assert.True(image.enabled && image.color.a < 1f);
        Frames(6);
        Assert.False(image.enabled);                                  // faded up: cleared and hidden

        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), 0.1f, FadeID.FadeAll);
        Frames(3);
        // A reset in the middle of a fade clears the colour and hides the image at once.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIReset), FadeID.FadeAll);
        Assert.False(image.enabled);
        Assert.Equal(Color.clear, image.color);
    }

    // ---- sound banks and music ----

    [Fact]
    public void Common_banks_load_once_and_unload_once_and_music_is_not_layered()
    {
        AudioManager audio = Create<AudioManager>(null, ("commonSoundBanks", new List<string> { "FE_Common", "FE_Voices" }));
        // Unloading with nothing loaded must not log an "unable to" line, which is checked below.
        audio.UnloadCommonSoundBanks();                               // nothing loaded yet: no unload
        audio.LoadCommonSoundBanks();
        // The second load must not load the banks again: a single unload below clears them both.
        audio.LoadCommonSoundBanks();
        Assert.True(AkSoundEngine.IsBankLoaded("FE_Common") && AkSoundEngine.IsBankLoaded("FE_Voices"));
        audio.UnloadCommonSoundBanks();
        Assert.False(AkSoundEngine.IsBankLoaded("FE_Common") || AkSoundEngine.IsBankLoaded("FE_Voices"));
        Assert.DoesNotContain(Log, l => l.Contains("unable to"));

        AudioMusicManager music = Create<AudioMusicManager>();
        int from = AkSoundEngine.PostedEvents.Count;
        music.PlayMenuMusic();
        music.PlayMenuMusic();
        music.StopMenuMusic();
        music.PlayMenuMusic();
        music.PlayInGameMusic();
        music.PlayInGameMusic();
        music.StopInGameMusic();
        // Playing music that is already playing posts nothing. A stop followed by a play posts
        // again. Every event is posted on the music manager's own game object.
        Assert.Equal(new[] { "PLAY_MENUMUSIC", "STOP_MENUMUSIC", "PLAY_MENUMUSIC", "PLAY_INGAMEMUSIC", "STOP_INGAMEMUSIC" }, PostedSince(from));
        Assert.All(AkSoundEngine.PostedEvents.Skip(from), e => Assert.Same(music.gameObject, e.gameObject));
    }

    // ---- hints ----

    static ContextHintData Hint(HintType type, string text)
    {
        ContextHintData hint = new ContextHintData();
        Set(hint, "hintType", type);
        Set(hint, "hintText", text);
        return hint;
    }

    [Fact]
    public void Turning_hints_off_in_the_settings_hides_the_shown_hint_and_shows_no_more()
    {
        var hints = ScriptableObject.CreateInstance<ContextSensitiveHintData>();
        hints.hintData = new List<ContextHintData> { Hint(HintType.FirstEntry, "Find your quarry"), Hint(HintType.HonourRejoinWarning, "Rejoining costs honour") };
        Create<HintManager>(null, ("hintsData", hints));
        var shown = new List<string>();
        int hidden = 0;
        On<string>(EventID.ShowHint, shown.Add);
        On(EventID.HideHint, () => hidden++);
        void Message(NetworkMessageType type) => EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage),
            new NetworkMessageData.MessageData { messageType = type });

        // Hints have to be made active before the StartGame message shows the first-entry hint.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.UIHintsActive), true);
        Message(NetworkMessageType.StartGame);
        Assert.Equal(new[] { "Find your quarry" }, shown);

        // Turning hints off hides the hint on show once and stores the choice in UserPrefs.
        // Messages after that show nothing.
        SettingsConfigManager.Instance.DisableHints(true);
        Assert.Equal(1, hidden);
        Assert.True(UserPrefs.GetHintsDisabled());
        Message(NetworkMessageType.HonourRejoinWarning);
        Assert.Single(shown);

        // Turning them back on raises no hide, because nothing was on show.
        SettingsConfigManager.Instance.DisableHints(false);
        Assert.Equal(1, hidden);                                      // nothing was on show
        Message(NetworkMessageType.HonourRejoinWarning);
        Assert.Equal("Rejoining costs honour", shown.Last());
    }

    // ---- popups ----

    static void Click(Button button) => button.OnSubmit(null);

    /// <summary>A popup box as the UI scenes hold one: title, body, input field, timer text and three buttons.</summary>
    static UIPopupBox Popup(out Button[] buttons, out TextMeshProUGUI title, out TextMeshProUGUI body, out TMP_InputField input)
    {
        GameObject go = new GameObject("Popup");
        // The popup is built inactive so that UIPopupBox wakes only once its fields are set, when
        // the object is activated at the end. It then closes itself.
        go.SetActive(false);
        GameObject Child(string name) { GameObject c = new GameObject(name); c.transform.SetParent(go.transform, false); return c; }
        buttons = new[] { Child("One").AddComponent<Button>(), Child("Two").AddComponent<Button>(), Child("Three").AddComponent<Button>() };
        title = Child("Title").AddComponent<TextMeshProUGUI>();
        body = Child("Body").AddComponent<TextMeshProUGUI>();
        input = Child("Input").AddComponent<TMP_InputField>();
        UIPopupBox popup = go.AddComponent<UIPopupBox>();
        // These names must match the popup's serialised field names.
        foreach (var (field, value) in new (string, object)[] { ("bottomButtonOne", buttons[0]), ("bottomButtonTwo", buttons[1]), ("bottomButtonThree", buttons[2]),
            ("topTitle", title), ("middleBody", body), ("middleInputField", input), ("fullTimer", Child("Timer").AddComponent<TextMeshProUGUI>()),
            ("fullBody", Child("FullBody").AddComponent<TextMeshProUGUI>()), ("buttonOneLabel", Child("OneLabel").AddComponent<TextMeshProUGUI>()) })
            Set(popup, field, value);
        go.SetActive(true);
        return popup;
    }

    [Fact]
    public void A_popup_shows_its_localised_texts_times_out_to_button_two_and_returns_typed_text_from_button_one()
    {
        // An EventSystem has to exist for the input field to become the selected object.
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        UIPopupBox popup = Popup(out Button[] buttons, out TextMeshProUGUI title, out TextMeshProUGUI body, out TMP_InputField input);
        Assert.False(popup.gameObject.activeSelf);                    // starts closed
        var answers = new List<string>();

        // titleTextFormats fill the term's placeholders: "1" and "3" give "Page 1 of 3".
        // additionalInfo is the timer length, 2 seconds here.
        popup.Setup(new UIPopupBox.PopupInfo { type = UIPopupBox.PopupType.TimerChoice, titleText = "Help/PageNumber", titleTextFormats = new[] { "1", "3" }, additionalInfo = 2f },
            o => answers.Add("one"), o => answers.Add("two:" + (o ?? "null")));
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Page 1 of 3", title.text);
        Assert.False(buttons[2].gameObject.activeSelf);
        EngineLoop.Step(0.5f);
        Assert.Equal("2", body.text);                                 // the countdown in the body
        // Six more steps of 0.3 s bring the total to 0.5 + 1.8 = 2.3 s, past the 2 s timer. Button
        // two's callback is then called with null.
        for (int i = 0; i < 6; i++) EngineLoop.Step(0.3f);
        Assert.Equal(new[] { "two:null" }, answers);                  // the timeout answers with button two

        popup.Setup(new UIPopupBox.PopupInfo { type = UIPopupBox.PopupType.ChoiceInputField, titleText = "UIButton/OkButton" }, o => answers.Add("typed:" + o), null);
        Assert.True(input.gameObject.activeSelf);
        Assert.Same(input.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        input.text = "My Server";
        Click(buttons[0]);
        Assert.Equal("typed:My Server", answers.Last());
        Click(buttons[1]);                                            // no callback: just closes
        Assert.False(popup.gameObject.activeSelf);
        // Closing also clears the input field's text.
        Assert.Equal(string.Empty, input.text);

        // A Confirm popup shows no second button.
        popup.Setup(new UIPopupBox.PopupInfo { type = UIPopupBox.PopupType.Confirm, bodyText = "UIButton/CancelButton" }, o => answers.Add("ok"));
        Assert.Equal("Cancel", body.text);
        Assert.False(buttons[1].gameObject.activeSelf);
        popup.Close();
        Click(buttons[0]);                                            // a closed popup answers nothing
        // The two answers are "two:null" from the timeout and "typed:My Server".
        Assert.Equal(2, answers.Count);
    }

    // ---- the top banner ----

    static NetworkMessageData.MessageData Banner(NetworkMessageType type, MessagePriority priority, NetworkMessageHandler handler = NetworkMessageHandler.TopScreen, params object[] values)
    {
        // Every banner lasts 1 second unless a test changes messageDuration.
        return new NetworkMessageData.MessageData { messageType = type, messageHandler = handler, messagePriority = priority, messageDuration = 1f, values = values };
    }

    [Fact]
    public void The_top_banner_queues_messages_by_priority_and_moves_on_when_each_has_had_its_time()
    {
        GameObject elementObject = new GameObject("NeutralBanner");
        elementObject.SetActive(false);
        Animator animator = new GameObject("Anim").AddComponent<Animator>();
        animator.transform.SetParent(elementObject.transform, false);
        Localize title = new GameObject("Title").AddComponent<Localize>();
        UIMessagePanelInfoElement element = elementObject.AddComponent<UIMessagePanelInfoElement>();
        Set(element, "firstTextLocalizeElements", new[] { title });
        elementObject.SetActive(true);
        Create<UIMessagePanel>(null, ("messageHandler", NetworkMessageHandler.TopScreen),
            ("messageInfoTypes", new List<MessageInfoElement> { new MessageInfoElement { messageInfoType = MessageInfoType.Neutral, uiElement = element } }));
        void Send(NetworkMessageData.MessageData m) => EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ReceivedNetworkMessage), m);
        Frames(1);                                                    // in a game (a start time of 0 means "not timing")

        Send(Banner(NetworkMessageType.StartGame, MessagePriority.None));
        Assert.Equal("HUD/StartGameTitle", title.Term);
        Assert.True(animator.GetBool("Shown"));
        Send(Banner(NetworkMessageType.NewWhim, MessagePriority.Unimportant));              // dropped: the queue is busy
        Send(Banner(NetworkMessageType.QuarryKill, MessagePriority.None, NetworkMessageHandler.TopScreen, 5u, 6u));   // not the local player's kill
        Send(Banner(NetworkMessageType.LostQuarryKilled, MessagePriority.None, NetworkMessageHandler.Secondary));   // another panel's
        Send(Banner(NetworkMessageType.GameIntro, MessagePriority.None));
        Send(Banner(NetworkMessageType.LostHunter, MessagePriority.Important));              // jumps ahead of GameIntro

        var shown = new List<string> { title.Term };
        // 60 steps of 0.3 s make 18 s, enough for each 1 s banner and its hiding. A term is
        // recorded only when it changes.
        for (int i = 0; i < 60; i++)
        {
            EngineLoop.Step(0.3f);
            if (title.Term != shown.Last()) shown.Add(title.Term);
        }
        Assert.Equal(new[] { "HUD/StartGameTitle", "HUD/LostHunterTitle", "HUD/GameIntroTitle" }, shown);
        Assert.False(animator.GetBool("Shown"));                     // the last one has gone

        Send(Banner(NetworkMessageType.NewWhim, MessagePriority.None));
        Send(Banner(NetworkMessageType.StartGame, MessagePriority.None));
        Send(Banner(NetworkMessageType.GameIntro, MessagePriority.Urgent));                  // clears the queue, shows at once
        Assert.Equal("HUD/GameIntroTitle", title.Term);
        for (int i = 0; i < 40; i++) EngineLoop.Step(0.3f);
        Assert.Equal("HUD/GameIntroTitle", title.Term);              // nothing was left queued behind it

        Send(Banner(NetworkMessageType.StartGame, MessagePriority.None));
        for (int i = 0; i < 5; i++) EngineLoop.Step(0.3f);           // its time is up, it is hiding
        var urgent = Banner(NetworkMessageType.GameIntro, MessagePriority.Urgent);
        // With 10 s, the banner is still up after 20 steps (6 s) and gone after 40 steps (12 s).
        urgent.messageDuration = 10f;
        Send(urgent);
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.3f);
        Assert.True(animator.GetBool("Shown"));                      // the earlier hide does not end it
        for (int i = 0; i < 20; i++) EngineLoop.Step(0.3f);
        Assert.False(animator.GetBool("Shown"));                     // it goes when its own time is up
    }

    // ---- loading screens ----

    /// <summary>The bundle loader keeps static state: every test that loads a bundle starts and ends with none.</summary>
    static void ResetBundles()
    {
        // Every private static field is handled. Collections with a Clear method are emptied, and
        // other assignable reference fields are set to null. Readonly, const and value-type fields
        // are left as they are.
        foreach (FieldInfo f in typeof(SELDELOR.Tools.AssetBundles.AssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        {
            object value = f.GetValue(null);
            MethodInfo clear = value?.GetType().GetMethod("Clear", Type.EmptyTypes);
            if (clear != null) clear.Invoke(value, null);
            else if (!f.FieldType.IsValueType && !f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
        }
        // Unity's own loaded bundles are unloaded too, so the same bundle name can load again in a
        // later test.
        AssetBundle.UnloadAllAssetBundles(true);
    }

    /// <summary>A loading screen template prefab (kept inactive, as an asset is).</summary>
    static UILoadingScreenTemplate Template()
    {
        // The holder is inactive, as a prefab asset is. The manager instantiates the template
        // under the hook.
        GameObject holder = new GameObject("Template (asset)");
        holder.SetActive(false);
        GameObject go = new GameObject("LoadingScreenTemplate");
        go.transform.SetParent(holder.transform, false);
        go.AddComponent<CanvasGroup>();
        UILoadingScreenTemplate template = go.AddComponent<UILoadingScreenTemplate>();
        GameObject Child(string name) { GameObject c = new GameObject(name); c.transform.SetParent(go.transform, false); return c; }
        Set(template, "titleTMP", Child("Title").AddComponent<TextMeshProUGUI>());
        Set(template, "detailsTMP", Child("Details").AddComponent<TextMeshProUGUI>());
        Set(template, "backgroundImage", Child("Background").AddComponent<Image>());
        return template;
    }

    static T Item<T>(T item, UILoadingScreenTemplate template, string title) where T : UILoadingScreenAbstractDataItem
    {
        // All items share one template. Title and details both take the same term.
        item.template = template;
        item.titleText = title;
        item.detailsText = title;
        item.fadeSpeedOverride = 0.1f;
        return item;
    }

    /// <summary>The boot scene's loading-screen manager with its basic and per-level screens.</summary>
    static XUILoadingScreenManager LoadingScreens(out Transform hook)
    {
        UILoadingScreenTemplate template = Template();
        var basic = ScriptableObject.CreateInstance<UILoadingScreenBasicData>();
        basic.data = new List<UILoadingScreenBasicDataItem>
        {
            Item(new UILoadingScreenBasicDataItem { type = UILoadingScreenBasicType.MainMenu }, template, "UIButton/CancelButton"),
            Item(new UILoadingScreenBasicDataItem { type = UILoadingScreenBasicType.Searching }, template, "UIButton/ReadyButton"),
        };
        var levels = ScriptableObject.CreateInstance<XUILoadingScreenLevelData>();
        levels.data = new List<XUILoadingScreenLevelDataItem>
        {
            Item(new XUILoadingScreenLevelDataItem { type = LevelType.Dancehall }, template, "HUD/Exposure"),
            Item(new XUILoadingScreenLevelDataItem { type = LevelType.UpperClass }, template, "HUD/Weapon"),
        };
        hook = new GameObject("LoadingScreenHook").transform;
        return Create<XUILoadingScreenManager>(null, ("hookTransform", hook), ("basicData", basic), ("levelData", levels));
    }

    static LevelData Level(LevelType type, string bundle)
    {
        LevelData level = new LevelData();
        Set(level, "levelType", type);
        Set(level, "assetBundleName", bundle);
        Set(level, "assetName", type.ToString());
        return level;
    }

    static LevelManager Levels(params LevelData[] levels)
    {
        var data = ScriptableObject.CreateInstance<LevelsData>();
        data.levelData = new List<LevelData>(levels);
        return Create<LevelManager>("LevelManager", ("levelsData", data));
    }

    /// <summary>The network manager of the boot scene, after its Start has loaded the Splash scene.</summary>
    static ProjectX.Networking.UNetManager Network()
    {
        GameObject go = new GameObject("UNetManager");
        // The boot code looks the manager up by this name and tag. It is built inactive so
        // netDiscovery is set before the manager wakes.
        go.tag = "UNetManager";
        go.SetActive(false);
        var net = go.AddComponent<ProjectX.Networking.UNetManager>();
        net.netDiscovery = go.AddComponent<ProjectX.Networking.NetDiscovery>();
        go.SetActive(true);
        Frames(2);
        return net;
    }

    [Fact]
    public void A_level_loading_screen_loads_the_level_and_banks_and_a_failed_level_returns_through_the_main_menu_screen()
    {
        // Bundles are reset both before the test and after it, through undo.
        ResetBundles();
        undo.Add(ResetBundles);
        Network();
        // No bundle of this name exists, so the level's load fails.
        LevelManager levels = Levels(Level(LevelType.Dancehall, "env_dancehall_missing.ab"));
        Create<AudioManager>(null, ("commonSoundBanks", new List<string> { "FE_Common" }));
        XUILoadingScreenManager screens = LoadingScreens(out Transform hook);
        var enabled = new List<bool>();
        UILoadingScreenManager<XUILoadingScreenManager>.UILoadingScreenEnabledHandler onEnabled = enabled.Add;
        UILoadingScreenManager<XUILoadingScreenManager>.UILoadingScreenEnabled += onEnabled;
        undo.Add(() => UILoadingScreenManager<XUILoadingScreenManager>.UILoadingScreenEnabled -= onEnabled);
        var failed = new List<string>();
        // Each failure records whether the common banks were loaded at that moment.
        On<string, string, Type>(EventID.AssetBundleFailedToLoad, (bundle, id, type) => failed.Add(bundle + (AkSoundEngine.IsBankLoaded("FE_Common") ? " with banks" : "")));

        screens.StartUILoadingScreen(LevelType.Dancehall);
        Assert.True(screens.LoadingScreenActive());
        Assert.Equal(new[] { true }, enabled);
        Assert.Equal("Exposure", hook.GetComponentInChildren<UILoadingScreenTemplate>().GetComponentsInChildren<TextMeshProUGUI>()[0].text);
        Assert.False(AkSoundEngine.IsBankLoaded("FE_Common"));       // not before the screen covers everything

        for (int i = 0; i < 60; i++) Frames(1);
        // Shown: the level's bundle was asked for (it is missing here) with the banks loaded; the level
        // manager gave up and the main-menu screen took over, which drops the level and the banks.
        Assert.Equal(new[] { "env_dancehall_missing.ab with banks" }, failed);
        Assert.False(AkSoundEngine.IsBankLoaded("FE_Common"));
        Assert.Equal(LevelType.None, levels.CurrentLevel);
        Assert.Equal(1, hook.childCount);
        Assert.Equal("Cancel", hook.GetComponentInChildren<UILoadingScreenTemplate>().GetComponentsInChildren<TextMeshProUGUI>()[0].text);
        Assert.True(screens.LoadingScreenActive());

        screens.EndUILoadingScreen();
        // Ten frames let the screen fade out before it reports itself inactive and raises false.
        Frames(10);
        Assert.False(screens.LoadingScreenActive());
        Assert.Equal(new[] { true, false }, enabled);
        // The screen's object is destroyed a frame later, since Unity destroys at the end of a
        // frame.
        Frames(1);
        Assert.Equal(0, hook.childCount);
    }

    // ---- the main menu ----

    /// <summary>Starts a new session: the "seen this session" flags of the first-run popups are static.</summary>
    void NewSession()
    {
        // These flags are private statics, so they are reset through reflection both before the
        // test and after it.
        foreach (string flag in new[] { "helpPopupSeen", "soloPlayPopupSeen" })
            typeof(UserPrefs).GetField(flag, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
    }

    static PopupData PopupAsset(UIPopupBox.PopupType type, string title)
    {
        PopupData data = ScriptableObject.CreateInstance<PopupData>();
        data.info = new UIPopupBox.PopupInfo { type = type, titleText = title };
        return data;
    }

    /// <summary>The main menu scene's menu object (UIMainMenu with UICreateGame beside it) and its two popup boxes.</summary>
    UIMainMenu MainMenu(out UIPopupBox popup, out Button[] popupButtons, out TextMeshProUGUI popupTitle, out UIPopupBox help, out Button[] helpButtons, out TextMeshProUGUI helpTitle)
    {
        popup = Popup(out popupButtons, out popupTitle, out _, out _);
        help = Popup(out helpButtons, out helpTitle, out _, out _);
        Create<ProjectX.Stats.StatsManager>(null, ("playerProfileData", ScriptableObject.CreateInstance<PlayerProfileData>()));   // the boot scene's
        GameObject go = new GameObject("MainMenu");
        // The menu object is built inactive until its popup fields are set.
        go.SetActive(false);
        go.AddComponent<UICreateGame>();
        UIMainMenu menu = go.AddComponent<UIMainMenu>();
        Set(menu, "popup", popup);
        Set(menu, "helpPopup", help);
        Set(menu, "exitPopupData", PopupAsset(UIPopupBox.PopupType.Choice, "Menu/ExitTitle"));
        Set(menu, "helpPopupData", PopupAsset(UIPopupBox.PopupType.ChoiceCustomThreeButtons, "Menu/HelpTitle"));
        Set(menu, "soloPlayPopupData", PopupAsset(UIPopupBox.PopupType.ChoiceCustomButtons, "Menu/SoloPlayTitle"));
        Set(menu, "playerImage", go.AddComponent<RawImage>());
        go.SetActive(true);
        return menu;
    }

    [Fact]
    public void Entering_the_main_menu_plays_its_music_and_offers_help_then_solo_play_once_per_session()
    {
        NewSession();
        undo.Add(NewSession);
        AudioMusicManager music = Create<AudioMusicManager>();
        UIMainMenu menu = MainMenu(out _, out _, out _, out UIPopupBox help, out Button[] buttons, out TextMeshProUGUI title);
        // The cursor is locked and hidden first, to show that entering the menu frees it and shows
        // it.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        int from = AkSoundEngine.PostedEvents.Count;

        // A default scene as the previous one counts as a fresh entry: both musics are stopped and
        // then the menu music plays.
        SELDELOR.UI.SceneManagement.UISceneManager.OnUISceneChanged(default(UnityEngine.SceneManagement.Scene), menu.gameObject.scene);
        Assert.Equal(new[] { "STOP_INGAMEMUSIC", "STOP_MENUMUSIC", "PLAY_MENUMUSIC" }, PostedSince(from));
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        Assert.True(help.gameObject.activeSelf);
        Assert.Equal("Menu/HelpTitle", title.text);

        Click(buttons[1]);                                            // "don't show again": the solo-play offer follows
        Assert.True(UserPrefs.IsHelpPopupDisabled());
        Assert.Equal("Menu/SoloPlayTitle", title.text);
        Click(buttons[1]);                                            // "don't show again"
        Assert.True(UserPrefs.IsSoloPlayPopupDisabled());
        Assert.False(help.gameObject.activeSelf);

        UnityEngine.SceneManagement.Scene options = UnityEngine.SceneManagement.SceneManager.CreateScene("Screen_Options");
        from = AkSoundEngine.PostedEvents.Count;
        // Coming back from Screen_Options neither restarts the music nor shows the popups again.
        SELDELOR.UI.SceneManagement.UISceneManager.OnUISceneChanged(options, menu.gameObject.scene);   // back from another screen
        Assert.Empty(PostedSince(from));                              // the music plays on
        Assert.False(help.gameObject.activeSelf);

        NewSession();                                                 // next start of the game: both were turned off
        SELDELOR.UI.SceneManagement.UISceneManager.OnUISceneChanged(options, menu.gameObject.scene);
        Assert.False(help.gameObject.activeSelf);
    }

    [Fact]
    public void Quit_asks_first_and_quits_the_game_but_not_while_a_loading_screen_shows()
    {
        XUILoadingScreenManager screens = LoadingScreens(out _);
        Levels();
        UIMainMenu menu = MainMenu(out UIPopupBox popup, out Button[] buttons, out TextMeshProUGUI title, out _, out _, out _);
        // While a loading screen shows, OpenExitPopup does nothing.
        screens.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);
        menu.OpenExitPopup();
        Assert.False(popup.gameObject.activeSelf);

        screens.EndUILoadingScreen();
        Frames(10);
        menu.OpenExitPopup();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Menu/ExitTitle", title.text);
        Click(buttons[1]);                                            // cancel
        Assert.False(popup.gameObject.activeSelf || EngineLoop.QuitRequested);
        menu.OpenExitPopup();
        Click(buttons[0]);
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void Solo_play_from_its_popup_hosts_an_arcade_game_on_a_random_map_of_the_default_config()
    {
        NewSession();
        undo.Add(NewSession);
        // The help popup is turned off through its PlayerPrefs key, so solo play is offered first.
        PlayerPrefs.SetInt("helpPopupDisabled", 1);
        Create<AudioMusicManager>();
        LevelManager levels = Levels(Level(LevelType.Dancehall, "env_a.ab"), Level(LevelType.UpperClass, "env_b.ab"));
        XUILoadingScreenManager screens = LoadingScreens(out Transform hook);
        ServerConfigList.ServerConfig defaults = ScriptableObject.CreateInstance<ServerConfigList.ServerConfig>();
        defaults.serverName = "My Game";
        defaults.password = "secret";
        ServerConfigList.ServerConfig other = ScriptableObject.CreateInstance<ServerConfigList.ServerConfig>();
        var servers = Create<ServerConfigList.ServerConfigManager>(null, ("serverConfigPresets", new[] { defaults, other }));
        // The other preset is made current to show that solo play switches to the first preset and
        // empties its name and password.
        servers.CurrentServerConfig = other;
        var started = new List<ServerType>();
        On<ServerType>(EventID.StartServer, started.Add);
        UIMainMenu menu = MainMenu(out _, out _, out _, out UIPopupBox help, out Button[] buttons, out TextMeshProUGUI title);

        SELDELOR.UI.SceneManagement.UISceneManager.OnUISceneChanged(default(UnityEngine.SceneManagement.Scene), menu.gameObject.scene);
        Assert.Equal("Menu/SoloPlayTitle", title.text);               // help is turned off: solo play is offered
        Click(buttons[0]);

        Assert.Equal(new[] { ServerType.Arcade }, started);
        Assert.Same(defaults, servers.CurrentServerConfig);
        Assert.Equal((string.Empty, string.Empty), (defaults.serverName, defaults.password));
        Assert.InRange(defaults.map, 0, 1);
        // The map is a random index into the two levels. This line turns the index into the level
        // expected.
        LevelType map = defaults.map == 0 ? LevelType.Dancehall : LevelType.UpperClass;
        Assert.True(levels.IsHost);
        Assert.Equal(ServerType.Arcade, levels.ServerType);
        Assert.Equal(map, levels.CurrentLevel);
        Assert.True(screens.LoadingScreenActive());                   // the level's loading screen
        Assert.Equal(map == LevelType.Dancehall ? "Exposure" : "Weapon", hook.GetComponentInChildren<UILoadingScreenTemplate>().GetComponentsInChildren<TextMeshProUGUI>()[0].text);
        Assert.False(help.gameObject.activeSelf);
    }

    // ---- leaderboards and loadout statistics ----

    /// <summary>Steam signed in (its stored stats in this test's folder), with the boot scene's achievements manager
    /// knowing these statistics, run until Steam's stats arrived; the stand-in's state is static, so it is shut down after.</summary>
    BrareBex.Achievements.AchievementsManager SteamStats(params Statistics[] stats)
    {
        // The environment value is kept so undo can restore it. Steam is shut down first so that
        // no earlier session carries over.
        string dirBefore = Environment.GetEnvironmentVariable("STEAM_STATS_DIR");
        Steamworks.SteamAPI.Shutdown();
        Environment.SetEnvironmentVariable("STEAM_STATS_DIR", System.IO.Path.Combine(Folder, "steam"));
        undo.Add(() => { Steamworks.SteamAPI.Shutdown(); Environment.SetEnvironmentVariable("STEAM_STATS_DIR", dirBefore); });
        Create<SteamManager>();
        var statistics = ScriptableObject.CreateInstance<BrareBex.Achievements.StatisticDatabase>();
        statistics.data = stats.Select(st => new BrareBex.Achievements.Statistic { Name = st.ToString() }).ToList();
        var triggers = ScriptableObject.CreateInstance<BrareBex.Achievements.TriggerDatabase>();
        triggers.data = new List<BrareBex.Achievements.Trigger>();
        var achievements = ScriptableObject.CreateInstance<BrareBex.Achievements.AchievementDatabase>();
        achievements.data = new List<BrareBex.Achievements.Achievement>();
        var manager = Create<BrareBex.Achievements.AchievementsManager>(null, ("achievementData", achievements), ("triggerData", triggers),
            ("statisticData", statistics), ("statisticCategoryDatabase", ScriptableObject.CreateInstance<BrareBex.Achievements.StatisticCategoryDatabase>()));
        Frames(3);
        return manager;
    }

    static PlayerProfileData Profile(params Statistics[] stats)
    {
        var profile = ScriptableObject.CreateInstance<PlayerProfileData>();
        foreach (Statistics st in stats)
            profile.data.Add(new PlayerProfileDataElement { statisticString = st.ToString(), StatisticType = st, displayType = StatisticDisplayType.Default, localisationToken = "Stats/" + st });
        return profile;
    }

    [Fact]
    public void A_changed_profile_statistic_is_uploaded_to_its_leaderboard_and_its_rank_downloaded()
    {
        var achievements = SteamStats(Statistics.total_favour_doxy, Statistics.game_played);
        var stats = Create<ProjectX.Stats.StatsManager>(null, ("playerProfileData", Profile(Statistics.total_favour_doxy, Statistics.game_played)));
        int downloaded = 0;
        On(EventID.AllStatRanksDownloaded, () => downloaded++);

        // Adding to a statistic marks it dirty only after a couple of frames.
        Assert.True(achievements.AddToStatistic(Statistics.total_favour_doxy, 40));
        Frames(2);
        Assert.True(UserPrefs.IsStatDirty(Statistics.total_favour_doxy));
        Assert.False(UserPrefs.IsStatDirty(Statistics.game_played));

        stats.UploadAllDirtyStats();                                  // as the main menu and the profile screen do
        stats.DownloadAllPlayerStatRanks();
        for (int i = 0; i < 20; i++) Frames(1);

        Assert.False(UserPrefs.IsStatDirty(Statistics.total_favour_doxy));
        Assert.Equal(1, stats.GetRankingForStatistic(Statistics.total_favour_doxy));
        // -1 means the statistic has no leaderboard.
        Assert.Equal(-1, stats.GetRankingForStatistic(Statistics.game_played));   // never uploaded: no leaderboard
        Assert.True(stats.SuccessfullyDownloadedRanks);
        Assert.Equal(1, downloaded);
    }

    [Fact]
    public void The_loadout_played_adds_to_its_skin_and_ability_statistics_and_gives_the_favourites()
    {
        var achievements = SteamStats(Statistics.played_admiral_skin0, Statistics.played_admiral_skin1, Statistics.played_brute_skin0,
            Statistics.ability_selected_flash, Statistics.ability_selected_reveal, Statistics.ability_selected_counter,
            Statistics.ability_selected_disguise, Statistics.ability_selected_humiliate, Statistics.game_played, Statistics.kills_quarry);
        var skins = new List<ProjectX.Stats.CharacterSkinStats>
        {
            new ProjectX.Stats.CharacterSkinStats { type = ProjectX.Characters.CharacterType.Admiral, skinStatsNames = new List<string> { "played_admiral_skin0", "played_admiral_skin1" } },
            new ProjectX.Stats.CharacterSkinStats { type = ProjectX.Characters.CharacterType.Brute, skinStatsNames = new List<string> { "played_brute_skin0" } },
        };
        var stats = Create<ProjectX.Stats.StatsManager>(null, ("playerProfileData", Profile()), ("characterSkinStatData", skins));
        ProjectX.Characters.CharacterData Character(ProjectX.Characters.CharacterType type, int skinCount)
        {
            var data = new ProjectX.Characters.CharacterData();
            Set(data, "characterType", type);
            var characterSkins = new ProjectX.Characters.CharacterSkinData[skinCount];
            // skinIndex runs from 1.
            for (int i = 0; i < skinCount; i++) { characterSkins[i] = new ProjectX.Characters.CharacterSkinData(); Set(characterSkins[i], "skinIndex", i + 1); }
            Set(data, "characterSkins", characterSkins);
            return data;
        }
        var characters = ScriptableObject.CreateInstance<ProjectX.Characters.CharactersData>();
        characters.characterData = new List<ProjectX.Characters.CharacterData> { Character(ProjectX.Characters.CharacterType.Admiral, 2), Character(ProjectX.Characters.CharacterType.Brute, 1) };
        ResetBundles();
        undo.Add(ResetBundles);
        Create<ProjectX.Characters.CharacterManager>(null, ("charactersData", characters));
        UserPrefs.SetLastUsedCharacter(ProjectX.Characters.CharacterType.Brute);
        UserPrefs.SetLastUsedCharacterSkin(0, ProjectX.Characters.CharacterType.Brute);
        UserPrefs.SetLastUsedAbility1((int)ProjectX.Abilities.LoadoutAbilityType.Flash);
        UserPrefs.SetLastUsedAbility2((int)ProjectX.Abilities.LoadoutAbilityType.Reveal);
        // Three stores in all: brute skin0 3, flash 3, reveal 2, disguise 1. That order gives
        // flash, reveal and disguise as the most used abilities, in that order.
        stats.StorePlayerChoiceStats();
        stats.StorePlayerChoiceStats();
        UserPrefs.SetLastUsedAbility2((int)ProjectX.Abilities.LoadoutAbilityType.Disguise);
        stats.StorePlayerChoiceStats();
        Frames(2);

        Assert.True(achievements.GetStatisticValue(Statistics.played_brute_skin0, out int brute) && brute == 3);
        Assert.True(achievements.GetStatisticValue(Statistics.ability_selected_flash, out int flash) && flash == 3);
        Assert.Equal(ProjectX.Characters.CharacterType.Brute, stats.GetMostUsedCharacter(out _));
        Assert.Equal(ProjectX.Abilities.LoadoutAbilityType.Flash, stats.GetAbilityByMostUsed(0));
        Assert.Equal(ProjectX.Abilities.LoadoutAbilityType.Reveal, stats.GetAbilityByMostUsed(1));
        Assert.Equal(ProjectX.Abilities.LoadoutAbilityType.Disguise, stats.GetAbilityByMostUsed(2));

        // With no games played the average is 0 rather than a division by zero. After that, 10
        // kills over 4 games give 2.5.
        Assert.Equal(0f, stats.GetAverageStat(Statistics.kills_quarry));   // no game played yet
        achievements.AddToStatistic(Statistics.game_played, 4);
        achievements.AddToStatistic(Statistics.kills_quarry, 10);
        Frames(2);
        Assert.Equal(2.5f, stats.GetAverageStat(Statistics.kills_quarry));
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrareBex.Achievements;
using BrareBex.UIListView;
using I2.Loc;
using ProjectX;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.EventSystem;
using ProjectX.Loadout;
using ProjectX.PlayerXP;
using ProjectX.Stats;
using ProjectX.UI;
using SELDELOR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

/// <summary>
/// The profile screens (the player profile's favourites, statistic rows and ranks; the basic
/// profile's name and level) and the loadout list view (buttons made from the config's
/// [UIListViewIntButton] attributes, their delegates called by reflection and the pick saved).
/// </summary>
public class ProfileTests : GameTest
{
    /// <summary>
    /// One-pixel sprite. The tests compare sprites only by reference, so what it shows does not
    /// matter.
    /// </summary>
    static Sprite NewSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    /// <summary>The game's terms plus the given lines; the game's file is loaded again afterwards.</summary>
    void Terms(params string[] lines)
    {
        // The game's terms are copied with the extra lines added, into the test's folder, so the
        // game's own term file is never written.
        string path = Path.Combine(Folder, "Localization.csv");
        File.WriteAllLines(path, File.ReadAllLines(LocalisationTests.TermFile()).Concat(lines));
        LocalizationManager.LoadCsv(path);
        // Loading a CSV replaces the current terms, so reloading the game's file removes the added
        // lines for later tests.
        undo.Add(() => LocalizationManager.LoadCsv(LocalisationTests.TermFile()));
    }

    /// <summary>Steam signed in as the given user, with the boot scene's achievements manager knowing these
    /// statistics, run until Steam's stats arrived; the stand-in's state is static, so it is shut down after.</summary>
    AchievementsManager SteamStats(string user, params Statistics[] stats)
    {
        // Both values are read before anything changes, so the undo step restores exactly what the
        // process had. Setting an environment variable to null removes it, so an unset variable
        // stays unset.
        string dirBefore = Environment.GetEnvironmentVariable("STEAM_STATS_DIR"), userBefore = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
        // Steam's state is static. A session left by an earlier test is closed so the new user
        // name and stats folder are the ones read.
        Steamworks.SteamAPI.Shutdown();
        Environment.SetEnvironmentVariable("STEAM_STATS_DIR", Path.Combine(Folder, "steam"));
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", user);
        undo.Add(() =>
        {
            Steamworks.SteamAPI.Shutdown();
            Environment.SetEnvironmentVariable("STEAM_STATS_DIR", dirBefore);
            Environment.SetEnvironmentVariable("STEAM_USER_NAME", userBefore);
        });
        Create<SteamManager>();
        var statistics = ScriptableObject.CreateInstance<StatisticDatabase>();
        // Database names come from the enum's ToString, so each entry matches the Statistics value
        // the test sets. A statistic not passed in is unknown to the manager.
        statistics.data = stats.Select(st => new Statistic { Name = st.ToString() }).ToList();
        var triggers = ScriptableObject.CreateInstance<TriggerDatabase>();
        // Empty lists rather than null: no triggers and no achievements, only statistics.
        triggers.data = new List<Trigger>();
        var achievements = ScriptableObject.CreateInstance<AchievementDatabase>();
        achievements.data = new List<Achievement>();
        var manager = Create<AchievementsManager>(null, ("achievementData", achievements), ("triggerData", triggers),
            ("statisticData", statistics), ("statisticCategoryDatabase", ScriptableObject.CreateInstance<StatisticCategoryDatabase>()));
        // Three frames let Steam's stats arrive before the caller sets any value.
        Frames(3);
        return manager;
    }

    /// <summary>
    /// The statistic is given both as a string and as the enum value, and the two are kept in step.
    /// </summary>
    static PlayerProfileDataElement Entry(Statistics st, StatisticDisplayType display, string token) =>
        new PlayerProfileDataElement { statisticString = st.ToString(), StatisticType = st, displayType = display, localisationToken = token };

    /// <summary>A statistic row prefab (kept inactive, as an asset is).</summary>
    static UIPlayerProfileStatisticsElement StatRow()
    {
        GameObject holder = new GameObject("StatRow (asset)");
        // The row sits under an inactive holder, so it never runs Awake or OnEnable, yet its own
        // activeSelf stays true. Copies put under the active grid are therefore active.
        holder.SetActive(false);
        GameObject go = Child(holder, "StatRow");
        UIPlayerProfileStatisticsElement row = go.AddComponent<UIPlayerProfileStatisticsElement>();
        Set(row, "statisticValue", Child(go, "Value").AddComponent<TextMeshProUGUI>());
        Set(row, "titleLocalisation", Child(go, "Title").AddComponent<Localize>());
        Set(row, "rankCanvasGroup", Child(go, "Rank").AddComponent<CanvasGroup>());
        Set(row, "rankText", Child(go, "RankText").AddComponent<TextMeshProUGUI>());
        Set(row, "rankBackgroundImage", Child(go, "RankBack").AddComponent<Image>());
        return row;
    }

    // ---- the profile screens ----

    [Fact]
    public void The_profile_screen_shows_the_favourites_and_a_row_per_statistic_with_its_rank_coloured_by_bracket()
    {
        // The favourite skin is played_brute_skin1 (3 games), and the screen looks up its display
        // name under this term.
        Terms("Characters/BruteSkin2,Gentleman Brute,");
        var achievements = SteamStats("Tester", Statistics.played_admiral_skin0, Statistics.played_brute_skin0, Statistics.played_brute_skin1,
            Statistics.ability_selected_flash, Statistics.ability_selected_reveal, Statistics.ability_selected_counter,
            Statistics.ability_selected_disguise, Statistics.ability_selected_humiliate, Statistics.game_played, Statistics.kills_quarry, Statistics.kills_hunter);
        var profile = ScriptableObject.CreateInstance<PlayerProfileData>();
        profile.data.Add(Entry(Statistics.kills_hunter, StatisticDisplayType.Default, "Stats/HunterKills"));
        profile.data.Add(Entry(Statistics.kills_quarry, StatisticDisplayType.AveragePerGame, "Stats/KillsPerGame"));
        profile.data.Add(Entry(Statistics.played_brute_skin0, StatisticDisplayType.Default, ""));   // incomplete: no row
        var skins = new List<CharacterSkinStats>
        {
            new CharacterSkinStats { type = CharacterType.Admiral, skinStatsNames = new List<string> { "played_admiral_skin0" } },
            new CharacterSkinStats { type = CharacterType.Brute, skinStatsNames = new List<string> { "played_brute_skin0", "played_brute_skin1" } },
        };
        Create<StatsManager>(null, ("playerProfileData", profile), ("characterSkinStatData", skins));
        // Favourite character: Admiral 2 games, Brute 0 + 3 = 3, so Brute wins.
        achievements.SetStatistic(Statistics.played_admiral_skin0, 2);
        achievements.SetStatistic(Statistics.played_brute_skin1, 3);
        // Favourite abilities by count: Flash 5, then Reveal 2.
        achievements.SetStatistic(Statistics.ability_selected_flash, 5);
        achievements.SetStatistic(Statistics.ability_selected_reveal, 2);
        achievements.SetStatistic(Statistics.game_played, 4);
        achievements.SetStatistic(Statistics.kills_quarry, 10);
        achievements.SetStatistic(Statistics.kills_hunter, 7);
        Frames(2);

        var charSel = ScriptableObject.CreateInstance<CharacterSelectionData>();
        // Indexed by character type minus one (see the favourite image check).
        charSel.characterSelections = Enumerable.Range(1, 8).Select(_ => new CharacterSelection { activeImage = NewSprite() }).ToList();
        var abilSel = ScriptableObject.CreateInstance<AbilitySelectionData>();
        // abilityEnumValue runs 1..6, so an ability's entry sits at its type minus one.
        abilSel.abilitySelections = Enumerable.Range(1, 6).Select(i => new AbilitySelection { abilityEnumValue = i, abilityImage = NewSprite() }).ToList();
        var ranks = ScriptableObject.CreateInstance<LeaderboardRankData>();
        // Two brackets: ranks up to 10 are orange and ranks up to 100 are grey. Rank 1 falls in
        // the first.
        ranks.leaderboardRanks = new[] { new LeaderboardRankDataElement { rankRange = 10, rankColour = new Color(1f, 0.5f, 0f) }, new LeaderboardRankDataElement { rankRange = 100, rankColour = Color.grey } };
        GameObject go = new GameObject("PlayerProfile");
        // Built inactive so OnEnable runs only once every field below is set.
        go.SetActive(false);
        GameObject grid = Child(go, "Grid");
        var pages = new[] { "Overview", "Stats", "Achievements", "Cards" }.Select(p => Child(go, p)).ToArray();
        TextMeshProUGUI favText = Child(go, "FavChar").AddComponent<TextMeshProUGUI>();
        Image favImage = Child(go, "FavCharImage").AddComponent<Image>(), ab1Image = Child(go, "Ab1Image").AddComponent<Image>(), ab2Image = Child(go, "Ab2Image").AddComponent<Image>();
        Localize ab1 = Child(go, "Ab1").AddComponent<Localize>(), ab2 = Child(go, "Ab2").AddComponent<Localize>(), loading = Child(go, "Loading").AddComponent<Localize>();
        Animator spinner = Child(go, "Spinner").AddComponent<Animator>();
        UIPlayerProfile screen = go.AddComponent<UIPlayerProfile>();
        foreach (var (field, value) in new (string, object)[] { ("playerProfileData", profile), ("statisticsGridLayoutGroup", grid.AddComponent<GridLayoutGroup>()),
            ("pageOverview", pages[0]), ("pageStats", pages[1]), ("pageAchievements", pages[2]), ("pageCards", pages[3]),
            ("favouriteCharacterText", favText), ("favouriteCharacterImage", favImage), ("favouriteAbility1Loc", ab1), ("favouriteAbility1Image", ab1Image),
            ("favouriteAbility2Loc", ab2), ("favouriteAbility2Image", ab2Image), ("statisticsElementPrefab", StatRow()), ("charSelData", charSel),
            ("abilSelData", abilSel), ("rankData", ranks), ("rankLoadingLoc", loading), ("rankLoadingAnimator", spinner),
            ("rankLoadingTerm", "Profile/RankLoading"), ("rankLoadingFailedTerm", "Profile/RankFailed") })
            Set(screen, field, value);
        go.SetActive(true);
        // Just after opening, the loading text and spinner show until the ranks arrive.
        Assert.True(spinner.gameObject.activeSelf && loading.gameObject.activeSelf);
        Frames(1);

        // Skin display name first, then character name.
        Assert.Equal("Gentleman Brute\nBrute", favText.text);
        Assert.Same(charSel.characterSelections[(int)CharacterType.Brute - 1].activeImage, favImage.sprite);
        Assert.Equal(("HUD/Flash", "HUD/Reveal"), (ab1.Term, ab2.Term));
        Assert.Same(abilSel.abilitySelections[(int)LoadoutAbilityType.Flash - 1].abilityImage, ab1Image.sprite);
        Assert.Same(abilSel.abilitySelections[(int)LoadoutAbilityType.Reveal - 1].abilityImage, ab2Image.sprite);
        var rows = grid.GetComponentsInChildren<UIPlayerProfileStatisticsElement>(true);
        string Value(int i) => ((TextMeshProUGUI)Get(rows[i], "statisticValue")).text;
        Assert.Equal(new[] { Statistics.kills_hunter, Statistics.kills_quarry }, rows.Select(r => r.AssociatedStatistic));
        // Average per game: 10 quarry kills / 4 games = 2.5.
        Assert.Equal(("7", "2.5"), (Value(0), Value(1)));
        Assert.Equal("Stats/KillsPerGame", ((Localize)Get(rows[1], "titleLocalisation")).Term);
        // The third entry has an empty token, so it is logged and gets no row. 2 is its index in
        // profile.data.
        Assert.Contains(Log, l => l.Contains("not setup correctly for index 2"));

        Frames(20);                                                   // dirty stats uploaded, ranks downloaded
        Assert.False(spinner.gameObject.activeSelf || loading.gameObject.activeSelf);
        Image rankBack = (Image)Get(rows[0], "rankBackgroundImage");
        Assert.True(rankBack.gameObject.activeSelf);
        Assert.Equal((1f, 0.5f, 0f), (rankBack.color.r, rankBack.color.g, rankBack.color.b));   // rank 1: the first bracket's colour
        Assert.StartsWith("1<sup>st</sup>", ((TextMeshProUGUI)Get(rows[0], "rankText")).text);
        Assert.Equal(1f, ((CanvasGroup)Get(rows[0], "rankCanvasGroup")).alpha);

        screen.OnPlayerProfileButtonPressed(UIPlayerProfile.PlayerProfilePage.Stats);
        Assert.Equal(new[] { false, true, false, false }, pages.Select(p => p.activeSelf));

        achievements.SetStatistic(Statistics.kills_hunter, 8);        // reopened: the rows are refreshed, not added
        achievements.SetStatistic(Statistics.game_played, 5);
        // Turning the screen off and on again is the reopen; OnEnable refreshes the existing rows.
        go.SetActive(false);
        go.SetActive(true);
        Assert.Equal(2, grid.GetComponentsInChildren<UIPlayerProfileStatisticsElement>(true).Length);
        // 8 hunter kills; 10 quarry kills / 5 games = 2.
        Assert.Equal(("8", "2"), (Value(0), Value(1)));
        // The old rank is hidden again until the new ranks are downloaded.
        Assert.False(rankBack.gameObject.activeSelf);
        Assert.Equal("Profile/RankLoading", loading.Term);
        Assert.True(spinner.gameObject.activeSelf);
    }

    [Fact]
    public void The_basic_profile_shows_the_steam_name_and_the_level_in_three_digits_and_seeds_the_xp_bar()
    {
        var achievements = SteamStats("Lady Quarry", Statistics.player_xp);
        achievements.SetStatistic(Statistics.player_xp, 2500);
        Frames(2);
        // A flat curve of 1000 XP per level, rounded to 1000 and capped at level 5.
        Create<PlayerXPManager>(null, ("xpToNextLevelCurve", AnimationCurve.Linear(0, 1000, 100, 1000)), ("roundTo", 1000), ("maxLevel", 5));
        var awards = new List<(XPRewardType, int)>();
        Action<XPRewardType, int> onAward = (t, xp) => awards.Add((t, xp));
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.XPAward), onAward);
        // Removed afterwards, so later tests do not add to this list.
        undo.Add(() => EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.XPAward), onAward));
        TextMeshProUGUI name = new GameObject("Name").AddComponent<TextMeshProUGUI>(), level = new GameObject("Level").AddComponent<TextMeshProUGUI>();

        Create<UIBasicPlayerProfile>(null, ("playerDisplayNameComponent", name), ("playerLevelComponent", level));
        Frames(1);

        Assert.Equal("Lady Quarry", name.text);
        Assert.Equal("003", level.text);                              // 2500 XP: past 0, 1000 and 2000
        // The XP bar is seeded with one award of the whole 2500 XP, under XPRewardType.None.
        Assert.Equal(new[] { (XPRewardType.None, 2500) }, awards);
    }

    // ---- the loadout list view ----

    static CharacterData Character(CharacterType type, int skins)
    {
        CharacterData c = new CharacterData();
        Set(c, "characterType", type);
        // Skin index and loadout index are both 1..skins for every skin.
        Set(c, "characterSkins", Enumerable.Range(1, skins).Select(i => { var k = new CharacterSkinData(); Set(k, "skinIndex", i); Set(k, "loadoutIndex", i); return k; }).ToArray());
        return c;
    }

    /// <summary>The bundle loader keeps static state: a test that makes the character manager starts and ends with none.</summary>
    static void ResetBundles()
    {
        foreach (FieldInfo f in typeof(SELDELOR.Tools.AssetBundles.AssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        {
            // Only writable static fields are visited. A dictionary or list found there is emptied
            // in place; other fields are left as they are.
            if (f.IsLiteral || f.IsInitOnly) continue;
            object v = f.GetValue(null);
            if (v is System.Collections.IDictionary d) d.Clear();
            else if (v is System.Collections.IList l) l.Clear();
        }
    }

    [Fact]
    public void The_loadout_list_view_restores_the_saved_pick_and_its_buttons_call_the_config_and_save_each_choice()
    {
        ResetBundles();
        // Run again at the end, so the next test also starts with none.
        undo.Add(ResetBundles);
        var data = ScriptableObject.CreateInstance<CharactersData>();
        data.characterData = new List<CharacterData> { Character(CharacterType.Admiral, 2), Character(CharacterType.Brute, 3) };
        data.attachmentsData = new List<CharacterAttachmentsData>();
        Create<CharacterManager>(null, ("charactersData", data));
        UserPrefs.GetLastUsedCharacterSkin();                          // a played game has a skin key for every character
        // Admiral's saved skin is 1 and Brute's is 2. Brute is set last, so it is the last used
        // character.
        UserPrefs.SetLastUsedCharacter(CharacterType.Admiral);
        UserPrefs.SetLastUsedCharacterSkin(1, CharacterType.Admiral);
        UserPrefs.SetLastUsedCharacter(CharacterType.Brute);
        UserPrefs.SetLastUsedCharacterSkin(2, CharacterType.Brute);
        UserPrefs.SetLastUsedAbility1((int)LoadoutAbilityType.Flash);
        UserPrefs.SetLastUsedAbility2((int)LoadoutAbilityType.Reveal);

        Localize skinShown = new GameObject("SkinName").AddComponent<Localize>();
        // Empty arrays leave the selection nothing to draw except the skin name.
        UICharacterSelection selection = Create<UICharacterSelection>(null, ("characterSelectionData", ScriptableObject.CreateInstance<CharacterSelectionData>()),
            ("playerImages", new RawImage[0]), ("characterNames", new TextMeshProUGUI[0]), ("skinLocalizes", new[] { skinShown }),
            ("ability1Images", new Image[0]), ("ability2Images", new Image[0]));
        GameObject titleHolder = new GameObject("Title (asset)");
        // Kept inactive, as an asset is, like the statistic row above.
        titleHolder.SetActive(false);
        UIListViewTitleElement title = Child(titleHolder, "Title").AddComponent<UIListViewTitleElement>();
        GameObject buttonHolder = new GameObject("Button (asset)");
        buttonHolder.SetActive(false);
        GameObject b = Child(buttonHolder, "Button");
        b.AddComponent<Button>();
        UIListViewButtonElement buttonPrefab = b.AddComponent<UIListViewButtonElement>();
        Set(buttonPrefab, "titleTMPro", Child(b, "Text").AddComponent<TextMeshProUGUI>());
        Set(buttonPrefab, "titleLocalisation", Child(b, "Term").AddComponent<Localize>());
        Set(buttonPrefab, "buttonText", Child(b, "Label").AddComponent<TextMeshProUGUI>());
        Set(buttonPrefab, "selectedIcon", Child(b, "Icon").AddComponent<Image>());
        CharacterLoadoutConfig config = ScriptableObject.CreateInstance<CharacterLoadoutConfig>();
        CharacterLoadoutListView view = Create<CharacterLoadoutListView>(null, ("data", config), ("localisationCategory", "Loadout"), ("titlePrefab", title),
            ("buttonElementPrefab", buttonPrefab), ("characterSelection", selection), ("canvasGroup", new GameObject("Details").AddComponent<CanvasGroup>()),
            ("iconImage", new GameObject("Icon").AddComponent<Image>()), ("locInformationTitle", new GameObject("InfoTitle").AddComponent<Localize>()),
            ("locInformation", new GameObject("Info").AddComponent<Localize>()));
        // One frame builds the buttons from the config's attributes.
        Frames(1);
        var groups = (List<List<UIListViewButtonElement>>)Get(view, "buttonGroups");
        // The picked button is made non-interactable, so a picked button reads as true here.
        bool[] Picked(int group) => groups[group].Select(x => !x.GetComponent<Button>().interactable).ToArray();
        var titles = (List<UIListViewTitleElement>)Get(view, "titleElementList");
        void Click(int group, int i)
        {
            if (!titles[group].ChildrenShown) titles[group].OnClick();    // open the category first
            // Submitting presses the button only while it is active and interactable, so a closed
            // category ignores it.
            groups[group][i].GetComponent<Button>().OnSubmit(null);
        }

        Assert.Equal(new[] { 8, 4, 6, 6 }, groups.Select(g => g.Count));   // one button per attribute, in category order
        Assert.Equal("Loadout/Brute", groups[0][2].TitleLocalisation.Term);
        Assert.Equal("HUD/Flash", groups[2][3].TitleLocalisation.Term);
        // The config is restored from the saved choices: last character Brute, with its own skin
        // 2.
        Assert.Equal((CharacterType.Brute, 2, LoadoutAbilityType.Flash, LoadoutAbilityType.Reveal), (config.archetype, config.skin, config.ability1, config.ability2));
        Assert.Equal(2, UserPrefs.GetLastUsedCharacterSkin(CharacterType.Brute));   // opening keeps the saved skin
        Assert.Equal(new[] { false, false, true, false, false, false, false, false }, Picked(0));
        Assert.Equal(new[] { false, false, true, false }, Picked(1));
        Assert.Equal("Loadout/BruteSkin2", skinShown.Term);
        Assert.Equal(new[] { false, false, false, true, true, true }, Picked(2));   // its own, the other slot's and Teleport

        Click(0, 0);                                                  // Admiral: its own saved skin comes back
        Assert.Equal((CharacterType.Admiral, CharacterType.Admiral, 1), (config.archetype, UserPrefs.GetLastUsedCharacter(), config.skin));
        Assert.Equal(new[] { true, false, false, false, false, false, false, false }, Picked(0));
        // The skin buttons are relabelled for the newly chosen character.
        Assert.Equal(new[] { "Loadout/AdmiralSkin0", "Loadout/AdmiralSkin1", "Loadout/AdmiralSkin2", "Loadout/AdmiralSkin3" }, groups[1].Select(x => x.TitleLocalisation.Term));
        Click(1, 0);
        // The skin choice is saved under the current character, Admiral.
        Assert.Equal((0, 0), (config.skin, UserPrefs.GetLastUsedCharacterSkin(CharacterType.Admiral)));
        Assert.Equal("Loadout/AdmiralSkin0", skinShown.Term);
        Click(2, 1);                                                  // ability 1: Humiliate
        Assert.Equal((LoadoutAbilityType.Humiliate, (int)LoadoutAbilityType.Humiliate), (config.ability1, UserPrefs.GetLastUsedAbility1()));
        // Ability 2 now blocks Humiliate (ability 1's pick), its own Reveal and Teleport. Flash is
        // free again.
        Assert.Equal(new[] { false, true, false, false, true, true }, Picked(3));
    }
}

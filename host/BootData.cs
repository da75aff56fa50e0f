// The start: the data assets the boot scene's managers reference (settings, popups, server presets,
// achievement and statistic databases, XP, levels, characters, loading screens, matchmaking rules),
// made in code with ScriptableObject.CreateInstance as the engine would load them. Art that is not
// here is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrareBex.Achievements;
using ProjectX.Characters;
using ProjectX.Levels;
using SELDELOR.AI.FuzzyLogic;
using SELDELOR.UI;
using UnityEngine;
using static BootScene;
using Msg = ProjectX.NetworkMessageType;

static class BootData
{
    /// <summary>
    /// The order here sets the order of the triggers, the characters and the portrait offsets.
    /// </summary>
    static readonly CharacterType[] Archetypes =
    {
        CharacterType.Admiral, CharacterType.Assassin, CharacterType.Brute, CharacterType.Dodger,
        CharacterType.Doxy, CharacterType.Duchess, CharacterType.Prince, CharacterType.Tracker,
    };

    static readonly LevelType[] LevelTypes =
    {
        LevelType.Dancehall, LevelType.UpperClass, LevelType.Engineering, LevelType.Dancehall_Music_Hall,
        LevelType.UpperClass_Museum, LevelType.Engineering_Shanty_Town, LevelType.Dancehall_Backstage,
    };

    /// <summary>Missing art: a sprite over an empty texture.</summary>
    public static Sprite BlankSprite(string name)
    {
        // A zero-size texture and rect: the sprite has no pixels, so anything reading its size
        // gets 0.
        return Sprite.Create(new Texture2D(0, 0) { name = name }, new Rect(0f, 0f, 0f, 0f), new Vector2(0.5f, 0.5f));
    }

    // ---- settings ----

    /// <summary>A settings config for a quality level (0 low, 1 medium, 2 high), with the default controls and sound.</summary>
    public static SettingsConfig Settings(string name, int quality)
    {
        // Quality is expected in 0-2 and is not checked. textureQuality runs the other way:
        // quality 2 gives 0 and quality 0 gives 2, while quality 3 would give -1.
        bool high = quality >= 2;
        return Asset<SettingsConfig>(name,
            ("fullScreen", 1), ("resolution", 6), ("vsync", true),
            ("graphicQuality", quality), ("antiAliasing", high ? 1 : 0), ("ambientOcclusion", high ? 1 : 0),
            ("depthOfField", high ? 1 : 0), ("eyeAdaption", quality >= 1 ? 1 : 0), ("bloom", quality >= 1 ? 1 : 0),
            ("modelDetail", quality), ("textureQuality", 2 - quality), ("anisotropicTextures", quality >= 1),
            ("shadowQuality", quality), ("lightingQuality", quality),
            ("masterVolume", 100), ("sfxVolume", 100), ("musicVolume", 80), ("voiceVolume", 100),
            ("playerInputType", (int)SettingsConfig.PlayerInputType.Keyboard),
            ("mouseSensitivity", 50), ("mouseInvert", false), ("controllerSensitivity", 50), ("controllerInvert", false),
            ("inputMoveForward", (int)KeyCode.W), ("inputMoveBack", (int)KeyCode.S),
            ("inputMoveLeft", (int)KeyCode.A), ("inputMoveRight", (int)KeyCode.D),
            ("inputSprint", (int)KeyCode.LeftShift), ("inputFastWalk", (int)KeyCode.LeftControl),
            ("inputAttack", (int)KeyCode.Mouse0), ("inputInteract", (int)KeyCode.E),
            ("inputAbility1", (int)KeyCode.Q), ("inputAbility2", (int)KeyCode.R),
            ("inputGameMenu", (int)KeyCode.Escape), ("inputScoreboard", (int)KeyCode.Tab),
            ("inputFavourTable", (int)KeyCode.F), ("inputCloseHints", (int)KeyCode.H), ("inputChat", (int)KeyCode.T),
            ("disableHints", false), ("languageType", 0), ("defaultServerPort", "7777"));
    }

    /// <summary>A post-processing profile for a quality level (0 low .. 3 advanced).</summary>
    public static UnityEngine.PostProcessing.PostProcessingProfile PostProcessing(string name, int level)
    {
        var profile = Asset<UnityEngine.PostProcessing.PostProcessingProfile>(name);
        // Level 0 keeps only colour grading and vignette. Level 1 adds eye adaptation and bloom,
        // level 2 anti-aliasing and ambient occlusion, and level 3 depth of field.
        profile.antialiasing.enabled = level >= 2;
        profile.ambientOcclusion.enabled = level >= 2;
        profile.depthOfField.enabled = level >= 3;
        profile.eyeAdaptation.enabled = level >= 1;
        profile.bloom.enabled = level >= 1;
        profile.colorGrading.enabled = true;
        profile.vignette.enabled = true;
        return profile;
    }

    /// <summary>A popup: its layout and the localisation terms of its title, body and custom buttons.</summary>
    public static PopupData Popup(string name, UIPopupBox.PopupType type, float additionalInfo = 0f, string buttonOne = null, string buttonTwo = null)
    {
        // The asset is named <name>PopupData and its terms are Popup/<name>Title and
        // Popup/<name>Body. A button text left out stays null.
        return Asset<PopupData>(name + "PopupData", ("info", new UIPopupBox.PopupInfo
        {
            type = type,
            titleText = "Popup/" + name + "Title",
            bodyText = "Popup/" + name + "Body",
            additionalInfo = additionalInfo,
            customButtonOneText = buttonOne,
            customButtonTwoText = buttonTwo,
        }));
    }

    /// <summary>The create-server presets; the first is the default config.</summary>
    public static ServerConfigList.ServerConfig[] ServerConfigPresets()
    {
        // The first entry is the default. "Default" sets no fields, so it keeps the type's own
        // defaults.
        return new[]
        {
            Asset<ServerConfigList.ServerConfig>("Default"),
            Asset<ServerConfigList.ServerConfig>("QuickGame", ("gameCountdownMins", 5), ("lobbyCountdownSecs", 30), ("numberOfBots", 3)),
            Asset<ServerConfigList.ServerConfig>("LongGame", ("gameCountdownMins", 20), ("mapCycle", true)),
            Asset<ServerConfigList.ServerConfig>("ScoreGame", ("gameEndCondition", (int)ServerConfigList.ServerConfig.GameEndCondition.Score), ("winningScore", 50)),
        };
    }

    // ---- achievements, statistics, XP ----

    static string Lower(CharacterType c) => c.ToString().ToLowerInvariant();

    /// <summary>Each trigger fires when its statistic reaches its value; the value is the one in its name.</summary>
    static IEnumerable<(Triggers trigger, Statistics statistic, float value)> TriggerDefinitions()
    {
        yield return (Triggers.Win1Game, Statistics.game_win, 1);
        yield return (Triggers.Win100Games, Statistics.game_win, 100);
        yield return (Triggers.Kill25Quarries, Statistics.kills_quarry, 25);
        yield return (Triggers.Kill250Quarries, Statistics.kills_quarry, 250);
        yield return (Triggers.Kill1000Quarries, Statistics.kills_quarry, 1000);
        yield return (Triggers.Kill25Hunters, Statistics.kills_hunter, 25);
        yield return (Triggers.Kill250Hunters, Statistics.kills_hunter, 250);
        yield return (Triggers.Kill1000Hunters, Statistics.kills_hunter, 1000);
        yield return (Triggers.Counter100Times, Statistics.ability_counter, 100);
        yield return (Triggers.Flash100Times, Statistics.ability_flash, 100);
        yield return (Triggers.Humiliate100Times, Statistics.ability_humiliate, 100);
        yield return (Triggers.Disguise100Times, Statistics.ability_disguise, 100);
        yield return (Triggers.Reveal100Times, Statistics.ability_reveal, 100);
        yield return (Triggers.VignetteEat1897Pies, Statistics.vignette_eat, 1897);
        foreach (CharacterType c in Archetypes)
        {
            // Enum.Parse throws ArgumentException unless both Triggers and Statistics have a
            // member for every archetype, e.g. WinAdmiral1Game and game_win_admiral.
            yield return (Enum.Parse<Triggers>("Win" + c + "1Game"), Enum.Parse<Statistics>("game_win_" + Lower(c)), 1);
            // Skins 1-3 of an archetype unlock with the favour earned playing it.
            int[] favour = { 250, 1000, 2500 };
            for (int s = 1; s <= 3; s++)
                yield return (Enum.Parse<Triggers>("UnlockSkin" + c + s), Enum.Parse<Statistics>("total_favour_" + Lower(c)), favour[s - 1]);
        }
    }

    static List<string> AchievementTriggers(Achievements a)
    {
        string id = a.ToString();
        switch (a)
        {
            case Achievements.ABILITY_COUNTER_100: return new List<string> { nameof(Triggers.Counter100Times) };
            case Achievements.ABILITY_DISGUISE_100: return new List<string> { nameof(Triggers.Disguise100Times) };
            case Achievements.ABILITY_FLASH_100: return new List<string> { nameof(Triggers.Flash100Times) };
            case Achievements.ABILITY_HUMILIATE_100: return new List<string> { nameof(Triggers.Humiliate100Times) };
            case Achievements.ABILITY_REVEAL_100: return new List<string> { nameof(Triggers.Reveal100Times) };
            case Achievements.KILL_HUNTER_25: return new List<string> { nameof(Triggers.Kill25Hunters) };
            case Achievements.KILL_HUNTER_250: return new List<string> { nameof(Triggers.Kill250Hunters) };
            case Achievements.KILL_HUNTER_2500: return new List<string> { nameof(Triggers.Kill1000Hunters) };
            case Achievements.KILL_QUARRY_25: return new List<string> { nameof(Triggers.Kill25Quarries) };
            case Achievements.KILL_QUARRY_250: return new List<string> { nameof(Triggers.Kill250Quarries) };
            case Achievements.KILL_QUARRY_2500: return new List<string> { nameof(Triggers.Kill1000Quarries) };
            case Achievements.VIGNETTE_EAT_1897: return new List<string> { nameof(Triggers.VignetteEat1897Pies) };
            case Achievements.WIN_GAME: return new List<string> { nameof(Triggers.Win1Game) };
            case Achievements.WIN_GAME_100: return new List<string> { nameof(Triggers.Win100Games) };
            // These names must match the per-archetype win triggers built in TriggerDefinitions.
            // All eight archetypes are required.
            case Achievements.WIN_GAME_ALLARCHETYPES: return Archetypes.Select(c => "Win" + c + "1Game").ToList();
        }
        // Achievement ids shaped FAVOUR_<ARCHETYPE>_<n> map to the skin triggers. The id must have
        // exactly that shape: an archetype name with an underscore would shift parts[2].
        if (id.StartsWith("FAVOUR_"))
        {
            // FAVOUR_ADMIRAL_2 -> UnlockSkinAdmiral2
            string[] parts = id.Split('_');
            // Parsed ignoring case, so "ADMIRAL" gives Admiral and the rebuilt trigger name takes
            // the enum's casing. A name that is no CharacterType throws.
            CharacterType c = Enum.Parse<CharacterType>(parts[1], true);
            return new List<string> { "UnlockSkin" + c + parts[2] };
        }
        // Unlocked directly by the game's code.
        return new List<string>();
    }

    public static AchievementDatabase AchievementDatabase()
    {
        var db = Asset<AchievementDatabase>("AchievementsData", ("data", new List<Achievement>()));
        foreach (Achievements a in Enum.GetValues(typeof(Achievements)))
        {
            // None is no achievement and is skipped. Every other member gets an entry, and those
            // without triggers get an empty list.
            if (a == Achievements.None) continue;
            db.data.Add(New<Achievement>(("id", a.ToString()), ("name", a.ToString()),
                ("completeDescription", "Achievements/" + a + "_Complete"),
                ("incompleteDescription", "Achievements/" + a + "_Incomplete"),
                ("triggers", AchievementTriggers(a)), ("subAchievements", new List<string>())));
        }
        return db;
    }

    public static TriggerDatabase TriggerDatabase()
    {
        var db = Asset<TriggerDatabase>("TriggerData", ("data", new List<Trigger>()));
        foreach (var (trigger, statistic, value) in TriggerDefinitions())
            db.data.Add(New<Trigger>(("name", trigger.ToString()), ("triggerValue", value), ("statistic", statistic.ToString())));
        return db;
    }

    public static StatisticDatabase StatisticDatabase()
    {
        var db = Asset<StatisticDatabase>("StatsData", ("data", new List<Statistic>()));
        foreach (Statistics s in Enum.GetValues(typeof(Statistics)))
            if (s != Statistics.None)
                db.data.Add(New<Statistic>(("name", s.ToString()), ("timerActive", s == Statistics.seconds_in_vignette)));
        return db;
    }

    public static StatisticCategoryDatabase StatisticCategoryDatabase()
    {
        var db = Asset<StatisticCategoryDatabase>("StatisticCategoryData", ("data", new List<StatisticCategory>()));
        // Categories are matched by name, so one statistic can fall in several and a statistic
        // matching none is in no category. "total_favour" catches both total_favour and every
        // total_favour_<archetype>.
        string[] all = Enum.GetNames(typeof(Statistics)).Where(n => n != nameof(Statistics.None)).ToArray();
        (string name, bool view, Func<string, bool> has)[] categories =
        {
            ("Games", true, n => n.StartsWith("game_") || n.StartsWith("date_") || n == "player_xp"),
            ("Kills", true, n => n.StartsWith("kills_")),
            ("Abilities", true, n => n.StartsWith("ability_")),
            ("Favour", true, n => n.StartsWith("total_favour")),
            ("Vignettes", true, n => n.Contains("vignette")),
            ("Skins", false, n => n.StartsWith("played_")),
        };
        foreach (var (name, view, has) in categories)
            db.data.Add(New<StatisticCategory>(("name", name), ("viewCategory", view), ("statistics", all.Where(has).ToList())));
        return db;
    }

    public static List<ProjectX.Stats.CharacterSkinStats> CharacterSkinStats()
    {
        return Archetypes.Select(c => new ProjectX.Stats.CharacterSkinStats
        {
            type = c,
            skinStatsNames = Enumerable.Range(0, 6).Select(s => "played_" + Lower(c) + "_skin" + s).ToList(),
        }).ToList();
    }

    /// <summary>The profile's statistics; the asset's Awake (its load hook) runs again once the list is filled.</summary>
    public static ProjectX.UI.PlayerProfileData PlayerProfileData()
    {
        var data = Asset<ProjectX.UI.PlayerProfileData>("PlayerProfileData");
        (ProjectX.UI.StatisticDisplayType type, string token, Statistics stat)[] rows =
        {
            (ProjectX.UI.StatisticDisplayType.Default, "Profile/GamesPlayed", Statistics.game_played),
            (ProjectX.UI.StatisticDisplayType.Default, "Profile/GamesWon", Statistics.game_win),
            (ProjectX.UI.StatisticDisplayType.Default, "Profile/QuarryKills", Statistics.kills_quarry),
            (ProjectX.UI.StatisticDisplayType.Default, "Profile/HunterKills", Statistics.kills_hunter),
            (ProjectX.UI.StatisticDisplayType.Default, "Profile/TotalFavour", Statistics.total_favour),
            (ProjectX.UI.StatisticDisplayType.AveragePerGame, "Profile/FavourPerGame", Statistics.total_favour),
            (ProjectX.UI.StatisticDisplayType.Minutes, "Profile/TimeInVignettes", Statistics.seconds_in_vignette),
            (ProjectX.UI.StatisticDisplayType.Default, "Profile/PiesEaten", Statistics.vignette_eat),
        };
        foreach (var (type, token, stat) in rows)
            data.data.Add(new ProjectX.UI.PlayerProfileDataElement { displayType = type, localisationToken = token, statisticString = stat.ToString() });
        // ScriptableObject.CreateInstance runs Awake while the list is still empty, so Awake is
        // called again here, once the rows are in. If the type has no non-public instance Awake,
        // GetMethod returns null and the Invoke throws.
        typeof(ProjectX.UI.PlayerProfileData).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(data, null);
        return data;
    }

    /// <summary>XP needed to go from a level to the next.</summary>
    public static AnimationCurve XPCurve()
    {
        // Keyframe(time, value) gives zero tangents, so the curve eases between keys instead of
        // running straight. Level 1 needs 1000 XP, level 10 needs 5000 and level 50 needs 15000.
        return new AnimationCurve(new Keyframe(1f, 1000f), new Keyframe(10f, 5000f), new Keyframe(50f, 15000f),
            new Keyframe(100f, 25000f), new Keyframe(999f, 60000f));
    }

    public static ProjectX.PlayerXP.XPRewardData XPRewards()
    {
        var rewards = new List<ProjectX.PlayerXP.XPReward>();
        foreach (ProjectX.PlayerXP.XPRewardType t in Enum.GetValues(typeof(ProjectX.PlayerXP.XPRewardType)))
        {
            if (t == ProjectX.PlayerXP.XPRewardType.None) continue;
            int value;
            switch (t)
            {
                case ProjectX.PlayerXP.XPRewardType.FirstGameOfDay: value = 1000; break;
                case ProjectX.PlayerXP.XPRewardType.FirstWinOfDay: value = 1500; break;
                case ProjectX.PlayerXP.XPRewardType.ConsecutiveMatch: value = 250; break;
                case ProjectX.PlayerXP.XPRewardType.MostKills:
                case ProjectX.PlayerXP.XPRewardType.MostStuns: value = 200; break;
                // Relies on Rank1..Rank8 being consecutive enum values: Rank1 gives 100 * (9 - 0)
                // = 900 and Rank8 gives 100 * (9 - 7) = 200. Any other type not listed above also
                // lands here. One placed after Rank8 would get 100 or less, down to negative
                // values.
                default: value = 100 * (9 - (t - ProjectX.PlayerXP.XPRewardType.Rank1)); break; // Rank1 900 .. Rank8 200
            }
            rewards.Add(new ProjectX.PlayerXP.XPReward { term = "XP/" + t, type = t, value = value });
        }
        return Asset<ProjectX.PlayerXP.XPRewardData>("XPRewardData", ("rewards", rewards));
    }

    /// <summary>The regions the ratings service runs in, each with its identity pool.</summary>
    public static object AWSRegions()
    {
        // The nested type is private, so it is found by name and the list is returned as object.
        // If the type is renamed, GetNestedType returns null and CreateInstance throws.
        Type pool = typeof(ProjectX.Ratings.AWSConnectionManager).GetNestedType("RegionAndIdentityPool", BindingFlags.NonPublic);
        // A List of the private type itself, not of object, so it can be assigned to a field of
        // that list type.
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(pool));
        foreach (string region in new[] { "us-east-1", "eu-west-1", "ap-southeast-2" })
        {
            object entry = Activator.CreateInstance(pool, true);
            Set(entry, "PoolRegion", region);
            Set(entry, "IdentityPoolID", region + ":00000000-0000-0000-0000-000000000000");
            list.Add(entry);
        }
        return list;
    }

    // ---- levels and characters ----

    public static LevelsData Levels()
    {
        var levels = new List<LevelData>();
        foreach (LevelType l in LevelTypes)
        {
            // The three ships are played; their sub-areas are parts of them, not maps of their own.
            bool subArea = l.ToString().Contains("_");
            levels.Add(New<LevelData>(("levelType", l), ("disabled", subArea), ("quarryNearRange", 20f),
                ("assetBundleName", "env_" + l.ToString().ToLowerInvariant() + ".ab"), ("assetName", l.ToString()),
                ("nameToken", "Server/" + l)));
        }
        return Asset<LevelsData>("LevelsData", ("levelData", levels));
    }

    public static CharactersData Characters()
    {
        var characters = new List<CharacterData>();
        foreach (CharacterType c in Archetypes)
        {
            var skins = new List<CharacterSkinData>();
            for (int s = 0; s < 6; s++)
            {
                // Skin 0 is always unlocked, skins 1-3 come from favour achievements, and skins
                // 4-5 from DLC_Deluxe.
                SkinUnlockType unlock = s == 0 ? SkinUnlockType.None : s <= 3 ? SkinUnlockType.Achievement : SkinUnlockType.DLC_Deluxe;
                // Builds FAVOUR_ADMIRAL_1 .. FAVOUR_ADMIRAL_3 for skins 1-3. Every archetype needs
                // these Achievements members, or Enum.Parse throws. The names are split again in
                // AchievementTriggers, so both places must keep the same shape.
                Achievements achievement = s >= 1 && s <= 3 ? Enum.Parse<Achievements>("FAVOUR_" + c.ToString().ToUpperInvariant() + "_" + s) : Achievements.None;
                skins.Add(New<CharacterSkinData>(("skinIndex", s), ("loadoutIndex", s), ("unlockType", unlock),
                    ("achievementType", achievement), ("tagName", c + "_Skin" + s),
                    ("skinName", "Characters/" + c + "_Skin" + s), ("skinDescription", "Characters/" + c + "_Skin" + s + "_Desc"),
                    ("skinLockedDescription", "Characters/" + c + "_Skin" + s + "_Locked"),
                    ("assetBundleName", "characters_" + Lower(c) + ".ab"), ("materialNames", new[] { c + "_Skin" + s }),
                    ("loadoutColours", new[] { Color.white })));
            }
            characters.Add(New<CharacterData>(("characterType", c), ("assetBundleName", "characters_" + Lower(c) + ".ab"),
                ("assetName", c.ToString()), ("defaultWeapons", new DefaultWeapon[0]), ("materialKeywords", new[] { "_MainTex" }),
                ("characterSkins", skins.ToArray())));
        }
        // The guard is an NPC outside Archetypes. It gets one skin with no loadout colours, and no
        // triggers, statistics or portrait offset.
        characters.Add(New<CharacterData>(("characterType", CharacterType.Guard_Male), ("isNPC", true),
            ("assetBundleName", "characters_guard.ab"), ("assetName", "Guard_Male"), ("defaultWeapons", new DefaultWeapon[0]),
            ("materialKeywords", new[] { "_MainTex" }),
            ("characterSkins", new[] { New<CharacterSkinData>(("tagName", "Guard_Male_Skin0"), ("assetBundleName", "characters_guard.ab"), ("materialNames", new[] { "Guard_Male_Skin0" }), ("loadoutColours", new Color[0])) })));
        var attachments = new List<CharacterAttachmentsData>();
        foreach (CharacterAttachmentType a in Enum.GetValues(typeof(CharacterAttachmentType)))
            if (a != CharacterAttachmentType.None && a != CharacterAttachmentType.Total)
                attachments.Add(New<CharacterAttachmentsData>(("attachmentType", a), ("assetBundleName", "characters_attachments.ab"),
                    ("assetName", a.ToString()), ("hand", CharacterAttachmentHand.Right)));
        return Asset<CharactersData>("CharactersData", ("characterData", characters), ("attachmentsData", attachments));
    }

    public static CharacterPortraitPositionData PortraitPositions()
    {
        var data = Asset<CharacterPortraitPositionData>("CharacterPortraitPositionData");
        data.portraitPositions = new List<CharacterPortraitPositionData.PortraitTypePositionData>
        {
            new CharacterPortraitPositionData.PortraitTypePositionData { portraitType = CharacterPortraitManager.PortraitType.FullBody, hookPosition = new Vector3(0f, 0f, 0f), cameraRotation = Vector3.zero },
            new CharacterPortraitPositionData.PortraitTypePositionData { portraitType = CharacterPortraitManager.PortraitType.HeadAndShoulders, hookPosition = new Vector3(0f, -0.6f, -1.8f), cameraRotation = new Vector3(5f, 0f, 0f) },
        };
        // Offsets cover the eight archetypes only, each at zero.
        data.characterOffsets = Archetypes.Select(c => new CharacterPortraitPositionData.CharacterTypeOffsetData { characterType = c, offsetPosition = Vector3.zero }).ToList();
        return data;
    }

    // ---- game data ----

    public static ProjectX.Interactions.InteractionData Interactions()
    {
        return Asset<ProjectX.Interactions.InteractionData>("InteractionData",
            ("interactionData", new List<ProjectX.Interactions.InteractionTypeData>()), ("clueSprite", BlankSprite("Clue")));
    }

    public static ProjectX.Data.BotNameData BotNames()
    {
        return Asset<ProjectX.Data.BotNameData>("BotNameData",
            ("botForenames", new[] { "Albert", "Beatrice", "Cornelius", "Dorothea", "Edmund", "Florence", "Gideon", "Harriet" }),
            ("botSurnames", new[] { "Ashworth", "Blackwood", "Cavendish", "Dunmore", "Everleigh", "Fairfax", "Grimsby", "Hawthorne" }),
            ("appendBotToName", true), ("addNameWhitespace", true));
    }

    public static ProjectX.Abilities.AbilityHudData AbilityHud()
    {
        var textures = new List<ProjectX.Abilities.AbilityHudTexture>();
        foreach (ProjectX.Abilities.LoadoutAbilityType a in Enum.GetValues(typeof(ProjectX.Abilities.LoadoutAbilityType)))
            if (a != ProjectX.Abilities.LoadoutAbilityType.None && !a.ToString().Equals("Total"))
                textures.Add(New<ProjectX.Abilities.AbilityHudTexture>(("abilityType", a), ("hudSprite", BlankSprite(a + "Hud")), ("iconTexture", BlankSprite(a + "Icon"))));
        return Asset<ProjectX.Abilities.AbilityHudData>("AbilityHudData", ("abilityTextures", textures.ToArray()));
    }

    public static ProjectX.Data.GameData Game()
    {
        return Asset<ProjectX.Data.GameData>("GameData",
            ("nearSightBlockers", (LayerMask)LayerMask.GetMask("Default", "Wall", "Prop")), ("hunterNearHeight", 3f),
            ("hunterNearDistance", 12f), ("timeForQuarryAfterKill", 5f), ("minNumberOfPlayers", 4));
    }

    // ---- loading screens, hints, timers ----

    public static UILoadingScreenBasicData LoadingScreens(UILoadingScreenTemplate template, UILoadingScreenTemplate searching)
    {
        var items = new List<UILoadingScreenBasicDataItem>();
        foreach (UILoadingScreenBasicType t in Enum.GetValues(typeof(UILoadingScreenBasicType)))
        {
            // None and Total are skipped. Searching alone uses the second template.
            if (t == UILoadingScreenBasicType.None || t == UILoadingScreenBasicType.Total) continue;
            items.Add(new UILoadingScreenBasicDataItem
            {
                type = t,
                template = t == UILoadingScreenBasicType.Searching ? searching : template,
                titleText = "LoadingScreen/" + t + "Title",
                detailsText = "LoadingScreen/" + t + "Details",
                backgroundSprite = BlankSprite("LoadingScreen" + t),
            });
        }
        return Asset<UILoadingScreenBasicData>("UILoadingScreenBasicData", ("data", items));
    }

    public static ProjectX.UI.XUILoadingScreenLevelData LevelLoadingScreens(UILoadingScreenTemplate template)
    {
        // Every level type gets a loading screen, disabled sub-areas included.
        var items = LevelTypes.Select(l => new ProjectX.UI.XUILoadingScreenLevelDataItem
        {
            type = l,
            template = template,
            titleText = "Server/" + l,
            detailsText = "Levels/" + l + "_Desc",
            backgroundSprite = BlankSprite("LoadingScreen" + l),
        }).ToList();
        return Asset<ProjectX.UI.XUILoadingScreenLevelData>("XUILoadingScreenLevelData", ("data", items));
    }

    static UILoadingScreenHintsData loadingHints;

    public static UILoadingScreenHintsData LoadingHints()
    {
        // Built on the first call and cached, so every caller shares the same asset. There are
        // eight hints, LoadingHint1 .. LoadingHint8.
        return loadingHints ??= Asset<UILoadingScreenHintsData>("UILoadingScreenHintsData",
            ("loadingHints", Enumerable.Range(1, 8).Select(i => "Hints/LoadingHint" + i).ToList()));
    }

    /// <summary>The match timers, one per TimerID in its order.</summary>
    public static ProjectX.UI.TimerData Timers()
    {
        // T stands for the Lobby timer type. The entries keep the order of this array.
        var T = ProjectX.UI.UITimerElement.TimerType.Lobby;
        (ProjectX.UI.TimerInfo.TimerID id, ProjectX.UI.UITimerElement.TimerType type, float seconds)[] timers =
        {
            (ProjectX.UI.TimerInfo.TimerID.LobbyCountdown, T, 45f),
            (ProjectX.UI.TimerInfo.TimerID.LeaderboardWinnerCountdown, ProjectX.UI.UITimerElement.TimerType.Leaderboard, 8f),
            (ProjectX.UI.TimerInfo.TimerID.LeaderboardAccoladesCountdown, ProjectX.UI.UITimerElement.TimerType.Leaderboard, 8f),
            (ProjectX.UI.TimerInfo.TimerID.LeaderboardStatsCountdown, ProjectX.UI.UITimerElement.TimerType.Leaderboard, 12f),
            (ProjectX.UI.TimerInfo.TimerID.GameCountdown, ProjectX.UI.UITimerElement.TimerType.Gameplay, 600f),
            (ProjectX.UI.TimerInfo.TimerID.GameStart, ProjectX.UI.UITimerElement.TimerType.MatchStart, 10f),
            (ProjectX.UI.TimerInfo.TimerID.LobbyAllPlayersReady, T, 10f),
        };
        var info = timers.Select(t => new ProjectX.UI.TimerInfo { timerID = t.id, timerEvent = t.type, timerDuration = t.seconds }).ToArray();
        return Asset<ProjectX.UI.TimerData>("TimerData", ("timerInfo", info));
    }

    /// <summary>
    /// The panel that shows each message reaching the message manager's ClientSendMessage: sent by
    /// the server (as string, int or kill messages, kills turned to the victim's or countered side),
    /// or raised locally. Status lines with no values go to the secondary panel, the game's end to
    /// its own, the rest to the top of the screen.
    /// </summary>
    public static NetworkMessageData NetworkMessages()
    {
        var messages = new List<NetworkMessageData.MessageData>();
        // Every message shows for 4 seconds. A type not listed here gets no entry.
        void Show(NetworkMessageHandler panel, params Msg[] types) => messages.AddRange(types.Select(t => new NetworkMessageData.MessageData
            { messageType = t, messageHandler = panel, messageDuration = 4f }));
        Show(NetworkMessageHandler.Secondary, Msg.NewQuarry, Msg.NewHunter, Msg.LostHunterLeft, Msg.RoundEnd60, Msg.RoundEnd10, Msg.RFKChanged);
        Show(NetworkMessageHandler.GameEnd, Msg.EndGame, Msg.GameOver);
        Show(NetworkMessageHandler.TopScreen, Msg.StartGame, Msg.QuarryKill, Msg.HunterKill, Msg.InnocentKill, Msg.InnocentKillSelfDefence,
            Msg.KilledByHunter, Msg.KilledByQuarry, Msg.KilledInnocently, Msg.BeenCountered, Msg.BeenCounteredByQuarry, Msg.BeenCounteredByHunter,
            Msg.ArrestedDuringAttack, Msg.ArrestedDuringHumiliation, Msg.ArrestedPreAttack, Msg.AttemptedInnocentKill, Msg.HonourWarning,
            Msg.HonourRejoinWarning, Msg.LostQuarryKilled, Msg.LostQuarryLeft, Msg.LostHunter, Msg.PickedUpWeapon);
        return Asset<NetworkMessageData>("NetworkMessageData", ("messageDatas", messages));
    }

    public static ProjectX.Hints.ContextSensitiveHintData ContextHints()
    {
        var hints = new List<ProjectX.Hints.ContextHintData>();
        foreach (ProjectX.Hints.HintType h in Enum.GetValues(typeof(ProjectX.Hints.HintType)))
            if (h != ProjectX.Hints.HintType.None && h != ProjectX.Hints.HintType.Total)
                hints.Add(New<ProjectX.Hints.ContextHintData>(("hintType", h), ("hintText", "Hints/" + h), ("timeForHint", 6u), ("timesToShow", 3)));
        return Asset<ProjectX.Hints.ContextSensitiveHintData>("ContextSensitiveHintData", ("hintData", hints), ("lowRFKScore", 2u));
    }

    // ---- matchmaking: the fuzzy rules that score servers ----

    enum Shape { Triangle = FuzzySet.MembershipTypes.Triangle, Grade = FuzzySet.MembershipTypes.Grade, ReverseGrade = FuzzySet.MembershipTypes.ReverseGrade }

    static FuzzySet FSet(string name, Shape shape, params float[] x)
    {
        // xVals is always four long; points not given stay 0. For example, the Ping Good triangle
        // (50, 120, 250) becomes {50, 120, 250, 0}. More than four points makes Array.Copy throw.
        float[] xVals = new float[4];
        Array.Copy(x, xVals, x.Length);
        return New<FuzzySet>(("setName", name), ("membershipType", (FuzzySet.MembershipTypes)shape), ("xVals", xVals));
    }

    static FuzzyVariable Variable(string name, float min, float max, params FuzzySet[] sets)
    {
        return New<FuzzyVariable>(("variableName", name), ("minVal", min), ("maxVal", max), ("sets", sets.ToList()));
    }

    static FuzzyRule Rule(string name, string element0, FuzzyRule.Condition condition, string element1)
    {
        // The constructor is looked up among public and non-public ones alike. The rule name is
        // not a constructor argument, so it is set afterwards.
        var rule = (FuzzyRule)Activator.CreateInstance(typeof(FuzzyRule), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
            null, new object[] { element0, condition, element1 }, null);
        Set(rule, "ruleName", name);
        return rule;
    }

    /// <summary>
    /// The server variables, each with Great/Good/Bad sets: Ping (ms, unknown is 9000), Players
    /// (humans on it), Friends, ServerType (1 dedicated), GameStatus (1 in game) and RankDif
    /// (rating difference; its sets are re-shaped from the player's deviation before each search).
    /// </summary>
    static List<FuzzyVariable> ServerVariables()
    {
        return new List<FuzzyVariable>
        {
            Variable("Ping", 0f, 1000f, FSet("Great", Shape.ReverseGrade, 50f, 100f), FSet("Good", Shape.Triangle, 50f, 120f, 250f), FSet("Bad", Shape.Grade, 150f, 300f)),
            Variable("Players", 0f, 8f, FSet("Great", Shape.Grade, 3f, 6f), FSet("Good", Shape.Triangle, 0f, 3f, 6f), FSet("Bad", Shape.ReverseGrade, 0f, 1f)),
            Variable("Friends", 0f, 8f, FSet("Great", Shape.Grade, 0f, 1f), FSet("Good", Shape.Triangle, 0f, 1f, 2f), FSet("Bad", Shape.ReverseGrade, 0f, 1f)),
            Variable("ServerType", 0f, 1f, FSet("Great", Shape.Grade, 0f, 1f), FSet("Good", Shape.Triangle, 0f, 0.5f, 1f), FSet("Bad", Shape.ReverseGrade, 0f, 1f)),
            Variable("GameStatus", 0f, 1f, FSet("Great", Shape.ReverseGrade, 0f, 1f), FSet("Good", Shape.Triangle, 0f, 0.5f, 1f), FSet("Bad", Shape.Grade, 0f, 1f)),
            Variable("RankDif", 0f, 100000000f, FSet("Great", Shape.ReverseGrade, 0f, 100f), FSet("Good", Shape.Triangle, 0f, 100f, 200f), FSet("Bad", Shape.Grade, 100f, 200f)),
        };
    }

    public static List<FuzzyVariableSet> ServerVariableSets()
    {
        return new[] { "Public", "Private" }.Select(n =>
        {
            var set = new FuzzyVariableSet { SetName = n };
            // Each call to ServerVariables makes new variables and sets. Public and Private
            // therefore never share a RankDif whose sets get re-shaped.
            set.AllVariables.AddRange(ServerVariables());
            return set;
        }).ToList();
    }

    public static List<FuzzyRule> ServerRules()
    {
        var C = FuzzyRule.Condition.Is;
        // Compound rules name earlier rules as their elements, e.g. "PingGreat" inside
        // PingAndPlayersGreat. Renaming a rule means renaming every use of it, including the
        // output sets below.
        return new List<FuzzyRule>
        {
            Rule("PingGreat", "Ping", C, "Great"),
            Rule("PingBad", "Ping", C, "Bad"),
            Rule("PingOk", "Ping", FuzzyRule.Condition.Not, "Bad"),
            Rule("PlayersGreat", "Players", C, "Great"),
            Rule("PlayersBad", "Players", C, "Bad"),
            Rule("PlayersOk", "Players", FuzzyRule.Condition.Not, "Bad"),
            Rule("FriendsGreat", "Friends", C, "Great"),
            Rule("DedicatedGreat", "ServerType", C, "Great"),
            Rule("LobbyGreat", "GameStatus", C, "Great"),
            Rule("RankGreat", "RankDif", C, "Great"),
            Rule("RankGood", "RankDif", C, "Good"),
            Rule("RankBad", "RankDif", C, "Bad"),
            Rule("PingAndPlayersGreat", "PingGreat", FuzzyRule.Condition.And, "PlayersGreat"),
            Rule("ConnectionOk", "PingOk", FuzzyRule.Condition.And, "PlayersOk"),
            Rule("LobbyOrDedicated", "LobbyGreat", FuzzyRule.Condition.Or, "DedicatedGreat"),
            Rule("GreatServer", "FriendsGreat", FuzzyRule.Condition.Or, "PingAndPlayersGreat"),
            Rule("GoodServer", "ConnectionOk", FuzzyRule.Condition.And, "LobbyOrDedicated"),
            Rule("BadServer", "PingBad", FuzzyRule.Condition.Or, "PlayersBad"),
            Rule("RankGreatServer", "RankGreat", FuzzyRule.Condition.And, "ConnectionOk"),
            Rule("RankGoodServer", "RankGood", FuzzyRule.Condition.And, "ConnectionOk"),
            Rule("RankBadServer", "RankBad", FuzzyRule.Condition.Or, "PingBad"),
        };
    }

    /// <summary>
    /// The match score (0-10, a server must beat minMatchCompatibility): Bad, Good and Great curves
    /// from left to right. "Default" scores by connection and friends, "Rank" by rating difference.
    /// </summary>
    public static List<FuzzyOutputSet> ServerOutputSets()
    {
        FuzzyOutputSet OutputSet(string name, string bad, string good, string great)
        {
            FuzzyOutput Output(string outputName, string rule, FuzzySet shape) =>
                New<FuzzyOutput>(("outputName", outputName), ("baseRule", Rule(outputName, null, FuzzyRule.Condition.RuleIs, rule)),
                    ("fuzzyOutput", shape), ("allRules", new List<FuzzyRule>()));
            // The score runs 0-10. Bad fades out between 2 and 4, Good peaks at 5 (2-8), and Great
            // rises between 6 and 8. Scores 2-4 and 6-8 belong to two sets at once.
            return New<FuzzyOutputSet>(("outputName", name), ("minVal", 0f), ("maxVal", 10f), ("alterAmount", 1f),
                ("outputs", new List<FuzzyOutput>
                {
                    Output("Bad", bad, FSet("Bad", Shape.ReverseGrade, 2f, 4f)),
                    Output("Good", good, FSet("Good", Shape.Triangle, 2f, 5f, 8f)),
                    Output("Great", great, FSet("Great", Shape.Grade, 6f, 8f)),
                }));
        }
        return new List<FuzzyOutputSet>
        {
            OutputSet("Rank", "RankBadServer", "RankGoodServer", "RankGreatServer"),
            OutputSet("Default", "BadServer", "GoodServer", "GreatServer"),
        };
    }
}

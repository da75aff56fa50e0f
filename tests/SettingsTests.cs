using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.Abilities;
using ProjectX.EventSystem;
using SELDELOR.UI;
using ServerConfigList;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

/// <summary>
/// Settings, server configs and the last-used loadout prefs, with
/// the managers and assets built as the boot scene holds them.
/// </summary>
public class SettingsTests : GameTest
{
    static SettingsConfig Defaults()
    {
        SettingsConfig c = ScriptableObject.CreateInstance<SettingsConfig>();
        c.name = "DefaultSettingsConfig";
        c.fullScreen = 1; c.resolution = 0; c.vsync = true; c.graphicQuality = 2;
        c.antiAliasing = 1; c.ambientOcclusion = 1; c.depthOfField = 0; c.eyeAdaption = 1; c.bloom = 1;
        c.modelDetail = 2; c.textureQuality = 0; c.anisotropicTextures = true; c.shadowQuality = 2; c.lightingQuality = 2;
        c.masterVolume = 90; c.sfxVolume = 80; c.musicVolume = 70; c.voiceVolume = 60;
        c.mouseSensitivity = 50; c.controllerSensitivity = 40; c.defaultServerPort = "7777";
        return c;
    }

    /// <summary>The settings manager with its current and default configs and the advanced post-processing profile; Start runs on the first frame.</summary>
    SettingsConfigManager Settings(SettingsConfig defaults, PostProcessingProfile advanced)
    {
        SettingsConfig current = ScriptableObject.CreateInstance<SettingsConfig>();
        current.name = "SettingsConfig";
        return Create<SettingsConfigManager>("SettingsConfigManager", ("settingsConfig", current),
            ("defaultSettingsConfig", defaults), ("advancedPostProcessingProfile", advanced));
    }

    static ServerConfig Preset(string name)
    {
        ServerConfig preset = ScriptableObject.CreateInstance<ServerConfig>();
        preset.name = name;
        return preset;
    }

    public override void Dispose()
    {
        Screen.SetResolution(1920, 1080, true);
        base.Dispose();
    }

    [Fact]
    public void At_start_the_stored_settings_overlay_the_defaults_and_are_applied_and_saved()
    {
        PlayerPrefs.SetInt("UnityGraphicsQuality", 0);
        PlayerPrefs.SetInt("MbgShadowQuality", 1);
        PlayerPrefs.SetInt("MbgBloom", 0);
        PlayerPrefs.SetInt("MbgSfxVolume", 35);
        PlayerPrefs.SetInt("MbgDefaultServerPort", 8888);
        PlayerPrefs.SetInt("MbgDefaultSettings", 0);
        ServerConfig preset = Preset("Default");
        ServerConfigManager servers = Create<ServerConfigManager>("ServerConfigManager", ("serverConfigPresets", new[] { preset }));
        float mouseSensitivity = -1f;
        System.Action<float> onMouseSensitivity = v => mouseSensitivity = v;
        EventHandler.RegisterEvent(Events.GetEventIDString(EventID.MouseSensitivityChanged), onMouseSensitivity);
        SettingsConfig defaults = Defaults();
        PostProcessingProfile advanced = ScriptableObject.CreateInstance<PostProcessingProfile>();

        SettingsConfigManager settings = Settings(defaults, advanced);
        Frames(1);
        EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.MouseSensitivityChanged), onMouseSensitivity);

        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
        Assert.Equal(12f, QualitySettings.shadowDistance);
        Assert.Equal(2f, QualitySettings.lodBias);
        Assert.False(advanced.bloom.enabled);
        Assert.True(advanced.antialiasing.enabled);
        float sfx, music;
        AkSoundEngine.GetRTPCValue("SfxVolume", null, out sfx);
        AkSoundEngine.GetRTPCValue("MusicVolume", null, out music);
        Assert.Equal(35f, sfx);
        Assert.Equal(70f, music);
        Assert.Equal(50f, mouseSensitivity);
        Assert.Equal(8888, servers.DefaultServerPort);
        Assert.Equal(8888, preset.serverPort);

        Assert.Equal(70, PlayerPrefs.GetInt("MbgMusicVolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("MbgDefaultSettings"));
        Assert.Equal(35, settings.SettingsConfig.sfxVolume);
        Assert.Equal(80, defaults.sfxVolume);
    }

    [Fact]
    public void A_first_start_picks_the_default_screen_mode_and_a_mode_the_player_chose_is_kept_at_the_next_start()
    {
        Screen.SetResolution(1280, 720, true);
        SettingsConfigManager settings = Settings(Defaults(), ScriptableObject.CreateInstance<PostProcessingProfile>());
        Frames(1);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1080, Screen.height);
        Assert.Equal(1, PlayerPrefs.GetInt("MbgDefaultSettings"));

        // The options screen's Apply: save, then apply, the edited config (1440 x 900, windowed).
        SettingsConfig chosen = settings.SettingsConfig;
        chosen.resolution = 3;
        chosen.fullScreen = 0;
        settings.SaveSettings(chosen, false);
        settings.ApplySettings(chosen, false);
        Assert.Equal(1440, Screen.width);

        settings.UpdateSettings();
        Assert.Equal(1440, Screen.width);
        Assert.Equal(900, Screen.height);
        Assert.False(Screen.fullScreen);
        Assert.Equal(3, settings.SettingsConfig.resolution);

        // A mode stored by another monitor, past this one's list, keeps the size; the rest applies.
        chosen.resolution = 99;
        chosen.vsync = false;
        settings.ApplySettings(chosen, false);
        Assert.Equal((1440, 0), (Screen.width, QualitySettings.vSyncCount));
    }

    [Fact]
    public void A_server_config_is_saved_as_a_json_file_listed_loaded_back_and_deleted()
    {
        ServerConfigManager manager = Create<ServerConfigManager>("ServerConfigManager",
            ("serverConfigPresets", new[] { Preset("Default") }),
            ("namePopupData", ScriptableObject.CreateInstance<PopupData>()),
            ("deletePopupData", ScriptableObject.CreateInstance<PopupData>()));
        ServerConfigListView view = Create<ServerConfigListView>("ServerConfigListView", ("data", ScriptableObject.CreateInstance<ServerConfig>()));
        UIPopupBox.PopupButtonDelegate confirm = null;
        manager.SetupPopup += (info, one, two, three) => confirm = one;
        List<string> options = null;
        manager.UpdateDropdownOptions += list => options = list.Select(o => o.text).ToList();

        manager.DropdownSelected(0, true);
        view.data.serverName = "Friday Night";
        view.data.password = "secret";
        view.data.numberOfBots = 3;
        view.data.gameEndCondition = (int)ServerConfig.GameEndCondition.Score;
        view.data.winningScore = 50;
        manager.SaveAsPresetButton();
        confirm("Friday");

        string file = Path.Combine(Application.persistentDataPath, "ServerConfigs", "Friday.json");
        Assert.True(File.Exists(file));
        Assert.Equal(new[] { "Friday" }, options);
        Assert.Equal("Friday", UserPrefs.GetLastUsedServerConfig());

        manager.DropdownSelected(0, true);
        Assert.Equal(string.Empty, view.data.serverName);
        manager.DropdownSelected(manager.GetDropdownIndexForLastUsedServerConfig(), true);
        Assert.Equal("Friday Night", view.data.serverName);
        Assert.Equal(3, view.data.numberOfBots);
        Assert.Equal(50, view.data.winningScore);
        Assert.Equal(File.ReadAllText(file), JsonUtility.ToJson(view.data));
        manager.OnServerConfigWriteData("Friday", false);                  // a new file under a taken name
        Assert.Equal("Friday1", UserPrefs.GetLastUsedServerConfig());
        File.Delete(Path.Combine(Application.persistentDataPath, "ServerConfigs", "Friday1.json"));

        // A file holding only a name takes every other value from the default config, and the
        // list view's re-write of it keeps none of the config loaded before.
        string partial = Path.Combine(Application.persistentDataPath, "ServerConfigs", "Partial.json");
        File.WriteAllText(partial, "{\"serverName\":\"Partial\"}");
        manager.DropdownRequestsOptionsData(false);
        manager.DropdownSelected(1 + options.IndexOf("Partial"), true);
        Assert.Equal("Partial", view.data.serverName);
        Assert.Equal(string.Empty, view.data.password);
        Assert.Equal(0, view.data.numberOfBots);
        Assert.DoesNotContain("secret", File.ReadAllText(partial));
        Assert.Equal(string.Empty, manager.DefaultConfig.serverName);
        File.Delete(partial);
        manager.DropdownRequestsOptionsData(false);
        manager.DropdownSelected(1 + options.IndexOf("Friday"), true);

        int selected = -1;
        manager.SetDropdownSelected += i => selected = i;
        manager.DeletePresetButton();
        confirm(null);
        Assert.False(File.Exists(file));
        Assert.Empty(options);
        Assert.Equal(0, selected);
    }

    [Fact]
    public void A_config_without_name_or_password_may_host_only_with_the_quick_play_settings()
    {
        ServerConfig preset = Preset("Default");
        Create<ServerConfigManager>("ServerConfigManager", ("serverConfigPresets", new[] { preset }));
        ServerConfig config = Object.Instantiate(preset);
        Assert.Equal(ServerConfig.ConfigCompareTypes.Total, ServerConfig.CompareSettings(config, preset));
        MethodInfo validate = typeof(ProjectX.Networking.UNetManager).GetMethod("ValidateServerConfig", BindingFlags.NonPublic | BindingFlags.Static);
        ServerConfigManager.Instance.CurrentServerConfig = config;

        config.serverName = "Friday";
        config.gameEndCondition = (int)ServerConfig.GameEndCondition.Time;
        config.winningScore = 99;
        Assert.Equal(ServerConfig.ConfigCompareTypes.Total ^ ServerConfig.ConfigCompareTypes.NameSame, ServerConfig.CompareSettings(config, preset));
        Assert.True((bool)validate.Invoke(null, null));

        config.numberOfBots = 4;
        config.weaponReward1st = 1;
        Assert.Equal(ServerConfig.ConfigCompareTypes.PasswordSame | ServerConfig.ConfigCompareTypes.GameplaySame, ServerConfig.CompareSettings(config, preset));
        Assert.False((bool)validate.Invoke(null, null));

        config.password = "secret";
        Assert.True((bool)validate.Invoke(null, null));
    }

    [Fact]
    public void The_last_used_abilities_fall_back_to_Shield_and_Reveal_unless_they_are_two_different_valid_ones()
    {
        Assert.Equal((int)LoadoutAbilityType.Shield, UserPrefs.GetLastUsedAbility1());
        Assert.Equal((int)LoadoutAbilityType.Reveal, UserPrefs.GetLastUsedAbility2());

        UserPrefs.SetLastUsedAbility1((int)LoadoutAbilityType.Flash);
        UserPrefs.SetLastUsedAbility2((int)LoadoutAbilityType.Teleport);
        Assert.Equal((int)LoadoutAbilityType.Flash, UserPrefs.GetLastUsedAbility1());
        Assert.Equal((int)LoadoutAbilityType.Teleport, UserPrefs.GetLastUsedAbility2());

        UserPrefs.SetLastUsedAbility2((int)LoadoutAbilityType.Flash);
        Assert.Equal((int)LoadoutAbilityType.Shield, UserPrefs.GetLastUsedAbility1());
        Assert.Equal((int)LoadoutAbilityType.Reveal, UserPrefs.GetLastUsedAbility2());

        UserPrefs.SetLastUsedAbility1((int)LoadoutAbilityType.Total);
        UserPrefs.SetLastUsedAbility2((int)LoadoutAbilityType.Teleport);
        Assert.Equal((int)LoadoutAbilityType.Reveal, UserPrefs.GetLastUsedAbility2());
        Assert.Equal((int)LoadoutAbilityType.Shield, UserPrefs.GetLastUsedAbility1());
    }
}

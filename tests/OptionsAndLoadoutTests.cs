using System;
using System.Collections.Generic;
using System.Linq;
using BrareBex.UIListView;
using I2.Loc;
using ProjectX;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.Loadout;
using ProjectX.Player;
using ProjectX.UI;
using ProjectX.EventSystem;
using Rewired;
using SELDELOR.UI;
using SELDELOR.UI.SceneManagement;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Object = UnityEngine.Object;
using PopupButton = SELDELOR.UI.UIPopupBox.PopupButtonDelegate;

/// <summary>
/// The options screen and the loadout screens: the settings list view's apply,
/// revert and default with their popups, rebinding keys through the input mapper, picking a character,
/// skin and abilities, and the profile screen.
/// </summary>
public class OptionsAndLoadoutTests : GameTest
{
    static PopupData PopupAsset(string title)
    {
        PopupData data = ScriptableObject.CreateInstance<PopupData>();
        data.info = new UIPopupBox.PopupInfo { type = UIPopupBox.PopupType.Choice, titleText = title };
        return data;
    }

    static void Press(KeyCode key)
    {
        // The key is held for one frame and released for one, so input sees it go down and then
        // up.
        Input.SetKey(key, true);
        Frames(1);
        Input.SetKey(key, false);
        Frames(1);
    }


    static SettingsConfig Defaults()
    {
        SettingsConfig c = ScriptableObject.CreateInstance<SettingsConfig>();
        c.name = "DefaultSettingsConfig";
        // sfxVolume 80 is the value the options screen starts at and the one Default restores.
        c.fullScreen = 1; c.graphicQuality = 2; c.masterVolume = 90; c.sfxVolume = 80; c.musicVolume = 70; c.voiceVolume = 60;
        c.mouseSensitivity = 50; c.controllerSensitivity = 40; c.defaultServerPort = "7777";
        return c;
    }

    // ---- the options screen ----

    [Fact]
    public void The_options_screen_previews_edits_applies_or_reverts_them_through_its_popups_and_restores_the_defaults()
    {
        LocalizationManager.LoadCsv(LocalisationTests.TermFile());
        SettingsConfig current = ScriptableObject.CreateInstance<SettingsConfig>();
        Create<SettingsConfigManager>("SettingsConfigManager", ("settingsConfig", current), ("defaultSettingsConfig", Defaults()),
            ("advancedPostProcessingProfile", ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>()));
        Frames(1);
        Create<RewiredSettings>();
        UIPopupBox popup = Popup(out Button[] buttons, out TextMeshProUGUI title);
        var fields = RowPrefabs().Concat(new (string, object)[] { ("uiPopupBox", popup), ("localisationCategory", "Settings"),
            ("savePopupData", PopupAsset("Apply")), ("defaultPopupData", PopupAsset("Default")), ("changesLostPopupData", PopupAsset("LoseChanges")),
            ("applyButton", new GameObject("Apply").AddComponent<Button>()), ("defaultButton", new GameObject("Default").AddComponent<Button>()) });
        SettingsConfigListView view = Create<SettingsConfigListView>("SettingsConfigListView", fields.ToArray());
        Frames(1);
        // The switch to the main menu screen comes before any row is read or edited.
        UISceneManager.OnUISceneChanged(SceneManager.CreateScene("Screen_MainMenu"), view.gameObject.scene);
        UIListViewElement RowOf(string field) => view.GetComponentsInChildren<UIListViewElement>(true).Single(r => r.fieldName == field);
        Slider sfx = ((UIListViewSliderElement)RowOf("sfxVolume")).sliderField;
        float Rtpc() { AkSoundEngine.GetRTPCValue("SfxVolume", null, out float v); return v; }
        // 80 is the default config's sfxVolume.
        Assert.Equal(80f, sfx.value);

        // The slider sets the sound engine's value at once; nothing is written to the config or
        // prefs yet.
        sfx.value = 20;                                               // previewed at once, not stored
        Assert.Equal(20f, Rtpc());
        view.SettingsButtonPressed(SettingsConfigButton.SettingsConfigButtonType.Back);
        // Back with an unsaved edit asks before dropping it.
        Assert.Equal("LoseChanges", title.text);
        // The second choice closes it with the edit still pending: the save below still applies
        // 20.
        buttons[1].OnSubmit(null);
        view.SettingsButtonPressed(SettingsConfigButton.SettingsConfigButtonType.Save);
        Assert.Equal("Apply", title.text);
        buttons[0].OnSubmit(null);                                    // apply
        // Apply stores the value in PlayerPrefs and closes the popup.
        Assert.Equal(20, PlayerPrefs.GetInt("MbgSfxVolume"));
        Assert.False(popup.gameObject.activeSelf);

        sfx.value = 5;
        view.SettingsButtonPressed(SettingsConfigButton.SettingsConfigButtonType.Save);
        // Revert takes the config, the sound engine and the slider back to the last applied 20.
        buttons[1].OnSubmit(null);                                    // revert
        Assert.Equal((20, 20f), (current.sfxVolume, Rtpc()));
        Assert.Equal(20f, sfx.value);

        TextMeshProUGUI attackKey = (TextMeshProUGUI)Get(RowOf("inputAttack"), "remapButtonLabel");
        // The label shows the mouse map, not the keyboard map.
        Assert.Equal("Left Mouse Button", attackKey.text);             // the screen shows the mouse map
        ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Mouse, 0, "Default", "Default").DeleteElementMapsWithAction(RewiredConsts.Action.Attack_Target);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SettingsUpdateControls));
        // With no mouse binding left for attack, a controls update clears the label.
        Assert.Equal("", attackKey.text);
        view.SettingsButtonPressed(SettingsConfigButton.SettingsConfigButtonType.Default);
        Assert.Equal("Default", title.text);
        // Accepting Default restores the values in the config and in PlayerPrefs, and the mouse
        // binding too.
        buttons[0].OnSubmit(null);
        Assert.Equal((80, 80), (current.sfxVolume, PlayerPrefs.GetInt("MbgSfxVolume")));
        Assert.Equal(KeyCode.Mouse0, RewiredSettings.Instance.GetInputActionKeyCode(RewiredConsts.Action.Attack_Target));
        Assert.Equal("Left Mouse Button", attackKey.text);
    }

    // ---- the loadout panel ----

    static CharacterData Character(CharacterType type, int skins)
    {
        CharacterData c = new CharacterData();
        Set(c, "characterType", type);
        // Skins are numbered 1 to the count for both skinIndex and loadoutIndex, each with one red
        // colour.
        Set(c, "characterSkins", Enumerable.Range(1, skins).Select(i => { var k = new CharacterSkinData(); Set(k, "skinIndex", i); Set(k, "loadoutIndex", i); Set(k, "loadoutColours", new[] { Color.red }); return k; }).ToArray());
        return c;
    }

    static CharacterManager Characters(params CharacterData[] characters)
    {
        var data = ScriptableObject.CreateInstance<CharactersData>();
        data.characterData = characters.ToList();
        data.attachmentsData = new List<CharacterAttachmentsData>();
        return Create<CharacterManager>(null, ("charactersData", data));
    }

    /// <summary>The lobby loadout panel: a grid, a button prefab made in code and the title/images of each state.</summary>
    static UICharacterLoadout Loadout(CharacterLoadoutConfig config, out Localize title)
    {
        GameObject holder = new GameObject("LoadoutButton (asset)");
        // The button sits under an inactive holder, so it is built and never wakes as a prefab.
        holder.SetActive(false);
        GameObject b = Child(holder, "LoadoutButton");
        b.AddComponent<Button>();
        b.AddComponent<Animator>();
        GameObject grid = Child(b, "Grid");
        grid.AddComponent<GridLayoutGroup>();
        for (int i = 0; i < 4; i++) Child(grid, "Colour" + i).AddComponent<Image>();
        UICharacterLoadoutButton prefab = b.AddComponent<UICharacterLoadoutButton>();
        foreach (string f in new[] { "mainImage", "chipImage", "hoverImage", "lockedImage", "lockedBackgroundImage" })
            Set(prefab, f, Child(b, f).AddComponent<Image>());
        // Both nested types are private, so the states are built by reflection.
        Type stateType = typeof(UICharacterLoadout).GetNestedType("LoadoutStateData", System.Reflection.BindingFlags.NonPublic);
        Type stateEnum = typeof(UICharacterLoadout).GetNestedType("UICharacterLoadoutState", System.Reflection.BindingFlags.NonPublic);
        Array states = Array.CreateInstance(stateType, 5);
        for (int i = 0; i < 5; i++)
        {
            object state = Activator.CreateInstance(stateType);
            // States take enum values 1 to 5, skipping value 0; each title term is "Loadout/" plus
            // the state's name.
            Set(state, "state", Enum.ToObject(stateEnum, i + 1));
            Set(state, "titleTerm", "Loadout/" + Enum.GetName(stateEnum, i + 1));
            Set(state, "images", Enumerable.Range(0, 8).Select(_ => new UICharacterLoadout.LoadoutButtonImages()).ToArray());
            states.SetValue(state, i);
        }
        GameObject go = new GameObject("Loadout");
        // The panel stays inactive until every field is set, so it wakes with its prefab, config
        // and states in place.
        go.SetActive(false);
        go.AddComponent<CanvasGroup>();
        Child(go, "Grid").AddComponent<GridLayoutGroup>();
        title = Child(go, "Title").AddComponent<Localize>();
        UICharacterLoadout loadout = go.AddComponent<UICharacterLoadout>();
        foreach (var (field, value) in new (string, object)[] { ("buttonPrefab", prefab), ("characterLoadoutConfig", config), ("loadoutStateData", states), ("titleLocalisation", title) })
            Set(loadout, field, value);
        go.SetActive(true);
        Frames(1);
        return loadout;
    }

    [Fact]
    public void The_loadout_panel_opens_each_choice_from_its_base_panel_saves_the_pick_and_swaps_an_ability_held_by_the_other_slot()
    {
        Characters(Character(CharacterType.Admiral, 2), Character(CharacterType.Assassin, 1), Character(CharacterType.Brute, 3));
        CharacterLoadoutConfig config = ScriptableObject.CreateInstance<CharacterLoadoutConfig>();
        UICharacterLoadout loadout = Loadout(config, out Localize title);
        var buttons = (List<UICharacterLoadoutButton>)Get(loadout, "buttons");
        void Click(int i) => buttons[i].GetComponent<Button>().OnSubmit(null);
        int Shown() => buttons.Count(b => b.gameObject.activeSelf);
        // The config starts as Admiral with Shield and Reveal.
        Assert.Equal((CharacterType.Admiral, LoadoutAbilityType.Shield, LoadoutAbilityType.Reveal), (config.archetype, config.ability1, config.ability2));
        // The base panel shows 4 buttons.
        Assert.Equal(("Loadout/BaseSelection", 4), (title.Term, Shown()));

        Click(0);                                                     // archetype: one button per character
        // One button per character: 3.
        Assert.Equal(("Loadout/ArchetypeSelection", 3), (title.Term, Shown()));
        Click(2);
        Assert.Equal((CharacterType.Brute, CharacterType.Brute), (config.archetype, UserPrefs.GetLastUsedCharacter()));
        Assert.Equal("Loadout/BaseSelection", title.Term);
        Click(1);                                                     // skins of the chosen character
        // Brute has 3 skins, so 3 buttons show.
        Assert.Equal(("Loadout/SkinSelection", 3), (title.Term, Shown()));

        Click(0);                                                     // a click on a skin button returns to the base panel
        Click(2);                                                     // ability 1: Reveal is slot 2's, so they swap
        // The ability 1 panel shows 5 buttons.
        Assert.Equal(("Loadout/Ability1Selection", 5), (title.Term, Shown()));
        Click(3);
        // Reveal was ability 2's, so picking it for ability 1 swaps the two, and both swapped
        // values are saved to UserPrefs.
        Assert.Equal((LoadoutAbilityType.Reveal, LoadoutAbilityType.Shield), (config.ability1, config.ability2));
        Assert.Equal(((int)LoadoutAbilityType.Reveal, (int)LoadoutAbilityType.Shield), (UserPrefs.GetLastUsedAbility1(), UserPrefs.GetLastUsedAbility2()));
        Click(3);
        // Disguise is held by neither slot, so it only replaces ability 2.
        Click(0);                                                     // ability 2: a free one just replaces
        Assert.Equal((LoadoutAbilityType.Reveal, LoadoutAbilityType.Disguise), (config.ability1, config.ability2));
        Assert.Equal((int)LoadoutAbilityType.Disguise, UserPrefs.GetLastUsedAbility2());

        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ReadyStateChanged), PlayerManager.Instance.LocalPlayerID, true);
        // Once ready, the panel fades to 0.7 and the base buttons stop taking input.
        Assert.Equal(0.7f, loadout.GetComponent<CanvasGroup>().alpha);
        Assert.DoesNotContain(buttons.Take(4), b => b.GetInteractable());
    }

    // ---- the character grid ----

    [Fact]
    public void The_character_grid_offers_the_available_characters_in_order_applies_the_last_used_one_at_connection_and_locks_when_ready()
    {
        LocalizationManager.LoadCsv(LocalisationTests.TermFile());
        // Listed as Doxy, Admiral, Brute; the grid shows them in a different order.
        Characters(Character(CharacterType.Doxy, 2), Character(CharacterType.Admiral, 1), Character(CharacterType.Brute, 3));
        var selectionData = ScriptableObject.CreateInstance<CharacterSelectionData>();
        // Eight selection slots.
        selectionData.characterSelections = Enumerable.Range(1, 8).Select(_ => new CharacterSelection()).ToList();
        GameObject holder = new GameObject("Element (asset)");
        holder.SetActive(false);
        GameObject e = Child(holder, "Element");
        e.AddComponent<Button>();
        e.AddComponent<Animator>();
        e.AddComponent<CanvasGroup>();
        UIMultipleTextElements elementName = Child(e, "Name").AddComponent<UIMultipleTextElements>();
        Set(elementName, "textElements", new List<TextMeshProUGUI> { Child(e, "NameText").AddComponent<TextMeshProUGUI>() });
        UICharacterSelectionElement prefab = e.AddComponent<UICharacterSelectionElement>();
        Set(prefab, "characterName", elementName);
        Set(prefab, "characterInactiveImage", Child(e, "Inactive").AddComponent<Image>());
        Set(prefab, "characterActiveImage", Child(e, "Active").AddComponent<Image>());
        GameObject go = new GameObject("CharacterSelection");
        go.SetActive(false);
        Child(go, "Grid").AddComponent<GridLayoutGroup>();
        TextMeshProUGUI shown = Child(go, "CharacterName").AddComponent<TextMeshProUGUI>();
        UICharacterSelection selection = go.AddComponent<UICharacterSelection>();
        foreach (var (field, value) in new (string, object)[] { ("elementPrefab", prefab), ("characterSelectionData", selectionData), ("playerImages", new RawImage[0]),
            ("characterNames", new[] { shown }), ("skinLocalizes", new Localize[0]), ("ability1Images", new Image[0]), ("ability2Images", new Image[0]) })
            Set(selection, field, value);
        // Set before the grid wakes, so the last-used character is the one read at connection.
        UserPrefs.SetLastUsedCharacter(CharacterType.Brute);
        go.SetActive(true);
        Frames(1);
        var elements = go.GetComponentsInChildren<UICharacterSelectionElement>(true);
        uint local = PlayerManager.Instance.LocalPlayerID;
        void Raise<T>(EventID id, T arg) => EventHandler.ExecuteEvent(Events.GetEventIDString(id), arg);

        Assert.Equal(new[] { CharacterType.Admiral, CharacterType.Brute, CharacterType.Doxy }, elements.Select(x => x.AssociatedCharacterType));
        Assert.Equal("Doxy", elements[2].GetComponentInChildren<UIMultipleTextElements>().GetText());
        // A connection from another player id changes nothing.
        Raise(EventID.PlayerConnected, local + 1);                    // another player: nothing yet
        Assert.Equal("", shown.text ?? "");
        Raise(EventID.PlayerConnected, local);                        // the local player gets the last used character
        Assert.Equal("Brute", shown.text);
        UserPrefs.SetLastUsedCharacter(CharacterType.Admiral);
        // A second connection of the local player does not apply the last used character again.
        Raise(EventID.PlayerConnected, local);                        // only once
        Assert.Equal("Brute", shown.text);

        elements[2].GetComponent<Button>().OnSubmit(null);
        Assert.Equal("Doxy", shown.text);
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ReadyStateChanged), local, true);
        Assert.All(elements, x => Assert.False(x.GetComponent<Button>().interactable));
        // When ready, the unchosen elements fade to 0.7 and the chosen one stays at 1.
        Assert.Equal(new[] { 0.7f, 0.7f, 1f }, elements.Select(x => x.GetComponent<CanvasGroup>().alpha));
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ReadyStateChanged), local, false);
        Assert.All(elements, x => Assert.True(x.GetComponent<Button>().interactable));
    }

    // ---- input remapping ----

    [Fact]
    public void A_remap_row_rebinds_its_action_to_the_next_key_and_a_conflict_is_replaced_or_added_as_chosen()
    {
        PopupData add = PopupAsset("Add"), remap = PopupAsset("Remap"), conflict = PopupAsset("Conflict");
        RewiredSettings settings = Create<RewiredSettings>(null, ("inputAddAssignmentPopupData", add),
            ("inputRemapAssignmentPopupData", remap), ("resolveConflictAssignmentPopupData", conflict));
        settings.SetSelectedController(ControllerType.Keyboard);
        var popups = new List<(PopupData data, PopupButton one, PopupButton two, PopupButton three)>();
        // Each opened popup is recorded with its three button delegates so the test can press
        // them.
        On<PopupData, PopupButton, PopupButton, PopupButton>(EventID.SettingsPopupOpen, (d, a, b, c) => popups.Add((d, a, b, c)));
        int updates = 0;
        On(EventID.SettingsUpdateControls, () => updates++);
        GameObject go = new GameObject("Row");
        go.SetActive(false);
        TextMeshProUGUI label = Child(go, "Label").AddComponent<TextMeshProUGUI>();
        UIListViewRemapControlElement row = go.AddComponent<UIListViewRemapControlElement>();
        Set(row, "remapButtonLabel", label);
        go.SetActive(true);
        // The label is set to the action's current key name first; a non-empty label marks the
        // action as bound.
        void Row(int action) { row.SetValue(settings.GetInputActionName(action)); row.SetValue(action); row.RemapControl(); }
        ControllerMap keys = ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default");
        KeyCode[] Bound(int action) => keys.ElementMapsWithAction(action).Select(m => m.keyCode).ToArray();

        Row(RewiredConsts.Action.Interact);                           // bound: remove / reassign / cancel
        Assert.Same(remap, popups.Last().data);
        // On a bound action the second choice is reassign, which opens the add popup and waits for
        // the next key.
        popups.Last().two(null);                                      // reassign: waits for a key
        Assert.Same(add, popups.Last().data);
        Press(KeyCode.G);
        Assert.Equal(new[] { KeyCode.G }, Bound(RewiredConsts.Action.Interact));
        Assert.Equal("G", settings.GetInputActionName(RewiredConsts.Action.Interact));
        // One controls update after the new binding.
        Assert.Equal(1, updates);

        Row(RewiredConsts.Action.Ability_1);
        popups.Last().two(null);
        // T is already Chat's, so the conflict popup opens and nothing changes until a choice is
        // made; Ability 1 still has Q.
        Press(KeyCode.T);                                             // Chat's key: asks first
        Assert.Same(conflict, popups.Last().data);
        Assert.Equal(new[] { KeyCode.Q }, Bound(RewiredConsts.Action.Ability_1));
        // Replace moves T to Ability 1 and leaves Chat unbound.
        popups.Last().one(null);                                      // replace
        Assert.Equal(new[] { KeyCode.T }, Bound(RewiredConsts.Action.Ability_1));
        Assert.Empty(Bound(RewiredConsts.Action.Chat));

        // An empty label marks the row as unbound, so remapping goes straight to the add popup.
        label.text = "";                                              // unbound row: adds a key
        row.SetValue(RewiredConsts.Action.Chat);
        row.RemapControl();
        Assert.Same(add, popups.Last().data);
        Press(KeyCode.R);                                             // Ability 2's key
        Assert.Same(conflict, popups.Last().data);
        // Add keeps R on both actions.
        popups.Last().two(null);                                      // add: both keep it
        Assert.Equal(new[] { KeyCode.R }, Bound(RewiredConsts.Action.Chat));
        Assert.Equal(new[] { KeyCode.R }, Bound(RewiredConsts.Action.Ability_2));

        Row(RewiredConsts.Action.Interact);
        // On a bound action the first choice removes the binding.
        popups.Last().one(null);                                      // remove
        Assert.Empty(Bound(RewiredConsts.Action.Interact));
        settings.canChangeControls = false;
        int shown = popups.Count;
        // With changes turned off, remapping opens no popup.
        Row(RewiredConsts.Action.Sprint);
        Assert.Equal(shown, popups.Count);

        settings.LoadDefaultMaps();
        // The keyboard map is looked up again after the defaults load, instead of reusing the
        // earlier map object.
        keys = ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default");
        Assert.Equal(new[] { KeyCode.E }, Bound(RewiredConsts.Action.Interact));
    }
}

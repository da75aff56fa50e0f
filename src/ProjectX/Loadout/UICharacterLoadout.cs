/*
 * Drives a grid of loadout buttons where the local player picks a character archetype, a skin and
 * two abilities before pressing ready. Start spawns a fixed pool of buttons under the child grid,
 * loads the last-used choices from UserPrefs into the shared CharacterLoadoutConfig and shows the
 * base menu. Every screen change goes through SetupForStateData, which looks up the serialized
 * data for a state, resizes the grid and rewires each pooled button's click and hover callbacks.
 * Choosing in a sub-menu writes the config, refreshes the character preview and returns to the
 * base menu, as does a mouse release outside the buttons or a ready event.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using SELDELOR.Utils;
using SELDELOR.Audio;
using SELDELOR.UI;
using I2.Loc;
using ProjectX.Loadout;
using ProjectX.Characters;
using ProjectX.Player;
using ProjectX.Abilities;

#pragma warning disable 0108

namespace ProjectX.Loadout
{
    public class UICharacterLoadout : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry tying one menu state to its title term and button sprites; the images
        /// array is indexed by button index, so it needs at least as many entries as that state
        /// shows buttons.
        /// </summary>
        [System.Serializable]
        private class LoadoutStateData
        {
            public UICharacterLoadoutState state;
            [TermsPopup]
            public string titleTerm;
            /// <summary>
            /// For sub-menu states these images also serve as the base menu icon for the current
            /// choice, through GetButtonIcon.
            /// </summary>
            public LoadoutButtonImages[] images;
        }

        [System.Serializable]
        public class LoadoutButtonImages
        {
            public Sprite normalImage;
            public Sprite hoverImage;
        }

        /// <summary>
        /// The numeric values matter: None is 0, BaseSelection 1 and the four sub-menus 2 to 5,
        /// which OnClickBaseLoadout relies on when it maps a base button index to a state by adding
        /// 2.
        /// </summary>
        private enum UICharacterLoadoutState
        {
            None,
            BaseSelection,
            ArchetypeSelection,
            SkinSelection,
            Ability1Selection,
            Ability2Selection,
        }

        /// <summary>
        /// Base menu button positions; they match the sub-menu enum order so index plus 2 gives the
        /// state opened by that button.
        /// </summary>
        private const int ArchetypeSelectionButtonIndex = 0;
        private const int SkinSelectionButtonIndex = 1;
        private const int Ability1SelectionButtonIndex = 2;
        private const int Ability2SelectionButtonIndex = 3;

        private const int BaseSelectionButtonCount = 4; //Archetype, skin, ability1, ability2
        private const int ArchetypeSelectionButtonCount = 8;
        private const int SkinSelectionButtonCount = 4;
        private const int AbilitySelectionButtonCount = 5;

        #region Member Variables

        [SerializeField]
        private SELDELOR.UI.UICharacterSelection characterSelection = null;

        [SerializeField]
        private UICharacterLoadoutButton buttonPrefab = null;

        private GridLayoutGroup gridLayoutGroup = null;

        [SerializeField]
        private CharacterLoadoutConfig characterLoadoutConfig = null;

        [SerializeField]
        private Button readyButton = null;

        [SerializeField]
        private Localize titleLocalisation = null;

        #region Details Box

        [SerializeField]
        private CanvasGroup detailsCanvas = null;

        [SerializeField]
        private Localize detailsTitle = null;

        [SerializeField]
        private Localize detailsDescription = null;

        #endregion

        [SerializeField]
        private LoadoutStateData[] loadoutStateData = null;

        /// <summary>
        /// Pool of buttons created once in Start and reused by every state; buttons past the
        /// current state's count are disabled, not destroyed.
        /// </summary>
        private List<UICharacterLoadoutButton> buttons = new List<UICharacterLoadoutButton>();

        /// <summary>
        /// Size of the pool; a state that asks for more buttons than this only fills the pooled
        /// ones, because setup loops over the pool.
        /// </summary>
        [SerializeField]
        private int numberOfButtons = 8;

        /// <summary>
        /// Taken from this GameObject in Start; when it is missing the ready dimming is skipped.
        /// </summary>
        private CanvasGroup loadoutCanvas = null;

        [SerializeField] [Tooltip("The alpha value of the entire character loadout while it can be used (e.g. \"Ready\" has not been pressed).")]
        private float usableAlpha = 1f;

        [Tooltip("The alpha value of the entire character loadout when it cannot be used (e.g. \"Ready\" has been pressed).")]
        [SerializeField]
        private float unusableAlpha = 0.7f;

        [SerializeField]
        [Tooltip("Size of Loadout buttons when using 2x2 grid.")]
        private float loadoutButtonSize2x2 = 125f;

        [SerializeField]
        [Tooltip("Size of Loadout buttons when using 3x3 grid.")]
        private float loadoutButtonSize3x3 = 85f;

        [Tooltip("Size of Loadout button gap when using 2x2 grid.")]
        [SerializeField]
        private float loadoutButtonGap2x2 = 20f;

        [SerializeField]
        [Tooltip("Size of Loadout button gap when using 3x3 grid.")]
        private float loadoutButtonGap3x3 = 15f;

        [SerializeField]
        [Tooltip("The sound to be played when a button is clicked")]
        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        private uint loadoutClickSound;

        [SerializeField]
        [Tooltip("The sound to be played when clicking off of the buttons")]
        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        private uint loadoutBackSound;

        /// <summary>
        /// Tracks which menu is shown; Update and OnReadyStateChanged compare against BaseSelection
        /// to decide whether to fall back to it.
        /// </summary>
        private UICharacterLoadoutState currentState = UICharacterLoadoutState.BaseSelection;

        /// <summary>
        /// When set, skin clicks log the loadout slot and resolved skin index.
        /// </summary>
        public static bool debug = false;

        #endregion

        #region MonoBehaviour Functions

        /// <summary>
        /// Setup order matters: the grid must exist before buttons are parented to it, and the
        /// config must hold the restored choices before the base menu is built, because base icons
        /// and the skin button read the config. If no grid is found the method stops early, leaving
        /// no buttons, no ready listener and no restored choices.
        /// </summary>
        private void Start()
        {
            loadoutCanvas = GetComponent<CanvasGroup>();

            gridLayoutGroup = GetComponentInChildren<GridLayoutGroup>();
            if (gridLayoutGroup == null)
            {
                Debug.LogError("UICharacterLoadout::Start - could not find GridLayoutGroup");
                return;
            }

            for (int i = 0; i < numberOfButtons; ++i)
            {
                // Spawned with no parent and then reparented, with the local transform reset, so
                // each button sits at the grid's origin and the layout group places it.
                var button = Instantiate(buttonPrefab, Vector3.zero, Quaternion.identity, (Transform)null) as UICharacterLoadoutButton;
                button.transform.SetParent(gridLayoutGroup.transform);
                GameObjectUtils.ResetLocalTransform(button.gameObject);

                button.InitialSetup(i);
                buttons.Add(button);
            }

            // Listens for ready changes from any player; the handler filters for the local player.
            // OnDestroy removes the same handler.
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReadyStateChanged), OnReadyStateChanged);

            //Force a character type that is valid
            var lastUsedCharacterType = (int)UserPrefs.GetLastUsedCharacter();
            // A stored value of 0 is the None type, which has no archetype button, so the first
            // archetype (value 1) is used instead.
            if (lastUsedCharacterType == (int)Characters.CharacterType.None)
            {
                Debug.LogWarning("CharacterLoadoutListView::CreateUIListView - characterValue from UserPrefs is 0");      //Casting none to an int returns 0, a character archetype doesn't have and index 0 so this has to be the "None" state
                lastUsedCharacterType = 1;
            }

            characterLoadoutConfig.ArchetypeButton(lastUsedCharacterType);
            var lastUsedCharacterSkin = UserPrefs.GetLastUsedCharacterSkin((Characters.CharacterType)lastUsedCharacterType);
            characterLoadoutConfig.SkinButton(lastUsedCharacterSkin);

            var lastUsedAbility1 = UserPrefs.GetLastUsedAbility1();
            var lastUsedAbility2 = UserPrefs.GetLastUsedAbility2();
            characterLoadoutConfig.AbilityButton1(lastUsedAbility1);
            characterLoadoutConfig.AbilityButton2(lastUsedAbility2);

            // Builds the base menu only after the config has been filled, so its icons show the
            // restored choices.
            SetupForStateData(UICharacterLoadoutState.BaseSelection);
        }

        /// <summary>
        /// Unregisters the ready listener so the event system stops calling back into a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReadyStateChanged), OnReadyStateChanged);
        }

        /// <summary>
        /// Acts as a click-away close: in any sub-menu, releasing the left mouse button while no
        /// pooled button reports the cursor inside plays the back sound and returns to the base
        /// menu. Clicks on a button are left to that button's own callback.
        /// </summary>
        void Update()
        {
            if (currentState != UICharacterLoadoutState.BaseSelection  &&
                Input.GetMouseButtonUp(0)                               &&
                CursorInsideCharacterLoadoutButton() == false)
            {
                AkSoundEngine.PostEvent(loadoutBackSound, gameObject);
                SetupForStateData(UICharacterLoadoutState.BaseSelection);
            }
        }

        #endregion

        /// <summary>
        /// Only reacts to the local player. Becoming ready forces the base menu, dims the whole
        /// loadout to unusableAlpha and makes every button non-interactable; becoming not ready
        /// restores usableAlpha and interactivity without changing the menu.
        /// </summary>
        private void OnReadyStateChanged(uint ownerPlayerID, bool isReady)
        {
            if (PlayerManager.Instance == null)
                return;

            if (ownerPlayerID == PlayerManager.Instance.LocalPlayerID)
            {
                if (isReady == true && currentState != UICharacterLoadoutState.BaseSelection)
                {
                    SetupForStateData(UICharacterLoadoutState.BaseSelection);
                }
                if (loadoutCanvas != null)
                {
                    loadoutCanvas.alpha = isReady ? unusableAlpha : usableAlpha;
                }
                for (int i = 0; i < buttons.Count; i++)
                {
                    buttons[i].SetInteractable(!isReady);
                }
            }
        }

        #region Setup

        /// <summary>
        /// Linear search of the serialized entries; returns the first entry for the state, or null
        /// when none is configured.
        /// </summary>
        private LoadoutStateData GetStateData(UICharacterLoadoutState state)
        {
            for (int i = 0; i < loadoutStateData.Length; ++i)
            {
                if (loadoutStateData[i].state == state)
                    return loadoutStateData[i];
            }
            return null;
        }

        /// <summary>
        /// A state with no serialized entry is ignored silently, so the current menu stays as it
        /// was.
        /// </summary>
        private void SetupForStateData(UICharacterLoadoutState state)
        {
            var data = GetStateData(state);
            if (data != null)
                SetupForStateData(data);
        }

        /// <summary>
        /// Rebuilds the whole grid for one state: sets currentState and the title, hides the
        /// details box, sizes the grid, shows the ready button only on the base menu, then
        /// configures the first buttonCount pooled buttons and disables the rest.
        /// </summary>
        private void SetupForStateData(LoadoutStateData data)
        {
            if (data == null)
            {
                Debug.LogError("UICharacterLoadout::SetupForStateData - data is null");
                return;
            }

            // Count depends on the state; for example the base menu gives 4, ability menus 5, and
            // the skin menu the number of skins of the configured archetype.
            int buttonCount = GetButtonCount(data.state);
            currentState = data.state;

            if (titleLocalisation != null)
                titleLocalisation.SetTerm(data.titleTerm);

            CloseDetailsBox();

            //Setup the grid layout group
            float cellSizeWidth = loadoutButtonSize2x2;
            float spacing = loadoutButtonGap2x2;
            // Counts up to 4 use the larger 2x2 cells and gaps; for example the ability menu with
            // 5 buttons switches to the smaller 3x3 cell size and gap.
            if (buttonCount > 4)        //We need a 3x3 grid, the grid is already setup for 8 buttons, we need to make the cells smaller and add some spacing
            {
                cellSizeWidth = loadoutButtonSize3x3;
                spacing = loadoutButtonGap3x3;
            }

            Vector2 cellSize = new Vector2(cellSizeWidth, cellSizeWidth);
            gridLayoutGroup.cellSize = cellSize;

            Vector2 spacingVector = new Vector2(spacing, spacing);
            gridLayoutGroup.spacing = spacingVector;

            if (readyButton != null)
            {
                if (currentState == UICharacterLoadoutState.BaseSelection)
                    readyButton.gameObject.SetActive(true);
                else
                    readyButton.gameObject.SetActive(false);
            }

            //Setup the individual buttons 
            for (int i = 0; i < buttons.Count; ++i)
            {
                // Each case copies i into a local before building its lambda, because a for-loop
                // variable is shared by all iterations and every callback would otherwise see its
                // final value.
                if (buttons[i] != null)
                {
                    if (i < buttonCount)
                    {
                        buttons[i].SetupGridLayoutGroup(cellSize);

                        switch (data.state)
                        {
                            case UICharacterLoadoutState.BaseSelection:
                                int baseIndex = i;
                                // The base skin button shows the skin's own data rather than a
                                // sprite pair; if no skin data is found the button is not set up
                                // here and keeps whatever it showed before.
                                if (i == SkinSelectionButtonIndex)
                                {
                                    var archetypeSkinData = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinData(characterLoadoutConfig.archetype, characterLoadoutConfig.skin);
                                    if (archetypeSkinData != null)
                                    {
                                        //If we are showing the skin data, we need to use the CharacterSkinData's CharacterSkinButtonData
                                        buttons[i].SetupButton(() => OnClickBaseLoadout(baseIndex), null, null, archetypeSkinData);
                                    }
                                }
                                else
                                {
                                    //If we are using the loadout state data action directly, we pass it the default sprites folder
                                    buttons[i].SetupButton(() => OnClickBaseLoadout(baseIndex), null, null, GetButtonIcon(data.state, i, data.images[i]));
                                }
                                break;
                            case UICharacterLoadoutState.ArchetypeSelection:
                                int archetypeIndex = i;
                                buttons[i].SetupButton(() => OnClickArchetypeButton(archetypeIndex), OnPointerEnterArchetypeButton, OnPointerExitArchetypeButton, GetButtonIcon(data.state, i, data.images[i]));
                                // Marks the button of the currently configured archetype, using
                                // the same index plus 1 mapping as the click handler.
                                if (GetArchetypeFromButtonIndex(i) == characterLoadoutConfig.archetype)
                                    buttons[i].SetEquipped();
                                break;
                            case UICharacterLoadoutState.SkinSelection:
                                SkinState skinState = SkinState.None;

                                // Button index is a loadout slot for the current archetype,
                                // resolved to skin data through CharacterManager; slots with no
                                // data get no click setup.
                                var skinData = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinDataFromLoadout(characterLoadoutConfig.archetype, i);
                                if (skinData != null)
                                {
                                    skinState = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinState(skinData);
                                    // Skins in the None or Disabled state are disabled, and the
                                    // break leaves the switch so the lock flag below is not
                                    // applied to them.
                                    if (skinState == SkinState.None || skinState == SkinState.Disabled)
                                    {
                                        buttons[i].DisableButton();
                                        break;
                                    }

                                    int skinButtonIndex = i;
                                    buttons[i].SetupButton(() => OnClickSkinButton(skinButtonIndex), OnPointerEnterSkinButton, OnPointerExitArchetypeButton, skinData);
                                    // Skin data indexes are 1-based while the config stores a
                                    // 0-based skin, so SkinIndex 3 is equipped when config.skin is
                                    // 2.
                                    if (characterLoadoutConfig.skin == skinData.SkinIndex - 1)
                                    {
                                        buttons[i].SetEquipped();
                                    }
                                }
                                // Locked skins stay clickable but are flagged, so
                                // OnClickSkinButton can play the error animation instead of
                                // equipping them.
                                if (skinState == SkinState.Locked)
                                {
                                    buttons[i].SetLocked(true);
                                }
                                else
                                {
                                    buttons[i].SetLocked(false);
                                }

                                break;
                            case UICharacterLoadoutState.Ability1Selection:
                                int ability1Index = i;
                                buttons[i].SetupButton(() => OnClickAbility1Button(ability1Index), OnPointerEnterAbilityButton, OnPointerExitAbilityButton, GetButtonIcon(data.state, i, data.images[i]));
                                if (GetAbilityFromButtonIndex(i) == characterLoadoutConfig.ability1)
                                    buttons[i].SetEquipped();
                                break;
                            case UICharacterLoadoutState.Ability2Selection:
                                int ability2Index = i;
                                buttons[i].SetupButton(() => OnClickAbility2Button(ability2Index), OnPointerEnterAbilityButton, OnPointerExitAbilityButton, GetButtonIcon(data.state, i, data.images[i]));
                                if (GetAbilityFromButtonIndex(i) == characterLoadoutConfig.ability2)
                                    buttons[i].SetEquipped();
                                break;
                            default:
                                Debug.LogErrorFormat("UICharacterLoadout::SetupForStateData - state {0} is not currently handled", data.state);
                                break;
                        }
                    }
                    else
                    {
                        // Pooled buttons beyond this state's count are disabled so earlier
                        // callbacks and images are not left active.
                        buttons[i].DisableButton();
                    }
                }
            }
        }

        /// <summary>
        /// For base menu buttons, returns the sprite pair that matches the current choice by
        /// indexing into the next state's images; otherwise returns defaultSprite. For example
        /// archetype value 3 gives loadoutIndex 2, so ArchetypeSelection's images[2] is used. On
        /// any lookup failure it falls back to defaultSprite.
        /// </summary>
        private LoadoutButtonImages GetButtonIcon(UICharacterLoadoutState state, int buttonIndex, LoadoutButtonImages defaultSprite)
        {
            //We use this method to check the Users preference and get the correct spirite information for them.
            if (state == UICharacterLoadoutState.BaseSelection)
            {
                LoadoutStateData nextState = null;
                int loadoutIndex = -1;

                switch (buttonIndex)
                {
                    case ArchetypeSelectionButtonIndex:
                        nextState = GetStateData(UICharacterLoadoutState.ArchetypeSelection);
                        // Archetype values start at 1, so subtracting 1 turns them into the
                        // 0-based button and image index.
                        loadoutIndex = ((int)characterLoadoutConfig.archetype - 1);
                        break;
                    case Ability1SelectionButtonIndex:
                        nextState = GetStateData(UICharacterLoadoutState.Ability1Selection);
                        loadoutIndex = GetButtonIndexFromAbility(characterLoadoutConfig.ability1);
                        break;
                    case Ability2SelectionButtonIndex:
                        nextState = GetStateData(UICharacterLoadoutState.Ability2Selection);
                        loadoutIndex = GetButtonIndexFromAbility(characterLoadoutConfig.ability2);
                        break;
                    default:
                        Debug.LogErrorFormat("UICharacterLoadout::GetButtonIcon - given buttonIndex ({0}) is not handled", buttonIndex);
                        break;
                }

                // Skipped when the next state has no data or the index stayed -1, as with an
                // unhandled button index.
                if (nextState != null && loadoutIndex > -1 && characterLoadoutConfig != null)
                {
                    if (loadoutIndex >= 0 && loadoutIndex < nextState.images.Length)
                    {
                        return nextState.images[loadoutIndex];
                    }
                    else
                        Debug.LogErrorFormat("UICharacterLoadout::GetButtonIcon - given index ({0}) is out of range od data.images.Length", loadoutIndex);
                }
            }

            return defaultSprite;
        }

        /// <summary>
        /// Maps the base button to its sub-menu by adding 2 to the index: 0 opens
        /// ArchetypeSelection, 1 SkinSelection, 2 Ability1Selection and 3 Ability2Selection.
        /// </summary>
        private void OnClickBaseLoadout(int buttonNumber)
        {
            if (buttons == null)
            {
                Debug.LogError("UICharacterLoadout::OnClickBaseLoadout - buttons is null");
                return;
            }

            // 0 = Archetype
            // 1 = Skin
            // 2 = Ability 1
            // 3 = Ability 2

            if (buttonNumber < 0 && buttonNumber > 3)
            {
                Debug.LogErrorFormat("UICharacterLoadout::OnClickBaseLoadout - buttonNumber ({0}) is invalid", buttonNumber);
                return;
            }

            AkSoundEngine.PostEvent(loadoutClickSound, gameObject);
            UICharacterLoadoutState state = (UICharacterLoadoutState)(buttonNumber + 2);
            SetupForStateData(state);
        }

        /// <summary>
        /// Equips the archetype, swaps in that archetype's last-used skin, updates the preview and
        /// returns to the base menu so its icons reflect the new choice.
        /// </summary>
        private void OnClickArchetypeButton(int buttonNumber)
        {
            if (buttons == null)
            {
                Debug.LogError("UICharacterLoadout::OnClickArchetypeButton - buttons is null");
                return;
            }

            CharacterType archetype = GetArchetypeFromButtonIndex(buttonNumber);
            characterLoadoutConfig.ArchetypeButton((int)archetype);

            // The skin is reset from UserPrefs because a skin index chosen for the previous
            // archetype may not apply to the new one.
            characterLoadoutConfig.skin = UserPrefs.GetLastUsedCharacterSkin(archetype);

            // The preview only updates once a local player exists in PlayerManager.
            if (characterSelection != null && PlayerManager.Instance != null && PlayerManager.Instance.GetLocalPlayer() != null)
                characterSelection.OnCharacterSelection(characterLoadoutConfig.archetype, characterLoadoutConfig.skin);

            AkSoundEngine.PostEvent(loadoutClickSound, gameObject);
            SetupForStateData(UICharacterLoadoutState.BaseSelection);
        }

        /// <summary>
        /// Previews the hovered archetype with its last-used skin and shows its details without
        /// changing the config; OnPointerExitArchetypeButton restores the equipped choice.
        /// </summary>
        private void OnPointerEnterArchetypeButton(int buttonIndex)
        {
            if (characterSelection != null)
            {
                // Adding 1 to the enum gives the same mapping as GetArchetypeFromButtonIndex, so
                // button 0 previews archetype value 1.
                var characterType = (CharacterType)buttonIndex + 1;

                characterSelection.OnCharacterSelection(characterType, UserPrefs.GetLastUsedCharacterSkin(characterType));
            }
            SetupDetailsBox(UICharacterLoadoutState.ArchetypeSelection, buttonIndex);
        }

        /// <summary>
        /// Also used as the exit handler for skin buttons, since both need the preview reset to the
        /// equipped archetype and skin.
        /// </summary>
        private void OnPointerExitArchetypeButton(int buttonIndex)
        {
            if (characterSelection != null && characterLoadoutConfig != null)
            {
                characterSelection.OnCharacterSelection(characterLoadoutConfig.archetype, characterLoadoutConfig.skin);
            }
            CloseDetailsBox();
        }

        /// <summary>
        /// Finds the button under the cursor first; if it is locked the error animation plays and
        /// the menu stays open, so nothing is equipped and no click sound plays.
        /// </summary>
        private void OnClickSkinButton(int loadoutSkin)
        {
            UICharacterLoadoutButton button = buttons.Find(x => x.CursorInside);
            if (button != null && button.IsLocked())
            {
                button.AnimateError();
                return;
            }

            if (characterSelection != null && characterLoadoutConfig != null)
            {
                int skinIndex = loadoutSkin;
                var skinData = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinDataFromLoadout(characterLoadoutConfig.archetype, loadoutSkin);
                if (skinData != null)
                {
                    SkinState skinState = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinState(skinData);
                    // A locked skin resolves to -1, which the check below uses to skip equipping
                    // while still returning to the base menu.
                    if (skinState == SkinState.Locked)
                    {
                        skinIndex = -1;
                    }
                    else
                    {
                        //Skin indexes are 1 base and actual indexes are zero based
                        skinIndex = skinData.SkinIndex - 1;
                    }
                }

                if (debug)
                {
                    Debug.LogFormat("OnClickSkinButton - Loadout Skin: {0}, Skin Index: {1}", loadoutSkin, skinIndex);
                }

                // When no skin data was found, the raw loadout slot number is used as the skin
                // index.
                if (skinIndex >= 0)
                {
                    characterLoadoutConfig.SkinButton(skinIndex);
                    characterSelection.OnCharacterSelection(characterLoadoutConfig.archetype, characterLoadoutConfig.skin);
                }
            }
            AkSoundEngine.PostEvent(loadoutClickSound, gameObject);

            SetupForStateData(UICharacterLoadoutState.BaseSelection);
        }

        /// <summary>
        /// Previews the hovered skin on the current archetype, including locked ones, and shows its
        /// details; the config is left unchanged.
        /// </summary>
        private void OnPointerEnterSkinButton(int buttonIndex)
        {
            if (characterSelection != null && characterLoadoutConfig != null)
            {
                int skinIndex = buttonIndex;
                var skinData = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinDataFromLoadout(characterLoadoutConfig.archetype, buttonIndex);
                if (skinData != null)
                {
                    //Skin indexes are 1 base and actual indexes are zero based
                    skinIndex = skinData.SkinIndex - 1;
                }

                // Falls back to the button index when no skin data exists, and skips the preview
                // when the resolved index is negative, for example a SkinIndex of 0.
                if (skinIndex >= 0)
                {
                    characterSelection.OnCharacterSelection(characterLoadoutConfig.archetype, skinIndex);
                }
            }
            SetupDetailsBox(UICharacterLoadoutState.SkinSelection, buttonIndex);
        }

        #region Abilities

        /// <summary>
        /// Picking the ability already held by slot 2 swaps the slots instead of duplicating it.
        /// For example with ability1 Flash and ability2 Shield, clicking Shield here sets ability2
        /// to Flash and then ability1 to Shield.
        /// </summary>
        private void OnClickAbility1Button(int buttonNumber)
        {
            if (characterLoadoutConfig != null)
            {
                var ability = GetAbilityFromButtonIndex(buttonNumber);
                if (ability == characterLoadoutConfig.ability2)
                    characterLoadoutConfig.AbilityButton2((int)characterLoadoutConfig.ability1);
                
                characterLoadoutConfig.AbilityButton1((int)ability);
            }

            AkSoundEngine.PostEvent(loadoutClickSound, gameObject);
            SetupForStateData(UICharacterLoadoutState.BaseSelection);
        }

        /// <summary>
        /// Details are looked up with Ability1Selection for both ability menus; SetupDetailsBox
        /// builds the same text for either, so the slot makes no difference.
        /// </summary>
        private void OnPointerEnterAbilityButton(int buttonIndex)
        {
            if (buttons[buttonIndex].GetInteractable())
            {
            }
            SetupDetailsBox(UICharacterLoadoutState.Ability1Selection, buttonIndex);
        }

        /// <summary>
        /// The details box is only closed for interactable buttons, so hovering off a
        /// non-interactable ability button leaves it as it was.
        /// </summary>
        private void OnPointerExitAbilityButton(int buttonIndex)
        {
            if (buttons[buttonIndex].GetInteractable())
            {
                CloseDetailsBox();
            }
        }

        /// <summary>
        /// Mirror of OnClickAbility1Button: choosing slot 1's ability moves slot 2's old ability
        /// into slot 1 so both slots stay different.
        /// </summary>
        private void OnClickAbility2Button(int buttonNumber)
        {
            if (characterLoadoutConfig != null)
            {
                var ability = GetAbilityFromButtonIndex(buttonNumber);
                if (ability == characterLoadoutConfig.ability1)
                    characterLoadoutConfig.AbilityButton1((int)characterLoadoutConfig.ability2);

                characterLoadoutConfig.AbilityButton2((int)ability);
            }

            AkSoundEngine.PostEvent(loadoutClickSound, gameObject);
            SetupForStateData(UICharacterLoadoutState.BaseSelection);
        }

        #endregion

        #endregion

        #region Button numbers, count etc

        /// <summary>
        /// Number of pooled buttons a state uses; unhandled states, including None, give 0, which
        /// disables every button.
        /// </summary>
        private int GetButtonCount(UICharacterLoadoutState state)
        {
            int count = 0;
            switch (state)
            {
                case UICharacterLoadoutState.BaseSelection:
                    count = BaseSelectionButtonCount;       //hard coded because there is always 4 images to be shown
                    break;
                case UICharacterLoadoutState.ArchetypeSelection:
                    // Archetype count comes from the types CharacterManager reports as available,
                    // not from ArchetypeSelectionButtonCount.
                    var characterTypes = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetAvailableCharacterTypes();
                    count = characterTypes.Count;
                    break;
                case UICharacterLoadoutState.SkinSelection:
                    // Gives 0 when CharacterManager or the config is missing, disabling every skin
                    // button.
                    if (SELDELOR.Utils.Singleton<CharacterManager>.Instance != null && characterLoadoutConfig != null)
                        count = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetNumberOfCharacterSkins(characterLoadoutConfig.archetype);
                    break;
                case UICharacterLoadoutState.Ability1Selection:
                    count = AbilitySelectionButtonCount;
                    break;
                case UICharacterLoadoutState.Ability2Selection:
                    count = AbilitySelectionButtonCount;
                    break;
            }
            return count;
        }

        #endregion

        #region GetStuff

        /// <summary>
        /// Returns the correct Archetype for the given button index
        /// </summary>
        private CharacterType GetArchetypeFromButtonIndex(int index)
        {
            // Button indexes are 0-based and archetype values 1-based, so index 0 maps to value 1;
            // only values 1 to 8 are accepted, others log and return None.
            CharacterType archetype = (CharacterType)(index + 1);
            if ((int)archetype > 0 && (int)archetype < 9)
                return archetype;

            Debug.LogErrorFormat("UICharacterLoadout::GetArchetypeFromButtonIndex - invalid character obtained from index '{0}'", index);
            return CharacterType.None;
        }

        /// <summary>
        /// Fixed order of the five ability buttons; GetButtonIndexFromAbility is its inverse and
        /// both must change together.
        /// </summary>
        private LoadoutAbilityType GetAbilityFromButtonIndex(int index)
        {
            var ability = LoadoutAbilityType.None;
            switch (index)
            {
                case 0:
                    ability = LoadoutAbilityType.Disguise;
                    break;
                case 1:
                    ability = LoadoutAbilityType.Flash;
                    break;
                case 2:
                    ability = LoadoutAbilityType.Humiliate;
                    break;
                case 3:
                    ability = LoadoutAbilityType.Reveal;
                    break;
                case 4:
                    ability = LoadoutAbilityType.Shield;
                    break;
                default:
                    Debug.LogErrorFormat("UICharacterLoadout::GetAbilityFromButtonIndex - given index ({0}) is not handled.", index);
                    break;
            }

            return ability;
        }

        /// <summary>
        /// Unknown abilities, including None, fall back to button 0.
        /// </summary>
        private int GetButtonIndexFromAbility(LoadoutAbilityType ability)
        {
            int index = 0;
            switch (ability)
            {
                case LoadoutAbilityType.Disguise:
                    index = 0;
                    break;
                case LoadoutAbilityType.Flash:
                    index = 1;
                    break;
                case LoadoutAbilityType.Humiliate:
                    index = 2;
                    break;
                case LoadoutAbilityType.Reveal:
                    index = 3;
                    break;
                case LoadoutAbilityType.Shield:
                    index = 4;
                    break;
                default:
                    Debug.LogErrorFormat("UICharacterLoadout::GetButtonIndexFromAbility - given index ({0}) is not handled.", index);
                    break;
            }

            return index;
        }

        #endregion

        #region Details Box

        /// <summary>
        /// Builds localization term keys and shows the details box. Characters and abilities use a
        /// folder plus enum name with Description appended, for example Flash gives the title
        /// HUD/Flash and description HUD/FlashDescription; skins use terms from their skin data. A
        /// state with no serialized entry leaves the box untouched.
        /// </summary>
        private void SetupDetailsBox(UICharacterLoadoutState state, int buttonIndex)
        {
            string title = string.Empty;
            string description = string.Empty;
            LoadoutStateData data = GetStateData(state);
            if (data != null)
            {
                switch (state)
                {
                    case UICharacterLoadoutState.ArchetypeSelection:
                        var archetype = GetArchetypeFromButtonIndex(buttonIndex);
                        title = string.Format("Characters/{0}", archetype.ToString());
                        description = string.Format("{0}{1}", title, "Description");
                        break;
                    case UICharacterLoadoutState.SkinSelection:
                        var skinData = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinDataFromLoadout(characterLoadoutConfig.archetype, buttonIndex);
                        if (skinData != null)
                        {
                            title = skinData.SkinName;
                            SkinState skinState = SELDELOR.Utils.Singleton<CharacterManager>.Instance.GetSkinState(skinData);
                            if (skinState == SkinState.Locked)
                            {
                                // Locked skins show their locked description instead of the normal
                                // one.
                                description = skinData.SkinLockedDescription;
                            }
                            else
                            {
                                description = skinData.SkinDescription;
                            }
                        }
                        break;
                    case UICharacterLoadoutState.Ability1Selection:
                    case UICharacterLoadoutState.Ability2Selection:
                        var ability = GetAbilityFromButtonIndex(buttonIndex);
                        title = string.Format("HUD/{0}", ability.ToString());
                        description = string.Format("{0}{1}", title, "Description");
                        break;
                }

                // The box is shown by alpha only, so CloseDetailsBox just sets it back to 0.
                if (detailsCanvas != null)
                    detailsCanvas.alpha = 1f;
                if (detailsTitle != null)
                    detailsTitle.SetTerm(title);
                if (detailsDescription != null)
                    detailsDescription.SetTerm(description);
            }
        }

        private void CloseDetailsBox()
        {
            if (detailsCanvas != null)
                detailsCanvas.alpha = 0f;
        }

        #endregion

        /// <summary>
        /// True when any pooled button reports the cursor inside it; Update uses this to tell a
        /// click-away from a button click.
        /// </summary>
        private bool CursorInsideCharacterLoadoutButton()
        {
            for (var index = 0; index < buttons.Count; ++index)
                if (buttons[index].CursorInside)
                    return true;

            return false;
        }
    }
}

/*
 * Drives the lobby loadout picker, which has four button groups: archetype, skin and two ability
 * slots, all backed by the inherited CharacterLoadoutConfig data. CreateUIListView gives each
 * button a localisation token. It then restores the last-used choices from UserPrefs by pressing
 * each group in order: archetype, skin, then abilities. The IntButtonGroupPressed override keeps
 * the data, the skin labels and the lobby character preview in step. Hovering an ability button
 * fills a details pane. A short coroutine hides that pane after a button exit while the pointer is
 * still inside the view, so moving between buttons does not make it flicker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrareBex.UIListView;
using UnityEngine.EventSystems;
using ProjectX.Characters;
using SELDELOR.Utils;
using ProjectX.Player;
using SELDELOR.UI;
using UnityEngine.UI;
using ProjectX.Data;
using I2.Loc;
using ProjectX.Abilities;

namespace ProjectX.Loadout
{
    public class CharacterLoadoutListView : UIListView<CharacterLoadoutConfig, CharacterLoadoutConfig.CharacterLoadoutCategory>, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField, Tooltip("Reference to the Lobby's UICharacterSelection, rendering the lobby character image.")]
        private UICharacterSelection characterSelection = default;

        [SerializeField, Tooltip("Reference to the CanvasGroup of the details pane, displaying the abilities information.")]
        private CanvasGroup canvasGroup = default;
        [SerializeField, Tooltip("Reference to the image displaying the last hovered-over ability.")]
        private Image iconImage = default;
        [SerializeField, Tooltip("Reference to the text field used to display the name of the last hovered-on ability.")]
        private Localize locInformationTitle = default;
        [SerializeField, Tooltip("Reference to the text field used to display the description of the last hovered-on ability.")]
        private Localize locInformation = default;

        /// <summary>
        /// Handle of the pending delayed-hide coroutine, or null when none is running, so that a
        /// later enter or exit can cancel it.
        /// </summary>
        private Coroutine buttonExitCO = null;
        /// <summary>
        /// True only between OnPointerEnter and OnPointerExit on this view; it decides whether a
        /// button exit hides the pane at once or after the delay.
        /// </summary>
        private bool canDelayedExit = false;
        /// <summary>
        /// Cached once and reused by every ButtonExitDelay run, giving a 0.25 second hide delay.
        /// </summary>
        private readonly WaitForSeconds buttonExitDelayTime = new WaitForSeconds(0.25f);

        /// <summary>
        /// Overridden with an empty body, so no per-element defaults are applied here; the initial
        /// selections are set at the end of CreateUIListView from UserPrefs.
        /// </summary>
        public override void SetDefaultElementData(CharacterLoadoutConfig soData)
        {
        }

        protected override void CreateUIListView()
        {
            base.CreateUIListView();

            // Title element index i is cast straight to CharacterLoadoutCategory, so the order of
            // title elements must match the enum order.
            for (int i = 0; i < titleElementList.Count; i++)
            {
                for (int x = 0; x < titleElementList[i].NumberOfChildren; x++)
                {
                    UIListViewButtonElement buttonUserData = titleElementList[i].GetChildElement(x) as UIListViewButtonElement;
                    // Children that are not UIListViewButtonElement are skipped and get no token.
                    if (buttonUserData != null)
                    {
                        switch ((CharacterLoadoutConfig.CharacterLoadoutCategory)i)
                        {
                            case CharacterLoadoutConfig.CharacterLoadoutCategory.Archetype:
                                // Child index x maps to CharacterType x + 1, e.g. the first button
                                // (x = 0) gets the token for CharacterType value 1.
                                buttonUserData.SetupDelegate(typeof(CharacterLoadoutConfig), data, GetArchetypeToken(GetCharacterType(x)));                                
                                break;
                            case CharacterLoadoutConfig.CharacterLoadoutCategory.Skins:
                                // Skin tokens here use x + 1, so the first skin button gets the
                                // "Skin1" suffix for the archetype currently held in data.
                                buttonUserData.SetupDelegate(typeof(CharacterLoadoutConfig), data, GetSkinToken(x + 1));
                                break;
                            case CharacterLoadoutConfig.CharacterLoadoutCategory.Ability1:
                            case CharacterLoadoutConfig.CharacterLoadoutCategory.Ability2:
                                // Both ability slots share the same mapping, with ability type x +
                                // 1 for child x.
                                buttonUserData.SetupDelegate(typeof(CharacterLoadoutConfig), data, GetAbilityToken(GetAbilityType(x)));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            int characterValue = (int)UserPrefs.GetLastUsedCharacter();
            // A stored value of 0 is treated as no valid character: a warning is logged and the
            // first character value, 1, is used instead.
            if (characterValue == 0)
            {
                Debug.LogWarning("CharacterLoadoutListView::CreateUIListView - characterValue from UserPrefs is 0");
                characterValue = 1;
            }
            // The data is set before the value is turned into a button index, because the
            // Archetype case below reads data.archetype.
            data.ArchetypeButton(characterValue);

            // Converts the enum value to a zero-based button index, e.g. character value 3 becomes
            // button 2.
            characterValue = GetCharacterButtonIndex((CharacterType)characterValue);

            // Goes through this class's override, so the skin reload, preview update and skin
            // relabelling in the Archetype case also run.
            this.IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Archetype, characterValue);

            // Read after the archetype press because the stored skin is per archetype.
            int skinValue = UserPrefs.GetLastUsedCharacterSkin(data.archetype);
            data.SkinButton(skinValue);
            IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Skins, skinValue);
            
            
            int ability1Value = UserPrefs.GetLastUsedAbility1();
            int ability2Value = UserPrefs.GetLastUsedAbility2();
            // Both ability slots are written to data before either group is pressed, because the
            // Ability case builds its button indices from data.ability1 and data.ability2.
            data.AbilityButton1(ability1Value);
            data.AbilityButton2(ability2Value);
            IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Ability1, ability1Value, ability2Value);
            IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Ability2, ability2Value, ability1Value);
        }

        /// <summary>
        /// Each case first updates the button group through the base class, then refreshes the
        /// lobby preview via characterSelection with the current skin token and both abilities.
        /// </summary>
        public override void IntButtonGroupPressed(int buttonGroup, params int[] value)
        {
            switch ((CharacterLoadoutConfig.CharacterLoadoutCategory)buttonGroup)
            {
                case CharacterLoadoutConfig.CharacterLoadoutCategory.Archetype:
                    base.IntButtonGroupPressed(buttonGroup, value);
                    // Switching archetype reloads that archetype's last-used skin. The Skins group
                    // is then pressed through base, so the Skins case below does not run a second
                    // time.
                    data.skin = UserPrefs.GetLastUsedCharacterSkin(data.archetype);
                    base.IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Skins, data.skin);
                    // The preview character is only reselected when a local player exists.
                    if (characterSelection != null && Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.GetLocalPlayer() != null)
                    {
                        characterSelection.OnCharacterSelection(data.archetype, data.skin);
                    }
                    // Skin tokens embed the archetype name, so every skin label must be rebuilt
                    // after an archetype change.
                    UpdateSkinButtonLocalisation();
                    characterSelection.UpdateSkinAndAbilites(GetSkinToken(data.skin), data.ability1, data.ability2);
                    break;
                case CharacterLoadoutConfig.CharacterLoadoutCategory.Skins:
                    base.IntButtonGroupPressed(buttonGroup, value);
                    characterSelection.OnCharacterSelection(data.archetype, data.skin);
                    characterSelection.UpdateSkinAndAbilites(GetSkinToken(data.skin), data.ability1, data.ability2);
                    break;
                case CharacterLoadoutConfig.CharacterLoadoutCategory.Ability1:
                case CharacterLoadoutConfig.CharacterLoadoutCategory.Ability2:
                    // The Ability1 group gets its own selected index first, then the other slot's
                    // index and Teleport's index as extra values; e.g. data.ability1 of value 2
                    // gives index 1. Ability2 below gets the same in mirrored order.
                    base.IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Ability1,
                        GetAbilityButtonIndex(data.ability1), GetAbilityButtonIndex(data.ability2), GetAbilityButtonIndex(LoadoutAbilityType.Teleport));
                    base.IntButtonGroupPressed((int)CharacterLoadoutConfig.CharacterLoadoutCategory.Ability2,
                        GetAbilityButtonIndex(data.ability2), GetAbilityButtonIndex(data.ability1), GetAbilityButtonIndex(LoadoutAbilityType.Teleport));
                    characterSelection.UpdateSkinAndAbilites(GetSkinToken(data.skin), data.ability1, data.ability2);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Relabels every skin button from its index x with no offset, e.g. button 0 gets the
        /// "Skin0" suffix for the current archetype.
        /// </summary>
        private void UpdateSkinButtonLocalisation()
        {
            const int SKIN_BUTTON_GROUP_ID = (int)CharacterLoadoutConfig.CharacterLoadoutCategory.Skins;
            for (int x = 0; x < buttonGroups[SKIN_BUTTON_GROUP_ID].Count; x++)
            {
                UIListViewButtonElement skinButton = buttonGroups[SKIN_BUTTON_GROUP_ID][x];
                if (skinButton != null)
                {
                    skinButton.ChangeLocalisationToken(GetSkinToken(x));
                }
            }
        }

        /// <summary>
        /// Cancels any pending hide first, so moving from one button onto another keeps the details
        /// pane visible.
        /// </summary>
        public override void IntButtonGroupEnter(int buttonGroup, params int[] value)
        {
            this.StopRunningExitDelay();
            base.IntButtonGroupEnter(buttonGroup, value);

            switch ((CharacterLoadoutConfig.CharacterLoadoutCategory)buttonGroup)
            {
                case CharacterLoadoutConfig.CharacterLoadoutCategory.Ability1:
                case CharacterLoadoutConfig.CharacterLoadoutCategory.Ability2:
                    // Only ability groups show the details pane; other groups leave its alpha
                    // unchanged.
                    canvasGroup.alpha = 1;

                    // value[0] is the hovered button index, and the ability type is that index +
                    // 1.
                    LoadoutAbilityType abilityType = this.GetAbilityType(value[0]);
                    Sprite abilityIcon = Singleton<GameDataManager>.Instance.GetAblityIconTexture(abilityType);
                    // A null icon or an empty title or description term leaves the previous
                    // content in place.
                    if (abilityIcon != null)
                    {
                        iconImage.sprite = abilityIcon;
                    }

                    string abilityTitleTerm = Singleton<GameDataManager>.Instance.GetAbilityTitleTerm(abilityType);
                    if (!string.IsNullOrEmpty(abilityTitleTerm))
                    {
                        locInformationTitle.SetTerm(abilityTitleTerm);
                    }

                    string abilityDescriptionTerm = Singleton<GameDataManager>.Instance.GetAbilityDescriptionTerm(abilityType);
                    if (!string.IsNullOrEmpty(abilityDescriptionTerm))
                    {
                        locInformation.SetTerm(abilityDescriptionTerm);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hovering a category title hides the details pane at once and drops any pending delayed
        /// hide.
        /// </summary>
        public override void CategoryPointerEnter(UIListViewTitleElement titleElement)
        {
            this.StopRunningExitDelay();
            canvasGroup.alpha = 0;
        }

        public override void IntButtonGroupExit(int buttonGroup, params int[] value)
        {
            base.IntButtonGroupExit(buttonGroup, value);

            // While the pointer is still inside the view, the hide waits 0.25 s, so a following
            // button enter can cancel it. Otherwise the pane hides immediately.
            if (this.canDelayedExit)
            {
                // Stops any earlier coroutine so only one delayed hide is ever pending.
                this.StopRunningExitDelay();
                this.buttonExitCO = StartCoroutine(this.ButtonExitDelay());
            }
            else
            {
                canvasGroup.alpha = 0;
            }
        }

        private void StopRunningExitDelay()
        {
            if (this.buttonExitCO != null)
            {
                StopCoroutine(this.buttonExitCO);
                this.buttonExitCO = null;
            }
        }

        private IEnumerator ButtonExitDelay()
        {
            yield return this.buttonExitDelayTime;
            canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Builds "&lt;localisation category&gt;/&lt;CharacterType name&gt;".
        /// </summary>
        public string GetArchetypeToken(CharacterType character)
        {
            return string.Format("{0}/{1}", this.GetLocalisationCategory(), character.ToString());
        }

        /// <summary>
        /// Uses data.archetype, so the result depends on the archetype already being set in data.
        /// </summary>
        public string GetSkinToken(int skinIndex)
        {
            return string.Format("{0}/{1}Skin{2}", this.GetLocalisationCategory(), data.archetype, skinIndex);
        }

        /// <summary>
        /// Always uses the fixed "HUD/" prefix rather than the view's localisation category.
        /// </summary>
        public string GetAbilityToken(LoadoutAbilityType ability)
        {
            return string.Format("HUD/{0}", ability.ToString());
        }

        private CharacterType GetCharacterType(int buttonValue)
        {
            return ((CharacterType)buttonValue + 1);
        }

        private int GetCharacterButtonIndex(CharacterType characterType)
        {
            // Inverse of GetCharacterType: None maps to button 0, and any other type maps to its
            // value - 1.
            return characterType != CharacterType.None ? (int)characterType - 1 : 0;
        }

        private LoadoutAbilityType GetAbilityType(int buttonValue)
        {
            return ((LoadoutAbilityType)buttonValue + 1);
        }

        private int GetAbilityButtonIndex(LoadoutAbilityType abilityType)
        {
            // Inverse of GetAbilityType: None maps to button 0, and any other type maps to its
            // value - 1.
            return abilityType != LoadoutAbilityType.None ? (int)abilityType - 1 : 0;
        }

        #region IPointerEnterHandler Members

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enables the delayed hide for button exits while the pointer is anywhere over this
            // view.
            this.canDelayedExit = true;
        }

        #endregion

        #region IPointerExitHandler Members

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving the whole view turns off the delayed hide, cancels any pending one and hides
            // the pane immediately.
            this.canDelayedExit = false;
            this.StopRunningExitDelay();
            canvasGroup.alpha = 0;
        }

        #endregion
    }
}

/*
 * Stores the chosen archetype, skin and two abilities in a ScriptableObject laid out for the
 * UIListView attributes. Each field's category number matches its position in
 * CharacterLoadoutCategory. Each UIListViewIntButton names one of the methods below, along with
 * the int it passes. Those methods cast the int to the field's type, store it and record it
 * through UserPrefs.
 */
namespace ProjectX.Loadout
{
    using BrareBex.UIListView;

    using ProjectX.Abilities;
    using ProjectX.Characters;

    using UnityEngine;

    [CreateAssetMenu(fileName = "CharacterLoadoutConfig", menuName = "ProjectX/Loadout/Config", order = 1)]
    public class CharacterLoadoutConfig : ScriptableObject
    {
        /// <summary>
        /// The buttons are declared out of numeric order. UIListViewIntButtonAttribute.CompareTo
        /// orders them by value, so 1, 0, 2, 3 sorts to 0, 1, 2, 3.
        /// </summary>
        [UIListViewCategory(1)]
        [UIListViewIntButton("SkinButton", 1)]
        [UIListViewIntButton("SkinButton", 0)]
        [UIListViewIntButton("SkinButton", 2)]
        [UIListViewIntButton("SkinButton", 3)]
        public int skin;

        [UIListViewCategory(0)]
        [UIListViewIntButton("ArchetypeButton", 2)]
        [UIListViewIntButton("ArchetypeButton", 1)]
        [UIListViewIntButton("ArchetypeButton", 3)]
        [UIListViewIntButton("ArchetypeButton", 6)]
        [UIListViewIntButton("ArchetypeButton", 5)]
        [UIListViewIntButton("ArchetypeButton", 4)]
        [UIListViewIntButton("ArchetypeButton", 8)]
        [UIListViewIntButton("ArchetypeButton", 7)]
        public CharacterType archetype = CharacterType.Admiral;

        public enum CharacterLoadoutCategory
        {
            Archetype,
            Skins,
            Ability1,
            Ability2
        }

        [UIListViewCategory(2)]
        [UIListViewIntButton("AbilityButton1", 3)]
        [UIListViewIntButton("AbilityButton1", 5)]
        [UIListViewIntButton("AbilityButton1", 4)]
        [UIListViewIntButton("AbilityButton1", 6)]
        [UIListViewIntButton("AbilityButton1", 2)]
        [UIListViewIntButton("AbilityButton1", 1)]
        public LoadoutAbilityType ability1 = LoadoutAbilityType.Shield;

        [UIListViewCategory(3)]
        [UIListViewIntButton("AbilityButton2", 6)]
        [UIListViewIntButton("AbilityButton2", 4)]
        [UIListViewIntButton("AbilityButton2", 5)]
        [UIListViewIntButton("AbilityButton2", 2)]
        [UIListViewIntButton("AbilityButton2", 3)]
        [UIListViewIntButton("AbilityButton2", 1)]
        public LoadoutAbilityType ability2 = LoadoutAbilityType.Humiliate;


        /// <summary>
        /// The cast does not check the int against the defined CharacterType values, so any button
        /// value is stored as given.
        /// </summary>
        public void ArchetypeButton(int characterInt)
        {
            CharacterType chosenCharacterType = (CharacterType)characterInt;
            this.archetype = chosenCharacterType;

            UserPrefs.SetLastUsedCharacter(chosenCharacterType);
        }

        public void SkinButton(int skinInt)
        {
            this.skin = skinInt;
            // Only the skin index is passed here, and the character type argument is always
            // CharacterType.None.
            UserPrefs.SetLastUsedCharacterSkin(skinInt, CharacterType.None);
        }

        public void AbilityButton1(int abilityInt)
        {
            // Ability values are saved in their int form, so the stored preference matches the
            // button value that produced it.
            this.ability1 = (LoadoutAbilityType)abilityInt;
            UserPrefs.SetLastUsedAbility1((int)this.ability1);
        }

        public void AbilityButton2(int abilityInt)
        {
            this.ability2 = (LoadoutAbilityType)abilityInt;
            UserPrefs.SetLastUsedAbility2((int)this.ability2);
        }
    }
}

/*
 * Holds designer-edited data for characters, their attachments and their alternate skins, stored
 * together in one ScriptableObject asset. CharactersData keeps lists of CharacterData and
 * CharacterAttachmentsData, and each CharacterData nests DefaultWeapon and CharacterSkinData
 * arrays, so Unity serializes the whole tree into that single asset. Most fields are private or
 * protected with SerializeField so the Inspector fills them, and code reads them through get-only
 * properties.
 */
using UnityEngine;
using System.Collections.Generic;

using BrareBex.Achievements;

using ProjectX.Weapons;

namespace ProjectX.Characters
{
    /// <summary>
    /// Unlike the other data types here, this one has public fields and no properties; Unity
    /// serializes it as an element of CharacterData.DefaultWeapons.
    /// </summary>
    [System.Serializable]
    public class DefaultWeapon
    {
        public WeaponSet weaponSet;
        public WeaponType weaponType;
    }

    /// <summary>
    /// Character data
    /// </summary>
    [System.Serializable]
    public class CharacterData
    {
        [Tooltip("The type of character this data is to be used for.")]
        [SerializeField] protected CharacterType characterType;         // The type of character this data is for
        /// <summary>
        /// There is no setter, so only this class or a subclass can change the value after the
        /// asset is loaded.
        /// </summary>
        public CharacterType CharacterType { get { return characterType; } }

        [Tooltip("If enabled this character will be used in game.")]
        [SerializeField] protected bool disabled = false;               // Character is disabled
        public bool Disabled { get { return disabled; } }
        
        [Tooltip("The name of the Asset Bundle this character should be loaded from.")]
        [SerializeField] protected string assetBundleName;         // The asset bundle to load in
        public string AssetBundleName { get { return assetBundleName; } }

        [Tooltip("The name of the asset in the Asset Bundle.")]
        [SerializeField] protected string assetName;               // The asset in the bundle
        public string AssetName { get { return assetName; } }

        /// <summary>
        /// This field is private where its neighbours are protected, so subclasses can read it only
        /// through IsNPC.
        /// </summary>
        [Tooltip("Is this character an NPC character?")]
        [SerializeField] private bool isNPC = false;                    // Is this character an NPC character?
        public bool IsNPC { get { return isNPC; } }

        [Tooltip("Default weapons for this character.")]
        [SerializeField] protected DefaultWeapon[] defaultWeapons;
        /// <summary>
        /// The property returns the serialized array itself, not a copy, so writing into its
        /// elements changes the data that every other reader of this CharacterData sees.
        /// </summary>
        public DefaultWeapon[] DefaultWeapons { get { return defaultWeapons; } }

        [Tooltip("Skin swap material keywords")]
        [SerializeField] protected string[] materialKeywords;   // indices matches material material names array
        public string[] MaterialKeywords { get { return materialKeywords; } }

        [Tooltip("Alternate skins for this character.(first element should be the default skin)")]
        [SerializeField] protected CharacterSkinData[] characterSkins;
        /// <summary>
        /// Array position, SkinIndex and LoadoutIndex are three separate values, and nothing here
        /// ties them together, so the skin at index 0 need not have SkinIndex 0 or be first in the
        /// loadout.
        /// </summary>
        public CharacterSkinData[] CharacterSkins { get { return characterSkins; } }
    }

    /// <summary>
    /// Character attachments data
    /// </summary>
    [System.Serializable]
    public class CharacterAttachmentsData
    {
        [SerializeField] [Tooltip("The type of attachment this data is to be used for.")]
        protected CharacterAttachmentType attachmentType;    // type of attachement this data is for
        public CharacterAttachmentType AttachmentType { get { return attachmentType; } }

        [SerializeField] [Tooltip("If enabled this attachment will be used in game.")]
        protected bool disabled = false;               // Attachment is disabled
        public bool Disabled { get { return disabled; } }

        [Tooltip("The name of the Asset Bundle this attachment should be loaded from.")]
        [SerializeField] protected string assetBundleName;         // The asset bundle to load in
        public string AssetBundleName { get { return assetBundleName; } }

        [SerializeField] [Tooltip("The name of the asset in the Asset Bundle.")]
        protected string assetName;               // The asset in the bundle
        public string AssetName { get { return assetName; } }

        [Tooltip("Hand to hold the Attachment in.")]
        [SerializeField] protected CharacterAttachmentHand hand;
        public CharacterAttachmentHand Hand { get { return hand; } }
    }

    /// <summary>
    /// Character skin data
    /// </summary>
    [System.Serializable]
    public class CharacterSkinData
    {
        [Tooltip("If enabled this skin will be used in game.")]
        [SerializeField] protected bool disabled = false;               // THe skin is disabled
        public bool Disabled { get { return disabled; } }

        [SerializeField] [Tooltip("The index of the skin.")]
        protected int skinIndex = 0;
        /// <summary>
        /// This and loadoutIndex both default to 0, so a newly added skin entry that is left
        /// unedited shares index 0 with any other unedited entry.
        /// </summary>
        public int SkinIndex { get { return skinIndex; } }
        
        [Tooltip("The index to show this skin in the Character Loadout.")]
        [SerializeField] protected int loadoutIndex = 0;
        public int LoadoutIndex { get { return loadoutIndex; } }

        [Tooltip("Type of unlock for this skin.")]
        [SerializeField] protected SkinUnlockType unlockType;
        public SkinUnlockType UnlockType { get { return unlockType; } }

        [Tooltip("Type of achievement needed to unlock this skin.")]
        [SerializeField] protected Achievements achievementType;
        public Achievements AchievementType { get { return achievementType; } }

        [Tooltip("The tag name.")]
        [SerializeField] protected string tagName;
        public string TagName { get { return tagName; } }

        [SerializeField] [Tooltip("The name of the skin.")]
        protected string skinName;
        public string SkinName { get { return skinName; } }

        [Tooltip("The description for the skin.")]
        [SerializeField] protected string skinDescription;
        public string SkinDescription { get { return skinDescription; } }

        [SerializeField] [Tooltip("The description for the skin when locked.")]
        protected string skinLockedDescription;
        public string SkinLockedDescription { get { return skinLockedDescription; } }
      
        [SerializeField] [Tooltip("The name of the Asset Bundle this skin should be loaded from.")]
        protected string assetBundleName;
        public string AssetBundleName { get { return assetBundleName; } }
        
        [SerializeField] [Tooltip("The name of the material in the Asset Bundle.")]
        protected string[] materialNames;
        public string[] MaterialNames { get { return materialNames; } }
      
        [SerializeField] [Tooltip("The colours for loadout in Character Selection.")]
        protected Color[] loadoutColours;
        public Color[] LoadoutColours { get { return loadoutColours; } }
    }

    /// <summary>
    /// Characters data scriptable object
    /// </summary>
    [CreateAssetMenu(fileName = "CharactersData", menuName = "ProjectX/Characters/CharactersData", order = 1)]
    public class CharactersData : ScriptableObject
    {
        /// <summary>
        /// These lists are public fields, so any code holding the asset can replace them or edit
        /// them directly, not only the Inspector.
        /// </summary>
        public List<CharacterData> characterData;               // list of player data
        public List<CharacterAttachmentsData> attachmentsData;  // List of attachments data (hat, belt...)
    }
}

/*
 * Serializable entry pairing one loadout ability type with its HUD sprite, icon sprite, and title
 * and description localisation terms, all set in the inspector and exposed through read-only
 * properties.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectX.Interactions;
using System;
using ProjectX;
using ProjectX.Utils;
using ProjectX.Player;
using I2.Loc;

namespace ProjectX.Abilities
{
    [System.Serializable]
    public class AbilityHudTexture
    {
        /// <summary>
        /// Key used by GameDataManager's lookups, which stop at the first matching entry, so if two
        /// entries share a type the later one is never reached.
        /// </summary>
        [SerializeField]
        [Tooltip("The type of ability this HUD  texture is for")]
        protected LoadoutAbilityType abilityType;
        [SerializeField]
        [Tooltip("HUD  sprite")]
        protected Sprite hudSprite;
        [SerializeField]
        [Tooltip("Icon texture")]
        protected Sprite iconTexture;
        /// <summary>
        /// Holds a localisation term key chosen through the TermsPopup drawer, not the displayed
        /// text.
        /// </summary>
        [SerializeField]
        [Tooltip("Title localisation string")]
        [TermsPopup]
        protected string titleLocalisation;
        [TermsPopup]
        [SerializeField]
        [Tooltip("Description localisation string")]
        protected string descriptionLocalisation;

        #region Properties
        public LoadoutAbilityType AbilityType
        {
            get { return abilityType; }
        }
        public Sprite HudSprite
        {
            get { return hudSprite; }
        }
        public Sprite IconTexture
        {
            get { return iconTexture; }
        }

        public string TitleLocalisation
        {
            get { return titleLocalisation; }
        }
        public string DescriptionLocalisation
        {
            get { return descriptionLocalisation; }
        }
        #endregion
    }
}

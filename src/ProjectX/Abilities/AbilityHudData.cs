/*
 * Editor-created asset wrapping an array of ability HUD entries. GameDataManager scans this array
 * by ability type to resolve sprites and localisation terms; the property hands back the array
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectX.Interactions;
using ProjectX;
using ProjectX.Utils;
using ProjectX.Player;
using I2.Loc;

namespace ProjectX.Abilities
{
    [CreateAssetMenu(fileName = "AbilityHudData", menuName = "ProjectX/Ability/AbilityHudData", order = 1)]
    public class AbilityHudData : ScriptableObject
    {
        [SerializeField]
        protected ProjectX.Abilities.AbilityHudTexture[] abilityTextures;

        #region Properties

        public ProjectX.Abilities.AbilityHudTexture[] AbilitySprites
        {
            get { return abilityTextures; }
        }
        #endregion
    }
}

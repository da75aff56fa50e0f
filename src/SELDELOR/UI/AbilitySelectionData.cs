namespace SELDELOR.UI
{
    using System.Collections.Generic;

    using UnityEngine;

    [CreateAssetMenu(fileName = "AbilitySelectionData", menuName = "ProjectX/Frontend/AbilitySelectionData", order = 1)]
    public class AbilitySelectionData : ScriptableObject
    {
        /// <summary>
        /// Each entry pairs an ability enum value with its image; a lookup must match on
        /// abilityEnumValue.
        /// </summary>
        public List<AbilitySelection> abilitySelections;
    }

    /// <summary>
    /// Serializable so the list can be edited inside the ScriptableObject asset.
    /// </summary>
    [System.Serializable]
    public class AbilitySelection
    {
        /// <summary>
        /// The integer value of the ability enum this image is for.
        /// </summary>
        [Tooltip("The integer value of the ability enum this image is for.")]
        [SerializeField]
        [Header("Images")]
        public int abilityEnumValue;

        /// <summary>
        /// The image for this selection.
        /// </summary>
        [Tooltip("The image for this selection.")]
        [SerializeField]
        public Sprite abilityImage;
    }
}

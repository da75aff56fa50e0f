using System.Collections.Generic;

using UnityEngine;

namespace SELDELOR.UI
{
    [CreateAssetMenu(fileName = "CharacterSelectionData", menuName = "ProjectX/Frontend/CharacterSelectionData", order = 1)]
    public class CharacterSelectionData : ScriptableObject
    {
        /// <summary>
        /// Each entry holds a selection's colour and black-and-white images.
        /// </summary>
        public List<CharacterSelection> characterSelections;
    }

    [System.Serializable]
    public class CharacterSelection
    {
        /// <summary>
        /// The colour image for this selection.
        /// </summary>
        [Tooltip("The colour image for this selection.")]
        [SerializeField]
        [Header("Images")]
        public Sprite activeImage;

        /// <summary>
        /// The black & white image for this selection.
        /// </summary>
        [Tooltip("The black & white image for this selection.")]
        [SerializeField]
        public Sprite inactiveImage;
    }
}

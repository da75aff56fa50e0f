using System.Collections.Generic;

using UnityEngine;

namespace SELDELOR.UI
{
    /// <summary>
    /// Used to retain data about how the clues icon should colour depending on the player's current clues stat.
    /// </summary>
    [CreateAssetMenu(fileName = "CluesIconColourData", menuName = "ProjectX/Frontend/CluesIconColourData", order = 1)]
    public class CluesIconColourData : ScriptableObject
    {
        /// <summary>
        /// Data about colours to show at different clue percentages
        /// </summary>
        [SerializeField]
        private List<CluesPercentageColour> cluesIconColourData;

        /// <summary>
        /// Get the colour to apply to the clues icon image based on the supplied clues percentage stat.
        /// </summary>
        /// <param name="cluesPercentage">The player's current clues percentage stat.</param>
        /// <returns></returns>
        public Color GetIconColour(float cluesPercentage)
        {
            // The first entry whose percentage is at or below the stat wins, so entries must be
            // listed from highest to lowest; for 60 with thresholds 75, 50 and 0, the 50 colour is
            // used.
            for (int i = 0; i < this.cluesIconColourData.Count; i++)
            {
                if (this.cluesIconColourData[i].percentage <= cluesPercentage)
                {
                    return this.cluesIconColourData[i].colour;
                }
            }

            // Also returned when the list is empty or the stat is below every threshold.
            return Color.white;
        }
    }

    [System.Serializable]
    public class CluesPercentageColour
    {
        public float percentage;

        public Color colour = Color.white;
    }
}

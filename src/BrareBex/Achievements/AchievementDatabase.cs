/*
 * Stores the game's Achievement entries as an asset and finds one by its Name, so other code can
 * turn a name string into its Achievement.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrareBex.Achievements
{
    [System.Serializable]
    public class AchievementDatabase : ScriptableObject
    {
        public static string path = "Assets/SELDELOR.Achievements/Resources/Achievements/AchievementsData.asset";
        public List<Achievement> data;

        /// <summary>
        /// Replaces a missing list with an empty one, so FindWithName never iterates a null list.
        /// </summary>
        public void OnEnable()
        {
            if (data == null)
                data = new List<Achievement>();
        }


        /// <summary>
        /// Linear scan that returns the first entry whose Name matches exactly, or null if none
        /// matches.
        /// </summary>
        public Achievement FindWithName(string name)
        {
            foreach (Achievement ach in data)
            {
                if (ach.Name == name)
                {
                    return ach;
                }
            }
            return null;
        }
    }
}

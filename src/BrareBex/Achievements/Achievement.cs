using System.Collections.Generic;
using UnityEngine;

namespace BrareBex.Achievements
{
    /// <summary>
    /// Class that stores information about a given achievement.
    /// </summary>
    [System.Serializable]
    public class Achievement
    {
        /// <summary>
        /// Placeholder name for an unset achievement.
        /// </summary>
        public static string DefaultName = "_none_";

        [SerializeField]
        private string id;
        /// <summary>
        /// Not serialized. It is resolved lazily from ID, and None means not yet resolved.
        /// </summary>
        private Achievements achievementType;
        [SerializeField]
        private string name;
        /// <summary>
        /// A description only shown to the player once they have earned an AchievementStat.
        /// </summary>
        [SerializeField]
        private string completeDescription;
        /// <summary>
        /// A description likely shown to the player even before they've earned an AchievementStat.
        /// </summary>
        [SerializeField]
        private string incompleteDescription;
        [SerializeField]
        private List<string> triggers;
        [SerializeField]
        private List<string> subAchievements;


        /// <summary>
        /// Defaults for entries newly added in the editor. Both lists start empty and non-null, so
        /// callers can iterate them without null checks.
        /// </summary>
        public Achievement()
        {
            this.id = "ACH_01";
            this.name = "name";
            this.completeDescription = "description";
            this.incompleteDescription = "incomplete";
            this.triggers = new List<string>();
            this.subAchievements = new List<string>();
        }


        /// <summary>
        /// The id name used to retrieve the AchievementStat from the Steam stats and achievements server.
        /// </summary>
        public string ID { get { return this.id; }
            set
            {
                // An empty string is ignored so the ID never becomes blank. Null is not rejected.
                if (value != string.Empty)
                    this.id = value;
            }
        }


        public Achievements AchievementType
        {
            get
            {
                // A failed parse leaves the value at None, so the parse is retried and the error
                // logged on every read.
                if (achievementType == Achievements.None)
                {
                    try
                    {
                        // The ID must exactly match an Achievements enum member name, because
                        // Enum.Parse here is case-sensitive.
                        achievementType = (Achievements)System.Enum.Parse(typeof(Achievements), ID);
                    }
                    catch (System.ArgumentException)
                    {
                        Debug.LogError(string.Format("AchievementDatabase::AchType - Could not parse Name ({0}) as AchievementType.", this.Name));
                    }
                }
                return achievementType;
            }
        }


        /// <summary>
        /// The name of the achievement, to be shown to the player upon unlocking the AchievementStat.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (value != string.Empty)
                    this.name = value;
            }
        }


        /// <summary>
        /// A description only shown to the player once they have earned an AchievementStat.
        /// </summary>
        public string CompleteDescription { get { return this.completeDescription; } set { this.completeDescription = value; } }


        /// <summary>
        /// A description likely shown to the player even before they've earned an AchievementStat.
        /// </summary>
        public string IncompleteDescription { get { return this.incompleteDescription; } set { this.incompleteDescription = value; } }


        /// <summary>
        /// Has this achievement been unlocked?
        /// </summary>
        public bool Achieved
        {
            get
            {
                // Outside play mode there is no manager, so the state always reads false and
                // writes are dropped.
                if (Application.isPlaying)
                {
                    return AchievementsManager.Instance.WorkingData.GetAchievement(this.AchievementType);
                }
                return false;
            }

            set
            {
                if (Application.isPlaying)
                {
                    // State is stored in the manager's working data keyed by enum, not in this
                    // serialized object. An ID that cannot be parsed stores under None.
                    AchievementsManager.Instance.WorkingData.SetAchievement(this.AchievementType, value);
                }
            }
        }


        /// <summary>
        /// A list of triggers used to determine if this achievement can be unlocked. AND operation is used to check if all conditions are met
        /// </summary>
        public List<string> Triggers { get { return triggers; } }


        /// <summary>
        /// A list of other achievements that are also unlocked when this achievement is unlocked.
        /// </summary>
        public List<string> SubAchievements { get { return subAchievements; } }
    }
}

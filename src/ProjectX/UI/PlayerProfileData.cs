/*
 * Asset listing the profile statistics to show, each with a display type, a localisation term and
 * a statistic name as text. Awake turns each name into a Statistics value.
 */
namespace ProjectX.UI
{
    using System.Collections.Generic;

    using BrareBex.Achievements;

    using UnityEngine;

    [CreateAssetMenu(fileName = "PlayerProfileData", menuName = "ProjectX/Frontend/PlayerProfileData", order = 1)]
    public class PlayerProfileData : ScriptableObject
    {
        /// <summary>
        /// Playerprofile data...
        /// </summary>
        [HideInInspector]
        [SerializeField]
        public List<PlayerProfileDataElement> data = new List<PlayerProfileDataElement>();


        /// <summary>
        /// StatisticType's backing field is private and not serialized, so it is rebuilt from
        /// statisticString whenever the asset loads.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < this.data.Count; i++)
            {
                try
                {
                    // Enum.Parse is case-sensitive here and throws on null, empty or unknown
                    // names. All of these cases land in the catch.
                    this.data[i].StatisticType = (Statistics)System.Enum.Parse(typeof(Statistics), this.data[i].statisticString);
                }
                catch
                {
                    // Falls back to None so that the later entries are still converted.
                    this.data[i].StatisticType = Statistics.None;
                    Debug.LogErrorFormat("failed to convert stat {0} to a valid Statistics enum value!", this.data[i].statisticString);
                }
            }
        }
    }

    [System.Serializable]
    public class PlayerProfileDataElement
    {
        public StatisticDisplayType displayType;

        [I2.Loc.TermsPopup]
        public string localisationToken;

        public string statisticString = string.Empty;

        public Statistics StatisticType
        {
            get { return this.statisticType; }
            set { this.statisticType = value; }
        }

        private Statistics statisticType;
    }
}

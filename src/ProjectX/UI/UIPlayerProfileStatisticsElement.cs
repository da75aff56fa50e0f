/*
 * One row of the profile's statistics grid. Setup records which statistic the row shows, writes
 * the value according to the display type, sets the title term and hides the rank badge.
 * UIPlayerProfile later calls SetupRankUI or ClearRankUI after the rank download, based on
 * AssociatedStatistic.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using BrareBex.Achievements;
using SELDELOR.Utils;
using ProjectX.Stats;

namespace ProjectX.UI
{
    public class UIPlayerProfileStatisticsElement : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI statisticValue;
        [SerializeField]
        private Localize titleLocalisation;

        [SerializeField]
        private CanvasGroup rankCanvasGroup;
        [SerializeField]
        private TextMeshProUGUI rankText;
        [TermsPopup]
        [SerializeField]
        private string rankLocalisationTerm;
        [SerializeField]
        private Image rankBackgroundImage;

        /// <summary>
        /// UIPlayerProfile uses this value to match the row to its data and its rank; it keeps its
        /// default value when Setup receives a None type.
        /// </summary>
        private Statistics associatedStatistic;
        public Statistics AssociatedStatistic { get { return associatedStatistic; } }


        /// <summary>
        /// Sets up the individual UI elements that make up a statistic on the player profile page.
        /// </summary>
        public void Setup(PlayerProfileDataElement element)
        {
            // With a None type, only the title term is set and the value and rank are left
            // untouched.
            if (element.StatisticType != Statistics.None)
            {
                associatedStatistic = element.StatisticType;

                // Stays 0 when a lookup fails or the average is not positive, so the row shows
                // "0".
                float value = 0;

                switch (element.displayType)
                {
                    case StatisticDisplayType.Default:
                        int valueInt;
                        if (AchievementsManager.Instance.GetStatisticValue(element.StatisticType, out valueInt))
                        {
                            value = valueInt;
                        }
                        break;
                    case StatisticDisplayType.AveragePerGame:
                        float averageValue = StatsManager.Instance.GetAverageStat(element.StatisticType);
                        if (averageValue > 0)
                        {
                            value = averageValue;
                        }
                        break;
                    case StatisticDisplayType.Minutes:
                        int minuteValueInt;
                        if (AchievementsManager.Instance.GetStatisticValue(element.StatisticType, out minuteValueInt))
                        {
                            // Integer division happens before the value becomes a float, so a
                            // stored value of 150 shows as 2, not 2.5.
                            value = minuteValueInt / 60;
                        }
                        break;
                }

                // Every refresh hides the rank badge until the next rank download sets it again.
                ClearRankUI();

                statisticValue.text = value.ToString();
            }

            titleLocalisation.SetTerm(element.localisationToken);
        }

        /// <summary>
        /// Sets up the UI for the rank
        /// </summary>
        public void SetupRankUI(int rank, Color rankColour)
        {
            string bracketString;
            // The success result is ignored; the translated bracket label is appended after the
            // rank text.
            LocalizationManager.TryGetTermTranslation(rankLocalisationTerm, out bracketString);

            string rankString = UIUtils.BuildRankText(rank, true);

            // The text is the formatted rank, a space, then the translated label.
            rankText.text = string.Format("{0} {1}", rankString, bracketString);
            rankBackgroundImage.gameObject.SetActive(true);

            // Set alpha to the same as before.
            rankColour.a = rankBackgroundImage.color.a;
            // Only the RGB comes from the bracket colour, so the background keeps the alpha it was
            // authored with.
            rankBackgroundImage.color = rankColour;

            // Finally, show rank text.
            rankCanvasGroup.alpha = 1;
        }

        /// <summary>
        /// Hides the rank UI.
        /// </summary>
        public void ClearRankUI()
        {
            // The text is hidden through alpha while the background object is deactivated, and
            // SetupRankUI undoes both.
            rankCanvasGroup.alpha = 0;
            rankBackgroundImage.gameObject.SetActive(false);
        }
    }
}

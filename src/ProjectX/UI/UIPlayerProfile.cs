/*
 * Runs the player profile screen. Start fills the overview, showing the favourite character's text
 * and image and the two most-used abilities, and builds one statistics element under the grid for
 * each usable PlayerProfileData entry. Each OnEnable refreshes those elements, uploads dirty
 * stats, requests a rank download and shows the rank-loading UI. When the AllStatRanksDownloaded
 * event arrives, each element with a positive stat gets a rank colour from the first matching
 * LeaderboardRankData bracket, or has its rank hidden. Unity calls OnEnable before Start on the
 * first activation, so the refresh only applies from the second activation onward. Page tabs
 * switch pages through OnPlayerProfileButtonPressed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using SELDELOR.UI;
using BrareBex.Achievements;
using SELDELOR.Utils;
using ProjectX.Characters;
using ProjectX.Abilities;
using ProjectX.EventSystem;
using ProjectX.Stats;
using Opsive.ThirdPersonController;

namespace ProjectX.UI
{
    public class UIPlayerProfile : MonoBehaviour
    {
        /// <summary>
        /// Passing None to OnPlayerProfileButtonPressed deactivates every page.
        /// </summary>
        public enum PlayerProfilePage
        {
            None = 0,
            Overview,
            Stats,
            Achievements,
            Cards
        }

        /// <summary>
        /// Supplies the statistic definitions; if it is null, Start builds nothing and the overview
        /// keeps its prefab content.
        /// </summary>
        [SerializeField]
        private PlayerProfileData playerProfileData;

        /// <summary>
        /// Parent under which Start places each instantiated statistics element.
        /// </summary>
        [SerializeField]
        private GridLayoutGroup statisticsGridLayoutGroup;

        [SerializeField] [Header("PlayerProfilePages")]
        private GameObject pageOverview;
        [SerializeField]
        private GameObject pageStats;
        [SerializeField]
        private GameObject pageAchievements;
        [SerializeField]
        private GameObject pageCards;

        [SerializeField][Header("Overview Competitive Rank")]
        private TextMeshProUGUI competitiveRankText;
        [SerializeField]
        private Image competitiveRankImage;

        [SerializeField] [Header("Overview Favourite Character")]
        private TextMeshProUGUI favouriteCharacterText;
        [SerializeField]
        private Image favouriteCharacterImage;

        [SerializeField] [Header("Overview Favourite Ability 1")]
        private Localize favouriteAbility1Loc;
        [SerializeField]
        private Image favouriteAbility1Image;

        [SerializeField] [Header("Overview Favourite Ability 2")]
        private Localize favouriteAbility2Loc;
        [SerializeField]
        private Image favouriteAbility2Image;

        [SerializeField][Header("Prefabs")]
        private UIPlayerProfileStatisticsElement statisticsElementPrefab;

        [SerializeField] [Header("Data")]
        private CharacterSelectionData charSelData;
        [SerializeField]
        private AbilitySelectionData abilSelData;

        /// <summary>
        /// OnAllStatRanksDownloaded scans leaderboardRanks in array order and takes the first entry
        /// whose rankRange is at least the rank. If the entries are not in ascending rankRange, a
        /// wider bracket listed first hides the narrower brackets after it.
        /// </summary>
        [SerializeField]
        private LeaderboardRankData rankData;

        [SerializeField] [Header("Rank Loading Elements")]
        private Localize rankLoadingLoc;
        [SerializeField]
        private Animator rankLoadingAnimator;

        [TermsPopup]
        [SerializeField]
        private string rankLoadingTerm;

        /// <summary>
        /// Shown in place of the loading term when the rank download fails; the loading label then
        /// stays visible.
        /// </summary>
        [TermsPopup]
        [SerializeField]
        private string rankLoadingFailedTerm;

        /// <summary>
        /// Null until Start runs. OnEnable skips its refresh while it is null, and
        /// OnAllStatRanksDownloaded reads it without a check.
        /// </summary>
        private List<UIPlayerProfileStatisticsElement> statisticElements;

        /// <summary>
        /// Read by each page tab in its OnEnable, so the matching tab selects this page whenever
        /// the tabs are enabled.
        /// </summary>
        [SerializeField]
        private PlayerProfilePage defaultPage = PlayerProfilePage.Overview;
        public PlayerProfilePage DefaultPage { get { return defaultPage; } }

        // -------------------------------------------------------------------------
        // 
        // -------------------------------------------------------------------------
        private void Start()
        {
            // All four are required; if any is missing, neither the overview nor the statistics
            // are filled.
            if (playerProfileData != null && playerProfileData.data != null &&
                statisticsGridLayoutGroup != null && statisticsElementPrefab != null)
            {
                // Also called from OnEnable, which on the first activation runs before Start does.
                SetFavouriteCharacterText();

                // Favourite Character
                int favCharSkinIndex;
                CharacterType favCharType = StatsManager.Instance.GetMostUsedCharacter(out favCharSkinIndex);
                // Character list entries are offset by one from the enum. For example, enum value
                // 3 reads index 2 only if the list has at least 3 entries, and a value of 0 or
                // less leaves the prefab sprite.
                int favCharArrayIndex = ((int)favCharType) - 1;
                if (((int)favCharType > 0) && (favCharArrayIndex < charSelData.characterSelections.Count))
                {
                    favouriteCharacterImage.sprite = charSelData.characterSelections[favCharArrayIndex].activeImage;
                }

                // Favourite Ability 1
                LoadoutAbilityType favAbility1Type = StatsManager.Instance.GetAbilityByMostUsed(0);
                // The term is "HUD/" followed by the enum's name; a missing translation is handled
                // by Localize.
                string favAbilFormat1 = string.Format("HUD/{0}", favAbility1Type.ToString());
                favouriteAbility1Loc.SetTerm(favAbilFormat1);
                // The first selection whose abilityEnumValue equals the enum's integer value
                // supplies the sprite; with no match the prefab sprite stays.
                if (abilSelData != null && abilSelData.abilitySelections != null)
                {
                    for (int i = 0; i < abilSelData.abilitySelections.Count; i++)
                    {
                        if (abilSelData.abilitySelections[i] != null &&
                            abilSelData.abilitySelections[i].abilityEnumValue == (int)favAbility1Type)
                        {
                            favouriteAbility1Image.sprite = abilSelData.abilitySelections[i].abilityImage;
                            break;
                        }
                    }
                }

                // Favourite Ability 2
                LoadoutAbilityType favAbility2Type = StatsManager.Instance.GetAbilityByMostUsed(1);
                string favAbilFormat2 = string.Format("HUD/{0}", favAbility2Type.ToString());
                favouriteAbility2Loc.SetTerm(favAbilFormat2);
                if (abilSelData != null && abilSelData.abilitySelections != null)
                {
                    for (int i = 0; i < abilSelData.abilitySelections.Count; i++)
                    {
                        if (abilSelData.abilitySelections[i] != null &&
                            abilSelData.abilitySelections[i].abilityEnumValue == (int)favAbility2Type)
                        {
                            favouriteAbility2Image.sprite = abilSelData.abilitySelections[i].abilityImage;
                            break;
                        }
                    }
                }

                // Statistics
                statisticElements = new List<UIPlayerProfileStatisticsElement>();

                // Null entries are skipped silently, while non-null entries that fail
                // IsPlayerProfileDataUsable are logged and skipped.
                for (int i = 0; i < playerProfileData.data.Count; i++)
                {
                    if (playerProfileData.data[i] != null)
                    {
                        if (IsPlayerProfileDataUsable(playerProfileData.data[i]))
                        {
                            // SetParent keeps the world position by default, so the local
                            // transform is reset afterwards to sit the element inside the grid.
                            UIPlayerProfileStatisticsElement newElement = Instantiate(statisticsElementPrefab, Vector3.zero, Quaternion.identity);
                            newElement.transform.SetParent(statisticsGridLayoutGroup.transform);
                            GameObjectUtils.ResetLocalTransform(newElement.gameObject);

                            newElement.Setup(playerProfileData.data[i]);

                            statisticElements.Add(newElement);
                        }
                        else
                        {
                            Debug.LogErrorFormat("UIPlayerProfile::OnEnable - PlayerProfileData not setup correctly for index {0}.", i);
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        private void Awake()
        {
            // Registered in Awake rather than OnEnable, so a download that finishes while the
            // profile is disabled is still handled; the handler is removed only in OnDestroy.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.AllStatRanksDownloaded), OnAllStatRanksDownloaded);
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        private void OnDestroy()
        {
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.AllStatRanksDownloaded), OnAllStatRanksDownloaded);
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        private void OnEnable()
        {
            // Update data
            if (statisticElements != null)
            {
                for (int i = 0; i < statisticElements.Count; i++)
                {
                    if (statisticElements[i] != null)
                    {
                        // Each element is matched back to its data entry by StatisticType, and
                        // Find returns the first match. If nothing matches, the element keeps its
                        // old values.
                        PlayerProfileDataElement correspondingElement = playerProfileData.data.Find(x => x.StatisticType == statisticElements[i].AssociatedStatistic);
                        if (correspondingElement != null)
                        {
                            statisticElements[i].Setup(correspondingElement);
                        }
                    }
                }
            }

            // Network sync
            StatsManager.Instance.UploadAllDirtyStats();
            
            // Download ranks. Will send an event when it's done
            StatsManager.Instance.DownloadAllPlayerStatRanks();

            // Enable loading UI
            rankLoadingLoc.gameObject.SetActive(true);
            // The term is reset on every enable because a failed download earlier leaves the
            // failure term on this label.
            rankLoadingLoc.SetTerm(rankLoadingTerm);
            rankLoadingAnimator.gameObject.SetActive(true);

            SetFavouriteCharacterText();
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        private void SetFavouriteCharacterText()
        {
            // Setup in OnEnable in case the player changes character in the menu
            int favCharSkinIndex;
            // The skin index from the out parameter is used to build the skin term below.
            CharacterType favCharType = StatsManager.Instance.GetMostUsedCharacter(out favCharSkinIndex);

            string favCharFormat = string.Format("Characters/{0}", favCharType.ToString());
            // For a character enum named C with skin 2, the terms are "Characters/C" and
            // "Characters/CSkin2", and the text shows the skin line above the character line.
            string favCharSkinFormat = string.Format("{0}Skin{1}", favCharFormat, favCharSkinIndex);

            string favCharString;
            string favCharSkinString;
            // Both terms must translate; otherwise the text keeps its previous value.
            if (LocalizationManager.TryGetTermTranslation(favCharFormat, out favCharString) &&
                LocalizationManager.TryGetTermTranslation(favCharSkinFormat, out favCharSkinString))
            {
                favouriteCharacterText.text = string.Format("{0}\n{1}", favCharSkinString, favCharString);
            }
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        public void OnPlayerProfileButtonPressed(PlayerProfilePage page)
        {
            // Each page is active only when it matches the requested page, and unassigned pages
            // are skipped.
            if (pageOverview != null)
            {
                pageOverview.gameObject.SetActive(page == PlayerProfilePage.Overview);
            }

            if (pageStats != null)
            {
                pageStats.gameObject.SetActive(page == PlayerProfilePage.Stats);
            }

            if (pageAchievements != null)
            {
                pageAchievements.gameObject.SetActive(page == PlayerProfilePage.Achievements);
            }

            if (pageCards != null)
            {
                pageCards.gameObject.SetActive(page == PlayerProfilePage.Cards);
            }
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        private bool IsPlayerProfileDataUsable(PlayerProfileDataElement dataElement)
        {
            // If all the things we need to populate the data list are populated, return true.
            if ((dataElement.StatisticType != Statistics.None) && (dataElement.displayType != StatisticDisplayType.None) &&
                 !string.IsNullOrEmpty(dataElement.localisationToken))
            {
                return true;
            }

            return false;
        }

        // ---------------------------------------------------------------------------
        // 
        // ---------------------------------------------------------------------------
        private void OnAllStatRanksDownloaded()
        {
            // The spinner is hidden on both success and failure, but only success hides the label.
            rankLoadingAnimator.gameObject.SetActive(false);

            if (!StatsManager.Instance.SuccessfullyDownloadedRanks)
            {
                rankLoadingLoc.SetTerm(rankLoadingFailedTerm);

                return;
            }
            else
            {
                rankLoadingLoc.gameObject.SetActive(false);
            }

            // Only reached after a successful download; without rank data every element keeps its
            // current rank UI.
            if (rankData == null || rankData.leaderboardRanks == null)
            {
                Debug.LogError("UIPlayerProfile::OnAllStatsRanksDownloaded - Cannot update ranks; no LeaderboardRankData found!");

                return;
            }

            for (int i = 0; i < statisticElements.Count; i++)
            {
                int currentStatValue;
                // Elements whose stat is missing or not positive are skipped and keep the rank UI
                // that Setup cleared.
                if (!AchievementsManager.Instance.GetStatisticValue(statisticElements[i].AssociatedStatistic, out currentStatValue) || currentStatValue <= 0)
                {
                    continue;
                }

                // A negative rank finds no bracket and falls through to ClearRankUI.
                int associatedRank = StatsManager.Instance.GetRankingForStatistic(statisticElements[i].AssociatedStatistic);
                bool rankSet = false;

                if (associatedRank >= 0)
                {
                    for (int j = 0; j < rankData.leaderboardRanks.Length; j++)
                    {
                        // Example: with rankRange values 10, 100 and 1000, rank 57 takes the
                        // second bracket's colour, and rank 5000 matches none and is cleared.
                        if (associatedRank <= rankData.leaderboardRanks[j].rankRange)
                        {
                            statisticElements[i].SetupRankUI(associatedRank, rankData.leaderboardRanks[j].rankColour);
                            rankSet = true;
                            break;
                        }
                    }
                }

                if (!rankSet)
                {
                    statisticElements[i].ClearRankUI();
                }
            }
        }
    }
}

/*
 * Tracks player statistics, marks changed ones dirty, sends them to Steam leaderboards and reads
 * back the player's global rank for each statistic into a local cache. Uploads and downloads share
 * one leaderboardState, so only one request is out at a time. Each callback resets that state and
 * starts the next request. Uploads drain first, then downloads resume. When the download queue is
 * empty, AllStatRanksDownloaded fires and any queued uploads start. The same class also counts
 * skin and ability selections through AchievementsManager and derives the most-used character, the
 * ability order and per-game averages from those counters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BrareBex.Achievements;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.EventSystem;
using ProjectX.UI;
using SELDELOR.Utils;
using EasySteamLeaderboard;
using Opsive.ThirdPersonController;
using UnityEngine;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.Stats
{
	public class StatsManager : Singleton<StatsManager>
	{
		/// <summary>
		/// Turns on the verbose logging in the leaderboard callbacks and in GetTotalCharacterUses.
		/// </summary>
		public bool debug = false;

		/// <summary>
		/// One entry per character; Awake parses each entry's skinStatsNames into SkinStats, and a
		/// skin index picks its counter from SkinStats by position.
		/// </summary>
		[SerializeField] List<CharacterSkinStats> characterSkinStatData = new List<CharacterSkinStats>();
		/// <summary>
		/// Built in Awake; maps each loadout ability to its selection counter, with Shield counted
		/// under ability_selected_counter, and bounds which abilities GetAbilityByMostUsed ranks.
		/// </summary>
		private Dictionary<LoadoutAbilityType, Statistics> abilityData = null;
		/// <summary>
		/// Its data list decides which statistics are tracked, made dirty and sent; each entry's
		/// statisticString must equal the leaderboard ID for a downloaded rank to be matched back
		/// to it.
		/// </summary>
		[SerializeField] private PlayerProfileData playerProfileData = null;

		/// <summary>
		/// Cached global rank per statistic, written by both callbacks and read by
		/// GetRankingForStatistic.
		/// </summary>
		private Dictionary<Statistics, int> statisticRankData = new Dictionary<Statistics, int>();
		/// <summary>
		/// Pending uploads and downloads, each sent from the front and removed as its request is
		/// issued.
		/// </summary>
		private List<LeadeboardUploadData> LBUploadQueue = new List<LeadeboardUploadData>();
		private List<string> LBDownloadQueue = new List<string>();
		/// <summary>
		/// Set to a non-None value while a request is out; both Next methods refuse to start while
		/// it is set.
		/// </summary>
		private LeaderboardState leaderboardState = LeaderboardState.None;

		/// <summary>
		/// The upload callback result does not say which statistic it belongs to, so the stat is
		/// recorded here before the request and read back in UploadScoreToLeaderboardCallback.
		/// </summary>
		private Statistics lastUploadedStat = Statistics.None;

		private class LeadeboardUploadData
		{
			public Statistics statisticType;
			public int value;

			public LeadeboardUploadData(Statistics type, int newValue)
			{
				statisticType = type;
				value = newValue;
			}
		}

		/// <summary>
		/// Reset at the start of DownloadAllPlayerStatRanks and set as soon as any single
		/// leaderboard download succeeds, even if others fail.
		/// </summary>
		private bool successfullyDownloadedRanks = false;
		public bool SuccessfullyDownloadedRanks { get { return successfullyDownloadedRanks; } }

		private enum LeaderboardState
		{
			None,
			DownloadingValues,
			UploadingValues,

			Total
		}

		private void Awake()
		{
			// Persist throughout the scenes.
			DontDestroyOnLoad(this);

			// Paired with the unregistrations in OnDestroy, so the handlers stop receiving events
			// once this object is gone.
			EventHandler.RegisterEvent<Statistics, int>(Events.GetEventIDString(EventID.StatisticUpdated), OnStatisticUpdated);
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.RefreshAllStatLeaderboards), OnRefreshAllStatLeaderboards);

			// Setup some local data structures
			abilityData = new Dictionary<LoadoutAbilityType, Statistics>
			{
				{ LoadoutAbilityType.Disguise, Statistics.ability_selected_disguise },
				{ LoadoutAbilityType.Flash, Statistics.ability_selected_flash },
				{ LoadoutAbilityType.Humiliate, Statistics.ability_selected_humiliate },
				{ LoadoutAbilityType.Reveal, Statistics.ability_selected_reveal },
				{ LoadoutAbilityType.Shield, Statistics.ability_selected_counter }
			};

			// Turns each skin's statistic name into a Statistics value.
			int iNumSkins = 0;
			for (int i = 0; i < characterSkinStatData.Count; ++i)
			{
				iNumSkins = characterSkinStatData[i].skinStatsNames.Count;
				Statistics setStat;
				for (int j = 0; j < iNumSkins; ++j)
				{
					try
					{
						setStat = (Statistics)Enum.Parse(typeof(Statistics), characterSkinStatData[i].skinStatsNames[j]);
					}
					catch
					{
						// A name that does not parse still adds Statistics.None, so SkinStats
						// stays aligned position-for-position with skinStatsNames and skin indices
						// keep pointing at the right counters.
						setStat = Statistics.None;
						Debug.LogErrorFormat(
							"failed to convert stat {0} to a valid Statistics enum value!",
							characterSkinStatData[i].skinStatsNames[j]);
					}
					characterSkinStatData[i].SkinStats.Add(setStat);
				}
			}
		}

		protected override void OnDestroy()
		{
			LBDownloadQueue.Clear();
			LBUploadQueue.Clear();

			EventHandler.UnregisterEvent<Statistics, int>(Events.GetEventIDString(EventID.StatisticUpdated), OnStatisticUpdated);
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.RefreshAllStatLeaderboards), OnRefreshAllStatLeaderboards);

			base.OnDestroy();
		}

		/// <summary>
		/// Queues every tracked leaderboard name. If an upload is in flight,
		/// DownloadNextLeaderboard returns false and the queue waits until the upload chain
		/// finishes and calls it.
		/// </summary>
		public void DownloadAllPlayerStatRanks()
		{
			LBDownloadQueue.Clear();
			successfullyDownloadedRanks = false;

			// grab all stats from the data container object.
			for (int i = 0; i < playerProfileData.data.Count; ++i)
			{
				if (playerProfileData.data[i].StatisticType != Statistics.None)
				{
					LBDownloadQueue.Add(playerProfileData.data[i].statisticString);
				}
			}

			DownloadNextLeaderboard();
		}

		/// <summary>
		/// Queues only stats that are both marked dirty and readable from AchievementsManager.
		/// Clearing first drops any uploads not yet sent; an upload already in flight still
		/// completes and clears its own dirty flag.
		/// </summary>
		public void UploadAllDirtyStats()
		{
			AchievementsManager achievementManager = AchievementsManager.Instance;
			if (achievementManager == null)
			{
				Debug.LogErrorFormat("StatsManager::UploadAllDirtyStats - AchievementsManager is null!");
				return;
			}

			LBUploadQueue.Clear();

			Statistics currentStat;
			int iStatValue;
			// grab all stats from the data container object.
			for (int i = 0; i < playerProfileData.data.Count; ++i)
			{
				currentStat = playerProfileData.data[i].StatisticType;
				if (currentStat != Statistics.None)
				{
					// get the amount saved in our profile data(unlike Achievements it's not live updated - only written when added to)
					if (UserPrefs.IsStatDirty(currentStat) && achievementManager.GetStatisticValue(currentStat, out iStatValue))
					{
						LBUploadQueue.Add(new LeadeboardUploadData(currentStat, iStatValue));
					}
				}
			}

			UploadNextLeaderboard();
		}

		/// <summary>
		/// Returns false when busy or when the queue is empty. Callers treat false as meaning
		/// nothing new was started.
		/// </summary>
		private bool DownloadNextLeaderboard()
		{
			if (leaderboardState != LeaderboardState.None || LBDownloadQueue.Count == 0)
			{
				return false;
			}
			leaderboardState = LeaderboardState.DownloadingValues;

			RFG_ESL_Singleton<EasySteamLeaderboards>.Instance.GetLeaderboard(LBDownloadQueue[0], GetLeaderboardCallback, 1, 1);

			LBDownloadQueue.RemoveAt(0);

			return true;
		}

		private bool UploadNextLeaderboard()
		{
			if (leaderboardState != LeaderboardState.None || LBUploadQueue.Count == 0)
			{
				return false;
			}
			leaderboardState = LeaderboardState.UploadingValues;

			lastUploadedStat = LBUploadQueue[0].statisticType;
			// The leaderboard name here is the enum's own name, whereas downloads use the
			// profile's statisticString.
			RFG_ESL_Singleton<EasySteamLeaderboards>.Instance.UploadScoreToLeaderboard(LBUploadQueue[0].statisticType.ToString(), LBUploadQueue[0].value, UploadScoreToLeaderboardCallback);

			LBUploadQueue.RemoveAt(0);

			return true;
		}

		private void GetLeaderboardCallback(ESL_Leaderboard leaderboard)
		{
			// The state must go back to None before chaining, or DownloadNextLeaderboard and
			// UploadNextLeaderboard would both refuse to start.
			leaderboardState = LeaderboardState.None;

			if (leaderboard.resultCode == ESL_ResultCode.Success)
			{
				successfullyDownloadedRanks = true;
				if (leaderboard.SteamUserEntry != null)
				{
					if (debug)
					{
						Debug.LogFormat("GetLeaderboardCallback - leaderboard - {0}, score - {1}, rank - {2}",
							leaderboard.ID, leaderboard.SteamUserEntry.Score, leaderboard.SteamUserEntry.GlobalRank);
					}

					for (int i = 0; i < playerProfileData.data.Count; ++i)
					{
						// Only the first profile entry whose string matches the leaderboard ID
						// gets the rank.
						if (playerProfileData.data[i].statisticString == leaderboard.ID)
						{
							UpdateStatRankData(playerProfileData.data[i].StatisticType, leaderboard.SteamUserEntry.GlobalRank);
							break;
						}
					}
				}
				else if (debug)
				{
					Debug.LogFormat("GetLeaderboardCallback - leaderboard - {0}, local player not ranked", leaderboard.ID);
				}
			}
			else if (debug)
			{
				Debug.LogWarningFormat("GetLeaderboardCallback - leaderboard - {0} not found; result code '{1}'",
					leaderboard.ID, leaderboard.resultCode);
			}

			// The state was just reset, so false here means the download queue is empty. Pending
			// uploads start only after all downloads are done.
			if (DownloadNextLeaderboard() == false)
			{
				if (debug)
				{
					Debug.LogFormat("All leaderboards downloaded!");
				}
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AllStatRanksDownloaded));

				UploadNextLeaderboard();
			}
		}

		private void UploadScoreToLeaderboardCallback(ESL_UploadResult uploadResult)
		{
			// The state is reset for the same reason as in GetLeaderboardCallback.
			leaderboardState = LeaderboardState.None;

			if (uploadResult.resultCode == ESL_ResultCode.Success)
			{
				if (debug)
				{
					Debug.LogFormat("UploadScoreToLeaderboardCallback - uploaded");
				}
				// The dirty flag is cleared only when the upload succeeds and returns an entry, so
				// a failed upload leaves the stat dirty for the next UploadAllDirtyStats.
				if (uploadResult.updatedEntry != null && lastUploadedStat != Statistics.None)
				{
					UpdateStatRankData(lastUploadedStat, uploadResult.updatedEntry.GlobalRank);
					UserPrefs.SetStatDirty(lastUploadedStat, false);
				}
			}
			else if (debug)
			{
				Debug.LogFormat("UploadScoreToLeaderboardCallback - Failed to upload; code '{0}'",
					uploadResult.resultCode.ToString());
			}

			lastUploadedStat = Statistics.None;
			// When no more uploads are queued, any queued downloads resume.
			if (UploadNextLeaderboard() == false)
			{
				// look up ranking on each to make it easily accessible moving forwards.
				if (debug)
				{
					Debug.LogFormat("All leaderboards uploaded!");
				}
				DownloadNextLeaderboard();
			}
		}

		/// <summary>
		/// Inserts a rank or overwrites the existing one, so later results replace earlier ones.
		/// </summary>
		private void UpdateStatRankData(Statistics statisticType, int rank)
		{
			if (statisticRankData.ContainsKey(statisticType))
			{
				statisticRankData[statisticType] = rank;
			}
			else
			{
				statisticRankData.Add(statisticType, rank);
			}
		}

		public int GetRankingForStatistic(Statistics statisticType)
		{
			if (statisticRankData.ContainsKey(statisticType))
			{
				return statisticRankData[statisticType];
			}
			// Returned when no rank has been cached for this stat, either because no transfer
			// succeeded or because the player was unranked.
			return -1;    // invalid.
		}

		/// <summary>
		/// Statistics not listed in playerProfileData are ignored, so only tracked stats ever
		/// become dirty.
		/// </summary>
		private void OnStatisticUpdated(Statistics statisticType, int newValue)
		{
			bool isValidStat = false;
			for (int i = 0; i < playerProfileData.data.Count; ++i)
			{
				if (playerProfileData.data[i].StatisticType == statisticType)
				{
					isValidStat = true;
					break;
				}
			}
			if (!isValidStat)
			{
				return;
			}

			UserPrefs.SetStatDirty(statisticType);
		}

		/// <summary>
		/// Marks every tracked stat dirty and uploads them all. Ranks are downloaded afterwards
		/// only if the download queue already holds entries.
		/// </summary>
		private void OnRefreshAllStatLeaderboards()
		{
			for (int i = 0; i < playerProfileData.data.Count; ++i)
			{
				if (playerProfileData.data[i].StatisticType != Statistics.None)
				{
					UserPrefs.SetStatDirty(playerProfileData.data[i].StatisticType);
				}
			}

			UploadAllDirtyStats();
		}

		/// <summary>
		/// Adds one use to the last-used character's skin and to each of the two ability slots. If
		/// both slots hold the same ability, its counter rises by 2.
		/// </summary>
		public void StorePlayerChoiceStats()
		{
			CharacterType character = UserPrefs.GetLastUsedCharacter();
			int skin = UserPrefs.GetLastUsedCharacterSkin(character);
			UpdateCharacterSkinUsedStats(character, skin);

			UpdateAbilitySelectedStats((LoadoutAbilityType)UserPrefs.GetLastUsedAbility1());
			UpdateAbilitySelectedStats((LoadoutAbilityType)UserPrefs.GetLastUsedAbility2());
		}

		private void UpdateAbilitySelectedStats(LoadoutAbilityType ability)
		{
			AchievementsManager achievementManager = AchievementsManager.Instance;
			if (achievementManager == null)
			{
				Debug.LogErrorFormat("StatsManager::updateAbilitySelectStats - AchievementsManager is null!");
				return;
			}

			// Unhandled values, including None, log an error and change no counter.
			switch (ability)
			{
				case LoadoutAbilityType.Shield:
					{
						AchievementsManager.Instance.AddToStatistic(Statistics.ability_selected_counter, 1);
						break;
					}
				case LoadoutAbilityType.Humiliate:
					{
						AchievementsManager.Instance.AddToStatistic(Statistics.ability_selected_humiliate, 1);
						break;
					}
				case LoadoutAbilityType.Disguise:
					{
						AchievementsManager.Instance.AddToStatistic(Statistics.ability_selected_disguise, 1);
						break;
					}
				case LoadoutAbilityType.Flash:
					{
						AchievementsManager.Instance.AddToStatistic(Statistics.ability_selected_flash, 1);
						break;
					}
				case LoadoutAbilityType.Reveal:
					{
						AchievementsManager.Instance.AddToStatistic(Statistics.ability_selected_reveal, 1);
						break;
					}
				default:
					{
						Debug.LogErrorFormat("StatsManager::updateAbilitySelectStats - ability ({0}) is not handled.", ability);
						break;
					}
			}
		}

		/// <summary>
		/// Uses the first entry matching the character and rejects skin indices outside SkinStats,
		/// so a skin whose name failed to parse still counts, but against Statistics.None.
		/// </summary>
		private void UpdateCharacterSkinUsedStats(CharacterType character, int skin)
		{
			CharacterSkinStats characterData = null;
			for (int i = 0; i < characterSkinStatData.Count; ++i)
			{
				if (characterSkinStatData[i].type == character)
				{
					characterData = characterSkinStatData[i];
					break;
				}
			}

			if (characterData == null)
			{
				Debug.LogErrorFormat("StatsManager::UpdateCharacterSkinUsedStats - no characterSkinStatData for character type {0}.", character);
				return;
			}

			if (skin < 0 || skin >= characterData.SkinStats.Count)
			{
				Debug.LogErrorFormat("StatsManager::UpdateCharacterSkinUsedStats - skin index {0} is not valid for character type {1}.", skin, character);
				return;
			}

			AchievementsManager achievementManager = AchievementsManager.Instance;
			if (achievementManager == null)
			{
				Debug.LogErrorFormat("StatsManager::UpdateCharacterSkinUsedStats - AchievementsManager is null.");
				return;
			}

			achievementManager.AddToStatistic(characterData.SkinStats[skin], 1);
		}

		/// <summary>
		/// Sums every skin counter for the character. favSkinIdx is the position plus one of the
		/// highest counter, and ties keep the earlier skin because the comparison is strict. For
		/// counts [3,5,5], the total is 13 and favSkinIdx is 2.
		/// </summary>
		private int GetTotalCharacterUses(CharacterSkinStats skinData, out int favSkinIdx)
		{
			favSkinIdx = -1;
			AchievementsManager achievementManager = AchievementsManager.Instance;
			if (achievementManager == null)
			{
				Debug.LogErrorFormat("StatsManager::GetTotalCharacterUses - AchievementsManager is null.");
				return 0;
			}

			int iCurrSkinCount = 0;
			int iHighestSkinCount = -1;
			int iTotalSkinCount = 0;
			for (int i = 0; i < skinData.SkinStats.Count; ++i)
			{
				achievementManager.GetStatisticValue(skinData.SkinStats[i], out iCurrSkinCount);

				if (debug)
				{
					Debug.LogFormat("StatsManager::GetTotalCharacterUses - CharaterType {0}, StatName {1}, value {2}.",
						skinData.type.ToString(), skinData.SkinStats[i].ToString(), iCurrSkinCount);
				}

				iTotalSkinCount += iCurrSkinCount;
				if (iCurrSkinCount > iHighestSkinCount)
				{
					iHighestSkinCount = iCurrSkinCount;
					favSkinIdx = i + 1; // since idx 0 is the default, idx 1 is skin 1
				}
			}

			if (debug)
			{
				Debug.LogFormat("StatsManager::GetTotalCharacterUses - CharaterType {0}, totalUses {1}.", skinData.type.ToString(), iTotalSkinCount);
			}

			return iTotalSkinCount;
		}

		/// <summary>
		/// iHighestCharaTotal starts at -1, so the first character wins even with zero uses, and
		/// ties keep the earlier entry. The result is None only when characterSkinStatData is
		/// empty.
		/// </summary>
		public CharacterType GetMostUsedCharacter(out int favSkinIdx)
		{
			CharacterType chosenType = CharacterType.None;
			favSkinIdx = -1;
			int iCharaTotal = 0;
			int iHighestCharaTotal = -1;

			int tempFavSkin = -1;
			for (int i = 0; i < characterSkinStatData.Count; ++i)
			{
				iCharaTotal = GetTotalCharacterUses(characterSkinStatData[i], out tempFavSkin);
				if (iCharaTotal > iHighestCharaTotal)
				{
					iHighestCharaTotal = iCharaTotal;
					chosenType = characterSkinStatData[i].type;
					favSkinIdx = tempFavSkin;
				}
			}

			return chosenType;
		}

		private struct AbilityWithUses
		{
			public LoadoutAbilityType type;
			public int uses;

			public AbilityWithUses(LoadoutAbilityType setType, int setUses)
			{
				type = setType;
				uses = setUses;
			}

			/// <summary>
			/// Sorts by uses from high to low and breaks ties by ascending enum value. With Shield
			/// at 7 and Flash and Reveal at 4 each, Shield comes first, then whichever of Flash and
			/// Reveal has the lower enum value.
			/// </summary>
			public static int Compare(AbilityWithUses a, AbilityWithUses b)
			{
				// Highest to lowest
				if (a.uses < b.uses)
				{
					return 1;
				}
				if (a.uses > b.uses)
				{
					return -1;
				}
				// catch edge case
				if (a.type < b.type)
				{
					return -1;
				}
				if (a.type > b.type)
				{
					return 1;
				}

				return 0;
			}
		}
		/// <summary>
		/// Holds one delegate instance that every Sort call in GetAbilityByMostUsed reuses.
		/// </summary>
		private static Comparison<AbilityWithUses> acw = AbilityWithUses.Compare;

		/// <summary>
		/// Index 0 is the most selected ability. A negative index, or one not below the five mapped
		/// abilities, returns None. Unlike the other readers, this method does not null-check
		/// AchievementsManager.
		/// </summary>
		public LoadoutAbilityType GetAbilityByMostUsed(int index = 0)
		{
			if (index >= 0)
			{
				List<AbilityWithUses> abilities = new List<AbilityWithUses>();
				int iAbilityUses = 0;

				foreach (LoadoutAbilityType type in System.Enum.GetValues(typeof(LoadoutAbilityType)))
				{
					if (abilityData.ContainsKey(type))
					{
						AchievementsManager.Instance.GetStatisticValue(abilityData[type], out iAbilityUses);
						abilities.Add(new AbilityWithUses(type, iAbilityUses));
					}
				}

				if (abilities.Count > index)
				{
					abilities.Sort(acw);

					return abilities[index].type;
				}
			}

			return LoadoutAbilityType.None;
		}

		/// <summary>
		/// Divides the statistic by game_played and returns 0 when no games are recorded; for
		/// example, 12 over 4 games gives 3.0.
		/// </summary>
		public float GetAverageStat(Statistics StatisticType)
		{
			AchievementsManager achievementManager = AchievementsManager.Instance;
			if (achievementManager == null)
			{
				Debug.LogErrorFormat("StatsManager::GetAverageStat - AchievementsManager is null.");
				return 0f;
			}

			int iPlayed;
			achievementManager.GetStatisticValue(Statistics.game_played, out iPlayed);

			if (iPlayed == 0)
			{
				return 0f;
			}

			int iStat;
			achievementManager.GetStatisticValue(StatisticType, out iStat);

			return (float)iStat / (float)iPlayed;
		}
	}
}

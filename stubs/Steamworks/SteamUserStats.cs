// Stand-in for the Steamworks API's SteamUserStats: the local user's stats and achievements kept in memory (stored to a json file under HOME on StoreStats) and leaderboards kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private sealed class StatsFile
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, uint> Achievements { get; set; } = new Dictionary<string, uint>(); // unlock time, 0 = locked
		}

		private static StatsFile current = new StatsFile();
		private static readonly HashSet<string> unlockedSinceStore = new HashSet<string>();
		private static bool statsReceived;

		/// <summary>STEAM_STATS_DIR, else ~/.steam-standin; one file per app and user.</summary>
		private static string StatsPath()
		{
			string dir = Environment.GetEnvironmentVariable("STEAM_STATS_DIR");
			if (string.IsNullOrEmpty(dir))
			{
				string home = Environment.GetEnvironmentVariable("HOME");
				if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				if (string.IsNullOrEmpty(home)) return null;
				dir = Path.Combine(home, ".steam-standin");
			}
			return Path.Combine(dir, string.Format("stats_{0}_{1}.json", SteamSession.AppId.m_AppId, SteamSession.UserId.m_SteamID));
		}

		/// <summary>Reads the signed-in user's stored stats (called by SteamAPI.Init).</summary>
		internal static void LoadFromDisk()
		{
			StatsFile loaded = null;
			try
			{
				string path = StatsPath();
				if (path != null && File.Exists(path)) loaded = JsonSerializer.Deserialize<StatsFile>(File.ReadAllText(path));
			}
			catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException) { }
			lock (SteamDispatch.Gate)
			{
				current = loaded ?? new StatsFile();
				unlockedSinceStore.Clear();
				statsReceived = false;
			}
		}

		private static void SaveToDisk()
		{
			string json;
			lock (SteamDispatch.Gate) json = JsonSerializer.Serialize(current);
			try
			{
				string path = StatsPath();
				if (path == null) return;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, json);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
		}

		private static void Know(string achievement)
		{
			if (!current.Achievements.ContainsKey(achievement)) current.Achievements[achievement] = 0;
		}

		/// <summary>Makes the stats readable; UserStatsReceived_t follows.</summary>
		public static bool RequestCurrentStats()
		{
			if (!SteamSession.ClientInitialized) return false;
			lock (SteamDispatch.Gate) statsReceived = true;
			SteamDispatch.Post(SteamDispatch.Client, new UserStatsReceived_t { m_nGameID = SteamSession.GameId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			lock (SteamDispatch.Gate)
			{
				pData = 0;
				if (!statsReceived || string.IsNullOrEmpty(pchName) || current.Floats.ContainsKey(pchName)) return false;
				current.Ints.TryGetValue(pchName, out pData);
				return true;
			}
		}

		public static bool SetStat(string pchName, int nData)
		{
			lock (SteamDispatch.Gate)
			{
				if (!statsReceived || string.IsNullOrEmpty(pchName) || current.Floats.ContainsKey(pchName)) return false;
				current.Ints[pchName] = nData;
				return true;
			}
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			return GetAchievementAndUnlockTime(pchName, out pbAchieved, out uint _);
		}

		public static bool GetAchievementAndUnlockTime(string pchName, out bool pbAchieved, out uint punUnlockTime)
		{
			lock (SteamDispatch.Gate)
			{
				pbAchieved = false;
				punUnlockTime = 0;
				if (!statsReceived || string.IsNullOrEmpty(pchName)) return false;
				Know(pchName);
				punUnlockTime = current.Achievements[pchName];
				pbAchieved = punUnlockTime != 0;
				return true;
			}
		}

		public static bool SetAchievement(string pchName)
		{
			lock (SteamDispatch.Gate)
			{
				if (!statsReceived || string.IsNullOrEmpty(pchName)) return false;
				Know(pchName);
				if (current.Achievements[pchName] == 0)
				{
					current.Achievements[pchName] = Math.Max(1u, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
					unlockedSinceStore.Add(pchName);
				}
				return true;
			}
		}


		/// <summary>No achievement schema ships with the game: the name is the API name, other attributes are empty.</summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			if (string.IsNullOrEmpty(pchName)) return string.Empty;
			switch (pchKey)
			{
				case "name": return pchName;
				case "hidden": return "0";
				default: return string.Empty;
			}
		}




		/// <summary>Stores the stats (to the json file); UserStatsStored_t, and UserAchievementStored_t per new unlock, follow.</summary>
		public static bool StoreStats()
		{
			string[] unlocked;
			lock (SteamDispatch.Gate)
			{
				if (!statsReceived) return false;
				unlocked = unlockedSinceStore.ToArray();
				unlockedSinceStore.Clear();
			}
			SaveToDisk();
			SteamDispatch.Post(SteamDispatch.Client, new UserStatsStored_t { m_nGameID = SteamSession.GameId, m_eResult = EResult.k_EResultOK });
			foreach (string name in unlocked)
				SteamDispatch.Post(SteamDispatch.Client, new UserAchievementStored_t { m_nGameID = SteamSession.GameId, m_rgchAchievementName = name });
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			lock (SteamDispatch.Gate)
			{
				current.Ints.Clear();
				current.Floats.Clear();
				if (bAchievementsToo)
				{
					foreach (string name in current.Achievements.Keys.ToList()) current.Achievements[name] = 0;
					unlockedSinceStore.Clear();
				}
			}
			SaveToDisk();
			return true;
		}

		// ---- leaderboards ----

		private sealed class Score { public int Value; public int[] Details; public long Order; }

		private sealed class Board
		{
			public ulong Handle;
			public string Name;
			public ELeaderboardSortMethod Sort;
			public ELeaderboardDisplayType Display;
			public readonly Dictionary<ulong, Score> Scores = new Dictionary<ulong, Score>();

			public List<KeyValuePair<ulong, Score>> Ranked()
			{
				IEnumerable<KeyValuePair<ulong, Score>> all = Scores;
				all = Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
					? all.OrderBy(s => s.Value.Value).ThenBy(s => s.Value.Order)
					: all.OrderByDescending(s => s.Value.Value).ThenBy(s => s.Value.Order);
				return all.ToList();
			}

			public int RankOf(ulong user)
			{
				List<KeyValuePair<ulong, Score>> ranked = Ranked();
				return ranked.FindIndex(s => s.Key == user) + 1;
			}

			public bool Better(int candidate, int existing)
			{
				return Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? candidate < existing : candidate > existing;
			}
		}

		private sealed class Download { public LeaderboardEntry_t Entry; public int[] Details; }

		private static readonly Dictionary<string, Board> boardsByName = new Dictionary<string, Board>();
		private static readonly Dictionary<ulong, Board> boards = new Dictionary<ulong, Board>();
		private static readonly Dictionary<ulong, List<Download>> downloads = new Dictionary<ulong, List<Download>>();
		private static ulong nextBoard = 1, nextDownload = 1;
		private static long uploadOrder;

		private static Board GetBoard(SteamLeaderboard_t h) => boards.TryGetValue(h.m_SteamLeaderboard, out Board b) ? b : null;

		private static SteamAPICall_t FindResult(Board board)
		{
			return SteamDispatch.PostCall(new LeaderboardFindResult_t
			{
				m_hSteamLeaderboard = new SteamLeaderboard_t(board?.Handle ?? 0),
				m_bLeaderboardFound = (byte)(board != null ? 1 : 0),
			}, false);
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			Board board = null;
			lock (SteamDispatch.Gate) if (pchLeaderboardName != null) boardsByName.TryGetValue(pchLeaderboardName, out board);
			return FindResult(board);
		}

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			Board board = null;
			lock (SteamDispatch.Gate)
			{
				if (!string.IsNullOrEmpty(pchLeaderboardName) && pchLeaderboardName.Length <= 128 && !boardsByName.TryGetValue(pchLeaderboardName, out board))
				{
					board = new Board { Handle = nextBoard++, Name = pchLeaderboardName, Sort = eLeaderboardSortMethod, Display = eLeaderboardDisplayType };
					boardsByName[board.Name] = board;
					boards[board.Handle] = board;
				}
			}
			return FindResult(board);
		}




		public static ELeaderboardDisplayType GetLeaderboardDisplayType(SteamLeaderboard_t hSteamLeaderboard)
		{
			lock (SteamDispatch.Gate) return GetBoard(hSteamLeaderboard)?.Display ?? ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNone;
		}

		/// <summary>Uploads the local user's score (KeepBest keeps the better one); LeaderboardScoreUploaded_t follows.</summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			var result = new LeaderboardScoreUploaded_t();
			lock (SteamDispatch.Gate)
			{
				Board board = GetBoard(hSteamLeaderboard);
				if (board != null && cScoreDetailsCount >= 0 && cScoreDetailsCount <= Constants.k_cLeaderboardDetailsMax)
				{
					ulong me = SteamSession.UserId.m_SteamID;
					result.m_bSuccess = 1;
					board.Scores.TryGetValue(me, out Score existing);
					bool replace = existing == null || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate || board.Better(nScore, existing.Value);
					if (replace)
					{
						int[] details = new int[Math.Min(cScoreDetailsCount, pScoreDetails?.Length ?? 0)];
						if (details.Length > 0) Array.Copy(pScoreDetails, details, details.Length);
						board.Scores[me] = new Score { Value = nScore, Details = details, Order = ++uploadOrder };
					}
				}
			}
			return SteamDispatch.PostCall(result, false);
		}

		/// <summary>Global: ranks nRangeStart..nRangeEnd; GlobalAroundUser: offsets around the user's rank; Friends: the user (no friends).</summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			lock (SteamDispatch.Gate)
			{
				Board board = GetBoard(hSteamLeaderboard);
				if (board == null) return DownloadResult(hSteamLeaderboard, null);
				List<KeyValuePair<ulong, Score>> ranked = board.Ranked();
				int from = 0, to = -1;
				ulong me = SteamSession.UserId.m_SteamID;
				switch (eLeaderboardDataRequest)
				{
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
						from = Math.Max(1, nRangeStart);
						to = Math.Min(ranked.Count, nRangeEnd);
						break;
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
						int rank = board.RankOf(me);
						if (rank > 0) { from = Math.Max(1, rank + nRangeStart); to = Math.Min(ranked.Count, rank + nRangeEnd); }
						break;
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
						int own = board.RankOf(me);
						if (own > 0) { from = own; to = own; }
						break;
				}
				var list = new List<Download>();
				for (int r = from; r >= 1 && r <= to; r++) list.Add(ToDownload(ranked[r - 1], r));
				return DownloadResult(hSteamLeaderboard, list);
			}
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			lock (SteamDispatch.Gate)
			{
				Board board = GetBoard(hSteamLeaderboard);
				if (board == null || prgUsers == null) return DownloadResult(hSteamLeaderboard, null);
				List<KeyValuePair<ulong, Score>> ranked = board.Ranked();
				var list = new List<Download>();
				for (int r = 0; r < ranked.Count; r++)
					for (int u = 0; u < Math.Min(cUsers, prgUsers.Length); u++)
						if (prgUsers[u].m_SteamID == ranked[r].Key) { list.Add(ToDownload(ranked[r], r + 1)); break; }
				return DownloadResult(hSteamLeaderboard, list);
			}
		}

		private static Download ToDownload(KeyValuePair<ulong, Score> s, int rank)
		{
			return new Download
			{
				Entry = new LeaderboardEntry_t { m_steamIDUser = new CSteamID(s.Key), m_nGlobalRank = rank, m_nScore = s.Value.Value },
				Details = s.Value.Details,
			};
		}

		private static SteamAPICall_t DownloadResult(SteamLeaderboard_t board, List<Download> list)
		{
			ulong handle = 0;
			if (list != null)
			{
				handle = nextDownload++;
				downloads[handle] = list;
				downloads.Remove(handle - 64); // the handles of old downloads lapse, as Steam frees them
			}
			return SteamDispatch.PostCall(new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = board,
				m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle),
				m_cEntryCount = list?.Count ?? 0,
			}, false);
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			lock (SteamDispatch.Gate)
			{
				if (!downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out List<Download> list) || index < 0 || index >= list.Count) return false;
				Download d = list[index];
				pLeaderboardEntry = d.Entry;
				if (pDetails != null) Array.Copy(d.Details, pDetails, Math.Min(d.Details.Length, Math.Min(cDetailsMax, pDetails.Length)));
				return true;
			}
		}
	}
}

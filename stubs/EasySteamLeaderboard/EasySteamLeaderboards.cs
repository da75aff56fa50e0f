// Stand-in for the Easy Steam Leaderboard library's EasySteamLeaderboards: fetches and uploads leaderboard scores through Steamworks' SteamUserStats leaderboards.
using System;
using System.Collections.Generic;
using Steamworks;

namespace EasySteamLeaderboard
{
	public class EasySteamLeaderboards : RFG_ESL_Singleton<EasySteamLeaderboards>
	{
		/// <summary>Keeps the call results of requests in flight alive until they finish.</summary>
		private readonly List<object> pending = new List<object>();

		/// <summary>Answers given without asking Steam, handed out on the next frame as Steam's would be.</summary>
		private readonly List<Action> deferred = new List<Action>();

		private void Update()
		{
			if (deferred.Count == 0) return;
			Action[] due = deferred.ToArray();
			deferred.Clear();
			foreach (Action answer in due) answer();
		}

		/// <summary>
		/// Loads a leaderboard: the global entries of ranks rangeStart..rangeEnd, the friends' entries
		/// and the local user's own entry (null if unranked). The callback runs on SteamAPI.RunCallbacks.
		/// </summary>
		public void GetLeaderboard(string leaderboardID, Action<ESL_Leaderboard> onLeaderboardFetched, int rangeStart = 1, int rangeEnd = 10)
		{
			var leaderboard = new ESL_Leaderboard
			{
				ID = leaderboardID,
				GlobalEntries = new List<ESL_LeaderboardEntry>(),
				FriendsEntries = new List<ESL_LeaderboardEntry>(),
				resultCode = ESL_ResultCode.Failed,
			};
			if (!SteamSession.ClientInitialized)
			{
				leaderboard.resultCode = ESL_ResultCode.SteamworksNotInitialized;
				deferred.Add(() => onLeaderboardFetched?.Invoke(leaderboard));
				return;
			}

			Action<ESL_ResultCode> finish = code =>
			{
				leaderboard.resultCode = code;
				onLeaderboardFetched?.Invoke(leaderboard);
			};

			Call<LeaderboardFindResult_t>(SteamUserStats.FindLeaderboard(leaderboardID), (found, ioFailure) =>
			{
				if (ioFailure || found.m_bLeaderboardFound == 0) { finish(ESL_ResultCode.DoesNotExist); return; }
				SteamLeaderboard_t board = found.m_hSteamLeaderboard;
				Download(board, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, rangeStart, rangeEnd, global =>
				{
					if (global == null) { finish(ESL_ResultCode.Failed); return; }
					leaderboard.GlobalEntries.AddRange(global);
					Download(board, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 0, friends =>
					{
						if (friends == null) { finish(ESL_ResultCode.Failed); return; }
						leaderboard.FriendsEntries.AddRange(friends);
						Download(board, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0, own =>
						{
							if (own == null) { finish(ESL_ResultCode.Failed); return; }
							leaderboard.SteamUserEntry = own.Count > 0 ? own[0] : null;
							finish(ESL_ResultCode.Success);
						});
					});
				});
			});
		}

		/// <summary>
		/// Uploads the local user's score, keeping the best one (the leaderboard is made, descending and
		/// numeric, if it does not exist yet); the result carries the user's entry as it now stands.
		/// </summary>
		public void UploadScoreToLeaderboard(string leaderboardID, int score, Action<ESL_UploadResult> onScoreUploaded)
		{
			var result = new ESL_UploadResult { resultCode = ESL_ResultCode.Failed };
			if (!SteamSession.ClientInitialized)
			{
				result.resultCode = ESL_ResultCode.SteamworksNotInitialized;
				deferred.Add(() => onScoreUploaded?.Invoke(result));
				return;
			}

			Action<ESL_ResultCode> finish = code =>
			{
				result.resultCode = code;
				onScoreUploaded?.Invoke(result);
			};

			SteamAPICall_t find = SteamUserStats.FindOrCreateLeaderboard(leaderboardID,
				ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
			Call<LeaderboardFindResult_t>(find, (found, ioFailure) =>
			{
				if (ioFailure || found.m_bLeaderboardFound == 0) { finish(ESL_ResultCode.DoesNotExist); return; }
				SteamLeaderboard_t board = found.m_hSteamLeaderboard;
				SteamAPICall_t upload = SteamUserStats.UploadLeaderboardScore(board, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
				Call<LeaderboardScoreUploaded_t>(upload, (uploaded, uploadFailure) =>
				{
					if (uploadFailure || uploaded.m_bSuccess == 0) { finish(ESL_ResultCode.Failed); return; }
					SteamAPICall_t mine = SteamUserStats.DownloadLeaderboardEntriesForUsers(board, new[] { SteamUser.GetSteamID() }, 1);
					Call<LeaderboardScoresDownloaded_t>(mine, (downloaded, downloadFailure) =>
					{
						List<ESL_LeaderboardEntry> entries = downloadFailure ? null : ReadEntries(downloaded);
						result.updatedEntry = entries != null && entries.Count > 0 ? entries[0] : null;
						finish(ESL_ResultCode.Success);
					});
				});
			});
		}

		private void Download(SteamLeaderboard_t board, ELeaderboardDataRequest request, int start, int end, Action<List<ESL_LeaderboardEntry>> done)
		{
			Call<LeaderboardScoresDownloaded_t>(SteamUserStats.DownloadLeaderboardEntries(board, request, start, end),
				(downloaded, ioFailure) => done(ioFailure ? null : ReadEntries(downloaded)));
		}

		private static List<ESL_LeaderboardEntry> ReadEntries(LeaderboardScoresDownloaded_t downloaded)
		{
			var entries = new List<ESL_LeaderboardEntry>();
			ELeaderboardDisplayType display = SteamUserStats.GetLeaderboardDisplayType(downloaded.m_hSteamLeaderboard);
			for (int i = 0; i < downloaded.m_cEntryCount; i++)
			{
				if (!SteamUserStats.GetDownloadedLeaderboardEntry(downloaded.m_hSteamLeaderboardEntries, i, out LeaderboardEntry_t entry, null, 0)) continue;
				entries.Add(new ESL_LeaderboardEntry(SteamFriends.GetFriendPersonaName(entry.m_steamIDUser), FormatScore(entry.m_nScore, display), entry.m_nGlobalRank));
			}
			return entries;
		}

		private static string FormatScore(int score, ELeaderboardDisplayType display)
		{
			switch (display)
			{
				case ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeSeconds:
					return TimeSpan.FromSeconds(score).ToString(@"hh\:mm\:ss");
				case ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds:
					return TimeSpan.FromMilliseconds(score).ToString(@"mm\:ss\.fff");
				default:
					return score.ToString();
			}
		}

		private void Call<T>(SteamAPICall_t call, CallResult<T>.APIDispatchDelegate handler) where T : struct
		{
			CallResult<T> callResult = null;
			callResult = CallResult<T>.Create((param, ioFailure) =>
			{
				pending.Remove(callResult);
				handler(param, ioFailure);
			});
			pending.Add(callResult);
			callResult.Set(call);
		}
	}
}

/*
 * Sends Unity Analytics custom events and heatmap events for device info, match start,
 * end-of-match results, and in-match positions and ability use. A single shared info dictionary is
 * filled, sent through SendCustomEvent or HeatmapEvent.SendYRot, then cleared by each sender. The
 * instance survives scene loads. When sending is on, Awake flushes events, sends device info once
 * Steam is up and listens for the game-over event. Remote settings can switch on position, ability
 * and vignette reporting, which start off. Kill, scoreboard and combined tally events at game end
 * come only from the host, while every instance sends its local tally.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELDELOR.Utils;
using ProjectX.CoreGameLoop;
using ProjectX.Player;
using ProjectX.Abilities;
using ProjectX.Levels;
using ProjectX.Characters;
using ProjectX.Matchmaking;
using ServerConfigList;
using BrareBex.Utils;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.UI;
using ProjectX.Networking;

namespace ProjectX.XAnalytics
{
	public class AnalyticsManager : Singleton<AnalyticsManager>, DebugManager.IDebugBasic
	{
		/// <summary>
		/// Cap on keys per dictionary event. The looped senders stop at this value minus one
		/// entries, so that together with game_id an event holds at most 10 keys.
		/// </summary>
		private const int MAX_ANALYTICS_DICTIONARY_SIZE = 10;

		

		[SerializeField]
		private bool debug;
		[SerializeField]
		private bool debugHeatmaps;

		private string positionUpdate = "player_pos";
		private string abilityTriggered = "ability_triggered";
		private string deviceInfo = "detailed_device_info";
		private string gameStartInfo = "game_start";
		private string gameKillTotal = "kill_totals";
		private string gameHumanWinScore = "win_score";
		private string gameBotWinScore = "bot_win_score";
		private string gamePlayersScore = "players_score";
		private string gameWeaponTotal = "weapon_totals";
		private string gameScoreBoard = "score_board";
		private string gameRecordedEventCount = "combined_action_tally";
		private string localRecordedEventCount = "local_action_tally";

		/// <summary>
		/// Shared scratch payload; each sender adds keys, sends, then clears it. Dictionary.Add
		/// throws on a duplicate key, so the dictionary must be empty when a sender starts.
		/// </summary>
		private Dictionary<string, object> info = new Dictionary<string, object>();

		private string infoType = "type";
		private string infoLevel = "level";

		private string infoUserType = "user_type";
		private string infoFPS = "fps";
		private string gameID = "game_id";
		private string playerExposed = "exposed";
		private string killFromVignette = "vignette_kill";

		[SerializeField]
		private bool sendAnalyticsInRelease = true;
		[SerializeField]
		private bool sendAnalytics = true;

		private int activeGameID;

		/// <summary>
		/// Seconds of game time, as given by GetGameTime, that must pass before position and
		/// ability events are sent.
		/// </summary>
		private float timeBeforeInGame = 0.5f; //before the actual game begins

		/// <summary>
		/// Seconds between checks in DelayedSendStartUpInfo while waiting for Steam, including the
		/// first wait.
		/// </summary>
		private float updateSendStartInfo = 2.0f;
		/// <summary>
		/// Static and off by default; HandleRemoteUpdate may turn these flags on.
		/// </summary>
		private static bool sendPlayerPos = false;
		
		private static bool sendAbilities = false;
		private static bool sendVignettes = false;
		public bool SendAnalytics {
			get
			{
				return sendAnalytics;
				
			}
			set
			{
				sendAnalytics = value;
			}
		}
		
		public bool DebugEnabled
		{
			get { return debug; }
			set { debug = value; }
		}
		public static bool SendPlayerPos {
			get { return sendPlayerPos;}
			set { sendPlayerPos = value; }
		}
		public static bool SendAbilities {
			get { return sendAbilities;}
			set { sendAbilities = value; }
		}
		
		public static bool SendVignettes {
			get { return sendVignettes;}
			set { sendVignettes = value; }
		}


		private LevelType GameLevel
		{
			get
			{
				return LevelManager.Instance.GetNextLevel();
			}
		}

		void Awake () {
            
			DontDestroyOnLoad(this);
			// The serialized release setting replaces the inspector value of sendAnalytics at
			// start; the send_analytics debug toggle can change it later through the SendAnalytics
			// property.
			sendAnalytics = sendAnalyticsInRelease;
			DebugManager.Instance.RegisterToggle("send_analytics", this , "SendAnalytics");
			DebugManager.Instance.RegisterDebugger("analytics_debug", this);
			//Do the Flush at the beginning
			if(sendAnalytics)
			{
				Analytics.FlushEvents();
				// Device info includes the Steam IP country, so it waits for Steam; if Steam is
				// not ready, a coroutine polls until it is.
				if (SteamManager.Initialized)
				{
					SendCustomDeviceInfo();
				}
				else
				{
					StartCoroutine(DelayedSendStartUpInfo());
				}
				// The game-end listener is registered only when sending is on at Awake; turning
				// sending on later does not add it.
				EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.EndGameShowGameOver), OnGameEnd);
			}
			SetUpRemoteSettings();
		}
		protected	override void OnDestroy()
		{
			EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.EndGameShowGameOver), OnGameEnd);
			DebugManager.Instance.RemoveToggle("send_analytics", this ,"SendAnalytics" );
			DebugManager.Instance.RemoveDebugger("analytics_debug", this);
			base.OnDestroy();
		}

		private void SetUpRemoteSettings()
		{
			RemoteSettings.Updated += HandleRemoteUpdate;
		}
		private void HandleRemoteUpdate()
		{
			// Each flag keeps its current value as the default when the remote key is missing.
			SendPlayerPos = RemoteSettings.GetBool("SendPlayerPos", SendPlayerPos);
			SendAbilities = RemoteSettings.GetBool("SendAbilities", SendAbilities);
			SendVignettes= RemoteSettings.GetBool("SendVignettes", SendVignettes);
		}

		private void SendCustomDeviceInfo()
		{
			info.Add("deviceid", SystemInfo.deviceUniqueIdentifier);
			info.Add("model", SystemInfo.deviceModel);
			info.Add("system_memory_size", SystemInfo.systemMemorySize);
			info.Add("processor_type", SystemInfo.processorType);
			info.Add("graphics_device_name", SystemInfo.graphicsDeviceName);
			info.Add("app_ver", SELDELOR.Utils.Singleton<VersionNumber>.Instance.Version);
			if (SteamManager.Initialized)
			{
				info.Add("country", Steamworks.SteamUtils.GetIPCountry());
			}

			SendCustomEvent(deviceInfo, info);
			info.Clear();
		}

        internal void SendGameStart()
        {
			if(!sendAnalytics)
			{
				return;
			}
            // Random ID that tags this match's start, end-of-match and tally events so they can be
            // joined; Random.Range with ints excludes the maximum.
            activeGameID = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            int numHumanPlayers = PlayerManager.Instance.HumanPlayerCount;
            int numBotPlayers = PlayerManager.Instance.BotCount;
            LoadoutAbilityType firstAbilityUsed = (LoadoutAbilityType)UserPrefs.GetLastUsedAbility1();
            LoadoutAbilityType secondAbilityUsed = (LoadoutAbilityType)UserPrefs.GetLastUsedAbility2();
            CharacterType charUsed = UserPrefs.GetLastUsedCharacter();
            int charSkinUsed = UserPrefs.GetLastUsedCharacterSkin(charUsed);
            LevelType currentLevel = GameLevel;

			ServerConfigList.ServerConfig activeGameConfig = ServerConfigManager.Instance.CurrentServerConfig;
			ServerConfigList.ServerConfig.ConfigCompareTypes sameAsDefault = ServerConfigList.ServerConfig.CompareSettings(activeGameConfig, ServerConfigManager.Instance.DefaultConfig);
			ServerConfigList.ServerConfig.ConfigCompareTypes defaultRule = (ServerConfigList.ServerConfig.ConfigCompareTypes.GameplaySame | ServerConfigList.ServerConfig.ConfigCompareTypes.GameplaySame);
			ServerConfigList.ServerConfig.ConfigCompareTypes defaultRuleForFourPlus = ServerConfigList.ServerConfig.ConfigCompareTypes.GameplaySame;
			ServerConfigList.ServerConfig.ConfigCompareTypes quickPlayRule = ProjectX.Matchmaking.MatchmakingManager.Instance.GetQuickPlayRule();
			string gameType = "custom";
			// CompareSettings sets bits for the setting groups that match the default. Quick play
			// is chosen when every bit of the quick play rule is present. An exact match with
			// defaultRule gives default_rules. A gameplay-only match also gives default_rules when
			// at least 8 humans and bots play, for example 3 humans plus 5 bots. Anything else
			// stays custom.
			if((sameAsDefault & quickPlayRule) == quickPlayRule)
			{
				gameType = "quickplay";
			}
			else if(sameAsDefault == defaultRule)
			{
				gameType = "default_rules";
			}
			else if(sameAsDefault == defaultRuleForFourPlus && (numBotPlayers + numHumanPlayers) >= 8)
			{
				gameType = "default_rules";
			}

			info.Add(gameID, activeGameID);
            info.Add(infoLevel,currentLevel.ToString().ToLower());
            info.Add("character", charUsed.ToString().ToLower());
            info.Add("skin", string.Format("skin{0}", charSkinUsed));
            info.Add("ability1", firstAbilityUsed.ToString().ToLower());
            info.Add("ability2", secondAbilityUsed.ToString().ToLower());
            info.Add("human_players", numHumanPlayers);
            info.Add("num_bots", numBotPlayers);
            // Records whether this instance is the server.
            info.Add("server", NetworkServer.active);
			info.Add("game_type", gameType);
			
            SendCustomEvent(gameStartInfo, info);
            info.Clear();
        }

		void OnGameEnd()
		{
			SendEndOfGameAnalytics();
		}

        void SendEndOfGameAnalytics()
        {
            // Kill, scoreboard and combined tally events are sent only from the server; the local
            // tally is sent from every instance.
            bool amHost = NetworkServer.active;
            if (amHost)
            {
                CalculateAndSendKillInfo();
				SendScoreBoard();
                SendGameRecordEvent(GameStatsManager.Instance.GameEventCounts, gameRecordedEventCount);
            }
            
            SendGameRecordEvent(GameStatsManager.Instance.LocalEventCounts, localRecordedEventCount);
        }

		void SendGameRecordEvent(Dictionary<GameStatsManager.RecordedGameActionTypes, int> inDict, string eventName)
		{
            info.Add(gameID, activeGameID);
            // Stops at 9 pairs, so with game_id the event holds at most 10 keys; entries past the
            // ninth in the dictionary's enumeration order are dropped.
            for (int i = 0; i < inDict.Count && i < MAX_ANALYTICS_DICTIONARY_SIZE - 1; ++i)
            {
                // Keys and Values are walked separately by ElementAt. Both follow the same order
                // for an unchanged Dictionary, so index i pairs each key with its own value.
                GameStatsManager.RecordedGameActionTypes currentKey = inDict.Keys.ElementAt(i);
                int currentValue = inDict.Values.ElementAt(i);
                info.Add(currentKey.ToString(), currentValue);
            }
            SendCustomEvent(eventName, info);
            info.Clear();
		}

        void SendIndividualScoreBreakdown(ScoreBreakdown inBreakdown, string eventName)
		{
            info.Add(gameID, activeGameID);
            AddScoreBreakdownToInfo(inBreakdown, info);
            SendCustomEvent(eventName, info);
            info.Clear();
		}

        void CalculateAndSendKillInfo()
        {
            // One pass tallies kills three ways: all kills, kills by the highest scorer, and kills
            // by human players.
            uint highestScoreUint = RewardManager.Instance.GetPlayerWithHighestScore();
            List<uint> humanPlayerIDs = PlayerManager.Instance.HumanPlayerIDs;
            List<KillData> allKills = GameStatsManager.Instance.AllKills;

            ScoreBreakdown allKillsBreakdown = new ScoreBreakdown();
            ScoreBreakdown allWinningPlayerKillsBreakdown = new ScoreBreakdown();
            ScoreBreakdown allHumanPlayerKillsBreakdown = new ScoreBreakdown();

            for (int i = 0; i < allKills.Count; ++i)
            {
                KillData currentKill = allKills[i];
                if (currentKill.killerID == highestScoreUint)
                {
                    AddKillDataToScoreBreakdown(allWinningPlayerKillsBreakdown, currentKill);
                }
                AddKillDataToScoreBreakdown(allKillsBreakdown, currentKill);
                if (humanPlayerIDs.Contains(currentKill.killerID))
                {
                    AddKillDataToScoreBreakdown(allHumanPlayerKillsBreakdown, currentKill);
                }
            }

            SendIndividualScoreBreakdown(allKillsBreakdown, gameKillTotal);
            SendWeaponKills(allKillsBreakdown.weaponKillTotals);
            // The winner's breakdown goes to win_score when the top scorer is human, otherwise to
            // bot_win_score.
            if (humanPlayerIDs.Contains(highestScoreUint))
            {
                SendIndividualScoreBreakdown(allWinningPlayerKillsBreakdown, gameHumanWinScore);
            }
            else
            {
                SendIndividualScoreBreakdown(allWinningPlayerKillsBreakdown, gameBotWinScore);
            }
            SendIndividualScoreBreakdown(allHumanPlayerKillsBreakdown, gamePlayersScore);
        }

		void SendScoreBoard()
		{
			info.Add(gameID, activeGameID);
			List<int> allScores = ProjectX.CoreGameLoop.RewardManager.Instance.GetScoreValues();

			// Sorts in descending order. For example, [3, 10, 7] becomes [10, 7, 3] and is sent as
			// score_1=10, score_2=7, score_3=3; at most 9 scores are kept.
			allScores.Sort((a, b) => -1 * a.CompareTo(b));

			for (int i = 0; i < allScores.Count && i < MAX_ANALYTICS_DICTIONARY_SIZE - 1; ++i)
			{
				info.Add(string.Format("score_{0}", (i + 1) ), allScores[i]);
			}

			SendCustomEvent(gameScoreBoard, info);
			info.Clear();
		}

		void AddKillDataToScoreBreakdown(ScoreBreakdown scoreBreakdown, KillData currentKill)
		{
			// Only quarry kills add weapon, exposure, bonus and per-weapon data. Innocent and
			// hunter kills are only counted, and other kill types are ignored.
			switch (currentKill.killType)
			{
				case (KillType.KILL_QUARRY):
					{
						scoreBreakdown.quarryKills++;
						scoreBreakdown.weaponTotal += currentKill.weaponRank;
						scoreBreakdown.exposureTotal += currentKill.exposureMod;
						for(int i = 0; i < scoreBreakdown.killBonusTotals.Length; ++i)
						{
							// killBonus is read as bit flags, one per bonus slot. A value of 5
							// (binary 101) adds one to slots 0 and 2; bits above slot 3 are not
							// counted.
							if(((int)currentKill.killBonus & (1 << i)) > 0)
							{
								scoreBreakdown.killBonusTotals[i] += 1;
							}
						}
						// Ranks outside 0..4 still add to weaponTotal above but get no per-weapon
						// count.
						if (currentKill.weaponRank >= 0 && currentKill.weaponRank < scoreBreakdown.weaponKillTotals.Length)
						{
							scoreBreakdown.weaponKillTotals[currentKill.weaponRank] += 1;
						}
						break;
					}
				case (KillType.KILL_INNOCENT):
					{
						scoreBreakdown.innocentKills++;
						break;
					}
				case (KillType.KILL_HUNTER):
					{
						scoreBreakdown.hunterKills++;
						break;
					}
				default:
					{
						break;
					}
			}
		}

		void SendWeaponKills(int[] weaponKillTotals)
		{
			info.Add(gameID, activeGameID);
			for (int i = 0; i < weaponKillTotals.Length; ++i)
			{
				// Keys are one-based, so index 0 is sent as weapon_1.
				info.Add(string.Format("weapon_{0}", (i + 1)), weaponKillTotals[i]);
			}

			SendCustomEvent(gameWeaponTotal, info);
			info.Clear();
		}

		void AddScoreBreakdownToInfo(ScoreBreakdown inBreakdown, Dictionary<string, object> inInfo)
		{
			inInfo.Add("hunter_kills", inBreakdown.hunterKills);
			inInfo.Add("quarry_kills", inBreakdown.quarryKills);
			inInfo.Add("innocent_kills", inBreakdown.innocentKills);
			inInfo.Add("total_weapon_val", inBreakdown.weaponTotal);
			inInfo.Add("total_exposure_mod", inBreakdown.exposureTotal);
			for (int i = 0; i < inBreakdown.killBonusTotals.Length; ++i)
			{
				// Bonus keys stay zero-based, bonus_0 to bonus_3, unlike the weapon_ and score_
				// keys.
				inInfo.Add(string.Format("bonus_{0}", i), inBreakdown.killBonusTotals[i]);
			}
		}

		void SendCustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (debug)
			{
				// Debug output joins the payload as key=value pairs separated by semicolons.
				string printString = string.Join(";", eventData.Select(x => x.Key + "=" + x.Value).ToArray());
				Debug.Log(string.Format("{0}:{1}", customEventName, printString));
			}

			Analytics.CustomEvent(customEventName, eventData);
		}


		IEnumerator DelayedSendStartUpInfo()
		{
			// The first wait comes before the first check, so device info goes out at least 2
			// seconds after Awake.
			yield return new WaitForSeconds(updateSendStartInfo);
			while (!SteamManager.Initialized)
			{
				yield return new WaitForSeconds(updateSendStartInfo);
			}
			SendCustomDeviceInfo();
		}

		internal void SendPlayerPosition(XActor triggerActor)
		{
			if(!sendAnalytics || !SendPlayerPos)
			{
				return;
			}
			float gameTime = GetGameTime();
			// GetGameTime returns 0 until the countdown has started, so nothing is sent before 0.5
			// seconds into the match.
			if (gameTime > timeBeforeInGame )
			{
				XActor.XActorTypes triggerType = triggerActor.GetActorType();
				SendPlayerPosition(triggerActor.transform, triggerType.ToString(), GameLevel.ToString(), (triggerType == XActor.XActorTypes.Player));
			}
		}
		void SendPlayerPosition(Transform actorTransform, string playerType, string levelName, bool sendFps)
		{
			info.Add(infoLevel, levelName.ToLower());
			info.Add(infoUserType, playerType.ToLower());
			if (sendFps)
			{
				// Frames per second from the smoothed frame time, truncated: 0.016 s gives 62.5,
				// and 62 is sent. This is added only for player actors.
				int fps = (int)(1.0 / Time.smoothDeltaTime);
				info.Add(infoFPS, fps);
			}

			// The heatmap event carries world position, game time and Y rotation, with info as
			// extra properties.
			AnalyticsResult result = UnityAnalyticsHeatmap.HeatmapEvent.SendYRot(positionUpdate, actorTransform.position, GetGameTime(), actorTransform.rotation.eulerAngles.y, info);

			if (debugHeatmaps)
			{
				Debug.LogFormat("Analytics Sent  {0}|type:{1}|level:{2}|sendFps:{3} result = {4}", positionUpdate, playerType, levelName, sendFps.ToString(), result.ToString());
			}

			info.Clear();
		}

		internal void SendAbilityTriggered(XActor triggerActor, Ability triggerAbility)
		{
			if (!sendAnalytics || !SendAbilities)
			{
				
				return;
			}

			// Vignette abilities need their own remote flag in addition to SendAbilities.
			if(!SendVignettes && triggerAbility is Vignette)
			{
				return;
			}

			if (GetGameTime() > timeBeforeInGame)
			{
				XActor.XActorTypes triggerType = triggerActor.GetActorType();
				SendAbilityTriggered(triggerActor.transform, triggerType.ToString(), triggerAbility.GetType().Name, GameLevel.ToString());
			}
		}

		void SendAbilityTriggered(Transform actorTransform, string playerType, string abilityType, string levelName)
		{
            info.Add(infoType, abilityType.ToLower());
            info.Add(infoLevel, levelName.ToLower());
            info.Add(infoUserType, playerType.ToLower());
            AnalyticsResult result = UnityAnalyticsHeatmap.HeatmapEvent.SendYRot(abilityTriggered, actorTransform.position, GetGameTime(), actorTransform.rotation.eulerAngles.y, info);

			if (debugHeatmaps)
			{
				Debug.LogFormat("Analytics Sent {0}|type:{1}|level:{2}|user_type:{3} result = {4}", abilityTriggered, abilityType, levelName, playerType, result.ToString());
			}

			info.Clear();
		}

		internal void SendPlayerExposed(XActor triggerActor)
		{
			// Exposure and vignette kills reuse the ability heatmap event, gated by SendAbilities,
			// with a fixed type name in place of the ability class name.
			if (!sendAnalytics || !SendAbilities)
			{
				
				return;
			}
			if (GetGameTime() > timeBeforeInGame)
			{
				XActor.XActorTypes triggerType = triggerActor.GetActorType();
				SendAbilityTriggered(triggerActor.transform, triggerType.ToString(), playerExposed, GameLevel.ToString());
			}
		}

		internal void SendKillFromVignette(XActor triggerActor)
		{
			if (!sendAnalytics || !SendAbilities)
			{
				
				return;
			}

			if (GetGameTime() > timeBeforeInGame)
			{
				XActor.XActorTypes triggerType = triggerActor.GetActorType();
				SendAbilityTriggered(triggerActor.transform, triggerType.ToString(), killFromVignette, GameLevel.ToString());
			}
		}

		internal float GetGameTime ()
		{
			TimerInfo timerInfo;
			// Game time is Network.time minus the countdown timer's start time; a start time of 0
			// means no countdown yet, so 0 is returned.
			TimerNetworkManager.Instance.GetTimer(TimerInfo.TimerID.GameCountdown, out timerInfo);

			if (timerInfo.startTime == 0.0)
			{
				return 0.0f;
			}

			double gameTime = UnityEngine.Network.time - timerInfo.startTime;

			return (float)gameTime;
		}
	}

	/// <summary>
	/// Per-category kill tallies for one group of killers, with 4 kill-bonus slots and 5 weapon
	/// ranks. These sizes bound the bit and rank checks in AddKillDataToScoreBreakdown.
	/// </summary>
	internal class ScoreBreakdown
	{
		public int hunterKills;
		public int quarryKills;
		public int innocentKills;
		public int weaponTotal;
		public float exposureTotal;
		public int[] killBonusTotals = new int[4];
		public int[] weaponKillTotals = new int[5];

		internal ScoreBreakdown ()
		{
			// Sets each slot to 0; new int arrays already start at 0.
			for(int i = 0; i < killBonusTotals.Length; ++i)
			{
				killBonusTotals[i] = 0;
			}
			for(int i = 0; i < weaponKillTotals.Length; ++i)
			{
				weaponKillTotals[i] = 0;
			}
		}
	}
}

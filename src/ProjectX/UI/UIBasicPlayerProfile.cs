/*
 * Shows the local player's display name and level in two text fields. Start reads the stored
 * player XP statistic and rebroadcasts it as an XP award event. OnEnable refreshes the level text,
 * and because Unity runs OnEnable before Start, the first refresh happens before that event is
 * raised.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using TMPro;
using SELDELOR.Utils;

namespace ProjectX.UI
{
	/// <summary>
	/// Shows the local player's name and level.
	/// </summary>
	public class UIBasicPlayerProfile : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI playerDisplayNameComponent;
		[SerializeField]
		private TextMeshProUGUI playerLevelComponent;
		[SerializeField]
		private UIXPBar uiXPBar;

		/// <summary>
		/// Intiaite this div
		/// </summary>
		private void Start()
		{
			playerDisplayNameComponent.text = Steamworks.SteamFriends.GetPersonaName();
			// Without an achievements manager no XP event is raised, and the level text depends
			// only on the XP manager.
			if (Singleton<BrareBex.Achievements.AchievementsManager>.Instance != null)
			{
				int levelXP;
				Singleton<BrareBex.Achievements.AchievementsManager>.Instance.GetStatisticValue(BrareBex.Achievements.Statistics.player_xp, out levelXP);

				// The reward type is None and the amount is the full stored XP total rather than a
				// delta.
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.XPAward), PlayerXP.XPRewardType.None, levelXP);
			}
		}

		/// <summary>
		/// Called when this div is enabled
		/// </summary>
		private void OnEnable()
		{
			if (Singleton<PlayerXP.PlayerXPManager>.Instance != null)
			{
				// The level is re-read on every enable, so reopening the panel picks up any change
				// made while it was hidden.
				playerLevelComponent.text = SELDELOR.Utils.UIUtils.BuildDigitLevel(Singleton<PlayerXP.PlayerXPManager>.Instance.GetPlayerLevel(), 3);
			}
		}
	}
}

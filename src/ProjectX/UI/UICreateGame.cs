using UnityEngine;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ProjectX.Matchmaking;
using ServerConfigList;
using SELDELOR.UI;
using SELDELOR;
using ProjectX.UI;

namespace ProjectX.UI
{
	/// <summary>
	/// Button handlers for the create, solo and online play options.
	/// </summary>
	public class UICreateGame : MonoBehaviour
	{
		/// <summary>
		/// Create a new game to host
		/// </summary>
		/// <param name="listView">The view to get the config for the new game from</param>
		public void CreateGame(ServerConfigListView listView)
		{
			if (!ServerConfigManager.Instance.CheckIncompleteInfo(listView))
			{
				ServerConfigManager.Instance.CheckUnsavedChangesAndCreateGame(listView);
			}
		}

		/// <summary>
		/// Play the default game, offline
		/// </summary>
		public void PlaySolo()
		{
			// Fields below are written straight onto the value held in DefaultConfig; if
			// ServerConfig is a class those changes stay on the default for later games.
			ServerConfig config = ServerConfigManager.Instance.DefaultConfig;

			// Different game mode for solo play on a random map
			config.map = config.GetRandomLevel();
			config.serverName = string.Empty;
			config.password = string.Empty;
			config.serverType = (int)ServerType.Arcade;

			ServerConfigManager.Instance.CurrentServerConfig = config;
			// CurrentServerConfig must be set before the event so the server start reads the solo
			// settings.
			EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.StartServer), ServerType.Arcade);
		}

		/// <summary>
		/// Play a default game online
		/// </summary>
		public void PlayGame()
		{
			MatchmakingManager.Instance.StartLookingForPublicGames();
		}
	}
}

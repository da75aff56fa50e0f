/*
 * Lobby behaviour polled every frame. While networking is active, it applies allowPlayerMovement
 * to the local player's gameplay input. On the host, pressing P raises the start-game request, and
 * on other machines the create-game button is hidden.
 */
using UnityEngine;

using ProjectX.Networking;
using ProjectX.Levels;
using ProjectX.Player;
using SELDELOR.Utils;

namespace ProjectX.UI
{
	public class Lobby : MonoBehaviour
	{
		[SerializeField]
		private bool allowPlayerMovement;
		[SerializeField]
		private GameObject CreateGameButton;

		public Lobby() : base() {}

		public void Update ()
		{
			UpdatePlayerMovement();
			UpdateStartGame();
		}

		private void UpdatePlayerMovement()
		{
			if (UNetManager.Instance.isNetworkActive)
			{
				Singleton<PlayerManager>.Instance.EnableLocalPlayerGameplayInput(allowPlayerMovement);
			}
		}

		private void UpdateStartGame()
		{
			if (Singleton<LevelManager>.Instance.IsHost)
			{
				if (Input.GetKeyDown(KeyCode.P))
				{
					StartGame();
				}
			}
			else if (CreateGameButton != null)
			{
				CreateGameButton.SetActive(false);
			}
		}

		public void StartGame()
		{
			// Raises the request as a string-keyed event instead of starting the level here, so
			// the listeners for RequestStartGame do the actual work.
			Opsive.ThirdPersonController.EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.RequestStartGame));
		}
    	}
}

/*
 * Startup step that reloads the front-end UI scenes. When the UI scene group finishes loading, it
 * ends the loading screen and unloads its own scene. Awake also starts loading the player's season
 * data by Steam ID when Steam is ready.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELDELOR.UI.SceneManagement
{
	public class MainMenuLoad : MonoBehaviour
	{
		void Awake()
		{
			UISceneManager.UISceneGroupFinishedLoading += new UISceneManager.UISceneGroupFinishedLoadingHandler(UISceneGroupFinishedLoading);

			if (SteamManager.Initialized && ProjectX.Ratings.PlayerRatingManager.Instance != null)
			{
				ProjectX.Ratings.PlayerRatingManager.Instance.LoadPlayerSeasonDataAsync(Steamworks.SteamUser.GetSteamID().m_SteamID);
			}
		}

		void OnDestroy()
		{
			// Removes the handler from the static event so the destroyed component is no longer
			// called.
			UISceneManager.UISceneGroupFinishedLoading -= new UISceneManager.UISceneGroupFinishedLoadingHandler(UISceneGroupFinishedLoading);
		}

		void Start()
		{
			UISceneManager.Instance.StopUISceneGroup();

			// This is our 2nd step toward startup - load the UI Scenes
			UISceneManager.Instance.LoadUIScenesAssetBundles("ui_frontend.ab", "ui_frontendgroup.ab", true);
		}

		void UISceneGroupFinishedLoading(string sceneABName)
		{
			// End the loading screen
			UILoadingScreenManager<ProjectX.UI.XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);

			// Unloading its own scene destroys this object, which runs OnDestroy.
			SceneManager.UnloadSceneAsync(this.gameObject.scene);
		}
	}
}

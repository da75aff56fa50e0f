using UnityEngine.SceneManagement;
using ProjectX.Matchmaking;
using SELDELOR.UI;
using UnityEngine;
using SELDELOR.Localisation;

public class UILoadingScreenSearching : UILoadingScreenTemplate
{
    /// <summary>
    /// Rewired action id read by the cancel check.
    /// </summary>
    private const int cancelActionId = 12;

    Rewired.Player rwPlayer;
    /// <summary>
    /// Never assigned, so the player fetched is always the one with id 0.
    /// </summary>
    int rwPlayerId;

    private void Awake()
    {
        // Sets the canvas group the manager fades; this Awake replaces the base one, so it must be
        // called here.
        SetUpOnAwake();
        rwPlayer = Rewired.ReInput.players.GetPlayer(rwPlayerId);
    }

    private void Update()
    {
        // exit loading screen
        if (rwPlayer != null && rwPlayer.GetButtonDown(cancelActionId))
        {
            CancelSearching();
        }
    }

    public void CancelSearching()
    {
        // Pressing cancel with no search running does nothing and keeps the screen up.
        if (ProjectX.Matchmaking.MatchmakingManager.Instance.SearchIsRunning())
        {
            // stop all the searches (or more accurately, set a flag that prevents a search result from having the results acted upon)
            ProjectX.Matchmaking.MatchmakingManager.Instance.CancelCurrentSearches();

            // disable the loading screen
            SELDELOR.UI.UILoadingScreenManager<ProjectX.UI.XUILoadingScreenManager>.Instance.EndUILoadingScreen(true);
        }
    }
}

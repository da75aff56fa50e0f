//This script synchronizes certain UI events which occur in game across the network.
//(This script should not be used to synchronize UI between game scenes and menu scenes.)

using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using SELDELOR.UI.SceneManagement;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using ProjectX.UI;
using ProjectX.Data;
using System.Collections;
using SELDELOR.Utils;

namespace ProjectX.Networking
{
    /// <summary>
    /// Add Script to Network Game Scene -- requires a network identity
    /// </summary>
    public class UINetworkManager : NetworkBehaviour
    {
        #region Variables

        /// <summary>
        /// Static, so one switch turns the debug logging on or off for every instance; each log
        /// call below is behind this check.
        /// </summary>
        public static bool debug;

        /// <summary>
        /// Assigned in Awake, so Instance refers to whichever instance woke most recently.
        /// </summary>
        private static UINetworkManager instance;

        [Tooltip("The time it takes to fade black in/out when starting a game.")]
        [SerializeField]
        private float fadeTime = 0.3f;

        [Tooltip("Reference to Scriptable Object containing all data for Indicators in game.")]
        [SerializeField]
        private IndicatorData indicatorData;

        /// <summary>
        /// True while FadeOutOfUIScene runs, from its start until the scene change call returns;
        /// read from outside through FadingOutOfScene.
        /// </summary>
        private bool fadingOutOfScene = false;
        /// <summary>
        /// Handle to the running ClientStartFadeCR, kept so a new fade or OnDestroy can stop it;
        /// null when none is running.
        /// </summary>
        private Coroutine clientStartCR = null;
        private Coroutine fadeOutOfSceneCR = null;
        /// <summary>
        /// Changed only through SetFadingIntoGame; while true, ClientUIButtonClick skips the fade
        /// and changes scene at once.
        /// </summary>
        private bool fadingIntoGame = false;

        #endregion //Variables

        #region Properties

        public static UINetworkManager Instance { get { return instance; } }

        public IndicatorData IndicatorData { get { return indicatorData; } }

        public bool FadingOutOfScene
        {
            get { return fadingOutOfScene; }
        }

        #endregion

        #region GameLoop

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            Reparent();
        }

        //Stop all coroutines if we leave the scene before the fade finishes
        void OnDestroy()
        {
            // Both handles are nulled after stopping, matching the null meaning "nothing running"
            // used by the start methods.
            if(fadeOutOfSceneCR != null)
            {
                StopCoroutine(fadeOutOfSceneCR);
                fadeOutOfSceneCR = null;
            }
            if (clientStartCR != null)
            {
                StopCoroutine(clientStartCR);
                clientStartCR = null;
            }
        }

        #endregion //GameLoop

        #region Reparenting

        /// <summary>
        /// Reparents this Network Manager to the global manager.
        /// </summary>
        void Reparent()
        {
            // Without a GameManager the object keeps its current parent; otherwise it becomes a
            // sibling of the GameManager, not its child.
            if(GameManager.Instance != null)
            {
                transform.parent = GameManager.Instance.transform.parent;
            }
        }
        #endregion //Reparenting

        #region All Users Started Fade

        /// <summary>
        /// Under UNET's [Server] attribute this only does its work on the server; the RPC below
        /// reaches every client, including the host's own client, so the server needs no separate
        /// local call.
        /// </summary>
        [Server]
        public void ServerStartFade(float waitTime)
        {
            if (debug)
            {
                DebugLog.Log(this, "ServerStartFade - Wait Time: " + waitTime);
            }

            RpcStartFade (waitTime);
        }

        [ClientRpc]
        void RpcStartFade(float waitTime)
        {
            ClientStartFade(waitTime);
        }

        [Client]
        void ClientStartFade(float waitTime)
        {
            if (debug)
            {
                DebugLog.Log(this, "ClientStartFade - Wait Time: " + waitTime);
            }

            // A second fade request cancels the first, so the wait restarts from zero and only one
            // fade up follows.
            if(clientStartCR != null)
            {
                StopCoroutine(clientStartCR);
            }

            clientStartCR = StartCoroutine(ClientStartFadeCR(waitTime));
        }

        /// <summary>
        /// Raises reset, then down, then up after waitTime. The wait starts when the down event is
        /// raised, so the fadeTime given to the down fade is counted inside waitTime. For example,
        /// with waitTime 2 and fadeTime 0.3, the fade up is raised 2 seconds after the fade down
        /// begins.
        /// </summary>
        IEnumerator ClientStartFadeCR(float waitTime)
        {
            if (debug)
            {
                DebugLog.Log(this, "ClientStartFadeCR - Fade Reset");
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIReset), FadeID.FadeAll);

            if (debug)
            {
                DebugLog.Log(this, "ClientStartFadeCR - Fade Down - Wait Time: " + waitTime);
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), fadeTime, FadeID.FadeAll);

            yield return new WaitForSeconds(waitTime);

            if (debug)
            {
                DebugLog.Log(this, "ClientStartFadeCR - Fade Up");
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIUp), fadeTime, FadeID.FadeAll);
            // Cleared at the end so ClientStartFade and OnDestroy see that no fade coroutine is
            // running.
            clientStartCR = null;
        }

        #endregion //_All_Users_Started_Fade

        #region UI_Scene_Buttons

        /// <summary>
        /// Function used to simulate a scene button click on all computers.
        /// </summary>
        [Server]
        public void ServerUIButtonClick(UISceneButton.UISceneButtonType buttonType, bool fade = false)
        {
            if(debug)
            {
                DebugLog.Log(this, "ServerUIButtonClick - But Type: " + buttonType.ToString() +", Fade: " + fade);
            }

            RpcUIButtonClick(buttonType, fade);
        }

        [ClientRpc]
        void RpcUIButtonClick(UISceneButton.UISceneButtonType buttonType, bool fade)
        {
            ClientUIButtonClick(buttonType, fade);
        }

        /// <summary>
        /// Public, so a client can also call it directly for a local, non-networked button click.
        /// The server path reaches it through RpcUIButtonClick.
        /// </summary>
        [Client]
        public void ClientUIButtonClick(UISceneButton.UISceneButtonType buttonType, bool fade = false)
        {
            if (debug)
            {
                DebugLog.Log(this, "ClientUIButtonClick - But Type: " + buttonType.ToString() + ", Fade: " + fade);

                // Flags the case where a fade was requested while fading into game; the code below
                // then drops the fade and changes scene at once.
                if(fadingIntoGame && fade)
                {
                    DebugLog.LogWarning(this, "ClientUIButtonClick [Fading Into Game] - But Type: " + buttonType.ToString() + ", Fade: " + fade);
                }
            }

            // The fade only happens when it is requested and the game is not already fading in;
            // every other case falls through to an immediate scene change.
            if (fade && !fadingIntoGame)
            {
                // Stopping an earlier fade-out means only the latest button type's scene change is
                // carried out.
                if(fadeOutOfSceneCR != null)
                {
                    StopCoroutine(fadeOutOfSceneCR);
                }

                fadeOutOfSceneCR = StartCoroutine(FadeOutOfUIScene(buttonType));
            }
            else
            {
                UISceneManager.Instance.ChangeSceneBasedOnButtonType(buttonType);
            }
        }
        #endregion //UI_Scene_Buttons

        #region Fade_Scene

        IEnumerator FadeOutOfUIScene(UISceneButton.UISceneButtonType buttonType)
        {
            fadingOutOfScene = true;

            if (debug)
            {
                DebugLog.Log(this, "ClientStartFadeCR - Fade Reset");
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIReset), FadeID.FadeAll);

            if (debug)
            {
                DebugLog.Log(this, "FadeOutOfUIScene - Fade Down - Fade Time: " + fadeTime);
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.FadeUIDown), fadeTime, FadeID.FadeAll);

            // Waits exactly fadeTime, the value handed to the down fade, so the scene changes only
            // after that span has passed.
            yield return new WaitForSeconds(fadeTime);

            if (debug)
            {
                DebugLog.Log(this, "FadeOutOfUIScene - But Click: " + buttonType.ToString());
            }

            UISceneManager.Instance.ChangeSceneBasedOnButtonType(buttonType);
            // Cleared only after the scene change call returns, so FadingOutOfScene stays true
            // while ChangeSceneBasedOnButtonType runs.
            fadingOutOfScene = false;
            fadeOutOfSceneCR = null;
        }

        #endregion //_Fade_Scene

        #region End_Game

        /// <summary>
        /// Triggers winner title animation to play for all users.
        /// </summary>
        [Server]
        public void ServerShowWinner()
        {
            if(debug)
            {
                DebugLog.Log(this, "ServerShowWinner");
            }

            // Each End_Game method is a thin wrapper that passes one EventID to
            // ServerExecuteUIEvent; adding a new end-game UI step only needs a new EventID routed
            // the same way.
            ServerExecuteUIEvent(EventID.EndGameShowWinner);
        }

        /// <summary>
        /// Triggers all users to start game over fade.
        /// </summary>
        [Server]
        public void ServerGameOverFade()
        {
            if (debug)
            {
                DebugLog.Log(this, "ServerGameOverFade");
            }

            ServerExecuteUIEvent(EventID.EndGameOverFade);
        }

        /// <summary>
        /// Hides the winner title for all users.
        /// </summary>
        [Server]
        public void ServerHideWinner()
        {
            if (debug)
            {
                DebugLog.Log(this, "ServerHideWinner");
            }

            ServerExecuteUIEvent(EventID.EndGameHideWinner);
        }

        [Server]
        public void ServerShowScores()
        {
            if (debug)
            {
                DebugLog.Log(this, "ServerShowScores");
            }

            ServerExecuteUIEvent(EventID.EndGameShowScores);
        }

        [Server]
        public void ServerHideScores()
        {
            if (debug)
            {
                DebugLog.Log(this, "ServerHideScores");
            }

            ServerExecuteUIEvent(EventID.EndGameHideScores);
        }

        /// <summary>
        /// Used to execture UI animations on all users.
        /// </summary>
        [Server]
        public void ServerExecuteUIEvent(EventID eventID)
        {
            // Raises the event locally first and then broadcasts it. RpcExecuteUIEvent ignores the
            // broadcast where a server is active, so a host runs each event once, not twice.
            if (debug)
            {
                DebugLog.Log(this, "ServerExecuteUIEvent - Event: " + eventID.ToString());
            }

            //Trigger on the Server
            EventHandler.ExecuteEvent(Events.GetEventIDString(eventID));

            //Trigger on all other computers
            RpcExecuteUIEvent(eventID);
        }

        [ClientRpc]
        void RpcExecuteUIEvent(EventID eventID)
        {
            if (debug)
            {
                DebugLog.Log(this, "RpcExecuteUIEvent - Event: " + eventID.ToString());
            }

            // Skips the event on any machine running a server, because ServerExecuteUIEvent
            // already raised it there before sending the RPC.
            if (!NetworkServer.active)
            {
                EventHandler.ExecuteEvent(Events.GetEventIDString(eventID));
            }
        }
        #endregion End_Game

        #region Fading_Into_Game

        /// <summary>
        /// Carries no network attribute and sends no RPC, so it sets the flag only on the machine
        /// that calls it; each client that needs it must set it itself.
        /// </summary>
        public void SetFadingIntoGame(bool isFading)
        {
            if(debug)
            {
                DebugLog.Log(this, "SetFadingIntoGame: " + isFading);
            }

            fadingIntoGame = isFading;
        }

        #endregion //Fading_Into_Game
    }
}

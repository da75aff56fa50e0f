/*
 * Drives the lobby UI scene: it shows one of three pages, labels the current level once the server
 * config is known, and shows a count of waiting players outside arcade mode. Awake subscribes to
 * UI scene changes, the server-config-synced event and the waiting-player-count event, and
 * OnDestroy removes all three. When the UI scene switches to or away from this object's scene, it
 * tells LobbyNetworkManager whether the client is in the lobby. If the manager does not exist yet,
 * a coroutine retries every frame and shuts the network down if it never appears. The ready, start
 * and leave buttons go to the network manager, to an event, or to a confirmation popup that stops
 * music and loads the main menu.
 */
using System.Collections;
using SELDELOR.Audio;
using SELDELOR.UI;
using SELDELOR.UI.SceneManagement;
using SELDELOR.Utils;
using I2.Loc;
using ProjectX;
using ProjectX.Characters;
using ProjectX.Data;
using ProjectX.EventSystem;
using ProjectX.Levels;
using ProjectX.Networking;
using ProjectX.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace SELDELOR.UI
{
    public class UILobby : MonoBehaviour
    {
#pragma warning disable 0414
        public bool debug = false;
#pragma warning restore 0414

        /// <summary>
        /// Limits how many times DelayedSetInLobbyScene checks for LobbyNetworkManager. Each check
        /// yields one frame, so the limit means about 500 frames, roughly eight seconds at 60 fps,
        /// before the client disconnects.
        /// </summary>
        private const int MAX_LOBBY_WAIT_FRAMES = 500;

        [SerializeField]
        private GameObject lobbyPage = null;
        [SerializeField]
        private GameObject rulesPage = null;
        [SerializeField]
        private GameObject characterPage = null;
        [SerializeField]
        private UIPopupBox popup = null;
        [SerializeField]
        private PopupData leavePopupData = null;

        [SerializeField]
        private Localize levelNameLoc = null;

        [SerializeField]
        private Localize waitingForPlayersText = null;
        [SerializeField]
        private TextMeshProUGUI waitingPlayersCountText = null;

        private void Awake()
        {
            UISceneManager.UISceneChanged += UISceneChanged;

            // When a server is running in this process the level label is filled in at once;
            // otherwise the label waits for the ServerConfigSynced event.
            if (NetworkServer.active)
            {
                OnCurrentServerConfigReceived();
            }
            else
            {
                Opsive.ThirdPersonController.EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnCurrentServerConfigReceived);
            }

            // Arcade mode hides the waiting texts from the start, and UpdatePlayersWaitingText
            // keeps them hidden.
            if(UNetManager.Instance.IsArcadeMode)
            {
                SetWaitingTextElements(false);
            }

            Opsive.ThirdPersonController.EventHandler.RegisterEvent<int>(Events.GetEventIDString(EventID.LobbyWaitingPlayersNumberChange), UpdatePlayersWaitingText);
        }

        /// <summary>
        /// Removes the handlers added in Awake, so the static scene event and the event handler
        /// stop calling into this component after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            UISceneManager.UISceneChanged -= UISceneChanged;
            
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnCurrentServerConfigReceived);

            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<int>(Events.GetEventIDString(EventID.LobbyWaitingPlayersNumberChange), UpdatePlayersWaitingText);
        }

        //simple listener, detects when a scene change needs to happen
        private void UISceneChanged(Scene previousUIScene, Scene newUIScene)
        {
            if (debug)
            {
                Debug.LogFormat("UILobby::UISceneChanged - prev: {0}, new: {1}", previousUIScene.name, newUIScene.name);
            }

            // Leaving the lobby scene stops the portrait cameras and clears the flag. Entering it
            // restores the local portrait and sets the flag. Only one branch runs, even if both
            // scenes match.
            if (previousUIScene == gameObject.scene)
            {
                if(CharacterPortraitManager.Instance != null)
                {
                    CharacterPortraitManager.Instance.StopShowingCharacters();
                }

                if (LobbyNetworkManager.Instance != null)
                {
                    LobbyNetworkManager.Instance.ClientSetInLobbyScene(false);
                }
            }
            else if (newUIScene == gameObject.scene)
            {
                RestoreCharacterIfRequired();

                if (LobbyNetworkManager.Instance != null)
                {
                    LobbyNetworkManager.Instance.ClientSetInLobbyScene(true);
                }
                else
                {
                    //This is to handle the case of a race condition. UISceneChanged may be called prior to LobbyNetworkManager being guaranteed to exist.
                    if (debug)
                    {
                        Debug.LogWarning("UILobby::UISceneChanged - LobbyNetworkManager.Instance was null, cannot say we are in lobby scene. Will start coroutine.");
                    }
                    StartCoroutine(DelayedSetInLobbyScene());
                }
            }
        }

        /// <summary>
        /// Put in because of a race condition where UISceneChanged may get called before LobbyNetworkManager exists.
        /// It should start enforcing being in Lobby Scene as soon as LobbyNetworkManager exists.
        /// </summary>
        private IEnumerator DelayedSetInLobbyScene()
        {
            // Counts the frames already waited. The check runs before each yield, so the coroutine
            // bails out on the 501st attempt.
            int attempts = 0;
            while (LobbyNetworkManager.Instance == null)
            {
                attempts++;
                if (attempts > MAX_LOBBY_WAIT_FRAMES)
                {
                    //We waited for too long, bail out and stop enforcing being in the lobby scene.
                    Debug.LogErrorFormat("UILobby::DelayedSetInLobbyScene - No LobbyNetworkManager after {0} attempts, disconnecting self.", MAX_LOBBY_WAIT_FRAMES);
                    if (UNetManager.Instance != null)
                    {
                        UNetManager.Instance.ShutDownNetwork(true, false);
                    }
                    yield break;
                }
                yield return null;
            }
            if (debug)
            {
                Debug.LogFormat("UILobby::DelayedSetInLobbyScene - set in lobby scene successfully after {0} attempts.", attempts);
            }
            // This line is reached only after the loop has seen a non-null instance.
            LobbyNetworkManager.Instance.ClientSetInLobbyScene(true);
        }

        /// <summary>
        /// Rebuilds the local player's full-body portrait when the portrait manager exists but its
        /// local-player slot is empty. It uses the character type and skin index from the
        /// PlayerCharacter on the local player's object, and does nothing if either the player or
        /// that component is missing.
        /// </summary>
        private void RestoreCharacterIfRequired()
        {
            if (CharacterPortraitManager.Instance != null && !CharacterPortraitManager.Instance.CharacterExists((int)CharacterPortraitManager.PortraitIndex.LocalPlayer))
            {
                XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
                if (localPlayer != null)
                {
                    PlayerCharacter playerChar = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerCharacter>(localPlayer.gameObject);
                    if (playerChar != null)
                    {
                        CharacterPortraitManager.Instance.SetupPortraitCamera(CharacterPortraitManager.PortraitIndex.LocalPlayer, playerChar.CharacterType, playerChar.SkinIdx, CharacterPortraitManager.PortraitType.FullBody);
                    }
                }
            }
        }

        private void OnCurrentServerConfigReceived()
        {
            // Builds the localisation term from the level value's string form. For example, a
            // level whose ToString is "Harbour" gives the term "Server/Harbour".
            levelNameLoc.Term = string.Format("Server/{0}", LevelManager.Instance.CurrentLevel.ToString());
        }

        /// <summary>
        /// The texts are shown only when the count is above zero and the game is not in arcade
        /// mode. For example, a count of 3 with a minimum of 6 players shows "3/6"; a count of 0
        /// hides both texts.
        /// </summary>
        private void UpdatePlayersWaitingText(int playerNumber)
        {
            SetWaitingTextElements(!UNetManager.Instance.IsArcadeMode && playerNumber > 0);
            if (playerNumber > 0 && !UNetManager.Instance.IsArcadeMode)
            {
                waitingForPlayersText.SetTerm("HUD/WaitingForPlayers");
                waitingPlayersCountText.text = string.Format("{0}/{1}", playerNumber, GameDataManager.Instance.GetMinimumNumberOfPlayers());
            }
        }

        private void SetWaitingTextElements(bool set)
        {
            waitingForPlayersText.gameObject.SetActive(set);
            waitingPlayersCountText.gameObject.SetActive(set);
        }

        //sets up initial state for change events
        protected void Start()
        {
            // Always opens on the lobby page. If there is no network manager yet, a count of 0 is
            // passed so the waiting texts start hidden.
            ChangePage(lobbyPage);

            //Apply waiting for players text
            if (LobbyNetworkManager.Instance != null)
            {
                UpdatePlayersWaitingText(LobbyNetworkManager.Instance.lobbyWaitingPlayerCount);
            }
            else
            {
                UpdatePlayersWaitingText(0);
            }
        }

        public void StartGame()
        {
            // Sends a request event with no data. Whatever handles RequestStartGame decides
            // whether the game starts.
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.RequestStartGame));
        }

        public void ReadyButtonClick()
        {
            if (LobbyNetworkManager.Instance != null)
            {
                LobbyNetworkManager.Instance.ClientReady();
            }
        }

        public void LeaveButtonClick()
        {
            if (leavePopupData != null && popup != null)
            {
                // Only confirming the popup leads anywhere; the other two callbacks are null. If
                // either serialized reference is missing, the button does nothing.
                popup.Setup(leavePopupData.info, LeaveLobbyPopupSuccess, null, null);
            }
        }

        private void LeaveLobbyPopupSuccess(object output)
        {
            // Both music tracks are stopped before the main menu loading screen starts, whichever
            // one was playing.
            Singleton<AudioMusicManager>.Instance.StopMenuMusic();
            Singleton<AudioMusicManager>.Instance.StopInGameMusic();

            UILoadingScreenManager<ProjectX.UI.XUILoadingScreenManager>.Instance.StartUILoadingScreen(UILoadingScreenBasicType.MainMenu);
        }

        /// <summary>
        /// Activates the page that matches the argument and deactivates the other two. Passing null
        /// or an object that is none of the three hides all of them. Page references that are not
        /// assigned are skipped.
        /// </summary>
        public void ChangePage(GameObject page)
        {
            if (lobbyPage != null)
            {
                lobbyPage.SetActive(lobbyPage == page);
            }

            if (rulesPage != null)
            {
                rulesPage.SetActive(rulesPage == page);
            }

            if (characterPage != null)
            {
                characterPage.SetActive(characterPage == page);
            }
        }
    }
}

/*
 * Runs the end-of-match showcase on the local machine, with most steps only acting on an active
 * network client. It reacts to a set of EndGame events that are registered in Init and removed in
 * OnDestroy, and it lives across scene loads. When the winner is shown, EndGameSetup finds the top
 * scorer and spawns the normal or deluxe EndGameData prefab under the hook set by
 * EndGamePrefabHookup. SetupWinner then builds the winner's model and picks camera segments for
 * its archetype, and a coroutine moves the local camera through them, firing confetti and sounds
 * along the way. Later events play the taunt, run the scoreboard and return to the lobby, and
 * HideWinner restores the camera and destroys what was spawned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.PostProcessing;
using ProjectX.Characters;
using ProjectX.Console;
using ProjectX.EventSystem;
using ProjectX.Player;
using ProjectX.Stats;
using ProjectX.UI;
using BrareBex.Achievements;
using SELDELOR.Anim;
using SELDELOR.UI.SceneManagement;
using SELDELOR.Utils;
using ProjectX.Networking;

using Opsive.ThirdPersonController;

using SELDELOR.Audio;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// Singleton whose instance persists across scene loads; its behaviour starts from the event
    /// handlers registered in Init, and each handler registered there is removed again in
    /// OnDestroy.
    /// </summary>
    public class EndGameManager : Singleton<EndGameManager>
    {
        /// <summary>
        /// Gates only the verbose trace logs; error logs in this class are written whatever its
        /// value.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Trigger IDs are hashed once here so SetTrigger in PlayWinnerAnimation does not hash the
        /// names on each call; the names must match trigger parameters on the anchor's Animator
        /// controller.
        /// </summary>
        private static int VictoryTauntTriggerHash = Animator.StringToHash("VictoryTaunt");
        private static int VictoryDeluxeTauntTriggerHash = Animator.StringToHash("VictoryDeluxeTaunt");

        /// <summary>
        /// The timing values below are inspector-tuned seconds exposed through read-only
        /// properties; inside this class only GameOverFadeWait and ShowScoresDuration are read.
        /// </summary>
        [Header("Game Over State")]

        [Tooltip("Time to stay in GameOver state at end game.")]
        [SerializeField]
        private float gameOverDuration = 5f;
        public float GameOverDuration { get { return gameOverDuration; } }

        [Tooltip("Time to stay in GameOver state before fading at end game.")]
        [SerializeField]
        private float gameOverFadeDuration = 4.5f;
        public float GameOverFadeDuration { get { return gameOverFadeDuration; } }

        [Tooltip("Time to wait during fade in GameOver state before fading up.")]
        [SerializeField]
        private float gameOverFadeWait = 0.5f;
        public float GameOverFadeWait { get { return gameOverFadeWait; } }

        [Tooltip("If set to true the rank will be show for current player.")]
        [SerializeField]
        private bool gameOverShowRank = false;
        public bool GameOverShowRank { get { return gameOverShowRank; } }

        [Header("Show Winner State")]

        [Tooltip("Time to stay in state during GameShowWinner state at end game.")]
        [SerializeField]
        private float showWinnerDuration = 6f;
        public float ShowWinnerDuration { get { return showWinnerDuration; } }

        [Tooltip("Time to wait before showing winner text during GameShowWinner state at end game.")]
        [SerializeField]
        private float showWinnerTextWait = 1.0f;
        public float ShowWinnerTextWait { get { return showWinnerTextWait; } }

        [Tooltip("Time to wait before playing animation during GameShowWinner state at end game.")]
        [SerializeField]
        private float showWinnerPlayAnimWait = 1.0f;
        public float ShowWinnerPlayAnimWait { get { return showWinnerPlayAnimWait; } }

        [Tooltip("Time to stay in ShowWinner state before fading at end game.")]
        [SerializeField]
        private float showWinnerFadeDuration = 5.5f;
        public float ShowWinnerFadeDuration { get { return showWinnerFadeDuration; } }

        [Tooltip("Time to wait during fade in GameShowWinner state before fading up.")]
        [SerializeField]
        private float showWinnerFadeWait = 0.5f;
        public float ShowWinnerFadeWait { get { return showWinnerFadeWait; } }

        [Header("Show Scores State")]

        [Tooltip("Time to show scores during GameShowScores state at end game.")]
        [SerializeField]
        private float showScoresDuration = 10f;
        public float ShowScoresDuration { get { return showScoresDuration; } }

        [Tooltip("Time to stay in ShowScores state before fading at end game.")]
        [SerializeField]
        private float showScoresFadeDuration = 9.5f;
        public float ShowScoresFadeDuration { get { return showScoresFadeDuration; } }

        [Tooltip("Time to wait before showing scores during GameShowScores state at end game.")]
        [SerializeField]
        private float showScoresWait = 1.0f;
        public float ShowScoresWait { get { return showScoresWait; } }

        [Tooltip("Time to wait before hiding scores during GameShowScores state at end game.")]
        [SerializeField]
        private float showScoresHideScoresWait = 9.0f;
        public float ShowScoresHideScoresWait { get { return showScoresHideScoresWait; } }

        [Tooltip("Time to wait during fade in GameShowScores state before fading up.")]
        [SerializeField]
        private float showScoresFadeWait = 0.5f;
        public float ShowScoresFadeWait { get { return showScoresFadeWait; } }

        /// <summary>
        /// One of the two EndGameData prefabs is instantiated in EndGameSetup; the deluxe one is
        /// used when the winner's skin unlock type is DLC_Deluxe.
        /// </summary>
        [Tooltip("Reference to the EndGameData prefab to be spawned into each level.")]
        [SerializeField]
        private EndGameData endGameDataPrefab;

        [Tooltip("Reference to the EndGameData Deluxe prefab to be spawned into each level.")]
        [SerializeField]
        private EndGameData endGameDeluxeDataPrefab;

        /// <summary>
        /// Instantiated once per EndGameSetup and played only by camera segments whose playConfetti
        /// flag is set.
        /// </summary>
        [Tooltip("Reference to the Confetti prefab to be spawned")]
        [SerializeField]
        private ParticleSystem confettiVFXPrefab;

        /// <summary>
        /// Read through WinnerHasUnlockedTaunt; when true and the skin is not deluxe,
        /// PlayWinnerAnimation fires the ordinary victory taunt trigger.
        /// </summary>
        [Tooltip("Test - Set to True if winner Character has unlocked a taunt")]
        [SerializeField]
        private bool winnerHasUnlockedTaunt = false;

        private ParticleSystem instantiatedConfetti;

        /// <summary>
        /// Spawned for the current match; null until EndGameSetup runs and destroyed by HideWinner,
        /// so each method that uses it checks it for null first.
        /// </summary>
        private EndGameData endGameData;

        /// <summary>
        /// Camera segments for the winner's archetype, taken from endGameData in SetupWinner and
        /// walked in order by UpdateWinnerCamera.
        /// </summary>
        private EndGameData.EndGameTransitionSegment[] winningCameraTransitions;

        /// <summary>
        /// Shared by UpdateWinnerCamera and PlaySegmentEffects; EnableWinnerCamera resets it to 0
        /// before a run starts.
        /// </summary>
        private int currentCameraSegmentIndex;

        /// <summary>
        /// Handle of the running camera coroutine so it can be stopped; null when none is running.
        /// </summary>
        private Coroutine updateCameraCoroutine;

        /// <summary>
        /// The object carrying AnimRef inside the spawned model; PlayWinnerAudio checks it and
        /// HideWinner destroys it.
        /// </summary>
        private GameObject winningCharacter;

        /// <summary>
        /// Set by SetupWinner and cleared first thing in HideWinner, so a second hide does nothing.
        /// </summary>
        private bool winnerShown;
        public bool IsWinnerShown { get { return winnerShown; } }

        /// <summary>
        /// Depth-of-field state recorded when EnableCameraDOF disables it and consulted when it is
        /// enabled again; it is a single field, so a disable must come before the matching enable.
        /// </summary>
        private bool prevDepthOfField;

        /// <summary>
        /// Filled by EndGameSetup and read by the later steps; if no winner player or
        /// PlayerCharacter is found, it and the skin index keep whatever they held before.
        /// </summary>
        private CharacterType winnerCharacterType;

        private int winnerSkinIndex;

        /// <summary>
        /// Parent for the spawned EndGameData, supplied by EndGamePrefabHookup; it has to be set
        /// before EndGameSetup, or the prefab is left at the scene root.
        /// </summary>
        private Transform hookTransform;

        protected void Awake()
        {
            // Keeps the manager, and with it its event registrations, alive across scene loads;
            // per-level data such as hookTransform has to be supplied again for each level.
            DontDestroyOnLoad(this);

            Init();
        }

        private void Init()
        {
            InitialiseConCommands();

            // Each end-game stage arrives as its own event; each handler below decides for itself
            // whether to act only on an active client.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowWinner), OnEndGameShowWinner);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameHideWinner), OnEndGameHideWinner);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameOverFade), OnGameOverFade);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowWinnerText), OnEndGameShowWinnerText);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowScores), OnEndGameShowScores);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameHideScores), OnEndGameHideScores);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowGameOver), OnEndGameShowGameOver);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGamePlayWinnerAnim), OnEndGamePlayWinnerAnim);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameDisableCamera), OnEndGameDisableCamera);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameHideHUD), OnEndGameHideHUD);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowHUD), OnEndGameShowHUD);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameGoToLobby), OnEndGameGoToLobby);
        }

        /// <summary>
        /// Calls the base teardown first, then removes exactly the handlers that Init added.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowWinner), OnEndGameShowWinner);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameHideWinner), OnEndGameHideWinner);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameOverFade), OnGameOverFade);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowWinnerText), OnEndGameShowWinnerText);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowScores), OnEndGameShowScores);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameHideScores), OnEndGameHideScores);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowGameOver), OnEndGameShowGameOver);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGamePlayWinnerAnim), OnEndGamePlayWinnerAnim);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameDisableCamera), OnEndGameDisableCamera);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameHideHUD), OnEndGameHideHUD);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowHUD), OnEndGameShowHUD);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameGoToLobby), OnEndGameGoToLobby);

            UnregisterConCommands();
        }

        /// <summary>
        /// Hides the winner on an active client; HideWinner returns at once when no winner is
        /// shown, so an early call changes nothing.
        /// </summary>
        public override void Terminate()
        {
            if (NetworkClient.active)
            {
                HideWinner();
            }
        }

        private void OnEndGameShowWinner()
        {
            if (NetworkClient.active)
            {
                // Fades the UI up after GameOverFadeWait seconds, covering every fade group.
                EventHandler.ExecuteEvent<float, FadeID>(Events.GetEventIDString(EventID.FadeUIUp), GameOverFadeWait, FadeID.FadeAll);
                // Must run before SetupWinner and CheckAchievements: it fills winnerCharacterType,
                // winnerSkinIndex and endGameData, which both of them read.
                EndGameSetup();
                SetupWinner();
                CheckAchievements();
            }
        }

        private void OnGameOverFade()
        {
            if (NetworkClient.active)
            {
                // Asks the UI network layer to switch this client to the winners screen.
                UINetworkManager.Instance.ClientUIButtonClick(UISceneButton.UISceneButtonType.WinnersScreen, true);
            }
        }

        private void OnEndGameHideWinner()
        {
            if (NetworkClient.active)
            {
                HideWinner();
            }
        }

        private void OnEndGameShowWinnerText()
        {
            ShowWinnerText();
        }

        private void OnEndGameShowScores()
        {
            if (NetworkClient.active)
            {
                // Only clients change the entry volume setting, but the scores are started on
                // every instance, server included.
                SettingsConfigManager.Instance.SetGameEntryVolume(false);
            }

            ShowScores();
        }

        private void OnEndGameHideScores()
        {
            HideScores();
        }

        private void OnEndGameShowGameOver()
        {
            ShowGameOver();
        }

        private void OnEndGamePlayWinnerAnim()
        {
            if (NetworkClient.active)
            {
                // Both calls depend on endGameData from EndGameSetup; without it they log an error
                // and return.
                PlayWinnerAnim();
                PlayWinnerAudio();
            }
        }

        private void OnEndGameDisableCamera()
        {
            // Turns off only the local player's follow camera; depth of field and the winner
            // camera are left untouched.
            EnableLocalPlayerCamera(false);
        }

        private void OnEndGameHideHUD()
        {
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HudHide));
        }

        private void OnEndGameShowHUD()
        {
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HudShow));
        }

        /// <summary>
        /// Puts the local game back into menu state: menu music replaces in-game music, the console
        /// is marked as out of gameplay and gameplay input is switched off.
        /// </summary>
        private void OnEndGameGoToLobby()
        {
            if (debug) { DebugLog.Log(this, "OnEndGameGoToLobby"); }

            AudioMusicManager.Instance.StopInGameMusic();
            AudioMusicManager.Instance.PlayMenuMusic();

            ConsoleManager.Instance.LocalInGameplay = false;

            PlayerManager.Instance.EnableLocalPlayerGameplayInput(false);
        }

        /// <summary>
        /// Must be called with the level's hook before EndGameSetup runs; if it is called more than
        /// once, the last call wins.
        /// </summary>
        public void EndGamePrefabHookup(Transform endGameHookTransform)
        {
            if (debug) { DebugLog.Log(this, "EndGamePrefabHookup"); }

            hookTransform = endGameHookTransform;
        }

        public void EndGameSetup()
        {
            if (debug) { DebugLog.Log(this, "EndGameSetup"); }

            // The winner is whoever RewardManager reports as highest scorer, looked up by network
            // id.
            uint winnerId = RewardManager.Instance.GetPlayerWithHighestScore();

            XPlayer winner = PlayerManager.Instance.GetPlayerByNetId(winnerId);

            if (winner != null)
            {
                PlayerCharacter winnerCharacter = Utility.GetComponentForType<PlayerCharacter>(winner.gameObject);

                if (winnerCharacter != null)
                {
                    // Only these two values come from the live player; the showcase model is
                    // rebuilt from them later.
                    winnerCharacterType = winnerCharacter.CharacterType;
                    winnerSkinIndex = winnerCharacter.SkinIdx;
                }
            }
                
            // Deluxe skins get their own scene prefab; WinnerHasDeluxeSkin reads the two fields
            // just set.
            if (WinnerHasDeluxeSkin())
            {
                if (debug) { DebugLog.Log(this, "EndGameSetup - Deluxe"); }

                endGameData = Instantiate<EndGameData>(endGameDeluxeDataPrefab, Vector3.zero, Quaternion.identity);
            }
            else
            {
                endGameData = Instantiate<EndGameData>(endGameDataPrefab, Vector3.zero, Quaternion.identity);
            }
            // Parenting under the hook and resetting the local transform puts the prefab at the
            // hook's pose; with a null hook it stays at the scene root at the origin.
            endGameData.transform.SetParent(hookTransform);
            endGameData.gameObject.ResetLocalTransform();

            instantiatedConfetti = Instantiate<ParticleSystem>(confettiVFXPrefab, Vector3.zero, Quaternion.identity);
            // Stopped at once and playOnAwake cleared, so the confetti emits only when
            // PlaySegmentEffects calls Play.
            instantiatedConfetti.Stop();
            ParticleSystem.MainModule main = instantiatedConfetti.main;
            main.playOnAwake = false;
            // Parented to the character anchor so the confetti sits on the winner and is hidden
            // with it.
            instantiatedConfetti.transform.SetParent(endGameData.EndGameCharacterObj.transform);
            instantiatedConfetti.gameObject.ResetLocalTransform();
        }

        /// <summary>
        /// True only when skin data exists for the stored type and index and its unlock type is
        /// DLC_Deluxe; missing skin data counts as not deluxe.
        /// </summary>
        private bool WinnerHasDeluxeSkin()
        {
            CharacterSkinData winnerSkinData = CharacterManager.Instance.GetSkinData(winnerCharacterType, winnerSkinIndex);
            if (winnerSkinData != null)
            {
                return winnerSkinData.UnlockType == SkinUnlockType.DLC_Deluxe;
            }
            return false;
        }

        /// <summary>
        /// Returns the inspector test flag; no per-player unlock data is consulted.
        /// </summary>
        private bool WinnerHasUnlockedTaunt()
        {
            return winnerHasUnlockedTaunt;
        }

        /// <summary>
        /// Builds the winner's model, chooses the camera path and starts it; EndGameSetup must have
        /// run first.
        /// </summary>
        private void SetupWinner()
        {
            // Set before the null check, so HideWinner still runs its cleanup path even when setup
            // stops early.
            winnerShown = true;

            // Fetched again only for the debug trace; the character type and skin come from
            // EndGameSetup.
            uint winnerId = RewardManager.Instance.GetPlayerWithHighestScore();

            if (debug) { DebugLog.Log(this, string.Format("Setup Winner - Winner ID: {0}", winnerId)); }

            // Setup endGameData
            if (endGameData == null)
            {
                DebugLog.LogError(this, "SetupWinner - endGameData was null.");
                return;
            }

            // Setup character
            SetupWinnerCharacter(winnerCharacterType, winnerSkinIndex);

            // Setup camera system
            if (endGameData.CameraArchetypeTransitions != null)
            {
                // There is no break, so when several entries share the archetype the last one
                // wins; with no match the field keeps its previous value.
                for (int i = 0; i < endGameData.CameraArchetypeTransitions.Length; i++)
                {
                    if (endGameData.CameraArchetypeTransitions[i].archetype == winnerCharacterType)
                    {   
                        winningCameraTransitions = endGameData.CameraArchetypeTransitions[i].cameraTransitionSegments;
                    }
                }
            }
            else
            {
                Debug.LogError("EndGameManager::SetupWinner - endGameArchetypeTransitions is null");
            }

            // Only logged: EnableWinnerCamera then does nothing with null or empty transitions,
            // and the player camera stays as it is.
            if(winningCameraTransitions == null)
            {
                Debug.LogError("EndGameManager::SetupWinner - winningCameraTransitions is null");
            }
            
            EnableWinnerCamera(true);
        }

        /// <summary>
        /// Spawns the winner model under the EndGameCharacterObj anchor and prepares it for the
        /// showcase; the anchor must exist or nothing is built.
        /// </summary>
        private void SetupWinnerCharacter(CharacterType characterType, int skinIdx)
        {
            if(debug) { DebugLog.Log(this, string.Format("SetupWinnerCharacter - Character Type: {0}", characterType)); }

            if (endGameData == null)
            {
                DebugLog.LogError(this, "SetupWinnerCharacter - endGameData was null.");
                return;
            }
            if (endGameData.EndGameCharacterObj == null)
            {
                DebugLog.LogError(this, "SetupWinnerCharacter - Winning Character Pos Game Object is Invalid!");
                return;
            }

            //instantiate
            CharacterManager.Instance.CreateCharacter(characterType, skinIdx, endGameData.EndGameCharacterObj, false, false, true, false);

            // The spawned model is located by its AnimRef component; if none is found, the sound
            // switch, the attachments and the activation below are all skipped.
            AnimRef animRef = endGameData.EndGameCharacterObj.GetComponentInChildren<AnimRef>();
            if (animRef == null)
            {
                DebugLog.LogError(this, "SetupWinnerCharacter - AnimRef component for Winning Character not found!");
                return;
            }
            winningCharacter = animRef.gameObject;

            if (winningCharacter != null)
            {
                // Moves the model and its children onto the Player layer and resets its local
                // transform so it sits exactly on the anchor.
                winningCharacter.SetLayerRecursively(LayerMask.NameToLayer("Player"));

                winningCharacter.ResetLocalTransform();
            }

            // The Wwise switch is set on the anchor, so sounds later posted on that object use
            // this character's variant.
            AkSoundEngine.SetSwitch("Character", characterType.ToString(), endGameData.EndGameCharacterObj);

            // Add Attachments to winning character
            endGameData.EndGameCharacterObj.AddComponent<CharacterAttachments>();

            // The anchor is activated only after the model has been built beneath it.
            EnableWinnerCharacter(true);
        }

        /// <summary>
        /// Shows or hides the anchor object that holds both the winner model and the confetti.
        /// </summary>
        private void EnableWinnerCharacter(bool bEnable)
        {
            if (debug) { DebugLog.Log(this, string.Format("EnableWinnerCharacter - Enable: {0}", bEnable)); }

            if (endGameData == null)
            {
                DebugLog.LogError(this, "EnableWinnerCharacter - endGameData was null.");
                return;
            }
            if (endGameData.EndGameCharacterObj == null)
            {
                DebugLog.LogError(this, "EnableWinnerCharacter - Winning Character Pos Game Object is Invalid!");
                return;
            }

            endGameData.EndGameCharacterObj.SetActive(bEnable);
        }

        /// <summary>
        /// Switches between the scripted winner camera and the local player's normal camera, always
        /// starting again from segment 0.
        /// </summary>
        private void EnableWinnerCamera(bool bEnable)
        {
            if (debug) { DebugLog.Log(this, string.Format("EnableWinnerCamera - Enable: {0}", bEnable)); }

            currentCameraSegmentIndex = 0;

            // Both enabling and disabling pass through this check, so either one needs a non-empty
            // transition list with a non-null first segment.
            if (winningCameraTransitions != null && winningCameraTransitions.Length > 0)
            {
                EndGameData.EndGameTransitionSegment currentSegment = winningCameraTransitions[currentCameraSegmentIndex];
                if (currentSegment != null && PlayerManager.Instance != null)
                {
                    XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();

                    // Other players are hidden on both the enable path and the disable path.
                    PlayerManager.Instance.HideAllPlayers();

                    if (localPlayer != null)
                    {
                        XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(localPlayer.gameObject);
                        if (playerCamera != null)
                        {
                            if (bEnable)
                            {
                                // Disable Camera
                                EnableLocalPlayerCamera(false);
                                // Records the current depth-of-field state before turning it off,
                                // so the disable path can restore it.
                                EnableLocalPlayerCameraDOF(false);

                                // Set initial cam properties
                                if (currentSegment.cameraStartPositionObj != null)
                                {
                                    // Snaps the camera to the first segment's start pose and
                                    // resets its field of view before the move begins.
                                    playerCamera.PlayerCamera.transform.SetPositionAndRotation(currentSegment.cameraStartPositionObj.transform.position, currentSegment.cameraStartPositionObj.transform.rotation);
                                    playerCamera.ResetFOV();
                                }
                                else
                                {
                                    DebugLog.LogError(this, "EnableWinnerCamera - Winning Camera Start Pos Game Object is Invalid!");
                                }

                                // Start Camera
                                StartWinnerCameraCR(playerCamera);
                            }
                            else
                            {
                                // Enable Camera
                                EnableLocalPlayerCamera(true);
                                // Depth of field comes back only if it was on when the winner
                                // camera turned it off.
                                EnableLocalPlayerCameraDOF(true);

                                // Stop Camera
                                StopWinnerCameraCR();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies EnableCamera to the local player; nothing happens when there is no local player.
        /// </summary>
        public void EnableLocalPlayerCamera(bool bEnable)
        {
            if (debug) { DebugLog.Log(this, string.Format("EnableLocalPlayerCamera: {0}", bEnable)); }

            XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
            if (localPlayer != null)
            {
                EnableCamera(localPlayer, bEnable);
            }
        }

        /// <summary>
        /// Toggles one player's follow camera; the player needs an XPlayerCamera, while
        /// FreeFormPlayerCamera is optional.
        /// </summary>
        public void EnableCamera(XPlayer player, bool bEnable)
        {
            if (debug) { DebugLog.Log(this, string.Format("EnableCamera: {0}", bEnable)); }

            if (player != null)
            {
                XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(player.gameObject);
                if (playerCamera != null)
                {
                    if (bEnable)
                    {
                        // Enabling restores the camera target and passes false to
                        // EnableMainListener; disabling clears the target and passes true, so the
                        // listener setting always moves opposite to the camera.
                        playerCamera.ResetTarget();
                        playerCamera.EnableMainListener(false);
                        if (playerCamera.FreeFormPlayerCamera != null)
                        {
                            playerCamera.FreeFormPlayerCamera.cameraEnabled = true;
                        }
                    }
                    else
                    {
                        playerCamera.SetTarget(null);
                        playerCamera.EnableMainListener(true);
                        if (playerCamera.FreeFormPlayerCamera != null)
                        {
                            playerCamera.FreeFormPlayerCamera.cameraEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies EnableCameraDOF to the local player; nothing happens when there is no local
        /// player.
        /// </summary>
        public void EnableLocalPlayerCameraDOF(bool bEnable)
        {
            if (debug) { DebugLog.Log(this, string.Format("EnableLocalPlayerCameraDOF: {0}", bEnable)); }

            XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
            if (localPlayer != null)
            {
                EnableCameraDOF(localPlayer, bEnable);
            }
        }

        /// <summary>
        /// For example, with depth of field on, disabling stores true and clears it, and the next
        /// enable sets it on again; with it off, disabling stores false and enabling leaves it off.
        /// </summary>
        public void EnableCameraDOF(XPlayer player, bool bEnable)
        {
            if (debug) { DebugLog.Log(this, string.Format("EnableCameraDOF: {0}", bEnable)); }

            if (player != null)
            {
                XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(player.gameObject);
                if (playerCamera != null)
                {
                    if (bEnable)
                    {
                        if (playerCamera.PostProcessingBehaviour != null && playerCamera.PostProcessingBehaviour.profile != null)
                        {
                            if (prevDepthOfField)
                            {
                                if (debug) { DebugLog.Log(this, "EnableCameraDOF - Re-Enabling DOF"); }

                                playerCamera.PostProcessingBehaviour.profile.depthOfField.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        if (playerCamera.PostProcessingBehaviour != null && playerCamera.PostProcessingBehaviour.profile != null)
                        {
                            prevDepthOfField = playerCamera.PostProcessingBehaviour.profile.depthOfField.enabled;
                            if (prevDepthOfField)
                            {
                                if (debug) { DebugLog.Log(this, "EnableCameraDOF - Disabling DOF"); }

                                playerCamera.PostProcessingBehaviour.profile.depthOfField.enabled = false;
                            }
                        }
                    }
                }
            }
        }

        private void StartWinnerCameraCR(XPlayerCamera playerCamera)
        {
            if(playerCamera != null && playerCamera.PlayerCamera != null)
            {
                // Any earlier run is stopped first so only one coroutine ever drives the camera.
                StopWinnerCameraCR();

                updateCameraCoroutine = StartCoroutine(UpdateWinnerCamera(playerCamera));
            }
            else
            {
                Debug.LogError("Cannot start winner camera; given XPlayerCamera is null");
            }
           
        }

        private void StopWinnerCameraCR()
        {
            if (updateCameraCoroutine != null)
            {
                StopCoroutine(updateCameraCoroutine);
                // Cleared so later stop calls see no running coroutine.
                updateCameraCoroutine = null;
            }
        }

        /// <summary>
        /// Moves the camera through each segment in turn, one step per frame, until the index
        /// passes the last segment; the camera then keeps the last pose it was given.
        /// </summary>
        private IEnumerator UpdateWinnerCamera(XPlayerCamera playerCamera)
        {
            if (playerCamera != null)
            {
                float timeValue = 0f;
                // Time.time is used, so the motion follows scaled game time.
                float startTime = Time.time;
                // Segment length in seconds; each frame's progress is the elapsed time divided by
                // it.
                float duration = winningCameraTransitions[currentCameraSegmentIndex].duration;

                // Effects for segment 0 fire as the run starts; each later segment fires its own
                // when it is reached.
                PlaySegmentEffects();

                while (currentCameraSegmentIndex < winningCameraTransitions.Length)
                {
                    // For example, with a duration of 2 and 0.5 s elapsed, timeValue is 0.25, and
                    // the curve maps that to the Lerp factor between the start and end objects'
                    // positions.
                    timeValue = (Time.time - startTime) / duration;

                    if (playerCamera.PlayerCamera != null)
                    {
                        playerCamera.PlayerCamera.transform.position
                            = Vector3.Lerp(winningCameraTransitions[currentCameraSegmentIndex].cameraStartPositionObj.transform.position, winningCameraTransitions[currentCameraSegmentIndex].cameraEndPositionObj.transform.position, winningCameraTransitions[currentCameraSegmentIndex].animationCurve.Evaluate(timeValue));

                        // Rotation is held at the start object's rotation for the whole segment;
                        // the end object supplies only the position.
                        playerCamera.PlayerCamera.transform.rotation = winningCameraTransitions[currentCameraSegmentIndex].cameraStartPositionObj.transform.rotation;
                    }

                    // A segment ends on the first frame its progress reaches 1; startTime is then
                    // reset to the current time, so time past the end is not carried into the next
                    // segment.
                    if (timeValue >= 1)
                    {
                        ++currentCameraSegmentIndex;

                        // After the last segment the index equals the array length, and the loop
                        // condition ends the coroutine after this frame's yield.
                        if (currentCameraSegmentIndex < winningCameraTransitions.Length)
                        {
                            startTime = Time.time;
                            duration = winningCameraTransitions[currentCameraSegmentIndex].duration;

                            PlaySegmentEffects();
                        }
                    }

                    // Waits one frame between updates.
                    yield return null;
                }
            }
            else
            {
                Debug.LogError("EndGameManager::UpdateWinnerCamera - XPlayerCamera given is null");
            }
        }

        /// <summary>
        /// Fires the confetti and the sound requested by the current segment's flags.
        /// </summary>
        private void PlaySegmentEffects()
        {
            // Within this class it is only reached with an index below the array length.
            if (winningCameraTransitions == null || winningCameraTransitions.Length < currentCameraSegmentIndex)
            {
                Debug.LogError("EndGameManager::PlaySegmentEffects - no winningCameraTransition for currentCameraSegmentIndex");
                return;
            }

            EndGameData.EndGameTransitionSegment currentSegment = winningCameraTransitions[currentCameraSegmentIndex];

            if (currentSegment == null)
            {
                Debug.LogError("EndGameManager::PlaySegmentEffects - currentSegment is null");
                return;
            }

            if (instantiatedConfetti != null)
            {
                if (currentSegment.playConfetti)
                {
                    instantiatedConfetti.Play();

                    // The cannon sound is posted on the manager's own object, not on the character
                    // anchor.
                    AkSoundEngine.PostEvent(AK.EVENTS.PLAY_WINCANNON, gameObject);
                }
            }

            //play sound
            if (currentSegment.playSound != EndGameData.EndGameSound.None)
            {
                // A result of 0 means there is no Wwise event, so nothing is posted.
                uint akSound = GetAKSoundFromEndGameSoundType(currentSegment.playSound);
                if (akSound != 0)
                {
                    AkSoundEngine.PostEvent(akSound, gameObject);
                }
            }
        }
            
        /// <summary>
        /// Maps the data-side sound enum to a Wwise event ID; None and any unmapped value both
        /// return 0, and only the unmapped case logs an error.
        /// </summary>
        private uint GetAKSoundFromEndGameSoundType(EndGameData.EndGameSound endGameSound)
        {
            switch(endGameSound)
            {
                case EndGameData.EndGameSound.Play_WinApplause: { return AK.EVENTS.PLAY_WINAPPLAUSE; }
                case EndGameData.EndGameSound.Play_WinCamSwoosh: { return AK.EVENTS.PLAY_WINCAMSWOOSH; }
                case EndGameData.EndGameSound.Play_WinCamSwooshShort: { return AK.EVENTS.PLAY_WINCAMSWOOSHSHORT; }
                case EndGameData.EndGameSound.None: 
                {
                    //do nothing
                    break;
                }
                default:
                {
                    Debug.LogErrorFormat("EndGameManager::GetAKSoundFromEndGameSoundType - Could not get sound for EndGameSound type '{0}'", endGameSound.ToString());
                    break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Chooses the taunt trigger: the deluxe taunt takes priority over the unlocked taunt, and
        /// when neither applies no trigger is set.
        /// </summary>
        private void PlayWinnerAnimation()
        {
            if(debug) { DebugLog.Log(this, "PlayWinnerAnimation"); }

            if (endGameData == null)
            {
                DebugLog.LogError(this, "PlayWinnerAnimation - endGameData was null.");
                return;
            }
            if (endGameData.EndGameCharacterObj == null)
            {
                DebugLog.LogError(this, "PlayWinnerAnimation - Winning Character Pos Game Object is Invalid!");
                return;
            }

            // The Animator is looked up on the anchor itself, not on the spawned model; without
            // one, nothing plays.
            Animator animator = endGameData.EndGameCharacterObj.GetComponent<Animator>();
            if (animator != null)
            {
                // Play animation - check if DLC
                if (WinnerHasDeluxeSkin())
                {
                    if (debug) { DebugLog.Log(this, "PlayWinnerAnimation - Deluxe Taunt"); }

                    animator.SetTrigger(VictoryDeluxeTauntTriggerHash);
                }
                else if (WinnerHasUnlockedTaunt())
                {
                    if (debug) { DebugLog.Log(this, "PlayWinnerAnimation - Unlocked Taunt"); }

                    animator.SetTrigger(VictoryTauntTriggerHash);
                }
                else
                {
                    if (debug) { DebugLog.Log(this, "PlayWinnerAnimation - Normal Taunt"); }
                }
            }
        }

        /// <summary>
        /// Plays the win voice through the EndGameCharacter component under the anchor; it looks
        /// the winner up again on each call and does nothing if the model, the player or its
        /// PlayerCharacter is missing.
        /// </summary>
        private void PlayWinnerAudio()
        {
            if (endGameData == null)
            {
                DebugLog.LogError(this, "PlayWinnerAudio - endGameData was null.");
                return;
            }

            //check if we have a valid winning character (this could have been cleared already)
            if (winningCharacter != null)
            {
                uint winnerId = RewardManager.Instance.GetPlayerWithHighestScore();

                XPlayer winner = PlayerManager.Instance.GetPlayerByNetId(winnerId);

                if (winner != null)
                {
                    PlayerCharacter winnerCharacter = Utility.GetComponentForType<PlayerCharacter>(winner.gameObject);

                    if (winnerCharacter != null)
                    {
                        EndGameCharacter endGameCharacter = endGameData.EndGameCharacterObj.GetComponentInChildren<EndGameCharacter>();
                        if (endGameCharacter != null)
                        {
                            endGameCharacter.PlaySound(AK.EVENTS.PLAY_PLAYERWIN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tears down the showcase built by SetupWinner; because the flag is cleared first,
        /// Terminate and the hide event together run it only once.
        /// </summary>
        private void HideWinner()
        {
            if(debug) { DebugLog.Log(this, "HideWinner"); }

            if (winnerShown)
            {
                winnerShown = false;

                // The anchor is hidden and the camera switched back before anything is destroyed;
                // the camera path also stops the coroutine and restores depth of field.
                EnableWinnerCharacter(false);
                EnableWinnerCamera(false);

                Destroy(winningCharacter);

                if (endGameData == null)
                {
                    DebugLog.LogError(this, "HideWinner - endGameData was null.");
                    return;
                }
                if (endGameData.EndGameCharacterObj == null)
                {
                    DebugLog.LogError(this, "HideWinner - Winning Character Pos Game Object is Invalid!");
                    // Even when there is no anchor, the spawned prefab is still destroyed.
                    Destroy(endGameData.gameObject);
                    return;
                }

                // The Animator component is removed from the anchor before the prefab object
                // itself is destroyed.
                Animator animator = endGameData.EndGameCharacterObj.GetComponent<Animator>();
                if(animator != null)
                {
                    Destroy(animator);
                }
                
                Destroy(endGameData.gameObject);
            }
        }
        
        private void ShowWinnerText()
        {
        }

        private void ShowScores()
        {
            if(debug) { DebugLog.Log(this, "ShowScores"); }

            if(NetworkServer.active)
            {
                // If server then also start so server and client are in sync
                // This is entirely based on the client though where the timer is (ServerTimerFlow will not change scenes if this is a listen server)
                UINetworkManager.Instance.ServerUIButtonClick(UISceneButton.UISceneButtonType.ScoreBoardScreen, false);
            }

            // Every instance, server or client, raises the scoreboard timer event with
            // ShowScoresDuration seconds.
            EventHandler.ExecuteEvent<float>(Events.GetEventIDString(EventID.EndGameStartScoreBoardTimer), ShowScoresDuration);
        }

        private void HideScores()
        {
            if (NetworkClient.active)
            {
                if (debug) { DebugLog.Log(this, "HideScores"); }

                // Only clients close the score panel, through the UI scene manager.
                UISceneManager.Instance.ChangeSceneBasedOnButtonType(UISceneButton.UISceneButtonType.ScorePanelClose);
            }
        }

        private void ShowGameOver()
        {
            if(debug) { DebugLog.Log(this, "ShowGameOver"); }

            // Ensure it can't be turned on again during the replay time
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HudCautionHide));
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HideHint));
        }

        /// <summary>
        /// Wraps PlayWinnerAnimation, which holds all of the checks.
        /// </summary>
        private void PlayWinnerAnim()
        {
            if (debug) { DebugLog.Log(this, "PlayWinnerAnim"); }

            // Play animation
            PlayWinnerAnimation();
        }

        private void InitialiseConCommands()
        {
        }

        private void UnregisterConCommands()
        {
        }

        /// <summary>
        /// Updates local statistics each time a winner is shown: every client counts a game played,
        /// and only the winning client counts the win, the per-character win and, with zero
        /// recorded deaths, the no-deaths achievement.
        /// </summary>
        void CheckAchievements()
        {
            AchievementsManager.Instance.AddToStatistic(Statistics.game_played, 1, false);

            uint playerHighestID = RewardManager.Instance.GetPlayerWithHighestScore();

            // The local player wins only if its id equals the highest scorer's network id, so in
            // this branch winnerCharacterType is the local player's own character.
            if(PlayerManager.Instance.LocalPlayerID == playerHighestID)
            {
                AchievementsManager.Instance.AddToStatistic(Statistics.game_win, 1, false);

                // Character types not listed here log an error and add no character-specific win.
                switch (winnerCharacterType)
                {
                    case CharacterType.Admiral: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_admiral, 1, false); break; }
                    case CharacterType.Assassin: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_assassin, 1, false); break; }
                    case CharacterType.Brute: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_brute, 1, false); break; }
                    case CharacterType.Dodger: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_dodger, 1, false); break; }
                    case CharacterType.Doxy: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_doxy, 1, false); break; }
                    case CharacterType.Duchess: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_duchess, 1, false); break; }
                    case CharacterType.Prince: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_prince, 1, false); break; }
                    case CharacterType.Tracker: { AchievementsManager.Instance.AddToStatistic(Statistics.game_win_tracker, 1, false); break; }
                    default:
                        {
                            Debug.LogErrorFormat("EndGameManager::CheckAchievements - winnerCharacterType ({0}) is not handled.", winnerCharacterType);
                            break;
                        }
                }

                // Skipped entirely when no GameStatsManager instance exists.
                if (GameStatsManager.Instance != null && GameStatsManager.Instance.GetPlayerDeaths(playerHighestID) == 0)
                {
                    AchievementsManager.Instance.UnlockAchievement(Achievements.WIN_GAME_NODEATHS);
                }
            }

            // Pending statistics are uploaded whether or not the local player won.
            StatsManager.Instance.UploadAllDirtyStats();
        }
    }
}

/*
 * Handles a player's death and respawn on the server and replays each respawn on the clients. The
 * server listens for the object's Die and Spawn events. A death starts a delayed Spawn and, if
 * enabled, asks the dying player's client to show the scoreboard. Spawn picks a location through
 * SpawnLocationManager's static fields, applies it with SpawnLocal and sends RpcSpawn so that
 * non-host clients do the same. SpawnLocal fades the screen around the move for the local human
 * player only and moves every other player at once. RespawnLocal performs the move and raises the
 * respawn events, but not once the game's winner is shown.
 */
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Networking;
using ProjectX.UI;
using Opsive.ThirdPersonController;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;

namespace ProjectX.Player
{
    public class PlayerRespawn : NetworkBehaviour
    {

        /// <summary>
        /// When set, each step is traced through DebugLog.
        /// </summary>
        public bool debug = false;

        [Tooltip("Waits the specified amount of time before respawning.")]
        [SerializeField] private float m_RespawnTime = 3;
        /// <summary>
        /// This is passed to RespawnAfterFade as waitTime. With the defaults, the HUD fades down
        /// over 0.3 s, holds until 0.5 s, and then fades up over 0.3 s while the player is moved.
        /// </summary>
        [SerializeField] [Tooltip("Waits the specified amount of time during fade before respawning.")] private float m_RespawnFadeTime = 0.5f;
        /// <summary>
        /// This is the fade duration for both fade coroutines. After an instant spawn it is also
        /// the pause before the whole screen fades up.
        /// </summary>
        [SerializeField] [Tooltip("Time to fade during respawn.")] private float m_RespawnFadeWaitTime = 0.3f;

        [Header("Death Scoreboard Values")]
        [SerializeField]
        [Tooltip("Should we show the scoreboard each time the player dies?")]
        private bool showScoreboardAfterDeath = true;
        [SerializeField]
        [Tooltip("After death, how long should we wait before showing the scoreboard?")]
        private float scoreboardShowDelay = 1.0f;
        [SerializeField]
        [Tooltip("How long should the scoreboard be on screen for?")]
        private float scoreboardShowDuration = 4.0f;

        private XCharacterMovement charMovement;
        /// <summary>
        /// This component is optional. When present, it supplies the spawn index for objects
        /// without a client connection and receives the respawn pose.
        /// </summary>
        private XBotPlayer botPlayer;
        /// <summary>
        /// Handles to the pending coroutines are kept so that a new death or spawn can cancel the
        /// old one and OnDestroy can stop both.
        /// </summary>
        private Coroutine respawnAfterDelayCR = null;
        private Coroutine respawnFadeCR = null;

        #region MonoBehaviour FUNCTIONS

        private void Awake()
        {
            charMovement = GetComponent<XCharacterMovement>();
            botPlayer = GetComponent<XBotPlayer>();
        }

        /// <summary>
        /// Death and spawn handling is registered only here, so OnDeath, OnSpawn and the delayed
        /// Spawn run only on the server.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();
            EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.RegisterEvent<bool>(gameObject, Events.GetEventIDString(EventID.Spawn), OnSpawn);
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.UnregisterEvent<bool>(gameObject, Events.GetEventIDString(EventID.Spawn), OnSpawn);
            if (respawnAfterDelayCR != null)
            {
                StopCoroutine(respawnAfterDelayCR);
                respawnAfterDelayCR = null;
            }
            if (respawnFadeCR != null)
            {
                StopCoroutine(respawnFadeCR);
                respawnFadeCR = null;
            }
        }
        #endregion

        #region Respawn or Spawn??
        private void OnDeath(KillData killData)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("OnDeath - Respawning in {0} seconds", m_RespawnTime));
            }

            // A second death before the respawn restarts the timer. For example, dying at 0 s with
            // a 3 s delay and then hitting a death trigger at 1 s respawns the player at 1 s, not
            // 3 s.
            if (respawnAfterDelayCR != null)
            {
                StopCoroutine(respawnAfterDelayCR);
            }

            if (killData.killType == KillType.KILL_DEATH_TRIGGER)
            {
                respawnAfterDelayCR = StartCoroutine(RespawnAfterDelay(0));
            }
            else
            {
                respawnAfterDelayCR = StartCoroutine(RespawnAfterDelay(m_RespawnTime));

                if(showScoreboardAfterDeath)
                {
                    // On the server, isLocalPlayer is true only for the host's own player, which
                    // shows the scoreboard directly. Any other player is reached through the RPC.
                    if (isLocalPlayer)
                    {
                        ClientShowScoreboardAfterDeath();
                    }
                    else
                    {
                        RpcShowScoreboardAfterDeath(killData.deceasedID);
                    }
                }
            }
        }

        [ClientRpc]
        private void RpcShowScoreboardAfterDeath(uint playerID)
        {
            // The RPC reaches every client, so each client compares the deceased ID with its own
            // local player, and only the match shows the scoreboard.
            if (Singleton<PlayerManager>.Instance.LocalPlayerID == playerID)
            {
                ClientShowScoreboardAfterDeath();
            }
        }

        [Client]
        private void ClientShowScoreboardAfterDeath()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.Player.PlayerRespawn::ClientShowScoreboardAfterDeath()' called on server");
                return;
            }
            StartCoroutine(ShowScoreboardAfterDeath());
        }

        /// <summary>
        /// This runs only on the dying player's client. It waits scoreboardShowDelay (1 s by
        /// default), then asks the HUD to show the scoreboard for scoreboardShowDuration (4 s).
        /// </summary>
        private IEnumerator ShowScoreboardAfterDeath()
        {
            yield return new WaitForSeconds(scoreboardShowDelay);
            // The check is repeated after the delay so the scoreboard does not cover the winner
            // screen. If no EndGameManager exists, no scoreboard is shown.
            if (EndGameManager.Instance != null && !EndGameManager.Instance.IsWinnerShown)
            {
                EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ShowHudScoreBoard), scoreboardShowDuration);
            }
        }

        private IEnumerator RespawnAfterDelay(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            Spawn();

            // The handle is cleared after Spawn so that OnDeath sees no pending respawn.
            respawnAfterDelayCR = null;
        }

        /// <summary>
        /// The flag marks a player joining a game in progress, which takes the instant path in
        /// Spawn.
        /// </summary>
        private void OnSpawn(bool joinGameInProgress)
        {
            if (debug)
            {
                DebugLog.Log(this, "OnSpawn");
            }
            Spawn(joinGameInProgress);
        }

        [Server]
        private void Spawn(bool joinGameInProgress = false)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.Player.PlayerRespawn::Spawn(System.Boolean)' called on client");
                return;
            }

            // SpawnLocationManager takes its inputs from static fields, so they are set just
            // before GetSpawnLocation. The index is a human player's connection id, a bot's own
            // index, or 0 for anything else.
            if (connectionToClient != null)
            {
                SpawnLocationManager.debugSpawnSequenceIndex = connectionToClient.connectionId;
            }
            else if (botPlayer != null)
            {
                SpawnLocationManager.debugSpawnSequenceIndex = botPlayer.DebugSpawnSequenceIndex;
            }
            else
            {
                SpawnLocationManager.debugSpawnSequenceIndex = 0;
            }

            SpawnLocationManager.currentPlayerObject = gameObject;
            SpawnLocation spawnLoc = SpawnLocationManager.GetSpawnLocation();
            if (spawnLoc == null)
            {
                Debug.LogError("No Spawn Location Found!!");
                return;
            }
            SpawnLocationManager.debugSpawnSequenceIndex = 0; // reset this value after use
            SpawnLocationManager.currentPlayerObject = null;

            // Spawns that respawn all players at once, or that bring in a player joining mid-game,
            // skip the fade-down sequence.
            bool instantaniousSpawn = SpawnLocationManager.respawningAllPlayers || joinGameInProgress;

            // Spawn this client locally
            SpawnLocal(spawnLoc.transform.position, spawnLoc.transform.rotation, instantaniousSpawn, spawnLoc.Vignette);
            // Send RPC to inform client we are spawning them
            NetworkInstanceId spawnLocID = spawnLoc.Vignette.netId;
            // The vignette is sent as its network id, and each client resolves that id back to its
            // own local object.
            RpcSpawn(spawnLoc.transform.position, spawnLoc.transform.rotation, instantaniousSpawn, spawnLocID);
        }

        [ClientRpc]
        private void RpcSpawn(Vector3 position, Quaternion rotation, bool instantaniousSpawn, NetworkInstanceId vignetteInteractableID)
        {
            // The host already ran SpawnLocal inside Spawn, and this guard keeps it from
            // respawning a second time.
            if (!isServer)
            {
                // If the id is not found, or the object is not a VignetteInteractable, the error
                // is logged and this client does not move the player.
                GameObject spawnObj = UNetManager.Instance.FindLocalObject(vignetteInteractableID);
                if (spawnObj != null)
                {
                    VignetteInteractable vignetteInteractable = Utility.GetComponentForType<VignetteInteractable>(spawnObj);
                    if (vignetteInteractable != null)
                    {
                        SpawnLocal(position, rotation, instantaniousSpawn, vignetteInteractable);
                    }
                    else
                    {
                        Debug.LogErrorFormat(gameObject, "PlayerRespawn::RpcSpawn - Object with ID {0} is not a VignetteInteractable! Cannot respawn {1}!", vignetteInteractableID.Value, name);
                    }
                }
                else
                {
                    Debug.LogErrorFormat(gameObject, "PlayerRespawn::RpcSpawn - Failed to find local object with ID {0}! Cannot respawn {1}!", vignetteInteractableID.Value, name);
                }
            }
        }
        #endregion

        #region Respawn FUNCTIONS

        private void SpawnLocal(Vector3 position, Quaternion rotation, bool instantaniousSpawn, VignetteInteractable vignetteInteractable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("SpawnLocal - Pos: {0}", position.ToString()));
            }

            // if we should spawn instantaniously, remove the fade in
            XPlayer xPlayer = Utility.GetComponentForType<XPlayer>(gameObject);
            // Only the local human player gets a screen fade. Remote copies and AI-controlled
            // players are moved right away.
            if ((xPlayer != null) && xPlayer.isLocalPlayer && !xPlayer.IsAIControlled)
            {
                // A new spawn cancels any fade still running, so two sequences never both respawn
                // the player.
                if(respawnFadeCR != null)
                {
                    StopCoroutine(respawnFadeCR);
                }
                if (instantaniousSpawn)
                {
                    respawnFadeCR = StartCoroutine(RespawnAndRemoveStartFade(position, rotation, m_RespawnFadeWaitTime, vignetteInteractable));
                }
                else
                {
                    // RespawnAfterFade takes m_RespawnFadeTime as its waitTime and
                    // m_RespawnFadeWaitTime as its fadeTime, in that order.
                    respawnFadeCR = StartCoroutine(RespawnAfterFade(position, rotation, m_RespawnFadeTime, m_RespawnFadeWaitTime, vignetteInteractable));
                }
            }
            else
            { 
                RespawnLocal(position, rotation, vignetteInteractable);
            }
        }


        private void PrepareForRespawnLocal()
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("PrepareForRespawnLocal"));
            }

            // it is important to prepare the CharMovement for respawn so
            // it can put the player in the correct state to prevent a double death message
            // from his animation state when he fades back into the game.
            if (charMovement != null)
            {
                charMovement.PrepareForRespawn();
            }
        }


        private void RespawnLocal(Vector3 position, Quaternion rotation, VignetteInteractable vignetteInteractable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("ReSpawnLocal - Pos: {0}", position.ToString()));
            }

            // Check for end of game
            if (EndGameManager.Instance != null && !EndGameManager.Instance.IsWinnerShown)
            {
                if (charMovement != null)
                {
                    // The character movement and the bot controller each receive the new pose when
                    // present, before OnRespawn is raised.
                    charMovement.Respawn(position, rotation);
                }

                if (botPlayer != null)
                {
                    botPlayer.Respawn(position, rotation);
                }

                EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn));

                // This is basically a hack to get bots to turn on their vignette in Adventure maps
                if (vignetteInteractable != null)
                {
                    EventHandler.ExecuteEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.InteractableAreaEnter), vignetteInteractable);
                }
            }
        }


        private IEnumerator RespawnAfterFade(Vector3 position, Quaternion rotation, float waitTime, float fadeTime, VignetteInteractable vignetteInteractable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("RespawnAfterFade - Fade Down - Wait Time: {0}, Fade Time: {1}", waitTime, fadeTime));
            }
            
            // Check for end of game
            if (EndGameManager.Instance != null && !EndGameManager.Instance.IsWinnerShown)
            {
                EventHandler.ExecuteEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.FadeUIReset), FadeID.FadeHUD);
                EventHandler.ExecuteEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.FadeUIDown), fadeTime, FadeID.FadeHUD);

                PrepareForRespawnLocal();

                yield return new WaitForSeconds(waitTime);

                if (debug)
                {
                    DebugLog.Log(this, string.Format("RespawnAfterFade - Fade Up"));
                }

                // The fade-up starts in the same frame as the move, so the player reappears while
                // the HUD fades back in.
                EventHandler.ExecuteEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.FadeUIUp), fadeTime, FadeID.FadeHUD);

                RespawnLocal(position, rotation, vignetteInteractable);
                respawnFadeCR = null;
            }
        }


        private IEnumerator RespawnAndRemoveStartFade(Vector3 position, Quaternion rotation, float fadeTime, VignetteInteractable vignetteInteractable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("RespawnAndRemoveStartFade - Fade Time: {0}", fadeTime));
            }

            if (debug)
            {
                DebugLog.Log(this, string.Format("RespawnAndRemoveStartFade - Fade Up"));
            }

            // Ok we must wait until the Network Manager is done fading INTO the scene so we can immediatly fade out the player
            // alternativly we could subsribe to the event, but it seems very brittle to wait on a one shot event when a coroutine can
            // deal with this a little more gracefully.
            WaitForSeconds interval = new WaitForSeconds(0.1f);
            // The state is polled every 0.1 s. With no UINetworkManager, the wait is skipped
            // entirely.
            if (UINetworkManager.Instance != null)
            {
                while (UINetworkManager.Instance.FadingOutOfScene)
                {
                    // wait for it to finish
                    yield return interval;
                }
            }
            
            // Here the player is moved first, and the screen stays as it is for fadeTime before
            // everything, not only the HUD, fades up.
            RespawnLocal(position, rotation, vignetteInteractable);

            yield return new WaitForSeconds(fadeTime);

            EventHandler.ExecuteEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.FadeUIUp), fadeTime, FadeID.FadeAll);

            respawnFadeCR = null;

            // set fading out game off, this shouldn't be needed but we did have a bug with it not being reset?
            if (UINetworkManager.Instance != null)
            {
                UINetworkManager.Instance.SetFadingIntoGame(true);
            }
        }
        #endregion
    }
}

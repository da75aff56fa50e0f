/*
 * Keeps one networked lobby record per player, built on UNet's NetworkBehaviour. When the owning
 * client gains authority, it sends its name, Steam ID and level to the server through commands.
 * The server stores them in SyncVars, which replicate to every client, and there the hooks raise
 * EventHandler events and tell LobbyNetworkManager the data changed. Ready state is flipped either
 * directly on the server or through a command. If a remote player becomes ready while a game is
 * running, that player is started into it. Scene and level-loaded flags live only on the server
 * copy and can lead to a disconnect.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using ProjectX.PlayerXP;
using ProjectX.Ratings;
using ProjectX.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using ProjectX.Networking;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using ProjectX.Data;

namespace ProjectX
{
	public class LobbyPlayerData : NetworkBehaviour
	{
		/// <summary>
		/// Static, so one switch turns detailed logging on or off for every instance.
		/// </summary>
		public static bool debug;

		/// <summary>
		/// In UNet a SyncVar hook replaces the automatic assignment on clients, which is why each
		/// hook below writes its own field before using it.
		/// </summary>
		[SyncVar( hook = "OnOwnerPlayerIDChanged" )]
		private uint ownerPlayerID;

		[SyncVar( hook = "OnPlayerNameChanged" )]
		private string playerName = string.Empty;

		[SyncVar( hook = "OnPlayerLevelChanged" )]
		private int playerLevel = 1;

		[SyncVar( hook = "OnReadyChanged" )]
		private bool isReady;

		/// <summary>
		/// Has no hook, so the Steam ID event is raised only on the server, in CmdSetPlayerSteamID.
		/// </summary>
		[SyncVar]
		private ulong playerSteamID;

		/// <summary>
		/// Not synced: it is written by commands, so it is meaningful only on the server copy of
		/// this object.
		/// </summary>
		private bool inLobbyScene;

        /// <summary>
        /// Starts true so that CmdShowingLobbyScene does not disconnect a player before any
        /// CmdSetLevelLoaded(false) has arrived.
        /// </summary>
        private bool levelLoaded = true;

		private int clientConnectionID;

		private float gameTimeRemainingOnJoin;

		public ulong PlayerSteamID
		{
			get { return playerSteamID; }
		}

		public bool InLobbyScene
		{
			get { return inLobbyScene; }
		}

		public bool LevelLoaded
		{
			get { return levelLoaded; }
			set { levelLoaded = value; }
		}

		public uint OwnerPlayerID
		{
			get { return ownerPlayerID; }
		}

		public string PlayerName
		{
			get { return playerName; }
		}

		public int PlayerLevel
		{
			get { return playerLevel; }
		}

		public bool IsReady
		{
			get { return isReady; }
		}

		public int ClientConnectionID
		{
			get { return clientConnectionID; }
			set { clientConnectionID = value; }
		}

		public float GameTimeRemainingOnJoin
		{
			get { return gameTimeRemainingOnJoin; }
		}

		#region Unity Overrides

		/// <summary>
		/// OnStartAuthority also calls SetClientPlayerData, so the owning client can register
		/// itself twice; this call just makes it happen as early as possible.
		/// </summary>
		public override void OnStartClient()
		{
			if( debug )
			{
				DebugLog.Log( this, string.Format( "OnStartClient - ownerPlayerID: {0}, playerName: {1}, hasAuthority: {2}", ownerPlayerID, playerName, hasAuthority ) );
			}

			base.OnStartClient();

			// Setup players as early as possible
			if( LobbyNetworkManager.Instance != null &&
				hasAuthority )
			{
				LobbyNetworkManager.Instance.SetClientPlayerData( this );
			}
		}

		/// <summary>
		/// isReady is a SyncVar, so setting it here makes late joiners start out ready on every
		/// client.
		/// </summary>
		public override void OnStartServer()
		{
			base.OnStartServer();

			// if lobby final countdown then we will allow anyone who joins (before time runs out hopefully) to do so in ready state
			if( GameManager.Instance.LobbyFinalCountdown() )
			{
				isReady = true;
			}
		}

		/// <summary>
		/// Raises the name and level events for values that were already present when the object
		/// started, so listeners do not wait for a later change.
		/// </summary>
		private void Start()
		{
			if( debug )
			{
				DebugLog.Log( this, string.Format( "Start - ownerPlayerID: {0}, playerName: {1}", ownerPlayerID, playerName ) );
			}

			if( LobbyNetworkManager.Instance != null )
			{
				LobbyNetworkManager.Instance.OnCreatePlayerData( this );
				
				// By default we move player data under the NetworkManager GameObject
				// This can be overridden after data and player object exist
				transform.SetParent( LobbyNetworkManager.Instance.transform );

				if ( !string.IsNullOrEmpty( playerName ) )
				{
					// An empty name raises no event and only logs a warning when debug is on.
					EventHandler.ExecuteEvent<uint, string>( Events.GetEventIDString( EventID.PlayerNameSet ), ownerPlayerID, playerName );
				}
				else if ( debug )
				{
					DebugLog.LogWarning( this, "Start - playerName is NULL or Empty!" );
				}

				EventHandler.ExecuteEvent<uint, int>( Events.GetEventIDString( EventID.LevelChanged ), ownerPlayerID, playerLevel );
			}
			else if( debug )
			{
				DebugLog.LogWarning( this, "Start - LobbyNetworkManager.Instance is NULL!" );
			}
		}

		/// <summary>
		/// Unregisters from the manager, which is the counterpart of OnCreatePlayerData in Start.
		/// </summary>
		private void OnDestroy()
		{
			if( LobbyNetworkManager.Instance != null )
			{
				LobbyNetworkManager.Instance.OnRemovePlayerData( this );
			}
		}

		/// <summary>
		/// connectionToClient is set on the server or host side and connectionToServer on a remote
		/// client, so exactly one of them normally supplies the ID.
		/// </summary>
		public override void OnStartAuthority()
		{
			base.OnStartAuthority();

			// get the connection ID we are using
			if( connectionToClient != null )
			{
				clientConnectionID = connectionToClient.connectionId;
			}
			else if( connectionToServer != null )
			{
				clientConnectionID = connectionToServer.connectionId;
			}

			// set all the data
			if( hasAuthority &&
				LobbyNetworkManager.Instance != null )
			{
				// Sends the name, Steam ID and level commands before registering with the manager.
				ClientSetPlayerName();
				ClientSetPlayerSteamID();
				ClientSetPlayerLevel();

				LobbyNetworkManager.Instance.SetClientPlayerData( this );
			}
		}
		#endregion

		/// <summary>
		/// The Server attribute makes this run only where the server is active.
		/// </summary>
		[Server]
		public void SetOwnerPlayerID( uint owner)
		{
			if ( debug )
			{
				DebugLog.Log( this, string.Format( "SetOwnerPlayerID: {0}", owner ) );
			}

			ownerPlayerID = owner;
		}

		[Server]
		private void LoadSeasonDataAsync()
		{
			// A zero Steam ID means CmdSetPlayerSteamID has not stored one yet, so the load is
			// refused.
			if ( 0 == playerSteamID )
			{
				Debug.LogErrorFormat( "LobbyPlayerData::LoadSeasonDataAsync - LobbyPlayerData for player {0} cannot fetch their season data as their steam ID is not yet set!", ownerPlayerID );
				return;
			}

			if( PlayerRatingManager.Instance == null )
			{
				Debug.LogErrorFormat( "LobbyPlayerData::LoadSeasonDataAsync - LobbyPlayerData for player {0} (steamID: {1}) cannot fetch their season data as the PlayerRatingManager is null!", ownerPlayerID, playerSteamID );
				return;
			}

			PlayerRatingManager.Instance.LoadPlayerSeasonDataAsync( playerSteamID );
		}
		
		private void OnOwnerPlayerIDChanged(uint newOwnerPlayerID)
		{
			if( debug )
			{
				DebugLog.Log( this, string.Format( "OnOwnerPlayerIDChanged: {0}", newOwnerPlayerID ) );
			}

			ownerPlayerID = newOwnerPlayerID;
		}

		private void OnPlayerNameChanged(string setPlayerName)
		{
			if( debug )
			{
				DebugLog.Log( this, string.Format( "OnPlayerNameChanged: {0}", setPlayerName ) );
			}

			// Assign first so that the event and PlayerDataChanged both see the new name.
			playerName = setPlayerName;

			EventHandler.ExecuteEvent<uint, string>( Events.GetEventIDString( EventID.PlayerNameSet ), ownerPlayerID, playerName );
			LobbyNetworkManager.Instance.PlayerDataChanged();
		}

		private void OnPlayerLevelChanged(int setPlayerLevel)
		{
			playerLevel = setPlayerLevel;

			EventHandler.ExecuteEvent<uint, int>( Events.GetEventIDString( EventID.LevelChanged ), ownerPlayerID, playerLevel );
			LobbyNetworkManager.Instance.PlayerDataChanged();
		}


		/// <summary>
		/// The event fires only when the incoming value differs from the stored one, so an
		/// unchanged value raises nothing.
		/// </summary>
		private void OnReadyChanged(bool setIsReady)
		{
			if (isReady != setIsReady)
			{
				isReady = setIsReady;
				EventHandler.ExecuteEvent<uint, bool>( Events.GetEventIDString( EventID.ReadyStateChanged ), OwnerPlayerID, IsReady );
			}
		}

		#region Client Commands
		// Called at the time we assign us as local client, need to set to server our name
		[Client]
		public void ClientSetPlayerName()
		{
			// A configured name in GameConfig takes precedence; the Steam persona name is the
			// fallback.
			if (!string.IsNullOrEmpty(Singleton<GameConfig>.Instance.playerName))
			{
				CmdSetPlayerName(Singleton<GameConfig>.Instance.playerName);
				return;
			}
			CmdSetPlayerName( Steamworks.SteamFriends.GetPersonaName() );
		}

		[Command]
		private void CmdSetPlayerName(string setPlayerName)
		{
			// Assigning the SyncVar on the server replicates the name to all clients. The join
			// message is logged only for a non-AI player whose net ID matches ownerPlayerID.
			playerName = setPlayerName;
			
			// give feedback
			XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId( ownerPlayerID );

			if ( player != null && !player.IsAIControlled )
			{
				string message = string.Format( "{0} has joined the game.", playerName );
				UConsole.LogSuccess( message );
			}
		}

		[Client]
		public void ClientSetPlayerSteamID()
		{
			// Prefers a nonzero Steam ID from GameConfig, then the live Steam user. If neither is
			// available, no command is sent and playerSteamID stays 0.
			if (Singleton<GameConfig>.Instance.playerSteamID > 0ul)
			{
				CmdSetPlayerSteamID(Singleton<GameConfig>.Instance.playerSteamID);
			}
			else if ( SteamManager.Initialized )
			{
				CmdSetPlayerSteamID( Steamworks.SteamUser.GetSteamID().m_SteamID );
			}
		}

		[Command]
		private void CmdSetPlayerSteamID(ulong setPlayerSteamID)
		{
			playerSteamID = setPlayerSteamID;
			EventHandler.ExecuteEvent<uint, ulong>( Events.GetEventIDString( EventID.PlayerSteamIDSet ), ownerPlayerID, playerSteamID );
			// Season data is loaded only in quick-play games, and only after the Steam ID has been
			// stored, because LoadSeasonDataAsync needs it.
			if ( UNetManager.Instance.IsQuickPlayGame() )
			{
				LoadSeasonDataAsync();
            }
        }

        [Client]
		public void ClientSetPlayerLevel()
		{
			CmdSetPlayerLevel( Singleton<PlayerXPManager>.Instance.GetPlayerLevel() );
		}

		[Command]
		private void CmdSetPlayerLevel(int setPlayerlevel)
		{
			playerLevel = setPlayerlevel;
		}

		#endregion

		/// <summary>
		/// A host or server flips the state directly, while a remote client asks the server through
		/// CmdToggleIsReady.
		/// </summary>
		public void ToggleIsReady()
		{
			if (NetworkServer.active)
			{
				ServerToggleIsReady();
			}
			else
			{
				CmdToggleIsReady();
			}
		}

		#region Server Commands

		[Server]
		private void ServerToggleIsReady()
		{
			// Example: isReady goes from false to true for a remote player's object (no authority
			// on the server) while IsGameRunning is true, so RpcStartGame is sent and
			// PlayerReadyToJoinGameInProgress is raised. The host's own object has authority and
			// skips this branch.
			isReady = !isReady;

			if ( !hasAuthority && isReady && GameManager.Instance != null && GameManager.Instance.IsGameRunning() )
			{
				// if we are not connecting to the server (which is also a client)
				// and therefore not about to transition to an active game
				// and the server is with a running game
				// and we are ready
				// then we should auto play (server will have to correct any dodgy data it doesn't like)
				RpcStartGame();

				EventHandler.ExecuteEvent<uint>( Events.GetEventIDString( EventID.PlayerReadyToJoinGameInProgress ), ownerPlayerID );
			}
		}

		[Command]
		private void CmdToggleIsReady()
		{
			ServerToggleIsReady();
		}
		#endregion

		#region Client RPCs

		/// <summary>
		/// Runs on every client's copy of this object; the hasAuthority check limits it to the
		/// player it belongs to.
		/// </summary>
		[ClientRpc]
		private void RpcStartGame()
		{
			if ( hasAuthority )
			{
				UINetworkManager.Instance.ClientUIButtonClick( SELDELOR.UI.SceneManagement.UISceneButton.UISceneButtonType.Play, true );
                LobbyNetworkManager.Instance.ClientStartGame();
            }
        }
        #endregion
        
		/// <summary>
		/// Only the owning client acts on RpcDisconnect, so this disconnects just this player.
		/// </summary>
		[Server]
		internal void Disconnect()
		{
			RpcDisconnect();
		}

		[ClientRpc]
		private void RpcDisconnect()
		{
			if( hasAuthority )
			{
				UNetManager.Instance.ShutDownNetwork( true, false );
			}
		}

		/// <summary>
		/// Forwards the player ID to the timer manager when one exists; otherwise the call does
		/// nothing.
		/// </summary>
		[Command]
		public void CmdUpdateTimers(uint playerID)
		{
			if( TimerNetworkManager.Instance != null )
			{
				TimerNetworkManager.Instance.ServerUpdateTimers( playerID );
			}
		}

		[Command]
		public void CmdSetInLobbyScene(bool state)
		{
			if( debug )
			{
				DebugLog.Log( this, string.Format( "CmdSetInLobbyScene: {0}", state ) );
			}

			// Example: state false with a GameCountdown timer whose TimeRemaining is 95.5 stores
			// 95.5. State true resets the value to 0.
			inLobbyScene = state;

			if( !inLobbyScene )
			{
				// Get game countdown timer
				if( TimerNetworkManager.Instance != null )
				{
					TimerInfo gameCountdown;
					if( TimerNetworkManager.Instance.GetTimer( TimerInfo.TimerID.GameCountdown, out gameCountdown ) )
					{
						gameTimeRemainingOnJoin = (float) gameCountdown.TimeRemaining;

						if ( debug ) Debug.LogFormat( "LobbyPlayerData::CmdSetInLobbyScene - player {0} (steam ID {1}) gameTimeRemainingOnJoin set to {2}, inLobbyScene = {3}", ownerPlayerID, playerSteamID, gameTimeRemainingOnJoin, inLobbyScene );
					}
					// On server people may join and have no countdown
					else
					{
						// No countdown was found, so gameTimeRemainingOnJoin keeps its previous
						// value.
						Debug.LogErrorFormat( "LobbyPlayerData::CmdSetInLobbyScene - No game countdown timer? Player {0}", ownerPlayerID );
					}
				}
				else
				{
					Debug.LogErrorFormat( "LobbyPlayerData::CmdSetInLobbyScene - No TimerNetworkManager? Player {0}", ownerPlayerID );
				}
            }
			else
			{
				// In lobby we don't need this info for this player
				gameTimeRemainingOnJoin = 0;

                if ( debug ) Debug.LogFormat( "LobbyPlayerData::CmdSetInLobbyScene - player {0} (steam ID {1}) gameTimeRemainingOnJoin set to {2}, inLobbyScene = {3}", ownerPlayerID, playerSteamID, gameTimeRemainingOnJoin, inLobbyScene );
            }
		}

		[Command]
		public void CmdShowingLobbyScene(bool state)
		{
			// Only the combination of showing the lobby while levelLoaded is false triggers
			// Disconnect; a false state does nothing.
			if ( state && !levelLoaded )
			{
				// player is in lobby scene, but doesn't have level loaded, player is in an invalid state
				// this probably happened because the server ended a game between levels - ignore this request and disconnect
				Disconnect();
            }
        }
        /// <summary>
        /// Sets the server copy of the flag that CmdShowingLobbyScene checks.
        /// </summary>
        [Command]
		public void CmdSetLevelLoaded( bool loaded )
		{
            if( debug )
            {
                DebugLog.Log( this, string.Format( "CmdSetLevelLoaded: {0}", loaded ) );
            }

            levelLoaded = loaded;
		}

    }

}

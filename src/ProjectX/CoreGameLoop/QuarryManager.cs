using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;
using ServerConfigList;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using System.Collections;
using System.Collections.Generic;
using ProjectX.Player;
using ProjectX.Data;
using static ProjectX.MessageNetworkManager;
namespace ProjectX.CoreGameLoop
{
    public class QuarryManager
    {
        public static bool debug = false;
    	public static bool debugDeadQuarry = false;

        //network message type id used for messages from the network message manager
        private const short MsgManagerMsgType = 56;
    		
    	//struct used for score calculations
    	private struct QuarryScore{
    		public uint playerID;
    		public float score;		
    		
    		public QuarryScore(uint quarry, float quarryScore){
    			playerID = quarry;
    			score = quarryScore;	
    		}
    		
    	}//end of private struct QuarryScore
    	
    	/// <summary>
    	/// players keeps join order, and InitialQuarryAssignment builds its ring from that order.
    	/// </summary>
    	private List<uint> players = new List<uint>(8);	
    	
    	//using a list of pending hunters as a queue, not a priority queue because they should
    	//not implement IComparable
    	private List<UpdateQuarryInfoRequest> pendingHunters = new List<UpdateQuarryInfoRequest>();
    	private List<uint> possibleQuarries = new List<uint>(8);
    	
    	private Coroutine quarryAssignmentCoroutine;
    	
    	private IQuarryHunterData quarryHunterData;
    	
    	/// <summary>
    	/// Maps a player to the quarry they held before dying, holding values other than 0 only. It
    	/// is consumed on respawn.
    	/// </summary>
    	private Dictionary<uint, uint> lastQuarries = new Dictionary<uint, uint>();
    	
    	private CCommand quarryManagerPrintCCommand = null;
    	
    	private bool gameStarted = false;

        public QuarryManager()
        {
            quarryHunterData = new QuarryHunterData();
        }

        #region game start/end mgmt
        public void PrepareToStartGame()
        {
        	gameStarted = false;
        	//register for events
        	EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), PlayerKilled);
        	EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), NPCKilled);
        	EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.FailedAttackFinish), OnAttackFailed);
        	EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerStunned), PlayerStunned);
        }

        //return false if not enough players
        public bool StartGame(List<uint> availablePlayers)
        {
        	gameStarted = true;
            if (availablePlayers.Count < 2)
                {
                    if (debug)
                    {
                        Debug.LogWarningFormat("QuarryManager::StartNewRound - Failed to start new round: not enough players!");
                    }
                    return false;
                }

	        if(debug){
	    		Debug.Log("QuarryManager::StartGame");
	    	}
	    	
            //rationale for calling reset - a game was ended
            Reset();
            
            //initialize players
            for (int i = 0; i < availablePlayers.Count; i++)
            {
                players.Add(availablePlayers[i]);
            }
            for (int i = 0; i < players.Count; i++)
            {
                quarryHunterData.PlayerConnected(players[i]);
            }

            InternalStartGame();
            return true;
        }
        
        // Game start actions that are common between server start and client connect mid-game
        private void InternalStartGame()
        {
        	//If the game is ongoing and someone connects, this could have fired already - stop it so that
        	//it can be restarted with the new degree of connectedness, since this coroutine is generic and reusable
        	//for all situations, nothing is lost by restarting it
            if (quarryAssignmentCoroutine != null)
            {
                // Clearing the queue on restart drops waiting requests. This is acceptable here
                // because InitialQuarryAssignment reassigns everyone in a fresh ring right after.
                GameManager.Instance.StopCoroutine(quarryAssignmentCoroutine);
                pendingHunters.Clear();
            }
            // The coroutine runs on GameManager because this class is not a MonoBehaviour and
            // cannot own coroutines.
            quarryAssignmentCoroutine = GameManager.Instance.StartCoroutine(ReassignQueuedQuarries());
            if (Singleton<ServerConfigManager>.Instance != null &&
                Singleton<ServerConfigManager>.Instance.CurrentServerConfig != null &&
                Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfQuarries != (int)ServerConfig.QuarryAmountType.None)
            {
                InitialQuarryAssignment();

                //send messages to all players about quarry assignment
                for (int i = 0; i < players.Count; i++)
                {
                    List<uint> hunters = quarryHunterData.GetHuntersForPlayer(players[i]);
                    EventHandler.ExecuteEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), players[i], hunters);
                }
                if (debug)
                {
                    Debug.Log(quarryHunterData.ToString());
                }
            }

            // A debug build registers the console command each time this runs. A later restart
            // through PlayerConnected creates a new command without unregistering the old one
            // first.
            if (Debug.isDebugBuild)
            {
                quarryManagerPrintCCommand = new CCommand("print_quarry_manager",
                    "Prints out the current details contained in quarry manager.");
                quarryManagerPrintCCommand.CommandExecuted += CCPrintQuarryManager;
            }
        }
        
        //called from the server
        public void GameEnd()
        {
        	if (debug)
            {
                Debug.Log("QuarryManager::GameEnd");
            }
        	
            gameStarted = false;
            
            if (quarryAssignmentCoroutine != null)
            {
                GameManager.Instance.StopCoroutine(quarryAssignmentCoroutine);
                quarryAssignmentCoroutine = null;
            }
            
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), NPCKilled);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), PlayerKilled);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.FailedAttackFinish), OnAttackFailed);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerStunned), PlayerStunned);

            if (Debug.isDebugBuild &&
                quarryManagerPrintCCommand != null)
            {
                quarryManagerPrintCCommand.Unregister();
                quarryManagerPrintCCommand = null;
            }

            Reset();

        }

        public void Reset()
        {
            //send change messages to reset hunters and quarry
            for (int i = 0; i < players.Count; i++)
            {
                EventHandler.ExecuteEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), players[i], 0);
                EventHandler.ExecuteEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), players[i], new List<uint>(1));
            }
            // players is cleared only after the events are sent, because the loop above reads it.
            players.Clear();
            quarryHunterData.ClearAllHuntersAndQuarries();
            lastQuarries.Clear();
            possibleQuarries.Clear();
            pendingHunters.Clear();
        }
        #endregion game start/end mgmt
        
        #region server player mgmt
        
         //called from the server
        //start game will be called if enough players are now connected
        public void PlayerConnected(uint connectedPlayerID)
        {
        	if (debug)
            {
                Debug.LogFormat("connecting Player to Quarry Manager {0}", connectedPlayerID);
            }
            //add the player if they are not in there already
            if(players.Contains(connectedPlayerID)){
            	Debug.LogErrorFormat("connecting Player {0} is already in players list", connectedPlayerID);
            } else {
            	players.Add(connectedPlayerID);
            	quarryHunterData.PlayerConnected(connectedPlayerID);
            }
            
            // The game restarts exactly when the second player arrives. Two is the minimum for a
            // hunter/quarry pair, and from the third player on a new player is only queued for a
            // quarry.
            if(players.Count == 2){
            	//need enough players to start quarries
            	InternalStartGame();
            
            //otherwise queue a quarry assignment for the new player
            } else if (Singleton<ServerConfigManager>.Instance != null &&
                Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfQuarries != (int)ServerConfig.QuarryAmountType.None) {
                // A new player joining mid-game waits the same delay as after a kill before
                // getting a quarry.
                AssignQuarryAfterDelay(connectedPlayerID, Singleton<GameConfig>.Instance.timeForQuarryAfterKill, true);
            }
        }

        //if this is called from the server, it needs to signal all clients and take into account
        //the shared event handling between client and server object
        public void PlayerDisconnected(uint disconnectedPlayerID)
        {
        	if (debug)
            {
                Debug.LogFormat("Disconnecting Player from Quarry Manager {0}", disconnectedPlayerID);
            }
        	
        	//remove from possible quarries
        	possibleQuarries.Remove(disconnectedPlayerID);
            
            //do a backwards loop so that we can remove items as we loop
            for (int i = pendingHunters.Count - 1; i >= 0; i--)
            {
                UpdateQuarryInfoRequest hunter = pendingHunters[i];
                
                //if the hunter has disconnected, remove them
                if (hunter.PlayerID == disconnectedPlayerID)
                {
                    // The loop runs backwards so removal does not skip the next entry. Because of
                    // the duplicate rule there is at most one match.
                    pendingHunters.Remove(hunter);
                    if (debug)
                    {
                        Debug.LogFormat("disconnecting player {0} removed from pendingHunters", disconnectedPlayerID);
                    }
                }
            }
            
            //tell everyone who this player's quarry and hunters were
            EventHandler.ExecuteEvent<uint>(Events.GetEventIDString(EventID.UnassignClues), disconnectedPlayerID);

            
            players.Remove(disconnectedPlayerID);
            
            if (Singleton<ServerConfigManager>.Instance != null &&
                Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfQuarries != (int)ServerConfig.QuarryAmountType.None)
                {

	            // Hunters and quarry are read before quarryHunterData.PlayerDisconnected runs,
	            // since afterwards these links may be gone.
	            List<uint> hunters = quarryHunterData.GetHuntersForPlayer(disconnectedPlayerID);
                uint quarry = quarryHunterData.GetQuarryForPlayer(disconnectedPlayerID);
                XPlayer huntedPlayer = Singleton<PlayerManager>.Instance.GetPlayerByNetId(quarry);
                if (huntedPlayer != null && huntedPlayer.HasValidConnectionToClient)
                {
                	NetworkMsgManagerMessage msg = new NetworkMsgManagerMessage();
                    msg.messageType = NetworkMessageType.LostHunterLeft;
                    NetworkServer.SendToClient(huntedPlayer.connectionToClient.connectionId, MsgManagerMsgType, msg);
                }
	            
                quarryHunterData.PlayerDisconnected(disconnectedPlayerID);
	            
	            //reassign hunters
	            //since the disconnected player is gone by now, we should not be able to get them as the quarry again
	            //but may still be in the HuntersList, so no need to exclude our ex-quarry from the
	            //potential quarry list
	            for (int i = 0; i < hunters.Count; i++)
	            {
                    XPlayer hunter = Singleton<PlayerManager>.Instance.GetPlayerByNetId(hunters[i]);
                    if (hunter != null && hunter.HasValidConnectionToClient)
                    {
                        NetworkMsgManagerMessage msg = new NetworkMsgManagerMessage();
                        msg.messageType = NetworkMessageType.LostQuarryLeft;
                        NetworkServer.SendToClient(hunter.connectionToClient.connectionId, MsgManagerMsgType, msg);
                    }
	                // Each former hunter is re-queued with no ignored player, because the leaver
	                // is already out of players and cannot be picked again.
	                AssignQuarryAfterDelay(hunters[i], Singleton<GameConfig>.Instance.timeForQuarryAfterKill, true);
	            }
	            
	           	} else {

                quarryHunterData.PlayerDisconnected(disconnectedPlayerID);

            }
        }
        
        #endregion server player mgmt

        //called from the server
        public void PlayerRespawned(uint playerID)
        {
        	//we don't like respawning players if the server is getting ready to start.
        	//let the quarry wait for this player until the start game signal
        	if (!gameStarted){
        		return;
        	}
        	
        	//only assign a quarry on respawn when configured to do so
        	if(!Singleton<GameDataManager>.Instance.QuarryAssignmentData.QuarryAssignmentAfterRespawn){
        		return;
        	}
        	
        	// Only a player with no quarry is queued. A player who kept a quarry through death
        	// keeps it.
        	if (GetQuarryForPlayer(playerID) == 0)
            {
            	//find a new quarry
            	//if this player has been killed since the server
            	//started, then grab the existing quarry and do not allow the same quarry
            	//to be assigned for one full assignment cycle
            	uint ignoreID = 0;
            	// The remembered last quarry is consumed here so it is excluded for only one
            	// assignment.
            	if (lastQuarries.ContainsKey(playerID))
            	{
            		ignoreID = lastQuarries[playerID];
            		lastQuarries.Remove(playerID);
            	}
            	//otherwise, pass 0 and the player can quarry whoever
                AssignQuarryAfterDelay(playerID, Singleton<GameConfig>.Instance.timeForQuarryAfterKill, true, ignoreID);
            }
        }	


        #region getters
	        public uint GetQuarryForPlayer(uint playerID)
	        {
	            return quarryHunterData.GetQuarryForPlayer(playerID);
	        }
	
	        public List<uint> GetHuntersForPlayer(uint playerID)
	        {
	            return quarryHunterData.GetHuntersForPlayer(playerID);
	        }
	
	        public uint GetHunterCountForPlayer(uint playerID)
	        {
	            return quarryHunterData.GetHunterCountForPlayer(playerID);
	        }
	
	        public bool IsQuarryForPlayer(uint playerID, uint potentialQuarryID)
	        {
	            return quarryHunterData.IsQuarryForPlayer(playerID, potentialQuarryID);
	        }
	
	        public bool IsHunterForPlayer(uint playerID, uint potentialHunterID)
	        {
	            return quarryHunterData.IsHunterForPlayer(playerID, potentialHunterID);
	        }

            public bool HasQuarry(uint playerID)
            {
                return quarryHunterData.HasQuarry(playerID);
            }

            public bool HasHunter(uint playerID)
            {
                return quarryHunterData.HasHunter(playerID);
            }
        #endregion getters

        #region dev console helpers

        public void LogToConsole(bool alsoUConsole = false)
        {
            Debug.LogFormat("There are currently {0} players in the QuarryManager.", players.Count);
            string logString = quarryHunterData.ToString();
            Debug.Log(logString);

            if (alsoUConsole)
            {
                UConsole.Log(logString);
            }
        }
        
        #endregion dev console helpers
        
        #region event/quarry update methods

        private void PlayerKilled(KillData killData)
        {
            if (Singleton<ServerConfigManager>.Instance == null)
            {
                Debug.LogError("QuarryManager::PlayerKilled - no ServerConfigManager instance!");
                return;
            }
            if (Singleton<ServerConfigManager>.Instance.CurrentServerConfig == null)
            {
                Debug.LogError("QuarryManager::PlayerKilled - CurrentServerConfig is NULL!");
                return;
            }

            //figure out what kind of kill it was
            ServerConfig.QuarryAmountType quarryAmount =
                (ServerConfig.QuarryAmountType)Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfQuarries;
            // The kill type is resolved before streaks and handlers run, since both branch on it.
            killData.killType = ResolveKill(killData, quarryAmount);

            //update kill streaks and update kill bonus value with applicable bonuses
            UpdateKillBonus(ref killData);

            //handle the kill
            if (debug)
            {
                Debug.LogFormat("QuarryManager: {0} killed {1} with a {2} weapon. Kill type = {3}", killData.killerID, killData.deceasedID, killData.weaponType.ToString(), killData.killType.ToString());
            }

            // With quarries disabled, streaks and the KillResolved event still happen but no links
            // change.
            if (quarryAmount != ServerConfig.QuarryAmountType.None)
            {
                switch (killData.killType)
                {
                    case KillType.KILL_QUARRY:
                        HandleQuarryKill(killData);
                        break;
                    case KillType.KILL_HUNTER:
                        HandleHunterKill(killData);
                        break;
                    case KillType.KILL_INNOCENT:
                        HandleInnocentKill(killData);
                        break;
                }
            }

            //let rewards know about the kill, so it can make
            //the relevant reward updates before The KillAnnouncementManager
            //gets a chance to see the message
            EventHandler.ExecuteEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), killData);
            
            //if we reset quarry after a player is killed AND we do not assign when they respawn, this could be a "stale"
            //player who has ALREADY been assigned a new quarry and the old one could be in the pendingHunters list -
            //if they have been respawned, they should no longer be pending.  If they are pending, remove them
            //Only matters because we are adding .LastQuarry to the queue
            if(Singleton<GameDataManager>.Instance.QuarryAssignmentData.QuarryAssignmentAfterRespawn){
	            for(int i = 0; i < pendingHunters.Count; i++){
	            	if(pendingHunters[i].PlayerID == killData.deceasedID){
	            	   // The loop breaks after the first match. The queue holds a hunter at most
	            	   // once.
	            	   setLastQuarry(pendingHunters[i].PlayerID, pendingHunters[i].AdditionalID);
	            	   pendingHunters.RemoveAt(i);
	            	   break;
	            	}
	            }
	        }
        }//end of PlayerKilled

        private void PlayerStunned(KillData killData)
        {
            if (Singleton<ServerConfigManager>.Instance == null)
            {
                Debug.LogError("QuarryManager::PlayerStunned - no ServerConfigManager instance!");
                return;
            }
            if (Singleton<ServerConfigManager>.Instance.CurrentServerConfig == null)
            {
                Debug.LogError("QuarryManager::PlayerStunned - CurrentServerConfig is NULL!");
                return;
            }

            //figure out what kind of kill it was
            ServerConfig.QuarryAmountType quarryAmount =
                (ServerConfig.QuarryAmountType)Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfQuarries;
            killData.killType = ResolveKill(killData, quarryAmount);

            //update kill streaks and update kill bonus value with applicable bonuses
            UpdateKillBonus(ref killData);

            //handle the kill
            if (debug)
            {
                Debug.LogFormat("QuarryManager: {0} killed {1} with a {2} weapon. Kill type = {3}", killData.killerID, killData.deceasedID, killData.weaponType.ToString(), killData.killType.ToString());
            }

            if (quarryAmount != ServerConfig.QuarryAmountType.None)
            {
                switch (killData.killType)
                {
                    case KillType.KILL_HUNTER:
                        HandleHunterStun(killData);
                        break;
                    // A stun is expected to resolve only to KILL_HUNTER. Other types are logged
                    // but still reported through StunResolved.
                    default:
                        Debug.LogErrorFormat("QuarryManager::PlayerStunned() kill type {0} not handled ", killData.killType.ToString());
                        break;
                }
            }

            //let rewards know about the kill, so it can make
            //the relevant reward updates before The KillAnnouncementManager
            //gets a chance to see the message
            EventHandler.ExecuteEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), killData);
        }//end of PlayerStunned

        //handle a Quarry kill
        private void HandleQuarryKill(KillData killData)
        {
            // Despite the flag's name, a false value resets only the killer, while true resets
            // every hunter of the deceased.
            if (!Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryForMultipleHunters)
            {
                // Only reset quarry for killer if there are multiple hunters
                quarryHunterData.RemoveQuarryFromPlayer(killData.killerID);
                AssignQuarryAfterDelay(killData.killerID, Singleton<GameConfig>.Instance.timeForQuarryAfterKill, true, killData.deceasedID);
            }
            else
            {
                // Get all the players that have the deceased as a quarry
                List<uint> hunters = quarryHunterData.GetHuntersForPlayer(killData.deceasedID);
                if (hunters.Count == 0)
                {
                    Debug.LogErrorFormat("Player {0} was killed by {1}, and the kill type resolved to KILL_QUARRY but there appear to have been no hunters?",
                                         killData.deceasedID, killData.killerID);
                    return;
                }
                else
                {
                    // Reset all the hunters
                    for (int i = 0; i < hunters.Count; ++i)
                    {
                        // All hunters are unlinked first, before any are re-queued, so none of
                        // them counts against the deceased's hunter total during the later
                        // searches.
                        quarryHunterData.RemoveQuarryFromPlayer(hunters[i]);
                    }
                    for (int i = 0; i < hunters.Count; ++i)
                    {
                        // The killer gets no LostQuarryKilled message, since they made the kill.
                        if (hunters[i] != killData.killerID)
                        {
                            XPlayer huntedPlayer = Singleton<PlayerManager>.Instance.GetPlayerByNetId(hunters[i]);
                            if (huntedPlayer != null && huntedPlayer.HasValidConnectionToClient)
                            {
                                NetworkMsgManagerMessage msg = new NetworkMsgManagerMessage();
                                msg.messageType = NetworkMessageType.LostQuarryKilled;
                                NetworkServer.SendToClient(huntedPlayer.connectionToClient.connectionId, MsgManagerMsgType, msg);
                            }
                        }
                        // The deceased is passed as the ignored player so no hunter is reassigned
                        // straight back to them.
                        AssignQuarryAfterDelay(hunters[i], Singleton<GameConfig>.Instance.timeForQuarryAfterKill, true, killData.deceasedID);
                    }
                }
            }
            
            // After the reset above this list may be empty. It is sent anyway so clients clear the
            // deceased's hunter display.
            List<uint> deadHunters = quarryHunterData.GetHuntersForPlayer(killData.deceasedID);
            //send change message to the hunter of the killed player - since they
            //will not be getting a new quarry until they respawn
            EventHandler.ExecuteEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), 
                killData.deceasedID, deadHunters);

            //depending on config, set the deceased player's quarry to zero but don't assign a new one until they are respawned
            if (Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryAfterBeingKilledByHunter)
            {
                // The quarry must be notified before the deceased's link is cleared, because
                // SendHunterLostMessage looks up that quarry.
                SendHunterLostMessage(killData.deceasedID);
                if(Singleton<GameDataManager>.Instance.QuarryAssignmentData.QuarryAssignmentAfterRespawn){
                	// Under respawn assignment the quarry is only cleared and remembered, and
                	// PlayerRespawned later queues the new one.
                	uint quarry = ClearQuarryFor(killData.deceasedID);
                	setLastQuarry(killData.deceasedID, quarry);
                } else {
                	ResetQuarryFor(killData.deceasedID);
                }
            }
        }//end of HandleQuarryKill

        //handle a Hunter Kill
        private void HandleHunterKill(KillData killData)
        {
            if (Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryAfterBeingKilledByQuarry)
            {
            	if(Singleton<GameDataManager>.Instance.QuarryAssignmentData.QuarryAssignmentAfterRespawn){
            		uint quarry = ClearQuarryFor(killData.deceasedID);
                	setLastQuarry(killData.deceasedID, quarry);
                } else {
            		ResetQuarryFor(killData.deceasedID);
            	}
            }
        }//end of HandleHunterKill

        //handle a hunter stun
        private void HandleHunterStun(KillData killData)
        {
            if (Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryAfterBeingKilledByQuarry)
            {
                ResetQuarryFor(killData.deceasedID);
            }
        }//end of HandleHunterStun

        //handle an innocent kill
        private void HandleInnocentKill(KillData killData)
        {
            if (Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryAfterInnocentKill)
            {
                SendHunterLostMessage(killData.killerID);
                ResetQuarryFor(killData.killerID);
            }
            // Check if the deceased player is still valid; we could have killed an NPC
            if (Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryAfterBeingKilledInnocently && players.Contains(killData.deceasedID))
            {
	            //send change message to the hunter of the killed player - since they
	            //will not be getting a new quarry until they respawn	            
                SendHunterLostMessage(killData.deceasedID);
                if(Singleton<GameDataManager>.Instance.QuarryAssignmentData.QuarryAssignmentAfterRespawn){
                	uint quarry = ClearQuarryFor(killData.deceasedID);
                	setLastQuarry(killData.deceasedID, quarry);
                } else {
                	ResetQuarryFor(killData.deceasedID);
                }            	
            }
        }//end of HandleInnocentKill

        //respond to an NPC kill
        private void NPCKilled(KillData killData)
        {
            // NPC kills are forced to innocent with no bonus, bypassing ResolveKill.
            killData.killType = KillType.KILL_INNOCENT;
            killData.killBonus = KillBonus.None;
            HandleInnocentKill(killData);
            //NPC kills reset the killStreak
            PlayerManager.Instance.ResetKillStreak(killData.killerID);
            //let rewards know about the kill
            EventHandler.ExecuteEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), killData);
        }//end of NPCKilled
        
        //sends messages to quarry that they lost their hunter
        private void SendHunterLostMessage(uint hunterID){
        	// A quarry of 0 normally yields no player, so no message is sent.
        	uint quarry =  quarryHunterData.GetQuarryForPlayer(hunterID);
        	XPlayer huntedPlayer = Singleton<PlayerManager>.Instance.GetPlayerByNetId(quarry);
            if (huntedPlayer != null && huntedPlayer.HasValidConnectionToClient)
            {
            	NetworkMsgManagerMessage msg = new NetworkMsgManagerMessage();
                msg.messageType = NetworkMessageType.LostHunter;
                NetworkServer.SendToClient(huntedPlayer.connectionToClient.connectionId, MsgManagerMsgType, msg);
            }
        }
        
        private void OnAttackFailed(uint attackerID, bool arrested)
        {
        	if (   Singleton<GameDataManager>.Instance != null
				&& Singleton<GameDataManager>.Instance.QuarryAssignmentData != null
				&& Singleton<GameDataManager>.Instance.QuarryAssignmentData.ResetQuarryAfterFailedAttack)
			{
				if (debug)
            	{
                	Debug.LogFormat("QuarryManager::OnAttackFailed - {0} failed an attack, will be assigned a different quarry.", attackerID);
            	}            	
                SendHunterLostMessage(attackerID);
                ResetQuarryFor(attackerID);
            }
			
        	
        }

        //this will resolve the attack based on being quarry/hunter relationship and also the type of weapon used
        private KillType ResolveKill(KillData killData, ServerConfig.QuarryAmountType quarryAmount)
        {
            if (killData.killType == KillType.KILL_DEATH_TRIGGER)
            {
                return KillType.KILL_DEATH_TRIGGER;
            }
            // A killerID of 0 means no attacker, for example an environmental death. Both this and
            // self-kills count as suicide.
            if (killData.killerID == 0 || killData.killerID == killData.deceasedID)
            {
                //if the attacker is has shot themself, no kill bonus
                return KillType.KILL_SUICIDE;
            }
            // Before the game starts every kill is innocent, so no quarry handler runs on stale
            // links.
            if (!gameStarted)
            {
            	//we are on the honor system because the game hasn't started
            	return KillType.KILL_INNOCENT;
            }

            if (quarryAmount == ServerConfig.QuarryAmountType.None)
            {
            	//quarry logic is removed - any kill = a quarry kill at this point
            	return KillType.KILL_QUARRY;
            }

            // The quarry check comes first, so in a mutual pair, where each hunts the other, the
            // kill counts as a quarry kill.
            if (quarryHunterData.IsQuarryForPlayer(killData.killerID, killData.deceasedID))
            {
                return KillType.KILL_QUARRY;
            }
            else if (quarryHunterData.IsHunterForPlayer(killData.killerID, killData.deceasedID))
            {
                return KillType.KILL_HUNTER;
            }
            //killData.isRiposte means that the player "swept" a shot - reflected back the attack to the attacker.  In this case, this is not an evasion attempt
            //    but they deserve their kill back.
            else if (killData.isRiposte)
            {
                return KillType.KILL_SELFDEFENSE;
            }
            else
            {
                return KillType.KILL_INNOCENT;
            }
        }//end of ResolveKill

        //handle any kill bonuses for KillStreaks
        private void UpdateKillBonus(ref KillData killData)
        {
            switch (killData.killType)
            {
                case KillType.KILL_QUARRY:
                    //QUARRY - the killer's streak goes up and dead person's streak goes to 0
                    PlayerManager.Instance.ResetKillStreak(killData.deceasedID);
                    int newKillStreak = PlayerManager.Instance.IncKillStreak(killData.killerID);
                    if (Singleton<ServerConfigManager>.Instance != null &&
                        Singleton<ServerConfigManager>.Instance.CurrentServerConfig != null &&
                        newKillStreak >= Singleton<ServerConfigManager>.Instance.CurrentServerConfig.killsForKillStreak)
                    {
                        // The bonus is applied once the streak reaches killsForKillStreak and
                        // keeps applying on every later quarry kill.
                        killData.killBonus |= KillBonus.KillStreak;
                    }
                    break;
                case KillType.KILL_HUNTER:
                    //HUNTER - dead person's streak goes to 0
                    PlayerManager.Instance.ResetKillStreak(killData.deceasedID);
                    killData.ClearQuarryOnlyBonuses();
                    break;
                case KillType.KILL_INNOCENT:
                    //INNOCENT - killers streak goes to 0
                    PlayerManager.Instance.ResetKillStreak(killData.killerID);
                    killData.ClearQuarryOnlyBonuses();
                    break;
                case KillType.KILL_SELFDEFENSE:
                    //SELFDEFENSE - dead guy's streak goes to 0, same as Hunter
                    PlayerManager.Instance.ResetKillStreak(killData.deceasedID);
                    killData.ClearQuarryOnlyBonuses();
                    break;
            }

            //an arrest resets the killer's streak
            if (killData.arrested)
            {
                PlayerManager.Instance.ResetKillStreak(killData.killerID);
            }
        }//end of UpdateKillBonus
        #endregion event/quarry update methods

        #region quarry assignment methods
        private void ResetQuarryFor(uint playerID)
        {
            if (playerID == 0)
            {
                Debug.LogError("QuarryManager::ResetQuarryFor - Invalid playerID supplied.");
                return;
            }

            //clear the player's quarry
            uint oldQuarryID = ClearQuarryFor(playerID);
            //assign a new quarry after the respawn timeout
            AssignQuarryAfterDelay(playerID, Singleton<GameConfig>.Instance.timeForQuarryAfterKill, true, oldQuarryID);
        }

        //return old quarry ID
        private uint ClearQuarryFor(uint playerID)
        {
        	if (playerID == 0)
            {
                Debug.LogError("QuarryManager::ClearQuarryFor - Invalid playerID supplied.");
                return 0;
            }
            uint oldQuarryID = quarryHunterData.GetQuarryForPlayer(playerID);
            if (debug)
            {
                Debug.LogFormat("QuarryManager::ClearQuarryFor - {0} old quarry was {1}.", playerID, oldQuarryID);
            }
            // A player who had no quarry fires no HuntersChanged event, so no empty update is
            // sent.
            if (oldQuarryID == 0)
            {
                //do nothing - the player doesn't have a quarry
                return 0;
            }

            quarryHunterData.RemoveQuarryFromPlayer(playerID);
            // The former quarry's hunter list is re-sent so its clients drop this hunter.
            List<uint> deadHunters = quarryHunterData.GetHuntersForPlayer(oldQuarryID);
            EventHandler.ExecuteEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged),
                oldQuarryID, deadHunters);
            
            return oldQuarryID;
        }//end of ClearQuarryFor
        
        
        //save the value of their last quarry id
        private void setLastQuarry(uint playerID, uint quarryID)
        {
            //in ClearQuarryFor, calling .RemoveQuarryFromPlayer(playerID) sets the killers quarry to 0.  After that, nothing is going to set this
            //again to the id of their last quarry (or non-existent, if they were killed before the start of the game).
	        if (lastQuarries.ContainsKey(playerID))
	        {
	        	Debug.LogWarningFormat("QuarryManager::setLastQuarry - playerID {0} already has a last quarryID {1}.", playerID, quarryID);
	        	lastQuarries.Remove(playerID);
	        }
	        //never store zero - we need to know confidently if they
	        //do not have a last quarry id
	        if(quarryID != 0)
	        {
	        	lastQuarries.Add(playerID, quarryID);
	        }
        }//end of setLastQuarry
        
        //add the hunter to the queue of hunters needing new quarries. This has an optional send message
        // that will cause the quarryHunterData to be modified without sending
        // messages - meant to be used before starting the first round and before ending a round.
        //
        //the additionalID is optional - it is either the player to ignore (e.g. the player who was just killed)
        //or the last quarry the hunter had, so the same quarry is not assigned twice in a row
        private void AssignQuarryAfterDelay(uint hunter, float timeDelay, bool sendMessage = true, uint additionalID = 0, uint numAttempts = 0)
        {
            // Do not add a player twice
            for (int i = 0; i < pendingHunters.Count; i++)
            {
                if (pendingHunters[i].PlayerID == hunter)
                {
                    if (debug)
                    {
                        Debug.LogWarningFormat("QuarryManager::AssignQuarryAfterDelay - {0} was already queued and waiting for a new quarry!", hunter);
                    }
                    return;
                }
            }

            uint additionalReceived = additionalID;
            
            float nextUpdate = Time.time + timeDelay;
            UpdateQuarryInfoRequest newRequest = new UpdateQuarryInfoRequest(nextUpdate, hunter, additionalReceived, sendMessage, numAttempts);

            //null out their quarry
            //this will show their quarry as none while we are waiting for a new quarry
            EventHandler.ExecuteEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), hunter, 0);
            EventHandler.ExecuteEvent<uint, float>(Events.GetEventIDString(EventID.HunterWaitingForQuarry), hunter, timeDelay);

            pendingHunters.Add(newRequest);
        }//end of AssignQuarryAfterDelay

        //this iterator will reassign quarries when players die leaving the quarry unassigned or when players can't get a quarry
        private IEnumerator ReassignQueuedQuarries()
        {
            while (true)
            {
                if (pendingHunters.Count == 0)
                {
                    yield return null;
                }
                else
                {
                    // Only the head of the list is checked. Entries are added with Time.time plus
                    // a delay, so an entry with a shorter delay behind a longer one waits for the
                    // head. For example, a 1s retry queued after a 5s kill delay fires after the
                    // 5s entry.
                    UpdateQuarryInfoRequest playerToUpdate = pendingHunters[0];
                    if (playerToUpdate.TimeForUpdate <= Time.time)
                    {
                        // The request is removed before AssignQuarryTo runs, because that call may
                        // re-queue the same hunter and the duplicate check would otherwise reject
                        // it.
                        pendingHunters.RemoveAt(0);
                        // Try to assign a new quarry
                        AssignQuarryTo(playerToUpdate.PlayerID, playerToUpdate.SendMessage, playerToUpdate.AdditionalID, playerToUpdate.NumAttempts);
                        if (debug)
                        {
                            Debug.Log(quarryHunterData.ToString());
                        }
                    }
                    else
                    {
                        // This sleeps until the head is due instead of polling every frame. A new,
                        // earlier entry added meanwhile is still held behind this wait.
                        yield return new WaitForSeconds((float)(playerToUpdate.TimeForUpdate - Time.time));
                    }
                }
            }
        }//end of ReassignQueuedQuarries

        //loop through players and assign each one a quarry
        private void InitialQuarryAssignment()
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (i == (players.Count - 1))
                {
                    // The last player hunts the first, closing a ring. With players A,B,C: A hunts
                    // B, B hunts C and C hunts A, so everyone starts with exactly one hunter.
                    quarryHunterData.AssignQuarryHunter(players[0], players[i]);
                    EventHandler.ExecuteEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged),
                        //hunter ID
                        players[i],
                        //quarry ID
                        players[0]);
                }
                else
                {
                    quarryHunterData.AssignQuarryHunter(players[i + 1], players[i]);
                    EventHandler.ExecuteEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged),
                        //hunter ID
                        players[i],
                        //quarry ID
                        players[i + 1]);
                }
            }//end of for - i loop
        }//end of InitialQuarryAssignment

        //this method is called after a player is killed, either because that player's quarry
        //has been killed (which means the killed player needs a new quarry) or because the player
        //has killed their quarry (which has triggered a kill, which means the killer needs a new quarry)
        private void AssignQuarryTo(uint hunter, bool sendMessage = true, uint ignorePlayer = 0, uint numAttempts = 0)
        {
            if (hunter == 0) {
                Debug.LogError("QuarryManager::AssignQuarryTo - Cannot assign quarry to a non-existent hunter.");
                return;
            }

            if (debug)
            {
                Debug.LogFormat("QuarryManager::AssignQuarryTo - Attempting to assign quarry to {0} (ignore player = {1}, send message = {2})",
                    hunter, ignorePlayer, sendMessage);
            }

            // Setup variables for this search
            QuarryAssignmentData qad = Singleton<GameDataManager>.Instance.QuarryAssignmentData;
            bool allowDead = true;
            bool allowHuntersOfHunter = false;
            bool lastSearch = false;
            // Once numAttempts reaches a positive AliveQuarryAttempts, the first search excludes
            // dead players. With AliveQuarryAttempts of 0, dead players are allowed from the
            // start.
            if (qad.AliveQuarryAttempts > 0 && numAttempts == qad.AliveQuarryAttempts)
            {
                allowDead = false;
            }

            if (debug)
            {
                Debug.LogFormat("QuarryManager::AssignQuarryTo - total players = {0}", players.Count);
            }
            // Query available quarries
            do
            {
                // The search widens in a fixed order. Starting from (huntersOfHunter=false,
                // dead=d), it tries (true, d), then (false, !d), then (true, !d). The last pass is
                // marked once both flags are true, so the loop makes at most four passes and the
                // final pass allows everything but the hunter, the ignored player and players at
                // MaxHunters.
                if (allowHuntersOfHunter && allowDead)
                {
                    lastSearch = true;
                }
                if (debug)
                {
                    Debug.LogFormat("getting possible quarries, hunter = {0}, ignorePlayer = {1}, allowHunters = {2}, allowDead = {3}",
                        hunter, ignorePlayer, allowHuntersOfHunter, allowDead);
                }
                PopulatePossibleQuarries(hunter, ignorePlayer, allowHuntersOfHunter, allowDead);
                if (debug)
                {
                    Debug.LogFormat("QuarryManager::AssignQuarryTo - number of possible quarries = {0}", possibleQuarries.Count);
                }

                // Relax the search: allow hunters of the hunter, then toggle allowDead and try again
                allowHuntersOfHunter = !allowHuntersOfHunter;
                if (!allowHuntersOfHunter)
                {
                    allowDead = !allowDead;
                }

            } while (possibleQuarries.Count == 0 && !lastSearch);


            // Score the available quarries
            QuarryScore bestQuarry = new QuarryScore(NetworkInstanceId.Invalid.Value, float.MinValue);
            // The ignored player is used only when nothing else qualifies. This fallback skips the
            // MaxHunters check, so it can push that player past the limit.
            if (possibleQuarries.Count == 0)
            {
                // Can't find a quarry, using ignored player as fallback
                if (ignorePlayer != 0)
                {
                    if (debug)
                    {
                        Debug.LogWarningFormat("QuarryManager::AssignQuarryTo - {0} fell back to using ignored player, {1}.", hunter, ignorePlayer);
                    }
                    bestQuarry = new QuarryScore(ignorePlayer, 0);
                }
            }
            else if (possibleQuarries.Count == 1)
            {
                // Quarry was the only possibility so skip the expensive calculations and pick it immediately
                if (debug)
                {
                    Debug.LogFormat("QuarryManager::AssignQuarryTo - {0} had only one possible quarry, player {1}", hunter, possibleQuarries[0]);
                }
                bestQuarry = new QuarryScore(possibleQuarries[0], 0);
            }
            else
            {
                // Get the min and max score for the possible quarries, and for the hunter
                float minScore = RewardManager.Instance.GetMinimumScore();
                float maxScore = RewardManager.Instance.GetMaximumScore();
                float minScoreDiff = RewardManager.Instance.GetMinimumScoreDiff(hunter);
                float maxScoreDiff = RewardManager.Instance.GetMaximumScoreDiff(hunter);
                if (debug)
                {
                    Debug.LogFormat("QuarryManager::AssignQuarryTo - {0} has {1} possible quarries. " +
                    "Min score is {2}, max score is {3}. Min difference is {4}, max difference is {5}.",
                    hunter, possibleQuarries.Count, minScore, maxScore, minScoreDiff, maxScoreDiff);
                }

                // Loop through the available quarries
                for (int i = 0; i < possibleQuarries.Count; ++i)
                {
                    // Ties keep the earlier candidate because the comparison is strictly greater,
                    // so list order in players breaks equal scores.
                    float score = CalculateScoreForQuarry(hunter, possibleQuarries[i], minScore, maxScore, minScoreDiff, maxScoreDiff);
                    if (score > bestQuarry.score)
                    {
                        bestQuarry.playerID = possibleQuarries[i];
                        bestQuarry.score = score;
                    }
                }
            }
            // Assign the new quarry
            if (bestQuarry.playerID != NetworkInstanceId.Invalid.Value)
            {
                // While attempts remain, a dead pick is not assigned. The hunter is re-queued
                // after DeadQuarryRetryDelay with the count raised by one, so after
                // AliveQuarryAttempts tries the dead filter in the search takes over and a dead
                // quarry may still be assigned.
                if (numAttempts < qad.AliveQuarryAttempts)
                {
                    numAttempts++;
                    if (!PlayerManager.Instance.IsPlayerAlive(bestQuarry.playerID))
                    {
                        if (debug || debugDeadQuarry)
                        {
                            Debug.LogFormat("QuarryManager::AssignQuarryTo - New quarry for {0} will be {1} (newQuarryPlayer is Dead trying again).",
                                hunter, bestQuarry.playerID);
                        }
                        AssignQuarryAfterDelay(hunter, qad.DeadQuarryRetryDelay, sendMessage, ignorePlayer, numAttempts);
                        return;
                    }
                }

                // This is reached when attempts are exhausted or AliveQuarryAttempts is 0, which
                // is when a dead quarry can be assigned.
                if (debugDeadQuarry && !PlayerManager.Instance.IsPlayerAlive(bestQuarry.playerID))
                {
                    Debug.LogFormat("QuarryManager::AssignQuarryTo - New quarry for {0} will be {1} - Assigning a dead quarry!",
                                hunter, bestQuarry.playerID);
                }

                if (debug || debugDeadQuarry)
                {
                    Debug.LogFormat("QuarryManager::AssignQuarryTo - New quarry for {0} will be {1} (score was {2}).",
                        hunter, bestQuarry.playerID, bestQuarry.score);
                }

                quarryHunterData.AssignQuarryHunter(bestQuarry.playerID, hunter);

                //send out change messages
                if (sendMessage)
                {
                    EventHandler.ExecuteEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged),
                        //hunter ID
                        hunter,
                        //quarry ID
                        bestQuarry.playerID);

                    List<uint> hunters = quarryHunterData.GetHuntersForPlayer(bestQuarry.playerID);
                    EventHandler.ExecuteEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged),
                        //quarry ID
                        bestQuarry.playerID,
                        //hunters' IDs
                        hunters);
                }
            }
            else
            {
                // This error is reached only when no candidate exists and no ignored player was
                // given. The hunter is not re-queued and stays without a quarry.
                Debug.LogErrorFormat("QuarryManager::AssignQuarryTo - Failed to assign quarry to {0}. ignorePlayer = {1}, maxHunters = {2}, connectedPlayerCount = {3}",
                    hunter, ignorePlayer, Singleton<GameDataManager>.Instance.QuarryAssignmentData.MaxHunters, players.Count);
            }
        }//end of AssignQuarryTo


        //fill possible quarries list based on: 
        // allowHuntersOfHunter: if the hunter can pick a player who is also a hunter of the hunter
        // ignorePlayer: always exclude the player
        // also the maxHunters setting
        private void PopulatePossibleQuarries(uint hunterID, uint ignorePlayer, bool allowHuntersOfHunter, bool allowDead)
        {
            possibleQuarries.Clear();

            // See if we need to check if this quarry is a hunter of the hunter
            List<uint> hunters = null;
            if (!allowHuntersOfHunter)
            {
                hunters = quarryHunterData.GetHuntersForPlayer(hunterID);
            }

            for (int i = 0; i < players.Count; ++i)
            {
                
                uint potentialQuarryID = players[i];

                // MaxHunters is a hard cap in every pass. A player already at the cap is never a
                // candidate, whatever the flags are.
                if (potentialQuarryID == ignorePlayer ||
                    potentialQuarryID == hunterID ||
                    (quarryHunterData.GetHunterCountForPlayer(potentialQuarryID) >= Singleton<GameDataManager>.Instance.QuarryAssignmentData.MaxHunters))
                {
                    continue;
                }

                // The hunters list is fetched only when needed. Skipping a player's own hunters
                // avoids mutual pairs until the search widens.
                if (!allowHuntersOfHunter && hunters != null && hunters.Contains(potentialQuarryID))
                {
                    continue;
                }
                possibleQuarries.Add(potentialQuarryID);
            }
        }//end of PopulatePossibleQuarries
        
        private float CalculateScoreForQuarry(uint hunterID, uint potentialQuarryID, float minScore, float maxScore, float minScoreDiff, float maxScoreDiff)
        {
            XPlayer hunter = PlayerManager.Instance.GetPlayerByNetId(hunterID);
            XPlayer potentialQuarry = PlayerManager.Instance.GetPlayerByNetId(potentialQuarryID);
            if (hunter == null || potentialQuarry == null)
            {
                Debug.LogErrorFormat("QuarryManager::CalculateScoreForQuarry - Cannot calculate score, either hunter or quarry does not exist in PlayerManager? (hunter = {0}, quarry = {1})",
                    hunterID, potentialQuarryID);
                // This return falls below any valid total, assuming non-negative weights, so a
                // player missing from PlayerManager is picked only if nothing else is scored.
                return -1000f;
            }

            QuarryAssignmentData qad = Singleton<GameDataManager>.Instance.QuarryAssignmentData;

            // Overall Score Weight *************************************************
            // 1. Use the min and max score to calculate this player's position score 
            float overallScore;
            // When every player has the same score, the range is replaced by 0..1 to avoid
            // dividing by zero. For example, with min = max = 50 and a quarry score of 50,
            // (50-0)/(1-0) clamps to 1.
            if (maxScore == minScore)
            {
                maxScore = 1;
                minScore = 0;
            }
            float quarryScore = RewardManager.Instance.GetScoreForPlayer(potentialQuarryID);
            // This normalizes standing into 0..1. For example, with min 10, max 110 and a quarry
            // score of 60, (60-10)/100 = 0.5.
            overallScore = Mathf.Clamp((quarryScore - minScore) / (maxScore - minScore), 0, 1);

            // Distance Weight *************************************************
            // 1. Determine distance between the two players based on their positions
            float realDistance = (hunter.transform.position - potentialQuarry.transform.position).magnitude;
            // 2. Translate the distance to a numerical value (0 - 1)
            float distanceScore;
            if (realDistance <= qad.MinDistance)
            {
                distanceScore = 0;
            }
            else if (realDistance >= qad.MaxDistance)
            {
                distanceScore = 1;
            }
            else
            {
                // Distance is mapped linearly between MinDistance and MaxDistance. For example,
                // with 10..60 and a distance of 35, (35-10)/50 = 0.5, so farther players score
                // higher.
                distanceScore = Mathf.Clamp((realDistance - qad.MinDistance) / (qad.MaxDistance - qad.MinDistance), 0, 1);
            }

            // Score Difference Weight *************************************************
            // The closer the two player scores are, the higher the difference score gets
            // 1. Determine the max and min score difference
            if (maxScoreDiff == minScoreDiff)
            {
                maxScoreDiff = 1;
                minScoreDiff = 0;
            }
            float hunterScore = RewardManager.Instance.GetScoreForPlayer(hunterID);
            float realScoreDiff = Mathf.Abs(hunterScore - quarryScore);
            // A closer score gap gives a higher value. For example, with a diff range of 0..40 and
            // scores 70 and 50, 1 - 20/40 = 0.5. Equal min and max diffs fall back to 0..1 as
            // above.
            float scoreDiffScore = Mathf.Clamp(1 - (realScoreDiff - minScoreDiff) / (maxScoreDiff - minScoreDiff), 0, 1);

            // Number of Hunters *************************************************
            // the less hunters this player has, the higher priority they receive
            // 1. How many hunters the current player has
            float realHunterCount = (float)quarryHunterData.GetHunterCountForPlayer(potentialQuarryID);
            // 2. Translate it into a score
            float hunterCountScore = Mathf.Clamp(1 - realHunterCount / qad.MaxHunters, 0, 1);

            // The weights are not normalized, so the total ranges from 0 to the sum of the four
            // weights. Only the relative order between candidates matters.
            float overallCalculatedScore = overallScore * qad.OverallScoreWeight + 
                                           distanceScore * qad.DistanceWeight +
                                           scoreDiffScore * qad.ScoreDifferenceWeight +
                                           hunterCountScore * qad.HunterCountWeight;

            if (debug)
            {
                string calculatedScoreStr = string.Format("Overall score for {0} as a quarry of {1} calulated to be {2}.", potentialQuarryID, hunterID, overallCalculatedScore);
                string overallScoreStr = string.Format("Overall score percentage was {0}. Quarry Score = {1}, min score = {2}, max score = {3}.",
                    overallScore, quarryScore, minScore, maxScore);
                string distanceScoreStr = string.Format("Dist percentage was {0}. Dist = {1}, min dist = {2}, max dist = {3}.",
                    distanceScore, realDistance, qad.MinDistance, qad.MaxDistance);
                string scoreDiffScoreStr = string.Format("Score difference percentage was {0}. Quarry Score = {1}, hunter score = {2}, " +
                                                         "min score diff = {3}, max score diff = {4}.",
                    scoreDiffScore, quarryScore, hunterScore, minScoreDiff, maxScoreDiff);
                string hunterCountScoreStr = string.Format("Hunter count percentage was {0}. Actual hunters = {1}, max permitted hunters = {2}",
                    hunterCountScore, realHunterCount, qad.MaxHunters);
                Debug.LogFormat("{0}\n{1}\n{2}\n{3}\n{4}",
                    calculatedScoreStr, overallScoreStr, distanceScoreStr, scoreDiffScoreStr, hunterCountScoreStr);
            }

            return overallCalculatedScore;
        }

        private bool CCPrintQuarryManager(string[] args)
        {
            LogToConsole(true);
            return true;
        }
        #endregion quarry assignment methods
    }//end of QuarryManager class
}//end of namespace

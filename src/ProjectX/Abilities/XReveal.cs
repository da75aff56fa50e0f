/*
 * Runs a reveal ability that is split between the server and the client that owns the revealer. On
 * the server, starting the ability emits a Reveal environmental event. When a nearby character's
 * server-side component remembers that event, it asks QuarryManager how it relates to the revealer
 * and raises RevealPlayer on the revealer. The revealer's OnPlayerRevealed then records that
 * character and sends a RevealMessage to its own client. On receipt, the client waits
 * revealIndicatorDelay, attaches VFX and an indicator to the revealed character, and hides them
 * after revealTime or innocentRevealTime. Per-character timers and objects live in
 * revealedPlayers, which ResetReveal empties before each use.
 */
using UnityEngine;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using ProjectX.Audio;
using ProjectX.UI.HUD;
using System.Collections;
using System.Collections.Generic;
using ProjectX.EventSystem;
using UnityEngine.Networking;
using ProjectX.CoreGameLoop;
using SELDELOR.Utils;
using ProjectX.Player;
using ProjectX.Characters;
using ProjectX.Networking;
using ProjectX.Data;

namespace ProjectX.Abilities
{
    public class XReveal : LoadoutAbility
    {
        public enum RevealMessageType
        {
            None,
            RevealStarted,
            RevealPlayer,
            Total
        }
        
        /// <summary>
        /// Sent on NetworkEventID.RevealPlayer from the server to the revealer's connection only.
        /// For RevealStarted only playerID and MsgType are filled, so targetID and type keep their
        /// defaults.
        /// </summary>
        public class RevealMessage : MessageBase
        {
			public RevealMessageType MsgType;
			public IndicatorType type;
			public uint playerID;
			public uint targetID;

            /// <summary>
            /// NetworkMessage.ReadMessage&lt;T&gt; builds the message with a parameterless
            /// constructor before calling Deserialize.
            /// </summary>
            public RevealMessage() { }

			// IMPORTANT, YOU MUST WRITE IN THE SAME ORDER AS YOU READ
            public override void Serialize( NetworkWriter writer )
			{
				// Both enums are sent as 32-bit ints and both IDs as packed variable-length uints.
				// Deserialize must read the same four fields with the same widths in this exact
				// order, or every later field is misread.
				writer.Write((int)MsgType);
				writer.Write((int)type);
				writer.WritePackedUInt32(playerID);
				writer.WritePackedUInt32(targetID);
			}
            public override void Deserialize( NetworkReader reader )
            {
				MsgType = (RevealMessageType)reader.ReadInt32();
				type = (IndicatorType)reader.ReadInt32();
				playerID = reader.ReadPackedUInt32();
				targetID = reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// State for one revealed character, keyed by revealPlayerID. The server only fills the ID
        /// and type. The client also keeps the two timers, the VFX instance and the target object
        /// here.
        /// </summary>
        private class RevealPlayerData
        {
            // unique delayCR is needed for each player to get good timing between the UI on/off for each player
            public Coroutine revealDelayCR;
            /// <summary>
            /// Non-null from ShowRevealIndicator until the hide timer ends, meaning the indicator
            /// is shown. ClearRevealCoroutines uses this to decide whether to hide it.
            /// </summary>
            public Coroutine hideRevealedAfterDelayCR;

            // VFX
            public GameObject revealVFXObj;          // local copy of revealVFXPrefab stored while this revealed player exists
            public GameObject revealPlayerObj;       // to the game object of the revealed player so we can unregister from events etc.
            
            public IndicatorType revealType;
            public uint revealPlayerID;
        }

        /// <summary>
        /// Wwise event IDs posted through AkSoundEngine; a value of 0 posts nothing, since both
        /// audio paths check for 0.
        /// </summary>
        [UnityEngine.SerializeField]
        [InspectorDropdownAttribute(typeof(uint), typeof(AK.EVENTS))]
        private uint revealPositiveSound;
        [UnityEngine.SerializeField]
        [InspectorDropdownAttribute(typeof(uint), typeof(AK.EVENTS))]
        private uint revealNegativeSound;

        /// <summary>
        /// If a quarry or hunter reveal plays the positive cue before this time passes, the
        /// negative coroutine is stopped and never plays.
        /// </summary>
        [UnityEngine.Tooltip("delay after the server confirms the ability has started before we play negative audio (assuming no valid targets are displayed)")]
        [UnityEngine.SerializeField]
        private float negativeAudioDelay = 0.5f;
        /// <summary>
        /// OnEnable clamps this to below ActiveDuration. On the server it is also added to
        /// revealTime to set how long revealedPlayers is kept.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("delay before showing the reveal indicator so it ties into the audio")]
        private float revealIndicatorDelay = 1f;

        // ref to reveal vfx that lasts the revealTime and it is attached to the player that it is revealed on
        [UnityEngine.Tooltip("reveal VFX that will be instantiated at the reveal victim location.")]
        [UnityEngine.SerializeField]
        private GameObject revealVFXPrefab;

        /// <summary>
        /// Applies to every non-innocent reveal type. Innocent reveals use innocentRevealTime
        /// instead.
        /// </summary>
        [UnityEngine.Tooltip("How long does a player stay revealed for")]
        [UnityEngine.SerializeField]
        private float revealTime = 5f;
        [UnityEngine.Tooltip("How far away should players be revealed")]
        [UnityEngine.SerializeField]
        private float revealRange = 5f;
        /// <summary>
        /// Checked on both sides. When false, the server does not record innocents but still sends
        /// them, and the client drops those messages.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("should we reveal innocent players")]
        private bool revealInnocents = true;
        [UnityEngine.Tooltip("How long does an innocent player stay revealed for")]
        [UnityEngine.SerializeField]
        private float innocentRevealTime = 1f;

        /// <summary>
        /// On the server this lists characters revealed in the current use and feeds
        /// GetRevealedPlayerIDs. On the client it tracks the indicators and VFX pending or shown.
        /// </summary>
        private List<RevealPlayerData> revealedPlayers = new List<RevealPlayerData>();
        private XPlayer _player;
        /// <summary>
        /// Set only after a handler was registered on the shared client; OnDisable checks it so
        /// only the registering instance removes the handler.
        /// </summary>
        private bool registeredClientMessageHandlers = false;
        
        /// <summary>
        /// Becomes true on the first quarry or hunter reveal since the last ResetReveal. It
        /// suppresses further positive cues and the negative cue.
        /// </summary>
        private bool shownValidTarget = false;

        private Coroutine playNegativeAudioAfterDelayCR;
        /// <summary>
        /// Server-side timer that empties revealedPlayers after revealTime plus
        /// revealIndicatorDelay.
        /// </summary>
        private Coroutine clearRevealedPlayerIDsCR;

        /// <summary>
        /// Optional. When present, it supplies the origin for the range check instead of the
        /// transform position.
        /// </summary>
        private OffsetPosition offsetPosition;

        public override LoadoutAbilityType AbilityType { get { return LoadoutAbilityType.Reveal; } }

        /// <summary>
        /// Looked up lazily and cached. Unity's null check makes it look again if the cached
        /// component was destroyed.
        /// </summary>
        private XPlayer Player
        {
            get
            {
                if(_player == null)
	                _player = Utility.GetComponentForType<XPlayer>(gameObject);
                return _player;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            
            // The EventRemembered listener is registered only on the server, while OnDestroy
            // unregisters it on every instance.
            if (NetworkServer.active)
            {
                // server listens for player remembering a reveal environmental event
                EventHandler.RegisterEvent<ProjectX.AI.EventMemory>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.EventRemembered ), OnEventRemembered);
            }
	    }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Keeps the indicator delay inside the active window: with ActiveDuration 1 and a
            // delay of 1 it becomes 0.9; with ActiveDuration 0.05 it clamps to 0.
            if (revealIndicatorDelay >= ActiveDuration)
            {
                if(debug)
                    Debug.LogFormat("XReveal::OnEnable() revealIndicatorDelay must be less than activeDuration");
                revealIndicatorDelay = Mathf.Max(0f, ActiveDuration - 0.1f);
            }

            // player reveals register with this ability
            EventHandler.RegisterEvent<uint, IndicatorType>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.RevealPlayer ), OnPlayerRevealed);

            // OnAttacked hears attacks on this player here, and ShowRevealIndicator also registers
            // it on each revealed target. The FailedAttackStart registration below has no target
            // object, so it hears every player's failures and OnStartFailedAttack filters by ID.
            EventHandler.RegisterEvent<uint>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Attacked ), OnAttacked);

            // 605: if player tries to attack and this ability was active but didn't successfully attack, we should clear the hunter after a failed attack
            EventHandler.RegisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.FailedAttackStart), OnStartFailedAttack);
            
                
            offsetPosition = Utility.GetComponentForType<OffsetPosition>(this.gameObject);
            
            // If the player component is not found yet, registration is retried in
            // PreRequestStartAbility.
            if (Player)
            {
                RegisterForRevealMessage();
            }
        }

        private void RegisterForRevealMessage()
        {
            // Only the local player's instance handles reveal messages, and the flag stops it from
            // registering twice.
            if ((registeredClientMessageHandlers == false) && (Player.isLocalPlayer))
            {
                // client receives reveal messages
                if (UNetManager.Instance != null)
                {
                    var client = UNetManager.Instance.client;
                    if (client != null)
                    {
                        client.RegisterHandler((short)NetworkEventID.RevealPlayer, RecievedRevealPlayerMsg);
                        registeredClientMessageHandlers = true;
                    }
                }

                // Logs when no client or manager exists; the flag stays false so a later call can
                // try again.
                if(!registeredClientMessageHandlers)
                    Debug.LogErrorFormat(this.gameObject, "XReveal::RegisterForRevealMessage() local player has failed to register for NetworkEventID.RevealPlayer player message!");
            }
		}

        protected override void OnDisable()
        {
            base.OnDisable();
            
            EventHandler.UnregisterEvent<uint, IndicatorType>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.RevealPlayer ), OnPlayerRevealed);
            EventHandler.UnregisterEvent<uint>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Attacked ), OnAttacked);

            EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.FailedAttackStart ), OnStartFailedAttack);
            
            // Guarded by the flag so a non-local instance being disabled cannot remove the local
            // player's handler for this message ID.
            if (registeredClientMessageHandlers && UNetManager.Instance != null)
            {
                var client = UNetManager.Instance.client;
                if (client != null)
                {
                    client.UnregisterHandler((short)NetworkEventID.RevealPlayer);
                    registeredClientMessageHandlers = false;
                }
            }
            
            // Hides any shown indicators, destroys pending VFX and stops all timers for this
            // instance.
            ResetReveal();
	    }

        /// <summary>
        /// Resets the per-use state shared by server and client. Coroutines are stopped before the
        /// list is cleared because ClearAllRevealCoroutines needs the entries to hide indicators
        /// and destroy VFX; clearing first would leave them orphaned.
        /// </summary>
        void ResetReveal()
        {
            shownValidTarget = false;

            ClearAllRevealCoroutines();
            revealedPlayers.Clear();

            if (playNegativeAudioAfterDelayCR != null)
            {
                StopCoroutine(playNegativeAudioAfterDelayCR);
                playNegativeAudioAfterDelayCR = null;
            }

            if (clearRevealedPlayerIDsCR != null)
            {
                StopCoroutine(clearRevealedPlayerIDsCR);
                clearRevealedPlayerIDsCR = null;
            }
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent<ProjectX.AI.EventMemory>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.EventRemembered ), OnEventRemembered);
        }

        /// <summary>
        /// Called both for attacks on this player and for attacks on revealed targets. An attack on
        /// this player wipes every reveal. An attack on a revealed character drops only that entry
        /// after hiding its indicator.
        /// </summary>
        void OnAttacked(uint playerID)
        {
            // if we were revealing and then we got attacked, stop displaying reveals
            if (Player)
            {
                if (Player.netId.Value == playerID)
                    ResetReveal();
            }

            // clear rvearl data and stop revealing the player who was attacked
            RevealPlayerData playerData = GetRevealDataForPlayer(playerID, false);
            if (playerData != null)
            {
                ClearRevealCoroutines(playerData);
                revealedPlayers.Remove(playerData);
            }
        }
        
        /// <summary>
        /// Acts only when the failed attacker is both this component's player and the local player,
        /// because the listener is global.
        /// </summary>
        void OnStartFailedAttack(uint playerID)
        {
            if (this.Player != null && this.Player.PlayerID == playerID && PlayerManager.Instance.LocalPlayerID == playerID)
            {
                // only want to reset the quarry (since kills on another player wont affect us) and if this setting opts for it
                if (GameDataManager.Instance.QuarryAssignmentData.ResetQuarryAfterFailedAttack)
                {
                    // Only the first entry marked RevealedQuarry is removed; other reveals stay
                    // visible.
                    RevealPlayerData quarryPlayerData = GetRevealDataFromQuarry();
                    if (quarryPlayerData != null)
                    {
                        ClearRevealCoroutines(quarryPlayerData);
                        revealedPlayers.Remove(quarryPlayerData);
                    }
                }
            }
        }

        /// <summary>
        /// Both interrupt checks and the concurrency check return true unconditionally, so other
        /// actions can stop the reveal and it can run alongside other abilities.
        /// </summary>
        public override bool CanBeInterrupted()
        {
            return true;
        }

        public override bool CanBeInterruptedLocal()
        {
            return true;
        }
        
        public override bool IsConcurrentAbility()
        {
            return true;
        }

        /// <summary>
        /// Clears the previous use's client state before requesting a new start. It also retries
        /// handler registration in case OnEnable ran before the network client existed.
        /// </summary>
        protected override void PreRequestStartAbility()
        {
            base.PreRequestStartAbility();
            
            ResetReveal();
            
            if (registeredClientMessageHandlers == false && Player)
            {
                RegisterForRevealMessage();
            }
        }

        /// <summary>
        /// Runs on the server for the character that remembered the event, not the revealer. The
        /// event source is the revealer, and the result is sent back to it through RevealPlayer.
        /// </summary>
        void OnEventRemembered(ProjectX.AI.EventMemory memory)
        {
            if (memory.environmentEvent.EventType !=  EnvironmentEventType.Reveal)
                return;

            Vector3 position = this.transform.position;
            
            if (offsetPosition)
                position = offsetPosition.GetOffsetPosition();

            // Squared distances avoid a square root. With revealRange 5 the limit is 25, so a
            // source at offset (3,4,0) gives 25 and is accepted, while one 6 away gives 36 and is
            // ignored.
            float distance = (position - memory.sourcePosition).sqrMagnitude;

            if(distance > revealRange*revealRange)
                return;
            
            // check if this remembered event is a hunter or a target
            XPlayer targetPlayer = Utility.GetComponentForType<XPlayer>(memory.sourceObject);
            XActor actor = Utility.GetComponentForType<XActor>(this.gameObject);
            if (actor == null)
	            return;

            // quarry manager
            QuarryManager qm = GameManager.Instance.QuarryManager;
            // Defaults to innocent. The quarry check runs first, so if both relations hold the
            // target is shown as quarry.
            IndicatorType indType = IndicatorType.RevealedInnocent;
            uint targetPlayerID = targetPlayer.netId.Value;
            uint playerID = actor.netId.Value;

            if (qm.IsQuarryForPlayer(targetPlayerID, playerID))
                indType = IndicatorType.RevealedQuarry;
	        else if (qm.IsHunterForPlayer(targetPlayerID, playerID))
                indType = IndicatorType.RevealedHunter;

            // broadcast to the player that we were green revealed
            EventHandler.ExecuteEvent<uint, IndicatorType>(targetPlayer.gameObject, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.RevealPlayer ), playerID, indType);
        }

        void OnPlayerRevealed(uint revealedPlayerID, IndicatorType revealType)
        {
			// Server-only. The RevealPlayer event raised by OnEventRemembered lands here on the
			// revealer's component.
			if (NetworkServer.active)
            {
                // An existing entry for the same ID is reused, so repeated reveals only overwrite
                // the type.
                if ( ( revealType != IndicatorType.RevealedInnocent ) || ( revealInnocents == true ) )
                {
                    RevealPlayerData playerData = GetRevealDataForPlayer(revealedPlayerID, true);
                    playerData.revealType = revealType;
                }
                
                // Sent even for innocents that were not recorded; the client applies the same
                // revealInnocents filter.
                if (Player != null && Player.HasValidConnectionToClient)
                {
                    RevealMessage msg = new RevealMessage();
                    msg.playerID = Player.netId.Value;
                    msg.targetID = revealedPlayerID;
                    msg.type = revealType;
                    msg.MsgType = RevealMessageType.RevealPlayer;
                    NetworkServer.SendToClient(Player.connectionToClient.connectionId, (short)NetworkEventID.RevealPlayer, msg);
                }
                
			}
		}

        /// <summary>
        /// On the server, each start clears the previous reveals and keeps new ones for revealTime
        /// plus revealIndicatorDelay. The generator makes nearby characters remember a Reveal
        /// event, and the client is told so it can schedule the negative cue.
        /// </summary>
        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            if (NetworkServer.active)
            {
                // SERVER HAS STARTED ABILITY

                ResetReveal();

                // With the defaults of 5 and 1, revealedPlayers is emptied 6 seconds after the
                // start, matching when the client would hide the last indicator.
                clearRevealedPlayerIDsCR = StartCoroutine(ClearRevealPlayerIDsAfterDelay(revealTime + revealIndicatorDelay));

		        // create the environmental event (all other players will also hear when they come within range of this player
			    EnvironmentEventGenerator generator = Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
			    if (generator != null)
	                generator.StartGeneratingEvent( EnvironmentEventType.Reveal, null );

                if (Player != null && Player.HasValidConnectionToClient)
                {
                    RevealMessage msg = new RevealMessage();
                    msg.playerID = Player.netId.Value;
                    msg.MsgType = RevealMessageType.RevealStarted;
                    NetworkServer.SendToClient(Player.connectionToClient.connectionId, (short)NetworkEventID.RevealPlayer, msg);
                }
            }
        }

        void ClearAllRevealCoroutines()
        {
            for(int i = 0; i < revealedPlayers.Count; i++)
                ClearRevealCoroutines(revealedPlayers[i]);
        }
        
        /// <summary>
        /// Hides an indicator that is showing, or destroys VFX created for a reveal still waiting
        /// on its delay. Each field is set to null so a later call skips work already done.
        /// </summary>
        void ClearRevealCoroutines(RevealPlayerData playerData)
        {
            if (playerData.hideRevealedAfterDelayCR != null)
            {
                StopCoroutine(playerData.hideRevealedAfterDelayCR);
                HideRevealIndicator(playerData);
                playerData.hideRevealedAfterDelayCR = null;
            }

            if (playerData.revealDelayCR != null)
            {
                StopCoroutine(playerData.revealDelayCR);
                if (playerData.revealVFXObj != null)
                    GameObject.Destroy(playerData.revealVFXObj);
                playerData.revealDelayCR = null;
            }
        }

        /// <summary>
        /// Returns the first quarry entry found, or null when no quarry is currently revealed.
        /// </summary>
        RevealPlayerData GetRevealDataFromQuarry()
        {
            for(int i = 0; i < revealedPlayers.Count; i++)
            {
                if(revealedPlayers[i].revealType == IndicatorType.RevealedQuarry)
                    return revealedPlayers[i];
            }

            return null;
        }
        
        /// <summary>
        /// get the playerData of the revealed player for this playerID
        /// </summary>
        /// <param name="playerID">revealed player id to get data for, or create a new data entry</param>
        /// <param name="createNew">should we create a new entry if the playerID was not found?</param>
        /// <returns>RevealPlayerData ref to the player data in the list matching the playerID passed in, or a new entry, or null if not found and not creating.</returns>
        private RevealPlayerData GetRevealDataForPlayer(uint playerID, bool createNew)
        {
           for(int i = 0; i < revealedPlayers.Count; i++)
            {
                if(revealedPlayers[i].revealPlayerID == playerID)
                    return revealedPlayers[i];
            }

            // Looking the ID up before creating an entry keeps at most one entry per revealed
            // character.
            if (createNew)
            {
                RevealPlayerData data = new RevealPlayerData();
                data.revealPlayerID = playerID;
                revealedPlayers.Add(data);
                return data;             
            }

            return null;
        }

        // client has received msg that a player should be revealed
        private void RecievedRevealPlayerMsg(NetworkMessage msg)
		{
	        // Client handler. Messages arrive only on the revealer's connection, and the ID check
	        // below also ignores any message addressed to a different player.
	        RevealMessage revealMessage = msg.ReadMessage<RevealMessage>();

			if (revealMessage.playerID == PlayerManager.Instance.LocalPlayerID)
            {
                // local player is registered, player has started using reveal
                if(revealMessage.MsgType == RevealMessageType.RevealStarted)
                {
                    // play audio after delay
                    if (playNegativeAudioAfterDelayCR != null)
                        StopCoroutine(playNegativeAudioAfterDelayCR);
                    // A new start restarts the negative timer, so the cue is measured from the
                    // latest RevealStarted.
                    playNegativeAudioAfterDelayCR = StartCoroutine(PlayNegativeAudioAfterDelay(negativeAudioDelay));
                }
                else if (revealMessage.MsgType == RevealMessageType.RevealPlayer)
                {
                    // Innocent reveals are dropped here when disabled, before any entry or VFX is
                    // created.
                    if ( ( revealMessage.type == IndicatorType.RevealedInnocent ) && ( revealInnocents == false ) )
                        return;

                    RevealPlayerData playerData = GetRevealDataForPlayer(revealMessage.targetID, true);
                    playerData.revealPlayerID = revealMessage.targetID;
                    playerData.revealType = revealMessage.type;
                    
                    // stop any previous delay coroutine and busy wait for revealIndicatorDelay to show this reveal
                    if (playerData.revealDelayCR != null)
                        StopCoroutine(playerData.revealDelayCR);
                    // Restarting the delay means repeated messages for the same target show the
                    // indicator revealIndicatorDelay after the latest one.
                    playerData.revealDelayCR = StartCoroutine(ShowRevealIndicatorAfterDelay(revealIndicatorDelay, playerData));
                }
            }
        }

        /// <summary>
        /// Starts the hide timer before raising AddIndicator. If the target actor was never found,
        /// the timer still runs and removes the entry, but no indicator or Attacked listener is
        /// added.
        /// </summary>
        void ShowRevealIndicator(RevealPlayerData playerData)
        {
            // just in case it's still active
            if (playerData.hideRevealedAfterDelayCR != null)
            {
                StopCoroutine(playerData.hideRevealedAfterDelayCR);
                HideRevealIndicator(playerData);
            }

            // Quarry and hunter use revealTime, innocents use innocentRevealTime; with the
            // defaults that is 5 versus 1 second.
            var time = revealTime;
            if (playerData.revealType == IndicatorType.RevealedInnocent)
                time = innocentRevealTime;

            // start the timer for when to stop revealing
            playerData.hideRevealedAfterDelayCR = StartCoroutine( HideRevealedAfterDelay(time, playerData) );

            if (playerData.revealPlayerObj != null)
            {
                // start the reveal
                EventHandler.ExecuteEvent<uint, IndicatorType, uint, GameObject>( ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.AddIndicator ), PlayerManager.Instance.LocalPlayerID, playerData.revealType, playerData.revealPlayerID, playerData.revealPlayerObj );

                // register for attacks on the revealed player
                EventHandler.RegisterEvent<uint>(playerData.revealPlayerObj, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Attacked ), OnAttacked);
            }
        }

        /// <summary>
        /// Does nothing for entries whose type is None. Otherwise it removes the indicator, stops
        /// listening for attacks on the target, and destroys the VFX.
        /// </summary>
        void HideRevealIndicator(RevealPlayerData playerData)
        {
            // turned off the outline UI and off vfx
            if (playerData.revealType != IndicatorType.None)
            {
                if (playerData.revealPlayerObj != null)
                {
                    // turn off the reveal
                    EventHandler.ExecuteEvent<uint, IndicatorType, uint>( ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.RemoveIndicator ), PlayerManager.Instance.LocalPlayerID, playerData.revealType, playerData.revealPlayerID );
                    
                    // unregister for attacks on the player revealed
                    EventHandler.UnregisterEvent<uint>(playerData.revealPlayerObj, ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Attacked ), OnAttacked);
                }

                if (playerData.revealVFXObj != null)
                    GameObject.Destroy(playerData.revealVFXObj);
            }
        }

        private IEnumerator HideRevealedAfterDelay(float delay, RevealPlayerData playerData) 
        {
            // busy wait
	       	yield return new WaitForSeconds(delay);

            HideRevealIndicator(playerData);

            playerData.hideRevealedAfterDelayCR = null;
            // Removing the entry here drops the ID from GetRevealedPlayerIDs once the indicator is
            // gone.
            revealedPlayers.Remove(playerData);
        }
        
        /// <summary>
        /// VFX, achievement and positive audio run before the wait so they line up with the audio.
        /// The indicator itself appears only after the delay.
        /// </summary>
        private IEnumerator ShowRevealIndicatorAfterDelay(float delay, RevealPlayerData playerData)
        {
            // Without a matching actor there is no object to parent VFX to or show an indicator
            // on, and revealPlayerObj stays null.
            XActor targetActor = GameManager.Instance.GetActorByNetId(playerData.revealPlayerID);
            if (targetActor != null)
            {
                // this is the only place we can get the player prefab game object that it has been revealed on, so create the vfx locally and parent to the player
                if (playerData.revealVFXObj == null && revealVFXPrefab != null)
                    playerData.revealVFXObj = GameObject.Instantiate(revealVFXPrefab);

                if (playerData.revealVFXObj != null)
                {
                    playerData.revealVFXObj.transform.parent = targetActor.transform;
                    playerData.revealVFXObj.transform.localPosition = Vector3.zero;
                    playerData.revealVFXObj.transform.localRotation = Quaternion.identity;
                    playerData.revealVFXObj.SetActive(true);
                }

                playerData.revealPlayerObj = targetActor.gameObject;
            }

            // Credited for every quarry or hunter reveal message, including repeats for the same
            // target.
            if (playerData.revealType == IndicatorType.RevealedHunter || playerData.revealType == IndicatorType.RevealedQuarry)
                Player.AbilityAchievement(LoadoutAbilityType.Reveal);

            if (shownValidTarget == false && revealPositiveSound != 0)
            {
                // play the positive audio queue as soon as the indicator is shown

                if (( playerData.revealType == IndicatorType.RevealedQuarry ) || ( playerData.revealType == IndicatorType.RevealedHunter ))
                {
                    shownValidTarget = true;

                    AkSoundEngine.PostEvent(revealPositiveSound, this.gameObject);

                    // Cancels the pending negative cue so a reveal with a valid target never also
                    // plays the failure sound.
                    if (playNegativeAudioAfterDelayCR != null)
                    {
                        // stop playing negative sound if playing
                        StopCoroutine(playNegativeAudioAfterDelayCR);
                        playNegativeAudioAfterDelayCR = null;
                    }
                }
            }

            // busy wait
	       	yield return new WaitForSeconds(delay);

            ShowRevealIndicator(playerData);
        }

        /// <summary>
        /// Returns a new list, so callers cannot change revealedPlayers through it.
        /// </summary>
        public List<uint> GetRevealedPlayerIDs()
        {
            List<uint> playerIDs = new List<uint>();
            for(int i = 0; i < revealedPlayers.Count; i++)
                playerIDs.Add(revealedPlayers[i].revealPlayerID);
            return playerIDs;
        }

        private IEnumerator PlayNegativeAudioAfterDelay(float delay)
        {
            // busy wait
	       	yield return new WaitForSeconds(delay);

            // Plays only if no quarry or hunter was shown during the delay.
            if (shownValidTarget == false && revealNegativeSound != 0)
                AkSoundEngine.PostEvent(revealNegativeSound, this.gameObject);

            playNegativeAudioAfterDelayCR = null;
        }

        private IEnumerator ClearRevealPlayerIDsAfterDelay(float delay) 
        {
            // busy wait
	       	yield return new WaitForSeconds(delay);

            // Same stop-then-clear order as ResetReveal, but it leaves shownValidTarget and the
            // negative timer alone.
            ClearAllRevealCoroutines();
            revealedPlayers.Clear();
            
            clearRevealedPlayerIDsCR = null;
        }

        /// <summary>
        /// Reports this ability to game stats as a reveal action.
        /// </summary>
        internal override GameStatsManager.RecordedGameActionTypes RecordedGameActionType
        { get { return GameStatsManager.RecordedGameActionTypes.reveal; } }
    }
}

using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using ProjectX.Player;
using ProjectX.EventSystem;
using ProjectX.Networking;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using BrareBex.Achievements;
using SELDELOR.Utils;
using ProjectX.Characters;

namespace ProjectX
{
	// you can add this to the messages so in case we don't want to handle them within the player
	// manager but rather to have a specific manager to handle them, this manager will be registered
	// to this network similarly as the PlayerManager
	public class MessageNetworkManager : MonoBehaviour
	{
		/// <summary>
		/// Ids of the messages the game state sends to every client, numbered as their NetworkEventID
		/// counterparts.
		/// </summary>
		public enum MessageType : short
		{
			NetworkMsgManagerMessage = (short)NetworkEventID.NetworkMsgManagerMessage,
			NetworkMsgManagerIntMessage = (short)NetworkEventID.NetworkMsgManagerIntMessage,
			FreezeLocalPlayerInput = (short)NetworkEventID.FreezeLocalPlayerInput,
			UnFreezeLocalPlayerInput = (short)NetworkEventID.UnFreezeLocalPlayerInput,
			SetMovementStateNormal = (short)NetworkEventID.SetMovementStateNormal,
		}


		#region Types

		/// <summary>
		/// message to send simple messages to/from the host
		/// </summary>
		public class NetworkMsgManagerMessage : MessageBase
		{
			/// <summary>
			/// type of the message being sent
			/// </summary>
			public NetworkMessageType messageType;


			/// <summary>
			/// serialize the message
			/// </summary>
			public override void Serialize(NetworkWriter writer)
			{
				// The enum is written as a full 32-bit int, so its numeric values must stay the
				// same on host and clients.
				writer.Write((int)messageType);
			}


			/// <summary>
			/// deserialize the message
			/// </summary>
			public override void Deserialize(NetworkReader reader)
			{
				messageType = (NetworkMessageType)reader.ReadInt32();
			}
		}


		/// <summary>
		/// message to send messages with an int to/from the host
		/// </summary>
		public class NetworkMsgManagerIntMessage : MessageBase
		{
			/// <summary>
			/// type of the message being sent
			/// </summary>
			public NetworkMessageType messageType;

			/// <summary>
			/// value to be sent inside the message
			/// </summary>
			public int value;


			/// <summary>
			/// serialize the message
			/// </summary>
			public override void Serialize(NetworkWriter writer)
			{
				writer.Write((int)messageType);
				// The value is cast to uint for packed encoding. Deserialize casts it back, so
				// negative ints survive the round trip.
				writer.WritePackedUInt32((uint)value);
			}


			/// <summary>
			/// deserialize the message
			/// </summary>
			public override void Deserialize(NetworkReader reader)
			{
				messageType = (NetworkMessageType)reader.ReadInt32();
				value = (int)reader.ReadPackedUInt32();
			}
		}


		/// <summary>
		/// message to send a kill from host
		/// </summary>
		public class NetworkMsgManagerKillMessage : MessageBase
		{
            // number of parameters being sent in this message
            public const int KillMessageParams = 11;


			/// <summary>
			/// type of the message being sent
			/// </summary>
			public NetworkMessageType messageType;

			/// <summary>
			/// ID of killer
			/// </summary>
			public uint killer;

			/// <summary>
			/// ID of victim
			/// </summary>
			public uint victim;
			
			/// <summary>
			/// base value of successful kill
			/// </summary>
			public int baseKillValue;
            
            /// <summary>
            /// bonus for successful kill
            /// </summary>
			public KillBonus bonus;

            /// <summary>
            /// type of kill
            /// </summary>
			public KillType killType;

            /// <summary>
            /// whether successful kill was a riposte
            /// </summary>
			public bool riposte;

            /// <summary>
            /// whether killer was disguised
            /// </summary>
			public bool killerDisguised;

            /// <summary>
            /// whether hunter AI or votary's bodyguard was nearby
            /// </summary>
			public bool hunterNearby;

            /// <summary>
            /// whether the guard was nearby
            /// </summary>
			public bool guardNearby;

            /// <summary>
            /// whether the victim was revealed
            /// </summary>
			public bool victimRevealed;

            /// <summary>
            /// exposure modifier of the victim
            /// </summary>
			public float exposureMod;


			/// <summary>
			/// serialize the message
			/// </summary>
			public override void Serialize(NetworkWriter writer)
			{
				// The field order here must match Deserialize exactly, and the count must stay at
				// KillMessageParams. Changing one side only shifts every field that follows.
				writer.Write((int)messageType);
				writer.WritePackedUInt32(killer);
				writer.WritePackedUInt32(victim);
				// The int goes through a packed unsigned write and is cast back on read, so it
				// round-trips. A negative value takes the longest packed encoding.
				writer.WritePackedUInt32((uint)baseKillValue);
				writer.Write((int)bonus);
				writer.Write((int)killType);
				writer.Write(riposte);
				writer.Write(killerDisguised);
				writer.Write(hunterNearby);
				writer.Write(guardNearby);
				writer.Write(victimRevealed);
				writer.Write(exposureMod);
			}


			/// <summary>
			/// deserialize the message
			/// </summary>
			public override void Deserialize(NetworkReader reader)
			{
				messageType = (NetworkMessageType)reader.ReadInt32();
				killer = reader.ReadPackedUInt32();
				victim = reader.ReadPackedUInt32();
				baseKillValue = (int)reader.ReadPackedUInt32();
				bonus = (KillBonus)reader.ReadInt32();
				killType = (KillType)reader.ReadInt32();
				riposte = reader.ReadBoolean();
				killerDisguised = reader.ReadBoolean();
				hunterNearby = reader.ReadBoolean();
				guardNearby = reader.ReadBoolean();
				victimRevealed = reader.ReadBoolean();
				exposureMod = reader.ReadSingle();
			}
		}

		#endregion Types



		//---------------------------------------------------------------------------
		//-------------------------------- DATA -------------------------------------
		//---------------------------------------------------------------------------
		#region Data

		/// <summary>
		/// singleton manager reference
		/// </summary>
		static MessageNetworkManager instance = null;

		/// <summary>
		/// scriptable object with the different messages for the networking
		/// </summary>
		[SerializeField]
		NetworkMessageData networkMessageData;

        /// <summary>
        /// whether the server messages have been registered
        /// </summary>
        bool serverMessagesRegistered = false;

        /// <summary>
        /// whether the client messages have been registered
        /// </summary>
        bool clientMessagesRegistered = false;

		/// <summary>
		/// whether initial should be ignored (for the first message of a given type)
		/// </summary>
		Dictionary<NetworkMessageType, bool> ignoreInitial = new Dictionary<NetworkMessageType, bool>();

		/// <summary>
		/// messages to ignore for initial (for use with ignoreInitial variable)
		/// </summary>
		List<NetworkMessageType> ignoreMessages = new List<NetworkMessageType>();

		/// <summary>
		/// time delay for killFavourSetup method - used for coroutine and to accommodate scoreboard panel iris wipe show order - set in storyboard
		/// </summary>
		[SerializeField]
		float delayedSetupKillFavourPanelTime = 2f;

        /// <summary>
        /// whether movement data can be batched as messages (turned off during menu etc.)
        /// </summary>
        bool allowMovementBatching = true;

		#endregion Data


		//---------------------------------------------------------------------------
		//------------------------------ ACCESSORS ----------------------------------
		//---------------------------------------------------------------------------
		#region Accessors
 
		/// <summary>
		/// singleton manager accessor
		/// </summary>
		public static MessageNetworkManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// time delay for killFavourSetup method - used for coroutine and to accommodate scoreboard panel iris wipe show order - set in storyboard
		/// </summary>
		public float DelayedSetupKillFavourPanelTime
		{
			get { return delayedSetupKillFavourPanelTime; }
		}

        /// <summary>
        /// whether movement data can be batched as messages (turned off during menu etc.)
        /// </summary>
        public bool AllowMovementBatching
        {
            get { return allowMovementBatching; }
            set { allowMovementBatching = value; }
        }

        #endregion Accessors






		//---------------------------------------------------------------------------
		//------------------------------- METHODS -----------------------------------
		//---------------------------------------------------------------------------
		#region Methods

        /// <summary>
        /// whether the local player is the victim for a relevant network message
        /// </summary>
        public static bool IsLocalPlayerVictim(NetworkMessageData.MessageData messageData)
        {
            if (messageData.messageType == NetworkMessageType.QuarryKill
            || messageData.messageType == NetworkMessageType.HunterKill
            || messageData.messageType == NetworkMessageType.InnocentKill
            || messageData.messageType == NetworkMessageType.InnocentKillSelfDefence
            || messageData.messageType == NetworkMessageType.KilledByQuarry
            || messageData.messageType == NetworkMessageType.KilledByHunter
            || messageData.messageType == NetworkMessageType.KilledInnocently
            || messageData.messageType == NetworkMessageType.ArrestedDuringAttack
            )
			{
                // Only index 0 is read here, so one value is enough. IsLocalPlayerKiller needs at
                // least two.
                if (messageData.values != null && messageData.values.Length >= 1)
                {
                    // NOTE: victim is at index [0] and killer is at index [1]
                    
                    if (PlayerManager.Instance != null && PlayerManager.Instance.LocalPlayerID != 0 && PlayerManager.Instance.LocalPlayerID == (uint)messageData.values[0])
                    {
                        return true;
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("{0}::IsLocalPlayerVictim - passed message data of type {1} but these do not contain victim/killer IDs", "MessageNetworkManager", messageData.messageType.ToString());
            }
            return false;
        }

        /// <summary>
        /// whether the local player is the killer for a relevant network message
        /// </summary>
        public static bool IsLocalPlayerKiller(NetworkMessageData.MessageData messageData)
        {
            if (messageData.messageType == NetworkMessageType.QuarryKill
            || messageData.messageType == NetworkMessageType.HunterKill
            || messageData.messageType == NetworkMessageType.InnocentKill
            || messageData.messageType == NetworkMessageType.InnocentKillSelfDefence
            || messageData.messageType == NetworkMessageType.KilledByQuarry
            || messageData.messageType == NetworkMessageType.KilledByHunter
            || messageData.messageType == NetworkMessageType.KilledInnocently
            || messageData.messageType == NetworkMessageType.ArrestedDuringAttack
            || messageData.messageType == NetworkMessageType.Humiliate
            )
			{
                if (messageData.values != null && messageData.values.Length >= 2)
                {
                    // NOTE: victim is at index [0] and killer is at index [1]
                    
                    if (PlayerManager.Instance != null && PlayerManager.Instance.LocalPlayerID != 0 && PlayerManager.Instance.LocalPlayerID == (uint)messageData.values[1])
                    {
                        return true;
                    }
                }
            }
            else if (messageData.messageType == NetworkMessageType.ArrestedDuringHumiliation
            || messageData.messageType == NetworkMessageType.ArrestedPreAttack
            )
            {
                // Arrest-before-attack messages carry only the arrested player's ID, so exactly
                // one value is required, not the usual victim/killer pair.
                if (messageData.values != null && messageData.values.Length == 1)
                {
                    // NOTE: player is at index 0
                    
                    if (PlayerManager.Instance != null && PlayerManager.Instance.LocalPlayerID != 0 && (int)PlayerManager.Instance.LocalPlayerID == (int)messageData.values[0])
                    {
                        return true;
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("{0}::IsLocalPlayerKiller - passed message data of type {1} but these do not contain victim/killer IDs", "MessageNetworkManager", messageData.messageType.ToString());
            }
            return false;
        }

        /// <summary>
        /// whether the local player is the target for a relevant network message
        /// </summary>
        public static bool IsLocalPlayerTarget(NetworkMessageData.MessageData messageData)
        {
            if (messageData.messageType == NetworkMessageType.ArrestedDuringHumiliation
            || messageData.messageType == NetworkMessageType.ArrestedPreAttack
            )
            {
                if (messageData.values != null && messageData.values.Length > 0)
                {
                    // NOTE: target is at index 0
                    
                    if (PlayerManager.Instance != null && PlayerManager.Instance.LocalPlayerID != 0 && PlayerManager.Instance.LocalPlayerID == (int)messageData.values[0])
                    {
                        return true;
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("{0}::IsLocalPlayerTarget - passed message data of type {1} but these do not contain target IDs", "MessageNetworkManager", messageData.messageType.ToString());
            }
            return false;
        }

        /// <summary>
        /// set manager
        /// </summary>
		void Awake()
		{
			// The most recently awakened instance replaces any earlier one.
			instance = this;
			
			// network message managr is on the host so any clients messaging through it won't be able to be ignored by this function...
			ignoreMessages.Add(NetworkMessageType.NewQuarry);
			ignoreMessages.Add(NetworkMessageType.NewHunter);

			// Every ignored type starts as false, meaning its first message has not been seen yet.
			for (int i = 0; i < ignoreMessages.Count; i++)
			{
				ignoreInitial.Add(ignoreMessages[i], false);
			}
		}


        /// <summary>
        /// update loop
        /// </summary>
		void Update()
        {
            // Runs every frame, so queued movement goes out at most one frame late.
            XMovementBatchMessage.SendBatchMovement();
        }


		/// <summary>
		/// start listening to game server related messages
		/// </summary>
		public void StartServerMessaging()
		{
			// events for the server to share these events with the clients
			EventHandler.RegisterEvent<CoreGameLoop.KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillOrStunResolved);
			EventHandler.RegisterEvent<CoreGameLoop.KillData>(Events.GetEventIDString(EventID.StunResolved), OnKillOrStunResolved);
			
			// register network messages for server
			NetworkServer.RegisterHandler((short)FavourNetworkMsgType.ClientDetailsMessage, ReceiveClientDetailsMessage);
			NetworkServer.RegisterHandler((short)FavourNetworkMsgType.GenericMessage, ReceiveGenericMessageServer);
			serverMessagesRegistered = true;
        }


		/// <summary>
		/// start listening to character client related messages
		/// </summary>
		public void StartClientMessaging()
		{
			// Handlers are only registered when a client exists. Otherwise the flag stays false
			// and StopClientMessaging skips unregistering.
			if (UNetManager.Instance.client != null)
			{
				// register network messages for client
				UNetManager.Instance.client.RegisterHandler((short)FavourNetworkMsgType.String, ReceivedNetworkMessage);
				UNetManager.Instance.client.RegisterHandler((short)FavourNetworkMsgType.Int, ReceivedNetworkIntMessage);
				UNetManager.Instance.client.RegisterHandler((short)FavourNetworkMsgType.Kill, ReceivedNetworkKillMessage);
				UNetManager.Instance.client.RegisterHandler((short)FavourNetworkMsgType.ConnectionConfirmation, ReceiveConnectionConfirmation);
				UNetManager.Instance.client.RegisterHandler((short)FavourNetworkMsgType.GenericMessage, ReceiveClientGenericMessage);
				clientMessagesRegistered = true;
			}
		}
		

		/// <summary>
		/// end listening to server related messages
		/// </summary>
		public void StopServerMessaging()
		{
			// events for the server to share these events with the clients
			EventHandler.UnregisterEvent<CoreGameLoop.KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillOrStunResolved);
			EventHandler.UnregisterEvent<CoreGameLoop.KillData>(Events.GetEventIDString(EventID.StunResolved), OnKillOrStunResolved);
			
			// unregister network messages for server
			// NOTE: host/server might be trying to unregister handler for server that is nonexistent
			if (serverMessagesRegistered)
			{
				NetworkServer.UnregisterHandler((short)FavourNetworkMsgType.ClientDetailsMessage);
				NetworkServer.UnregisterHandler((short)FavourNetworkMsgType.GenericMessage);
			}
        }


		/// <summary>
		/// end listening to character client related messages
		/// </summary>
		public void StopClientMessaging()
		{
			// unregister network messages for client
			// only need to unregister both... register should override previous set registration... just checking network manager exists so it doesn't throw an error going to lobby
			if (clientMessagesRegistered && UNetManager.Instance != null)
			{
				NetworkClient client = UNetManager.Instance.client;
				if (client != null)
				{
					UNetManager.Instance.client.UnregisterHandler((short)FavourNetworkMsgType.String);
					UNetManager.Instance.client.UnregisterHandler((short)FavourNetworkMsgType.Int);
					UNetManager.Instance.client.UnregisterHandler((short)FavourNetworkMsgType.Kill);
					UNetManager.Instance.client.UnregisterHandler((short)FavourNetworkMsgType.ConnectionConfirmation);
					UNetManager.Instance.client.UnregisterHandler((short)FavourNetworkMsgType.GenericMessage);
				}
			}


		}


        /// <summary>
        /// callback for unregistering network events
        /// </summary>
		void OnDestroy()
        {
			// Both stops are called on destroy. Each one is guarded by its own registration flag.
			StopServerMessaging();
			StopClientMessaging();
		}


        /// <summary>
        /// callback for kill being resolved
        /// </summary>
		void OnKillOrStunResolved(CoreGameLoop.KillData killData)
		{
			// Only the server turns resolved kills into network messages, so clients that also
			// raise these events send nothing.
			if (!NetworkServer.active)
			{
				return;
			}

			// show the scoreboards
			NetworkMsgManagerKillMessage killMsg = new NetworkMsgManagerKillMessage();
			killMsg.killer = killData.killerID;
			killMsg.victim = killData.deceasedID;
			killMsg.bonus = killData.killBonus;
            // The base value is computed on the host and travels in the message, so every client
            // scores the kill with the same value.
            killMsg.baseKillValue = RewardManager.Instance.GetRewardForWeapon(killData.killerID, killData.weaponType);
			killMsg.killType = killData.killType;
			killMsg.riposte = killData.isRiposte;
			killMsg.guardNearby = killData.guardNearby;
			killMsg.killerDisguised = killData.killerDisguised;
			killMsg.victimRevealed = killData.victimRevealed;
			killMsg.exposureMod = killData.exposureMod;
			
			// Arrest is checked before the kill type, so an arrested quarry or hunter kill is sent
			// only as ArrestedDuringAttack.
			if (killData.arrested)
			{
				killMsg.messageType = NetworkMessageType.ArrestedDuringAttack;
			}
			else if (killData.killType == KillType.KILL_QUARRY)
			{
				killMsg.messageType = NetworkMessageType.QuarryKill;
			}
			else if (killData.killType == KillType.KILL_HUNTER)
			{
				killMsg.messageType = NetworkMessageType.HunterKill;
			}
			else if (killData.killType == KillType.KILL_INNOCENT || killData.killType == KillType.KILL_SELFDEFENSE)
			{
				// Self-defence kills go out under the same InnocentKill type. Each client rebuilds
				// InnocentKillSelfDefence from the riposte flag.
				killMsg.messageType = NetworkMessageType.InnocentKill;
			}
            else if (killData.killType == KillType.KILL_DEATH_TRIGGER)
            {
                // environmental death, don't send message
                return;
            }
			else
			{
				if (Debug.isDebugBuild) Debug.LogWarningFormat("{0}::OnKillOrStunResolved - not able to handle resolved kill: killer = {1}, victim = {2}, killType = {3}, arrested = {4}, riposte = {5}",
				"MessageNetworkManager", killData.killerID, killData.deceasedID, killData.killType.ToString(), killData.arrested, killData.isRiposte);
				return;
			}

			if (PlayerManager.Instance != null)
			{
				PlayerManager.Instance.SafeSendToAll((short)FavourNetworkMsgType.Kill, killMsg);
			}
		}


		/// <summary>
		/// callback for when a network message is received
		/// </summary>
		/// <param name="msg">messge received from the host</param>
		void ReceivedNetworkMessage(NetworkMessage msg)
		{
			NetworkMsgManagerMessage realMsg = msg.ReadMessage<NetworkMsgManagerMessage>();
			if (realMsg != null)
			{
				ClientSendMessage(realMsg.messageType);
			}
		}


		/// <summary>
		/// callback for when a network message is received
		/// </summary>
		/// <param name="msg">messge received from the host</param>
		void ReceivedNetworkIntMessage(NetworkMessage msg)
		{
			NetworkMsgManagerIntMessage realMsg = msg.ReadMessage<NetworkMsgManagerIntMessage>();
			if (realMsg != null)
			{
				ClientSendMessage(realMsg.messageType, realMsg.value);
			}
		}


		/// <summary>
		/// callback for when a KILL message is received
        /// - building message parameters from MessageData
		/// </summary>
		/// <param name="msg">messge received from the host/server</param>
		void ReceivedNetworkKillMessage(NetworkMessage msg)
		{
			NetworkMsgManagerKillMessage realMsg = msg.ReadMessage<NetworkMsgManagerKillMessage>();
			if (realMsg != null)
			{
				ClientSendMessage(realMsg.messageType, realMsg.victim, realMsg.killer, realMsg.baseKillValue, realMsg.bonus, 
						realMsg.killType, realMsg.riposte, realMsg.killerDisguised, realMsg.hunterNearby, realMsg.guardNearby, realMsg.victimRevealed,
						realMsg.exposureMod);
			}
		}


		/// <summary>
		/// received when the character is confirmed in the server/host
		/// </summary>
		/// <param name="msg">messge received from the host</param>
		void ReceiveConnectionConfirmation(NetworkMessage msg)
		{
			ConnectionConfirmation realMsg = msg.ReadMessage<ConnectionConfirmation>();
			if (realMsg != null)
			{
			}
		}


		/// <summary>
		/// reset initial messages to be ignored
		/// </summary>
		public void ResetInitialIgnoreMessages()
		{
			// Call this before a new round so the first NewQuarry and NewHunter messages of that
			// round are dropped again.
			for (int i = 0; i < ignoreMessages.Count; i++)
			{
				ignoreInitial[ignoreMessages[i]] = false;
			}
		}


		/// <summary>
		/// received when a character is received from a network client
		/// </summary>
		/// <param name="msg">messge received from the client</param>
		void ReceiveClientDetailsMessage(NetworkMessage msg)
		{
			ClientDetailsMessage realMsg = msg.ReadMessage<ClientDetailsMessage>();
			if (realMsg != null)
			{
				UNetManager.Instance.ClientDetailsReceived(realMsg.lobbyID, msg.conn);
			}
		}
		

		/// <summary>
		/// received when a character is to be sent to a server
		/// </summary>
		internal void SendClientDetailsMessage(ulong lobbyID)
		{
			ClientDetailsMessage msg = new ClientDetailsMessage();
			msg.lobbyID = lobbyID;
			
			// This check is always true, because msg was just constructed above.
			if (msg != null)
				UNetManager.Instance.client.Send((short)FavourNetworkMsgType.ClientDetailsMessage, msg);
		}


		/// <summary>
		/// sends a message with a description
		/// </summary>
		public void ClientSendMessage(NetworkMessageType messageType, params object[] objects)
		{
			// ignore initial character set (it will be sent on chracter load)
			if (NetworkClient.active)
			{
				// The first message of each type in ignoreMessages is dropped, because it is sent
				// again when the character loads. Later messages of that type pass through.
				if (CheckIgnoreInitial(messageType) == true)
				{
					if (networkMessageData != null)
					{
						// Achievements are checked against the host's type before the remap below.
						// The remapped victim-side types (KilledBy..., BeenCountered...) would
						// never match the checks in CheckAchievements.
						CheckAchievements(messageType, objects);

						// overwrite type if needed (i.e. for killed messages or 'been countered' messages)
						NetworkMessageType actualType = GetClientSideMessageType(messageType, objects);
						
						NetworkMessageData.MessageData data = networkMessageData.messageDatas.Find(x => x.messageType == actualType);
						if (data != null)
						{
							// HACK: hijacking use of event to send specific number of objects to the panels
							// NOTE: below is preferable - message data probably doesn't need 'copying' as it gets copied again in receiver before being processed...
							NetworkMessageData.MessageData hackedMessageData = new NetworkMessageData.MessageData();
							hackedMessageData.Copy(data);
							hackedMessageData.values = objects;
							
							EventHandler.ExecuteEvent<NetworkMessageData.MessageData>(Events.GetEventIDString(EventID.ReceivedNetworkMessage), hackedMessageData);
						}
					}
					else
					{
						Debug.LogError("MessageNetworkManager::ClientSendMessage - networkMessageData is null; cannot send message to panels!");
					}
				}
			}
		}


        /// <summary>
        /// overwrite side-agnostic message for client-side logic (i.e. a generic 'killed' message becomes 'killed by votary')
        /// </summary>
		NetworkMessageType GetClientSideMessageType(NetworkMessageType originalType, params object[] objects)
		{
			// Both the remap below and the achievement check rely on the index layout set by
			// ReceivedNetworkKillMessage: [0] victim, [1] killer, [5] riposte. Reordering those
			// arguments changes what every index means.
			if (PlayerManager.Instance != null && PlayerManager.Instance.LocalPlayerID != 0 && objects != null && objects.Length >= 11)
			{
				// objects[5] is a bool that describes whether attack was countered
				if ((bool)objects[5] == true)
				{
					// objects[0] is victim's ID and objects[1] is killer's ID
					if ((uint)objects[0] == PlayerManager.Instance.LocalPlayerID)
					{
						if (originalType == NetworkMessageType.QuarryKill ||
						originalType == NetworkMessageType.KilledByHunter)
						{
							return NetworkMessageType.BeenCounteredByHunter;
						}
						if (originalType == NetworkMessageType.HunterKill ||
						originalType == NetworkMessageType.KilledByQuarry)
						{
							return NetworkMessageType.BeenCounteredByQuarry;
						}
						else
						{
							return NetworkMessageType.BeenCountered;
						}
					}
					else if ((uint)objects[1] == PlayerManager.Instance.LocalPlayerID)
					{
						// if local player is the killer
						if (originalType == NetworkMessageType.InnocentKill)
						{
							return NetworkMessageType.InnocentKillSelfDefence;
						}
					}
				}

				// check if local player is victim - gets relevant string from pairing
				if (originalType == NetworkMessageType.QuarryKill)
				{
					if ((uint)objects[0] == PlayerManager.Instance.LocalPlayerID)
					{
						return NetworkMessageType.KilledByHunter;
					}
				}
				else if (originalType == NetworkMessageType.HunterKill)
				{
					if ((uint)objects[0] == PlayerManager.Instance.LocalPlayerID)
					{
						return NetworkMessageType.KilledByQuarry;
					}
				}
				else if (originalType == NetworkMessageType.InnocentKill)
				{
					if ((uint)objects[0] == PlayerManager.Instance.LocalPlayerID)
					{
						return NetworkMessageType.KilledInnocently;
					}
				}
			}

			return originalType;
		}


        /// <summary>
        /// check whether message of given type should be sent to client (for some mesages there is an initial message that we don't want to send)
        /// </summary>
		bool CheckIgnoreInitial(NetworkMessageType messageType)
		{
			// A type missing from the dictionary always passes. A listed type returns false
			// exactly once, then true until ResetInitialIgnoreMessages sets its flag back.
			if (ignoreInitial.ContainsKey(messageType) && ignoreInitial[messageType] == false)
			{
				ignoreInitial[messageType] = true;
				return false;
			}
			return true;
		}

 
        /// <summary>
        /// callback for character client generic message being received from server
        /// </summary>
		void ReceiveClientGenericMessage(NetworkMessage msg)
		{
			ByteMessage byteMsg = msg.ReadMessage<ByteMessage>();

			HandleClientByteMessage(byteMsg);
		}


		/// <summary>
		/// take required action for client byte message
		/// </summary>
		void HandleClientByteMessage(ByteMessage msg)
		{
			if (msg != null)
			{
				msg.TakeAction();
			}
		}


        /// <summary>
        /// take required action for client generic message
        /// </summary>
		void HandleClientGenericMessage(GenericMessage msg)
		{
			if (msg != null)
			{
				msg.TakeAction();
			}
		}

		
        /// <summary>
        /// callback for server/host generic message being received from character client
        /// </summary>
		void ReceiveGenericMessageServer(NetworkMessage msg)
		{
			ByteMessage byteMsg = msg.ReadMessage<ByteMessage>();

			HandleServerByteMessage(byteMsg, msg.conn);
		}


		/// <summary>
		/// take required action for server byte message
		/// </summary>
		void HandleServerByteMessage(ByteMessage msg, NetworkConnection conn)
		{
			if (msg != null)
			{
				// An active client here means a listen host. The message gets the host's own
				// client connection rather than a relay connection.
				if (NetworkClient.active)
				{
					// NOTE: conn is same as others and message expects a local player's connection, not the host's relays
					msg.HostTakeAction(conn);
				}
				else
				{
					msg.DedicatedTakeAction(conn);
				}
			}
		}


        /// <summary>
        /// check required action with server-conpatible logic - also handles local servers
        /// </summary>
		void HandleServerGenericMessage(GenericMessage msg, NetworkConnection conn)
		{
			if (msg != null)
			{
				if (NetworkClient.active)
				{
					// NOTE: conn is same as others and message expects a local player's connection, not the host's relays
					msg.HostTakeAction(conn);
				}
				else
				{
					msg.DedicatedTakeAction(conn);
				}
			}
		}

        

		/// <summary>
		/// send generic message to server
		/// </summary>
		internal void SendGenericMessageToServer(GenericMessage msg)
		{
			// NOTE: if activeing local server have to emulate packet, but no need to serilize it
			if (NetworkServer.active)
			{
				// NOTE: conn is same as other properties and message expects a local player's connection, not the host's relays
				if (UNetManager.Instance.client != null)
				{
					HandleServerGenericMessage(msg, UNetManager.Instance.client.connection);
				}
				else
				{
					// On a dedicated server there is no local client, so the handler gets a null
					// connection.
					HandleServerGenericMessage(msg, null);
				}
			}
			// if client, get byte message version of generic message, send the message, return memory to pool
			else
			{
				// The message is sent before its buffer is returned. Returning the buffer first
				// would let the pool reuse the data while it is still being sent.
				ByteMessage byteMsg = ByteMessage.GetByteMessage(msg);

				SendByteMessageToServer(byteMsg);

				msg.ReturnMemory(byteMsg.data);
			}
		}


		/// <summary>
		/// send byte message to server
		/// </summary>
		internal void SendByteMessageToServer(ByteMessage msg)
		{
			// The send is skipped silently when the client is missing or not connected. The caller
			// still returns the buffer afterwards.
			if (UNetManager.Instance != null && UNetManager.Instance.client != null && UNetManager.Instance.client.isConnected)
			{
				UNetManager.Instance.client.Send((short)FavourNetworkMsgType.GenericMessage, msg);
			}
		}


		/// <summary>
		/// send generic message to clients
		/// </summary>
		internal void SendGenericMessageToClients(GenericMessage msg)
		{
			ByteMessage byteMsg = ByteMessage.GetByteMessage(msg);

			SendByteMessageToClients(byteMsg);

			// The buffer goes back to the pool only after the send to all clients.
			msg.ReturnMemory(byteMsg.data);
		}


		/// <summary>
		/// send byte message to clients
		/// </summary>
		internal void SendByteMessageToClients(ByteMessage msg)
		{
			// Only the server sends to clients. On a client this does nothing.
			if ((NetworkServer.active) && PlayerManager.Instance != null)
			{
				PlayerManager.Instance.SafeSendToAll((short)FavourNetworkMsgType.GenericMessage, msg);
			}
		}


		/// <summary>
		/// send generic message to specific client
		/// </summary>
		internal void SendGenericMessageToConnection(GenericMessage msg, int connectionId)
		{
			ByteMessage byteMsg = ByteMessage.GetByteMessage(msg);

			SendByteMessageToConnection(byteMsg, connectionId);

			msg.ReturnMemory(byteMsg.data);
		}


		/// <summary>
		/// send byte message to specific client
		/// </summary>
		internal void SendByteMessageToConnection(ByteMessage msg, int connectionId)
		{
			if (NetworkServer.active)
			{
				NetworkServer.SendToClient(connectionId, (short)FavourNetworkMsgType.GenericMessage, msg);
			}
		}


		/// <summary>
		/// unlock any achievements triggered by this message
		/// </summary>
		void CheckAchievements(NetworkMessageType originalType, params object[] objects)
		{
			// Only kill messages carry 11 values (victim, killer, base value, bonus, kill type,
			// riposte, disguised, hunter nearby, guard nearby, revealed, exposure), so string and
			// int messages never reach the checks below.
			if (objects != null && objects.Length >= 11)
			{
				// Index 1 is the killer in the 11-value kill layout, so statistics and
				// achievements are only credited on the killer's own machine.
				uint receivingPlayerID = (uint)objects[1]; // NOTE: same for all valid messages that call this function

				if (PlayerManager.Instance.LocalPlayerID == receivingPlayerID)
				{
					// favour
					if (RewardManager.Instance)
					{
						int favour = RewardManager.Instance.GetTotalScoreForMessage(originalType, objects);
						
						// total:
						AchievementsManager.Instance.AddToStatistic(Statistics.total_favour, favour);
						
						// per character:
						XPlayer player = PlayerManager.Instance.GetLocalPlayer();
						if (player != null)
						{
							BaseCharacter character = Opsive.ThirdPersonController.Utility.GetComponentForType<BaseCharacter>(player.gameObject);
							if (character != null)
							{
								switch (character.CharacterType)
								{
									case CharacterType.Admiral:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_admiral, favour);
										break;
									case CharacterType.Assassin:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_assassin, favour);
										break;
									case CharacterType.Brute:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_brute, favour);
										break;
									case CharacterType.Dodger:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_dodger, favour);
										break;
									case CharacterType.Doxy:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_doxy, favour);
										break;
									case CharacterType.Duchess:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_duchess, favour);
										break;
									case CharacterType.Prince:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_prince, favour);
										break;
									case CharacterType.Tracker:
										AchievementsManager.Instance.AddToStatistic(Statistics.total_favour_tracker, favour);
										break;
									default:
										Debug.LogErrorFormat("{0}::CheckAchievements - failed to assign a character favour for character type '{1}'", "MessageNetworkManager", character.CharacterType);
										break;
								}
							}
						}
					}



					if (originalType == NetworkMessageType.Humiliate)
					{
						// counters
						AchievementsManager.Instance.AddToStatistic(Statistics.ability_humiliate, 1); // istats count of humiliations - unlocks at first

						// unlocks and istats
						if ((bool)objects[7]) // (hunter nearby)
						{
							AchievementsManager.Instance.UnlockAchievement(Achievements.ABILITY_HUMILIATE_NEARBYHUNTER);
						}
					}

					if (originalType == NetworkMessageType.QuarryKill || originalType == NetworkMessageType.HunterKill)
					{
						// unlocks and counters
						if ((bool)objects[5]) // (riposte/counter)
						{
							AchievementsManager.Instance.AddToStatistic(Statistics.ability_counter, 1); // istats count of counter - unlocks at first
						}
						if ((bool)objects[8]) // (guard nearby)
						{
							AchievementsManager.Instance.UnlockAchievement(Achievements.ABILITY_COUNTER_NEARBYGUARD);
						}
						if ((bool)objects[6]) // (disguised)
						{
							AchievementsManager.Instance.AddToStatistic(Statistics.ability_disguise, 1); // istats count of disguise - unlocks at first
						}



						if (originalType == NetworkMessageType.QuarryKill)
						{
							// bonus values
							KillBonus bonus = (KillBonus)objects[3]; // (bonus type)

							// istats - count of types of kill
							AchievementsManager.Instance.AddToStatistic(Statistics.kills_quarry, 1); // (count of all, not destructive... unlocks at first)
							// Bonus is a flag set, so one kill can add to several of these
							// counters at once. For example, Exposed plus Killstreak adds 1 to the
							// vignette count and 1 to the killstreak count.
							if ((bonus & KillBonus.Exposed) > 0)
							{
								AchievementsManager.Instance.AddToStatistic(Statistics.kills_quarry_vignette, 1); // (cumulative... adds to count above... unlocks at first)
							}
							if ((bonus & KillBonus.Hidden) > 0)
							{
								AchievementsManager.Instance.AddToStatistic(Statistics.kills_quarry_exposed, 1);
							}
							if ((bonus & KillBonus.Ability) > 0)
							{
								AchievementsManager.Instance.AddToStatistic(Statistics.kills_quarry_ability, 1);
							}
							if ((bonus & KillBonus.KillStreak) > 0)
							{
								AchievementsManager.Instance.AddToStatistic(Statistics.kills_quarry_killstreak, 1);
							}

							// unlocks
							if ((bool)objects[9]) // (was revealed)
							{
								AchievementsManager.Instance.UnlockAchievement(Achievements.KILL_QUARRY_REVEALED);
							}
							// The unboxing casts must match the boxed types passed from
							// ReceivedNetworkKillMessage: index 2 is an int and index 3 a
							// KillBonus, so casting either to another type throws
							// InvalidCastException.
							if ((int)objects[2] == 5 && bonus == KillBonus.All) // (base kill value is 5 and all bonuses)
							{
								AchievementsManager.Instance.UnlockAchievement(Achievements.KILL_QUARRY_MAXBONUS);
							}
						}

						if (originalType == NetworkMessageType.HunterKill)
						{
							// istats
							AchievementsManager.Instance.AddToStatistic(Statistics.kills_hunter, 1); // unlocks at first
						}
					}
				}
			}
		}







        #endregion Methods
		//---------------------------------------------------------------------------
		//------------------------------ COROUTINES ---------------------------------
		//---------------------------------------------------------------------------
		#region Coroutines
		#endregion Coroutines
	}
}

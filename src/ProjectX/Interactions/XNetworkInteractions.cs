/*
 * Shares a character's "has interactable" state with its other networked copies. The public
 * AddInteractable and RemoveInteractable raise the HasInteractable event at once where this object
 * is the local player or the server. They then route the interactable's netId to the server, as a
 * command from the local player or as a direct call for a server-side AI. On the server the id is
 * resolved back to an object, the event is raised there, and an RPC carries the id to clients,
 * where copies that are neither the local player nor the server raise it too. Remove follows the
 * same path but raises the event with null, and the behaviour keeps no synchronised state.
 */
using ProjectX.EventSystem;
using ProjectX.Networking;
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Characters;
using SELDELOR.Utils;

namespace ProjectX.Interactions
{
	public class XNetworkInteractions : NetworkBehaviour
	{
		/// <summary>
		/// Turns on DebugLog tracing of each step of the add and remove paths.
		/// </summary>
		public bool debug = false;

		private XActor actor;

		/// <summary>
		/// Looked up on first use and cached; while no XActor is found, the lookup repeats on every
		/// access.
		/// </summary>
		private XActor Actor { get { if (actor == null) { actor = Utility.GetComponentForType<XActor>(gameObject); } return actor; } }

		/// <summary>
		/// Reads the actor's IsLocalPlayerOrServerAI flag. It is false when the object has no
		/// XActor, which sends a non-local-player caller to the warning branch of AddInteractable
		/// and RemoveInteractable.
		/// </summary>
		private bool IsServerAI
		{
			get
			{
				if (Actor != null)
				{
					return Actor.IsLocalPlayerOrServerAI;
				}

				return false;
			}
		}

		/// <summary>
		/// Called when this character gains an interactable. An interactable without a
		/// NetworkIdentity is only announced locally and never reaches other peers.
		/// </summary>
		public void AddInteractable(XInteractable interactable)
		{
			if (debug)
			{
				DebugLog.Log(this, "Add Interactable - Player: " + gameObject.name + ", Interactable: " + interactable.name);
			}

			if (isLocalPlayer || isServer)
			{
				EventHandler.ExecuteEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.HasInteractable), interactable);
			}

			var networkIdentity = Utility.GetComponentForType<NetworkIdentity>(interactable.gameObject);
			if (networkIdentity != null)
			{
				// The local player reaches the server through a command, while a server-side AI is
				// already on the server and calls the server path directly.
				if (isLocalPlayer)
				{
					CallCmdAddInteractable(networkIdentity.netId);
				}
				else if (IsServerAI)
				{
					ServerAddInteractable(networkIdentity.netId);
				}
				else
				{
					DebugLog.LogWarning(this, "Add Interactable - NOT local player or ServerAI: Player: " + gameObject.name + ", Interactable: " + interactable.name);
				}
			}
		}

		/// <summary>
		/// Raises the event with null, which clears the interactable instead of naming the removed
		/// one, so the argument only serves to find its netId.
		/// </summary>
		public void RemoveInteractable (XInteractable interactable)
		{
			if (debug)
			{
				DebugLog.Log(this, "Remove Interactable - Player: " + gameObject.name);
			}

			if (isLocalPlayer || isServer)
			{
				EventHandler.ExecuteEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.HasInteractable), null);
			}

			var networkIdentity = Utility.GetComponentForType<NetworkIdentity>(interactable.gameObject);
			if (networkIdentity != null)
			{
				if (isLocalPlayer)
				{
					CallCmdRemoveInteractable(networkIdentity.netId);
				}
				else if (IsServerAI)
				{
					ServerRemoveInteractable(networkIdentity.netId);
				}
				else
				{
					DebugLog.LogWarning(this, "Remove Interactable - NOT local player or ServerAI: Player: " + gameObject.name);
				}
			}
		}

		/// <summary>
		/// Server half of the add path. If UNetManager.Instance is missing or the id no longer
		/// resolves to an object, nothing is raised and no RPC is sent. Otherwise the event is
		/// raised on the server first, then RpcAddInteractable is broadcast.
		/// </summary>
		private void ServerAddInteractable(NetworkInstanceId interactableID)
		{
			if(UNetManager.Instance != null)
			{
				var interactable = UNetManager.Instance.FindLocalObject(interactableID);
				if (interactable != null)
				{
					if (debug)
					{
						DebugLog.Log(this, "CmdAddInteractable - Player: " + gameObject.name + ", Interactable: " + interactable.name);
					}

					AddInteractable(interactableID);
					CallRpcAddInteractable(interactableID);
				}
			}
		}

		/// <summary>
		/// Runs on the server when the owning client's command arrives, or is called directly on a
		/// host.
		/// </summary>
		[Command]
		private void CmdAddInteractable(NetworkInstanceId interactableID)
		{
			ServerAddInteractable(interactableID);
		}

		/// <summary>
		/// Uses the same checks and order as ServerAddInteractable and ends with
		/// RpcRemoveInteractable.
		/// </summary>
		private void ServerRemoveInteractable(NetworkInstanceId interactableID)
		{
			if (UNetManager.Instance != null)
			{
				var interactable = UNetManager.Instance.FindLocalObject(interactableID);
				if (interactable != null)
				{
					if (debug)
					{
						DebugLog.Log(this, "CmdRemoveInteractable - Player: " + gameObject.name + ", Interactable: " + interactable.name);
					}

					RemoveInteractable(interactableID);
					CallRpcRemoveInteractable(interactableID);
				}
			}
		}

		[Command]
		private void CmdRemoveInteractable(NetworkInstanceId interactableID)
		{
			ServerRemoveInteractable(interactableID);
		}

		/// <summary>
		/// Skips the local player and the server, which already raised the event in AddInteractable
		/// or ServerAddInteractable, so only remote copies on other clients act here.
		/// </summary>
		[ClientRpc]
		private void RpcAddInteractable(NetworkInstanceId interactableID)
		{
			if (!isLocalPlayer && !isServer)
			{
				AddInteractable(interactableID);
			}
		}

		/// <summary>
		/// Applies the same filter as RpcAddInteractable.
		/// </summary>
		[ClientRpc]
		private void RpcRemoveInteractable(NetworkInstanceId interactableID)
		{
			if (!isLocalPlayer && !isServer)
			{
				RemoveInteractable(interactableID);
			}
		}

		/// <summary>
		/// Resolves the id to the local object and raises the event with its XInteractable
		/// component. Ids that do not resolve, and objects without that component, are ignored.
		/// Expects UNetManager.Instance to be set, which ServerAddInteractable checks before
		/// calling here.
		/// </summary>
		private void AddInteractable(NetworkInstanceId interactableID)
		{
			var interactable = UNetManager.Instance.FindLocalObject(interactableID);
			if (interactable != null)
			{
				if (debug)
				{
					DebugLog.Log(this, "AddInteractable - Player: " + gameObject.name + ", Interactable: " + interactable.name);
				}
				var xInteractable = Utility.GetComponentForType<XInteractable>(interactable.gameObject);
				if (xInteractable != null)
				{
                    EventHandler.ExecuteEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.HasInteractable), xInteractable);
				}
			}
		}

		/// <summary>
		/// Raises the event with null, but only if the id still resolves to an object carrying
		/// XInteractable.
		/// </summary>
		private void RemoveInteractable(NetworkInstanceId interactableID)
		{
			var interactable = UNetManager.Instance.FindLocalObject(interactableID);
			if (interactable != null)
			{
				if (debug)
				{
					DebugLog.Log(this, "RemoveInteractable - Player: " + gameObject.name + ", Interactable: " + interactable.name);
				}
				var xInteractable = Utility.GetComponentForType<XInteractable>(interactable.gameObject);
				if (xInteractable != null)
				{
                    EventHandler.ExecuteEvent<XInteractable>(gameObject, Events.GetEventIDString(EventID.HasInteractable), null);
				}
			}
		}

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Receives the add command and is registered in the static constructor. It reads only the
        /// interactable id, so this read must stay in step with the last write in
        /// CallCmdAddInteractable.
        /// </summary>
        protected static void InvokeCmdCmdAddInteractable(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdAddInteractable called on client.");
                return;
            }
            ((XNetworkInteractions)obj).CmdAddInteractable(reader.ReadNetworkId());
        }

        protected static void InvokeCmdCmdRemoveInteractable(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdRemoveInteractable called on client.");
                return;
            }
            ((XNetworkInteractions)obj).CmdRemoveInteractable(reader.ReadNetworkId());
        }

        /// <summary>
        /// Sends the add command from a client. A host, which is a client and also the server,
        /// skips the wire and calls the command body directly. Otherwise the message holds the two
        /// header shorts, the id from kCmdCmdAddInteractable, this object's netId and the
        /// interactable id, sent on channel 0. The id and netId lead it to
        /// InvokeCmdCmdAddInteractable on the matching instance.
        /// </summary>
        public void CallCmdAddInteractable(NetworkInstanceId interactableID)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdAddInteractable called on server.");
                return;
            }
            if (isServer)
            {
                CmdAddInteractable(interactableID);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)XNetworkInteractions.kCmdCmdAddInteractable);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(interactableID);
            this.SendCommandInternal(networkWriter, 0, "CmdAddInteractable");
        }

        /// <summary>
        /// Uses the same layout as CallCmdAddInteractable, keyed by kCmdCmdRemoveInteractable.
        /// </summary>
        public void CallCmdRemoveInteractable(NetworkInstanceId interactableID)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdRemoveInteractable called on server.");
                return;
            }
            if (isServer)
            {
                CmdRemoveInteractable(interactableID);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)XNetworkInteractions.kCmdCmdRemoveInteractable);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(interactableID);
            this.SendCommandInternal(networkWriter, 0, "CmdRemoveInteractable");
        }

        /// <summary>
        /// Handles the add RPC on a client, and logs and drops the call if no client is active.
        /// </summary>
        protected static void InvokeRpcRpcAddInteractable(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAddInteractable called on server.");
                return;
            }
            ((XNetworkInteractions)obj).RpcAddInteractable(reader.ReadNetworkId());
        }

        protected static void InvokeRpcRpcRemoveInteractable(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcRemoveInteractable called on server.");
                return;
            }
            ((XNetworkInteractions)obj).RpcRemoveInteractable(reader.ReadNetworkId());
        }

        /// <summary>
        /// Broadcasts the add RPC and works only while the server is active. The layout matches the
        /// command except for its header value and the RPC id, and the last write is what
        /// InvokeRpcRpcAddInteractable reads.
        /// </summary>
        public void CallRpcAddInteractable(NetworkInstanceId interactableID)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAddInteractable called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)XNetworkInteractions.kRpcRpcAddInteractable);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(interactableID);
            this.SendRPCInternal(networkWriter, 0, "RpcAddInteractable");
        }

        public void CallRpcRemoveInteractable(NetworkInstanceId interactableID)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcRemoveInteractable called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)XNetworkInteractions.kRpcRpcRemoveInteractable);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(interactableID);
            this.SendRPCInternal(networkWriter, 0, "RpcRemoveInteractable");
        }
		/// <summary>
		/// Message ids for the two commands and the two RPCs. Sending and registration read the
		/// same field, so both ends agree as long as each peer holds the same value.
		/// </summary>
		private static int kCmdCmdAddInteractable;
		private static int kCmdCmdRemoveInteractable;
		private static int kRpcRpcAddInteractable;
		private static int kRpcRpcRemoveInteractable;

		/// <summary>
		/// Registers each id with its Invoke handler before any instance exists, so incoming
		/// commands and RPCs can be dispatched. It also registers the behaviour name with
		/// NetworkCRC.
		/// </summary>
		static XNetworkInteractions()
		{
			kCmdCmdAddInteractable = 1020164634;
			NetworkBehaviour.RegisterCommandDelegate(typeof(XNetworkInteractions), kCmdCmdAddInteractable, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdAddInteractable));
			kCmdCmdRemoveInteractable = 698269771;
			NetworkBehaviour.RegisterCommandDelegate(typeof(XNetworkInteractions), kCmdCmdRemoveInteractable, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRemoveInteractable));
			kRpcRpcAddInteractable = -238719100;
			NetworkBehaviour.RegisterRpcDelegate(typeof(XNetworkInteractions), kRpcRpcAddInteractable, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAddInteractable));
			kRpcRpcRemoveInteractable = 947378849;
			NetworkBehaviour.RegisterRpcDelegate(typeof(XNetworkInteractions), kRpcRpcRemoveInteractable, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcRemoveInteractable));
			NetworkCRC.RegisterBehaviour("XNetworkInteractions", 0);
		}

		/// <summary>
		/// No state is synchronised: nothing is written and false reports no change, and
		/// OnDeserialize reads nothing in turn.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool flag = default(bool);
			return flag;
		}
        
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
		}
	}
}

/*
 * Relays clue assignment changes from the server to every client and keeps a per-player list of
 * the clues this player holds. On the server, the clue assigned and unassigned events raised on
 * this player's game object are each forwarded as a ClientRpc that carries only the clue's network
 * id. On each client, the RPC resolves that id to the local clue object and tells its Clue
 * component which player (by PlayerID, and whether it is the local player) gained or lost it. The
 * RPC then adds or removes the id's value in the list. The XPlayer component is looked up lazily
 * and cached on first use.
 */
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Abilities.Items;
using ProjectX.Abilities;
using ProjectX.Interactions;
using ProjectX.Networking;
using System.Collections.Generic;
using SELDELOR.Utils;

namespace ProjectX.Player
{
    public class XPlayerClues : NetworkBehaviour
    {
        public bool debug = false;
        //--------------------------------------------------

        private List<uint> assignedClues = new List<uint>();
        /// <summary>
        /// Returns the live list rather than a copy, so a caller that changes it changes the
        /// tracked set. It holds NetworkInstanceId.Value numbers and is changed only by the two
        /// RPCs below.
        /// </summary>
        public List<uint> AssignedClues { get { return assignedClues; } }

        private XPlayer _player;
        private XPlayer Player
        {
            // The lookup is retried on every access while it fails, because _player stays null and
            // each failed access logs the error again.
            get { if (_player == null) { _player = Utility.GetComponentForType<XPlayer>(gameObject); if(_player == null) { Debug.LogErrorFormat(gameObject, "XPlayerAttack ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", name); } } return _player; }
        }

        //--------------------------------------------

        public override void OnStartServer()
        {
            base.OnStartServer();

            // The handlers are registered only when this instance starts on the server, so
            // client-only copies learn about clue changes solely through the RPCs.
            EventHandler.RegisterEvent<NetworkInstanceId>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerClueAssigned), OnPlayerClueAssigned);
            EventHandler.RegisterEvent<NetworkInstanceId>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerClueUnassigned), OnPlayerClueUnassigned);
        }
       
        void OnDestroy()
        {
            // Unregistration runs on every instance, including client copies that never
            // registered.
            EventHandler.UnregisterEvent<NetworkInstanceId>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerClueAssigned), OnPlayerClueAssigned);
            EventHandler.UnregisterEvent<NetworkInstanceId>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.PlayerClueUnassigned), OnPlayerClueUnassigned);
        }

        //--------------------------------------------

        [Server]
        void OnPlayerClueAssigned(NetworkInstanceId netID)
        {
            // Returns with a warning when no server is active, so a client can never send the RPC.
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void ProjectX.Player.XPlayerClues::OnPlayerClueAssigned(UnityEngine.Networking.NetworkInstanceId)' called on client"); return; }

            if (debug) { DebugLog.Log(this, string.Format("OnPlayerClueAssigned  - Clue NetID: {0}", netID)); }
            // Only the id crosses the network, and each client resolves it to its own copy of the
            // clue object.
            RpcPlayerClueAssigned(netID);
        }

        [Server]
        void OnPlayerClueUnassigned(NetworkInstanceId netID)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void ProjectX.Player.XPlayerClues::OnPlayerClueUnassigned(UnityEngine.Networking.NetworkInstanceId)' called on client"); return; }

            if (debug) { DebugLog.Log(this, string.Format("OnPlayerClueUnassigned - Clue NetID: {0}", netID)); }
            RpcPlayerClueUnassigned(netID);
        }

        //--------------------------------------------

        [ClientRpc]
        void RpcPlayerClueAssigned(NetworkInstanceId netID)
        {
            if (debug) { DebugLog.Log(this, string.Format("RpcPlayerClueAssigned  - Clue NetID: {0}", netID)); }
            // If the id resolves to no object on this client, nothing is recorded and only an
            // optional debug warning is written.
            var netObject = UNetManager.Instance.FindLocalObject(netID);
            if (netObject != null)
            {
                var clue = Utility.GetComponentForType<Clue>(netObject);
                if (clue != null && Player != null)
                {
                    // The clue is notified before the duplicate check. Two assign RPCs for id 7
                    // therefore call ClientAssignPlayer twice, but the list holds 7 only once.
                    clue.ClientAssignPlayer(Player.PlayerID, isLocalPlayer);
                    if (!assignedClues.Contains(netID.Value))
                    {
                        assignedClues.Add(netID.Value);
                        if (debug) { DebugLog.Log(this, string.Format("RpcPlayerClueAssigned - Clue: {0}, Total: {1}", clue.gameObject.name, assignedClues.Count)); }
                    }
                    else
                    {
                        if (debug) { DebugLog.LogWarning(this, string.Format("RpcPlayerClueAssigned  - Clue Already Assigned! - NetID: {0}", netID)); }
                    }
                }
                else
                {
                    if (debug) { DebugLog.LogWarning(this, string.Format("RpcPlayerClueAssigned  - Clue Component Not Found! - NetID: {0}", netID)); }
                }
            }
            else
            {
                if (debug) { DebugLog.LogWarning(this, string.Format("RpcPlayerClueAssigned  - Clue Network Game Object Not Found! - NetID: {0}", netID)); }
            }
        }

        [ClientRpc]
        void RpcPlayerClueUnassigned(NetworkInstanceId netID)
        {
            if(debug) { DebugLog.Log(this, string.Format("RpcPlayerClueUnassigned  - Clue NetID: {0}", netID)); }
            var netObject = UNetManager.Instance.FindLocalObject(netID);
            if (netObject != null)
            {
                var clue = Utility.GetComponentForType<Clue>(netObject);
                if (clue != null && Player != null)
                {
                    // As with assignment, the clue is told about the unassignment even when the id
                    // was never in the list. In that case the list is left unchanged and only a
                    // debug warning follows.
                    clue.ClientUnassignPlayer(Player.PlayerID, isLocalPlayer);
                    if (assignedClues.Contains(netID.Value))
                    {
                        assignedClues.Remove(netID.Value);
                        if (debug) { DebugLog.Log(this, string.Format("RpcPlayerClueUnassigned - Clue: {0}, Total: {1}", clue.gameObject.name, assignedClues.Count)); }
                    }
                    else
                    {
                        if (debug) { DebugLog.LogWarning(this, string.Format("RpcPlayerClueUnassigned  - Clue Not Assigned! - NetID: {0}", netID)); }
                    }
                }
                else
                {
                    if (debug) { DebugLog.LogWarning(this, string.Format("RpcPlayerClueAssigned  - Clue Component Not Found! - NetID: {0}", netID)); }
                }
            }
            else
            {
                if (debug) { DebugLog.LogWarning(this, string.Format("RpcPlayerClueAssigned  - Clue Network Game Object Not Found! - NetID: {0}", netID)); }
            }
        }
    }
}

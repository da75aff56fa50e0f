/*
 * Tracks which players a networked clue is assigned to and drives the clue's feedback for the
 * local player. On the server, AssignPlayer adds players and raises PlayerClueAssigned on the
 * player's object and VignetteBecameClue. Players are dropped again when the global UnassignClues
 * event fires or when Found runs. Clients mirror the list through ClientAssignPlayer and
 * ClientUnassignPlayer. Search and Found send RPCs to every client, and only the client whose
 * local player ID matches acts on them. While the exclaim image is enabled, Update spins it about
 * its local y-axis.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using SELDELOR.Utils;
using ProjectX.UI.HUD;
using ProjectX.Player;
using UnityEngine.UI;

namespace ProjectX.Interactions
{
    public class Clue : NetworkBehaviour
    {
        /// <summary>
        /// When true, start-up, assignment and find steps are written to DebugLog.
        /// </summary>
        public bool debug = false;
        [SerializeField]
        [Tooltip("The type of the clue, if this clue should not be used set to 'Off'")]
        private ClueType clueType = ClueType.Off;
        [SerializeField]
        [Tooltip("Is this clue is for quarry or hunter(s) or both?")]
        private ClueFor clueFor;
        [SerializeField]
        [Tooltip("Exclaim HACK for now - appears when it is a clue for the local player")]
        private Image clueImage;

        /// <summary>
        /// Spin rate for the exclaim image in degrees per second; it is static, so every clue
        /// shares it.
        /// </summary>
        private static float rotateSpeed = 100.0f;
        /// <summary>
        /// Network IDs of the players assigned to this clue; the add paths check Contains first, so
        /// each ID appears at most once. It is a plain list, so the server and each client keep
        /// separate copies through the calls below.
        /// </summary>
        private List<uint> assignedPlayers = new List<uint>();
        private VignetteInteractable _vignette;

        public ClueType ClueType
        {
            get
            {
                return clueType;
            }
            set
            {
                clueType = value;
            }
        }
        public ClueFor ClueFor
        {
            get
            {
                return clueFor;
            }
        }
        public Image ClueImage
        {
            get
            {
                return clueImage;
            }
            set
            {
                clueImage = value;
            }
        }
        /// <summary>
        /// True when at least one ID is in this instance's own list, whether on the server or on a
        /// client.
        /// </summary>
        public bool HasAssignedPlayers
        {
            get
            {
                return assignedPlayers.Count > 0;
            }
        }
        public VignetteInteractable Vignette
        {
            get
            {
                return _vignette;
            }
            set
            {
                _vignette = value;
            }
        }

        private void Start()
        {
            if (debug)
            {
                DebugLog.Log(this, "Clue.Start: cluefor" + clueFor + " clue type: " + clueType);
            }
        }

        /// <summary>
        /// Removes the UnassignClues handler that OnStartServer registered, so the event system
        /// stops calling a destroyed clue.
        /// </summary>
        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<uint>(EventSystem.Events.GetEventIDString(EventID.UnassignClues), OnUnassignClues);
        }


        /// <summary>
        /// Server only.
        /// </summary>
        public override void OnStartServer()
        {
            if (debug)
            {
                DebugLog.Log(this, "Clue.OnStartServer");
            }
            base.OnStartServer();
            // Only the server registers for the broadcast UnassignClues event, so OnUnassignClues
            // never runs on a pure client.
            EventHandler.RegisterEvent<uint>(EventSystem.Events.GetEventIDString(EventID.UnassignClues), OnUnassignClues);
        }

        /// <summary>
        /// Client only.
        /// </summary>
        [Client]
        public void ClientAssignPlayer(uint playerID, bool isLocal)
        {
            if(debug) DebugLog.Log(this, string.Format("ClientAssignPlayer - Clue NetID: {0}, Local: {1}", netId, isLocal));

            if (!assignedPlayers.Contains(playerID))
            {
                assignedPlayers.Add(playerID);
            }

            // Only the local player's own assignment shows the exclaim and the HUD indicator;
            // other players' assignments only update the list.
            if (isLocal)
            {
                ShowExclaim(true);
            }
        }

        /// <summary>
        /// Client only
        /// </summary>
        [Client]
        public void ClientUnassignPlayer(uint playerID, bool isLocal)
        {
            if(debug) DebugLog.Log(this, string.Format("ClientUnassignPlayer - Clue NetID: {0}, Local: {1}", netId, isLocal));

            if (assignedPlayers.Contains(playerID))
            {
                assignedPlayers.Remove(playerID);
            }

            if (isLocal)
            {
                ShowExclaim(false);
            }
        }

        /// <summary>
        /// Server only.
        /// </summary>
        [Server]
        public void AssignPlayer(uint playerID)
        {
            // Events fire only for a new assignment, so assigning the same player twice notifies
            // once.
            if (!assignedPlayers.Contains(playerID))
            {
                assignedPlayers.Add(playerID);
                if(debug)DebugLog.Log(this, "Assigned clue: " + transform.parent.name + " to player: " + playerID);

                XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(playerID);
                // The player may not be found by this ID, but VignetteBecameClue is still raised
                // with the current Vignette value.
                if (player != null)
                {
                    EventHandler.ExecuteEvent<NetworkInstanceId>(player.gameObject, EventSystem.Events.GetEventIDString(EventID.PlayerClueAssigned), netId);
                }
                EventHandler.ExecuteEvent<VignetteInteractable>(EventSystem.Events.GetEventIDString(EventID.VignetteBecameClue), Vignette);
            }
        }

        [Server]
        private void OnUnassignClues(uint playerID)
        {
            // Every server clue receives this broadcast, so this check limits the work to clues
            // that actually hold the player.
            if (IsAssigned(playerID))
            {
                if (debug) DebugLog.Log(this, "Clue.OnUnassignClues unassign clue for playerID: " + playerID);
                // PlayerClueUnassigned is raised only when a removal really happened.
                if (UnassignPlayer(playerID))
                {
                    XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(playerID);
                    if (player != null)
                    {
                        EventHandler.ExecuteEvent<NetworkInstanceId>(player.gameObject, EventSystem.Events.GetEventIDString(EventID.PlayerClueUnassigned), netId);
                    }
                }
            }
        }

        [Server]
        private bool UnassignPlayer(uint playerID)
        {
            return assignedPlayers.Remove(playerID);
        }
       
        public bool IsAssigned(uint playerID)
        {
            bool isAssigned = assignedPlayers.Contains(playerID);

            return isAssigned;
        }

        /// <summary>
        /// Runs on every client; the ID check limits the ClueSearch event to the client whose local
        /// player is searching.
        /// </summary>
        [ClientRpc]
        private void RpcSearch(uint playerID, float clueSearchTime)
        {
            if (playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                EventHandler.ExecuteEvent<uint, float>(EventSystem.Events.GetEventIDString(EventID.ClueSearch), playerID, clueSearchTime);
            }
        }

        /// <summary>
        /// Server only.
        /// </summary>
        [Server]
        public void Search(uint playerID, float searchTime)
        {
            // The search time reaches the searching client's ClueSearch listeners unchanged.
            RpcSearch(playerID, searchTime);
        }

        /// <summary>
        /// Runs on every client, including a host; only the finder's client hides its exclaim and
        /// plays the collect sound.
        /// </summary>
        [ClientRpc]
        private void RpcFound(uint playerID)
        {
            if (playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                if(debug) DebugLog.Log(this, "Local Player removing the hud element " + playerID + " found clue " + transform.parent.name);
                ShowExclaim(false);
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CLUECOLLECT, this.gameObject); //- Play a SFX
                
                // only a pure client raises ClueFound here; the server raises it itself in Found
                if (isClient && !isServer) { 
                    EventHandler.ExecuteEvent<uint>(EventSystem.Events.GetEventIDString(EventID.ClueFound), playerID);
                }
            }
        }

        /// <summary>
        /// Server only. Stores the clue find
        /// </summary>
        [Server]
        public void Found(uint playerID)
        {
            if (debug)
            {
                DebugLog.Log(this, "player " + playerID + " found clue " + transform.parent.name + " local: " + isLocalPlayer + " client: " + isClient + " server: " + isServer);
            }

            // The RPC goes out first, and the server then raises ClueFound itself, which is why
            // RpcFound skips that event on a host.
            RpcFound(playerID);

            if (debug)
            {
                DebugLog.Log(this, "isServer - removing player (" + playerID + ") assigned to this clue: " + transform.parent.name); // name in hierarchy
            }
            // The removal result is ignored, so ClueFound is raised even for a player who was not
            // assigned. Unlike OnUnassignClues, this path raises no PlayerClueUnassigned event.
            UnassignPlayer(playerID);

            EventHandler.ExecuteEvent<uint>(EventSystem.Events.GetEventIDString(EventID.ClueFound), playerID);
        }

        /// <summary>
        /// Toggles the clue's own image, if there is one, and adds or removes the HUD indicator
        /// keyed by the local player ID, the Clue indicator type and this clue's network ID value;
        /// adding also passes the clue's GameObject.
        /// </summary>
        public void ShowExclaim(bool show)
        {
            if (clueImage != null)
            {
                clueImage.enabled = show;
            }

            if (show)
            {
                EventHandler.ExecuteEvent<uint, IndicatorType, uint, GameObject>(EventSystem.Events.GetEventIDString(EventID.AddIndicator), Singleton<PlayerManager>.Instance.LocalPlayerID, IndicatorType.Clue, netId.Value, this.gameObject);
            }
            else
            {
                EventHandler.ExecuteEvent<uint, IndicatorType, uint>(EventSystem.Events.GetEventIDString(EventID.RemoveIndicator), Singleton<PlayerManager>.Instance.LocalPlayerID, IndicatorType.Clue, netId.Value);
            }
        }

        private void Update()
        {  
            UpdateIndicator();
        }

        private void UpdateIndicator()
        {
            // The image spins only while it is visible; with no image assigned, nothing happens.
            if (clueImage != null && clueImage.enabled)
            {
                Vector3 currentEynals = clueImage.transform.localRotation.eulerAngles;
                currentEynals.y += rotateSpeed * Time.deltaTime;
                // Example: at 100 degrees per second and 60 frames per second, each frame adds
                // about 1.67 degrees, and once y reaches 360 it is set back to 0.
                if (currentEynals.y >= 360.0f)
                {
                    currentEynals.y = 0.0f;
                }

                clueImage.transform.localRotation = Quaternion.Euler(currentEynals);
            }
        }
    }
}

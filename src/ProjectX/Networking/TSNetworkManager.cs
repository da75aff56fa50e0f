/*
 * Spawns a player object on the server for each client that asks for one, and reports round-trip
 * times for server connections. OnServerAddPlayer takes a pose from SpawnLocationManager, picks a
 * random prefab from playerPrefabs or falls back to the inherited playerPrefab, then instantiates
 * the object and registers it with the connection. Spawning stops with an error log when no spawn
 * location or prefab is available. GetPing finds a connection by id and asks NetworkTransport for
 * its RTT.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Wrappers;
using Opsive.ThirdPersonController.Wrappers.Input;
using UnityEngine.Networking;

namespace ProjectX.Networking
{
    public class TSNetworkManager : NetworkEventManager
    {
        public bool debug;
        /// <summary>
        /// Candidates for a random pick on each spawn; when the list is empty, or the picked entry
        /// is null, the inherited playerPrefab is used.
        /// </summary>
        [SerializeField] private List<GameObject> playerPrefabs;
        /// <summary>
        /// Set in Start, so Instance returns null until Start has run, and the most recent instance
        /// to start replaces any earlier one.
        /// </summary>
        private static TSNetworkManager s_Instance;
        public GameObject playerNetInfo;

        public static TSNetworkManager Instance
        {
            get
            {
                return s_Instance;
            }
        }

        void Start()
        {
            // Seeds Unity's shared random generator from the tick count so prefab picks differ
            // between runs.
            UnityEngine.Random.InitState(Environment.TickCount);
            s_Instance = this;
        }

        //! [Add Player]
        /// <summary>
        /// Called when a client has requested the server to spawn a player.
        /// </summary>
        /// <param name="conn">Connection that wants to spawn the player.</param>
        /// <param name="playerControllerId">PlayerController ID of the player.</param>
        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            var spawnPosition = Vector3.zero;
            var spawnRotation = Quaternion.identity;
            
            // Assigned before GetSpawnLocation so that the lookup right below sees this
            // connection's id.
            SpawnLocationManager.debugSpawnSequenceIndex = conn.connectionId;
            
            var spawnLocation = SpawnLocationManager.GetSpawnLocation();
            if (spawnLocation != null) {
                spawnPosition = spawnLocation.transform.position;
                spawnRotation = spawnLocation.transform.rotation;
            }
            else {
                Debug.LogError("No Random Spawn Location Found!!");
                // Returning here leaves the connection without a player object.
                return;
            }
            
            var chosenPlayerPrefab = playerPrefab;

            if (playerPrefabs.Count > 0)
            {
                // The upper bound is exclusive, so with 3 prefabs the index is 0, 1 or 2.
                int randomIndex = UnityEngine.Random.Range(0, playerPrefabs.Count);
                if (playerPrefabs[randomIndex] != null)
                {
                    chosenPlayerPrefab = playerPrefabs[randomIndex];
                    if(debug)
                        Debug.LogFormat("Random Player Chosen: {0}, ConID: {1}", randomIndex, conn.connectionId);
                }
            }

            if (chosenPlayerPrefab == null)
            {
                Debug.LogError("Player Prefab is NULL!!");
                return;
            }
            
            var playerObject = Instantiate(chosenPlayerPrefab, spawnPosition, spawnRotation);;
            
            NetworkServer.AddPlayerForConnection(conn, playerObject, playerControllerId);

            // A count of 1 live connection means this is the first connection, so the event fires
            // once for the first player only.
            if (NetworkServer.connections.Count(c => c != null) == 1) {
                Opsive.ThirdPersonController.EventHandler.ExecuteEvent("OnNetworkAddFirstPlayer");            
            }

        }

        /// <summary>
        /// Returns 0 both when no matching connection exists and when its hostId is negative.
        /// </summary>
        public static int GetPing(int connectionId)
        {
            for (int i = 0; i < NetworkServer.connections.Count; i++)
            {
                var connection = NetworkServer.connections[i];
                if (connection == null) continue;
                if (connection.connectionId == connectionId && connection.hostId > -1)
                {
                    byte error;
                    int ping = NetworkTransport.GetCurrentRTT(connection.hostId, connection.connectionId, out error);
                    return ping;
                }
            }

            return 0;
        }
    }
}

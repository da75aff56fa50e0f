/*
 * Creates and tracks a companion object for each player. SpawnLocalPlayerData instantiates the
 * linked prefab, keeps its LocalPlayerData component, stamps the object's owner with this player's
 * netId and spawns it through the network server. The LocalPlayerData property hands that
 * component out: reads on a peer that is neither the server nor the owning client log a warning,
 * and writes from any peer but the local player are ignored. OnDestroy removes the companion along
 * with this behaviour while a server is active.
 */
using ProjectX.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Player
{

    public class PlayerLocalData : NetworkBehaviour
    {
        [SerializeField]
        [Tooltip("Local Player Data Prefab")]
        private GameObject localPlayerDataPrefab;

        private LocalPlayerData localPlayerData;
        /// <summary>
        /// The network instance id serves both as the player's identity in log messages and as the
        /// owner id given to the spawned object.
        /// </summary>
        private uint PlayerID
        {
            get { return netId.Value; }
        }
        public LocalPlayerData LocalPlayerData
        {
            get
            {
                // Other peers still get the field back after the warning, and for them it may
                // simply be null.
                if (!isServer && !isLocalPlayer)
                {
                    Debug.LogWarningFormat("Trying to access LocalPlayerData for player {0} but they are neither local nor the host!", PlayerID);
                }
                return localPlayerData;
            }
            set
            {
                // A write from a non-local copy is logged and dropped, and the current value stays
                // in place.
                if (!isLocalPlayer)
                {
                    Debug.LogErrorFormat("Trying to set LocalPlayerData for player {0} but we are not the local player!", PlayerID);
                    return;
                }
                localPlayerData = value;
            }
        }

        private void OnDestroy()
        {
            if (NetworkServer.active && localPlayerData != null)
            {
                Destroy(localPlayerData.gameObject);
            }
        }

        public void SpawnLocalPlayerData()
        {
            // A second call is refused, so one player never gets two companions from this method.
            if (localPlayerData != null)
            {
                Debug.LogErrorFormat("XPlayer::SpawnLocalPlayerData called for player {0} but localPlayerData already exists!", PlayerID);
                return;
            }
            if (localPlayerDataPrefab == null)
            {
                Debug.LogErrorFormat("No local player data prefab linked to XPlayer {0}.", name);
                return;
            }
            GameObject go = GameObject.Instantiate(localPlayerDataPrefab);
            if (go)
            {
                LocalPlayerData playerData = go.GetComponent<LocalPlayerData>();
                // If the prefab has no LocalPlayerData component, the object is still spawned but
                // the field stays null.
                if (playerData != null)
                {
                    localPlayerData = playerData;
                }

                NetVisOwnerOnly visOwnerOnly = go.GetComponent<NetVisOwnerOnly>();
                if (visOwnerOnly != null)
                {
                    // The owner id is set before NetworkServer.Spawn, so it is already on the
                    // object when the object is spawned.
                    visOwnerOnly.SetOwnerID(PlayerID);
                }
                NetworkServer.Spawn(go);
            }
        }
    }
}

/*
 * Tracks and removes death ragdolls as a scene-persistent singleton. StartPlayerRagdoll and
 * StartNPCRagdoll always build a local XClientRagdoll copying the dead character and, while a
 * network server is active, also spawn a networked ragdoll and hand it the client one. The
 * ragdolls and clientRagdolls lists are matched by SourceNetID, with lookups in both directions,
 * so whichever half appears second links to the first. The client half leaves through
 * ClientRagdollRemoved and the server half through RagdollRemoved on the server. The end-of-game
 * event or this object's destruction stops whatever is still listed.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using ProjectX.Characters;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using ProjectX.Weapons;
using Opsive.ThirdPersonController;

namespace ProjectX.Ragdoll
{
    public class ProjectXRagdollManager : NetworkBehaviour
    {
        /// <summary>
        /// Persistent singleton instance
        /// </summary>
        private static ProjectXRagdollManager instance;

        /// <summary>
        /// If set to true you will be able to Humiliate NPCs (Dev Only)
        /// </summary>
        [Tooltip("If set to true you will be able to Humiliate NPCs (Dev Only).")]
        [SerializeField]
        private bool allowNPCHumiliate = false;
        /// <summary>
        /// Passed by StartNPCRagdoll as the humiliation flag for every NPC server ragdoll; Awake
        /// clears the field outside debug builds, so release builds always pass false.
        /// </summary>
        public bool AllowNPCHumiliate { get { return allowNPCHumiliate; } }

        /// <summary>
        /// The force mode to use when applying force to the ragdoll
        /// </summary>
        [Tooltip("Force Mode to apply force to Ragdoll after they are created.")]
        [SerializeField]
        private ForceMode ragdollForceMode;
        /// <summary>
        /// Read by each XClientRagdoll when it pushes its rigidbodies with the weapon force, so
        /// this one setting governs how Unity applies every ragdoll's knockback.
        /// </summary>
        public ForceMode RagdollForceMode { get { return ragdollForceMode; } }

        /// <summary>
        /// The time a ragdoll will hang around for after being created
        /// </summary>
        [Tooltip("The time a ragdoll will hang around for after being created.")]
        [SerializeField]
        private float ragdollDuration = 15.0f;
        /// <summary>
        /// Seconds, measured against Time.time, that each XClientRagdoll lives before it stops
        /// itself; with 15, a ragdoll created at time 40 is removed on the first frame after 55.
        /// </summary>
        public float RagdollDuration { get { return ragdollDuration; } }

        /// <summary>
        /// A reference to the Player Ragdoll prefab
        /// </summary>
        [Tooltip("A reference to the player ragdoll prefab.")]
        [SerializeField]
        private XPlayerRagdoll playerRagdollPrefab;

        /// <summary>
        /// A reference to the npc ragdoll prefab
        /// </summary>
        [Tooltip("A reference to the npc ragdoll prefab.")]
        [SerializeField]
        private XNPCRagdoll npcRagdollPrefab;

        /// <summary>
        /// A reference to a ragdoll prefab on the client
        /// </summary>
        [Tooltip("A reference to the ragdoll prefab on client.")]
        [SerializeField]
        private XClientRagdoll clientRagdollPrefab;

        /// <summary>
        /// Running list of ragdolls
        /// </summary>
        private List<XRagdoll> ragdolls = new List<XRagdoll>();

        /// <summary>
        /// Running list of client ragdolls
        /// </summary>
        private List<XClientRagdoll> clientRagdolls = new List<XClientRagdoll>();

        /// <summary>
        /// Set by the most recent Awake; XClientRagdoll reads it in Start, Create, UpdateRemoval
        /// and StopClientRagdoll, so a manager must have awoken before any client ragdoll is
        /// created.
        /// </summary>
        public static ProjectXRagdollManager Instance { get { return instance; } }

        /// <summary>
        /// Static switch for this class's DebugLog tracing; with it off, the create, hook and
        /// removal paths log nothing, while the error reports in DestroyAllRagdolls still appear.
        /// </summary>
        public static bool debug = false;
        private void UNetVersion()
        { }

        /// <summary>
        /// Writes nothing and returns false, so this behaviour never reports changed state; the
        /// manager's networked work goes through isServer, NetworkServer.active and the
        /// NetworkServer spawn and destroy calls instead.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;
            return wroteSyncVar;
        }

        /// <summary>
        /// Reads nothing, matching OnSerialize, which writes nothing.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        { }

        //================================================================================================================================
        ///
        /// <summary>
        /// Awake
        /// </summary>
        ///
        //================================================================================================================================
        private void Awake()
        {
            // The last manager to wake replaces the static instance; an earlier one is not
            // destroyed or rejected here.
            instance = this;

            // Keeps the manager across scene loads; client ragdolls parent themselves under it in
            // Start, so they persist along with it.
            DontDestroyOnLoad(this);

            // Registered on every peer, not only the server, so clients also clear their local
            // ragdolls when the winner is shown.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.EndGameShowWinner), DestroyAllRagdolls);
            // Each XClientRagdoll raises this from StopClientRagdoll; the handler drops the
            // ragdoll from clientRagdolls and destroys its GameObject.
            EventHandler.RegisterEvent<XClientRagdoll>(Events.GetEventIDString(EventID.ClientRagdollRemoved), OnClientRagdollRemoved);

            // catch any dev settings and disable if playing a release build
            if (Debug.isDebugBuild == false)
            {
                allowNPCHumiliate = false;
            }
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// OnStartServer
        /// </summary>
        /// 
        //================================================================================================================================
        public override void OnStartServer()
        {
            base.OnStartServer();

            // Registered here rather than in Awake, so only a peer started as server handles
            // RagdollRemoved; the handler also rechecks NetworkServer.active.
            EventHandler.RegisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), OnRagdollRemoved);
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// OnDestroy
        /// </summary>
        /// 
        //================================================================================================================================
        private void OnDestroy()
        {
            // Stops everything while the handlers are still registered, so the
            // ClientRagdollRemoved events raised during stopping still reach
            // OnClientRagdollRemoved and prune the list.
            DestroyAllRagdolls();

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.EndGameShowWinner), DestroyAllRagdolls);
            EventHandler.UnregisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), OnRagdollRemoved);
            EventHandler.UnregisterEvent<XClientRagdoll>(Events.GetEventIDString(EventID.ClientRagdollRemoved), OnClientRagdollRemoved);
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// Destroy all Ragdolls when game ends
        /// </summary>
        /// 
        //================================================================================================================================
        private void DestroyAllRagdolls()
        {
            if (clientRagdolls.Count > 0)
            {
                // Iterates a copy because each StopClientRagdoll raises ClientRagdollRemoved,
                // whose handler removes that entry from clientRagdolls. On the live list, removing
                // index 0 of three entries would shift the second into index 0, and the loop would
                // skip it and read the third next.
                List<XClientRagdoll> tempRagdolls = new List<XClientRagdoll>(clientRagdolls);
                for (int i = 0; i < tempRagdolls.Count; i++)
                {
                    XClientRagdoll clientRagdoll = tempRagdolls[i];
                    if(clientRagdoll != null)
                    {
                        clientRagdoll.StopClientRagdoll();
                    }
                    tempRagdolls[i] = null;
                }
                // After the loop the list should be empty; a null entry, or one whose removal
                // event did not remove it, stays behind and is only logged.
                if(clientRagdolls.Count > 0)
                {
                    Debug.LogErrorFormat("DestroyAllRagdolls failed {0} client ragdolls remaining", clientRagdolls.Count);
                }
            }
            // Only the server stops server ragdolls here. StopClientRagdoll above has already
            // stopped each server ragdoll paired with a client one, so this loop reaches those
            // still listed, such as ones without a client counterpart.
            if(isServer)
            {
                if (ragdolls.Count > 0)
                {
                    // Copied for the same reason as the client list: stopping is expected to
                    // remove entries, and the count check below treats any that remain as a
                    // failure.
                    List<XRagdoll> tempRagdolls = new List<XRagdoll>(ragdolls);
                    for (int i = 0; i < tempRagdolls.Count; i++)
                    {
                        XRagdoll ragdoll = tempRagdolls[i];
                        if (ragdoll != null)
                        {
                            ragdoll.StopRagdoll();
                        }
                        tempRagdolls[i] = null;
                    }
                    if (ragdolls.Count > 0)
                    {
                        Debug.LogErrorFormat("DestroyAllRagdolls failed {0} server ragdolls remaining", ragdolls.Count);
                    }
                }
            }
        }
        
        //================================================================================================================================
        /// <summary>
        /// CreatePlayerRagdoll
        /// </summary>
        private XPlayerRagdoll CreatePlayerRagdoll()
        {
            if (debug)
            {
                DebugLog.Log(this, "CreatePlayerRagdoll");
            }

            // Spawned at the origin and left unconfigured; the caller sets it up through
            // ServerSetupRagdoll.
            XPlayerRagdoll newXPlayerRagdoll = GameObject.Instantiate(playerRagdollPrefab, Vector3.zero, Quaternion.identity);
            // Listed here on the server; ClientHookRagdoll skips the server for this reason, so a
            // host never lists the same ragdoll twice.
            ragdolls.Add(newXPlayerRagdoll);

            // Needs an active server; both callers check NetworkServer.active before calling.
            NetworkServer.Spawn(newXPlayerRagdoll.gameObject);

            return newXPlayerRagdoll;
        }

        //================================================================================================================================
        /// <summary>
        /// CreateNPCRagdoll
        /// </summary>
        private XNPCRagdoll CreateNPCRagdoll()
        {
            if (debug)
            {
                DebugLog.Log(this, "CreateNPCRagdoll");
            }

            // Same flow as CreatePlayerRagdoll with the NPC prefab: instantiated at the origin,
            // listed, network-spawned, then configured by the caller.
            XNPCRagdoll newXNPCRagdoll = GameObject.Instantiate(npcRagdollPrefab, Vector3.zero, Quaternion.identity);
            ragdolls.Add(newXNPCRagdoll);

            NetworkServer.Spawn(newXNPCRagdoll.gameObject);

            return newXNPCRagdoll;
        }

        //================================================================================================================================
        /// <summary>
        /// CreateClientRagdoll
        /// </summary>
        private XClientRagdoll CreateClientRagdoll(GameObject sourceObj, uint sourceNetID, CharacterType character, int skinIdx, WeaponType weaponType)
        {
            if(debug)
            {
                DebugLog.Log(this, string.Format("CreateClientRagdoll - Character Type: {0}", character.ToString()));
            }

            // Purely local: the client ragdoll is instantiated but never network-spawned, so each
            // peer that runs this builds its own copy.
            XClientRagdoll newClientRagdoll = GameObject.Instantiate(clientRagdollPrefab, Vector3.zero, Quaternion.identity);
            // Create runs before the Add below; its closing SetClientRagdoll(this) searches only
            // the ragdolls list, so the missing clientRagdolls entry does not affect that lookup.
            newClientRagdoll.Create(character, skinIdx, sourceObj, sourceNetID, weaponType);
            clientRagdolls.Add(newClientRagdoll);

            return newClientRagdoll;
        }

        //================================================================================================================================
        /// <summary>
        /// ClientHookRagdoll
        /// </summary>
        public void ClientHookRagdoll(XRagdoll ragdoll)
        {
            // Skipped on the server, whose Create*Ragdoll methods have already listed every server
            // ragdoll; on a host this prevents a duplicate entry.
            if (!isServer)
            {
                if(debug)
                {
                    DebugLog.Log(this, "ClientHookRagdoll");
                }

                if (ragdoll != null)
                {
                    ragdolls.Add(ragdoll);
                    // Links the arriving networked ragdoll to a client ragdoll with the same
                    // SourceNetID if one already exists; if the client ragdoll is created later,
                    // its Create call links them from the other side.
                    SetClientRagdoll(ragdoll);
                }
            }
        }

        //================================================================================================================================
        /// <summary>
        /// ClientHookRagdollRemoved
        /// </summary>
        public void ClientHookRagdollRemoved(XRagdoll ragdoll)
        {
            if(!isServer)
            {
                // Mirror of ClientHookRagdoll; on the server, entries leave the list in
                // OnRagdollRemoved instead.
                ragdolls.Remove(ragdoll);
            }
        }

        //================================================================================================================================
        /// <summary>
        /// StartPlayerRagdoll
        /// </summary>
        public void StartPlayerRagdoll(GameObject playerObj, uint playerNetID, uint killerID, CharacterType characterType, int skinIdx, WeaponType weaponType, bool canHumiliate)
        {
            // The local client ragdoll is always built and raises Hide on playerObj; the networked
            // half is added only while NetworkServer.active.
            if (debug)
            {
                DebugLog.Log(this, string.Format("StartPlayerRagdoll - NetID: {0}, Character Type: {1}", playerNetID, characterType.ToString()));
            }

            // create client ragdoll
            XClientRagdoll newClientRagdoll = CreateClientRagdoll(playerObj, playerNetID, characterType, skinIdx, weaponType);

            // create server ragdoll
            if (NetworkServer.active)
            {
                // Created after the client ragdoll, so ServerSetupRagdoll can be handed it
                // directly instead of relying on the SourceNetID lookup.
                XPlayerRagdoll newRagdoll = CreatePlayerRagdoll();
                // canHumiliate comes from the caller here, while NPC ragdolls take the manager's
                // AllowNPCHumiliate.
                newRagdoll.ServerSetupRagdoll(newClientRagdoll, playerObj, characterType, killerID, canHumiliate, playerNetID);
            }
        }

        //================================================================================================================================
        /// <summary>
        /// StartNPCRagdoll
        /// </summary>
        public void StartNPCRagdoll(GameObject npcObj, uint npcNetID, uint killerID, CharacterType characterType, int skinIdx, WeaponType weaponType)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("StartNPCRagdoll - NetID: {0}, Character Type: {1}", npcNetID, characterType.ToString()));
            }

            // create client ragdoll
            XClientRagdoll newClientRagdoll = CreateClientRagdoll(npcObj, npcNetID, characterType, skinIdx, weaponType);


            // create server ragdoll
            if (NetworkServer.active)
            {
                XNPCRagdoll newRagdoll = CreateNPCRagdoll();
                // Same as the player path, except the humiliation flag is AllowNPCHumiliate, which
                // is false in release builds.
                newRagdoll.ServerSetupRagdoll(newClientRagdoll, npcObj, characterType, killerID, AllowNPCHumiliate, npcNetID);
            }
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// Destroy a RagdollObject
        /// Find the Ragdoll Component,
        /// remove it from the managers List and destroy the Ragdoll GameObject
        /// </summary>
        ///
        //================================================================================================================================
        private void OnRagdollRemoved(GameObject ragdollObject)
        {
            // Ignored unless a server is active or when the object is null.
            if (NetworkServer.active && ragdollObject != null)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("OnRagdollRemoved - RagdollObj: {0}", ragdollObject.name));
                }

                // a Ragdoll
                XRagdoll ragdoll = Opsive.ThirdPersonController.Utility.GetComponentForType<XRagdoll>(ragdollObject);
                ragdolls.Remove(ragdoll);
                // NetworkServer.Destroy removes the object on the server and on the clients it was
                // spawned to, after the entry has left the server's list.
                NetworkServer.Destroy(ragdollObject);
            }
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// OnClientRagdollRemoved
        /// Remove from the ClientRagdoll manager List and destroy the ClientRagdoll GameObject
        /// </summary>
        ///
        //================================================================================================================================
        private void OnClientRagdollRemoved(XClientRagdoll clientRagdoll)
        {
            // Null events are ignored. Otherwise the entry leaves the list before Destroy, which
            // Unity defers to the end of the frame.
            if(clientRagdoll != null)
            {
                if(debug)
                {
                    DebugLog.Log(this, string.Format("OnRagdollRemoved - RagdollObj: {0}", clientRagdoll.name));
                }

                clientRagdolls.Remove(clientRagdoll);
                Destroy(clientRagdoll.gameObject);
            }
        }

        //================================================================================================================================
        /// <summary>
        /// GetClientRagdoll
        /// </summary>
        private XClientRagdoll GetClientRagdoll(XRagdoll ragdoll)
        {
            // Linear search by SourceNetID, in which the first match in list order wins if two
            // client ragdolls share an ID. ragdoll must not be null, since its ID is read for each
            // entry; ClientHookRagdoll already rejects null.
            for (int i = 0; i < clientRagdolls.Count; i++)
            {
                XClientRagdoll clientRagdoll = clientRagdolls[i];
                if (clientRagdoll != null && clientRagdoll.SourceNetID == ragdoll.SourceNetID)
                {
                    return clientRagdoll;
                }
            }
            return null;
        }

        //================================================================================================================================
        /// <summary>
        /// GetRagdoll
        /// </summary>
        internal XRagdoll GetRagdoll(XClientRagdoll clientRagdoll)
        {
            // A null client ragdoll returns null; otherwise the first listed XRagdoll with the
            // same SourceNetID is returned, or null if none matches.
            if(clientRagdoll != null)
            {
                for (int i = 0; i < ragdolls.Count; i++)
                {
                    XRagdoll ragdoll = ragdolls[i];
                    if (ragdoll != null && clientRagdoll.SourceNetID == ragdoll.SourceNetID)
                    {
                        return ragdoll;
                    }
                }
            }
            return null;
        }

        //================================================================================================================================
        /// <summary>
        /// SetClientRagdoll
        /// </summary>
        private void SetClientRagdoll(XRagdoll ragdoll)
        {
            if(debug)
            {
                DebugLog.Log(this, "SetClientRagdoll");
            }

            // Reached when a networked ragdoll arrives on a client; no match just means the client
            // half does not exist yet and will link itself from Create.
            XClientRagdoll clientRagdoll = GetClientRagdoll(ragdoll);
            if (clientRagdoll != null)
            {
                ragdoll.SetClientRagdoll(clientRagdoll);
            }
            else if(debug)
            {
                DebugLog.LogWarning(this, "SetClientRagdoll - Ragdoll Not Found!");
            }
        }

        //================================================================================================================================
        /// <summary>
        /// SetClientRagdoll
        /// </summary>
        public void SetClientRagdoll(XClientRagdoll clientRagdoll)
        {
            if(debug)
            {
                DebugLog.Log(this, "SetClientRagdoll");
            }

            // Reached from XClientRagdoll.Create. On the server it finds nothing at that moment,
            // because the Start methods create the server ragdoll after the client one and pass it
            // in through ServerSetupRagdoll.
            XRagdoll ragdoll = GetRagdoll(clientRagdoll);
            if (ragdoll != null)
            {
                ragdoll.SetClientRagdoll(clientRagdoll);
            }
            else if(debug)
            {
                DebugLog.LogWarning(this, "SetClientRagdoll - Ragdoll Not Found!");
            }
        }        
    } // END OF CLASS
} // END OF NAMESPACE

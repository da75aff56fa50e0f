/*
 * Spawns one networked NPC from the CharacterManager prefab when the SpawnAI event fires on the
 * server, and removes it again on DeSpawnAI. A spawn needs a passed percentage roll, a free
 * character type, and room under a cap that every spawner shares through the static counters. When
 * NPCKilled names this spawner's NPC, a coroutine waits out the corpse time and then retries every
 * two seconds. It revives the same object at the spawner once the vignette has room and no player
 * is in the vignette's sectors or the sectors next to them. NPCSpawnGroup sets SpawnChance to 0 or
 * 100 on its child spawners, so this spawner's own roll only matters outside a group.
 */
using BehaviorDesigner.Runtime;
using SELDELOR.Utils;
using SELDELOR.Utils.Extensions;
using Gamelogic.Extensions;
using Opsive.ThirdPersonController;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using Utility = Opsive.ThirdPersonController.Utility;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.AI
{
    public class NPCSpawner : MonoBehaviour
    {
        public static bool debug;

        /// <summary>
        /// Only the CharacterType values 1 through 9 are tested against these flags, in
        /// GetCharacterTypeToSpawn.
        /// </summary>
        [SerializeField, InspectorFlags, Tooltip("Which character archetypes can be spawned by this NPC Spawner.")]
        CharacterType availableCharacters_Flags;
        [Tooltip("A link to the vignette this spawned NPC should hook into and use.")]
        [SerializeField]
        VignetteInteractable vignette;
        [SerializeField, Tooltip("Should NPCs spawned by this spawner be static?")]
        bool staticNPC;
        /// <summary>
        /// Seconds a killed NPC stays down before Respawn starts checking whether it may revive it.
        /// </summary>
        const float CORPSE_DURATION = 20f;
        const float RESPAWN_DELAY = 2f;

        /// <summary>
        /// The NPC is kept through death so Respawn can revive the same object; it is cleared only
        /// by a fresh spawn attempt.
        /// </summary>
        NPCCharacter spawnedNPC;
        /// <summary>
        /// The netId value of the spawned NPC, compared against KillData.deceasedID; set back to 0
        /// on despawn so later kill events stop matching.
        /// </summary>
        uint spawnedNPCID;
        /// <summary>
        /// Shared by every spawner: incremented after a successful NetworkServer.Spawn and
        /// decremented on despawn. maxSpawnedNPCs of -1 means no cap, 0 blocks all spawning, and a
        /// positive value caps the total.
        /// </summary>
        public static int numSpawnedNPCs = 0;
        public static int maxSpawnedNPCs = -1;
        Coroutine respawnCR;

        /// <summary>
        /// Cached and yielded on every retry in Respawn, so the loop does not allocate a new wait
        /// object each time.
        /// </summary>
        WaitForSeconds respawnWait = new WaitForSeconds(RESPAWN_DELAY);

        /// <summary>
        /// At 0 OnSpawnAI returns at once; at 100 the random roll is skipped. For example, 30
        /// spawns when Random.Range(0, 100) returns less than 30.
        /// </summary>
        [Tooltip("The chance of spawning an NPC."), SerializeField, Range(0, 100)]
        float spawnChance = 100;
        public float SpawnChance { get { return spawnChance; } set { spawnChance = value; } }

        #region Gizmos
        [Header("Gizmo Settings"), SerializeField]
        Vector3 gizmoSize = new Vector3(0.8f, 1.8f, 0.8f);
        [SerializeField]
        Color gizmoColour = new Color(1f, 0.6f, 0f, 0.5f);
        #endregion

        #region Lifecycle
        void Start()
        {
            // Without a vignette no events are registered, so this spawner never spawns, despawns
            // or respawns. That also keeps Respawn, which reads vignette without a check, from
            // ever running.
            if (vignette == null) return;

            // A static NPC on a vignette with one user slot turns the vignette's priority off.
            if (staticNPC && vignette.MaxUsers == 1)
            {
                vignette.Priority = VignetteInteractable.VignettePriority.Off;
            }

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SpawnAI), OnSpawnAI);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.DeSpawnAI), OnDeSpawnAI);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), OnNPCKilled);
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SpawnAI), OnSpawnAI);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.DeSpawnAI), OnDeSpawnAI);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), OnNPCKilled);
            
            // A pending respawn must not outlive the spawner, since it still refers to this
            // spawner's fields and transform.
            if (respawnCR != null) StopCoroutine(respawnCR);
        }
        #endregion

        #region Private Methods
        void OnSpawnAI()
        {
            // Only the server may create the NPC, because the instance is spread to clients with
            // NetworkServer.Spawn.
            if (!NetworkServer.active)
            {
                Debug.LogError("NPCSpawner::OnSpawnAI called but NetworkServer is not active!");
                return;
            }
            if (spawnChance == 0f) return;

            // A spawner holds one NPC at a time. A SpawnAI event while it still has one, alive or
            // waiting to respawn, does nothing.
            if (spawnedNPC != null)
            {
                Debug.LogFormat("Spawned NPC already exists. Robin still needs to decide what to do here.");
                return;
            }

            //do random %chance for NPC to spawn in at all
            if (spawnChance == 100f || UnityEngine.Random.Range(0, 100f) < spawnChance)
            {//spawnchance is up here because we don't want to ask for characters if spawn chance fails

                // The roll is done first so a failed roll never queries players or
                // CharacterManager; None means every allowed type is disabled or already played.
                CharacterType availableCharacters = GetCharacterTypeToSpawn();
                if (availableCharacters == CharacterType.None)
                {
                    if (debug) Debug.LogFormat(gameObject, "NPCSpawner ({0}) succeeded spawn chance roll but no NPCs available to spawn.", name);
                    return;
                }
                else if (debug) Debug.LogFormat(gameObject, "NPCSpawner will spawn an NPC, type {0}.", availableCharacters.ToString());

                // After the prefab check comes the shared cap check: with maxSpawnedNPCs at 3 and
                // three NPCs already counted, this spawner skips.
                if (CharacterManager.Instance == null || CharacterManager.Instance.NPCPrefab == null)
                {
                    Debug.LogError("NPCSpawner::OnSpawnAI - No NPC prefab linked to CharacterManager!", gameObject);
                    return;
                }
                else if (maxSpawnedNPCs == 0 || (maxSpawnedNPCs > 0 && numSpawnedNPCs >= maxSpawnedNPCs)) return;

                GameObject spawnedNPCGameobject = Instantiate(CharacterManager.Instance.NPCPrefab, transform.position, transform.rotation);
                if (spawnedNPCGameobject == null)
                {
                    Debug.LogError("NPCSpawner::OnSpawnAI - Failed to instantiate NPC Prefab?", gameObject);
                    return;
                }
                NPC npc = Utility.GetComponentForType<NPC>(spawnedNPCGameobject);
                if (npc == null)
                {
                    Debug.LogError("NPCSpawner::OnSpawnAI - No NPC component on NPC Prefab!", gameObject);
                    return;
                }
                // Static marking, type, skin and vignette are all set before NetworkServer.Spawn,
                // so the NPC is fully set up when it is spread to clients.
                if (staticNPC) npc.MarkAsStatic();
                spawnedNPC = Utility.GetComponentForType<NPCCharacter>(spawnedNPCGameobject);
                if (spawnedNPC == null)
                {
                    Debug.LogErrorFormat(spawnedNPCGameobject, "NPCSpawner::OnSpawnAI - Spawned NPC ({0}) has no NPCCharacter script?", spawnedNPCGameobject.name);
                    return;
                }
                spawnedNPC.SetCharacterType(availableCharacters);
                // The skin is drawn for the type just chosen, so the two always match.
                spawnedNPC.SetCharacterSkin(CharacterManager.Instance.GetRandomCharacterSkin(availableCharacters));

                //hook up spawned NPC to vignette
                if (vignette != null)
                {
                    AI.UtilitySync.NPCUtilitySync npcUtilitySync = spawnedNPCGameobject.GetComponent<AI.UtilitySync.NPCUtilitySync>();
                    if (npcUtilitySync)
                        npcUtilitySync.SetStartingVignette(vignette);
                    else
                    {
                        Debug.LogErrorFormat(spawnedNPCGameobject, "{0} failed to hook into vignette ({1}) because it has no NPCEnvironmentUtilitySync!", spawnedNPCGameobject.name, vignette.name);
                        return;
                    }
                }

                // NetworkServer.Spawn assigns the netId, so the ID is read after it; the counter
                // is raised only once every earlier check has passed.
                NetworkServer.Spawn(spawnedNPCGameobject);
                spawnedNPCID = npc.netId.Value;
                
                numSpawnedNPCs++;
            }
        }

        void OnDeSpawnAI()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("NPCSpawner::OnDeSpawnAI called but NetworkServer is not active!");
                return;
            }
            if (debug) Debug.LogFormat(gameObject, "OnDeSpawnAI - Name: {0}, ID: {1}", name, spawnedNPCID);

            // The behaviour tree is disabled before the network destroy. Clearing the ID and
            // counter and stopping a pending respawn keep a corpse from being revived after
            // despawn.
            if (spawnedNPC != null)
            {
                //disable behaviour tree before destroying
                var BHComp = Utility.GetComponentForType<BehaviorTree>(spawnedNPC.gameObject);
                if (BHComp != null) BHComp.DisableBehavior();
                NetworkServer.Destroy(spawnedNPC.gameObject);
                spawnedNPCID = 0;
                numSpawnedNPCs--;
                
                //stop respawning corpse if it is
                if (respawnCR != null) StopCoroutine(respawnCR);
            }
        }

        void OnNPCKilled(KillData killData)
        {
            // Kills of other NPCs are ignored; only this spawner's recorded netId starts the
            // respawn wait.
            if (killData.deceasedID == spawnedNPCID)
                respawnCR = StartCoroutine(Respawn());
        }

        /// <summary>
        /// Builds the list of types 1 to 9 that are in the flags and enabled in CharacterManager,
        /// then drops any type a connected player currently uses. Picks one uniformly at random, or
        /// None if the list is empty. For example, with types 2 and 5 allowed and a player of type
        /// 2 connected, it always returns 5.
        /// </summary>
        CharacterType GetCharacterTypeToSpawn()
        {
            List<CharacterType> availableCharacters = new List<CharacterType>();
            List<uint> playerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            //check which player types are available in this instance
            for (int i = 1; i < 10; i++)
            {
                CharacterType type = (CharacterType)i;
                if (availableCharacters_Flags.ContainsFlag(type) && CharacterManager.Instance.IsCharacterEnabled(type))
                {
                    availableCharacters.Add(type);

                    //remove this type from our available list if PCs are already of this type
                    for (int j = 0; j < playerIDs.Count; j++)
                    {
                        XPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(playerIDs[j]);
                        if (xPlayer)
                        {
                            BaseCharacter character = Utility.GetComponentForType<BaseCharacter>(xPlayer.gameObject);
                            if (character.CharacterType == type)
                            {
                                availableCharacters.Remove(type);
                            }
                        }
                    }
                }
            }
            if (availableCharacters.Count > 0) return availableCharacters[UnityEngine.Random.Range(0, availableCharacters.Count)];
            else
            {
                if (debug) Debug.LogWarningFormat(gameObject, "No characters available for spawner {0}.", name);
                return CharacterType.None;
            }
        }

        /// <summary>
        /// Waits CORPSE_DURATION once, then loops every RESPAWN_DELAY seconds until one attempt
        /// succeeds; OnDeSpawnAI and OnDestroy stop it.
        /// </summary>
        IEnumerator Respawn()
        {
            bool respawned = false;
            yield return new WaitForSeconds(CORPSE_DURATION);
            while (!respawned)
            {
                yield return respawnWait;
                if (debug) Debug.LogFormat("NPCSpawner::Respawn - Attempting to respawn NPC {0}...", spawnedNPCID);

                // A full vignette only delays the attempt to the next tick; it does not end the
                // loop.
                if (vignette.IsFull())
                {
                    if (debug) Debug.LogFormat("NPCSpawner::Respawn - Did not respawn NPC {0} as our vignette is in use.", spawnedNPCID);
                    continue;
                }
                //get ourself and check which adjacent sectors are in
                var sectorMember = Utility.GetComponentForType<SECTR_Member>(vignette.gameObject);
                bool playerNearby = false;
                // Checks each sector the vignette belongs to and, through each of its portals, the
                // sector on the far side; one player in any of them blocks this attempt.
                for (int i = 0; i < sectorMember.Sectors.Count; i++)
                {
                    SECTR_Sector sector = sectorMember.Sectors[i];
                    if (sector == null) continue;
                    if (PlayerUtils.SectorContainsPlayer(sector))
                    {
                        if (debug) Debug.LogFormat("NPCSpawner::Respawn - Did not respawn NPC {0} because a player is in our Sector.", spawnedNPCID);
                        playerNearby = true;
                        break;
                    }
                    for (int j = 0; j < sector.Portals.Count; j++)
                    {
                        SECTR_Portal portal = sector.Portals[j];
                        // A portal joins two sectors, so the neighbour is whichever side is not
                        // this sector.
                        if (portal.FrontSector != sector)//our sector is the back sector of this portal, check adjacent sector (front sector)
                        {
                            if (PlayerUtils.SectorContainsPlayer(portal.FrontSector))
                            {
                                playerNearby = true;
                                break;
                            }
                        }
                        else //our sector is the front sector of this portal, adjacent sector is back sector
                        {
                            if (PlayerUtils.SectorContainsPlayer(portal.BackSector))
                            {
                                playerNearby = true;
                                break;
                            }
                        }
                    }
                }
                if (!playerNearby)
                {
                    if (debug) Debug.LogFormat("NPCSpawner::Respawn - Respawning NPC {0}!", spawnedNPCID);

                    //need to warp NPC to navmesh and reset their world position
                    NavMeshAgent nav = Utility.GetComponentForType<NavMeshAgent>(spawnedNPC.gameObject);
                    // Warp puts the agent at the spawner's position without pathing there, so the
                    // revived NPC is placed at its spawn point.
                    nav.Warp(transform.position);
                    spawnedNPC.transform.rotation = transform.rotation;
                    NPC npc = Utility.GetComponentForType<NPC>(spawnedNPC.gameObject);
                    if (npc) npc.ServerRespawnNPC();
                    else Debug.LogErrorFormat(spawnedNPC.gameObject, "NPCSpawner::Respawn - No NPC component attached to {0}, cannot trigger respawn!", spawnedNPC.gameObject.name);

                    //re enable behavior
                    var BHComp = Utility.GetComponentForType<BehaviorTree>(spawnedNPC.gameObject);
                    // Turns the behaviour tree back on after the NPC is reset, so it starts acting
                    // again at its spawn point.
                    BHComp.EnableBehavior();

                    respawned = true;
                }
                else if (debug) Debug.LogFormat("NPCSpawner::Respawn - Did not respawn NPC {0} because a player is in an adjacent Sector.", spawnedNPCID);
            }
        }
        #endregion

        #region Gizmos
        public void OnDrawGizmos()
        {
            // The local matrix makes the cube follow the spawner's rotation and scale. Lifting it
            // by half its height puts its base on the spawner's pivot, like a standing figure.
            Gizmos.matrix = this.transform.localToWorldMatrix;

            Gizmos.color = gizmoColour;
            Gizmos.DrawCube(Vector3.up * gizmoSize.y * 0.5f, gizmoSize);

            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
        }
        #endregion
    }
}

/*
 * Picks where a player spawns from SpawnLocation components found under one of two scene roots, a
 * normal set and a dev set. Awake stores the shared instance and Start fills the location array,
 * so GetSpawnLocation returns null if it is called before both have run. The static entry point
 * chooses by mode: random, in sequence, or furthest from connected players. The random and
 * furthest modes first narrow the candidates with a physics overlap test that decides whether a
 * point is blocked. The static currentPlayerObject names a player whose own colliders never block
 * a point, and static flags turn on logging at each stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SELDELOR.Utils;
using ProjectX.Player;


    namespace ProjectX
    {

    /// <summary>
    /// Every static method reads the instance stored in Awake, so if several of these components
    /// exist, the one that awoke last is used.
    /// </summary>
    public class SpawnLocationManager : MonoBehaviour
    {

        #region Static Vars & Instance

        /// <summary>
        /// Logs each overlap decision made inside IsSpawnLocationClear.
        /// </summary>
        [NonSerialized]
        public static bool debugClear;

        /// <summary>
        /// Logs every point that passes the test inside GetClearSpawnLocations.
        /// </summary>
        [NonSerialized]
        public static bool debugClearVerbose;

        /// <summary>
        /// Logs each per-player squared distance inside GetSqDistanceToClosestPlayer.
        /// </summary>
        [NonSerialized]
        public static bool debugClosest;

        /// <summary>
        /// Sequence mode reads this as the array index. Any value at or past the array length falls
        /// back to index 0, so with 4 locations a value of 6 selects index 0, not 2.
        /// </summary>
        [NonSerialized]
        public static int debugSpawnSequenceIndex;

        /// <summary>
        /// The player being placed. Colliders whose parent is this object never make a point count
        /// as blocked, so a player that respawns where it stands is not blocked by itself.
        /// </summary>
        [NonSerialized]
        public static GameObject currentPlayerObject;

        [NonSerialized]
        public static bool respawningAllPlayers;

        /// <summary>
        /// Controls only the general selection logs. The warning about non-zero X or Z rotation and
        /// the error logs are written regardless of this flag.
        /// </summary>
        public static bool debug = false;

        static SpawnLocationManager _Instance;
        static SpawnLocationManager Instance
        {
            get { return _Instance; }
        }

        #endregion Static Vars & Instance


        #region Serialized

        /// <summary>
        /// Normal and Dev pick a root directly. GameConfig uses the value held by
        /// GameConfig.Instance when Start runs.
        /// </summary>
        [SerializeField] SpawnLocationType spawnLocationType;
        /// <summary>
        /// Start may overwrite this with Sequence when the dev set is chosen through GameConfig.
        /// </summary>
        [SerializeField] SpawnMode playerSpawnMode = SpawnMode.Furthest;

        /// <summary>
        /// When true, the chosen point's own transform is flattened to yaw only before the point is
        /// returned.
        /// </summary>
        [SerializeField] bool resetXZRotation = true;

        /// <summary>
        /// Parent objects whose child SpawnLocation components form the candidate set. After Start,
        /// at most one of the two is active.
        /// </summary>
        [SerializeField] GameObject normalSpawnLocations;
        [SerializeField] GameObject devSpawnLocations;

        #endregion Serialized


        #region Protected vars

        /// <summary>
        /// Filled in Start from whichever root was activated and null until then. Every selection
        /// path checks it for null before indexing it.
        /// </summary>
        protected SpawnLocation[] spawnLocations;

        #endregion Protected vars


        #region MonoBehaviour Methods

        void Awake()
        {
            _Instance = this;
        }
    
        void Start()
        {
            InitSpawnLocations();
        }

        #endregion MonoBehaviour Methods


        #region Private/Protected Methods

        /// <summary>
        /// When no branch matches, neither root is toggled and spawnLocations stays null.
        /// </summary>
        void InitSpawnLocations()
        {
            if (spawnLocationType == SpawnLocationType.Normal)
            {
                UpdateSpawnLocations(normalOn: true, devOn: false);
            }
            else if (spawnLocationType == SpawnLocationType.Dev)
            {
                UpdateSpawnLocations(normalOn: false, devOn: true);
            }
            else if (spawnLocationType == SpawnLocationType.GameConfig)
            {
                if (GameConfig.Instance.spawnLocationType == SpawnLocationType.Normal)
                {
                    UpdateSpawnLocations(normalOn: true, devOn: false);
                }
                else if (GameConfig.Instance.spawnLocationType == SpawnLocationType.Dev)
                {
                    UpdateSpawnLocations(normalOn: false, devOn: true);
                    // Reached this way, the dev set is always walked in order, which replaces
                    // whatever mode was serialized.
                    playerSpawnMode = SpawnMode.Sequence;
                }
            }
        }

        /// <summary>
        /// The roots are toggled before the lookup because GetComponentsInChildren skips inactive
        /// objects by default, so the points collected are the ones under the root just activated.
        /// </summary>
        void UpdateSpawnLocations(bool normalOn, bool devOn)
        {
            if (debug)
                Debug.LogFormat("Spawn Locations - Normal: {0}, Dev: {1}", normalOn, devOn);

            // A missing root is skipped rather than toggled.
            if (normalSpawnLocations != null)
                normalSpawnLocations.SetActive(normalOn);

            if (devSpawnLocations != null)
                devSpawnLocations.SetActive(devOn);

            // The dev array is taken whenever normalOn is false, whatever devOn says. If the
            // chosen root is missing, spawnLocations keeps its earlier value.
            if (normalOn && normalSpawnLocations != null)
            {
                spawnLocations = normalSpawnLocations.GetComponentsInChildren<SpawnLocation>();
            }
            else if (!normalOn && devSpawnLocations != null)
            {
                spawnLocations = devSpawnLocations.GetComponentsInChildren<SpawnLocation>();
            }
        }

        #endregion Private/Protected Methods


        #region Public & Static Methods

        /// <summary>
        /// Returns null only when there is no instance or no locations. Each
        /// mode tries clear points with NPCs counted, then with NPCs ignored, then any point at
        /// random.
        /// </summary>
        public static SpawnLocation GetSpawnLocation()
        {
            // Checked first because every branch below reads fields of the instance.
            if (Instance == null)
            {
                Debug.LogError("SpawnLocationManager Instance is NULL!!");
                return null;
            }

            SpawnLocation spawnLoc = null;

            if (currentPlayerObject != null && debug)
                Debug.LogFormat(currentPlayerObject, "GetSpawnLocation - Current Player: {0}", currentPlayerObject);

            if (Instance.playerSpawnMode == SpawnMode.Random)
            {
                // Random Spawn Location
                List<SpawnLocation> clearSpawnLocations = GetClearSpawnLocations(ignoreNPCs: false);
                if (clearSpawnLocations.Count > 0)
                {
                    // The int overload of Range excludes its maximum, so with 3 clear points the
                    // index is 0, 1 or 2.
                    int spawnIndex = UnityEngine.Random.Range(0, clearSpawnLocations.Count);

                    if (debug)
                        Debug.LogFormat("Random Spawn Location Chosen: {0}, Pos: {1}", spawnIndex, clearSpawnLocations[spawnIndex].transform.position.ToString());

                    spawnLoc = clearSpawnLocations[spawnIndex];
                }
                else
                {
                    if (debug)
                        Debug.LogWarning("No Random Clear Spawn Locations Found (NPCs Included)");

                    // The second pass lets points occupied by NPCs count as clear, so only player
                    // colliders still block.
                    clearSpawnLocations = GetClearSpawnLocations(ignoreNPCs: true);
                    if (clearSpawnLocations.Count > 0)
                    {
                        int spawnIndex = UnityEngine.Random.Range(0, clearSpawnLocations.Count);

                        if (debug)
                            Debug.LogFormat("Random Spawn Location Chosen (Ignoring NPCs): {0}, Pos: {1}", spawnIndex, clearSpawnLocations[spawnIndex].transform.position.ToString());

                        spawnLoc = clearSpawnLocations[spawnIndex];
                    }
                    else
                    {
                        if (debug)
                            Debug.LogWarning("No Random Clear Spawn Locations Found (NPCs Ignored)");

                        // Last resort that ignores blocking. With zero entries Range returns 0 and
                        // the index is out of range.
                        if (Instance.spawnLocations != null)
                        {
                            // Unlike the earlier picks, this index ranges over the whole array, so
                            // a blocked point can be returned.
                            int spawnIndex = UnityEngine.Random.Range(0, Instance.spawnLocations.Length);

                            if (debug)
                                Debug.LogFormat("Backup - Random Spawn Location Chosen: {0}, Pos: {1}", spawnIndex, Instance.spawnLocations[spawnIndex].transform.position.ToString());

                            spawnLoc = Instance.spawnLocations[spawnIndex];
                        }
                        else
                        {
                            Debug.LogError("Spawn Locations are Invalid!");
                        }
                    }
                }
            }
            else if (Instance.playerSpawnMode == SpawnMode.Sequence)
            {
                // Sequence Spawn Location
                if (Instance.spawnLocations != null)
                {
                    int spawnIndex = debugSpawnSequenceIndex;
                    if (spawnIndex >= Instance.spawnLocations.Length)
                        spawnIndex = 0;

                    if (debug)
                        Debug.LogFormat("Sequence Spawn Location Chosen: {0}, Pos: {1}, Net ID: {2}", spawnIndex, Instance.spawnLocations[spawnIndex].transform.position.ToString(), debugSpawnSequenceIndex);

                    spawnLoc = Instance.spawnLocations[spawnIndex];
                }
                else
                {
                    Debug.LogError("Spawn Locations are Invalid!");
                }
            }
            else if (Instance.playerSpawnMode == SpawnMode.Furthest)
            {
                // Furthest Spawn Location
                SpawnLocation furthestSpawnLoc = GetSpawnLocationFurthestFromPlayer(ignoreNPCs: false);
                // Null here means no point passed the overlap test. When points are clear but no
                // player can be measured, the helper already returns a random clear point instead
                // of null.
                if (furthestSpawnLoc != null)
                {
                    if (debug)
                        Debug.LogFormat(furthestSpawnLoc, "Furthest Spawn Location Chosen - {0}, Pos: {1}", furthestSpawnLoc.name, furthestSpawnLoc.transform.position.ToString());

                    spawnLoc = furthestSpawnLoc;
                }
                else
                {
                    if (debug)
                        Debug.LogWarning("Furthest Spawn Location Not Found (NPCs Included)");

                    // Retried with NPCs not blocking, as in Random mode.
                    furthestSpawnLoc = GetSpawnLocationFurthestFromPlayer(ignoreNPCs: true);
                    if (furthestSpawnLoc != null)
                    {
                        if (debug)
                            Debug.LogFormat(furthestSpawnLoc, "Furthest Spawn Location Chosen (Ignoring NPCs) - {0}, Pos: {1}", furthestSpawnLoc.name, furthestSpawnLoc.transform.position.ToString());

                        spawnLoc = furthestSpawnLoc;
                    }
                    else
                    {
                        if (debug)
                            Debug.LogWarning("Furthest Spawn Location Not Found (NPCs Ignored)");

                        if (Instance.spawnLocations != null)
                        {
                            // Falls back to any point, blocked or not, in the same way as the last
                            // resort of Random mode.
                            int spawnIndex = UnityEngine.Random.Range(0, Instance.spawnLocations.Length);

                            if (debug)
                                Debug.LogFormat("Backup - Random Spawn Location Chosen: {0}, Pos: {1}", spawnIndex, Instance.spawnLocations[spawnIndex].transform.position.ToString());

                            spawnLoc = Instance.spawnLocations[spawnIndex];
                        }
                        else
                        {
                            Debug.LogError("Spawn Locations are Invalid!");
                        }
                    }

                }
            }


            // Reset Rot
            if (Instance.resetXZRotation && spawnLoc != null)
            {
                // Only the yaw is kept: a point rotated (10, 90, 5) becomes (0, 90, 0). Because
                // the point's own transform is rewritten, the change persists for later calls.
                Vector3 rot = spawnLoc.transform.rotation.eulerAngles;
                if (rot.x != 0f || rot.z != 0f)
                {
                    Debug.LogWarningFormat("Spawn Location with non-zero X or Z Found! Pos: {0}, Rot: {1}", spawnLoc.transform.position.ToString(), rot.ToString());

                    rot.x = 0f;
                    rot.z = 0f;
                    spawnLoc.transform.rotation = Quaternion.Euler(rot);
                }
            }

            return spawnLoc;
        }

        /// <summary>
        /// Scores each clear point by its squared distance to the nearest connected player and
        /// keeps the largest. Squared distances keep the same order as real distances without a
        /// square root. With clear points whose nearest players are at 4, 25 and 9, the second
        /// point wins. Points with no measurable player return infinity and never win, and ties
        /// keep the earlier point because the test is strictly greater.
        /// </summary>
        static SpawnLocation GetSpawnLocationFurthestFromPlayer(bool ignoreNPCs = false)
        {
            List<SpawnLocation> clearSpawnLocations = GetClearSpawnLocations(ignoreNPCs);
            if (clearSpawnLocations.Count == 0)
            {
                Debug.LogWarning("No Furthest Clear Spawn Locations Found!!");
                return null;
            }

            SpawnLocation retSpawnLoc = null;
            float furthestSpawnSqDist = 0f;

            for (int i = 0; i < clearSpawnLocations.Count; i++)
            {
                SpawnLocation spawnLoc = clearSpawnLocations[i];
                if (spawnLoc != null)
                {
                    float sqDist = GetSqDistanceToClosestPlayer(spawnLoc.transform);
                    if (sqDist != float.PositiveInfinity && sqDist > furthestSpawnSqDist)
                    {
                        retSpawnLoc = spawnLoc;
                        furthestSpawnSqDist = sqDist;

                        if (debug)
                            Debug.LogFormat("Furthest Spawn Location at Pos: {0}, DistSq: {1}", retSpawnLoc.transform.position.ToString(), sqDist);
                    }
                }
            }

            // Reached when every clear point scored infinity, for example with no connected
            // players. Then one clear point is as good as another, so one is picked at random.
            if (retSpawnLoc == null)
            {
                int spawnIndex = UnityEngine.Random.Range(0, clearSpawnLocations.Count);
                if (debug)
                    Debug.LogFormat("Random Spawn Location Chosen: {0}, Pos: {1}", spawnIndex, clearSpawnLocations[spawnIndex].transform.position.ToString());

                retSpawnLoc = clearSpawnLocations[spawnIndex];
            }

            if (debug)
            {
                if (retSpawnLoc != null)
                    Debug.LogFormat("Furthest Spawn Location at Pos: {0}, Furthest DistSq: {1}", retSpawnLoc.transform.position.ToString(), furthestSpawnSqDist);
                else
                    Debug.LogWarning("Furthest Spawn Location Not Found!");
            }

            return retSpawnLoc;
        }

        /// <summary>
        /// Returns positive infinity when no player has a valid connection, or when every such
        /// player stands exactly on the point, because equal positions are skipped.
        /// </summary>
        static float GetSqDistanceToClosestPlayer(Transform spawnLoc)
        {
            float minDistance = float.PositiveInfinity;

            // Players are looked up by net id on each call. An id whose lookup fails, or whose
            // player lacks a valid connection, adds nothing.
            List<uint> playerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            for (int i = 0; i < playerIDs.Count; i++)
            {
                XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerIDs[i]);
                if (player != null && player.HasValidConnectionToClient)
                {
                    // Calc distance to player
                    if (spawnLoc.position != player.transform.position)
                    {
                        float sqDistance = Vector3.SqrMagnitude(spawnLoc.position - player.transform.position);
                        if (debugClosest)
                            Debug.LogFormat("Spawn Location at Pos: {0}, Player: {1}, Player Pos: {2}, DistSq: {3}", spawnLoc.position.ToString(), player.name, player.transform.position.ToString(), sqDistance);

                        if (sqDistance < minDistance)
                            minDistance = sqDistance;
                    }
                }
            }

            if (debugClosest)
                Debug.LogFormat("Spawn Location at Pos: {0} - Distance To Closest Player Sq: {1}", spawnLoc.position.ToString(), minDistance);

            return minDistance;
        }

        /// <summary>
        /// Returns a new list on each call. The list is empty rather than null when nothing is
        /// clear or the array is missing, so callers need to test only Count.
        /// </summary>
        static List<SpawnLocation> GetClearSpawnLocations(bool ignoreNPCs = false)
        {
            List<SpawnLocation> clearSpawnLocations = new List<SpawnLocation>();

            if (Instance.spawnLocations != null)
            {
                for (int i = 0; i < Instance.spawnLocations.Length; i++)
                {
                    SpawnLocation spawnLoc = Instance.spawnLocations[i];
                    if (IsSpawnLocationClear(spawnLoc, ignoreNPCs))
                    {
                        if (debugClearVerbose)
                            Debug.LogFormat(spawnLoc, "Spawn Location [{0}] - Clear, Pos: {1}", i, spawnLoc.transform.position);

                        clearSpawnLocations.Add(spawnLoc);
                    }
                }
            }
            else
            {
                Debug.LogError("Spawn Locations are Invalid!");
            }

            return clearSpawnLocations;
        }

        static bool IsSpawnLocationClear(SpawnLocation spawnLoc, bool ignoreNPCs = false)
        {
            if (currentPlayerObject != null && debugClear)
                Debug.LogFormat(spawnLoc, "IsSpawnLocationClear - {0}, Pos: {1}, Current Player: {2}, Ignore NPCs: {3}", spawnLoc.name, spawnLoc.transform.position.ToString(), currentPlayerObject, ignoreNPCs);

            // Only colliders on layer 23 are queried. The player and NPC layer checks below apply
            // to each hit collider's parent object, not to the collider itself.
            const int overlapLayerMask = 1 << 23;
            const int playerLayer = 13;
            const int npcLayer = 10;

            float radius = 1f;
            // The non-alloc overlap fills at most as many slots as the buffer holds, so up to 10
            // hits are examined per call.
            Collider[] hitColliders = new Collider[10];
            // The sphere's center is raised by its radius so its bottom touches the point. With
            // radius 1, it covers heights from the point up to 2 units above it.
            Vector3 spawnBottomCenterPoint = spawnLoc.transform.position + new Vector3(0, radius, 0);
            // Collide includes trigger colliders, so a trigger under a player counts just like a
            // solid collider.
            int overlaps = Physics.OverlapSphereNonAlloc(spawnBottomCenterPoint, radius, hitColliders, overlapLayerMask, QueryTriggerInteraction.Collide);
            if (overlaps > 0)
            {
                for (int i = 0; i < overlaps; i++)
                {
                    bool ignore = false;

                    Collider hitCollider = hitColliders[i];
                    // A hit with no parent cannot be classified and is ignored.
                    if (hitCollider != null && hitCollider.gameObject != null && hitCollider.transform.parent != null)
                    {
                        // Hits whose parent is a player always block, and hits whose parent is an
                        // NPC block only when NPCs are not ignored. Hits with any other parent are
                        // ignored.
                        if (hitCollider.transform.parent.gameObject.layer == playerLayer || (!ignoreNPCs && hitCollider.transform.parent.gameObject.layer == npcLayer))
                        {
                            if (debugClear)
                                Debug.LogFormat(hitCollider.transform.parent.gameObject, "IsSpawnLocationClear - Player or NPC Found: {0} - {1} - Pos: {2}", i, hitCollider.transform.parent.gameObject.name, hitCollider.transform.parent.transform.position);

                            // If current player, ignore (continue searching)
                            if (currentPlayerObject != null && currentPlayerObject == hitCollider.transform.parent.gameObject)
                            {
                                if (debugClear)
                                    Debug.LogFormat("IsSpawnLocationClear - Found Matching Player, Ignoring: {0} - {1}", i, hitCollider.transform.parent.gameObject.name);

                                ignore = true;
                            }
                        }
                        else
                        {
                            if (debugClear)
                                Debug.LogFormat("IsSpawnLocationClear - {0} - Collider Ignored", i);

                            ignore = true;
                        }
                    }
                    else
                    {
                        if (debugClear)
                            Debug.LogFormat("IsSpawnLocationClear - {0} - Collider Ignored", i);

                        ignore = true;
                    }

                    // The first hit that is not ignored ends the scan, so a point reports blocked
                    // as soon as one player or NPC other than the current player is found.
                    if (!ignore)
                    {
                        if (debugClear)
                            Debug.LogFormat(spawnLoc, "Spawn Location Blocked - Pos: {0} - {1}", i, spawnLoc.transform.position);

                        return false;
                    }
                }
            }

            if (debugClear)
                Debug.LogFormat(spawnLoc, "Spawn Location Is Clear - {0}, Pos: {1}", spawnLoc.name, spawnLoc.transform.position);

            return true;
        }

        /// <summary>
        /// Runs the check that counts NPCs on every point and reports each one as clear or blocked.
        /// It reports only when debug is on and changes no state.
        /// </summary>
        public static void DebugCheckAllSpawnLocations()
        {
            if (Instance.spawnLocations != null)
            {
                for (int i = 0; i < Instance.spawnLocations.Length; i++)
                {
                    SpawnLocation spawnLoc = Instance.spawnLocations[i];
                    if (IsSpawnLocationClear(spawnLoc))
                    {
                        if (debug)
                            Debug.LogFormat(spawnLoc, "Spawn Location [{0}] - Clear, Pos: {1}", i, spawnLoc.transform.position);
                    }
                    else if (debug)
                    {
                        Debug.LogFormat(spawnLoc, "Spawn Location [{0}] - Blocked, Pos: {1}", i, spawnLoc.transform.position);
                    }
                }
            }
        }

        #endregion Public & Static Methods

    }


}   // ProjectX

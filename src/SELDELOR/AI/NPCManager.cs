using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AI;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using ProjectX.AI;
using ProjectX.AI.UtilitySync;
using ProjectX.Characters;
using ProjectX.Player;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using ProjectX.Utils;
using System.Collections.Generic;
using System.Collections;
using BehaviorDesigner.Runtime;
using SELDELOR.Utils;

namespace SELDELOR.AI
{
    public class NPCManager : NetworkBehaviour
    {
        private static NPCManager instance;
        public static NPCManager Instance { get { return instance; } }

        private static bool debug = false;
        private const int RECENTLY_MOVED_NPC_COUNT = 10;
        private const int SORT_VIGNETTE_ITERATIONS = 2;

        [SerializeField]
        private int minMovingNPCS = 18;

        [SerializeField]
        private int maxMovingNPCS = 25;

        [Tooltip("How many NPC archetypes should we attempt to swap each update (happens once per second)")]
        [Range(1, 15)]
        [SerializeField]
        private int npcArchetypeSwapsPerSecond = 5;

        [SerializeField]
        [Range(5f, 180f)]
        [Tooltip("How long should NPC archetypes be swapped for after a player joins or leaves (in seconds)")]
        private float npcArchetypeSwapMaxTime = 30f;

        [SerializeField]
        private float minTimeBetweenNPCMove = 1f;

        [SerializeField]
        private float maxTimeBetweenNPCMove = 3f;

        [Tooltip("Chance of using the initial starting priority of the NPC rather than the random chance settings")]
        [Range(0, 100)]
        [SerializeField]
        private int useStartingPriorityChance = 85;

        [Range(0, 100)]
        [SerializeField]
        [Tooltip("Chance of skewing the NPC archetypes towards those that are currently in use by players")]
        private int skewNPCTypesTowardsPlayerTypes = 30;
        
        [SerializeField]
        [Range(0, 100)]
        private int highPriorityVignetteChance = 55;
        [Range(0, 100)]
        [SerializeField]
        private int mediumPriorityVignetteChance = 35;
        [Range(0, 100)]
        [SerializeField]
        private int lowPriorityVignetteChance = 10;

        [SerializeField]
        [Range(0, 100)]
        private int highPriorityNPCChance = 55;
        [SerializeField]
        [Range(0, 100)]
        private int mediumPriorityNPCChance = 35;
        [Range(0, 100)]
        [SerializeField]
        private int lowPriorityNPCChance = 10;

        private List<uint> npcIDs = new List<uint>();
        private Dictionary<uint, NPC> npcs = new Dictionary<uint, NPC>();
        private List<uint> movingNPCs = new List<uint>();

        private List<uint> npcsWaitingToMove = new List<uint>();
        private List<uint> recentlyMovedNPCs = new List<uint>(RECENTLY_MOVED_NPC_COUNT);

        private List<uint> suitableNPCsToMove = new List<uint>();
        private Dictionary<VignetteInteractable.VignettePriority, List<VignetteInteractable>> priorityVignettes = new Dictionary<VignetteInteractable.VignettePriority, List<VignetteInteractable>>();

        private Coroutine npcUpdate;
        private Coroutine waitingNPCUpdate;

        private float churnNPCArchetypesTimer;

        public Dictionary<uint, NPC> Npcs => npcs;

        // Commands
        CCommand npcFreeze;
        CCommand npcUnfreeze;
        CCommand npcFreezeAll;
        CCommand npcUnfreezeAll;

        #region Init

        private void Awake()
        {
            instance = this;

            int totalVignetteChance = highPriorityVignetteChance + mediumPriorityVignetteChance + lowPriorityVignetteChance;
            if (totalVignetteChance != 100)
            {
                Debug.LogErrorFormat("NPCManager::Awake - vignette pick chances do not add up to 100! High {0} + Medium {1} + Low {2} = {3}", highPriorityVignetteChance, mediumPriorityVignetteChance, lowPriorityVignetteChance, totalVignetteChance);
            }

            int totalNPCChance = highPriorityNPCChance + mediumPriorityNPCChance + lowPriorityNPCChance;
            if (totalNPCChance != 100)
            {
                Debug.LogErrorFormat("NPCManager::Awake - NPC pick chances do not add up to 100! High {0} + Medium {1} + Low {2} = {3}", highPriorityNPCChance, mediumPriorityNPCChance, lowPriorityNPCChance, totalNPCChance);
            }
            
            churnNPCArchetypesTimer = 0f;

            priorityVignettes[VignetteInteractable.VignettePriority.High] = new List<VignetteInteractable>();
            priorityVignettes[VignetteInteractable.VignettePriority.Medium] = new List<VignetteInteractable>();
            priorityVignettes[VignetteInteractable.VignettePriority.Low] = new List<VignetteInteractable>();

            InitialiseConCommands();
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), PlayerReadyToJoinGameInProgress);

            // npc
            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.NPCStartVignette), NPCUsedVignette);

            EventHandler.UnregisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), PlayerUsedVignette);
            EventHandler.UnregisterEvent<GameObject, EnvironmentEvent>(Events.GetEventIDString(EventID.NPCWalking), NPCStartedMoving);
            EventHandler.UnregisterEvent<VignetteInteractable>(Events.GetEventIDString(EventID.VignetteBecameClue), OnVignetteBecameClue);

            // Death
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), OnNPCKilled);

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);

            UnregisterConCommands();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);

            // npc
            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.NPCStartVignette), NPCUsedVignette);

            EventHandler.RegisterEvent<uint, VignetteInteractable>(Events.GetEventIDString(EventID.StartVignette), PlayerUsedVignette);
            EventHandler.RegisterEvent<GameObject, EnvironmentEvent>(Events.GetEventIDString(EventID.NPCWalking), NPCStartedMoving);
            EventHandler.RegisterEvent<VignetteInteractable>(Events.GetEventIDString(EventID.VignetteBecameClue), OnVignetteBecameClue);

            // Death
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), OnNPCKilled);

            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerReadyToJoinGameInProgress), PlayerReadyToJoinGameInProgress);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
        }

        private void OnGameStart()
        {
            if (debug)
            {
                Debug.LogFormat("NPCManager::OnGameStart");
            }

            if (npcUpdate == null)
            {
                npcUpdate = StartCoroutine(UpdateNPCs());
            }

            if (waitingNPCUpdate == null)
            {
                waitingNPCUpdate = StartCoroutine(UpdateWaitingNPCs());
            }
        }
        private void OnGameEnd()
        {
            if (debug)
            {
                Debug.LogFormat("NPCManager::OnGameEnd");
            }

            if (npcUpdate != null)
            {
                StopCoroutine(npcUpdate);
                npcUpdate = null;
            }

            if (waitingNPCUpdate != null)
            {
                StopCoroutine(waitingNPCUpdate);
                waitingNPCUpdate = null;
            }

            npcsWaitingToMove.Clear();
            recentlyMovedNPCs.Clear();
        }

        private void OnPlayerDisconnect(uint playerID)
        {
            if (debug)
            {
                Debug.LogFormat("NPCManager::OnPlayerDisconnect");
            }

            churnNPCArchetypesTimer = npcArchetypeSwapMaxTime;
        }

        private void PlayerReadyToJoinGameInProgress(uint playerID)
        {
            if (debug)
            {
                Debug.LogFormat("NPCManager::PlayerReadyToJoinGameInProgress");
            }

            churnNPCArchetypesTimer = npcArchetypeSwapMaxTime;
        }

        #endregion

        #region Add / Remove

        public void AddNPC(uint id, NPC npc)
        {
            if (npcs.ContainsKey(id))
            {
                Debug.LogWarningFormat("NPC {0} was already added to NPCManager.", id);
                RemoveNPC(id);
            }

            npc.transform.parent = this.transform;
            npcs.Add(id, npc);
            npcIDs.Add(id);
        }

        public void RemoveNPC(uint id)
        {
            npcs.Remove(id);
            npcIDs.Remove(id);
            npcsWaitingToMove.Remove(id);
            movingNPCs.Remove(id);
            recentlyMovedNPCs.Remove(id);
        }

        public NPC GetNPCByID(uint id)
        {
            NPC npc = null;
            if (npcs.TryGetValue(id, out npc))
                return npc;

            return null;
        }

        #endregion

        #region NPC Movement

        [ServerAttribute]
        public void RequestNewVignette(uint npcID, bool urgent)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::RequestNewVignette(System.UInt32,System.Boolean)' called on client"); return; }

            NPC npc;
            if (!npcs.TryGetValue(npcID, out npc))
            {
                Debug.LogErrorFormat("NPCManager::RequestNewVignette - Could not find NPC with ID {0}!", npcID);
                return;
            }

            if (npc.IsStaticNPC)
            {
                if (debug)
                {
                    Debug.LogWarningFormat(npc.gameObject, "NPC {0} has requested a new vignette, but they are static! Did they fail to use the vignette linked to their spawner? (This warning is ok if they have just been killed)", npcID);
                }
                return;
            }

            if (movingNPCs.Contains(npcID))
            {
                AssignNewVignetteToNPC(npcID, GetNPCInitialVignettePriority(npcID));
            }
            else if (!npcsWaitingToMove.Contains(npcID))
            {
                if (debug)
                {
                    Debug.LogFormat("NPC {0} has requested a new vignette. (urgent: {1})", npcID, urgent);
                }

                if (urgent)
                {
                    npcsWaitingToMove.Insert(0, npcID);
                }
                else
                {
                    npcsWaitingToMove.Add(npcID);
                }

                recentlyMovedNPCs.Remove(npcID);
            }
            else
            {
                // NPC is already waiting to move, probably nothing to worry about.
            }
        }

        [ServerAttribute]
        private void NPCStartedMoving(GameObject npcObj, EnvironmentEvent movementEvent)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::NPCStartedMoving(UnityEngine.GameObject,ProjectX.EventSystem.EnvironmentEvent)' called on client"); return; }

            NPC npc = Opsive.ThirdPersonController.Utility.GetComponentForType<NPC>(npcObj);
            if (npc)
            {
                if (!movingNPCs.Contains(npc.netId.Value))
                {
                    movingNPCs.Add(npc.netId.Value);

                    if (debug)
                    {
                        if (movingNPCs.Count == maxMovingNPCS)
                        {
                            Debug.LogFormat("NPCManager - Max moving NPCs reached.");
                        }
                        else if (movingNPCs.Count > maxMovingNPCS)
                        {
                            Debug.LogWarningFormat("NPCManager - Max moving NPCs exceeded! There are now {0} moving NPCs. (NOTE: ok if this logs out a bunch at the very start of a level)", movingNPCs.Count);
                        }
                    }
                }

                if (debug)
                {
                    Debug.LogFormat(npcObj, "NPCManager::NPCStartedMoving - NPC {0} has started moving, there are now {1} moving NPCs. ({2})", npc.netId.Value, movingNPCs.Count, npcObj.name);
                }
            }
        }

        [ServerAttribute]
        private void NPCUsedVignette(uint npcID, VignetteInteractable vignetteInteractable)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::NPCUsedVignette(System.UInt32,ProjectX.Interactions.VignetteInteractable)' called on client"); return; }

            NPCStoppedMoving(npcID, vignetteInteractable);
        }

        [ServerAttribute]
        private void NPCStoppedMoving(uint npcID, VignetteInteractable vignetteInteractable)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::NPCStoppedMoving(System.UInt32,ProjectX.Interactions.VignetteInteractable)' called on client"); return; }
            if (npcsWaitingToMove.Contains(npcID))
            {
                // NPC used a vignette whilst still in the waiting to move list. Great stuff!
                if (debug)
                {
                    Debug.LogFormat("NPCManager::NPCStoppedMoving - NPC {0} used a vignette while still in the waiting to move queue. Cancelling wait.", npcID);
                }
                npcsWaitingToMove.Remove(npcID);
            }

            if (movingNPCs.Remove(npcID))
            {
                if (debug)
                {
                    Debug.LogFormat("NPCManager::NPCStoppedMoving - NPC {0} has stopped moving, there are now {1} moving NPCs.", npcID, movingNPCs.Count);
                }

                if (recentlyMovedNPCs.Count == RECENTLY_MOVED_NPC_COUNT)
                {
                    recentlyMovedNPCs.RemoveAt(0);
                }

                if (npcIDs.Count > RECENTLY_MOVED_NPC_COUNT)
                {
                    recentlyMovedNPCs.Add(npcID);
                }

                if (vignetteInteractable == null)
                {
                    Debug.LogErrorFormat("NPCManager::NPCStoppedMoving - NPC {0} is using an interactable that is not a VignetteInteractable", npcID);
                    return;
                }
                else if (vignetteInteractable.MaxUsers == 1)
                {
                    // Single-user vignettes are not cleared here.
                }
                else if (vignetteInteractable.MaxUsers > 1 && vignetteInteractable.IsFull())
                {
                    if (debug)
                    {
                        Debug.LogFormat(vignetteInteractable.gameObject, "NPC {0} just took the final space in vignette {1}. Someone SHOULD move along soon.", npcID, vignetteInteractable.transform.parent.name);
                    }

                    HandleFullVignette(vignetteInteractable);
                }
            }
        }

        [ServerAttribute]
        private void PlayerUsedVignette(uint playerID, VignetteInteractable vignetteInteractable)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::PlayerUsedVignette(System.UInt32,ProjectX.Interactions.VignetteInteractable)' called on client"); return; }

            if (vignetteInteractable == null)
            {
                Debug.LogErrorFormat("NPCManager::PlayerUsedVignette - Player {0} used an interactable that was not a VignetteInteractable?", playerID);
                return;
            }

            if (vignetteInteractable.MaxUsers > 1 && vignetteInteractable.IsFull())
            {
                if (debug)
                {
                    Debug.LogFormat(vignetteInteractable.gameObject, "Player {0} just took the final space in vignette {1}. Someone SHOULD move along soon.", playerID, vignetteInteractable.transform.parent.name);
                }

                HandleFullVignette(vignetteInteractable);
            }
        }

        [ServerAttribute]
        private void OnVignetteBecameClue(VignetteInteractable vignette)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::OnVignetteBecameClue(ProjectX.Interactions.VignetteInteractable)' called on client"); return; }

            if (vignette.MaxUsers == 1)
            {
                if (vignette.IsFull())
                {
                    if (debug)
                    {
                        Debug.LogFormat("Vignette {0} was just assigned a clue and is in use. Someone SHOULD move along soon.", vignette.transform.parent.name);
                    }
                    HandleFullVignette(vignette);
                }
            }
        }

        [ServerAttribute]
        private void HandleFullVignette(VignetteInteractable vignette)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::HandleFullVignette(ProjectX.Interactions.VignetteInteractable)' called on client"); return; }
            if (debug)
            {
                Debug.LogFormat(vignette.gameObject, "NPCManager::HandleFullVignette - {0} is full, will attempt to move someone along...", vignette.transform.parent.name);
            }
            List<GameObject> vignetteUsers = vignette.GetInteractors();
            List<NPC> npcUsers = new List<NPC>(vignette.MaxUsers);
            for (int i = 0; i < vignetteUsers.Count; ++i)
            {
                if (vignetteUsers[i].layer == 10)
                {
                    NPC npc = Opsive.ThirdPersonController.Utility.GetComponentForType<NPC>(vignetteUsers[i]);
                    if (npc != null && !npc.IsStaticNPC)
                    {
                        npcUsers.Add(npc);
                    }
                }
            }

            if (npcUsers.Count > 0)
            {
                if (debug)
                {
                    Debug.LogFormat(vignette.gameObject, "NPCManager::HandleFullVignette - {0} of the current {1} users are NPCs. Should clear space shortly.", npcUsers.Count, vignette.MaxUsers);
                }
                RequestNewVignette(npcUsers[UnityEngine.Random.Range(0, npcUsers.Count)].netId.Value, false);
            }
            else
            {
                if (debug)
                {
                    Debug.LogFormat(vignette.gameObject, "NPCManager::HandleFullVignette - None of the current {0} users are NPCs. Cannot clear.", vignette.MaxUsers);
                }
            }
        }

        private void OnNPCKilled(KillData data)
        {
            if (debug)
            {
                Debug.LogFormat("NPCManager::OnNPCKilled - NPC {0} has been killed, will be removed from the moving and waitingToMove lists.", data.deceasedID);
            }
            npcsWaitingToMove.Remove( data.deceasedID );
            movingNPCs.Remove( data.deceasedID );
        }

        #endregion

        [ServerAttribute]
        IEnumerator UpdateNPCs()
        {
            while (true)
            {
                yield return null;

                if (npcIDs.Count == 0)
                    continue;

                if (InteractionManager.Instance == null || InteractionManager.Instance.VignetteInteractions.Count == 0)
                    continue;

                CheckForNPCSwitch();
                SortVignettesByFreePoints();

                int attempts = 0;
                int maxAttempts = (minMovingNPCS - (movingNPCs.Count + npcsWaitingToMove.Count)) * 2;
                maxAttempts = Mathf.Clamp(maxAttempts, RECENTLY_MOVED_NPC_COUNT, 60);
                while (attempts < maxAttempts && movingNPCs.Count + npcsWaitingToMove.Count < minMovingNPCS)
                {
                    ++attempts;
                    uint id = PickNPCToMove();                    
                    if (id != 0)
                    {
                        RequestNewVignette(id, false);
                    }
                }
                
            }
        }

        void SortVignettesByFreePoints() { 
            foreach (KeyValuePair<VignetteInteractable.VignettePriority, List<VignetteInteractable>> vignettePriority in priorityVignettes)
            {
                List<VignetteInteractable> vignettes = vignettePriority.Value;
                if (vignettes.Count <= 1)
                {
                    continue;
                }

                for (int n = 0; n < SORT_VIGNETTE_ITERATIONS; ++n)
                {
                    int index = UnityEngine.Random.Range(0, vignettes.Count - 1);
                    bool doFlip = false;
                    VignetteInteractable lhs = vignettes[index];
                    VignetteInteractable rhs = vignettes[index + 1];
                    if (lhs.MaxUsers > 1)
                    {
                        if (rhs.MaxUsers > 1)
                        {
                            if (lhs.IsEmpty() && !rhs.IsEmpty())
                            {
                                doFlip = true;
                            }
                        }
                        else if (lhs.IsEmpty())
                        {
                            doFlip = true;
                        }
                    }

                    if (doFlip)
                    {
                        vignettes[index] = rhs;
                        vignettes[index + 1] = lhs;
                    }
                }
            }

            if (debug)
            {
                Debug.LogFormat("VignettePriority.High  : {0}\nVignettePriority.Medium: {1}\nVignettePriority.Low   : {2}", GetVignetteListFreePoints(VignetteInteractable.VignettePriority.High), GetVignetteListFreePoints(VignetteInteractable.VignettePriority.Medium), GetVignetteListFreePoints(VignetteInteractable.VignettePriority.Low));
            }
        }

        private string GetVignetteListFreePoints(VignetteInteractable.VignettePriority priority)
        {
            List<VignetteInteractable> vignettes = priorityVignettes[priority];
            string log = string.Empty;
            for (int i = 0; i < vignettes.Count; ++i)
            {
                log += "(" + vignettes[i].GetNumFreeInteractors(0u) + "/" + vignettes[i].MaxUsers + ")";
                if (i < vignettes.Count - 1)
                {
                    log += ",";
                }
            }
            return log;
        }

        [ServerAttribute]
        IEnumerator UpdateWaitingNPCs()
        {
            while (true)
            {
                if (InteractionManager.Instance == null || InteractionManager.Instance.VignetteInteractions.Count == 0)
                {
                    yield return null;
                    continue;
                }

                if (npcsWaitingToMove.Count > 0 && movingNPCs.Count < maxMovingNPCS)
                {
                    AssignNewVignetteToNPC(npcsWaitingToMove[0], GetNPCInitialVignettePriority(npcsWaitingToMove[0]));
                    npcsWaitingToMove.RemoveAt(0);
                }

                yield return new WaitForSeconds(Random.Range(minTimeBetweenNPCMove, maxTimeBetweenNPCMove));
            }
        }

        [ServerAttribute]
        private void CheckForNPCSwitch()
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::CheckForNPCSwitch()' called on client"); return; }
#if !UNITY_EDITOR
            int before = (int)churnNPCArchetypesTimer;
#endif
            churnNPCArchetypesTimer -= Time.deltaTime;
            if (churnNPCArchetypesTimer <= 0f)
            {
                churnNPCArchetypesTimer = 0f;
                return;
            }

#if !UNITY_EDITOR
            if((int)churnNPCArchetypesTimer == before)
            {
                return;
            }
#endif
            float[] npcCharacterCounts = new float[RECENTLY_MOVED_NPC_COUNT];
            for (int i = 0; i < npcIDs.Count; ++i)
            {
                NPC npc = npcs[npcIDs[i]];
                NPCCharacter npcChar = Opsive.ThirdPersonController.Utility.GetComponentForType<NPCCharacter>(npc.gameObject);
                npcCharacterCounts[(int)npcChar.CharacterType] += 1;
            }

            float[] idealCharacterCounts = new float[RECENTLY_MOVED_NPC_COUNT];
            List<uint> connectedPlayerIds = PlayerManager.Instance.ConnectedPlayerIDs;
            float playersMultiplier = (float)npcIDs.Count / (float)connectedPlayerIds.Count;
            for (int i = 0; i < connectedPlayerIds.Count; ++i)
            {
                XPlayer player = PlayerManager.Instance.GetPlayerByNetId(connectedPlayerIds[i]);
                if (player)
                {
                    BaseCharacter character = Opsive.ThirdPersonController.Utility.GetComponentForType<BaseCharacter>(player.gameObject);
                    idealCharacterCounts[(int)character.CharacterType] += playersMultiplier;
                }
            }

            float[] targetCharacterCounts = new float[RECENTLY_MOVED_NPC_COUNT];
            float skewWeight = (float)(this.skewNPCTypesTowardsPlayerTypes) / 100f;
            float rawCount = (float)(npcIDs.Count) / 8f;
            for (int i = 0; i < targetCharacterCounts.Length; ++i)
            {
                float target = rawCount * (1f - skewWeight);
                target += idealCharacterCounts[i] * skewWeight;
                targetCharacterCounts[i] = target;
            }

            if (debug)
            {
                string npcLog = "NPC Character Counts:";
                for (int i = 0; i < npcCharacterCounts.Length; ++i)
                {
                    npcLog += npcCharacterCounts[i] + ",";
                }
                string newLog = "NPC Ideal Character Counts:";
                for (int i = 0; i < idealCharacterCounts.Length; ++i)
                {
                    newLog += idealCharacterCounts[i] + ",";
                }
                string idealLog = "NPC Target Character Counts:";
                for (int i = 0; i < targetCharacterCounts.Length; ++i)
                {
                    idealLog += targetCharacterCounts[i] + ",";
                }
                Debug.Log(npcLog);
                Debug.Log(newLog);
                Debug.Log(idealLog);
            }

            int changes = 0;
            int maxChanges = npcArchetypeSwapsPerSecond;
            int maxAttempts = 20;
            int attempts = 0;
            do
            {
                for (int i = 1; i < 9; ++i)
                {
                    if ((int)npcCharacterCounts[i] <= (int)targetCharacterCounts[i])
                    {
                        continue;
                    }
                    for (int j = 1; j < 9; ++j)
                    {
                        if (i == j)
                        {
                            continue;
                        }
                        if ((int)npcCharacterCounts[j] < (int)targetCharacterCounts[j])
                        {
                            if (SwapNPCCharacterType((CharacterType)i, (CharacterType)j))
                            {
                                npcCharacterCounts[i] -= 1;
                                npcCharacterCounts[j] += 1;
                                ++changes;
                            }
                        }
                    }
                }
                ++attempts;
                if (changes >= maxChanges)
                {
                    break;
                }
            }
            while (attempts < maxAttempts);
        }

        [ServerAttribute]
        private bool SwapNPCCharacterType(CharacterType srcType, CharacterType dstType)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Boolean SELDELOR.AI.NPCManager::SwapNPCCharacterType(ProjectX.Characters.CharacterType,ProjectX.Characters.CharacterType)' called on client"); return false; }

            int startOffset = UnityEngine.Random.Range(0, 10000);
            for (int i = 0; i < npcIDs.Count; ++i)
            {
                int idx = (i + startOffset) % npcIDs.Count;
                NPC npc = npcs[npcIDs[idx]];
                NPCCharacter character = Opsive.ThirdPersonController.Utility.GetComponentForType<NPCCharacter>(npc.gameObject);
                if (character.CharacterType == srcType)
                {
                    if (PlayerNearNPC(npc))
                    {
                        continue;
                    }
                    character.ChangeCharacter(dstType);
                    character.ChangeCharacterSkin(CharacterManager.Instance.GetRandomCharacterSkin(dstType));
                    return true;
                }
            }
            return false;
        }

        private bool PlayerNearNPC(NPC npc)
        {
            bool result = false;
            PlayerSector playerSector = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerSector>(npc.gameObject);
            for (int i = 0; i < playerSector.PlayerMember.Sectors.Count; ++i)
            {
                SECTR_Sector sector = playerSector.PlayerMember.Sectors[i];
                if (sector == null)
                {
                    return false;
                }

                if (PlayerUtils.SectorContainsPlayer(sector))
                {
                    return true;
                }

                for (int j = 0; j < sector.Portals.Count; ++j)
                {
                    SECTR_Portal portal = sector.Portals[j];
                    if (portal.FrontSector != sector)
                    {
                        if (PlayerUtils.SectorContainsPlayer(portal.FrontSector))
                        {
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        if (PlayerUtils.SectorContainsPlayer(portal.BackSector))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        [ServerAttribute]
        private uint PickNPCToMove()
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.UInt32 SELDELOR.AI.NPCManager::PickNPCToMove()' called on client"); return 0; }

            suitableNPCsToMove.Clear();
            VignetteInteractable.VignettePriority priority = RollForNPCPriority();

            for (int i = 0; i < npcIDs.Count; ++i)
            {
                if (!npcs[npcIDs[i]].IsStaticNPC && !movingNPCs.Contains(npcIDs[i]) && !npcsWaitingToMove.Contains(npcIDs[i]) && !recentlyMovedNPCs.Contains(npcIDs[i]))
                {
                    if (GetNPCCurrentVignettePriority(npcIDs[i]) == priority)
                    {
                        suitableNPCsToMove.Add(npcIDs[i]);
                    }
                }
            }

            if (suitableNPCsToMove.Count == 0)
            {
                if (debug)
                {
                    Debug.LogWarningFormat("NPCManager::PickNPCToMove No suitable NPCs to move. Total NPCs = {0}, waitingToMove = {1}, moving = {2}, recentlyMoved = {3}", npcIDs.Count, npcsWaitingToMove.Count, movingNPCs.Count, recentlyMovedNPCs.Count); 
                }
                return 0;
            }

            return suitableNPCsToMove[Random.Range(0, suitableNPCsToMove.Count)];
        }

        [ServerAttribute]
        private VignetteInteractable.VignettePriority GetNPCCurrentVignettePriority(uint npcID)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'ProjectX.Interactions.VignetteInteractable/VignettePriority SELDELOR.AI.NPCManager::GetNPCCurrentVignettePriority(System.UInt32)' called on client"); return default(VignetteInteractable.VignettePriority); }

            VignetteInteractable.VignettePriority priority = VignetteInteractable.VignettePriority.Low;
            NPC npc;
            if (!npcs.TryGetValue(npcID, out npc))
            {
                Debug.LogErrorFormat("NPCManager::GetNPCCurrentVignettePriority - Could not find NPC with ID {0}!", npcID);
                return priority;
            }

            NPCUtilitySync npcUtilitySync = Opsive.ThirdPersonController.Utility.GetComponentForType<NPCUtilitySync>(npc.gameObject);
            if (npcUtilitySync != null && npcUtilitySync.VignetteToUse != null)
            {
                priority = npcUtilitySync.VignetteToUse.Priority;
            }
            return priority;
        }

        [ServerAttribute]
        private VignetteInteractable.VignettePriority GetNPCInitialVignettePriority(uint npcID)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'ProjectX.Interactions.VignetteInteractable/VignettePriority SELDELOR.AI.NPCManager::GetNPCInitialVignettePriority(System.UInt32)' called on client"); return default(VignetteInteractable.VignettePriority); }

            VignetteInteractable.VignettePriority priority = VignetteInteractable.VignettePriority.Off;
            NPC npc;
            if (!npcs.TryGetValue(npcID, out npc))
            {
                Debug.LogErrorFormat("NPCManager::GetNPCInitialVignettePriority - Could not find NPC with ID {0}!", npcID);
                return priority;
            }

            NPCUtilitySync npcUtilitySync = Opsive.ThirdPersonController.Utility.GetComponentForType<NPCUtilitySync>(npc.gameObject);
            if (npcUtilitySync != null && npcUtilitySync.StartingVignette != null)
            {
                priority = npcUtilitySync.StartingVignette.Priority;
            }
            return priority;
        }

        [ServerAttribute]
        private void AssignNewVignetteToNPC(uint npcID, VignetteInteractable.VignettePriority initialPriority)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::AssignNewVignetteToNPC(System.UInt32,ProjectX.Interactions.VignetteInteractable/VignettePriority)' called on client"); return; }

            NPC npc;
            if (!npcs.TryGetValue(npcID, out npc))
            {
                Debug.LogErrorFormat("NPCManager::AssignNewVignetteToNPC - No known npc with id {0}", npcID);
                return;
            }

            if (InteractionManager.Instance == null)
            {
                Debug.LogErrorFormat("NPCManager::AssignNewVignetteToNPC - No InteractionManager present, cannot assign vignette to {0}!", npcID);
                return;
            }

            if (InteractionManager.Instance.VignetteInteractions.Count == 0)
            {
                Debug.LogErrorFormat("NPCManager::AssignNewVignetteToNPC - No Vignettes Interactions Available, cannot assign vignette to {0}!", npcID);
                return;
            }

            VignetteInteractable vignette = null;
            int attempts = 0;
            while (vignette == null && attempts < 20)
            {
                vignette = GetVignetteOfPriority(RollForVignettePriority(initialPriority));
                ++attempts;
            }

            if (vignette == null)
            {
                Debug.LogErrorFormat("NPCManager::AssignNewVignetteToNPC - Failed to get any vignette for npc {0} (Initial priority {1}). While loop limit exceeded!", npcID, initialPriority.ToString());
                return;
            }

            NPCUtilitySync sync = Opsive.ThirdPersonController.Utility.GetComponentForType<NPCUtilitySync>(npc.gameObject);
            if (sync == null)
            {
                Debug.LogErrorFormat("NPCManager::AssignNewVignetteToNPC - NPC {0} does not have an NPCEnvironmentUtilitySync script!", npcID);
                return;
            }

            if (debug)
            {
                Debug.LogFormat(npc.gameObject, "NPCManager::AssignNewVignetteToNPC - NPC {0} being assigned a new {1} priority vignette.", npcID, vignette.Priority.ToString());
            }

            sync.SetVignetteToUse(vignette);
        }

        [ServerAttribute]
        private VignetteInteractable.VignettePriority RollForVignettePriority(VignetteInteractable.VignettePriority initialPriority)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'ProjectX.Interactions.VignetteInteractable/VignettePriority SELDELOR.AI.NPCManager::RollForVignettePriority(ProjectX.Interactions.VignetteInteractable/VignettePriority)' called on client"); return default(VignetteInteractable.VignettePriority); }

            int pickPriorityIndex = UnityEngine.Random.Range(0, 100);
            if ( pickPriorityIndex < useStartingPriorityChance && initialPriority != VignetteInteractable.VignettePriority.Off)
            {
                return initialPriority;
            }

            int roll = UnityEngine.Random.Range(0, 100);
            if (roll <= lowPriorityVignetteChance)
            {
                return VignetteInteractable.VignettePriority.Low;
            }
            else if (roll <= lowPriorityVignetteChance + mediumPriorityVignetteChance)
            {
                return VignetteInteractable.VignettePriority.Medium;
            }
            else
            {
                return VignetteInteractable.VignettePriority.High;
            }
        }

        [ServerAttribute]
        private VignetteInteractable.VignettePriority RollForNPCPriority()
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'ProjectX.Interactions.VignetteInteractable/VignettePriority SELDELOR.AI.NPCManager::RollForNPCPriority()' called on client"); return default(VignetteInteractable.VignettePriority); }

            int roll = UnityEngine.Random.Range(0, 100);
            if (roll <= lowPriorityNPCChance)
            {
                return VignetteInteractable.VignettePriority.Low;
            }
            else if (roll <= lowPriorityNPCChance + mediumPriorityNPCChance)
            {
                return VignetteInteractable.VignettePriority.Medium;
            }
            else
            {
                return VignetteInteractable.VignettePriority.High;
            }
        }

        [ServerAttribute]
        private VignetteInteractable GetVignetteOfPriority(VignetteInteractable.VignettePriority priority)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'ProjectX.Interactions.VignetteInteractable SELDELOR.AI.NPCManager::GetVignetteOfPriority(ProjectX.Interactions.VignetteInteractable/VignettePriority)' called on client"); return default(VignetteInteractable); }

            List<VignetteInteractable> list;
            switch (priority)
            {
                case VignetteInteractable.VignettePriority.High:
                case VignetteInteractable.VignettePriority.Medium:
                case VignetteInteractable.VignettePriority.Low:
                    list = priorityVignettes[priority];
                    break;
                default:
                    {
                        Debug.LogErrorFormat("NPCManager::GetVignetteOfPriority - No lists for vignettes of priority {0}?", priority.ToString());
                    }
                    return null;
            }

            if (list.Count == 0)
            {
                PopulateVignetteList(priority);
                if (list.Count == 0)
                {
                    return null; //.... You don't have vignettes in this level? Probably a bad thing.
                }
            }

            for (int i = list.Count - 1; i >= 0; --i )
            {
                VignetteInteractable vignette = list[i];
                if (!vignette.IsFull() && !vignette.IsAtSuggestedMaxCapacity())
                {
                    if (list.Count > 1)
                    {
                        list.RemoveAt(i);
                        list.Insert(0, vignette);
                    }
                    return vignette;
                }
            }

            return null;
        }

        [ServerAttribute]
        private void PopulateVignetteList(VignetteInteractable.VignettePriority priority)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void SELDELOR.AI.NPCManager::PopulateVignetteList(ProjectX.Interactions.VignetteInteractable/VignettePriority)' called on client"); return; }

            if (debug)
            {
                Debug.LogFormat("NPCManager::PopulateVignetteList - Repopulating {0} priority vignette list.", priority.ToString());
            }

            switch (priority)
            {
                case VignetteInteractable.VignettePriority.High:
                case VignetteInteractable.VignettePriority.Medium:
                case VignetteInteractable.VignettePriority.Low:
                    priorityVignettes[priority].Clear();
                    break;
            }
            List<VignetteInteractable> vignettes = InteractionManager.Instance.VignetteInteractions;
            List<VignetteInteractable> tmpList = new List<VignetteInteractable>();
            for (int i = 0; i < vignettes.Count; ++i)
            {
                if ((vignettes[i] != null) && vignettes[i].Priority == priority)
                {
                    tmpList.Add(vignettes[i]);
                }
            }
            if (tmpList.Count == 0)
            {
                Debug.LogErrorFormat("NPCManager::PopulateVignetteList - No vignettes of priority {0} included in the current level!", priority.ToString());
            }
            while (tmpList.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, tmpList.Count);
                switch (priority)
                {
                    case VignetteInteractable.VignettePriority.High:
                    case VignetteInteractable.VignettePriority.Medium:
                    case VignetteInteractable.VignettePriority.Low:
                        priorityVignettes[priority].Add(tmpList[index]);
                        break;
                }
                tmpList.RemoveAt(index);
            }
        }

        #region NPC Freezeing

        public void FreezeAllNPCs()
        {
            if (debug)
            {
                Debug.Log("FreezeAllNPCs");
            }
            for (int i = 0; i < npcIDs.Count; ++i)
            {
                NPC npc = npcs[npcIDs[i]];
                FreezeNPC(npcIDs[i]);
            }
        }

        public void UnFreezeAllNPCs()
        {
            if (debug)
            {
                Debug.Log("UnFreezeAllNPCs");
            }
            for (int i = 0; i < npcIDs.Count; ++i)
            {
                NPC npc = npcs[npcIDs[i]];
                UnFreezeNPC(npcIDs[i]);
            }
        }

        public void FreezeNPC(uint npcID)
        {
            if (debug)
            {
                Debug.LogFormat("FreezeNPC - ID: {0}", npcID);
            }
            NPC npc = GetNPCByID(npcID);
            if (npc != null)
            {
                EventHandler.ExecuteEvent(npc.gameObject, Events.GetEventIDString(EventID.Freeze));

                BehaviorTree tree = Opsive.ThirdPersonController.Utility.GetComponentForType<BehaviorTree>(npc.gameObject);
                if (tree != null)
                {
                    tree.DisableBehavior();
                }

                NavMeshAgent agent = Opsive.ThirdPersonController.Utility.GetComponentForType<NavMeshAgent>(npc.gameObject);
                if (agent != null)
                {
                    agent.isStopped = true;
                }
            }
        }

        public void UnFreezeNPC(uint npcID)
        {
            if (debug)
            {
                Debug.LogFormat("UnFreezeNPC - ID: {0}", npcID);
            }
            NPC npc = GetNPCByID(npcID);
            if (npc != null)
            {
                EventHandler.ExecuteEvent(npc.gameObject, Events.GetEventIDString(EventID.UnFreeze));

                NavMeshAgent agent = Opsive.ThirdPersonController.Utility.GetComponentForType<NavMeshAgent>(npc.gameObject);
                if (agent) agent.isStopped = false;

                BehaviorTree tree = Opsive.ThirdPersonController.Utility.GetComponentForType<BehaviorTree>(npc.gameObject);
                if (tree != null)
                {
                    tree.EnableBehavior();
                }
            }
        }


        private void InitialiseConCommands()
        {
            if (Debug.isDebugBuild)
            {
                npcFreeze = new CCommand("npcFreeze", "Freezes NPC with given ID.", "npcFreeze <npc_id>", CCommandFlags.RequireArgs);
                npcFreeze.CommandExecuted += CCNPCFreeze;

                npcUnfreeze = new CCommand("npcUnfreeze", "Freezes NPC with given ID.", "npcUnfreeze <npc_id>", CCommandFlags.RequireArgs);
                npcUnfreeze.CommandExecuted += CCNPCUnFreeze;

                npcFreezeAll = new CCommand("npcFreezeAll", "Freezes All NPCs.", "npcFreezeAll", CCommandFlags.None);
                npcFreezeAll.CommandExecuted += CCNPCFreezeAll;

                npcUnfreezeAll = new CCommand("npcUnfreezeAll", "Un-freezes All NPCs.", "npcUnfreezeAll", CCommandFlags.None);
                npcUnfreezeAll.CommandExecuted += CCNPCUnFreezeAll;
            }
        }

        private void UnregisterConCommands()
        {
            if (npcFreeze != null) { npcFreeze.Unregister(); }
            if (npcUnfreeze != null) { npcUnfreeze.Unregister(); }
            if (npcFreezeAll != null) { npcFreezeAll.Unregister(); }
            if (npcUnfreezeAll != null) { npcUnfreezeAll.Unregister(); }
        }

        private bool CCNPCFreeze(string[] args)
        {
            if (NetworkServer.active == false)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }
            if (args.Length == 1)
            {
                uint npcID = 0u;
                if (uint.TryParse(args[0], out npcID))
                {
                    foreach(uint id in npcIDs)
                    {
                        if(npcID == id)
                        {
                            FreezeNPC(id);
                            UConsole.Log(string.Format("Freezeing NPC: {0}", id));
                            return true;
                        }
                    }
                }
            }

            UConsole.LogErr("Can't Freeze NPC!!");
            return false;
        }

        private bool CCNPCUnFreeze(string[] args)
        {
            if (NetworkServer.active == false)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }
            if (args.Length == 1)
            {
                uint npcID = 0u;
                if (uint.TryParse(args[0], out npcID))
                {
                    foreach (uint id in npcIDs)
                    {
                        if (npcID == id)
                        {
                            UnFreezeNPC(id);
                            UConsole.Log(string.Format("UnFreezeing NPC: {0}", id));
                            return true;
                        }
                    }
                }
            }

            UConsole.LogErr("Can't UnFreeze NPC!!");
            return false;
        }

        private bool CCNPCFreezeAll(string[] args)
        {
            if (NetworkServer.active == false)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            FreezeAllNPCs();
            UConsole.Log("Freezed All NPCs");
            return true;
        }

        private bool CCNPCUnFreezeAll(string[] args)
        {
            if (NetworkServer.active == false)
            {
                UConsole.LogErr("Server Only!");
                return false;
            }

            UnFreezeAllNPCs();
            UConsole.Log("Unfreezed All NPCs");
            return true;
        }

        #endregion

        #region UNET Callbacks
        void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool dirty = false;
            return dirty;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
        #endregion UNET Callbacks
    }
}

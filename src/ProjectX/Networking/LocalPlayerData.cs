/*
 * Keeps one networked record per player of their quarry, their hunters, an rfk list of WeaponSet
 * values, their wanted flag and the guards that can see them, plus a caution status and timer
 * derived from those guards. On the server, handlers registered in OnStartServer receive game-wide
 * events, keep only those for the owner ID held by NetVisOwnerOnly, and write the SyncVars and
 * SyncLists. On the owning client, the quarry, wanted and caution hooks act at once. List changes
 * only set dirty flags, which Update consumes to refresh position trackers and guard indicators
 * and to raise events again. OnStartClient wires the list callbacks and replays the state received
 * at spawn, so a client that joins late reaches the same state.
 */
using SELDELOR.AI;
using SELDELOR.Utils;
using SELDELOR.UI;
using Opsive.ThirdPersonController;
using ProjectX.Data;
using ProjectX.Player;
using ProjectX.UI.HUD;
using ProjectX.Weapons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using EventID = ProjectX.EventSystem.EventID;
using Events = ProjectX.EventSystem.Events;
using ProjectX.AI;

#pragma warning disable CS0618 // supress warning for calls to "Utility.GetComponentForType<>(Gameobject object)"

namespace ProjectX.Networking
{
    /// <summary>
    /// Every handler filters by netVis.OwnerID, so the required NetVisOwnerOnly component must be
    /// present before any networking callback runs.
    /// </summary>
    [RequireComponent(typeof(NetVisOwnerOnly))]
    public class LocalPlayerData : NetworkBehaviour
    {
        /// <summary>
        /// Static, so one switch turns debug logging on or off for every instance.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// A value of 0 means no quarry. The UNET hook replaces the automatic assignment, so the
        /// hook has to store the new value itself.
        /// </summary>
        [SyncVar(hook = "OnChangeQuarryID")] private uint quarryID;
        [SyncVar(hook = "OnIsWantedChanged")] private bool isWanted;
        /// <summary>
        /// The status and timer are computed only in ServerUpdateCautionedStatus, from the guards
        /// listed in guardsThatSeeMe.
        /// </summary>
        [SyncVar(hook = "OnCautionStatusChanged")] CautionStatus cautionStatus;
        [SyncVar(hook = "OnCautionTimerChanged")] float cautionTimer;

        private NetVisOwnerOnly netVis;

        /// <summary>
        /// Per-operation callbacks on these lists are attached only on the owning client, in
        /// OnStartClient.
        /// </summary>
        private SyncListUInt hunterIDs = new SyncListUInt();
        /// <summary>
        /// Holds WeaponSet values cast to int, because the list type is SyncListInt.
        /// </summary>
        private SyncListInt rfk = new SyncListInt();
        private SyncListUInt guardsThatSeeMe = new SyncListUInt();

        /// <summary>
        /// The guard IDs whose indicators were last added on this client; HandleNewGuards diffs it
        /// against guardsThatSeeMe.
        /// </summary>
        private List<uint> prevGuardIDs = new List<uint>(10);

        public CautionStatus CautionStatus { get { return cautionStatus; } }

        /// <summary>
        /// Set by the SyncList callbacks and cleared in Update, so several list operations in one
        /// frame cause a single refresh.
        /// </summary>
        private bool localHuntersChanged;
        private bool localRFKChanged;
        private bool localGuardsChanged;

        private void Awake()
        {
            // Cached in Awake because SetupGameObject reads netVis.OwnerID during OnStartServer
            // and OnStartClient.
            netVis = GetComponent<NetVisOwnerOnly>();
        }

        private void OnDestroy()
        {
            // Removes all seven handlers added in OnStartServer, so events raised after
            // destruction do not reach this object.
            EventHandler.UnregisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), ServerQuarryChanged);
            EventHandler.UnregisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), ServerHuntersChanged);
            EventHandler.UnregisterEvent<uint, List<WeaponSet>>(Events.GetEventIDString(EventID.RFKChanged), ServerRFKChanged);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.WantedStatusChanged), ServerWantedStatusChanged);
            EventHandler.UnregisterEvent<GameObject, uint, bool>(Events.GetEventIDString(EventID.GuardSightOfPlayerChanged), ServerGuardSightOfPlayerChanged);
            EventHandler.UnregisterEvent < uint, float>(Events.GetEventIDString(EventID.HunterWaitingForQuarry), ServerHunterWaitingForQuarry);
            EventHandler.UnregisterEvent<uint, CautionStatus>(Events.GetEventIDString(EventID.GuardStatusChanged), ServerGuardStatusChanged);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // On a host this runs here, and OnStartClient skips it through its isServer check, so
            // naming and parenting happen once.
            SetupGameObject();
            if (debug) Debug.LogFormat("LocalPlayerData::OnStartServer - Registering for relevant events.");

            // Events that will only respond if called by OUR player
            EventHandler.RegisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), ServerQuarryChanged);
            // Each event reaches every instance on the server, and each handler keeps only those
            // for its own owner.
            EventHandler.RegisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), ServerHuntersChanged);
            EventHandler.RegisterEvent<uint, List<WeaponSet>>(Events.GetEventIDString(EventID.RFKChanged), ServerRFKChanged);
            EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.WantedStatusChanged), ServerWantedStatusChanged);
            EventHandler.RegisterEvent<GameObject, uint, bool>(Events.GetEventIDString(EventID.GuardSightOfPlayerChanged), ServerGuardSightOfPlayerChanged);
            EventHandler.RegisterEvent<uint, float>(Events.GetEventIDString(EventID.HunterWaitingForQuarry), ServerHunterWaitingForQuarry);
            EventHandler.RegisterEvent<uint, CautionStatus>(Events.GetEventIDString(EventID.GuardStatusChanged), ServerGuardStatusChanged);
        }

        public override void OnStartClient()
        {
            if (debug) Debug.LogFormat("LocalPlayerData::OnStartClient");
            base.OnStartClient();
            // A host has already run SetupGameObject in OnStartServer.
            if (!isServer)
                SetupGameObject();

            // If there is no local player yet, no callbacks are attached and the spawn state is
            // never replayed for this object.
            XPlayer localPlayer = Singleton<PlayerManager>.Instance.GetLocalPlayer();
            if (localPlayer == null)
            {
                Debug.LogErrorFormat("LocalPlayerData::OnStartClient - Could not find local player!");
                return;
            }

            // Only the owning client's instance attaches callbacks and replays state.
            if (localPlayer.PlayerID == netVis.OwnerID)
            {
                // localplayerData, register SyncList callbacks
                if (debug) Debug.LogFormat("LocalPlayerData::OnStartClient - this is our LocalPlayerData ({0})", netVis.OwnerID);
                PlayerLocalData localData = gameObject.GetComponentForType<PlayerLocalData>();
                if (localData != null)
                {
                    // Gives the PlayerLocalData on the same object a reference back to this
                    // component.
                    localData.LocalPlayerData = this;
                }

                hunterIDs.Callback += OnChangeHunterIDs;
                guardsThatSeeMe.Callback += OnChangeGuardsThatSeeMe;
                rfk.Callback += OnChangeRFK;

                // The spawn value is pushed through the hook by hand. For example, with quarryID 7
                // the hook clears the quarry flag on player 7's tracker and then sets it again,
                // leaving it marked.
                if(quarryID > 0)
                    OnChangeQuarryID(quarryID);

                // Flagging here lets the next Update apply the spawned lists through the same
                // paths a later change would take.
                if (hunterIDs != null && hunterIDs.Count > 0)
                    localHuntersChanged = true;
                if (guardsThatSeeMe != null && guardsThatSeeMe.Count > 0)
                    localGuardsChanged = true;
                if (rfk != null && rfk.Count > 0)
                {
                    if (debug) Debug.LogFormat("LocalPlayerData::OnStartClient - something currently in RFK for player {0}, marking local rfk as changed.", netVis.OwnerID);
                    localRFKChanged = true;
                }
                else
                {
                    if (debug) Debug.LogFormat("LocalPlayerData::OnStartClient - nothing currently in RFK for player {0}", netVis.OwnerID);
                }

                // Called even when the flag is false, so a pure client always raises its starting
                // wanted state.
                OnIsWantedChanged(isWanted);
            }
        }

        private void SetupGameObject()
        {
            // Includes the owner ID in the object name and parents the object under PlayerManager
            // when one exists.
            name = string.Format("LocalPlayerData (Owner: {0})", this.netVis.OwnerID);
            if (PlayerManager.Instance != null)
                transform.parent = PlayerManager.Instance.transform;
        }

        [ServerCallback]
        private void ServerQuarryChanged(uint playerID, uint newQuarryID)
        {
            // Assigning the SyncVar sends the change to clients, where OnChangeQuarryID runs.
            if (netVis.OwnerID == playerID)
            {
                if (debug) Debug.LogFormat("LocalPlayerData::ServerQuarryChanged [SERVER] - Player {0}'s quarry changed to {1}.", playerID, newQuarryID);
                quarryID = newQuarryID;
            }
        }

        [ServerCallback]
        private void ServerHuntersChanged(uint playerID, List<uint> newHunterIDs)
        {
            // Updates the list in place rather than clearing and refilling it, so clients see only
            // the IDs that really changed.
            if (netVis.OwnerID != playerID)
                return;

            for (int i = 0; i < hunterIDs.Count; i++)
            {
                // Example: with current [3,5] and new [5,8], 3 is removed and i-- keeps index 0 so
                // that 5 is checked next; the second loop then adds 8.
                if (!newHunterIDs.Contains(hunterIDs[i]))
                {
                    hunterIDs.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < newHunterIDs.Count; i++)
            {
                // The Contains check stops an ID that appears twice in the new list from being
                // added twice.
                if (!hunterIDs.Contains(newHunterIDs[i]))
                    hunterIDs.Add(newHunterIDs[i]);
            }
        }

        [ServerCallback]
        private void ServerRFKChanged(uint playerID, List<WeaponSet> newRFK)
        {
            // A playerID of 0 applies the list to every instance, not just to the owner's.
            if (netVis.OwnerID != playerID && playerID != 0)
                return;

            // Replaces the whole list, so each clear and add reaches the client as its own
            // operation, but all of them set one dirty flag.
            rfk.Clear();
            for (int i = 0; i < newRFK.Count; i++)
            {
                rfk.Add((int)newRFK[i]);
            }
        }

        [ServerCallback]
        private void ServerWantedStatusChanged(uint playerID, bool wanted)
        {
            if (netVis.OwnerID != playerID)
                return;

            if(debug) Debug.LogFormat("LocalPlayerData::ServerWantedStatusChanged [SERVER] - Player {0}'s wanted status changed to {1}.", playerID, wanted);
            isWanted = wanted;
        }

        [ServerCallback]
        private void ServerHunterWaitingForQuarry(uint hunter, float waitDuration)
        {
            // Here the first argument is the hunter's ID. The RPC goes to every client holding
            // this object and is filtered there.
            if (this.netVis.OwnerID == hunter)
                RpcWaitingForQuarry(waitDuration);
        }

        [ClientRpc]
        private void RpcWaitingForQuarry(float waitTime)
        {
            // Only the owner's client raises SetQuarryWaitTime.
            if (this.netVis.OwnerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                EventHandler.ExecuteEvent<float>(Events.GetEventIDString(EventID.SetQuarryWaitTime), waitTime);
            }
        }

        [Client]
        private void OnChangeQuarryID(uint newID)
        {
            if (Singleton<PlayerManager>.Instance == null)
                return;
            // On a host, instances owned by other players only store the value, so the host's
            // trackers are marked only for the host's own quarry.
            if (isServer && this.netVis.OwnerID != Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                quarryID = newID;
                return;
            }

            // The field still holds the old ID at this point, so the old quarry is unmarked first.
            // Example: going from 4 to 9 clears player 4's tracker and then marks player 9's.
            if (quarryID > 0)
                SetIsQuarry(quarryID, false);

            quarryID = newID;

            if (quarryID > 0)
                SetIsQuarry(quarryID, true);
            else
            {
                // With no quarry, an invalid instance ID and a zero position are raised so that
                // listeners drop the quarry position.
                EventHandler.ExecuteEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalQuarryPosition), NetworkInstanceId.Invalid.Value, Vector3.zero);
            }
        }

        [Client]
        private void OnChangeRFK(SyncList<int>.Operation op, int index)
        {
            // Skipped on a host. There HandleNewRFK would raise RFKChanged with the owner ID,
            // which ServerRFKChanged would receive and use to rewrite the list.
            if (!NetworkServer.active && netVis.OwnerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                if (debug) Debug.LogFormat("LocalPlayerData::OnChangeRFK - Player {0}'s RFK has changed.", netVis.OwnerID);
                localRFKChanged = true;
            }
        }

        [Client]
        private void OnChangeHunterIDs(SyncList<uint>.Operation op, int index)
        {
            if (this.netVis.OwnerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
                localHuntersChanged = true;
        }

        [Client]
        private void OnChangeGuardsThatSeeMe(SyncList<uint>.Operation op, int index)
        {
            if (this.netVis.OwnerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
                localGuardsChanged = true;
        }

        [Client]
        void HandleNewHunters()
        {
            // Every connected player is set explicitly, so players no longer in hunterIDs have
            // their hunter flag cleared.
            List<uint> playerIDs = Singleton<PlayerManager>.Instance.ConnectedPlayerIDs;
            for (int i = 0; i < playerIDs.Count; i++)
            {
                SetIsHunter(playerIDs[i], hunterIDs.Contains(playerIDs[i]));
            }
        }

        [Client]
        void HandleNewGuards()
        {
            // The removal pass runs first, and i-- keeps the index correct after each RemoveAt. A
            // removal indicator is raised only if the guard can still be found.
            for (int i = 0; i < prevGuardIDs.Count; i++)
            {
                if (!guardsThatSeeMe.Contains(prevGuardIDs[i]))
                {
                    Guard guard = GuardManager.Instance.GetGuardByID(prevGuardIDs[i]);
                    if (guard != null)
                        EventHandler.ExecuteEvent<uint, IndicatorType, uint>(Events.GetEventIDString(EventID.RemoveIndicator), this.netVis.OwnerID, IndicatorType.Guard, guard.netId.Value);
                    prevGuardIDs.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < guardsThatSeeMe.Count; i++)
            {
                if (!prevGuardIDs.Contains(guardsThatSeeMe[i]))
                {
                    // The ID is recorded even when the guard cannot be found, and then no
                    // indicator is added for it.
                    prevGuardIDs.Add(guardsThatSeeMe[i]);
                    Guard guard = GuardManager.Instance.GetGuardByID(guardsThatSeeMe[i]);
                    if (guard != null)
                        EventHandler.ExecuteEvent<uint, IndicatorType, uint, GameObject>(Events.GetEventIDString(EventID.AddIndicator), this.netVis.OwnerID, IndicatorType.Guard, guard.netId.Value, guard.gameObject);
                }
            }
        }

        [Client]
        void HandleNewRFK()
        {
            // Raising RFKChanged on a host would reach ServerRFKChanged, so the method refuses to
            // run there.
            if (NetworkServer.active)
            {
                Debug.LogErrorFormat("LocalPlayerData::HandleNewRFK - Called on the host, this function MUST be client only!");
                return;
            }

            if (debug) Debug.LogFormat("LocalPlayerData::HandleNewRFK - Player {0}'s RFK is being updated.", netVis.OwnerID);
            List<WeaponSet> rfkList = new List<WeaponSet>(rfk.Count);
            for (int i = 0; i < rfk.Count; i++)
            {                
                WeaponSet set = (WeaponSet)rfk[i];
                // Entries equal to 0 or WeaponSet.Total are dropped before the list is raised.
                if(set != 0 && set != WeaponSet.Total)
                    rfkList.Add(set);
            }

            EventHandler.ExecuteEvent<uint, List<WeaponSet>>(Events.GetEventIDString(EventID.RFKChanged), netVis.OwnerID, rfkList);
        }

        [Client]
        private void OnIsWantedChanged(bool newVal)
        {
            isWanted = newVal;
            // On a host, raising WantedStatusChanged would call ServerWantedStatusChanged again,
            // so only pure clients raise it.
            if (!NetworkServer.active)
            {
                if (debug) Debug.LogFormat("LocalPlayerData::OnIsWantedChanged [CLIENT] - Player {0}'s wanted status changed to {1}.", netVis.OwnerID, isWanted);
                EventHandler.ExecuteEvent<uint, bool>(Events.GetEventIDString(EventID.WantedStatusChanged), netVis.OwnerID, isWanted);
            }            
        }

        [Server]
        private void ServerGuardStatusChanged(uint guardID, CautionStatus newStatus)
        {
            // The status is recomputed only when a guard that currently sees this player changes
            // state.
            if(this.guardsThatSeeMe.Contains(guardID))
            {
                ServerUpdateCautionedStatus();
            }
        }

        [Server]
        private void ServerGuardSightOfPlayerChanged(GameObject playerObject, uint guardID, bool canSeePlayer)
        {
            if (PlayerManager.Instance == null)
                return;
            XPlayer player = PlayerManager.Instance.GetPlayerByNetId(netVis.OwnerID);
            // Matches the reporting player object against the owner's player object, because the
            // event carries a GameObject and not an ID.
            if (player != null && player.gameObject == playerObject)
            {
                if (canSeePlayer)
                {
                    // Repeated sight reports from the same guard cause no duplicate entry and no
                    // recompute.
                    if (!guardsThatSeeMe.Contains(guardID))
                    {
                        guardsThatSeeMe.Add(guardID);
                        ServerUpdateCautionedStatus();
                    }
                }
                else
                {
                    // Remove returns false for a guard that is not in the list, so in that case no
                    // recompute happens.
                    if(guardsThatSeeMe.Remove(guardID))
                        ServerUpdateCautionedStatus();
                }
            }
        }

        [Server]
        private void ServerUpdateCautionedStatus()
        {
            if (this.guardsThatSeeMe.Count == 0)
            {
                // When no guard sees the player, the status resets to None and the timer to 0.
                cautionStatus = CautionStatus.None;
                cautionTimer = 0;
            }
            else
            {
                if (GuardManager.Instance != null)
                {
                    CautionStatus highest = CautionStatus.None;
                    // A starting value to compare against. If the chosen status is GuardSleeping
                    // or GuardArresting but no such guard reports a positive time, the timer is
                    // set to 999.
                    float lowestDisabledTime = 999;
                    for (int i = 0; i < guardsThatSeeMe.Count; i++)
                    {
                        Guard g = GuardManager.Instance.GetGuardByID(guardsThatSeeMe[i]);
                        if (g != null)
                        {
                            CautionStatus cs = g.GetGuardStatus();
                            if (cs == CautionStatus.GuardSleeping || cs == CautionStatus.GuardArresting)
                            {
                                float gDisabledTime = g.GetDisabledTimeRemaining();
                                if (gDisabledTime > 0 && gDisabledTime < lowestDisabledTime)
                                {
                                    lowestDisabledTime = gDisabledTime;
                                }
                            }
                            // Picks the guard status with the greatest enum value. The scan stops
                            // at GuardWatching, and because the timer is zeroed for that status,
                            // any disabled times it skips would not be used.
                            if (cs > highest)
                            {
                                highest = cs;
                                if (highest == CautionStatus.GuardWatching)
                                    break;
                            }
                        }
                    }
                    cautionStatus = highest;
                    if (cautionStatus == CautionStatus.GuardSleeping || cautionStatus == CautionStatus.GuardArresting)
                    {
                        cautionTimer = lowestDisabledTime;
                    }
                    else
                    {
                        cautionTimer = 0f;
                    }
                }
            }
        }

        [Client]
        private void OnCautionStatusChanged(CautionStatus newVal)
        {
            // Hook that stores the status, then raises CautionStatusChanged only on the owner's
            // client.
            cautionStatus = newVal;
            if (Singleton<PlayerManager>.Instance != null && netVis.OwnerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                if (debug) Debug.LogFormat("LocalPlayerData::OnCautionStatusChanged [CLIENT] - Player {0}'s caution status changed to {1}.", netVis.OwnerID, cautionStatus.ToString());
                EventHandler.ExecuteEvent<uint, CautionStatus>(Events.GetEventIDString(EventID.CautionStatusChanged), this.netVis.OwnerID, cautionStatus);
            }
        }

        /// <summary>
        /// Hook that stores the timer, but raises CautionTimerChanged only when the value is
        /// positive, so a drop to 0 raises nothing.
        /// </summary>
        private void OnCautionTimerChanged(float newVal)
        {
            cautionTimer = newVal;
            if (cautionTimer > 0 && netVis.OwnerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
            {
                if (debug) Debug.LogFormat("LocalPlayerData::OnCautionTimerChanged [CLIENT] - Player {0}'s caution timer changed to {1}.", netVis.OwnerID, cautionTimer.ToString());
                EventHandler.ExecuteEvent<uint, float>(Events.GetEventIDString(EventID.CautionTimerChanged), this.netVis.OwnerID, cautionTimer);
            }
        }

        private void Update()
        {
            // Each flag is cleared only after its handler runs, so changes that arrive during the
            // handler are picked up in the next frame.
            if (localHuntersChanged)
            {
                HandleNewHunters();
                localHuntersChanged = false;
            }
            if (localGuardsChanged)
            {
                HandleNewGuards();
                localGuardsChanged = false;
            }
            if (localRFKChanged)
            {
                HandleNewRFK();
                localRFKChanged = false;
            }
        }

        [Client]
        private void SetIsQuarry(uint playerID, bool isQuarry)
        {
            XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(playerID);
            if (player != null)
            {
                PlayerPositionTracker ppt = player.gameObject.GetComponentForType<PlayerPositionTracker>();
                // Uses Unity's object-to-bool test, which is false for a missing or destroyed
                // component.
                if (ppt)
                {
                    ppt.SetIsQuarry(isQuarry);
                }
                else
                {
                    Debug.LogErrorFormat("Player {0} does not have a PlayerPositionTracker script attached!", player);
                }
            }
        }

        /// <summary>
        /// Called from HandleNewHunters once for each connected player; players without a player
        /// object are skipped without a log.
        /// </summary>
        private void SetIsHunter(uint playerID, bool isHunter)
        {
            XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(playerID);
            if (player != null)
            {
                PlayerPositionTracker ppt = player.gameObject.GetComponentForType<PlayerPositionTracker>();
                if (ppt)
                {
                    ppt.SetIsHunter(isHunter);
                }
                else
                {
                    Debug.LogErrorFormat("Player {0} does not have a PlayerPositionTracker script attached!", player);
                }
            }
        }

        // ********************************** PUBLIC ACCESSOR FUNCTIONS *************************************

        public bool IsHunterNearby()
        {
            // Returns false if the owner's player or any hunter cannot be found, and returns true
            // at the first hunter that GameDataManager classes as Near.
            XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(this.netVis.OwnerID);
            if (player != null)
            {
                for (int i = 0; i < this.hunterIDs.Count; i++)
                {
                    XPlayer hunter = Singleton<PlayerManager>.Instance.GetPlayerByNetId(this.hunterIDs[i]);
                    if (hunter != null)
                    {
                        if (Singleton<GameDataManager>.Instance.GetHunterDistance(player.transform.position, hunter.transform.position) == HunterHUDElement.HunterDistance.Near)
                        {
                            return true;
                        }
                    }
                }
            }
            // An empty hunter list also ends here with false.
            return false;
        }
    }
}

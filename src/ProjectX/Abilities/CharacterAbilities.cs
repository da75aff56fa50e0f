/*
 * Holds a character's ability array and drives it under Unity's networking. Each frame every
 * enabled ability updates, with timesliceable ones updating only on this instance's time-slice
 * frame, and where HasControl allows, automatic abilities are started or stopped. TryStartAbility
 * settles conflicts by array index and concurrency. Clients send Cmd requests, the server decides
 * through InternalServerTryStartAbility or InternalServerTryStopAbility, and it broadcasts Rpc
 * calls that non-server instances replay. A per-index coroutine list can delay a start until the
 * character reaches a position. Server game start and end events drive the synced gameStarted
 * flag, and the query methods combine answers from the active abilities.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.Characters;
using ProjectX.EventSystem;
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Subclasses decide, through HasControl and HasGUIControl, whether this instance drives
    /// automatic start and stop and whether it sends loadout events to the interface; the rest of
    /// the class is shared by server and clients.
    /// </summary>
    public abstract class CharacterAbilities : NetworkBehaviour
    {
        /// <summary>
        /// Static, so one switch turns on Log output for every character at once; debugWait does
        /// the same for the wait-for-position path only.
        /// </summary>
        public static bool debug = false;
        public static bool debugWait = false;

        /// <summary>
        /// When true, position-gated starts skip the coroutine: the ability starts at once and the
        /// transform is set to the requested position.
        /// </summary>
        private static bool disableWaitForStartAbility = false;
        /// <summary>
        /// Compared against SqrMagnitude, so 0.01 means that being within 0.1 units of the target
        /// counts as arrived.
        /// </summary>
        private static float waitForStartPositionToleranceSq = 0.01f;
        /// <summary>
        /// Also squared: 0.5 is about 0.707 units, the distance at which a client freezes input and
        /// begins calling MoveToPosition each frame.
        /// </summary>
        private static float waitForStartMoveToPositionToleranceSq = 0.5f;
        /// <summary>
        /// Seconds a position-gated start waits before treating the character as arrived; a value
        /// of zero or less turns the time limit off.
        /// </summary>
        private static float waitForStartMaxTime = 5f;

        /// <summary>
        /// HasControl gates UpdateStartStop in Update; HasGUIControl gates the SetLoadoutAbility
        /// events in SetLoadout.
        /// </summary>
        public abstract bool HasControl();
        public abstract bool HasGUIControl();

        /// <summary>
        /// An ability's position in this array is its identity over the network, because Cmd and
        /// Rpc calls carry the index. It is also its priority, since a lower index outranks a
        /// higher one in TryStartAbility, where the loop index is compared with ability.Index.
        /// </summary>
        [SerializeField]
        protected Ability[] m_Abilities = new Ability[0];
        public Ability[] Abilities { get { return m_Abilities; } }

        /// <summary>
        /// Written on the server by OnServerStartLevel and OnGameEnd and copied to clients, where
        /// OnGameStartedChanged receives the new value.
        /// </summary>
        [SyncVar(hook = "OnGameStartedChanged")]
        private bool gameStarted = false;
        public bool HasGameStarted { get { return gameStarted; } }

        /// <summary>
        /// One slice name for all instances, so every character shares the same slice and each is
        /// handed one of its TIME_SLICE_FRAMES frames.
        /// </summary>
        private const string CHAR_ABILITIES_TIME_SLICE = "CharacterAbilities";
        private const int TIME_SLICE_FRAMES = 2;
        /// <summary>
        /// Stays -1 when no TimeSliceManager exists; Update then updates everything each frame, so
        /// the -1 is never compared.
        /// </summary>
        private int personalTimeSliceFrame = -1;

        /// <summary>
        /// One enumerator per ability index, kept parallel to m_Abilities so the same index selects
        /// an ability and its pending position wait.
        /// </summary>
        private List<IEnumerator> waitForStartAbilityCRs = new List<IEnumerator>();
  
        protected virtual void Awake()
        {
            if (TimeSliceManager.Instance != null)
            {
                // The first instance to wake creates the shared slice; later ones find it and only
                // ask for a frame.
                if (!TimeSliceManager.Instance.DoesTimeSliceExist(CHAR_ABILITIES_TIME_SLICE))
                {
                    TimeSliceManager.Instance.CreateTimeSlice(CHAR_ABILITIES_TIME_SLICE, TIME_SLICE_FRAMES);
                }

                personalTimeSliceFrame = TimeSliceManager.Instance.GetTimeSliceFrameToUse(CHAR_ABILITIES_TIME_SLICE);
            }
            else
            {
                Debug.LogErrorFormat(gameObject, "CharacterAbilities::Awake - No TimeSliceManager exists? Cannot get personal time slice for {0}", name);
            }

            // Fills the list with unstarted placeholders so each index already has a non-null
            // entry. The list length is fixed here to match m_Abilities as it was at Awake, and
            // IsValidAbilityIndex checks it as well.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                waitForStartAbilityCRs.Add(WaitForStartAbilityCR(i, Vector3.zero));
            }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Only server instances subscribe, so OnServerStartLevel and OnGameEnd run only on the
            // server; OnDestroy unregisters on every instance.
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.ServerStartLevel), OnServerStartLevel);
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        protected virtual void OnDestroy()
        {
            StopAllWaitForStartAbilityCRs();
            waitForStartAbilityCRs.Clear();

            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.ServerStartLevel), OnServerStartLevel);
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }
    
        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        private void Update()
        {
            // True when no manager exists or the slice's current frame is this instance's frame;
            // on other frames UpdateAbilities still runs the abilities that cannot be timesliced.
            bool updateAllAbilities = TimeSliceManager.Instance == null
                || TimeSliceManager.Instance.CurrentTimeSliceFrame(CHAR_ABILITIES_TIME_SLICE) == personalTimeSliceFrame;

            UpdateAbilities(updateAllAbilities);

            // Abilities update on every instance, but automatic start and stop run only where this
            // instance has control, and that instance then sends the matching Cmd or Rpc.
            if (!HasControl())
            {
                return;
            }
            UpdateStartStop();
        }

        /// <summary>
        /// Sets the ability loadout so the character will take on the abilities dictated by the game.
        /// </summary>
        /// <param name="ability1">The LoadoutAbilityType that should be used as the first loadout ability.</param>
        /// <param name="ability2">The LoadoutAbilityType that should be used as the second loadout ability.</param>
        protected void SetLoadout(LoadoutAbilityType ability1, LoadoutAbilityType ability2)
        {
            if (CharacterAbilities.debug)
            {
                Debug.LogFormat(gameObject, "CharacterAbilities::SetLoadout - {0} setting loadout to be {1} and {2}.", name, ability1.ToString(), ability2.ToString());
            }

            // Loadout abilities whose type matches ability1 or ability2 are enabled and bound to
            // the "Ability 1" or "Ability 2" input, every other loadout ability is disabled, and
            // abilities that are not LoadoutAbility are left as they are. If ability1 equals
            // ability2, every match takes the first branch, so nothing gets "Ability 2" and
            // timeRemaining2 stays 0. If several entries share a type, all are enabled and the
            // last one's ActiveDuration is reported.
            float timeRemaining1 = 0;
            float timeRemaining2 = 0;
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null)
                {
                    var loadoutAbility = m_Abilities[i] as LoadoutAbility;
                    if (loadoutAbility != null)
                    {
                        if (loadoutAbility.AbilityType == ability1)
                        {
                            loadoutAbility.enabled = true;
                            loadoutAbility.InputName = "Ability 1";
                            timeRemaining1 = loadoutAbility.ActiveDuration;
                        }
                        else if (loadoutAbility.AbilityType == ability2)
                        {
                            loadoutAbility.enabled = true;
                            loadoutAbility.InputName = "Ability 2";
                            timeRemaining2 = loadoutAbility.ActiveDuration;
                        }
                        else
                        {
                            if (CharacterAbilities.debug)
                            {
                                Debug.LogFormat(gameObject, "CharacterAbilities::SetLoadout - {0} will be disabled for {1}.", loadoutAbility.AbilityType.ToString(), name);
                            }
                            loadoutAbility.enabled = false;
                        }
                    }
                }
            }

            // Sends one event per slot, numbered 1 and 2, with the type and its ActiveDuration, or
            // with 0 when no matching ability was found.
            if (HasGUIControl())
            {
                EventHandler.ExecuteEvent<int, LoadoutAbilityType, float>(Events.GetEventIDString(EventID.SetLoadoutAbility), 1, ability1, timeRemaining1);
                EventHandler.ExecuteEvent<int, LoadoutAbilityType, float>(Events.GetEventIDString(EventID.SetLoadoutAbility), 2, ability2, timeRemaining2);
            }
        }

        /// <summary>
        /// Updates all active abilities.
        /// </summary>
        protected virtual void UpdateAbilities(bool updateAll)
        {
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                // Null and disabled entries are skipped, so an ability that SetLoadout disables
                // also loses its per-frame update.
                if (m_Abilities[i] == null || !m_Abilities[i].enabled) { continue; }

                // Abilities that cannot be timesliced update every frame; the rest update only
                // when updateAll is true.
                if (updateAll || !m_Abilities[i].CanBeTimesliced())
                {
                    m_Abilities[i].UpdateAbility();
                }
            }
        }

        /// <summary>
        /// Attempts to start/stop any abilities.
        /// </summary>
        protected virtual void UpdateStartStop()
        {
            // Handles only abilities whose start or stop type is Automatic; other start types are
            // not started from here.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] == null || !m_Abilities[i].enabled) { continue; }

                // Try starting the ability.
                if (!m_Abilities[i].IsActive && m_Abilities[i].StartType == Ability.AbilityStartType.Automatic)
                {
                    // The start happens locally first. A client then asks the server, and if the
                    // server cannot start the ability, InternalServerTryStartAbility sends
                    // RpcTryStopAbility to undo it. On the server, RpcTryStartAbility replays the
                    // start on clients.
                    if (TryStartAbility(m_Abilities[i]))
                    {
                        // Indicate to the server that the ability has started.
                        if (!isServer)
                        {
                            // notifyOnFailure is false here, so a rejected start reaches this
                            // client only as RpcTryStopAbility.
                            CmdTryStartAbility(i, false);
                        }
                        else // Let the clients know an ability has been started.
                        {
                            // When the controlling instance is the server itself, clients learn of
                            // the start only from this Rpc.
                            RpcTryStartAbility(i);
                        }
                    }
                }

                // Try stopping the ability.
                if (m_Abilities[i].IsActive && m_Abilities[i].StopType == Ability.AbilityStopType.Automatic && m_Abilities[i].CanStopAbility() && TryStopAbility(m_Abilities[i]))
                {
                    // Indicate to the server that the ability has stopped.
                    if (!isServer)
                    {
                        // Reached only if the ability is active, has an Automatic stop type,
                        // CanStopAbility agreed and TryStopAbility returned true. The && operands
                        // are evaluated left to right, so TryStopAbility is never called
                        // otherwise. An ability started above in the same pass is checked here
                        // too.
                        CmdTryStopAbility(i);
                    }
                    else // Let the clients know an ability has been stopped.
                    {
                        RpcTryStopAbility(i);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to start the specified ability.
        /// </summary>
        /// <param name="ability">The ability that should attempt to start.</param>
        /// <returns>True if the ability successfully started.</returns>
        public bool TryStartAbility(Ability ability)
        {
            // Delegates with ignorePriority false, so active abilities are consulted as described
            // in the overload.
            return TryStartAbility(ability, false);
        }

        /// <summary>
        /// Tries to start the specified ability.
        /// </summary>
        /// <param name="ability">The ability that should attempt to start.</param>
        /// <param name="ignorePriority">Should the ability ignore the priority of the other abilities?</param>
        /// <returns>True if the ability successfully started.</returns>
        public bool TryStartAbility(Ability ability, bool ignorePriority)
        {
            // ability must not be null, as its members are read without a check.
            if (debug) { Log(string.Format("TryStartAbility - Ability: {0} for {1}", ability, gameObject.name)); }

            if (debug) { Log(string.Format("TryStartAbility - Ability active: {0} enabled {1} can start {2}", ability.IsActive, ability.enabled, ability.CanStartAbility())); }

            // The ability must be allowed to start and the ability cannot be active. Also, the ability needs to pass all of the abilities not active requirements.
            if (!ability.IsActive && ability.enabled && ability.CanStartAbility())
            {

                if (debug) { Log(string.Format("TryStartAbility - Ability: {0} - Not active, enabled, and can be started.", ability)); }

                // With ignorePriority, the checks against active abilities are skipped entirely:
                // nothing is stopped and no active ability can block the start.
                if (!ignorePriority)
                {
                    if (debug) { Log(string.Format("TryStartAbility - Ability: {0} - Not Ignoring Priority.", ability)); }

                    // A non-concurrent ability runs alone, so each active ability must either
                    // block it or be stopped. Entries are visited in index order, and each one
                    // allowed to be replaced is stopped as soon as it is reached.
                    if (!ability.IsConcurrentAbility())
                    {
                        if (debug) { Log(string.Format("TryStartAbility - Ability: {0} - Not Concurrent.", ability)); }

                        // Stop any already active abilities. Adhere to priority.
                        // Ensure the ability can start first.
                        for (int i = 0; i < m_Abilities.Length; ++i)
                        {
                            if (m_Abilities[i] != null && m_Abilities[i].IsActive)
                            {
                                // Priority is waived only when both the active ability and the new
                                // one opt in through ShouldIgnorePriority.
                                bool abilityIgnorePriority = m_Abilities[i].ShouldIgnorePriority() && ability.ShouldIgnorePriority();

                                // If the active ability is concurrent we need to make sure the current ability is allowed to start regardless of the priority index.
                                if (m_Abilities[i].IsConcurrentAbility())
                                {
                                    // An active concurrent ability is never stopped here. It is
                                    // consulted when its index is lower than the new one's and no
                                    // waiver applies, or whenever priority is waived, and it
                                    // blocks only by refusing in CanStartAbility. Example: with a
                                    // new index of 3, no waiver and a concurrent ability active at
                                    // 1, index 1 must allow the start; a concurrent ability active
                                    // at 5 is not asked.
                                    if (((!abilityIgnorePriority && i < ability.Index) || abilityIgnorePriority) && !m_Abilities[i].CanStartAbility(ability))
                                    {
                                        if (debug) { Log(string.Format("TryStartAbility - Ability: {0} - Concurrent ability is active, lower index: {1}", ability, m_Abilities[i])); }

                                        return false;
                                    }
                                }
                                else if (((i < ability.Index) && !abilityIgnorePriority) || !m_Abilities[i].CanStartAbility(ability))
                                {
                                    // An active non-concurrent ability blocks the start if it has
                                    // a lower index and priority is not waived, or if it refuses
                                    // through CanStartAbility. Example: with a new index of 3, an
                                    // ability active at index 1 and no waiver, this returns false.
                                    if (debug) { Log(string.Format("TryStartAbility - Ability: {0} - Another ability is already active and has a lower index or if the active ability says the current ability cannot be started: {1}", ability, m_Abilities[i])); }

                                    return false;
                                }
                                else
                                {
                                    // Otherwise the active ability has a higher index (or priority
                                    // is waived) and allows the start: it is told which ability is
                                    // coming, then force-stopped so the new one runs alone.
                                    m_Abilities[i].AbilityWillStart(ability);
                                    m_Abilities[i].StopAbility(true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The new ability is starting as the same time as another ability is active. Ensure the other abilities allow it to start.
                        for (int i = 0; i < m_Abilities.Length; ++i)
                        {
                            // A concurrent ability stops nothing and ignores index order; every
                            // active ability, concurrent or not, must allow it through
                            // CanStartAbility.
                            if (m_Abilities[i] != null && m_Abilities[i].IsActive)
                            {
                                if (!m_Abilities[i].CanStartAbility(ability))
                                {
                                    if (debug) { Log(string.Format("TryStartAbility - Ability: {0} - Ability can't start: {1}", ability, m_Abilities[i])); }

                                    return false;
                                }
                            }
                        }
                    }
                }

                // After all of the requirements the ability can now start.
                if (debug) { Log(string.Format("TryStartAbility - Starting: {0}", ability)); }
                // Reached when the ability was inactive, enabled and willing to start, and was not
                // refused by the checks above.
                ability.StartAbility();
                return true;
            }

            if (debug) { Log(string.Format("TryStartAbility - Ability can't start: {0}", ability)); }

            // The ability can't start.
            return false;
        }

        /// <summary>
        /// Tries to stop all of the abilities.
        /// </summary>
        public void TryStopAllAbilities()
        {
            TryStopAllAbilities(false);
        }

        /// <summary>
        /// Tries to stop all of the abilities.
        /// </summary>
        /// <param name="force">Should the ability stop be forced?</param>
        public void TryStopAllAbilities(bool force)
        {
            // Walks from the highest index down to 0, so lower-priority abilities stop before
            // higher ones. Each entry must be non-null, because TryStopAbility reads its Index.
            for (int i = m_Abilities.Length - 1; i > -1; --i)
            {
                TryStopAbility(m_Abilities[i], force);
            }
        }

        /// <summary>
        /// Tries to stop the specified ability.
        /// </summary>
        /// <param name="ability">The ability that should attempt to stop.</param>
        /// <returns>True if the ability successfully stopped.</returns>
        public bool TryStopAbility(Ability ability)
        {
            return TryStopAbility(ability, false);
        }

        /// <summary>
        /// Tries to stop the specified ability.
        /// </summary>
        /// <param name="ability">The ability that should attempt to stop.</param>
        /// <param name="force">Should the ability stop be forced?</param>
        /// <returns>True if the ability successfully stopped.</returns>
        public bool TryStopAbility(Ability ability, bool force)
        {
            // Cancels any position wait for this index first, so a queued start cannot fire after
            // the stop. An inactive ability counts as stopped and returns true; otherwise the
            // result is the ability's own StopAbility answer.
            StopWaitForStartAbilityCR(ability.Index);
            if (ability.IsActive)
            {
                return ability.StopAbility(force);
            }
            return true;
        }

        /// <summary>
        /// In UNET, [Server] makes a call without an active server log a warning and return without
        /// running the body. The ability is found by reference, because the Rpc calls work by
        /// index; a null or foreign ability logs and returns false.
        /// </summary>
        [ServerAttribute]
        public bool ServerTryStartAbility(Ability ability, bool ignorePriority = false)
        {
            if (ability == null)
            {
                Debug.LogWarning("CharacterAbilities::ServerTryStartAbility - attempting to start a null ability.");
                return false;
            }

            int abilityIndex = -1;
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] == ability)
                {
                    abilityIndex = i;
                    break;
                }
            }

            if (abilityIndex == -1)
            {
                Debug.LogErrorFormat("CharacterAbilities::ServerTryStartAbility - Character {0} does not have a {1} ability attached?", name, ability.ToString());
                return false;
            }

            return InternalServerTryStartAbility(abilityIndex, ignorePriority);
        }

        /// <summary>
        /// Takes an index already checked by the caller and does no bounds check of its own. A
        /// successful server start is broadcast with RpcTryStartAbility, and the return value tells
        /// the caller whether the server started it.
        /// </summary>
        [ServerAttribute]
        private bool InternalServerTryStartAbility(int abilityIndex, bool ignorePriority = false)
        {
            // Try starting on the server first.
            if (TryStartAbility(m_Abilities[abilityIndex], ignorePriority))
            {
                RpcTryStartAbility(abilityIndex);
                return true;
            }

            if (debug) { Log(string.Format("InternalServerTryStartAbility - [RpcTryStopAbility] - Ability Index: {0}", abilityIndex)); }

            // The client and server are out of sync if the ability failed to start on the server. Tell the client to stop their ability.
            RpcTryStopAbility(abilityIndex);

            return false;
        }

        /// <summary>
        /// Runs on the server at a client's request. The index arrives from the network, so it is
        /// checked before any array access. With notifyOnFailure, a rejected start also sends
        /// RpcAbilityStartFailed, after the RpcTryStopAbility that InternalServerTryStartAbility
        /// has already sent.
        /// </summary>
        [CommandAttribute]
        protected void CmdTryStartAbility(int abilityIndex, bool notifyOnFailure)
        {
            if (debug) { Log(string.Format("CmdTryStartAbility - Ability Index: {0}", abilityIndex)); }

            if (!IsValidAbilityIndex(abilityIndex))
            {
                Debug.LogWarningFormat(gameObject, "CharacterAbilities::CmdTryStartAbility - {0} received an invalid ability index {1}.", name, abilityIndex);
                return;
            }

            bool abilityStarted = InternalServerTryStartAbility(abilityIndex);

            if (notifyOnFailure && !abilityStarted)
            {
                RpcAbilityStartFailed(abilityIndex);
            }
        }

        /// <summary>
        /// Server side of a position-gated start. Normally it hands off to WaitForStartAbilityCR,
        /// which starts the ability once the character is near pos or the wait times out.
        /// </summary>
        [CommandAttribute]
        protected void CmdTryStartAbilityWaitForPos(int abilityIndex, Vector3 pos)
        {
            if (debug) { Log(string.Format("CmdTryStartAbility - Ability Index: {0}, Pos: {1}", abilityIndex, pos.ToString())); }

            if (!IsValidAbilityIndex(abilityIndex))
            {
                Debug.LogWarningFormat(gameObject, "CharacterAbilities::CmdTryStartAbilityWaitForPos - {0} received an invalid ability index {1}.", name, abilityIndex);
                return;
            }

            if (disableWaitForStartAbility)
            {
                // The result is ignored, and the transform is set to pos whether or not the start
                // succeeded.
                InternalServerTryStartAbility(abilityIndex);

                transform.position = pos;
            }
            else
            {
                StartWaitForStartAbility(abilityIndex, pos);
            }
        }

        /// <summary>
        /// Runs on every client; a host returns early because its server side started the ability
        /// before sending this.
        /// </summary>
        [ClientRpcAttribute]
        protected void RpcTryStartAbility(int abilityIndex)
        {
            if (debug) { Log(string.Format("RpcTryStartAbility - Ability Index: {0}", abilityIndex)); }

            if (!isServer)
            {
                // The ability may already be active if both the client and server are using the same object (ex: AI character)
                if (!m_Abilities[abilityIndex].IsActive)
                {
                    // A failed start is only logged, in development builds or the editor, together
                    // with the indices of the active abilities, such as "0, 3"; nothing is sent
                    // back to the server.
                    if (!TryStartAbility(m_Abilities[abilityIndex]))
                    {
                        if (Debug.isDebugBuild)
                        {
                            string abilityIndices = string.Empty;
                            for (int i = 0; i < m_Abilities.Length; ++i)
                            {
                                if (m_Abilities[i].IsActive)
                                {
                                    if (abilityIndices == string.Empty)
                                    {
                                        abilityIndices = i.ToString();
                                    }
                                    else
                                    {
                                        abilityIndices += ", " + i.ToString();
                                    }
                                }
                            }

                            Debug.LogErrorFormat(gameObject, "CharacterAbilities::RpcTryStartAbility - {0} failed to start ability {1} ({2}), active abilities are {3}", name, abilityIndex, m_Abilities[abilityIndex].ToString(), abilityIndices);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every client, host included, as it has no isServer check; it lets the ability
        /// react to the server's refusal of a requested start.
        /// </summary>
        [ClientRpcAttribute]
        private void RpcAbilityStartFailed(int abilityIndex)
        {
            m_Abilities[abilityIndex].AbilityStartFailed();
        }

        /// <summary>
        /// Clients replay the server's position-gated start. Here the ability is started with
        /// StartAbility directly, skipping TryStartAbility's checks, because the server has already
        /// started it.
        /// </summary>
        [ClientRpcAttribute]
        protected void RpcTryStartAbilityWaitForPos(int abilityIndex, Vector3 pos)
        {
            if (debug) { Log(string.Format("RpcTryStartAbility - Ability Index: {0}, Pos: {1}", abilityIndex, pos.ToString())); }

            if (!isServer)
            {
                // Server executes this code via CmdTryStartAbility
                if (disableWaitForStartAbility)
                {
                    m_Abilities[abilityIndex].StartAbility();

                    transform.position = pos;
                }
                else
                {
                    // The client runs its own wait, and its copy of WaitForStartAbilityCR ends in
                    // the non-server branch, which starts the ability and snaps to pos.
                    StartWaitForStartAbility(abilityIndex, pos);
                }
            }
        }

        /// <summary>
        /// Uses the same reference lookup as ServerTryStartAbility; a null or unknown ability logs
        /// and returns false.
        /// </summary>
        [ServerAttribute]
        public bool ServerTryStopAbility(Ability ability, bool force = false)
        {
            if (ability == null)
            {
                Debug.LogWarning("CharacterAbilities::ServerTryStopAbility - attempting to stop a null ability.");
                return false;
            }

            int abilityIndex = -1;
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] == ability)
                {
                    abilityIndex = i;
                    break;
                }
            }

            if (abilityIndex == -1)
            {
                Debug.LogErrorFormat("CharacterAbilities::ServerTryStopAbility - Character {0} does not have a {1} ability attached?", name, ability.ToString());
                return false;
            }

            return InternalServerTryStopAbility(abilityIndex, force);
        }

        /// <summary>
        /// Only sends the request. Unlike UpdateStartStop, it does not start the ability locally,
        /// so this client starts it when RpcTryStartAbility arrives. If no entry matches, nothing
        /// is sent and an error is logged.
        /// </summary>
        [ClientAttribute]
        public void ClientTryStartAbility(Ability ability, bool notifyOnFailure)
        {
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] == ability)
                {
                    CmdTryStartAbility(i, notifyOnFailure);
                    return;
                }
            }

            Debug.LogErrorFormat(gameObject, "CharacterAbilities::ClientTryStartAbility - could not find {0} in the abilities list?", ability.ToString());
        }

        /// <summary>
        /// With force, the server runs CmdForceTryStopAbility, which tells clients to stop even if
        /// its own stop failed.
        /// </summary>
        [ClientAttribute]
        public void ClientTryStopAbility(Ability ability, bool force = false)
        {
            if (ability == null)
            {
                Debug.LogWarning("CharacterAbilities::ClientTryStopAbility - attempting to stop a null ability.");
                return;
            }

            int abilityIndex = -1;
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] == ability)
                {
                    abilityIndex = i;
                    break;
                }
            }

            if (abilityIndex == -1)
            {
                Debug.LogErrorFormat("CharacterAbilities::ClientTryStopAbility - Character {0} does not have a {1} ability attached?", name, ability.ToString());
                return;
            }

            if (force)
            {
                CmdForceTryStopAbility(abilityIndex);
            }
            else
            {
                CmdTryStopAbility(abilityIndex);
            }
        }

        /// <summary>
        /// A forced request succeeds and broadcasts even if the server's own stop returned false,
        /// so clients stop regardless. Either way clients receive a forced stop, because
        /// RpcTryStopAbility passes true.
        /// </summary>
        [ServerAttribute]
        private bool InternalServerTryStopAbility(int abilityIndex, bool force = false)
        {
            // Try stopping on the server first.
            if (TryStopAbility(m_Abilities[abilityIndex], force) || force)
            {
                if (debug) { Log(string.Format("InternalServerTryStopAbility - [RpcTryStopAbility] - Ability Index: {0}", abilityIndex)); }

                RpcTryStopAbility(abilityIndex);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Non-forced stop request; nothing is broadcast when the server's stop fails.
        /// </summary>
        [CommandAttribute]
        protected void CmdTryStopAbility(int abilityIndex)
        {
            if (debug) { Log(string.Format("CmdTryStopAbility - Ability Index: {0}", abilityIndex)); }
            if (!IsValidAbilityIndex(abilityIndex))
            {
                Debug.LogWarningFormat(gameObject, "CharacterAbilities::CmdTryStopAbility - {0} received an invalid ability index {1}.", name, abilityIndex);
                return;
            }
            InternalServerTryStopAbility(abilityIndex);
        }

        /// <summary>
        /// Forced variant: clients are told to stop even when the server's own stop fails.
        /// </summary>
        [CommandAttribute]
        protected void CmdForceTryStopAbility(int abilityIndex)
        {
            if (debug) { Log(string.Format("CmdForceTryStopAbility - Ability Index: {0}", abilityIndex)); }
            if (!IsValidAbilityIndex(abilityIndex))
            {
                Debug.LogWarningFormat(gameObject, "CharacterAbilities::CmdForceTryStopAbility - {0} received an invalid ability index {1}.", name, abilityIndex);
                return;
            }
            InternalServerTryStopAbility(abilityIndex, true);
        }

        /// <summary>
        /// Guards the Cmd entry points. Example: with four abilities, -1 and 4 fail; an index past
        /// the coroutine list fails too, as does a null entry.
        /// </summary>
        private bool IsValidAbilityIndex(int abilityIndex)
        {
            return abilityIndex >= 0 && abilityIndex < m_Abilities.Length && abilityIndex < waitForStartAbilityCRs.Count && m_Abilities[abilityIndex] != null;
        }

        /// <summary>
        /// Uses NetworkServer.active rather than isServer, so a host, whose server side already
        /// stopped the ability, skips it. Clients pass force true so they follow the server's
        /// decision.
        /// </summary>
        [ClientRpcAttribute]
        protected void RpcTryStopAbility(int abilityIndex)
        {
            if (debug) { Log(string.Format("RpcTryStopAbility - Ability Index: {0}", abilityIndex)); }

            if (!NetworkServer.active)
            {
                // The ability may have already been successfully stopped if both the client and server are using the same object (ex: AI character)
                TryStopAbility(m_Abilities[abilityIndex], true);
            }
        }

        /// <summary>
        /// Runs the event on the server's copy, then asks every client to run it on theirs.
        /// </summary>
        [CommandAttribute]
        protected void CmdExecuteAbilityEvent(string eventName)
        {
            // The event runs on this character only, as the ability's own input registered it.
            EventHandler.ExecuteEvent(gameObject, eventName);

            RpcExecuteAbilityEvent(eventName);
        }

        /// <summary>
        /// Has no isServer check, so a host's client side runs it as well.
        /// </summary>
        [ClientRpcAttribute]
        private void RpcExecuteAbilityEvent(string eventName)
        {
            EventHandler.ExecuteEvent(gameObject, eventName);
        }

        /// <summary>
        /// Allows an ability to modify the input vector.
        /// </summary>
        public bool Move()
        {
            // Asks the active abilities in index order and returns true as soon as one returns
            // false from its own Move, without asking the rest; with none active it returns false.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].Move())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks to see if the character is grounded.
        /// </summary>
        public bool CheckGround()
        {
            // Each of the following checks gives active abilities a veto: they are asked in index
            // order, the first false is returned without asking the rest, and with no active
            // ability the answer is true.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].CheckGround())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks to see if the character should move.
        /// </summary>
        public bool CheckMovement()
        {
            // Same veto rule as CheckGround, applied to movement.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].CheckMovement())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs any update position logic.
        /// </summary>
        public bool UpdateMovement()
        {
            // Same veto rule; the first active ability that returns false also keeps later
            // abilities from running their UpdateMovement in this call.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].UpdateMovement())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs any update rotation logic.
        /// </summary>
        public bool UpdateRotation()
        {
            // Same veto rule; later abilities are skipped after the first refusal.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].UpdateRotation())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs any update animator logic.
        /// </summary>
        public bool UpdateAnimator()
        {
            // Same veto rule; later abilities are skipped after the first refusal.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].UpdateAnimator())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the collider adjustment amount based on the active abilities.
        /// </summary>
        public float UpdateCollider()
        {
            // Adds every active ability's height adjustment. Example: active abilities returning
            // -0.5 and -0.2 give -0.7; with none active the result is 0.
            float colliderAdjustment = 0f;
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive)
                {
                    colliderAdjustment += m_Abilities[i].GetColliderHeightAdjustment();
                }
            }
            return colliderAdjustment;
        }

        /// <summary>
        /// Can the item be interacted with?
        /// </summary>
        private bool SharedMethod_CanInteractItem()
        {
            // Any active ability can refuse item interaction, and the first refusal ends the
            // check.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].CanInteractItem())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Can the item be used?
        /// </summary>
        private bool SharedMethod_CanUseItem()
        {
            // Any active ability can refuse item use, and the first refusal ends the check.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].CanUseItem())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Can IK be used?
        /// </summary>
        /// <param name="layer">The layer to check.</param>
        /// <returns>True if IK can be used.</returns>
        private bool SharedMethod_CanUseIK(int layer)
        {
            // Same veto rule per IK layer; the layer is passed on to each active ability.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive && !m_Abilities[i].CanUseIK(layer))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsAbilityActive()
        {
            // True if at least one entry is active, whatever its type.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive)
                {
                    return true;
                }
            }

            return false;
        }

        public Ability GetActiveAbility()
        {
            // Returns the lowest-index active ability when several are active, or null when none
            // is.
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (m_Abilities[i] != null && m_Abilities[i].IsActive)
                {
                    return m_Abilities[i];
                }
            }

            return null;
        }

        public bool LoadoutAbilityStartRequested()
        {
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                // Checks every entry whether it is enabled or not; null entries and non-loadout
                // abilities fail the cast and are passed over.
                var loadoutAbility = m_Abilities[i] as LoadoutAbility;
                if (loadoutAbility != null && loadoutAbility.AbilityStartRequested)
                {
                    return true;
                }
            }

            return false;
        }

        private void StartWaitForStartAbility(int abilityIndex, Vector3 pos)
        {
            if (debugWait) { Log(string.Format("StartWaitForStartAbility - Ability Index: {0}, Pos: {1}", abilityIndex, pos.ToString())); }

            // Stops any earlier wait for the same index, so only the most recent position request
            // can start the ability.
            if (waitForStartAbilityCRs[abilityIndex] != null)
            {
                StopCoroutine(waitForStartAbilityCRs[abilityIndex]);
            }

            waitForStartAbilityCRs[abilityIndex] = WaitForStartAbilityCR(abilityIndex, pos);
            StartCoroutine(waitForStartAbilityCRs[abilityIndex]);
        }

        private IEnumerator WaitForStartAbilityCR(int abilityIndex, Vector3 pos)
        {
            if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1} [START WAITING]", abilityIndex, pos.ToString())); }

            float prevDistSq = 999f;
            // The distance is checked once before the loop, so a character already within range
            // skips the waiting entirely and the start runs before StartCoroutine returns.
            float distSq = Vector3.SqrMagnitude(transform.position - pos);
            bool atPos = distSq <= waitForStartPositionToleranceSq;
            float startTime = Time.time;
            bool autoMoveToPosition = false;
            // Each pass ends with one frame of waiting. Example: with the 5-second limit, a
            // character that never gets near pos is treated as arrived after a little over 5
            // seconds.
            while (!atPos)
            {
                if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4} [WAITING]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq)); }

                distSq = Vector3.SqrMagnitude(transform.position - pos);
                atPos = distSq <= waitForStartPositionToleranceSq;
                if (atPos)
                {
                    if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4} [AT POS]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq)); }
                }
                else if (waitForStartMaxTime > 0 && (Time.time - startTime) > waitForStartMaxTime)
                {
                    if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4}, PrevDistSq: {5} [WAIT TOO LONG]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq, prevDistSq)); }

                    // A time-out counts as arrival, so the start goes ahead from wherever the
                    // character stands; the transform is then snapped to pos.
                    atPos = true;
                }
                else
                {
                    // Check if we want to start auto moving to the position.
                    if (!isServer && !autoMoveToPosition && distSq <= waitForStartMoveToPositionToleranceSq)
                    {
                        if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4}, Waiting Time: {5} [START MOVING TO POS]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq, Time.time - startTime)); }

                        // Only clients move the character. Once within about 0.707 units, input is
                        // frozen once, and MoveToPosition is then called every frame until arrival
                        // or time-out.
                        autoMoveToPosition = true;

                        // Disable player input
                        Freeze();
                    }

                    if (autoMoveToPosition)
                    {
                        MoveToPosition(pos);
                        
                        if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4}, Waiting Time: {5} [MOVING TO POS]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq, Time.time - startTime)); }
                    }
                    else if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4}, Waiting Time: {5} [WAITING]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq, Time.time - startTime)); }
                }

                yield return null;
            }

            // Re-enable player input
            UnFreeze();

            // UnFreeze runs whether or not Freeze was called, for example on the server or when
            // the wait timed out far from pos. A wait cancelled through StopWaitForStartAbilityCR
            // ends at its last yield and never gets here.
            if (debugWait) { Log(string.Format("WaitForStartAbilityCR - Ability Index: {0}, Pos: {1}, Target Pos: {2}, Dist: {3}, DistSq: {4} [DONE]", abilityIndex, transform.position.ToString(), pos.ToString(), Vector3.Distance(transform.position, pos), distSq)); }

            // The server makes the real decision with full priority checks. On success it snaps to
            // pos and has clients replay the wait; on failure it tells them to stop.
            if (isServer)
            {
                if (TryStartAbility(m_Abilities[abilityIndex]))
                {
                    // Snap to position to ensure server and client positions are in sync.
                    transform.position = pos;

                    RpcTryStartAbilityWaitForPos(abilityIndex, pos);
                }
                else
                {
                    if (debug) { Log(string.Format("WaitForStartAbilityCR - [RpcTryStopAbility] - Ability Index: {0}", abilityIndex)); }
                    RpcTryStopAbility(abilityIndex);
                }
            }
            else
            {
                // Clients start the ability without TryStartAbility's checks, because the server
                // already decided to start it.
                m_Abilities[abilityIndex].StartAbility();

                // Snap to position
                transform.position = pos;
            }
        }

        /// <summary>
        /// Visits indices up to m_Abilities.Length and relies on the coroutine list having been
        /// filled to the same length in Awake.
        /// </summary>
        private void StopAllWaitForStartAbilityCRs()
        {
            for (int i = 0; i < m_Abilities.Length; ++i)
            {
                if (waitForStartAbilityCRs[i] != null)
                {
                    StopWaitForStartAbilityCR(i);
                }
            }
        }

        /// <summary>
        /// Entries are left in the list after stopping, so the index stays usable for a later
        /// StartWaitForStartAbility.
        /// </summary>
        private void StopWaitForStartAbilityCR(int abilityIndex)
        {
            if (waitForStartAbilityCRs[abilityIndex] != null)
            {
                if (debugWait) { Log(string.Format("StopWaitForStartAbilityCR - Ability Index: {0}", abilityIndex)); }
                StopCoroutine(waitForStartAbilityCRs[abilityIndex]);
            }
        }

        /// <summary>
        /// Required for allowing another script to freeze the controls during WaitForStartAbility
        /// </summary>
        protected virtual void Freeze()
        {
        }

        /// <summary>
        /// Required for allowing another script to unfreeze the controls during WaitForStartAbility
        /// </summary>
        protected virtual void UnFreeze()
        {
        }

        /// <summary>
        /// Empty hook called every frame on a client while it is auto-moving toward targetPos;
        /// subclasses supply the movement, along with Freeze and UnFreeze.
        /// </summary>
        protected virtual void MoveToPosition(Vector3 targetPos)
        {
        }

        /// <summary>
        /// Once gameStarted is true, further start events are ignored until OnGameEnd clears it.
        /// The flag is set for the character whose netId matches playerID, and for any character
        /// whose XActor reports AI control, whatever the ID.
        /// </summary>
        private void OnServerStartLevel(uint playerID)
        {
            if (gameStarted) { return; }

            XActor xActor = Utility.GetComponentForType<XActor>(gameObject);

            if (netId.Value == playerID || (xActor != null && xActor.IsAIControlled))
            {
                if (debug) { Log(string.Format("Game Has Started - PlayerID: {0}", playerID)); }

                gameStarted = true;
            }
        }

        /// <summary>
        /// Clears the synced flag, force-stops every ability on the server, then has the clients do
        /// the same.
        /// </summary>
        [ServerAttribute]
        private void OnGameEnd()
        {
            if (debug) { Log(string.Format("Game Has Stopped")); }

            gameStarted = false;
            TryStopAllAbilities(true);

            RpcGameEnd();
        }

        [ClientRpcAttribute]
        private void RpcGameEnd()
        {
            // A host returns early, since OnGameEnd already stopped everything on this same
            // object.
            if (!isServer)
            {
                TryStopAllAbilities(true);
            }
        }

        /// <summary>
        /// UNET does not assign a SyncVar that has a hook on clients, so the hook stores the value
        /// itself.
        /// </summary>
        [ClientAttribute]
        private void OnGameStartedChanged(bool newGameStarted)
        {
            if (debug) { Log(string.Format("OnGameStartedChanged: {0}", newGameStarted)); }

            gameStarted = newGameStarted;
        }

        protected void Log(string msg)
        {
            // Puts a UTC timestamp with milliseconds before the message and the object name after
            // it.
            Debug.LogFormat("[{0}] Character Abilities - {1} - {2}", System.DateTime.UtcNow.ToString("M/d/yyyy HH:mm:ss.fff"), msg, gameObject.name);
        }
    }
}

/*
 * An ability that holds the character in place while acting on a ragdoll that this player killed.
 * Nearby ragdoll interactables are tracked through area enter and exit events, ragdoll removal and
 * this character's death. On the local player or a server AI, InternalCanStart picks a target: AI
 * bots receive theirs through BotSetInteractable, while human players take the first nearby
 * eligible ragdoll that their sight can reach. AbilityStarted records the target's network id and
 * source id, plays audio, starts an environment event, broadcasts HumiliationStarted and turns
 * toward the ragdoll. AbilityStopped reports completion to PlayerKill only when the run reached
 * its maximum active duration and this instance has control, then broadcasts HumiliationStopped
 * and clears the target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.CoreGameLoop;
using ProjectX.Ragdoll;
using ProjectX.AI;
using ProjectX.EventSystem;

namespace ProjectX.Abilities
{
    public class XHumiliate : LoadoutAbility
    {
        public bool debugInteraction;
        public bool debugCheckStart;

        /// <summary>
        /// The current target. It is set by InternalCanStart for human players or by
        /// BotSetInteractable for AI, and it is cleared when the ability stops and when this
        /// character dies.
        /// </summary>
        private RagdollInteractable usedRagdoll;
        /// <summary>
        /// Copied from the target's sourceID at start, so AbilityStopped can report it even if
        /// usedRagdoll was cleared in the meantime, for example by OnDeath.
        /// </summary>
        uint victimID;
        /// <summary>
        /// Snapshot taken at start and exposed through HunterNearby. It stays false on copies that
        /// are neither the server nor the local player, and when no local player data exists.
        /// </summary>
        bool hunterNearby;

        /// <summary>
        /// Ragdolls whose interaction area this character is inside, in order of entry.
        /// InternalCanStart scans them front to back, so the earliest eligible one wins. The
        /// capacity of 10 is only an initial size, and the list grows past it.
        /// </summary>
        private List<RagdollInteractable> nearbyRagdolls = new List<RagdollInteractable>(10);
        /// <summary>
        /// Invalid means no target was recorded at start, and in that case AbilityStopped skips the
        /// completion report. It is reset after a report.
        /// </summary>
        NetworkInstanceId ragdollNetID = NetworkInstanceId.Invalid;

        XPlayer _player;

        PlayerKill _playerKill;
        CharacterSight _sight;

        public XHumiliate() { }



        public override LoadoutAbilityType AbilityType
        {
            get { return LoadoutAbilityType.Humiliate; }
        }

        public bool HunterNearby
        {
            get { return hunterNearby; }
        }

        /// <summary>
        /// Looks up the XPlayer on first access and caches it. If the component is missing, it logs
        /// an error and returns null, and the lookup is repeated on every later access. PlayerKill
        /// and Sight follow the same pattern.
        /// </summary>
        XPlayer Player
        {
            get {
                if (_player == null)
                {
                    _player = Utility.GetComponentForType<XPlayer>(gameObject);
                    if (_player == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XHumiliate ability attached to {0} which does NOT have an XPlayer component. " +
                            "XPlayer is required for this ability to work.", name);
                    }
                }
                return _player;
            }
        }

        PlayerKill PlayerKill
        {
            get
            {
                if (_playerKill == null)
                {
                    _playerKill = Utility.GetComponentForType<PlayerKill>(gameObject);
                    if (_playerKill == null)
                    {
                        Debug.LogErrorFormat(gameObject, 
                            "XHumiliate ability attached to {0} which does NOT have a PlayerKill component. " +
                            "PlayerKill is required for this ability to work.", name);
                    }
                }
                return _playerKill;
            }
        }

        CharacterSight Sight
        {
            get
            {
                if (_sight == null)
                {
                    _sight = Utility.GetComponentForType<CharacterSight>(gameObject);
                    if (_sight == null)
                    {
                        Debug.LogErrorFormat(gameObject,
                            "XHumiliate ability attached to {0} which does NOT have a CharacterSight " +
                            "component. CharacterSight is required for this ability to work.", name);
                    }
                }
                return _sight;
            }
        }

        /// <summary>
        /// A missing CharacterAbilities counts as having control, so the guarded steps still run on
        /// objects without it.
        /// </summary>
        bool HasControl
        {
            get
            {
                // Only the local player needs to execute the humiliation.
                if (CharacterAbilities == null || CharacterAbilities.HasControl())
                    return true;

                return false;
            }
        }

        public override bool Move()
        {
            // Prevent the player from moving.
            return false;
        }

        public override bool CanBeInterrupted()
        {
            return true;
        }

        /// <summary>
        /// These subscriptions are paired one for one with the unregistrations in OnDisable. Area
        /// enter, area exit, death and flash-victim events are registered on this object, while
        /// ragdoll removal is registered without an object, so every removal is checked against the
        /// nearby list.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            EventHandler.RegisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventSystem.EventID.InteractableAreaEnter), OnInteractableAreaEnter);
            EventHandler.RegisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventSystem.EventID.InteractableAreaExit), OnInteractableAreaExit);
            EventHandler.RegisterEvent<XClientRagdoll>(Events.GetEventIDString(EventSystem.EventID.ClientRagdollRemoved), OnRagdollRemoved);
            EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventSystem.EventID.Die), OnDeath);

            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventSystem.EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventHandler.UnregisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventSystem.EventID.InteractableAreaEnter), OnInteractableAreaEnter);
            EventHandler.UnregisterEvent<XInteractable>(m_GameObject, Events.GetEventIDString(EventSystem.EventID.InteractableAreaExit), OnInteractableAreaExit);
            EventHandler.UnregisterEvent<XClientRagdoll>(Events.GetEventIDString(EventSystem.EventID.ClientRagdollRemoved), OnRagdollRemoved);
            EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventSystem.EventID.Die), OnDeath);

            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventSystem.EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted);
        }

        /// <summary>
        /// For AI players, InternalCanStart accepts this target as long as it is non-null, without
        /// the killer, canHumiliate or sight checks applied to human players.
        /// </summary>
        public void BotSetInteractable(RagdollInteractable targetRagdoll){
            usedRagdoll = targetRagdoll;
        }

        /// <summary>
        /// Example: with two nearby ragdolls, the first killed by another player and the second
        /// killed by this player with canHumiliate set, the second is chosen. Start then also
        /// requires Sight.CanSee on its offset point, or on its transform position when it has no
        /// OffsetPosition. On copies that are neither the local player nor a server AI, the base
        /// check alone decides.
        /// </summary>
        protected override bool InternalCanStart()
        {
            // Without an XPlayer, neither the killer check nor the control check can run, so the
            // ability never starts.
            if(Player == null){
                return false;
            }

            if (base.InternalCanStart())
            {
                if (Player.IsLocalPlayerOrServerAI)
                {
                    if(Player.IsAIControlled){
                        return usedRagdoll != null;
                    }

                    if(!Player.IsAIControlled){
                        // Reset first so that a target from an earlier attempt is not reused when
                        // no nearby ragdoll qualifies now.
                        usedRagdoll = null;
                            for(int i = 0; i < nearbyRagdolls.Count; i++){
                                if (CanUseHumiliateOn(nearbyRagdolls[i]))
                                {
                                    usedRagdoll = nearbyRagdolls[i];
                                    break;
                                }
                            }
                    }

                    // Uses the Unity object truth test, so a destroyed ragdoll counts as missing
                    // here.
                    if(usedRagdoll){
                        Vector3 lookPoint = usedRagdoll.transform.position;

                        var op = Utility.GetComponentForType<OffsetPosition>(usedRagdoll.gameObject);
                        if (op != null)
                            lookPoint = op.GetOffsetPosition();

                        return Sight.CanSee(lookPoint, null, false);
                    }
                    else{
                        return false;
                    }
                }
                else
                    return true;

            }

            return false;
        }

        protected override void AbilityStarted()
        {
            if (debug)
            {
                Debug.LogFormat(gameObject, "XHumiliate::AbilityStarted on {0}", name);
            }

            base.AbilityStarted();
            // Only the controlling instance clears its current interaction.
            if (HasControl)
            {
                XInteract xInteract = Utility.GetComponentForType<XInteract>(gameObject);
                if (xInteract != null)
                    xInteract.ClearInteraction();
            }

            AkSoundEngine.SetSwitch("CharSimglish", "Charge", gameObject);
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CHARVOX, gameObject);

            var envEvGen = Utility.GetComponentForType<EnvironmentEventGenerator>(gameObject);
            if (envEvGen != null){
                envEvGen.StartGeneratingEvent(EnvironmentEventType.Humiliating, null);
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HumiliationStarted), Player.PlayerID);

            TurnToFaceRagdoll();

            // Reset before capture, so a start without a target carries no id over from an earlier
            // run, and AbilityStopped then skips the completion report.
            ragdollNetID = NetworkInstanceId.Invalid;
            victimID = 0;
            if (usedRagdoll != null){
                ragdollNetID = usedRagdoll.netId;
                victimID = usedRagdoll.sourceID;
            }

            hunterNearby = false;
            // Only the server or the owning client evaluates hunter proximity; other copies keep
            // false.
            if(NetworkServer.active || Player.isLocalPlayer){
                var localPlayerData = Utility.GetComponentForType<PlayerLocalData>(Player.gameObject);
                if(localPlayerData != null && localPlayerData.LocalPlayerData != null)
                {
                    hunterNearby = localPlayerData.LocalPlayerData.IsHunterNearby();
                }
            }
        }

        protected override void AbilityStopped()
        {
            if (debug)
            {
                Debug.LogFormat(gameObject, "XHumiliate::AbilityStopped on {0}", name);
            }

            // Success means the ability ran for its full maximum active duration; any earlier stop
            // counts as failure. The value is read before the base stop logic runs.
            bool successful = ReachedMaxActiveDuration;
            base.AbilityStopped();

            if (HasControl && successful && PlayerKill != null && ragdollNetID != NetworkInstanceId.Invalid)
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "XHumiliate::AbilityStopped - {0} successfully reached end of humiliation!", name);
                }
                // Reports the victim id recorded at start rather than reading usedRagdoll.
                PlayerKill.LocalCompleteHumiliate(victimID);
                ragdollNetID = NetworkInstanceId.Invalid;
            }
            else if (debug && HasControl && !successful)
            {
                Debug.LogFormat(gameObject, "XHumiliate::AbilityStopped - {0} did not reach end of humiliation!", name);
            }

            var envEvGen = Utility.GetComponentForType<EnvironmentEventGenerator>(gameObject);
            if (envEvGen != null){
                envEvGen.StopGeneratingEvent(EnvironmentEventType.Humiliating);
            }

            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HumiliationStopped), Player.PlayerID);

            // Cleared so that the next start must pick or receive a target again.
            usedRagdoll = null;
        }

        void OnFlashVictimAbilityStarted()
        {
            // Marks the ability as interrupted when a flash-victim ability starts on this object.
            abilityInterrupted = true;
        }

        void OnInteractableAreaEnter(XInteractable interactable)
        {
            RagdollInteractable asRag = interactable as RagdollInteractable;
            // Other interactables are ignored, and the Contains check keeps each ragdoll in the
            // list at most once even if enter fires repeatedly.
            if(asRag != null && !nearbyRagdolls.Contains(asRag)){
                if(debug){
                    Debug.LogFormat(gameObject, "XHumiliate::OnInteractableAreaEnter - {0} entered area of {1} (killer = {2}, canHumiliate = {3}).", name, 
                    interactable.name, asRag.killerID, asRag.canHumiliate);
                }
                nearbyRagdolls.Add(asRag);
            }
        }

        void OnInteractableAreaExit(XInteractable interactable){
            RagdollInteractable asRag = interactable as RagdollInteractable;
            if(asRag != null){
                // Remove returns false when the ragdoll was never recorded, and that case is only
                // logged, as a warning in debug.
                if(nearbyRagdolls.Remove(asRag)){
                    if(debug){
                        Debug.LogFormat(gameObject, "XHumiliate::OnInteractableAreaExit - {0} exited area of {1} (killer = {2}, canHumiliate = {3}).", name, 
                        interactable.name, asRag.killerID, asRag.canHumiliate);
                    }
                }
                else if (debug)
                {
                    Debug.LogWarningFormat(gameObject, "XHumiliate::OnInteractableAreaExit - {0} exited area of {1} but was not nearby?!?! (killer = {2}, canHumiliate = {3}).", name,
                        interactable.name, asRag.killerID, asRag.canHumiliate);
                }
            }
        }

        /// <summary>
        /// The removed ragdoll may never have been near this character; in that case Remove returns
        /// false and the list is unchanged.
        /// </summary>
        void OnRagdollRemoved(XClientRagdoll ragdoll){
            RagdollInteractable ragInteract = ragdoll.ClientRagdollInteractable;
            bool removed = nearbyRagdolls.Remove(ragInteract);
            if(debug)
            {
                if (removed)
                {
                    Debug.LogFormat(gameObject, "XHumiliate::OnRagdollRemoved - {0} exited area of {1} (killer = {2}, canHumiliate = {3}) due to removal.", name,
                                     ragInteract.name, ragInteract.killerID, ragInteract.canHumiliate);
                }
                else
                {
                    Debug.LogFormat(gameObject, "XHumiliate::OnRagdollRemoved - {0} was not near to removed ragdoll {1} (killer = {2}, canHumiliate = {3}).", name,
                                    ragInteract.name, ragInteract.killerID, ragInteract.canHumiliate);
                }
            }
        }

        /// <summary>
        /// After death the list and the target are both empty, so ragdolls must be entered again
        /// through area events before another start can find one.
        /// </summary>
        void OnDeath(KillData killData)
        {
            if (debug)
            {
                Debug.LogFormat(gameObject, "Xhumiliate::OnDeath - {0} has died, clearing all nearby ragdolls.", name);
            }
            nearbyRagdolls.Clear();
            usedRagdoll = null;
        }

        /// <summary>
        /// Faces the target's offset point and then zeroes the pitch so the character turns only
        /// around the vertical axis. Without an OffsetPosition no turn happens, whereas
        /// InternalCanStart falls back to the transform position.
        /// </summary>
        void TurnToFaceRagdoll()
        {
            if(usedRagdoll != null)
            {
                var op = Utility.GetComponentForType<OffsetPosition>(usedRagdoll.gameObject);
                if (op != null)
                {
                    transform.LookAt(op.GetOffsetPosition(), Vector3.up);
                    var euler = transform.rotation.eulerAngles;
                    euler.x = 0f;
                    transform.rotation = Quaternion.Euler(euler);
                }
            }
        }

        /// <summary>
        /// Returns true only when the ragdoll is non-null, allows humiliation and records this
        /// player's id as its killer.
        /// </summary>
        bool CanUseHumiliateOn(RagdollInteractable ragdoll)
        {
            if (ragdoll != null && ragdoll.canHumiliate && ragdoll.killerID == Player.PlayerID)
            {
                return true;
            }

            return false;
        }

        internal override GameStatsManager.RecordedGameActionTypes RecordedGameActionType
        {
            get
            {
                return GameStatsManager.RecordedGameActionTypes.humiliate;
            }
        }
    }
}

/*
 * Keeps a bot's behavior tree informed about the game by mirroring game state into the tree's
 * shared variables. GetSharedVariableRefs looks up each variable by name in botUtilityTree. The
 * properties then read and write the Value of those shared objects, so the tree sees every change
 * directly. Event handlers registered in Start filter incoming events by this bot's player ID or
 * by its current quarry's ID, and set flags for quarry exposure, kill results, ragdolls, hunters
 * and loadout abilities. Update polls the bot's own components each frame, drops a suspected
 * hunter that has left range, and counts down the timers that clear remembered quarry actions;
 * ResetBot puts every mirrored value back to its default.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using System.Collections.Generic;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.Player;
using UnityEngine;
using ProjectX.Interactions;

namespace ProjectX.AI.UtilitySync
{
    /// <summary>
    /// Player bot implementation of the UtilitySync.
    /// </summary>
    public class PlayerBotUtilitySync : SELDELOR.AI.UtilitySync.BotUtilitySync
    {
        /// <summary>
        /// Net ID of the quarry last reported for this bot through OnQuarryChanged; 0 means the bot
        /// has no quarry.
        /// </summary>
        private uint quarryID;

        /// <summary>
        /// Each shared field below is a reference to a behavior tree variable, filled by
        /// GetSharedVariableRefs. Until then it is null, and any property that reads or writes it
        /// fails, except the null-guarded private setters.
        /// </summary>
        private BehaviorDesigner.Runtime.SharedBool canMove;
        private BehaviorDesigner.Runtime.SharedInt illegalHullabalooCount;
        private BehaviorDesigner.Runtime.SharedBool isArrested;
        private BehaviorDesigner.Runtime.SharedBool isCautioned;
        private BehaviorDesigner.Runtime.SharedBool quarryValid;
        private BehaviorDesigner.Runtime.SharedGameObject playerBotGO;
        private BehaviorDesigner.Runtime.SharedGameObject quarryPlayerGO;
        private BehaviorDesigner.Runtime.SharedBool suspectedHunterValid;
        private BehaviorDesigner.Runtime.SharedGameObject suspectedHunterGO;
        private BehaviorDesigner.Runtime.SharedGameObject exposedHunterGO;
        private BehaviorDesigner.Runtime.SharedBool isQuarryAttacking;
        private BehaviorDesigner.Runtime.SharedBool isQuarryHumiliating;
        private BehaviorDesigner.Runtime.SharedBool isKillResolved;
        private BehaviorDesigner.Runtime.SharedBool isQuarryKilled;
        private BehaviorDesigner.Runtime.SharedBool isQuarryRagdolled;
        private BehaviorDesigner.Runtime.SharedGameObject quarryRagdollGO;
        private BehaviorDesigner.Runtime.SharedBool isQuarryRunning = false;
        private BehaviorDesigner.Runtime.SharedFloat currentExposureValue;
        private BehaviorDesigner.Runtime.SharedBool isQuarryExposed;
        private BehaviorDesigner.Runtime.SharedBool isHunterExposed;
        private BehaviorDesigner.Runtime.SharedBool isShieldAbilityAssigned;
        private BehaviorDesigner.Runtime.SharedBool isShieldAbilityAvailable;
        private BehaviorDesigner.Runtime.SharedBool isHumiliateAbilityAssigned;
        private BehaviorDesigner.Runtime.SharedBool isHumiliateAbilityAvailable;
        private BehaviorDesigner.Runtime.SharedBool isDisguiseAbilityAssigned;
        private BehaviorDesigner.Runtime.SharedBool isDisguiseAbilityAvailable;
        private BehaviorDesigner.Runtime.SharedBool isDisguiseAbilityActivated;
        private BehaviorDesigner.Runtime.SharedBool isFlashAbilityAssigned;
        private BehaviorDesigner.Runtime.SharedBool isFlashAbilityAvailable;
        private BehaviorDesigner.Runtime.SharedBool isFlashAbilityActivated;
        private BehaviorDesigner.Runtime.SharedBool isFlashAttackActivated;
        private BehaviorDesigner.Runtime.SharedBool isTeleportAbilityAssigned;
        private BehaviorDesigner.Runtime.SharedBool isTeleportAbilityAvailable;
        private BehaviorDesigner.Runtime.SharedBool isRevealAbilityAssigned;
        private BehaviorDesigner.Runtime.SharedBool isRevealAbilityAvailable;
        private BehaviorDesigner.Runtime.SharedFloat flashAttackRange;
        private BehaviorDesigner.Runtime.SharedBool isTargetDisguiseActivated;
        /// <summary>
        /// These public properties pass straight through to the shared variables' Value, so setting
        /// one changes what the tree reads on its next evaluation.
        /// </summary>
        public bool QuarryValid { get => quarryValid.Value; set => quarryValid.Value = value; }
        public GameObject PlayerBotGO { get => playerBotGO.Value; private set => playerBotGO.Value = value; }
        public GameObject QuarryPlayerGO { get => quarryPlayerGO.Value; set => quarryPlayerGO.Value = value; }
        public bool SuspectedHunterValid { get => suspectedHunterValid.Value; set => suspectedHunterValid.Value = value; }
        public GameObject SuspectedHunterGO { get => suspectedHunterGO.Value; set => suspectedHunterGO.Value = value; }

        /// <summary>
        /// OnExposureValueChanged and OnHunterChanged write exposedHunterGO.Value directly instead
        /// of going through this property; both routes change the same shared variable.
        /// </summary>
        public GameObject ExposedHunterGO { get => exposedHunterGO.Value; set => exposedHunterGO.Value = value; }

        /// <summary>
        /// The private setters skip the write when the shared reference is null, so Awake and
        /// ResetBot still run if the tree lacks that variable; the getters have no such guard.
        /// </summary>
        private bool CanMove { get => canMove.Value; set { if (canMove != null) { canMove.Value = value; } } }

        private int IllegalHullabalooCount { get => illegalHullabalooCount.Value; set { if (illegalHullabalooCount != null) { illegalHullabalooCount.Value = value; } } }

        private bool IsArrested { get => isArrested.Value; set { if (isArrested != null) { isArrested.Value = value; } } }

        private bool IsCautioned { get => isCautioned.Value; set { if (isCautioned != null) { isCautioned.Value = value; } } }

        public bool IsQuarryRunning { get => isQuarryRunning.Value; set => isQuarryRunning.Value = value; }
        public bool IsQuarryAttacking { get => isQuarryAttacking.Value; set => isQuarryAttacking.Value = value; }
        public bool IsQuarryHumiliating { get => isQuarryHumiliating.Value; set => isQuarryHumiliating.Value = value; }
        public bool IsKillResolved { get => isKillResolved.Value; set => isKillResolved.Value = value; }
        public bool IsQuarryKilled { get => isQuarryKilled.Value; set => isQuarryKilled.Value = value; }
        public bool IsQuarryRagdolled { get => isQuarryRagdolled.Value; set => isQuarryRagdolled.Value = value; }
        public GameObject QuarryRagdollGO { get => quarryRagdollGO.Value; set => quarryRagdollGO.Value = value; }

        public float CurrentExposureValue { get => currentExposureValue.Value; set => currentExposureValue.Value = value; }
        public bool IsQuarryExposed { get => isQuarryExposed.Value; set => isQuarryExposed.Value = value; }
        public bool IsHunterExposed { get => isHunterExposed.Value; set => isHunterExposed.Value = value; }
        public bool IsShieldAbilityAssigned { get => isShieldAbilityAssigned.Value; set => isShieldAbilityAssigned.Value = value; }
        public bool IsShieldAbilityAvailable { get => isShieldAbilityAvailable.Value; set => isShieldAbilityAvailable.Value = value; }
        public bool IsHumiliateAbilityAssigned { get => isHumiliateAbilityAssigned.Value; set => isHumiliateAbilityAssigned.Value = value; }
        public bool IsHumiliateAbilityAvailable { get => isHumiliateAbilityAvailable.Value; set => isHumiliateAbilityAvailable.Value = value; }
        public bool IsDisguiseAbilityAssigned { get => isDisguiseAbilityAssigned.Value; set => isDisguiseAbilityAssigned.Value = value; }
        public bool IsDisguiseAbilityAvailable { get => isDisguiseAbilityAvailable.Value; set => isDisguiseAbilityAvailable.Value = value; }
        public bool IsDisguiseAbilityActivated { get => isDisguiseAbilityActivated.Value; set => isDisguiseAbilityActivated.Value = value; }
        public bool IsFlashAbilityAssigned { get => isFlashAbilityAssigned.Value; set => isFlashAbilityAssigned.Value = value; }
        public bool IsFlashAbilityAvailable { get => isFlashAbilityAvailable.Value; set => isFlashAbilityAvailable.Value = value; }
        public bool IsFlashAbilityActivated { get => isFlashAbilityActivated.Value; set => isFlashAbilityActivated.Value = value; }
        public bool IsFlashAttackActivated { get => isFlashAttackActivated.Value; set => isFlashAttackActivated.Value = value; }
        public bool IsTeleportAbilityAssigned { get => isTeleportAbilityAssigned.Value; set => isTeleportAbilityAssigned.Value = value; }
        public bool IsTeleportAbilityAvailable { get => isTeleportAbilityAvailable.Value; set => isTeleportAbilityAvailable.Value = value; }
        public bool IsRevealAbilityAssigned { get => isRevealAbilityAssigned.Value; set => isRevealAbilityAssigned.Value = value; }
        public bool IsRevealAbilityAvailable { get => isRevealAbilityAvailable.Value; set => isRevealAbilityAvailable.Value = value; }
        /// <summary>
        /// FlashAttackRange and IsTargetDisguiseActivated can only be set inside this class: the
        /// first once in Start, the second by the Disguise handler and by ResetBot.
        /// </summary>
        public float FlashAttackRange { get => flashAttackRange.Value; private set => flashAttackRange.Value = value; }
        public bool IsTargetDisguiseActivated { get => isTargetDisguiseActivated.Value; private set => isTargetDisguiseActivated.Value = value; }

        /// <summary>
        /// Components looked up once in Awake and polled in Update. Update reads playerLocalData,
        /// hullabaloo and arrestedAbility directly, so the bot's object is expected to carry them;
        /// characterAbilities is checked for null first.
        /// </summary>
        private PlayerLocalData playerLocalData;
        private CharacterAbilities characterAbilities;
        private Arrested arrestedAbility;
        private Hullabaloo hullabaloo;

        /// <summary>
        /// Seconds a remembered quarry action stays flagged. OnEventRemembered loads this into a
        /// timer and Update subtracts Time.deltaTime from it, so the default 20 keeps a flag up
        /// about 20 seconds after the last matching memory.
        /// </summary>
        [SerializeField]
        [Space(10)]
        private int memoryCooldownLength = 20;

        // Check the run arc around this bot
        [SerializeField]
        private float suspectedHunterDistance = 15f;

        /// <summary>
        /// Remaining seconds for each remembered quarry action. A value above zero means the
        /// matching IsQuarry flag is being held, and Update clears that flag when its timer reaches
        /// zero.
        /// </summary>
        private float quarryRunningCooldown;
        private float quarryAttackingCooldown;
        private float quarryHumiliatingCooldown;

        /// <summary>
        /// Resolved XPlayer objects of the players currently hunting this bot. OnHunterChanged
        /// rebuilds the list and OnExposureValueChanged searches it; Start creates it with room for
        /// four.
        /// </summary>
        private List<XPlayer> hunters;

        /// <summary>
        /// Initializes the gameobject variables.
        /// </summary>
        protected override void Awake()
        {
            // base.Awake runs first. PlayerBotGO's setter writes through playerBotGO with no null
            // guard, so that shared reference must already be filled when the next line runs.
            base.Awake();

            PlayerBotGO = gameObject;
            playerLocalData = gameObject.GetComponentForType<PlayerLocalData>();
            characterAbilities = gameObject.GetComponentForType<CharacterAbilities>();
            arrestedAbility = gameObject.GetComponentForType<Arrested>();
            hullabaloo = gameObject.GetComponentForType<Hullabaloo>();

            // Goes through the guarded private setter, so a tree without an IllegalHullabalooCount
            // variable turns this into a no-op.
            IllegalHullabalooCount = 0;
        }

        /// <summary>
        /// Register for various events.
        /// </summary>
        private void Start()
        {
            // Every registration here has a matching unregistration in OnDestroy with the same
            // event and handler. A handler added to one list must be added to the other so it is
            // removed when the bot is destroyed.
            EventHandler.RegisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), OnQuarryChanged);
            // The four movement events share one handler, which acts only when the event's type is
            // PlayerRunning.
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Idle), HandleQuarryEvents);
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), HandleQuarryEvents);
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), HandleQuarryEvents);
            EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), HandleQuarryEvents);
            EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), HandleKillEvent);
            EventHandler.RegisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollAvailable), HandleRagdollOnEvent);
            EventHandler.RegisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), HandleRagdollOffEvent);
            // This registration is bound to this gameObject, so only memories raised for this bot
            // reach OnEventRemembered. The other registrations receive global events, and their
            // handlers filter by player ID themselves.
            EventHandler.RegisterEvent<EventMemory>(gameObject, Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
            EventHandler.RegisterEvent<uint, float>(Events.GetEventIDString(EventID.BotExposureValueChanged), OnBotExposureValueChanged);
            EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.ExposureStatusChange), OnExposureValueChanged);
            EventHandler.RegisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), OnHunterChanged);
            EventHandler.RegisterEvent<uint, LoadoutAbilityType[]>(Events.GetEventIDString(EventID.SetBotLoadoutAbility), OnSetBotLoadoutAbilities);
            EventHandler.RegisterEvent<uint, LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.BotAbilityCanUseChanged), OnBotAbilityCanUseChanged);
            EventHandler.RegisterEvent<uint, LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.BotAbilityActivatedChanged), OnBotAbilityActivatedChanged);
            EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.BotFlashAttackActivated), OnBotFlashAttackActivated);
            EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.Disguise), OnTargetDisguiseActivated);

            // hunters is created after the registrations above. OnExposureValueChanged and
            // OnHunterChanged use it without a null check, so they rely on Start having run.
            hunters = new List<XPlayer>(4);

            XFlashVictim flashVictim = gameObject.GetComponentForType<XFlashVictim>();
            // Falls back to a range of 6 when the bot has no XFlashVictim component. Otherwise the
            // tree's FlashAttackRange copies that component's ReactionDistance, once, at Start.
            FlashAttackRange = flashVictim != null ? flashVictim.ReactionDistance : 6F;
        }

        /// <summary>
        /// Unregister for events.
        /// </summary>
        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<uint, uint>(Events.GetEventIDString(EventID.QuarryChanged), OnQuarryChanged);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Idle), HandleQuarryEvents);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), HandleQuarryEvents);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), HandleQuarryEvents);
            EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), HandleQuarryEvents);
            EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), HandleKillEvent);
            EventHandler.UnregisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollAvailable), HandleRagdollOnEvent);
            EventHandler.UnregisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), HandleRagdollOffEvent);
            EventHandler.UnregisterEvent<EventMemory>(gameObject, Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
            EventHandler.UnregisterEvent<uint, float>(Events.GetEventIDString(EventID.BotExposureValueChanged), OnBotExposureValueChanged);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.ExposureStatusChange), OnExposureValueChanged);
            EventHandler.UnregisterEvent<uint, List<uint>>(Events.GetEventIDString(EventID.HuntersChanged), OnHunterChanged);
            EventHandler.UnregisterEvent<uint, LoadoutAbilityType[]>(Events.GetEventIDString(EventID.SetBotLoadoutAbility), OnSetBotLoadoutAbilities);
            EventHandler.UnregisterEvent<uint, LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.BotAbilityCanUseChanged), OnBotAbilityCanUseChanged);
            EventHandler.UnregisterEvent<uint, LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.BotAbilityActivatedChanged), OnBotAbilityActivatedChanged);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.BotFlashAttackActivated), OnBotFlashAttackActivated);
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.Disguise), OnTargetDisguiseActivated);
        }

        /// <summary>
        /// Handle QUARRY events
        /// </summary>
        /// <param name="player"></param>
        /// <param name="envEvent"></param>
        private void HandleQuarryEvents(XPlayer player, EnvironmentEvent envEvent)
        {
            // Only the PlayerRunning event type does anything. Idle, Walking and FastWalking
            // events arrive here too but fall through the switch.
            switch (envEvent.EventType)
            {
                case EnvironmentEventType.PlayerRunning:
                    {
                        // The bot's own running is ignored so it never marks itself as a suspected
                        // hunter.
                        if (player.gameObject != this.gameObject)
                        {
                            //check if suspected hunter first
                            float distanceSQR = Vector3.SqrMagnitude(transform.position - player.transform.position);
                            // Distances are compared squared to avoid a square root. With the
                            // default range 15 the limit is 225, so a player running 12 units away
                            // (144) becomes the suspected hunter and one 16 units away (256) does
                            // not. A later runner inside range replaces an earlier one.
                            if (distanceSQR < (suspectedHunterDistance * suspectedHunterDistance))
                            {
                                SuspectedHunterGO = player.gameObject;
                                SuspectedHunterValid = true;
                            }
                        }
                    }
                    break;
            }
        }

        private void HandleKillEvent(KillData killData)
        {
            // IsKillResolved is raised for every resolved kill, of any type and by any killer.
            // IsQuarryKilled is first cleared, then set only for a KILL_QUARRY whose killer is
            // this bot.
            IsKillResolved = true;
            IsQuarryKilled = false;

            if (killData.killType != KillType.KILL_QUARRY) { return; }

            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();
            // The killer is compared by player ID, so a bot without an XPlayer component never
            // counts a kill as its own.
            if (localPlayer == null) { return; }

            if (localPlayer.PlayerID == killData.killerID)
            {
                IsQuarryKilled = true;
            }
        }

        private void HandleRagdollOnEvent(GameObject ragdoll)
        {
            if (ragdoll == null) { return; }

            XPlayer localplayer = gameObject.GetComponentForType<XPlayer>();
            RagdollInteractable ragdollInteractable = ragdoll.GetComponent<RagdollInteractable>();

            if (localplayer == null || ragdollInteractable == null) { return; }

            // A ragdoll counts as the bot's dead quarry only when its RagdollInteractable names
            // this bot's player as killer. Ragdolls without that component, or from other killers,
            // are ignored.
            if (localplayer.PlayerID == ragdollInteractable.killerID)
            {
                IsQuarryRagdolled = true;
                QuarryRagdollGO = ragdoll;
            }
        }

        private void HandleRagdollOffEvent(GameObject ragdoll)
        {
            if (ragdoll == null) { return; }

            XPlayer localplayer = gameObject.GetComponentForType<XPlayer>();
            RagdollInteractable ragdollInteractable = ragdoll.GetComponent<RagdollInteractable>();

            if (localplayer == null || ragdollInteractable == null) { return; }

            // Clears the ragdoll flags only when the removed ragdoll belongs to this bot's kill,
            // so another player's ragdoll disappearing leaves the bot's own state alone.
            if (localplayer.PlayerID == ragdollInteractable.killerID)
            {
                IsQuarryRagdolled = false;
                QuarryRagdollGO = null;
            }
        }

        /// <summary>
        /// Check to see if bot is in a fighting state(as quarry)  currently.
        /// </summary>
        private void OnQuarryAttackStarted()
        {
            isQuarryAttacking = true;
        }

        /// <summary>
        /// Check to see if quarry is done attacking.
        /// </summary>
        private void OnQuarryAttackFinished()
        {
            isQuarryAttacking = false; ;
        }

        /// <summary>
        /// Remember to remember things and use variables/bools accordingly.
        /// </summary>
        /// <param name="memory"></param>
        private void OnEventRemembered(EventMemory memory)
        {
            // Each case follows the same path. The source must be on layer 13, the bot must have a
            // quarry, and the source's XPlayer must be the quarry's XPlayer; then the matching
            // flag is raised and its timer restarted at memoryCooldownLength. Repeated memories
            // keep restarting the timer, so a flag drops only after that many seconds without a
            // new one. Other event types are ignored.
            switch (memory.environmentEvent.EventType)
            {
                case EnvironmentEventType.PlayerRunning:
                    {
                        if (memory.sourceObject.layer == 13)
                        {
                            if (QuarryPlayerGO != null)
                            {
                                XPlayer player = memory.sourceObject.GetComponentForType<XPlayer>();
                                if (QuarryPlayerGO.GetComponent<XPlayer>() == player)
                                {
                                    IsQuarryRunning = true;
                                    // Loading the timer is what later clears the flag: Update
                                    // counts it down and sets IsQuarryRunning back to false at
                                    // zero.
                                    quarryRunningCooldown = memoryCooldownLength;
                                }
                            }
                        }
                    }
                    break;

                case EnvironmentEventType.Attacking:
                    {
                        if (memory.sourceObject.layer == 13)
                        {
                            if (QuarryPlayerGO != null)
                            {
                                XPlayer player = memory.sourceObject.GetComponentForType<XPlayer>();
                                if (QuarryPlayerGO.GetComponent<XPlayer>() == player)
                                {
                                    IsQuarryAttacking = true;
                                    quarryAttackingCooldown = memoryCooldownLength;
                                }
                            }
                        }
                    }
                    break;

                case EnvironmentEventType.Humiliating:
                    {
                        if (memory.sourceObject.layer == 13)
                        {
                            if (QuarryPlayerGO != null)
                            {
                                XPlayer player = memory.sourceObject.GetComponentForType<XPlayer>();
                                if (QuarryPlayerGO.GetComponent<XPlayer>() == player)
                                {
                                    IsQuarryHumiliating = true;
                                    quarryHumiliatingCooldown = memoryCooldownLength;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        private void OnExposureValueChanged(uint playerID, bool isExposed)
        {
            bool debug = false;

            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            // Exposure changes about the bot itself are dropped. The rest are checked against the
            // quarry first, then against the hunters list.
            if (localPlayer.PlayerID == playerID)
            {
                return;
            }

            if (QuarryPlayerGO != null)
            {
                XPlayer quarryPlayer = QuarryPlayerGO.GetComponentForType<XPlayer>();

                // When the changed player is the quarry, IsQuarryExposed takes the new value and
                // the method returns, so this call never handles the quarry as a hunter.
                if (quarryPlayer != null && quarryPlayer.PlayerID == playerID)
                {
                    IsQuarryExposed = isExposed;
                    if (debug)
                        Debug.LogFormat("{0} Exposed at {1}", transform.name, Time.time);
                    return;
                }
            }

            // With an empty hunters list, a change for anyone other than the quarry has no effect.
            if (hunters.Count > 0)
            {
                XPlayer currentHunter = null;

                //Update the exposedHunter
                for (int i = 0; i < hunters.Count; i++)
                {
                    if (hunters[i] == null)
                    { continue; }

                    if (hunters[i].PlayerID == playerID)
                    {
                        currentHunter = hunters[i];
                        break;
                    }
                }

                // Only players found in hunters get past this check; an ID not in the list leaves
                // the exposed hunter slot untouched.
                if (currentHunter != null)
                {
                    //Check first if we have an exposedHunter already
                    if (exposedHunterGO != null && exposedHunterGO.Value != null)
                    {
                        //Check to see if the hunter being updated is the exposedHunter currently being tracked
                        if (exposedHunterGO.Value == currentHunter.gameObject)
                        {
                            //If so, check for exposed bool
                            if (isExposed)
                            {
                                IsHunterExposed = true;
                            }
                            //If not exposed, reset information
                            else
                            {
                                // Emptying the slot here does not search for another exposed
                                // hunter. The slot stays empty until a later event reports an
                                // exposed hunter.
                                exposedHunterGO.Value = null;
                                IsHunterExposed = false;
                            }
                        }
                        else
                        {
                            // Neither hunter matches the tracked one, so the nearer of the two
                            // becomes the exposed hunter, compared by squared distance. For
                            // example, a tracked hunter 8 units away gives 64 and an updated
                            // hunter 5 units away gives 25, so the updated hunter takes over. Only
                            // an exposed hunter can take over.
                            float exposedHunterDistance = Vector3.SqrMagnitude(exposedHunterGO.Value.transform.position - this.transform.position);
                            float currentHunterDistance = Vector3.SqrMagnitude(currentHunter.transform.position - this.transform.position);
                            if (isExposed && currentHunterDistance < exposedHunterDistance)
                            {
                                exposedHunterGO.Value = currentHunter.gameObject;
                                IsHunterExposed = true;
                            }
                        }
                    }
                    else //exposedHunter is null, assign it
                    {
                        // With no tracked hunter, the first exposed hunter reported fills the slot
                        // regardless of distance; unexposed reports leave it empty.
                        if (isExposed)
                        {
                            exposedHunterGO.Value = currentHunter.gameObject;
                            IsHunterExposed = true;
                        }
                    }
                }
            }
        }

        private void OnBotExposureValueChanged(uint playerID, float newExposureValue)
        {
            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            // Only the bot's own exposure value is mirrored. Values for other players are dropped,
            // and a bot without an XPlayer ignores them all.
            if (localPlayer != null && localPlayer.PlayerID == playerID)
            {
                CurrentExposureValue = newExposureValue;
            }
        }

        private void OnHunterChanged(uint playerID, List<uint> hunterList)
        {
            bool debug = false;

            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            //Hunter, not local player. Let it go, erturn
            if (localPlayer == null || localPlayer.PlayerID != playerID)
            {
                return;
            }

            //No hunters, reset everything, return
            if (hunterList.Count == 0)
            {
                // An empty list also drops the tracked exposed hunter, since it can no longer be
                // one of this bot's hunters.
                hunters.Clear();
                exposedHunterGO.Value = null;
                IsHunterExposed  = false;
                return;
            }

            //Hunters exist, need to populate
            hunters.Clear();

            // Rebuilding from scratch means a hunter dropped from the incoming list disappears
            // here too.
            for (int i = 0; i < hunterList.Count; i++)
            {
                uint hunterID = hunterList[i];

                //The hunter list may hold 0's, so ignore those and anything that doesn't have
                //a valid XPlayer.
                if (hunterID > 0)
                {
                    // IDs the PlayerManager cannot resolve are skipped, so hunters may hold fewer
                    // entries than hunterList. For example, a list of 0, 7 and 9 where 9 is
                    // unknown yields one hunter.
                    XPlayer hunter = PlayerManager.Instance.GetPlayerByNetId(hunterID);
                    if (hunter != null)
                    {
                        hunters.Add(hunter);
                    }
                }
            }

            //Determine the Exposed value for the hunters
            //If exposed hunter doesn't exist yet, just early out here
            if (exposedHunterGO == null || exposedHunterGO.Value == null)
            {
                // IsHunterExposed is forced false here, so the flag never stays true while the
                // slot is empty.
                IsHunterExposed = false;
                return;
            }

            //Go through the hunters, check to see if it matches the exposedHunter
            bool isFoundExposedHunter = false;
            for (int i = 0; i < hunters.Count; i++)
            {
                //If we find the exposedHunter in the list of hunters, determine if they are still exposed
                if (exposedHunterGO.Value == hunters[i].gameObject)
                {
                    isFoundExposedHunter = true;

                    XPlayer eh = exposedHunterGO.Value.GetComponentForType<XPlayer>();
                    if (debug)
                        Debug.LogFormat("{0}: {1}", eh.PlayerID, ExposureManager.Instance.GetExposure(eh.PlayerID));
                    // The exposed state is read back from ExposureManager rather than kept from
                    // earlier events. A value of 100 or more counts as exposed, so 100 sets the
                    // flag and 99.9 clears it; the hunter stays in the slot either way.
                    if (ExposureManager.Instance.GetExposure(eh.PlayerID) >= 100F)
                        IsHunterExposed = true;
                    else
                        IsHunterExposed = false;

                    break;
                }
            }

            //If we couldn't find the exposedHunter in the list, reset the exposedHunter values
            if (!isFoundExposedHunter)
            {
                exposedHunterGO.Value = null;
                IsHunterExposed = false;
            }
        }

        private void OnSetBotLoadoutAbilities(uint playerID, LoadoutAbilityType[] abilities)
        {
            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            if (localPlayer == null || localPlayer.PlayerID != playerID)
            { return; }

            // A null array is logged as an error and leaves the current flags untouched. An empty
            // array reaches SetBotLoadoutAbilities and clears every flag.
            if (abilities == null)
            {
                Debug.LogErrorFormat(gameObject, "Bot loadout abilities not set.");
                return;
            }

            SetBotLoadoutAbilities(abilities);
        }

        private void SetBotLoadoutAbilities(LoadoutAbilityType[] abilities)
        {
            // Clearing first makes the new loadout replace the previous one instead of adding to
            // it. It also drops every Available and Activated flag, which stay false until later
            // ability events report them again. An ability listed twice just sets its flag twice,
            // and types outside the switch are ignored.
            ResetLoadoutAbilityFlags();

            if (abilities == null)
            { return; }

            for (int i = 0; i < abilities.Length; i++)
            {
                switch (abilities[i])
                {
                    case LoadoutAbilityType.Shield:
                        IsShieldAbilityAssigned = true;
                        break;

                    case LoadoutAbilityType.Humiliate:
                        IsHumiliateAbilityAssigned = true;
                        break;

                    case LoadoutAbilityType.Disguise:
                        IsDisguiseAbilityAssigned = true;
                        break;

                    case LoadoutAbilityType.Flash:
                        IsFlashAbilityAssigned = true;
                        break;

                    case LoadoutAbilityType.Teleport:
                        IsTeleportAbilityAssigned = true;
                        break;

                    case LoadoutAbilityType.Reveal:
                        IsRevealAbilityAssigned = true;
                        break;
                }
            }
        }

        private void OnBotAbilityCanUseChanged(uint playerID, LoadoutAbilityType abilityType, bool canAbilityBeUsed)
        {
            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            if (localPlayer == null || localPlayer.PlayerID != playerID)
            { return; }

            // Availability is tracked apart from assignment, so an event can mark an ability
            // available even when the current loadout did not assign it; types outside the six
            // listed are ignored.
            switch (abilityType)
            {
                case LoadoutAbilityType.Shield:
                    IsShieldAbilityAvailable = canAbilityBeUsed;
                    break;

                case LoadoutAbilityType.Humiliate:
                    IsHumiliateAbilityAvailable = canAbilityBeUsed;
                    break;

                case LoadoutAbilityType.Disguise:
                    IsDisguiseAbilityAvailable = canAbilityBeUsed;
                    break;

                case LoadoutAbilityType.Flash:
                    IsFlashAbilityAvailable = canAbilityBeUsed;
                    break;

                case LoadoutAbilityType.Teleport:
                    IsTeleportAbilityAvailable = canAbilityBeUsed;
                    break;

                case LoadoutAbilityType.Reveal:
                    IsRevealAbilityAvailable = canAbilityBeUsed;
                    break;

                default:
                    break;
            }
        }

        private void OnBotAbilityActivatedChanged(uint playerID, LoadoutAbilityType abilityType, bool isActivated)
        {
            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            if (localPlayer == null || localPlayer.PlayerID != playerID)
            { return; }

            // Only Disguise and Flash have an activated flag; activation changes for any other
            // ability type are ignored.
            switch (abilityType)
            {
                case LoadoutAbilityType.Disguise:
                    IsDisguiseAbilityActivated = isActivated;
                    break;

                case LoadoutAbilityType.Flash:
                    IsFlashAbilityActivated = isActivated;
                    break;

                default:
                    break;
            }
        }

        private void OnBotFlashAttackActivated(uint playerID, bool isActivated)
        {
            XPlayer localPlayer = gameObject.GetComponentForType<XPlayer>();

            if (localPlayer == null || localPlayer.PlayerID != playerID)
            { return; }

            // The flash attack is tracked apart from the Flash ability's activated flag.
            // ResetLoadoutAbilityFlags clears it along with the loadout flags.
            IsFlashAttackActivated = isActivated;
        }

        private void OnTargetDisguiseActivated(uint playerID, bool isActivated)
        {
            // The Disguise event is global. With no quarry, the flag is cleared whatever player
            // the event names; with a quarry, only the quarry's own disguise changes it, and
            // events for other players leave it as it was.
            if (QuarryPlayerGO == null)
            {
                IsTargetDisguiseActivated = false;
                return;
            }

            XPlayer quarryPlayer = QuarryPlayerGO.GetComponentForType<XPlayer>();
            if (quarryPlayer == null || quarryPlayer.PlayerID != playerID)
            { return; }

            IsTargetDisguiseActivated = isActivated;
        }

        /// <summary>
        /// Update the shared variables for bot bevaviour.
        /// </summary>
        protected override void GetSharedVariableRefs()
        {
            // Each lookup uses the variable's name in the tree, and a few names differ from their
            // properties. IsKillResolved reads "KillResolved", IsQuarryKilled reads
            // "QuarryKilled", IsQuarryRagdolled reads "QuarryRagdolled" and CurrentExposureValue
            // reads "ExposureValue". Renaming a tree variable means changing its string here. The
            // explicit casts also require each variable to have the matching shared type, or the
            // cast throws.
            playerBotGO = (BehaviorDesigner.Runtime.SharedGameObject)botUtilityTree.GetVariable("PlayerBotGO");
            illegalHullabalooCount = (BehaviorDesigner.Runtime.SharedInt)botUtilityTree.GetVariable("IllegalHullabalooCount");
            isArrested = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsArrested");
            isCautioned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsCautioned");
            canMove = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("CanMove");
            quarryValid = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("QuarryValid");
            quarryPlayerGO = (BehaviorDesigner.Runtime.SharedGameObject)botUtilityTree.GetVariable("QuarryPlayerGO");
            suspectedHunterValid = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("SuspectedHunterValid");
            suspectedHunterGO = (BehaviorDesigner.Runtime.SharedGameObject)botUtilityTree.GetVariable("SuspectedHunterGO");
            isKillResolved = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("KillResolved");
            isQuarryKilled = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("QuarryKilled");
            isQuarryRagdolled = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("QuarryRagdolled");
            quarryRagdollGO = (BehaviorDesigner.Runtime.SharedGameObject)botUtilityTree.GetVariable("QuarryRagdollGO");
            isQuarryRunning = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsQuarryRunning");
            isQuarryAttacking = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsQuarryAttacking");
            isQuarryHumiliating = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsQuarryHumiliating");
            isQuarryExposed = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsQuarryExposed");
            isHunterExposed = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsHunterExposed");
            exposedHunterGO = (BehaviorDesigner.Runtime.SharedGameObject)botUtilityTree.GetVariable("ExposedHunterGO");
            currentExposureValue = (BehaviorDesigner.Runtime.SharedFloat)botUtilityTree.GetVariable("ExposureValue");
            isShieldAbilityAssigned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsShieldAbilityAssigned");
            isShieldAbilityAvailable = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsShieldAbilityAvailable");
            isHumiliateAbilityAssigned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsHumiliateAbilityAssigned");
            isHumiliateAbilityAvailable = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsHumiliateAbilityAvailable");
            isDisguiseAbilityAssigned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsDisguiseAbilityAssigned");
            isDisguiseAbilityAvailable = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsDisguiseAbilityAvailable");
            isDisguiseAbilityActivated = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsDisguiseAbilityActivated");
            isFlashAbilityAssigned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsFlashAbilityAssigned");
            isFlashAbilityAvailable = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsFlashAbilityAvailable");
            isFlashAbilityActivated = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsFlashAbilityActivated");
            flashAttackRange = (BehaviorDesigner.Runtime.SharedFloat)botUtilityTree.GetVariable("FlashAttackRange");
            isFlashAttackActivated = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsFlashAttackActivated");
            isTeleportAbilityAssigned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsTeleportAbilityAssigned");
            isTeleportAbilityAvailable = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsTeleportAbilityAvailable");
            isRevealAbilityAssigned = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsRevealAbilityAssigned");
            isRevealAbilityAvailable = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsRevealAbilityAvailable");
            isTargetDisguiseActivated = (BehaviorDesigner.Runtime.SharedBool)botUtilityTree.GetVariable("IsTargetDisguiseActivated");
        }

        /// <summary>
        /// Resets the bot back to its default state.
        /// </summary>
        protected override void ResetBot()
        {
            // PlayerBotGO is cleared here, whereas Awake set it to this gameObject. The quarry
            // timers and the hunters list are not touched, so a timer still running will clear its
            // flag again later.
            PlayerBotGO = null;
            IllegalHullabalooCount = 0;
            IsArrested = false;
            IsCautioned = false;
            // CanMove starts true on reset; Update overwrites it every frame when
            // characterAbilities exists.
            CanMove = true;
            QuarryValid = false;
            QuarryPlayerGO = null;
            SuspectedHunterValid = false;
            SuspectedHunterGO = null;
            IsKillResolved = false;
            IsQuarryKilled = false;
            IsQuarryRagdolled = false;
            QuarryRagdollGO = null;
            IsQuarryRunning = false;
            IsQuarryAttacking = false;
            IsQuarryHumiliating = false;
            IsQuarryExposed = false;
            IsHunterExposed = false;
            ExposedHunterGO = null;
            CurrentExposureValue = 0.0F;
            IsTargetDisguiseActivated = false;
            ResetLoadoutAbilityFlags();
        }

        /// <summary>
        /// Resets the loadout abilities assigned to the bot
        /// </summary>
        private void ResetLoadoutAbilityFlags()
        {
            // Every flag starts false, so an ability counts as neither assigned, available nor
            // active until an event sets it.
            IsShieldAbilityAssigned = false;
            IsShieldAbilityAvailable = false;

            IsHumiliateAbilityAssigned = false;
            IsHumiliateAbilityAvailable = false;

            IsDisguiseAbilityAssigned = false;
            IsDisguiseAbilityAvailable = false;
            IsDisguiseAbilityActivated = false;

            IsFlashAbilityAssigned = false;
            IsFlashAbilityAvailable = false;
            IsFlashAbilityActivated = false;

            IsFlashAttackActivated = false;

            IsTeleportAbilityAssigned = false;
            IsTeleportAbilityAvailable = false;

            IsRevealAbilityAssigned = false;
            IsRevealAbilityAvailable = false;
        }

        /// <summary>
        /// Updates the various shared variables.
        /// </summary>
        protected override void Update()
        {
            // base.Update runs before the mirrored values are refreshed below.
            base.Update();

            if (characterAbilities != null)
            {
                // CanMove holds the negation of what characterAbilities.Move() returns; without
                // that component the value keeps whatever it last held.
                CanMove = !characterAbilities.Move();
            }

            if (playerLocalData.LocalPlayerData != null)
            {
                // IsCautioned is true only for the GuardWatching caution status; with no
                // LocalPlayerData it keeps its last value.
                IsCautioned = playerLocalData.LocalPlayerData.CautionStatus == CautionStatus.GuardWatching;
            }

            // These two are copied every frame, so any other write to IllegalHullabalooCount or
            // IsArrested is overwritten on the next Update.
            IllegalHullabalooCount = hullabaloo.CharactersHullabalooingAtUs;
            IsArrested = arrestedAbility.IsActive;

            // A suspected hunter lasts only while in range. Beyond suspectedHunterDistance (a
            // squared distance over 225 with the default 15), both the object and the flag are
            // cleared, while a player exactly at the edge still counts. The flag is otherwise
            // recomputed each frame from whether an object is held.
            if (SuspectedHunterGO != null)
            {
                float distanceSQR = Vector3.SqrMagnitude(transform.position - SuspectedHunterGO.transform.position);
                if (distanceSQR > (suspectedHunterDistance * suspectedHunterDistance))
                {
                    SuspectedHunterValid = false;
                    SuspectedHunterGO = null;
                }
                else
                {
                    SuspectedHunterValid = true;
                }
            }
            else
            {
                SuspectedHunterValid = false;
            }


            // Each timer counts down by frame time and clears its flag once it crosses zero,
            // clamped so it does not stay negative. With 0.01 seconds left and a 0.0167 second
            // frame, the timer would reach -0.0067, is set to 0, and IsQuarryRunning goes false. A
            // timer already at 0 skips the block and leaves its flag as others set it.
            if (quarryRunningCooldown > 0.0F)
            {
                quarryRunningCooldown -= Time.deltaTime;
                if (quarryRunningCooldown <= 0.0F)
                {
                    quarryRunningCooldown = 0.0F;
                    IsQuarryRunning = false;
                }
            }

            if (quarryAttackingCooldown > 0.0F)
            {
                quarryAttackingCooldown -= Time.deltaTime;
                if (quarryAttackingCooldown <= 0.0F)
                {
                    quarryAttackingCooldown = 0.0F;
                    IsQuarryAttacking = false;
                }
            }

            if (quarryHumiliatingCooldown > 0.0F)
            {
                quarryHumiliatingCooldown -= Time.deltaTime;
                if (quarryHumiliatingCooldown <= 0.0F)
                {
                    quarryHumiliatingCooldown = 0.0F;
                    IsQuarryHumiliating = false;
                }
            }
        }

        /// <summary>
        /// Updates the quarry state when a player's quarry changes.
        /// </summary>
        /// <param name="playerID">The id of the player that has the new quarry.</param>
        /// <param name="newQuarryID">The new quarry's id.</param>
        private void OnQuarryChanged(uint playerID, uint newQuarryID)
        {
            XPlayer player = gameObject.GetComponentForType<XPlayer>();
            // Quarry changes for other players are ignored; only this bot's own player ID gets
            // through.
            if (playerID != player.PlayerID) { return; }

            if (debug) { Debug.LogFormat("PlayerBotUtilitySync::OnQuarryChanged Player {0}'s quarry changed to {1}.", playerID, newQuarryID); }

            quarryID = newQuarryID;

            // A quarry ID of 0 means no quarry, so both quarry fields are cleared without asking
            // the PlayerManager.
            if (quarryID == 0)
            {
                QuarryValid = false;
                QuarryPlayerGO = null;
            }
            else
            {
                // An ID the PlayerManager cannot resolve is treated the same as having no quarry.
                XPlayer quarry = PlayerManager.Instance.GetPlayerByNetId(quarryID);
                if (quarry != null)
                {
                    if (debug) { Debug.LogFormat("PlayerBotUtilitySync::OnQuarryChanged QuarryValid"); }

                    QuarryValid = true;
                    QuarryPlayerGO = quarry.gameObject;
                    if (debug) { Debug.LogFormat("{0}: {1}", quarry.PlayerID, ExposureManager.Instance.GetExposure(quarryID)); }

                    // The new quarry's exposure is read once from ExposureManager, with 100 or
                    // more counting as exposed; later changes arrive through
                    // OnExposureValueChanged.
                    if (ExposureManager.Instance.GetExposure(quarryID) >= 100F)
                        IsQuarryExposed = true;
                    else
                        IsQuarryExposed = false;
                }
                else
                {
                    if (debug) { Debug.LogFormat("PlayerBotUtilitySync::OnQuarryChanged Quarry not found!"); }

                    QuarryValid = false;
                    QuarryPlayerGO = null;
                }
            }

            //Reset any related playerBotGO triggers, new quarry 
            IsQuarryRagdolled = false;
            // These flags describe the previous quarry, so they are cleared on every change,
            // including a change to no quarry. IsKillResolved is not cleared here, and any running
            // quarry timer will set its flag false again when it expires.
            IsQuarryKilled = false;
            IsQuarryRunning = false;
            IsQuarryAttacking = false;
            IsQuarryHumiliating = false;
        }
    }
}

using System.Collections;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Abilities
{
    /// <summary>
    /// This class contains all the common functionality of a loadout ability
    /// </summary>
    public abstract class LoadoutAbility : CharacterAbility
    {
        public bool debug = false;

        #region Inspector Variables

        [Tooltip("How long this ability will be on cooldown for after being successfully used.")]
        [SerializeField]
        protected float cooldownDuration = 30f;

        [Tooltip("How long this ability will run for after being activated.")]
        [SerializeField]
        private float activeDuration = 5f;
        public float ActiveDuration { get { return activeDuration; } }

        [Tooltip("The position that the VFX will be placed at under the character's Transform")]
        [SerializeField]
        private Vector3 userVFXLocalPosition = Vector3.zero;

        [Tooltip("If checked the userVFXPrefab will ONLY be instantiated for the player who used the ability. If unchecked it will be instantiated for everyone.")]
        [SerializeField]
        private bool userVFXLocalOnly = true;
        protected bool UserVFXLocalOnly { get { return userVFXLocalOnly; } }

        [Tooltip("Should we play this VFX when the ability activates?")]
        [SerializeField]
        private bool playVFXOnActivate = true;

        [Tooltip("Should we stop this VFX when the ability deactivates?")]
        [SerializeField]
        private bool stopVFXOnDeactivate = true;

        [Tooltip("Highlight colour of character while ability is active. Only used if highlightUser is checked.")]
        [SerializeField]
        private Color highlightCol = new Color(0.16f, 0.69f, 1f);

        #region SFX
        [Header("SFX")]

        [SerializeField]
        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        private uint abilityActivatedSound;

        [SerializeField]
        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        private uint abilityDeactivatedSound;

        #endregion

        #region VFX

        [Tooltip("The VFX that will be instantiated at the user's location.")]
        [Header("VFX")]
        [SerializeField]
        private GameObject userVFXPrefab;

        [Tooltip("Should we play this VFX when the ability deactivates?")]
        [SerializeField]
        private bool playVFXOnDeactivate;
        #endregion

        #region Other

        [Tooltip("Should the user of this ability be highlighted (local player VFX only, no gameplay impact) while it is active?")]
        [SerializeField]
        private bool highlightUser;

        #endregion

        #endregion

        #region private variables

        #region Ability Level
        protected bool abilityInterrupted;

        private float cooldownEndTime = -1;
        private float activeEndTime = -1;

        private bool canBeStarted;
        private bool previousCanBeStarted;

        #endregion

        #region VFX
        protected GameObject userVFXObj;
        #endregion

        private XPlayerInput playerInput;

        private XPlayerAttack attackAbility;

        #endregion

        #region Start Request Variables

        // absolute max amount of time we'll allow to pass without a response to our request to start the ability before we 'self' cancel
        const float START_REQUEST_MAX_TIME = 5f;

        // we need to wait for more time than how long any reasonable client sent requests should take to go through before we send more,
        // to ensure we're never sending redundant requests to the server
        const float MIN_TIME_BETWEEN_STOP_REQUESTS = 1.0f;

        // flag which says the client has requested the ability should start and is awaiting a response from the server
        bool abilityStartRequested;
        float lastStopRequestTime = -1;

        WaitForSeconds startRequestMaxWait;
        Coroutine startRequestBackupCoroutine;

        // we need to account for the fact the server may not yet have the character set as dead, and to make sure we don't flood it with start requests
        public bool AbilityStartRequested { get { return abilityStartRequested; } }

        #endregion

        #region Properties

        public abstract LoadoutAbilityType AbilityType { get; }

        /// <summary>
        /// Has the ability been on cooldown?
        /// </summary>
        protected bool IsCoolingDown { get { return Time.time < cooldownEndTime; } }

        /// <summary>
        /// Has the ability reached it's maximum duration?
        /// </summary>
        protected bool ReachedMaxActiveDuration { get { return Time.time >= activeEndTime; } }

        protected bool CanBeStarted { get { return canBeStarted; } }
        #endregion

        #region Lifetime Event Functions

        /// <summary>
        /// Caches the component references.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            startRequestMaxWait = new WaitForSeconds(START_REQUEST_MAX_TIME);

            playerInput = gameObject.GetComponentForType<XPlayerInput>();
            attackAbility = gameObject.GetComponentForType<XPlayerAttack>();

            // Starting and stopping are driven by this class through server requests, so Opsive's
            // automatic start and stop types would bypass that flow.
            if (StartType != AbilityStartType.Manual)
                Debug.LogErrorFormat("LoadoutAbility {0}'s start type is set to {1} on {2}. This is not supported and may cause the ability to be unusable.", AbilityType.ToString(), StartType.ToString(), name);
            if (StopType != AbilityStopType.Manual)
                Debug.LogErrorFormat("LoadoutAbility {0}'s stop type is set to {1} on {2}. This is not supported and may cause the ability to never end/end abruptly.", AbilityType.ToString(), StopType.ToString(), name);
        }

        /// <summary>
        /// Spawn any VFX the Ability uses and register for needed events.
        /// </summary>
        protected virtual void OnEnable()
        {
            //create the user vfx
            if (userVFXPrefab != null)
            {
                // Created once per enable and kept hidden under the character until ToggleVFX
                // shows it; OnDisable destroys it, so each enable cycle owns exactly one instance.
                userVFXObj = Instantiate(userVFXPrefab);
                userVFXObj.SetActive(false);

                userVFXObj.transform.parent = transform;
                userVFXObj.transform.localPosition = userVFXLocalPosition;
                userVFXObj.transform.localRotation = Quaternion.identity;
            }

            // Registered per game object, so only this character's level start resets its
            // cooldown.
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.PlayerStartLevel), OnPlayerStartLevel);
        }

        /// <summary>
        /// Destroy any VFX and unregister from events.
        /// </summary>
        protected virtual void OnDisable()
        {
            // stop the existing vfx
            if (userVFXObj != null)
            {
                Destroy(userVFXObj);
            }

            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.PlayerStartLevel), OnPlayerStartLevel);
        }

        public override bool ShouldIgnorePriority()
        { return true; }

        public override bool CanBeTimesliced()
        { return false; }

        public override bool CanStartAbility()
        {
            // the client can start wether they have server control or not, because we handle dodgy results later and need to pass server an activate request
            if (CharacterAbilities != null && !CharacterAbilities.isServer && !CharacterAbilities.HasControl())
            {
                return true;
            }

            return canBeStarted;
        }
        #endregion

        #region Public Functions

        public void ResetCooldown()
        {
            // Only fires the UI events when a cooldown was really running, so repeated resets send
            // nothing.
            if (cooldownEndTime > Time.time)
            {
                cooldownEndTime = -1;

                // execute events that handle the end cooldown state on the UI
                // we check whether it's the local player so that we can add a level of security so that ability cooldown changes cannot be fired from bot player
                if (CharacterAbilities != null && CharacterAbilities.isLocalPlayer)
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityCooldownChanged), AbilityType, cooldownEndTime);
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityCanUseChanged), AbilityType, canBeStarted);
                }
            }
        }
        #endregion

        #region Opsive Variable Overrides

        /// <summary>
        /// Reset server and UI states. Spawn user VFX (if user is local player).
        /// </summary>
        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            // Reset start request state
            abilityStartRequested = false;

            if (startRequestBackupCoroutine != null)
            {
                StopCoroutine(startRequestBackupCoroutine);
                startRequestBackupCoroutine = null;
            }

            abilityInterrupted = false;

            cooldownEndTime = -1;
            lastStopRequestTime = -1;

            // For example, started at time 100 with activeDuration 5, ShouldStop becomes true at
            // 105.
            activeEndTime = Time.time + activeDuration;

            // toggle visual effects
            if (playVFXOnActivate)
            {
                if (!userVFXLocalOnly || (CharacterAbilities != null && CharacterAbilities.isLocalPlayer))
                {
                    ToggleVFX(true);
                }
            }

            //execute events
            if (CharacterAbilities != null)
            {
                if (CharacterAbilities.isLocalPlayer)
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityActivatedChanged), AbilityType, true);

                    //play the ability activated sfx
                    if (abilityActivatedSound != 0 && abilityActivatedSound != AK.EVENTS._TEMPLATE)
                    {
                        AkSoundEngine.PostEvent(abilityActivatedSound, gameObject);
                    }

                    // toggle target highlights
                    if (highlightUser)
                    {
                        ToggleUserHighlight(true);
                    }
                }
                else if (CharacterAbilities.HasControl())
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.BotAbilityActivatedChanged), CharacterAbilities.netId.Value, AbilityType, true);
                }
            }
            
        }

        /// <summary>
        /// Starts the cooldown, destroys the VFX (if local player) and performs other teardown.
        /// </summary>
        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            activeEndTime = -1;
            // Cooldown counts from the stop, not the start: stopped at 105 with cooldownDuration
            // 30, it can start again at 135.
            cooldownEndTime = Time.time + cooldownDuration;

            // stop the existing vfx
            if (!userVFXLocalOnly || (CharacterAbilities != null && CharacterAbilities.isLocalPlayer))
            {
                if (stopVFXOnDeactivate)
                {
                    ToggleVFX(false);
                }
                else if (playVFXOnDeactivate)
                {
                    ToggleVFX(true);
                }
            }

            //execute events
            if (CharacterAbilities != null)
            {
                if (CharacterAbilities.isLocalPlayer)
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityActivatedChanged), AbilityType, false);
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityCooldownChanged), AbilityType, cooldownEndTime);

                    //play the ability deactivated sfx
                    if (abilityDeactivatedSound != 0 && abilityDeactivatedSound != AK.EVENTS._TEMPLATE)
                    {
                        AkSoundEngine.PostEvent(abilityDeactivatedSound, gameObject);
                    }

                    // toggle target highlights
                    if (highlightUser)
                    {
                        ToggleUserHighlight(false);
                    }
                }
                else if (CharacterAbilities.HasControl())
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.BotAbilityActivatedChanged), CharacterAbilities.netId.Value, AbilityType, false);
                }
            }
        }

        /// <summary>
        /// Check for activate/stop input if local player.
        /// </summary>
        public override void UpdateAbility()
        {
            base.UpdateAbility();

            UpdateCanBeStarted();

            if (!IsActive)
            {
                CheckForStart();
            }

            CheckForCannotStart();

            // Only the side that controls the character (server for bots, owner for players) asks
            // for the stop, so other clients never send duplicates.
            if (IsActive && CharacterAbilities != null && CharacterAbilities.HasControl())
            {
                if (ShouldStop())
                {
                    // don't request stop again if we just did so (wait a safe amount of time for it to go through)
                    if (Time.time - lastStopRequestTime >= MIN_TIME_BETWEEN_STOP_REQUESTS)
                    {
                        lastStopRequestTime = Time.time;

                        if (NetworkServer.active)
                        {
                            CharacterAbilities.ServerTryStopAbility(this, false);
                        }
                        else
                        {
                            CharacterAbilities.ClientTryStopAbility(this, false);
                        }
                        //note: CharacterAbilities.TryStopAbility() is not used because this continous check will repeatedly call it until ability stops, causing invalid stopping states
                    }
                }
            }
        }

        public override void AbilityStartFailed()
        {
            // IMPORTANT: This does not mean it could never start, just that this attempt did not succeed
            base.AbilityStartFailed();

            // The server rejected our attempt to start. This is important in case the server had a different reason to the client for whether the ability should start or not
            // For example, if the client has its health at 0 because a response from the server has not yet been received that the character is dead/should respawn
            if (abilityStartRequested)
            {
                if (debug)
                {
                    Debug.LogWarningFormat(gameObject, "LoadoutAbility::AbilityStartFailed - {0} failed to start their loadout ability {1} because server refused.", name, AbilityType.ToString());
                }

                abilityStartRequested = false;
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityActivateDenied), AbilityType);

                if (startRequestBackupCoroutine != null)
                {
                    // since a response to our start request was given, we no longer need to keep the coroutine for requiring a response
                    StopCoroutine(startRequestBackupCoroutine);
                    startRequestBackupCoroutine = null;
                }
            }
        }
        #endregion

        #region Utilities

        protected virtual bool InternalCanStart()
        {
            // should not be on cooldown or currently active
            if (cooldownEndTime > Time.time || IsActive || activeEndTime > Time.time)
                return false;

            // should not have just spawned
            if (CharacterAbilities != null && !CharacterAbilities.HasGameStarted)
                return false;

            // should not be using weapon (not applicable to some abilities
            if (attackAbility != null && attackAbility.IsAttackActive)
                return false;

            // should not be performing a high priority action ability
            if (IsNonInterruptableAbilityActive(null))
                return false;

            return true;
        }

        /// <summary>
        /// Called during update phase when conditions to force-stop the ability are met.
        /// </summary>
        protected virtual bool ShouldStop()
        {
            // Also true when the ability is active but activeEndTime is still -1, which forces a
            // stop request at once.
            if (abilityInterrupted || Time.time >= activeEndTime)
                return true;

            return false;
        }

        #region VFX
        /// <summary>
        /// Toggles visibility of the ability's user vfx object, and plays or clears the particles (if vfx objects have any particles)
        /// </summary>
        protected void ToggleVFX(bool enable)
        {
            if (userVFXObj != null)
            {
                userVFXObj.SetActive(enable);

                // particles?
                var ps = userVFXObj.GetComponentForType<ParticleSystem>();
                if (ps)
                {
                    // play
                    if (enable)
                    {
                        // Clear before Play restarts the particles fresh; Stop then Clear on
                        // disable removes those still alive instead of letting them fade.
                        ps.Clear();
                        ps.Play();
                    }
                    // stop
                    else
                    {
                        ps.Stop();
                        ps.Clear();
                    }
                }
            }
        }
        #endregion

        bool ShouldCheckForInput()
        {
            // there is no input to check for ourselves
            if (CharacterAbilities == null || !CharacterAbilities.isLocalPlayer || playerInput == null || !playerInput.InputAllowed || playerInput.ChatActive)
                return false;

            return true;
        }

        void UpdateCanBeStarted()
        {
            canBeStarted = InternalCanStart();
            // Events fire only on change, so the UI and bot displays are not flooded every frame.
            if (canBeStarted != previousCanBeStarted)
            {
                OnCanBeStartedChanged();
                previousCanBeStarted = canBeStarted;
            }
        }

        #region unet event functions

        protected virtual void OnCanBeStartedChanged()
        {
            if (CharacterAbilities != null)
            {
                if (CharacterAbilities.isLocalPlayer)
                {
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityCanUseChanged), AbilityType, canBeStarted);
                }
                else if (CharacterAbilities.HasControl())
                {
                    // bot can also use abilities, and that should also be displayed to players
                    EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.BotAbilityCanUseChanged), CharacterAbilities.netId.Value, AbilityType, canBeStarted);
                }
            }
        }
        #endregion

        void CheckForStart()
        {
            if (!ShouldCheckForInput())
                return;

            // abilityStartRequested blocks repeat presses while a request is in flight; it clears
            // on start, rejection or the backup timeout.
            if (CanBeStarted && !abilityStartRequested && playerInput.GetButtonDown(InputName))
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "LoadoutAbility::CheckForStart - {0} requested the start of their loadout ability {1}.", name, AbilityType.ToString());
                }

                // Runs before the flag and request are set so subclasses can prepare state the
                // server start will rely on.
                PreRequestStartAbility();
                abilityStartRequested = true;
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityActivateRequested), AbilityType);

                CharacterAbilities.ClientTryStartAbility(this, true);

                // If the server never answers, this coroutine clears the pending state after
                // START_REQUEST_MAX_TIME seconds so the ability is not stuck.
                startRequestBackupCoroutine = StartCoroutine(StartRequestBackup());
            }
        }

        protected virtual void PreRequestStartAbility()
        {
            //extended by child classes that need to do something before the ability is activated by the server
        }

        void CheckForCannotStart()
        {
            if (!ShouldCheckForInput())
                return;

            // Uses the same button as CheckForStart so a press while unavailable gives UI feedback
            // instead of doing nothing.
            if (!CanBeStarted && playerInput.GetButtonDown(InputName))
            {
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AbilityUseFailed), AbilityType);
            }
        }

        /// <summary>
        /// Toggles the highlight effect on the user.
        /// </summary>
        /// <param name="enable"></param>
        private void ToggleUserHighlight(bool enable)
        {
            XInteractable cInfo = gameObject.GetComponentForType<XInteractable>();
            if (cInfo != null)
            {
                cInfo.EnableHighlightEffectWithColour(enable, highlightCol);
            }
        }
        #endregion

        #region Other functions

        protected bool IsCharacterRunning()
        {
            var movement = gameObject.GetComponentForType<XCharacterMovement>();
            if (movement)
                return movement.IsSprinting;

            return false;
        }
        #endregion

        #region Events

        private void OnPlayerStartLevel()
        {
            ResetCooldown();
        }

        IEnumerator StartRequestBackup()
        {
            yield return startRequestMaxWait;

            if (abilityStartRequested)
            {
                Debug.LogErrorFormat(this.gameObject, "LoadoutAbility::StartRequestBackup - Ability {0} was requested to start on {1} but no response has been received from the server after {2} seconds!", AbilityType.ToString(), this.name, START_REQUEST_MAX_TIME);
                startRequestBackupCoroutine = null;
                // Calls the same path as a server rejection, so the flag is cleared and the denial
                // event shown.
                AbilityStartFailed();
            }
        }
        #endregion
    }
}

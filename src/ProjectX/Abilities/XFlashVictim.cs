using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

using Opsive.ThirdPersonController;

using SELDELOR.Utils;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.AI;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Concurrent, interruptible ability applied on the server when a remembered flash bang lands
    /// within reaction range. It drives the HUD flash, VFX and sound, and lets the thrower earn an
    /// achievement.
    /// </summary>
    public class XFlashVictim : CharacterAbility
    {
        public bool debug;

        [Tooltip("How long is the this flash effect active for on the player")]
        [SerializeField]
        private float activeDuration = 3f;

        [Tooltip("How far away should a flash bang trigger this ability")]
        [SerializeField]
        private float reactionDistance = 6f;

        public float ReactionDistance { get { return reactionDistance; } }

        [Header("SFX")]

        [InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
        [SerializeField]
        private uint abilityActivatedSound;

        [Header("VFX")]

        [SerializeField]
        [Tooltip("The VFX that will be instantiated at the user's location.")]
        private GameObject userVFXPrefab;

        [SerializeField]
        [Tooltip("The position that the VFX will be placed at under the character's Transform")]
        private Vector3 userVFXLocalPosition = Vector3.zero;

        /// <summary>
        /// Squared once in Awake so the range test avoids a square root. A 6 m range gives 36.
        /// Changing reactionDistance after Awake has no effect on it.
        /// </summary>
        private float reactionDistSq;

        private XPlayer player;

        private AnimatorMonitor animMonitor;

        private Transform cachedVfxBoneTransform;

        private uint flasherID;

        /// <summary>
        /// Looked up lazily and cached. It stays null when there is no Animator or no humanoid head
        /// bone, and LateUpdate then leaves the VFX where it is.
        /// </summary>
        private Transform VfxBoneTransform
        {
            get
            {
                if (cachedVfxBoneTransform == null)
                {
                    var anim = GetComponent<Animator>();
                    if (anim)
                    {
                        cachedVfxBoneTransform = anim.GetBoneTransform(HumanBodyBones.Head);
                    }
                }

                return cachedVfxBoneTransform;
            }
        }

        public uint FlasherID { get { return flasherID; } }

        /// <summary>
        /// A non-null value means the flash is still running. ShouldStop and LateUpdate both rely
        /// on this, so it must be cleared only when the effect ends.
        /// </summary>
        private IEnumerator disableAfterDelay; //Keep track of the coroutine

        private GameObject userVFXObj;

        /// <summary>
        /// Throttles repeated server stop requests to at most one per second while the ability
        /// stays active.
        /// </summary>
        private const float MIN_TIME_BETWEEN_STOP_REQUESTS = 1f;

        private float lastStopRequestTime = -1f;

        private bool wasMoving;

        protected override void Awake()
        {
            base.Awake();
            // Computed after base.Awake and before any event can arrive, so the first range check
            // already uses the squared value.
            reactionDistSq = reactionDistance * reactionDistance;

            player = Utility.GetComponentForType<XPlayer>(gameObject);
            animMonitor = Utility.GetComponentForType<AnimatorMonitor>(gameObject);

            EventHandler.RegisterEvent<EventMemory>(gameObject, EventSystem.Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
            EventHandler.RegisterEvent<bool, bool>(gameObject, EventSystem.Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.RegisterEvent<KillData>(gameObject, EventSystem.Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        void OnDestroy()
        {
            if (userVFXObj != null)
            {
                Destroy(userVFXObj);
            }

            // Stops a pending delay so its callback cannot touch effects on a destroyed object.
            if (disableAfterDelay != null)
            {
                StopCoroutine(disableAfterDelay);
                disableAfterDelay = null;
            }

            EventHandler.UnregisterEvent<EventMemory>(gameObject, EventSystem.Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
            EventHandler.UnregisterEvent<bool, bool>(gameObject, EventSystem.Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
            EventHandler.UnregisterEvent<KillData>(gameObject, EventSystem.Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        private void OnEventRemembered(EventMemory memory)
        {
            //This ability only applies server-side
            if (!NetworkServer.active)
            {
                return;
            }

            //Only check for flash bang events.
            if (memory.environmentEvent.EventType != EnvironmentEventType.FlashBang)
            {
                return;
            }

            //Check if the possition of the event is within the reaction radius
            Vector3 pos = transform.position;
            // When an offset position exists, the distance is measured from it instead of the
            // transform root.
            if (OffsetPos)
            {
                pos = OffsetPos.GetOffsetPosition();
            }

            float distSq = Vector3.SqrMagnitude(pos - memory.sourcePosition);
            if (distSq > reactionDistSq)
            {
                return;
            }

            //If we already have an incoming attack to deal with then the flash will flash us later
            //so do not trigger the victim ability right now.
            XPlayerAttack playerAttack = Utility.GetComponentForType<XPlayerAttack>(gameObject);
            // An attack already in progress takes priority. The flash is applied later, so
            // starting now would double-trigger.
            if (playerAttack != null && playerAttack.IsAttackActive)
            {
                return;
            }

            CharacterAbilities characterAbilities = Utility.GetComponentForType<CharacterAbilities>(gameObject);
            if (characterAbilities != null)
            {
                //Store the player who originated the flash bang
                XPlayer flasher = Utility.GetComponentForType<XPlayer>(memory.sourceObject);
                // flasherID keeps its previous value when the source has no XPlayer, so it can
                // belong to an earlier flash.
                if (flasher)
                {
                    flasherID = flasher.PlayerID;
                }

                //If the ability was activated and we are the remote client then trigger the achievement
                if (characterAbilities.ServerTryStartAbility(this, false))
                {
                    // Assumes memory.sourceObject is non-null here. A null source would throw on
                    // this line.
                    XPlayer remotePlayer = memory.sourceObject.GetComponent<XPlayer>();
                    if (remotePlayer != null && remotePlayer.HasValidConnectionToClient && player != null)
                    {
                        //Only proceed if we are the associates quarry or hunter.
                        if (GameManager.Instance.QuarryManager.IsQuarryForPlayer(player.PlayerID, remotePlayer.PlayerID) ||
                            GameManager.Instance.QuarryManager.IsHunterForPlayer(player.PlayerID, remotePlayer.PlayerID))
                        {
                            // The achievement goes only to a human-connected thrower who is the
                            // victim's quarry or hunter.
                            remotePlayer.CallRpcAbilityAchievement(LoadoutAbilityType.Flash);
                        }
                    }
                }
            }
        }

        private void OnCharacterCreated(bool change, bool forceShow)
        {
            // Instantiated once per object and reused. Later character creations only re-parent
            // and reposition it.
            if (userVFXPrefab != null && userVFXObj == null)
            {
                userVFXObj = Instantiate(userVFXPrefab) as GameObject;
                userVFXObj.SetActive(false);
            }

            //Set the user VFX to be at the Player's position
            if (userVFXObj)
            {
                userVFXObj.transform.parent = transform;
                userVFXObj.transform.localPosition = userVFXLocalPosition;
            }
        }

        private void OnDeath(KillData killData)
        {
            DisableEffects();
        }

        private void OnGameEnd()
        {
            DisableEffects();
        }

        public override bool CanBeInterrupted()
        {
            return true;
        }

        public override bool IsConcurrentAbility()
        {
            return true;
        }

        public override bool Move()
        {
            return false;
        }

        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            // Resets the throttle so a stop request can be sent immediately if the flash ends
            // early.
            lastStopRequestTime = -1f;

            if (CharacterAbilities != null)
            {
                // Cuts any ongoing voice line on this character before the flash plays.
                AkSoundEngine.PostEvent(AK.EVENTS.STOP_TALKING, this.gameObject);

                if (CharacterAbilities.isLocalPlayer)
                {
                    //Play audio on local client and trigger hud effect
                    if (abilityActivatedSound != 0)
                    {
                        AkSoundEngine.PostEvent(abilityActivatedSound, this.gameObject);
                    }

                    //Cause the screen to go blank
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventID.HudFlashScreen), true);
                }
                else if (CharacterAbilities.HasControl())
                {
                    EventHandler.ExecuteEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventID.BotFlashAttackActivated), CharacterAbilities.netId.Value, true);
                }

                XInteract xInteract = Utility.GetComponentForType<XInteract>(gameObject);
                if (xInteract != null)
                {
                    xInteract.ClearInteraction();
                }

                EventHandler.ExecuteEvent(gameObject, EventSystem.Events.GetEventIDString(EventID.FlashVictimAbilityStarted));
            }

            ToggleVFX(true);

            // A repeated flash restarts the full duration rather than stacking. The old timer is
            // stopped so it cannot end the new flash early.
            if (disableAfterDelay != null)
            {
                StopCoroutine(disableAfterDelay);
            }

            disableAfterDelay = DisableAfterDelay(activeDuration); //Create a new IEnumerator
            StartCoroutine(disableAfterDelay); //Start the Coroutine
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            EventHandler.ExecuteEvent(gameObject, EventSystem.Events.GetEventIDString(EventID.FlashVictimAbilityStopped));
        }

        //This has to be LateUpdate so the VFX position is applied after the animation has moved the bones.
        public void LateUpdate()
        {
            // Only follows the bone while the flash timer runs, because the VFX is hidden
            // otherwise.
            if (userVFXObj && disableAfterDelay != null)
            {
                if (VfxBoneTransform != null)
                {
                    // userVFXLocalPosition is added in world axes to the head position here. It is
                    // not rotated with the bone.
                    userVFXObj.transform.position = VfxBoneTransform.position + userVFXLocalPosition; //Update VFX position to match that of the player
                }
            }
        }

        public override void UpdateAbility()
        {
            base.UpdateAbility();

            // Re-evaluates animator states only when the moving flag flips, not every frame.
            if (IsActive && player != null && wasMoving != player.IsMoving)
            {
                animMonitor.DetermineStates(true);
                wasMoving = player.IsMoving;
            }

            //We want to allow the ability to be started aswell as stopped on the client so we can see the effects of
            //the ability despite the latency of the sever processesing the RPCs.
            if (NetworkServer.active)
            {
                //Try to stop the ability every fame to override the default duration done by OpsiveCharacter.
                if (IsActive && ShouldStop() && Time.time-lastStopRequestTime >= MIN_TIME_BETWEEN_STOP_REQUESTS)
                {
                    lastStopRequestTime = Time.time;
                    CharacterAbilities.ServerTryStopAbility(this, false);
                }
            }
        }

        public override string GetDestinationState(int layer)
        {
            // While moving, the base layer plays nothing from this ability, so locomotion
            // animation keeps control.
            if (layer == m_AnimatorMonitor.BaseLayerIndex && player != null && player.IsMoving == true)
            {
                return string.Empty;
            }

            return base.GetDestinationState(layer);
        }

        protected bool ShouldStop()
        {
            //We use no duration for the ability here and we override it
            //by manually stopping it with the required duration.
            //This is due to the animations not having the correct durations metadata.
            if (disableAfterDelay == null)
            {
                return true;
            }

            return false;
        }

        private void ToggleVFX(bool enable)
        {
            if (userVFXObj != null)
            {
                userVFXObj.SetActive(enable);

                //Force the particle system to update if we have one
                ParticleSystem particleSystem = Utility.GetComponentForType<ParticleSystem>(userVFXObj);
                if (particleSystem)
                {
                    if (enable)
                    {
                        // Clearing before Play restarts the particles from scratch on every flash.
                        // Clearing after Stop leaves no lingering particles while hidden.
                        particleSystem.Clear();
                        particleSystem.Play();
                    }
                    else
                    {
                        particleSystem.Stop();
                        particleSystem.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Shared by timer expiry, death and game end so all of them undo the same HUD and bot
        /// state.
        /// </summary>
        private void DisableEffects()
        {
            ToggleVFX(false);

            //Hide screen effects
            if (CharacterAbilities != null)
            {
                if (CharacterAbilities.isLocalPlayer)
                {
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventID.HudFlashScreen), false);
                }
                else if (CharacterAbilities.HasControl())
                {
                    EventHandler.ExecuteEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventID.BotFlashAttackActivated), CharacterAbilities.netId.Value, false);
                }
            }
        }

        //Coroutines
        IEnumerator DisableAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            DisableEffects();

            // Cleared last, so ShouldStop becomes true only after the effects are hidden.
            disableAfterDelay = null; //Coroutine is complete, mark as null
        }
    }
}

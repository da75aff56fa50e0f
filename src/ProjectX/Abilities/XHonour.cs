/*
 * Runs a timed stun on a player, driven by the server. Outside code sets the active and cooldown
 * durations and the stage, then starts the ability. Starting it marks the stun Active, plays a
 * sound when controlled, clears any interaction and listens for death. On the server, each
 * UpdateAbility ends the stun once its time passes or the player dies: it asks the ability system
 * to stop, tells HonourManager, then enters Cooldown and reports again when the cooldown expires.
 * Death during a stun hands timing to HonourManager until respawn.
 */
using SELDELOR.Utils;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Abilities
{
    public class XHonour : CharacterAbility
    {
        public bool debug;

        [Tooltip("Allows Debug UI to be Enabled.")]
        [SerializeField]
        private bool allowDebugUI;

        [Tooltip("Enables Debug UI At Start.")]
        [SerializeField]
        private bool enableDebugUIAtStart;

        [SerializeField]
        [Tooltip("Event Name for Stun Ready Sound.")]
        private string stunReadySoundEventName = string.Empty;

        [Tooltip("Event Name for Stun Activate Sound.")]
        [SerializeField]
        private string stunActivateSoundEventName = string.Empty;

        [SerializeField]
        [Tooltip("The string name for the used stun animation.")]
        private string stunAnimation = "Stun.Stun";

        private XPlayer _player;
        /// <summary>
        /// Looked up lazily on first use. While the component is missing, _player stays null, so
        /// every access repeats the lookup and logs the error again.
        /// </summary>
        private XPlayer Player
        {
            get
            {
                if (_player == null)
                {
                    _player = Utility.GetComponentForType<XPlayer>(gameObject);
                    if (_player == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XHonour ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", this.name);
                    }
                }
                return _player;
            }
        }

        /// <summary>
        /// The durations stay 0 until SetActiveTime and SetCooldownTime are called. The end times
        /// are absolute Time.time values, with -1 meaning none is pending.
        /// </summary>
        float activeDuration;
        float cooldownDuration;
        float activeEndTime;
        float cooldownEndTime;

        public bool IsStunActive { get { return stunState == StunState.Active; } }

        /// <summary>
        /// Also true when there is no CharacterAbilities component, so sounds still play on an
        /// object without one.
        /// </summary>
        private bool HasControl
        {
            get
            {
                if (CharacterAbilities == null || CharacterAbilities.HasControl())
                {
                    return true;
                }

                return false;
            }
        }

        int stunStage = 0;

        #region Macros

        /// <summary>
        /// None is idle, Active is stunned, and Cooldown is the wait after a stun.
        /// </summary>
        enum StunState
        {
            None,
            Active,
            Cooldown,
            Total
        }

        StunState stunState = StunState.None;

        static CCommand honour_debug;

        #endregion

        #region MonoBehaviour Functions

        protected override void Start()
        {
            base.Start();

            InitialiseConCommands();
        }

        void OnDestroy()
        {
            UnregisterConCommands();
        }

        #endregion

        #region Console Commands

        void InitialiseConCommands()
        {
        }

        void UnregisterConCommands()
        {
        }

        #endregion

        #region External Interface

        /// <summary>
        /// Clients return before the base update, so only the server advances the stun and cooldown
        /// timers.
        /// </summary>
        public override void UpdateAbility()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            base.UpdateAbility();

            //Update the stun state if this guy is active.
            UpdateActive();
            UpdateCooldown();
        }

        protected override void AbilityStarted()
        {
            if (debug)
            {
                DebugLog.Log(this, "Started");
            }

            base.AbilityStarted();
            Enable(true);
        }

        protected override void AbilityStopped()
        {
            if (debug)
            {
                DebugLog.Log(this, "Stopped");
            }

            base.AbilityStopped();
            Enable(false);
        }

        public override bool Move()
        {
            return false;
        }

        public override bool CanBeInterrupted()
        {
            return true;
        }

        public override bool IsConcurrentAbility()
        {
            return true;
        }

        /// <summary>
        /// The base layer plays stunAnimation for as long as the ability runs; every other layer
        /// gets an empty state.
        /// </summary>
        public override string GetDestinationState(int layer)
        {
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                return stunAnimation;
            }

            return string.Empty;
        }

		#endregion

		#region Members

		/// <summary>
		/// Called by AbilityStarted with true and by AbilityStopped with false. True sets up a
		/// fresh stun; false resets everything to idle.
		/// </summary>
		void Enable(bool bEnable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Enable: {0}", bEnable));
            }

            if (bEnable)
            {
                stunState = StunState.Active;
                // For example, with activeDuration 5 and a start at Time.time 10, activeEndTime is
                // 15, so the first update at or after 15 ends the stun.
                activeEndTime = Time.time + activeDuration;
                // Clears any leftover cooldown so UpdateCooldown cannot fire while the stun is
                // active.
                cooldownEndTime = -1;

                if (HasControl && !string.IsNullOrEmpty(stunActivateSoundEventName))
                {
                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("Playing Sound: {0}", stunActivateSoundEventName));
                    }
                    AkSoundEngine.PostEvent(stunActivateSoundEventName, this.gameObject);
                }

                // The death listener is held only while the stun is enabled and is removed again
                // at the matching Unregister in the disable branch.
                EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
                m_AnimatorMonitor.DetermineStates();

                XInteract xInteract = Utility.GetComponentForType<XInteract>(gameObject);
                if (xInteract != null)
                {
                    xInteract.ClearInteraction();
                }
            }
            else
            {
                stunState = StunState.None;
                activeEndTime = -1;
                cooldownEndTime = -1;

                EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
                m_AnimatorMonitor.DetermineStates();
            }
        }

        void UpdateActive()
        {
            if (stunState == StunState.Active)
            {
                // Death ends the stun as well as the timer running out.
                if (Time.time >= activeEndTime || (Player != null && Player.IsAlive == false))
                {
                    if (debug)
                    {
                        DebugLog.Log(this, "Stun Finished");
                    }

                    FinishStun();
                }
            }
        }

        void FinishStun()
        {
            if (debug)
            {
                DebugLog.Log(this, "Finish Stun");
            }

            //Make sure we are no longer active.
            if (CharacterAbilities != null)
            {
                CharacterAbilities.ServerTryStopAbility(this, true);
            }

            // The ready sound plays on the same control rule as the activate sound.
            if (HasControl && !string.IsNullOrEmpty(stunReadySoundEventName))
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("Playing Sound: {0}", stunReadySoundEventName));
                }
                AkSoundEngine.PostEvent(stunReadySoundEventName, this.gameObject);
            }

            //Tell the honour manager so it can update our stunned stage
            if (Player != null)
            {
                Singleton<HonourManager>.Instance.FinishStunPlayer(Player.PlayerID);
            }

            // Runs after the stop request, so the Cooldown state it sets is the last write on this
            // path.
            StartCooldown();
        }

        public void StartCooldown()
        {
            if (debug)
            {
                DebugLog.Log(this, "Start Cooldown");
            }

            // A dead player gets no cooldown, so a stun ended by death leaves no cooldown timer
            // running.
            if (Player != null && Player.IsAlive == true)
            {
                activeEndTime = 0;

                stunState = StunState.Cooldown;

                // For example, a stun ending at 15 with cooldownDuration 8 gives cooldownEndTime
                // 23.
                cooldownEndTime = Time.time + cooldownDuration;
            }
        }

        void UpdateCooldown()
        {
            if (stunState == StunState.Cooldown)
            {
                // The > 0 check keeps the -1 "none" marker from counting as already expired.
                if (cooldownEndTime > 0 && Time.time >= cooldownEndTime)
                {
                    if (debug)
                    {
                        DebugLog.Log(this, "Cooldown Finished");
                    }
                    FinishCooldown();
                }
            }
        }

        void FinishCooldown()
        {
            if (debug)
            {
                DebugLog.Log(this, "Finish Cooldown");
            }

            // stunState stays Cooldown. Clearing the end time is what stops this from running
            // again on every frame.
            cooldownEndTime = -1;

            //Tell the honour manager so it can update our cooldown
            if (Player != null)
            {
                Singleton<HonourManager>.Instance.FinishStunCooldown(Player.PlayerID);
            }
        }

        void OnDeath(KillData killData)
        {
            if (debug)
            {
                DebugLog.Log(this, "On Death");
            }

            if (NetworkServer.active)
            {
                // Respawn handling is registered only when the player dies mid-stun, and the
                // configured activeDuration is passed to the manager with the death.
                if (IsStunActive && Player != null)
                {
                    //We are dead. Just update the absolute timer. We will resume on respawn
                    Singleton<HonourManager>.Instance.PlayerDeath(Player.PlayerID, activeDuration);

                    EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
                }
            }
        }

        void OnRespawn()
        {
            if (debug)
            {
                DebugLog.Log(this, "OnRespawn");
            }

            if (NetworkServer.active)
            {
                // Unregistered first, so each death in a stun gets exactly one respawn callback.
                EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);

                //Respawned. Tell the Manager so it will resume the stun
                Singleton<HonourManager>.Instance.PlayerRespawn(Player.PlayerID);
            }
        }

        /// <summary>
        /// The new value takes effect on the next Enable(true), because activeEndTime is computed
        /// only there.
        /// </summary>
        public void SetActiveTime(float time)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("SetActiveTime: {0}", time));
            }
            activeDuration = time;
        }

        /// <summary>
        /// Read only in StartCooldown, so a change affects the next cooldown, not one already
        /// running.
        /// </summary>
        public void SetCooldownTime(float time)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("SetCooldownTime: {0}", time));
            }
            cooldownDuration = time;
        }

        /// <summary>
        /// Only stored here; the stage has no effect on the timers shown.
        /// </summary>
        public void SetStage(int stage)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("SetStage: {0}", stage));
            }
            stunStage = stage;
        }

        #endregion
    }
}

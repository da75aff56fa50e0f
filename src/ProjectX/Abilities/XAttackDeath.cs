using System.Collections;
using SELDELOR.Utils;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.Player;
using ProjectX.Weapons;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using ProjectX.Characters;
using ProjectX.Networking;
using ProjectX.Audio;

namespace ProjectX.Abilities
{

    /// <summary>
    /// Attack death can be executed by an AI.
    /// </summary>
    public class XAttackDeath : CharacterAbility
    {
        public bool debug = false;
        public bool debugAttack = false;

        [Tooltip("The name of the animation state for the death from front attack animation.")]
        [SerializeField] private string deathFrontAnimState;

        [Tooltip("Collider used for interactions for this Character.")]
        [SerializeField] private Collider interactionCollider;

        /// <summary>
        /// Set through SetAttacker and cleared to null when the ability is disabled, so it can only
        /// be read while the death is playing.
        /// </summary>
        public GameObject Attacker => attacker;
        public uint AttackerPlayerID => attackerPlayerID;

        private WeaponType attackerWeaponType;
        private IEnumerator waitForAnimCR;
        private Coroutine screenShakeAfterDelayCR;

        #region Non-editable Behavior Parameters
        /// <summary>
        /// Only AttackFromFront picks a death animation and a wait time; any other direction leaves
        /// the destination state empty and starts no wait, so AnimComplete never runs on its own.
        /// </summary>
        private AttackDirectionState attackDirectionState = AttackDirectionState.AttackFromFront;
        private bool isRiposteAttack;
        private KillBonusStates killBonusStates;
        #endregion

        private GameObject attacker;
        private uint attackerPlayerID;

        private XPlayer _player;
        private XPlayer Player
        {
            get
            {
                if (_player == null)
                {
                    _player = Utility.GetComponentForType<XPlayer>(this.gameObject);
                }

                return _player;
            }
        }
        #region Overrides
        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
            if (debug)
            {
                DebugLog.Log(this, "Started");
            }

            base.AbilityStarted();
            Enable(true);
         }

        /// <summary>
        /// The ability has stopped.
        /// </summary>
        protected override void AbilityStopped()
        {
            if (debug)
            {
                DebugLog.Log(this, "Stopped");
            }

            base.AbilityStopped();
            Enable(false);

            AkSoundEngine.PostEvent(AK.EVENTS.STOP_ATTACK, gameObject);
        }
        #endregion

        /// <summary>
        /// Enable or disable the ability.
        /// </summary>
        /// <param name="bEnable">Should the ability be enabled?</param>
        private void Enable(bool bEnable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Enable: {0}", bEnable));
            }

            if (bEnable)
            {
                // Stays 0 when this character has no XPlayer, so an NPC victim reports 0 with the
                // Attacked event.
                uint playerID = 0;
                // If we're a player who's dying, make sure the server knows we've been attacked so the AI stop attacking us.
                if (Player != null)
                {
                    playerID = Player.netId.Value;
                }

                EventHandler.ExecuteEvent(m_GameObject, Events.GetEventIDString(EventID.Attacked), playerID);

                // Immediately DetermineStates - to make sure any ClipTransitionStates etc are dealt with directly
                m_AnimatorMonitor.DetermineStates();

                // Disable the Controller Collider to Prevent Movement
                CharacterController characterController = Utility.GetComponentForType<CharacterController>(this.gameObject);
                if (characterController != null)
                {
                    characterController.enabled = false;
                }

                // Turn off interactionCollider
                if (interactionCollider != null)
                {
                    interactionCollider.enabled = false;
                }

                // Send event to PlayerUiController: UpdatePlayerInteraction - to Prevent Player Riposting
                if (Player != null && Player.isLocalPlayer)
                {
                    EventHandler.ExecuteEvent<string, string>(Events.GetEventIDString(EventID.InteractionChange), null, null);
                } 

                // The order matters: TurnToFaceAttacker comes first so the death animation plays
                // facing the attacker, and both timers read the weapon type and riposte flag
                // already set through SetAttacker and SetRiposte.
                TurnToFaceAttacker();

                WaitForAnimation();

                DeathScreenShake();
            }
            else
            {
                // Clean up VAR's
                attacker = null;
                attackerPlayerID = 0;

                SetRiposte(false);

                if (debugAttack)
                {
                    // Logged after the reset, so this always prints 0.
                    DebugLog.Log(this, string.Format("Disabling XAttackDeath - attackerPlayerID: {0}", attackerPlayerID));
                }

                // waitForAnimCR keeps its reference after stopping; StopCoroutine on an
                // IEnumerator that has already finished is harmless.
                if (waitForAnimCR != null)
                {
                    StopCoroutine(waitForAnimCR);
                }

                if (screenShakeAfterDelayCR != null)
                {
                    StopCoroutine(screenShakeAfterDelayCR);
                    screenShakeAfterDelayCR = null;
                }
            }
        }

        #region Wait For Animation
        /// <summary>
        /// Wait time is the death clip length plus the riposte clip length for a riposte, e.g. a
        /// 1.5 s death after a 1.0 s riposte waits 2.5 s before reporting the kill.
        /// </summary>
        private void WaitForAnimation()
        {
            float waitTime = 0f;

            if (attackDirectionState == AttackDirectionState.AttackFromFront)
            {
                waitTime = WeaponManager.Instance.GetDeathAnimLenth(attackerWeaponType);

                if (isRiposteAttack)
                {
                    waitTime += WeaponManager.Instance.GetRiposteAnimLenth();
                }
            }
            else
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "Waiting For Animation - Attack is Not from Front!");
                }
            }

            // With a zero length no coroutine starts and AnimComplete is never reached, so the
            // kill is not reported from here.
            if (waitTime > 0f)
            {
                waitForAnimCR = WaitForAnimation(waitTime);
                StartCoroutine(waitForAnimCR);
            }
            else
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "Waiting For Animation - Length is zero!");
                }
            }
        }

        /// <summary>
        /// Reports the kill once the full animation time has passed, unless Enable(false) stops it
        /// first.
        /// </summary>
        private IEnumerator WaitForAnimation(float waitTime)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Waiting For Animation for {0} secs", waitTime));
            }

            // Immediately DetermineStates - to make sure any ClipTransitionStates etc are dealt with directly
            m_AnimatorMonitor.DetermineStates();

            yield return new WaitForSeconds(waitTime);

            AnimComplete();
        }
        #endregion

        #region Screen Shake
        /// <summary>
        /// The shake start is pushed back by the riposte length in the same way as the death wait,
        /// so it lines up with the death clip that follows the riposte.
        /// </summary>
        private void DeathScreenShake()
        {
            WeaponScreenShake weaponChopScreenShake = WeaponManager.Instance.getDeathScreenShake(attackerWeaponType);
            if (weaponChopScreenShake != null)
            {
                // Any earlier pending shake is stopped so at most one delayed shake is ever
                // queued.
                if (screenShakeAfterDelayCR != null)
                {
                    StopCoroutine(screenShakeAfterDelayCR);
                }

                float waitTime = weaponChopScreenShake.StartTime;
                if (isRiposteAttack)
                {
                    waitTime += WeaponManager.Instance.GetRiposteAnimLenth();
                }

                screenShakeAfterDelayCR = StartCoroutine(ScreenShakeAfterDelay(waitTime, weaponChopScreenShake.Duration));
            }
        }

        private IEnumerator ScreenShakeAfterDelay(float waitTime, float shakeTime)
        {
            yield return new WaitForSeconds(waitTime);

            EventHandler.ExecuteEvent<float>(this.gameObject, Events.GetEventIDString(EventID.ShakeScreen), shakeTime);

            // Cleared here so Enable(false) and DeathScreenShake do not stop a coroutine that has
            // already finished.
            screenShakeAfterDelayCR = null;
        }
        #endregion

        /// <summary>
        /// Cancel the death.
        /// </summary>
        public void Cancel()
        {
            // Reverse the work done in ability start
            // Enable Controller Collider to Allow Movement
            CharacterController characterController = Utility.GetComponentForType<CharacterController>(this.gameObject);
            if (characterController != null)
            {
                characterController.enabled = true;
            }

            // enable interactionCollider
            if (interactionCollider != null)
            {
                interactionCollider.enabled = true;
            }

            SetRiposte(false);
        }

        /// <summary>
        /// Turn to face attacker
        /// </summary>
        private void TurnToFaceAttacker()
        {
            // Turn to face target
            if (attacker != null)
            {
                if (debug)
                {
                    DebugLog.Log(this, "Turn To Face Attacker");
                }

                // LookAt can tilt the character toward an attacker standing higher or lower; the
                // pitch is then zeroed so the body stays upright and only yaw changes.
                transform.LookAt(attacker.transform.position, Vector3.up);
                Vector3 rotation = transform.rotation.eulerAngles;
                rotation.x = 0.0f;
                transform.rotation = Quaternion.Euler(rotation);
            }
        }

        #region Animator State Overrides
        /// <summary>
        /// Return the state that the animator should enter.
        /// </summary>
        /// <param name="layer">The layer of the state.</param>
        /// <returns>The state that the animator should enter. Can be null.</returns>
        public override string GetDestinationState(int layer)
        {
            // Other layers return empty so only the base layer plays the death state.
            if (layer != m_AnimatorMonitor.BaseLayerIndex)
            {
                // Only interested in base layer
                return string.Empty;
            }

            return GetCurrentAnim();
        }
        #endregion

        /// <summary>
        /// Executed after every other ability. Prevents the character from moving.
        /// </summary>
        /// <returns>False - no other abilities should execute after this ability.</returns>
        public override bool Move()
        {
            return false;
        }

        /// <summary>
        /// The death ability has been activated.
        /// </summary>
        private void OnAttackDeath()
        {
            if (debug)
            {
                DebugLog.Log(this, "OnAttackDeath");
            }

            // Guards against starting again while the death is already playing.
            if (!this.IsActive)
            {
                StartAbility();
            }
        }

        /// <summary>
        /// Send Kill Event to BaseCharacter
        /// </summary>
        private void AnimComplete()
        {
            if (debug)
            {
                DebugLog.Log(this, "Anim Complete");
            }

            // Kill data needs network identities for both victim and killer; when the attacker has
            // no NetworkIdentity, no Die event is sent at all.
            NetworkIdentity identity = Utility.GetComponentForType<NetworkIdentity>(this.gameObject);
            if (identity != null)
            {
                if (attacker)
                {
                    NetworkIdentity attackerIdentity = Utility.GetComponentForType<NetworkIdentity>(attacker);
                    if (attackerIdentity != null)
                    {
                        KillData killData = GameManager.GenerateKillData(attackerIdentity, identity, attackerWeaponType, killBonusStates);
                        EventHandler.ExecuteEvent<KillData>(this.gameObject, Events.GetEventIDString(EventID.Die), killData);
                    }
                }
                else
                {
                    DebugLog.LogError(this, "XAttackDeath::AnimComplete - Attacker is Invalid!");
                }
            }
            else
            {
                Debug.LogErrorFormat(this.gameObject, "XAttackDeath::AnimComplete - {0} does not have a NetworkIdentity component?", this.name);
            }

            // This should stop the ability we've already played the Kill Data Event 
            if (this.CharacterAbilities != null)
            {
                CharacterAbilities.TryStopAbility(this, true);
            }
        }


        /// <summary>
        /// Returns the current animator state based on the attacker's weapon, the attack direction and riposte status.
        /// </summary>
        /// <returns>The current attack animator state.</returns>
        private string GetCurrentAnim()
        {
            // Stays empty unless the attacker has PlayerWeapons and the attack is from the front;
            // an empty string leaves the animator state unchanged.
            string currentAnimStr = string.Empty;

            string weaponAnimType = CurrrentWeaponAnimType();
            if (weaponAnimType != string.Empty)
            {
                if (attackDirectionState == AttackDirectionState.AttackFromFront)
                {
                    if (isRiposteAttack)
                    {
                        // State names take the form "<weapon set>_<hands>.<state>", e.g.
                        // "Set_TwoHanded.DeathFront"; the prefix picks the animator sub-state
                        // machine for the attacker's weapon.
                        currentAnimStr = string.Format("{0}.{1}", weaponAnimType, WeaponManager.Instance.GetRiposteVictimAnim()); //  Use the anim with relevant Weapon type
                    }
                    else
                    {
                        currentAnimStr = string.Format("{0}.{1}", weaponAnimType, deathFrontAnimState); // Use the anim with relevant Weapon type
                    }
                }

                if (currentAnimStr != string.Empty)
                {
                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("Current Anim: {0}", currentAnimStr));
                    }
                }
            }

            return currentAnimStr;
        }

        /// <summary>
        /// Current Weapon Type Prefix - representing one Animator set
        /// </summary>
        /// <returns></returns>
        private string CurrrentWeaponAnimType()
        {
            if (attacker != null)
            {
                // Get the attackers current Weapon Type
                PlayerWeapons playerWeapons = Utility.GetComponentForType<PlayerWeapons>(attacker.gameObject);
                if (playerWeapons != null)
                {
                    WeaponHands weaponTypeHands = WeaponManager.Instance.GetHands(attackerWeaponType);
                    // The weapon set comes from what the attacker holds now, while the hands come
                    // from the weapon type passed to SetAttacker.
                    return playerWeapons.CurrentWeaponSet + "_" + weaponTypeHands.ToString();
                }
            }

            return string.Empty;
        }

        public void SetAttacker(NetworkInstanceId attackerID, WeaponType weaponType)
        {
            if (debugAttack)
            {
                DebugLog.Log(this, string.Format("Attacker: {0}, Weapon: {1}", attackerID.Value, weaponType));
            }

            // Lookup is by network ID in the local object table; the ID is still stored when this
            // returns null, so AttackerPlayerID can be valid while Attacker is null.
            attacker = UNetManager.Instance.FindLocalObject(attackerID);

            // Should be valid on all clients as we only run this anim on all clients if we've got hit and can't be blocked from hitting (respawn or stealth)
            if (attacker == null)
            {
                DebugLog.LogError(this, string.Format("Attacker Not Found! - ID: {0}", attackerID.ToString()));
            }

            attackerPlayerID = attackerID.Value;
            attackerWeaponType = weaponType;
        }

        public void SetDirection(AttackDirectionState attackDir)
        {
            attackDirectionState = attackDir;
        }

        public void SetKillBonusStates(KillBonusStates bonusStates)
        {
            killBonusStates = bonusStates;
        }

        public void SetRiposte(bool bEnable)
        {
            isRiposteAttack = bEnable;

            if (debug)
            {
                DebugLog.Log(this, string.Format("isRiposteAttack: {0}", bEnable));
            }
        }
    }
}

/*
 * A character ability that plays out a failed kill attempt. While it runs it applies no movement,
 * turns the character toward the position recorded by SetVictim, and stops itself once
 * animDuration seconds have passed. Starting it resets CaughtBySecurity, shows the weapon, starts
 * the FailingAttack environment event, raises FailedAttackStart and force-stops an active
 * XPlayerRiposte. Stopping it hides the weapon, raises FailedAttackFinish with the security flag
 * and undoes the start. On the server, if nobody set CaughtBySecurity during the run, it also
 * messages the owning client and raises InnocentResolved with kill data. A character reset mid-run
 * makes the next update show the weapon again.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using UnityEngine;
using ProjectX.Player;
using ProjectX.Weapons;
using EventSystem = ProjectX.EventSystem;
using ProjectX.EventSystem;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Performs player action when failing a character kill
    /// </summary>
    public class XPlayerFailedAttack : CharacterAbility
    {
        /// <summary>
        /// Seconds between start and the timed stop; starting at Time.time 12 with the default 5
        /// gives an end time of 17, and the stop is requested on the first update after that.
        /// </summary>
        [SerializeField]
        private float animDuration = 5f;

        /// <summary>
        /// Cleared on every start and read on stop, so only a value set through CaughtBySecurity
        /// during the run has any effect.
        /// </summary>
        private bool caughtBySecurity;
        /// <summary>
        /// -1 means no timer is running; UpdateAbility only compares against Time.time while this
        /// is above zero.
        /// </summary>
        private float abilityEndTime = -1f;
        /// <summary>
        /// Set by a character reset while active and consumed by the next update that comes before
        /// the end time; AbilityStopped clears it so it never carries into another run.
        /// </summary>
        private bool reshowWeapon;
        /// <summary>
        /// Vector3.zero doubles as "no victim", so TurnToFaceVictim does nothing until SetVictim
        /// runs, and a victim standing exactly at the world origin is never faced.
        /// </summary>
        private Vector3 victimPos = Vector3.zero;

        /// <summary>
        /// Meant to be set while the ability is active; setting it before start is lost because
        /// AbilityStarted writes false.
        /// </summary>
        public bool CaughtBySecurity
        {
            get { return caughtBySecurity; }
            set { caughtBySecurity = value; }
        }

        #region Ability Base

        /// <summary>
        /// Remember to unregister events to prevent exceptions when the ability is disabled.
        /// </summary>
        private void OnEnable()
        {
            // Registered on the character's own GameObject with the same ID string that OnDisable
            // uses to unregister, so the handler lives only while the component is enabled.
            EventHandler.RegisterEvent(m_GameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.CharacterReset), OnCharacterReset);
        }

        /// <summary>
        /// Remember to unregister events to prevent exceptions when the ability is disabled.
        /// </summary>
        private void OnDisable()
        {
            EventHandler.UnregisterEvent(m_GameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.CharacterReset), OnCharacterReset);
        }

        /// <summary>
        /// Player has been reset
        /// </summary>
        private void OnCharacterReset()
        {
            // A reset outside an active run leaves the weapon alone.
            if (IsActive)
            {
                reshowWeapon = true;
            }
        }

        public void SetVictim(GameObject attackVictim)
        {
            // Only the position at call time is kept, so later movement of the victim is not
            // followed; attackVictim must not be null.
            victimPos = attackVictim.transform.position;
        }

        /// <summary>
        /// Should the movement ability apply the movement to the character?
        /// </summary>
        /// <returns>True if the movement should be applied.</returns>
        public override bool Move()
        {
            return false;
        }

        /// <summary>
        /// Override of get state so we can set the anim state dynamically
        /// </summary>
        /// <param name="layer">The animator layer.</param>
        /// <returns>The state name that the animator is transitioning to.</returns>
        public override string GetDestinationState(int layer)
        {
            // Only the base layer gets a state, built as "<weaponSet>_<hands>.<animStateName>";
            // for example set "Pistol", hands "OneHanded" and state "Fail" give
            // "Pistol_OneHanded.Fail". With no PlayerWeapons the prefix is empty and the result
            // starts with ".".
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                return CurrrentWeaponAnimType() + "." + animStateName;
            }

            return string.Empty;
        }

        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            // Starts the timer that UpdateAbility checks.
            abilityEndTime = Time.time + animDuration;
            caughtBySecurity = false;

            ShowPlayerWeapon();

            // The implicit Unity bool check skips the event when the character has no generator.
            var envGenerator = m_GameObject.GetComponentForType<EventSystem.EnvironmentEventGenerator>();
            if (envGenerator)
            {
                envGenerator.StartGeneratingEvent(ProjectX.EventSystem.EnvironmentEventType.FailingAttack);
            }

            if (CharacterAbilities != null)
            {
                // Broadcasts the start with the network id cast to uint; the event is skipped when
                // CharacterAbilities is null.
                EventHandler.ExecuteEvent<uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.FailedAttackStart), (uint)CharacterAbilities.netId.Value);
            }

            // A riposte running when the failed attack begins is stopped with the force flag.
            StopRiposte();
        }

        /// <summary>
        /// The ability has stopped.
        /// </summary>
        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            reshowWeapon = false;
            
            // Mirrors ShowPlayerWeapon from the start, so the weapon is hidden again however the
            // run ends.
            var playerWeapons = m_GameObject.GetComponentForType<PlayerWeapons>();
            if (playerWeapons != null)
            {
                playerWeapons.Hide();
            }

            var envGenerator = m_GameObject.GetComponentForType<EventSystem.EnvironmentEventGenerator>();
            if (envGenerator)
            {
                envGenerator.StopGeneratingEvent(ProjectX.EventSystem.EnvironmentEventType.FailingAttack);
            }

            if (CharacterAbilities != null)
            {
                // Listeners get the same id as in the start event, plus whether security caught
                // the player.
                EventHandler.ExecuteEvent<uint, bool>(EventSystem.Events.GetEventIDString(EventSystem.EventID.FailedAttackFinish), (uint)CharacterAbilities.netId.Value, caughtBySecurity);
            }

            // The innocent-kill path runs only on the server instance and only when the attempt
            // was not caught.
            if (!caughtBySecurity && CharacterAbilities != null && CharacterAbilities.isServer)
            {
                XPlayer thisPlayer = m_GameObject.GetComponentForType<XPlayer>();
                if (thisPlayer)
                {
                    // The client message needs a valid connection, but the InnocentResolved event
                    // below is raised whenever the XPlayer exists.
                    if (thisPlayer.HasValidConnectionToClient)
                    {
                        MessageNetworkManager.NetworkMsgManagerMessage msg = new MessageNetworkManager.NetworkMsgManagerMessage();
                        msg.messageType = NetworkMessageType.AttemptedInnocentKill;
                        
                        // Sent only to this player's own connection, with message type 56.
                        UnityEngine.Networking.NetworkServer.SendToClient(thisPlayer.connectionToClient.connectionId, 56, msg);
                    }
                }

                if (thisPlayer != null)
                {
                    // The kill data is built from this player's PlayerID and a second argument of
                    // 0.
                    CoreGameLoop.KillData killData = CoreGameLoop.GameManager.GenerateInnocentKillData(thisPlayer.PlayerID, 0);
                    EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.InnocentResolved), killData);
                }
            }

            // Clears the timer and victim so that a later run starts from the "no timer, no
            // victim" state.
            abilityEndTime = -1f;
            victimPos = Vector3.zero;
        }

        /// <summary>
        /// Update the ability
        /// </summary>
        public override void UpdateAbility()
        {
            base.UpdateAbility();

            if (IsActive)
            {
                // Facing is reapplied every active frame, which overrides other rotation of the
                // transform while the ability runs.
                TurnToFaceVictim();

                if (abilityEndTime > 0f)
                {
                    if (Time.time > abilityEndTime)
                    {
                        // Asks the ability system to stop this ability; abilityEndTime stays set
                        // until AbilityStopped clears it, so a refused stop is retried on the next
                        // update.
                        CharacterAbilities.TryStopAbility(this);
                    }
                    else
                    {
                        if (reshowWeapon)
                        {
                            reshowWeapon = false;

                            ShowPlayerWeapon();
                        }
                    }
                }
            }

        }

        private void ShowPlayerWeapon()
        {
            var playerWeapons = m_GameObject.GetComponentForType<PlayerWeapons>();
            if (playerWeapons != null)
            {
                playerWeapons.Show();
            }
        }

        /// <summary>
        /// Current weapon anim type
        /// </summary>
        /// <returns></returns>
        private string CurrrentWeaponAnimType()
        {
            var playerWeapons = m_GameObject.GetComponentForType<PlayerWeapons>();
            if (playerWeapons != null)
            {
                // The hands value comes from the WeaponManager singleton for the current weapon
                // type and is joined to the weapon set with "_".
                var weaponHand = WeaponManager.Instance.GetHands(playerWeapons.CurrentWeaponType);
                return playerWeapons.CurrentWeaponSet.ToString() + "_" + weaponHand.ToString();
            }

            return string.Empty;
        }

        private void TurnToFaceVictim()
        {
            if (victimPos != Vector3.zero)
            {
                // LookAt may tilt the transform toward a victim above or below, so the x angle is
                // zeroed afterward, leaving only a turn around the vertical axis.
                transform.LookAt(victimPos, Vector3.up);
                Vector3 euler = transform.rotation.eulerAngles;
                euler.x = 0f;
                transform.rotation = Quaternion.Euler(euler);
            }
        }

        private void StopRiposte()
        {
            // Only an active riposte is stopped, and it is forced through the second argument.
            XPlayerRiposte riposte = m_GameObject.GetComponentForType<XPlayerRiposte>();
            if (riposte != null && riposte.IsActive)
            {
                if (CharacterAbilities != null)
                {
                    CharacterAbilities.TryStopAbility(riposte, true);
                }
            }

        }
        #endregion
    }
}

/*
 * Networked weapon pickup spot. On the server it settles one weapon set: either the inspector
 * value, or a random pick limited by the allowed flags. It stores that set in a synced field,
 * which reaches clients through a hook. Each client redraws a world-space info panel (alpha,
 * equipped label, particle, reward number or stars, icon) through UpdateWeaponInfo whenever the
 * synced set, the local player's weapon or the local player's reward list changes; the last two
 * arrive as global events registered in OnStartClient. Visibility changes come in as a server-side
 * event and are pushed to every client by RPC, and OnDestroy removes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Player;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.Weapons
{
    public class WeaponSpawner : NetworkBehaviour
    {
        /// <summary>
        /// Static, so one switch turns logging on or off for every spawner at once.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Inspector choice; None makes the server pick a set at random in OnStartServer.
        /// </summary>
        [SerializeField]
        [Tooltip("Default weapon set for this spawner.")]
        protected WeaponSet defaultWeaponSet;

        /// <summary>
        /// OnStartServer tests bit n-1 for a WeaponSet whose numeric value is n, so the bit order
        /// here has to follow the order of WeaponSet's values.
        /// </summary>
        [Flags]
        public enum WeaponSetFlags
        {
            None = 0,       // 0000 0000
            Bludgeon = 1,   // 0000 0001
            Shooting = 1 << 1, // 0000 0010
            Slashing = 1 << 2, // 0000 0100
            Stabbing = 1 << 3, // 0000 1000
            Fistycuffs = 1 << 4, // 0001 0000
        };

        /// <summary>
        /// Leaving this at None does not stop random spawning: OnStartServer then falls back to a
        /// plain random index.
        /// </summary>
        [EnumFlags]
        [SerializeField]
        [Tooltip("Weapon Sets Allowed for Random Spawning.")]
        private WeaponSetFlags randomWeaponSetsAllowed;

        [SerializeField]
        [Tooltip("The CanvasGroup containing the weapon info for this spawner.")]
        private CanvasGroup weaponInfoGroup;

        [Tooltip("The GameObject with the \"Equipped\" text field.")]
        [SerializeField]
        private GameObject equippedTextGO;

        [SerializeField]
        [Tooltip("Weapon icon reference.")]
        private UnityEngine.UI.Image weaponIcon;

        /// <summary>
        /// Star i is shown when i is less than the reward, so array order is display order.
        /// </summary>
        [SerializeField]
        [Tooltip("Stars Weapon RFK.")]
        private GameObject[] weaponStars;

        //set each star's x based on the number of stars on
        private List<Vector3> weaponStarDefaultPos = new List<Vector3>();

        [SerializeField]
        private TextMeshProUGUI weaponValue;

        /// <summary>
        /// Server-authored copy of the set. With a UNET hook the field is not assigned
        /// automatically on clients, so the hook writes it itself; without that line clients would
        /// keep the old value.
        /// </summary>
        [SyncVar(hook = "OnDefaultWeaponSetChanged")]
        private WeaponSet _defaultWeaponSet;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("Alpha value of the weapon info when this weapon can be picked up normally.")]
        private float weaponInfoAlpha = 0.5f;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("Alpha value of the weapon info when this weapon is already equipped.")]
        private float weaponInfoAlphaEquipped = 0.25f;

        [SerializeField]
        [Tooltip("Particle that shows when the weapon box can be used")]
        private ParticleSystem validParticle;

        [SerializeField]
        [Tooltip("The visual component of the weapon spawner. This is what will be turned off during the winner screen.")]
        private GameObject spawnerBox;

        public WeaponSet DefaultWeaponSet
        {
            get
            {
                return _defaultWeaponSet;
            }
        }

        /// <summary>
        /// Written only by OnLocalPlayerWeaponChanged and compared with _defaultWeaponSet to decide
        /// the equipped look.
        /// </summary>
        private WeaponSet localPlayerWeaponSet;
        /// <summary>
        /// When true, UpdateWeaponInfo keeps the particle stopped even if the weapon is not
        /// equipped.
        /// </summary>
        private bool weaponSpawnerEffectDisabled = false;
        /// <summary>
        /// When true, visibility RPCs leave the info panel's active state alone.
        /// </summary>
        private bool weaponSpawnerInfoDisabled = false;

        #region Event Callbacks

        [Client]
        private void OnDefaultWeaponSetChanged(WeaponSet newDefaultWeapon)
        {
            _defaultWeaponSet = newDefaultWeapon;

            if (WeaponSpawner.debug)
            {
                DebugLog.Log(this, string.Format("[CLIENT] Default Weapon Changed: {0}", _defaultWeaponSet));
            }

            UpdateWeaponInfo();
        }

        #endregion

        #region Unity Callbacks

        /// <summary>
        /// Stars are set up before the first UpdateWeaponInfo because that call reads their saved
        /// positions; ShowInfo(false) then hides the panel unless WeaponManager forces it on.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            EventHandler.RegisterEvent<List<WeaponSet>>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerRFKChanged), OnLocalPlayerRFKChanged);
            EventHandler.RegisterEvent<WeaponType>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerWeaponChanged), OnLocalPlayerWeaponChanged);

            SetupWeaponStars();
            UpdateWeaponInfo();
            ShowInfo(false);
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<List<WeaponSet>>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerRFKChanged), OnLocalPlayerRFKChanged);
            EventHandler.UnregisterEvent<WeaponType>(Events.GetEventIDString(EventSystem.EventID.LocalPlayerWeaponChanged), OnLocalPlayerWeaponChanged);
            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventSystem.EventID.SetWeaponSpawnerVisibility), ServerChangeWeaponSpawnerVisibility);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventSystem.EventID.SetWeaponSpawnerVisibility), ServerChangeWeaponSpawnerVisibility);

            // None means choose at random from the allowed flags.
            if (defaultWeaponSet == WeaponSet.None)
            {
                List<WeaponSet> weaponSetList = new List<WeaponSet>();

                foreach (WeaponSet weaponSet in Enum.GetValues(typeof(WeaponSet)))
                {
                    if (weaponSet != WeaponSet.None && weaponSet != WeaponSet.Total)
                    {
                        // Worked example: a set with value 3 tests 1 << 2, the Slashing bit.
                        if (randomWeaponSetsAllowed.HasFlag((WeaponSetFlags)(1 << ((int)weaponSet - 1))))
                        {
                            if (WeaponSpawner.debug)
                            {
                                DebugLog.Log(this, string.Format("Random Weapon Choice Added for Spawner: {0}", weaponSet));
                            }

                            weaponSetList.Add(weaponSet);
                        }
                    }
                }

                if (weaponSetList.Count == 0)
                {
                    // Integer Range excludes the upper bound, so this yields 1 to 5 and casts it
                    // straight to a WeaponSet, ignoring the flags.
                    int weaponSetIndex = UnityEngine.Random.Range(1, 6);
                    _defaultWeaponSet = (WeaponSet)weaponSetIndex;
                }
                else
                {
                    int weaponSetListIndex = UnityEngine.Random.Range(0, weaponSetList.Count);
                    _defaultWeaponSet = weaponSetList[weaponSetListIndex];
                }

                if (WeaponSpawner.debug)
                {
                    DebugLog.Log(this, string.Format("Random Weapon Chosen for Spawner: {0}", _defaultWeaponSet));
                }
            }
            else
            {
                _defaultWeaponSet = defaultWeaponSet;

                if (WeaponSpawner.debug)
                {
                    DebugLog.Log(this, string.Format("Weapon Set for Spawner: {0}", _defaultWeaponSet));
                }
            }

            // Assigning the SyncVar sends the value to clients; this call also refreshes the panel
            // on this instance.
            UpdateWeaponInfo();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// False while no set is chosen, so a None spawner is never shown as equipped.
        /// </summary>
        public bool IsWeaponEquippedLocal()
        {
            return _defaultWeaponSet != WeaponSet.None && localPlayerWeaponSet == _defaultWeaponSet;
        }

        /// <summary>
        /// Redraws the panel from current state and does nothing while the set is None. Every UI
        /// piece is null-checked, so any of them may be left unassigned in the inspector.
        /// </summary>
        private void UpdateWeaponInfo()
        {
            if (_defaultWeaponSet != WeaponSet.None)
            {
                bool isWeaponEquipped = IsWeaponEquippedLocal();

                if (weaponInfoGroup != null)
                {
                    weaponInfoGroup.alpha = isWeaponEquipped ? weaponInfoAlphaEquipped : weaponInfoAlpha;
                }

                if (equippedTextGO != null)
                {
                    equippedTextGO.SetActive(isWeaponEquipped);
                }

                if (validParticle != null)
                {
                    // Equipped or disabled stops the effect; otherwise it is reactivated and
                    // started only when not already playing, so repeated calls don't restart it.
                    if (isWeaponEquipped || weaponSpawnerEffectDisabled)
                    {
                        if (validParticle.isPlaying)
                        {
                            validParticle.Stop();
                        }
                    }
                    else if (validParticle.isPlaying == false)
                    {
                        validParticle.gameObject.SetActive(true);
                        validParticle.Play();
                    }
                }

                if (PlayerManager.Instance != null && RewardManager.Instance != null)
                {
                    List<WeaponSet> currentRFK = RewardManager.Instance.GetRFKForPlayer(PlayerManager.Instance.LocalPlayerID);
                    // A null reward list leaves the number and stars as they were.
                    if (currentRFK != null)
                    {
                        int rewardForWeapon = RewardManager.Instance.GetRewardForWeapon(PlayerManager.Instance.LocalPlayerID, _defaultWeaponSet);
                        Vector3 offsetPos = Vector3.zero;
                        // Example: a reward of 2 shifts every star by x -0.15.
                        GetRFKOffsetPosition(rewardForWeapon, out offsetPos);

                        // The text field, if assigned, takes priority; stars are used only when it
                        // is absent.
                        if (weaponValue != null)
                        {
                            weaponValue.text = String.Format("{0}", rewardForWeapon);
                        }
                        else
                        {
                            if (weaponStars != null)
                            {
                                for (int i = 0; i < weaponStars.Length; i++)
                                {
                                    if (weaponStars[i] != null)
                                    {
                                        // With a reward of 3, stars 0 to 2 show and the rest hide.
                                        weaponStars[i].SetActive(i < rewardForWeapon);
                                        weaponStars[i].transform.localPosition = weaponStarDefaultPos[i] + offsetPos;
                                    }
                                }
                            }
                        }
                    }
                }

                if (weaponIcon != null && _defaultWeaponSet != WeaponSet.None)
                {
                    weaponIcon.sprite = WeaponManager.Instance.GetWeaponSetSprite(_defaultWeaponSet);
                }
            }
        }

        /// <summary>
        /// Reached through the SetWeaponSpawnerVisibility event registered in OnStartServer, and
        /// forwarded to all clients.
        /// </summary>
        [Server]
        private void ServerChangeWeaponSpawnerVisibility(bool isVisible)
        {
            RpcChangeWeaponSpawnerVisibility(isVisible);
        }

        /// <summary>
        /// Runs on each client; the box and particle follow isVisible, while the info panel follows
        /// it only when not disabled.
        /// </summary>
        [ClientRpc]
        private void RpcChangeWeaponSpawnerVisibility(bool isVisible)
        {
            if (spawnerBox != null)
            {
                spawnerBox.SetActive(isVisible);
            }

            if (weaponInfoGroup != null && !weaponSpawnerInfoDisabled)
            {
                weaponInfoGroup.gameObject.SetActive(isVisible);
            }

            if (validParticle != null)
            {
                validParticle.gameObject.SetActive(isVisible);
            }
        }

        #endregion

        #region Event Callbacks

        /// <summary>
        /// A changed reward list redraws the panel and hides it again.
        /// </summary>
        private void OnLocalPlayerRFKChanged(List<WeaponSet> updatedRFK)
        {
            if (WeaponSpawner.debug)
            {
                DebugLog.Log(this, "OnLocalPlayerRFKChanged");
            }

            UpdateWeaponInfo();
            ShowInfo(false);
        }

        private void OnLocalPlayerWeaponChanged(WeaponType newWeaponType)
        {
            if (WeaponSpawner.debug)
            {
                DebugLog.Log(this, string.Format("OnLocalPlayerWeaponChanged - {0}", newWeaponType.ToString()));
            }

            // The weapon type is mapped to its set before the comparison in IsWeaponEquippedLocal.
            localPlayerWeaponSet = WeaponManager.Instance.GetWeaponSet(newWeaponType);
            UpdateWeaponInfo();
        }

        #endregion

        #region Weapon RFK position setup

        /// <summary>
        /// Records each star's inspector position as a baseline so later offsets don't pile up, and
        /// starts every star hidden.
        /// </summary>
        private void SetupWeaponStars()
        {
            weaponStarDefaultPos.Clear();
            for (int i = 0; i < weaponStars.Length; i++)
            {
                if (weaponStars[i] != null)
                {
                    weaponStarDefaultPos.Add(weaponStars[i].transform.localPosition);
                    weaponStars[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Centres the visible stars: fewer stars shift further left, from 1 at -0.20 to 4 at -0.05
        /// in steps of 0.05; 0, 5 and higher give no shift.
        /// </summary>
        private void GetRFKOffsetPosition(int reward, out Vector3 offsetPos)
        {
            offsetPos = Vector3.zero;
            if (reward == 1)
            {
                offsetPos.x = -0.20f;
            }
            else if (reward == 2)
            {
                offsetPos.x = -0.15f;
            }
            else if (reward == 3)
            {
                offsetPos.x = -0.1f;
            }
            else if (reward == 4)
            {
                offsetPos.x = -0.05f;
            }
        }

        /// <summary>
        /// Acts only on a change of state and refreshes before showing so the panel isn't stale;
        /// the WeaponManager setting overrides a request to hide.
        /// </summary>
        public void ShowInfo(bool bShow)
        {
            if (WeaponManager.Instance != null && WeaponManager.Instance.AlwaysShowWeaponSpawnerInfo)
            {
                bShow = true;
            }
            if (weaponInfoGroup != null && weaponInfoGroup.gameObject.activeSelf != bShow)
            {
                weaponInfoGroup.gameObject.SetActive(bShow);

                if (bShow == true)
                {
                    UpdateWeaponInfo();
                }
            }
        }
        #endregion
    }
}

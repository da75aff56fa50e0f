/*
 * Shows the local player's current weapon: its name in two text fields, an icon per weapon set, a
 * star count from RewardManager and an interaction key prompt. It reacts to weapon-change,
 * RFK-change and weapon-interactable events. When no weapon is held, a "find weapon" text replaces
 * the name and icon, and the stars read zero. A real weapon change also triggers the Change
 * animation and, for weapons that belong to a set, sends a PickedUpWeapon network message with
 * that set.
 */
using SELDELOR;
using SELDELOR.Utils;
using SELDELOR.Localisation;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Player;
using ProjectX.Weapons;
using Opsive.ThirdPersonController;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectX.UI.HUD
{
    public class WeaponHUD : MonoBehaviour
    {
        /// <summary>
        /// Static, so one flag switches logging for every WeaponHUD at once.
        /// </summary>
        public static bool debug = false;

        [SerializeField] private TextMeshProUGUI weaponNameText = null;
        [SerializeField] private TextMeshProUGUI weaponNameText2 = null;
        [SerializeField] private UnityEngine.UI.Image weaponIcon = null;
        [SerializeField] private TextMeshProUGUI weaponInteractionKey = null;
        /// <summary>
        /// Used only when starsValue is not assigned; starsValue takes priority in UpdateStars.
        /// </summary>
        [SerializeField] private GameObject[] weaponStars = null;
        [SerializeField] private TextMeshProUGUI starsValue = null;
        [SerializeField] private TextMeshProUGUI findWeaponText = null;
        
        [SerializeField, Header("Weapon Type Images")]
        private Sprite bludgeonIcon = null;
        [SerializeField] private Sprite shootingIcon = null;
        [SerializeField] private Sprite slashingIcon = null;
        [SerializeField] private Sprite stabbingIcon = null;
        [SerializeField] private Sprite fistycuffsIcon = null;

        /// <summary>
        /// Animator parameter hashes, computed once in Awake from the strings below.
        /// </summary>
        private int animAttackHash;
        private int animDefaultHash;
        private int animChangeHash;

        private string animChangeString = "Change";
        private string animAttackString = "Attack"; 
        private string animDefaultString = "Default"; 

        /// <summary>
        /// Starts at None, which matches the find-weapon state Awake sets. A repeated event for the
        /// same weapon is ignored.
        /// </summary>
        private WeaponType currentWeapon = WeaponType.None;
        private Animator animator = null;

        private void Awake()
        {
            if (debug)
            {
                DebugLog.Log(this, "WeaponHUD::Awake - Registering for events.");
            }

            // The Animator is optional; every use below checks it for null.
            this.animator = GetComponent<Animator>();

            animChangeHash = Animator.StringToHash(animChangeString);
            animAttackHash = Animator.StringToHash(animAttackString);
            animDefaultHash = Animator.StringToHash(animDefaultString);


            // The key prompt stays hidden until a WeaponInteractable event reports true.
            weaponInteractionKey.enabled = false;
            EventHandler.RegisterEvent<WeaponType>(Events.GetEventIDString(EventID.LocalPlayerWeaponChanged), OnLocalPlayerWeaponChanged);
            EventHandler.RegisterEvent<List<WeaponSet>>(Events.GetEventIDString(EventID.LocalPlayerRFKChanged), OnLocalPlayerRFKChanged);
            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.WeaponInteractable), OnWeaponInteractable);

            ToggleFindWeaponText(true);
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<WeaponType>(Events.GetEventIDString(EventID.LocalPlayerWeaponChanged), OnLocalPlayerWeaponChanged);
            EventHandler.UnregisterEvent<List<WeaponSet>>(Events.GetEventIDString(EventID.LocalPlayerRFKChanged), OnLocalPlayerRFKChanged);
            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.WeaponInteractable), OnWeaponInteractable);
        }

        /// <summary>
        /// true shows the find text, hides name and icon, and zeroes the stars. false shows name
        /// and icon and sets the icon from currentWeapon, so currentWeapon must be assigned before
        /// this call.
        /// </summary>
        private void ToggleFindWeaponText(bool enable)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("WeaponHUD::ToggleFindWeaponText - Enabled = {0}.", enable));
            }
            weaponNameText.gameObject.SetActive(!enable);
            weaponNameText2.gameObject.SetActive(!enable);
            weaponIcon.gameObject.SetActive(!enable);
            findWeaponText.gameObject.SetActive(enable);

            if (enable)
            {
                UpdateStars(0);
            }
            else
            {
                UpdateWeaponIcon();
            }
        }

        private void OnLocalPlayerWeaponChanged(WeaponType weaponType)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("WeaponHUD::OnLocalPlayerWeaponChanged - Weapon changed to {0}.", weaponType.ToString()));
            }

            // Returning early avoids a repeat animation, network message and star lookup for an
            // unchanged weapon.
            if (currentWeapon == weaponType)
            {
                return;
            }

            currentWeapon = weaponType;
            ToggleFindWeaponText(currentWeapon == WeaponType.None);

            // Runs for None too, filling the hidden name fields with the localised string for
            // "None".
            updateWeaponText();

            WeaponSet currentWeaponSet = Singleton<WeaponManager>.Instance.GetWeaponSet(weaponType);
            if (currentWeaponSet != WeaponSet.None)
            {
                int weaponSet = (int)currentWeaponSet;

                // The pickup message is sent only while this HUD is active in the hierarchy.
                if (this.gameObject.activeInHierarchy)
                {
                    MessageNetworkManager.Instance.ClientSendMessage(NetworkMessageType.PickedUpWeapon, new object[] { weaponSet });
                }
            }

            if(this.animator != null)
            {
                this.animator.SetTrigger(animChangeHash);
            }

            // Stars are updated only when a RewardManager exists and the player has an RFK;
            // otherwise they keep their last value, which is 0 after a change to None.
            if (RewardManager.Instance != null)
            {
                var rfk = RewardManager.Instance.GetRFKForPlayer(PlayerManager.Instance.LocalPlayerID);
                if (rfk != null)
                {
                    int count = RewardManager.Instance.GetRewardForWeapon(PlayerManager.Instance.LocalPlayerID, currentWeapon);
                    UpdateStars(count);
                }
                else if (debug)
                {
                    DebugLog.Log(this, string.Format("No RFK for Weapon changed to {0}.", currentWeapon.ToString()));
                }
            }
        }

        private void OnLocalPlayerRFKChanged(List<WeaponSet> updatedRFK)
        {
            // With no weapon held, RFK updates are ignored so the zero stars stay.
            if (currentWeapon == WeaponType.None)
            {
                return;
            }

            if (debug)
            {
                DebugLog.Log(this, string.Format("OnLocalPlayerRFKChanged: {0}.", currentWeapon.ToString()));
            }

            int count = RewardManager.Instance.GetRewardForWeapon(PlayerManager.Instance.LocalPlayerID, currentWeapon);
            UpdateStars(count);
        }

        private void OnWeaponInteractable(bool enabled)
        {
            // Both the Animator and the key text are needed; if either is missing, the event does
            // nothing.
            if (this.animator != null && this.weaponInteractionKey != null)
            {
                if (enabled)
                {
                    this.weaponInteractionKey.enabled = true;
                    // The Attack and Default states are played directly by hash rather than
                    // through triggers.
                    this.animator.Play(this.animAttackHash);
                }
                else
                {
                    this.weaponInteractionKey.enabled = false;
                    this.animator.Play(this.animDefaultHash);
                }
            }
        }

        private void UpdateWeaponIcon()
        {
            WeaponSet setType = Singleton<WeaponManager>.Instance.GetWeaponSet(currentWeapon);
            // A set outside these five cases, or None, leaves the previous sprite in place.
            if (setType != WeaponSet.None)
            {
                if (setType == WeaponSet.Bludgeon)
                {
                    weaponIcon.sprite = bludgeonIcon;
                }
                else if (setType == WeaponSet.Shooting)
                {
                    weaponIcon.sprite = shootingIcon;
                }
                else if (setType == WeaponSet.Slashing)
                {
                    weaponIcon.sprite = slashingIcon;
                }
                else if (setType == WeaponSet.Stabbing)
                {
                    weaponIcon.sprite = stabbingIcon;
                }
                else if (setType == WeaponSet.Fistycuffs)
                {
                    weaponIcon.sprite = fistycuffsIcon;
                }
            }
        }

        private void UpdateStars(int count)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("WeaponHUD::UpdateStars - Displaying {0} stars.", count));
            }

            if (starsValue != null)
            {
                starsValue.text = string.Format("{0}", count);
            }
            else if (weaponStars != null)
            {
                // e.g. count 2 with five star objects activates the first two; any count above the
                // array length activates all of them.
                for (int i=0; i<weaponStars.Length; i++)
                {
                    weaponStars[i].SetActive(i < count);
                }
            }
        }

        public void updateWeaponText()
        {
            // The weapon enum name is looked up in the "HUD" category, and both name fields
            // receive the same string.
            string localisedString = LocalisationManager.GetLocalisedString(currentWeapon.ToString(), "HUD", true);
            weaponNameText.text = localisedString;
            weaponNameText2.text = localisedString;
        }
    }
}

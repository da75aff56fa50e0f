/*
 * Interactable for a weapon pickup that registers itself with InteractionManager in Awake and
 * relies on an optional WeaponSpawner. Enabling interaction also shows or hides the spawner's
 * info. Highlighting is forced off while the spawner reports the weapon equipped locally.
 */
using ProjectX.Weapons;
using SELDELOR;
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Player;

namespace ProjectX.Interactions
{
    public class WeaponPickupInteractable : XInteractable
    {
        [SerializeField]
        [Tooltip("Weapon Spawner Component")]
        protected WeaponSpawner weaponSpawner = null;

        protected override void Awake()
        {
            base.Awake();

            InteractionManager.Instance.AddWeaponInteractable(this);
        }

        public WeaponSet GetDefaultWeaponSet()
        {
            if ( weaponSpawner != null )
            {
                return weaponSpawner.DefaultWeaponSet;
            }

            // WeaponSet.None is returned when no spawner is assigned.
            return WeaponSet.None;
        }

        public override void EnableInteraction(bool bEnable, uint playerID, string actionOverride = null, bool enableHUDUpdate = true)
        {
            base.EnableInteraction(bEnable, playerID, actionOverride, enableHUDUpdate);

            if ( weaponSpawner != null )
            {
                weaponSpawner.ShowInfo(bEnable);
            }
        }

        /// <summary>
        /// Without a spawner the base highlight is never called, so the highlight stays as it was.
        /// </summary>
        public override void EnableHighlightEffect(bool bEnable, uint playerID)
        {
            if ( weaponSpawner != null )
            {
                // Overrides an enable request into a disable, so an equipped weapon's pickup is
                // un-highlighted.
                if ( weaponSpawner.IsWeaponEquippedLocal() )
                {
                    bEnable = false;
                }

                if ( debug )
                {
                    Debug.LogFormat(gameObject, "EnableHighlightEffect - {0} (player ID: {1})", bEnable, playerID);
                }

                base.EnableHighlightEffect(bEnable, playerID);
            }
        }
    }
}

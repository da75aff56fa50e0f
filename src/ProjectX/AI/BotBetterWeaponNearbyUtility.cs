/*
 * Scores whether a more rewarding weapon pickup sits in one of the sectors the bot belongs to, and
 * stores the first such pickup in the shared outputWeaponObject for later tasks. OnAwake caches
 * the sector, weapon and player components and starts a timer. GetUtility rescans only after more
 * than updateTick seconds have passed and otherwise reuses the cached 0 or 1 result, which it then
 * maps through the inherited curve. Rewards come from RewardManager per player ID and weapon set.
 */
using SELDELOR.AI.Utility;
using ProjectX.CoreGameLoop;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Weapons;
using System.Collections.Generic;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    /// <summary>
    /// A way to score how appropriate trying to find (and getting) a better weapon is.
    /// </summary>
    [TaskDescription("Used to periodically (within limits) determine utility value for proximity of a better weapon to the bot target.")]
    [TaskIcon("{SkinColor}UtilitySelectorIcon.png")]
    [TaskCategory("EMS/Utility")]
    public class BotBetterWeaponNearbyUtility: UtilityAction
    {   
        [Tooltip("The stored weapon reference.")]
        public SharedGameObject outputWeaponObject;

        [Tooltip("Output debug information.")]
        public bool debug = false;

        //private
        private PlayerSector inputPlayerSector;
        private PlayerWeapons playerWeapons;
        private XPlayer player;

        private float currentUtility;

        private float timerStartAt = 0f;

        [Tooltip("How often (in seconds) to check the sector for better weapons.")]
        public float updateTick = 1f;

        public override void OnAwake()
        {
            base.OnAwake();

            inputPlayerSector = Utility.GetComponentForType<PlayerSector>(gameObject);
            if (inputPlayerSector == null)
            {
                Debug.LogError("GetBetterWeaponNearPlayer::OnStart couldn't find sector component on gameObject");
            }

            playerWeapons = Utility.GetComponentForType<PlayerWeapons>(gameObject);
            if (playerWeapons == null)
            {
                Debug.LogError("GetBetterWeaponNearPlayer::OnStart couldn't find playerWeapons component");
            }

            player = Utility.GetComponentForType<XPlayer>(gameObject);
            if (player == null)
            {
                Debug.LogError("GetBetterWeaponNearPlayer::OnStart couldn't find XPlayer component");
            }

            timerStartAt = Time.time;
        }

        public override void OnReset()
        {
            // OnReset clears the cached sector while OnAwake is what fills it, so
            // IsBetterWeaponNearby returns false for as long as it stays null.
            inputPlayerSector = null;
            currentUtility = 0f;
            timerStartAt = Time.time;
        }

        public float CurrentUtility
        {
            get { return currentUtility; }
        }

        public override float GetUtility()
        {
            if (Disabled)
            {
                return 0f;
            }

            // With updateTick 1 and timerStartAt 10, a call at time 10.5 reuses the old
            // currentUtility. The first call after time 11 restarts the timer and rescans.
            if (Time.time - timerStartAt > updateTick) 
            {
                //reset timer
                timerStartAt = Time.time;
                currentUtility = IsBetterWeaponNearby() ? 1f : 0f;
            }
            return GetUtility(currentUtility);
        }

        private float GetUtility(float value)
        {
            base.GetUtility();
            value = value < 0f ? 0f : value;
            return GetUtilityFromCurve(value);
        }

        /// <summary>
        /// Returns true if better weapon in sector
        /// </summary>
        /// <returns></returns>
        public bool IsBetterWeaponNearby()
        {
            // An unassigned shared variable gives nowhere to report a pickup, so the scan is
            // skipped.
            if(outputWeaponObject == null)
            {
                return false;
            }

            if (inputPlayerSector == null || playerWeapons == null || player == null)
            {
                return false;
            }

            // Zero is the baseline when the bot holds no weapon set, so any pickup with a positive
            // reward counts as better.
            int bestPlayerWeaponReward = 0;

            if (playerWeapons.CurrentWeaponSet != WeaponSet.None) //N == no gun
            {
                bestPlayerWeaponReward = RewardManager.Instance.GetRewardForWeapon(player.PlayerID, playerWeapons.CurrentWeaponSet);
            }

            // Each member object of each sector the player belongs to is checked for a weapon
            // pickup component.
            List<SECTR_Sector> sectors = inputPlayerSector.PlayerMember.Sectors;
            for (int i = 0; i < sectors.Count; i++)
            {
                SECTR_Sector s = sectors[i];
                for (int k = 0; k < s.Members.Count; k++)
                {
                    SECTR_Member member = s.Members[k];

                    WeaponPickupInteractable interactable = Utility.GetComponentForType<WeaponPickupInteractable>(member.gameObject);
                    
                    if (interactable != null)
                    {
                        int reward = RewardManager.Instance.GetRewardForWeapon(player.PlayerID, interactable.GetDefaultWeaponSet());
                            
                        // The comparison is strict, so a pickup with the same reward as the
                        // current weapon is ignored. The search stops at the first better pickup,
                        // which is not necessarily the best one.
                        if (reward > bestPlayerWeaponReward)
                        {
                            outputWeaponObject.Value = member.gameObject;

                            if (debug)
                            {
                                Debug.LogFormat(gameObject, "IsBetterWeaponNearby::Found weapon '{0}' with set {1} and reward {2} - current weapon is set {3} and reward {4}", 
                                    member.gameObject.name, interactable.GetDefaultWeaponSet(), reward, playerWeapons.CurrentWeaponSet, bestPlayerWeaponReward);
                            }

                            return true;
                        }
                        
                    }
                }
            }

            // Clearing the output when nothing better is found stops a pickup from an earlier scan
            // from being left in place.
            outputWeaponObject.Value = null;
            return false;
        }
    }
}

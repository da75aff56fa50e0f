/*
 * Searches the weapon pickups in the player's sectors for one that RewardManager scores higher for
 * this player than the weapon set currently held. The sector, weapon and player components are
 * fetched once in OnStart. Each update then scans every sector's members in order, stores the
 * first better pickup's GameObject in the shared output and returns Success; if none is found, it
 * clears the output and returns Failure.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Weapons;
using UnityEngine;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    [TaskCategory("EMS")]
    [TaskDescription("Stores a better weapon from the sector given by the input object. Returns Success.")]
    public class GetBetterWeaponNearPlayer : Action
    {
        [Tooltip("The stored weapon reference.")]
        public SharedGameObject outputWeaponObject;
        [Tooltip("Output debug information")]
        public bool debug = false;
        private PlayerSector inputPlayerSector;
        private PlayerWeapons playerWeapons;
        private XPlayer player;

        public override void OnStart()
        {
            base.OnStart();
            // All three components are looked up on this task's own GameObject. A missing one is
            // logged here and then makes every update return Failure.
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
        }

        // Check nearby weapon pickups for the first weapon worth more than the current one.
        public override TaskStatus OnUpdate()
        {
            // Have to bail early as the behaviour tree may be checking this action even though
            // a shared variable reference might not have been assigned.
            if (outputWeaponObject == null)
            {
                return TaskStatus.Failure;
            }

            if (inputPlayerSector == null || playerWeapons == null || player == null)
            {
                return TaskStatus.Failure; // Bail early; we're pretty much unable to proceed.
            }

            var rewardManager = RewardManager.Instance;
            // The baseline is the reward for the set currently held. A pickup must score strictly
            // higher, so an equal reward does not count as better.
            var currentReward = rewardManager.GetRewardForWeapon(player.PlayerID, playerWeapons.CurrentWeaponSet);

            // Sectors are scanned in list order, and members in order within each sector, so the
            // first better pickup wins rather than the best: against a current reward of 3,
            // pickups scoring 5 and then 8 yield the 5.
            var sectors = inputPlayerSector.PlayerMember.Sectors;
            for (var j = 0; j < sectors.Count; ++j)
            {
                var currentSector = sectors[j];
                for (var i = 0; i < currentSector.Members.Count; ++i)
                {
                    var member = currentSector.Members[i];
                    // Members without a WeaponPickupInteractable are skipped. Each pickup is
                    // scored by the set GetDefaultWeaponSet returns, using the same player ID as
                    // the baseline.
                    var weaponPickup = Utility.GetComponentForType<WeaponPickupInteractable>(member.gameObject);
                    if (weaponPickup != null)
                    {
                        var weaponReward = rewardManager.GetRewardForWeapon(player.PlayerID, weaponPickup.GetDefaultWeaponSet());
                        if (weaponReward > currentReward)
                        {
                            outputWeaponObject.Value = member.gameObject;
                            if (debug) {
                                Debug.LogFormat(outputWeaponObject.Value, "GetBetterWeaponNearPlayer::Found weapon '{0}' with set {1} and reward {2} - current weapon is set {3} and reward {4}", outputWeaponObject.Value.name, weaponPickup.GetDefaultWeaponSet(), weaponReward, playerWeapons.CurrentWeaponSet, currentReward);
                            }
                            return TaskStatus.Success;
                        }
                    }
                }
            }

            // Clearing the output on failure stops a pickup found on an earlier update from
            // staying in the shared variable.
            outputWeaponObject.Value = null;
            if (debug) {
                Debug.LogFormat(gameObject, "GetBetterWeaponNearPlayer::No better weapon found");
            }
            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            outputWeaponObject = null;
            // Reset clears the output and the cached sector but keeps the cached weapons and
            // player components.
            inputPlayerSector = null;
        }
    }
}

/*
 * Conditional that fails when a guard is close to this bot and succeeds otherwise. When
 * GuardMustSeeBot is set, a close guard only counts if it can also see the bot. Each update walks
 * every SECTR sector that the bot's PlayerSector member belongs to. In each sector it checks the
 * members on layer 10 that carry a Guard component, comparing squared distances. The first
 * qualifying guard ends the search with Failure.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Opsive.ThirdPersonController;
using ProjectX.Player;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskDescription("Checks if this bot is within the given range of a guard. Returns Failure if near a guard.")]
    public class IsBotNearGuard : Conditional
    {
        [Tooltip("Maximum distance to search for nearby guards.")]
        public SharedFloat searchDistance;
        [Tooltip("Guard must be able to see bot.")]
        public bool GuardMustSeeBot = true;

        private Transform thisTransform;
        private PlayerSector botSector;

        //
        // Methods
        //

        public override void OnAwake()
        {
            base.OnAwake();

            thisTransform = gameObject.transform;

            botSector = Utility.GetComponentForType<PlayerSector>(gameObject);
            if (botSector == null) {
                Debug.LogError("BotInPlayerSector::OnAwake couldn't find bot sector component");
            }
        }

        public override TaskStatus OnUpdate()
        {
            // Without a PlayerSector there are no sectors to search, so the bot is reported as not
            // near a guard.
            if (botSector == null) {
                return TaskStatus.Success;
            }

            List<SECTR_Sector> sectors = botSector.PlayerMember.Sectors;
            // Squaring once lets each guard be compared by sqrMagnitude without a square root. For
            // example, a search distance of 5 gives 25, so a guard 4 units away (16) is in range
            // and one 6 units away (36) is skipped.
            float distSqr = searchDistance.Value * searchDistance.Value;

            for (int iSec = 0; iSec < sectors.Count; ++iSec) {
                SECTR_Sector sector = sectors[iSec];
                for (int iSecMem = 0; iSecMem < sector.Members.Count; ++iSecMem) {
                    SECTR_Member sectorMember = sector.Members[iSecMem];
                    // The layer test is a cheap filter applied before the component lookup. Only
                    // objects on layer 10 that also have a Guard component are considered.
                    if (sectorMember.gameObject.layer == 10) {
                        Guard guard = Utility.GetComponentForType<Guard>(sectorMember.gameObject);
                        if (guard != null) {
                            float guardDistSqr = (thisTransform.position - sectorMember.transform.position).sqrMagnitude;
                            // A guard at exactly the search distance still counts as near.
                            if (guardDistSqr > distSqr) {
                                continue;
                            }

                            if (GuardMustSeeBot) {
                                // The GuardSight result is used without a null check, so every
                                // in-range guard on this path must carry one.
                                GuardSight guardSight = Utility.GetComponentForType<GuardSight>(sectorMember.gameObject);
                                if (guardSight.CanSeePlayer(gameObject)) {
                                    return TaskStatus.Failure;
                                }
                            } else {
                                return TaskStatus.Failure;
                            }
                        }
                    }
                }
            }

            // Also reached when the bot belongs to no sectors. A guard listed in several sectors
            // is simply checked again in each.
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Clears the shared distance along with the cached references.
            searchDistance = null;

            thisTransform = null;
            botSector = null;
        }
    }
}

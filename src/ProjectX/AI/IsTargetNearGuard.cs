/*
 * Conditional that succeeds when any guard is within searchDistance of the shared target object,
 * and fails otherwise. OnStart caches the target's transform. OnUpdate searches the SECTR sectors
 * that this bot belongs to, not the target's sectors. It checks members on layer 10 that carry a
 * Guard component by their squared distance to the target. Unlike IsBotNearGuard, no sight test is
 * made, and finding a guard yields Success.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using ProjectX.Audio;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskDescription("Checks if target gameobject is within the given range of a guard. Returns Success/Failure.")]
    public class IsTargetNearGuard : Conditional
    {
        [Tooltip("Bot's attack victim.")]
        public SharedGameObject target;
        [Tooltip("Maximum distance to search for nearby guards.")]
        public SharedFloat searchDistance;

        private Transform targetTransform;
        private PlayerSector botSector;


        //
        // Methods
        //

        public override void OnAwake()
        {
            base.OnAwake();

            botSector = Utility.GetComponentForType<PlayerSector>(gameObject);
            if (botSector == null) {
                Debug.LogError("BotInPlayerSector::OnAwake couldn't find bot sector component");
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            // The target is read only at start; if the shared variable changes mid-run, OnUpdate
            // keeps measuring from the transform captured here.
            if (target == null || target.Value == null) {
                Debug.LogFormat(gameObject, "Bot pre-attack: target is null.");
                targetTransform = null;
                return;
            }

            targetTransform = target.Value.transform;
        }

        public override TaskStatus OnUpdate()
        {
            // A missing target or sector component fails, meaning no guard is reported near.
            if (targetTransform == null || botSector == null) {
                return TaskStatus.Failure;
            }

            List<SECTR_Sector> sectors = botSector.PlayerMember.Sectors;
            // Comparing squared values avoids a square root. With a distance of 3 the limit is 9,
            // so a guard 2.5 units from the target (6.25) matches.
            float distSqr = searchDistance.Value * searchDistance.Value;

            for (int iSec = 0; iSec < sectors.Count; ++iSec) {
                SECTR_Sector sector = sectors[iSec];
                for (int iSecMem = 0; iSecMem < sector.Members.Count; ++iSecMem) {
                    SECTR_Member sectorMember = sector.Members[iSecMem];
                    if (sectorMember.gameObject.layer == 10) {
                        Guard guard = Utility.GetComponentForType<Guard>(sectorMember.gameObject);
                        if (guard != null) {
                            float guardDistSqr = (targetTransform.position - sectorMember.transform.position).sqrMagnitude;
                            // A guard at exactly the search distance counts as near. Guards beyond
                            // it are skipped so that later members can still match.
                            if (guardDistSqr > distSqr) {
                                continue;
                            }
                            return TaskStatus.Success;
                        }
                    }
                }
            }

            // Also reached when the bot is in no sectors, or when the only nearby guards sit in
            // sectors the bot is not part of.
            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            target = null;
            searchDistance = null;

            targetTransform = null;
            botSector = null;
        }
    }
}

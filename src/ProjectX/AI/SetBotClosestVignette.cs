/*
 * Behavior Designer action that finds the nearest usable vignette and outputs it together with a
 * position inside it. It scans every member of every sector the bot's PlayerSector belongs to. It
 * skips members without a VignetteInteractable, full vignettes, and those more than 3 units above
 * or below the bot, keeping the one with the smallest squared distance. On failure the target
 * output is cleared but the position output keeps its old value.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using UnityEngine;
using ProjectX.Player;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [RequireComponent (typeof(BotPathHelper))]
    [RequireComponent (typeof(PlayerSector))]
    public class SetBotClosestVignette : Action
    {
        [Tooltip("Set target to seek.")]
        [RequiredField]
        public SharedGameObject OutSeekTarget;

        [Tooltip("Set target vignette offset position to seek.")]
        [RequiredField]
        public SharedVector3 OutSeekTargetPosition;

        /// <summary>
        /// Cached in OnStart. While it is null, every update clears the target and fails.
        /// </summary>
        PlayerSector inputPlayerSector;

        public override void OnStart()
        {
            base.OnStart();

            inputPlayerSector = Utility.GetComponentForType<PlayerSector>(gameObject);
            if (inputPlayerSector == null)
            {
                Debug.LogError("SetBotClosestVignette::OnStart couldn't find sector component on gameObject");
            }
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            if (inputPlayerSector == null)
            {
                OutSeekTarget.Value = null;
                return TaskStatus.Failure;
            }

            VignetteInteractable closestVignette = null;
            // Starts at the largest float, so the first eligible vignette always wins the first
            // comparison.
            float sqrClosestDistance = float.MaxValue;//sqrDist
            var sect_list = inputPlayerSector.PlayerMember.Sectors;
            for (int s = 0; s < sect_list.Count; ++s)
            {
                var sector = sect_list[s];
                var members_list = sector.Members;
                for (int m = 0; m < members_list.Count; ++m)
                {
                    var member = members_list[m];
                    var vignette_component = Utility.GetComponentForType<VignetteInteractable>(member.gameObject);
                    if (vignette_component != null)//it's a vignette
                    {
                        if(vignette_component.IsFull())
                        {
                            continue;
                        }

                        var direction = member.transform.position - transform.position;
                        // The height filter looks at the vertical offset alone. A vignette 4 units
                        // above is skipped even if it is only 1 unit away horizontally.
                        if(Mathf.Abs(direction.y) > 3)
                        {
                            continue; //more then some units meters deltaY so we dont use it...
                        }
                        // Strict less-than keeps the earlier vignette when two are equally far.
                        if (direction.sqrMagnitude < sqrClosestDistance)//sqrdistance
                        {
                            sqrClosestDistance = direction.sqrMagnitude;
                            closestVignette = vignette_component;
                        }
                    }
                }
            }

            if(closestVignette != null)
            {
                OutSeekTarget.Value = closestVignette.gameObject;
                OutSeekTargetPosition.Value = closestVignette.GetRandomPositionWithinVignette();
                return TaskStatus.Success;
            }

            OutSeekTarget.Value = null;
            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            base.OnReset();
            OutSeekTarget = null;
            OutSeekTargetPosition = null;
        }
    }
}

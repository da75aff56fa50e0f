/*
 * Behavior Designer action that chooses a vignette for the bot and outputs it along with a
 * position inside it. It first selects a sector list: the bot's own sectors when IsAvoidingHunter
 * is set, the target's sectors when UseVignetteInTargetSector is set, and none otherwise. It makes
 * up to ten random InteractionManager draws based on that list. If those yield nothing, it makes
 * up to ten more around the bot, using the same-floor chance and preferred range. A sector lookup
 * failure clears the target output, while finding no vignette leaves both outputs unchanged.
 */
using System.Collections.Generic;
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
    [RequireComponent (typeof(PlayerSector))]
    [RequireComponent (typeof(BotPathHelper))]
    public class SetBotVignette : Action
    {
        [Tooltip("Select vignette in target's sector.")]
        public bool UseVignetteInTargetSector;

        [Tooltip("Set chance of selecting vignette on same floor.")]
        public int UseChanceOfVignetteOnSameFloor;

        [Tooltip("Target GameObject.")]
        public SharedGameObject TargetGO;

        [Tooltip("If requesting vignette from sector, set preferred range from vignettes to target.")]
        [Space]
        public float PreferredVignetteRange;

        [Tooltip("Should we avoid known hunter in proximity.")]
        public SharedBool IsAvoidingHunter;

        [Tooltip("Set target vignette to seek.")]
        [RequiredField]
        public SharedGameObject OutSeekTarget;

        [Tooltip("Set target vignette offset position to seek.")]
        [RequiredField]
        public SharedVector3 OutSeekTargetPosition;

        public override void OnStart()
        {
            base.OnStart();
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            VignetteInteractable cmpVignetteInteractable = null;
            // Counter shared by the retry loops. It is reset before the fallback, so each loop
            // gets its own ten attempts.
            int getVignetteTries = 0;

            // Stays null when neither flag is set, and then only the fallback search runs.
            List<SECTR_Sector> sectorsList = null;
            // Read without a null check, so IsAvoidingHunter must be bound.
            if (IsAvoidingHunter.Value)
            {
                var playerGO = gameObject;
                var playerSector = Utility.GetComponentForType<PlayerSector>(playerGO);
                if (playerSector == null)
                {
                    Debug.LogError("SetBotVignette::OnUpdate couldn't find bot PlayerSector component");
                    // This clears the shared variable's value; the reference itself is kept.
                    OutSeekTarget.Value = null;

                    return TaskStatus.Failure;
                }
                sectorsList = playerSector.PlayerMember.Sectors;
                if (sectorsList == null || sectorsList.Count == 0)
                {
                    Debug.LogError("SetBotVignette::OnUpdate couldn't find bot target sectors or target sectors list is empty");
                    OutSeekTarget.Value = null;

                    return TaskStatus.Failure;
                }

            }
            else
            {
                if (UseVignetteInTargetSector)
                {
                    var playerSector = Utility.GetComponentForType<PlayerSector>(TargetGO.Value);
                    if (playerSector == null)
                    {
                        Debug.LogError("SetBotVignette::OnUpdate couldn't find bot PlayerSector component");
                        OutSeekTarget.Value = null;

                        return TaskStatus.Failure;
                    }
                    sectorsList = playerSector.PlayerMember.Sectors;
                    if (sectorsList == null || sectorsList.Count == 0)
                    {
                        Debug.LogError("SetBotVignette::OnUpdate couldn't find bot target sectors or target sectors list is empty");
                        OutSeekTarget.Value = null;

                        return TaskStatus.Failure;
                    }
                }
            }

            if (IsAvoidingHunter.Value)
            {
                // The post-increment tests the old count, so draws happen while it is 0 through 9,
                // at most ten in total. A sector index is drawn afresh on each try.
                while (getVignetteTries++ < 10 && cmpVignetteInteractable == null)
                {
                    // Hunter avoidance asks for a vignette from sectors adjacent to a randomly
                    // chosen sector of the bot's.
                    cmpVignetteInteractable = InteractionManager.Instance.GetRandomVignetteFromAdjacentSectors(sectorsList[Random.Range(0, sectorsList.Count)]);
                }
            }
            else
            {
                if (UseVignetteInTargetSector)
                {
                    while (getVignetteTries++ < 10 && cmpVignetteInteractable == null)
                    {
                        cmpVignetteInteractable = InteractionManager.Instance.GetRandomVignette(sectorsList[Random.Range(0, sectorsList.Count)], TargetGO.Value, PreferredVignetteRange, false);
                    }
                }
            }
            // Also reached when the sector-based draws ran but all returned null, so every path
            // can fall back to a search around the bot.
            if (cmpVignetteInteractable == null)
            {
                getVignetteTries = 0;
                while (getVignetteTries++ < 10 && cmpVignetteInteractable == null)
                {
                    if (PreferredVignetteRange > 0f)
                    {
                        cmpVignetteInteractable = InteractionManager.Instance.GetRandomVignette(gameObject, UseChanceOfVignetteOnSameFloor, PreferredVignetteRange);
                    }
                    else
                    {
                        cmpVignetteInteractable = InteractionManager.Instance.GetRandomVignette(gameObject, UseChanceOfVignetteOnSameFloor, 0f);
                    }
                }
            }

            // Checked only after the search, so the draws above still run even when the output
            // variable is unbound.
            if (OutSeekTarget == null)
            {
                Debug.LogErrorFormat(gameObject, "SetBotVignette::OnUpdate {0} has null OutSeekTarget in {1}", gameObject.name, FriendlyName);
                return TaskStatus.Failure;
            }
            if (cmpVignetteInteractable == null)
            {
                Debug.LogError("SetBotVignette::OnUpdate random vignette not found.");
                return TaskStatus.Failure;
            }
            OutSeekTarget.Value = cmpVignetteInteractable.gameObject;
            OutSeekTargetPosition.Value = cmpVignetteInteractable.GetRandomPositionWithinVignette();

            return TaskStatus.Success;
        }

        /// <summary>
        /// UseChanceOfVignetteOnSameFloor is not reset here and keeps its value.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            IsAvoidingHunter = null;
            TargetGO = null;
            OutSeekTarget = null;
            OutSeekTargetPosition = null;
            UseVignetteInTargetSector = false;
            PreferredVignetteRange = 0f;
        }
    }
}

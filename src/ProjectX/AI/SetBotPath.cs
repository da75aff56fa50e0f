/*
 * Behavior Designer action that sends the bot toward a target object or position through
 * BotPathHelper. On the first update after start it shuffles nav mesh area costs using the
 * PathwayHelper on the bot's first sector, sets the target and returns Running. Later updates
 * return Running until IsPathAvailable is true, then succeed. The hasBotUpdateStarted flag
 * separates the two phases and is cleared on start and on success.
 */
using SELDELOR.AI.Pathing;
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using ProjectX.Player;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [RequireComponent(typeof(BotPathHelper))]
    [RequireComponent(typeof(PlayerSector))]
    public class SetBotPath : Action
    {
        [Tooltip("Seek destination-object")]
        public SharedGameObject SeekTarget;

        [Tooltip("Seek destination-position")]
        public SharedVector3 SeekVector3;

        BotPathHelper botPathHelper;
        PlayerSector playerSector;

        /// <summary>
        /// False means the next update issues the target. True means it only polls the path helper.
        /// </summary>
        bool hasBotUpdateStarted;

        public override void OnAwake()
        {
            base.OnAwake();
            botPathHelper = GetComponent<BotPathHelper>();
            playerSector = GetComponent<PlayerSector>();
            hasBotUpdateStarted = false;
        }

        public override void OnStart()
        {
            base.OnStart();
            hasBotUpdateStarted = false;
            if (SeekTarget == null && SeekVector3 == null)
            {
                Debug.LogFormat(gameObject, "Bot / NPC target not set.");
            }
        }


        public override TaskStatus OnUpdate()
        {
            if (SeekTarget == null && SeekVector3 == null)
            {
                return TaskStatus.Failure;
            }

            if (!hasBotUpdateStarted)
            {
                if (botPathHelper == null)
                {
                    Debug.Log("BOT / NPC path helper not found.");
                    return TaskStatus.Failure;
                }

                // Only the first sector is used for area costs. If it lacks a PathwayHelper, the
                // costs stay as they are and the target is still set.
                var sect_list = playerSector.PlayerMember.Sectors;
                if (sect_list != null && sect_list.Count > 0)
                {
                    var pathway_component = sect_list[0].GetComponent<PathwayHelper>();
                    if (pathway_component == null)
                    {
                        Debug.LogFormat(sect_list[0].gameObject, "Pathway object ({0}) is missing PathwayHelper script.", sect_list[0].name);
                    }
                    else
                    {
                        var cost_list = pathway_component.GetNavmeshAreaIndexes();
                        botPathHelper.ShuffleNavMeshAreaCosts(cost_list);

                    }

                }

                // The object target takes priority. The position is used when the object variable
                // is unbound or holds nothing.
                if (SeekTarget != null && SeekTarget.Value != null)
                {
                    botPathHelper.OnSetTarget(SeekTarget.Value.transform.position);

                }
                else
                {
                    botPathHelper.OnSetTarget(SeekVector3.Value);
                }

                hasBotUpdateStarted = true;
                return TaskStatus.Running;
            }
            else
            {
                // Polls until the helper reports a path. Clearing the flag on success makes the
                // next run set a new target.
                if (!botPathHelper.IsPathAvailable)
                {
                    return TaskStatus.Running;
                }
                hasBotUpdateStarted = false;
                return TaskStatus.Success;
            }
        }

        /// <summary>
        /// Only SeekTarget is cleared. SeekVector3 and the cached components keep their values.
        /// </summary>
        public override void OnReset()
        {
            SeekTarget = null;
        }
    }
} // namespace ProjectX.AI

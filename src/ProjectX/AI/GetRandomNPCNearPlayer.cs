/*
 * Behavior Designer action that picks an NPC near a given player and stores it in a shared game
 * object. It reads the input player's PlayerSector and walks the sectors that player belongs to,
 * then each sector's members, starting both walks at random offsets. It returns the first member
 * that is on layer 10, has no Guard component and lies within maxNPCDistance. If nothing matches,
 * the output is cleared and the task fails.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using ProjectX.Player;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [TaskDescription("Stores a random NPC from the sector given by the input object. Returns Success.")]
    public class GetRandomNPCNearPlayer : Action
    {
        [Tooltip("The input player to look for nearby NPCs from.")]
        public SharedGameObject inputPlayerObject;

        [Tooltip("Maximum distance that random NPC can be from the input player.")]
        public SharedFloat maxNPCDistance;

        [Tooltip("The stored NPC reference.")]
        public SharedGameObject outputNPCObject;

        /// <summary>
        /// Looked up again on every update. It is only kept as a field between calls.
        /// </summary>
        PlayerSector inputPlayerSector;

        public override TaskStatus OnUpdate()
        {
            if(inputPlayerObject == null || outputNPCObject == null)
            {
                return TaskStatus.Failure;
            }

            if(inputPlayerObject.Value == null)
            {
                return TaskStatus.Failure;
            }

            inputPlayerSector = Utility.GetComponentForType<PlayerSector>(inputPlayerObject.Value);
            if(inputPlayerSector == null)
            {
                Debug.LogError("GetRandomNPCNearPlayer::OnUpdate couldn't find sector component on inputPlayerObject");
                return TaskStatus.Failure;
            }

            var sect_list = inputPlayerSector.PlayerMember.Sectors;
            // Squared limit, so candidates can be compared with SqrMagnitude without a square
            // root. A distance of 5 gives 25.
            float sqrMaxDistance = maxNPCDistance.Value * maxNPCDistance.Value;
            // The offset is taken modulo the list count, so every sector is still visited exactly
            // once. With 3 sectors and randStart 7, the walk visits indices 1, 2, 0. An empty list
            // skips the loop, so no modulo by zero happens.
            int randStart = Random.Range(0, 10000);
            for(int s = 0; s < sect_list.Count; ++s)
            {
                var sector = sect_list[(s + randStart) % sect_list.Count];

                var members_list = sector.Members;
                int randMemStart = Random.Range(0, 10000);
                for(int m = 0; m < members_list.Count; ++m)
                {
                    var member = members_list[(m + randMemStart) % members_list.Count];
                    // Only members on layer 10 are candidates. Members with a Guard component are
                    // then excluded as well.
                    if(member.gameObject.layer == 10)
                    {
                        var guard_component = Utility.GetComponentForType<Guard>(member.gameObject);
                        if(guard_component == null) //it's not a Guard
                        {
                            var dist = Vector3.SqrMagnitude(inputPlayerObject.Value.transform.position - member.transform.position);
                            if (dist <= sqrMaxDistance)
                            {
                                outputNPCObject.Value = member.gameObject;
                                return TaskStatus.Success;
                            }
                        }
                    }
                }
            }

            // Cleared so the shared variable does not keep an NPC from an earlier successful run.
            outputNPCObject.Value = null;
            return TaskStatus.Failure;
        }

        public override void OnReset()
        {
            inputPlayerObject = null;
            maxNPCDistance = null;
            outputNPCObject = null;
            inputPlayerSector = null;
        }
    }
}

/*
 * Behavior Designer action that computes a point for a bot to walk to before using a weapon
 * spawner and writes it to a shared Vector3. It fails with an error log when no spawner is set.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX/Interactions")]
    [TaskDescription("Gets an appropriate point on the nav mesh to move towards to use this weapon spawner.")]
    public class GetWeaponSpawnerSeekPosition : Action
    {
        [RequiredField]
        public SharedGameObject weaponSpawner;
        [RequiredField]
        public SharedVector3 outSeekPosition;

        public override TaskStatus OnUpdate()
        {
            if(weaponSpawner == null || weaponSpawner.Value == null)
            {
                Debug.LogErrorFormat(gameObject, "GetWeaponSpawnerSeekPosition::OnUpdate - {0} trying to seek to null spawner", gameObject.name);
                return TaskStatus.Failure;
            }

            var spawner_transform = weaponSpawner.Value.transform;
            // Half a unit in front of the spawner along its forward axis and one unit below its
            // origin. A spawner at (0, 1, 0) facing +Z gives (0, 0, 0.5).
            outSeekPosition.Value = (spawner_transform.position + spawner_transform.forward * 0.5f) - new Vector3(0f, 1f, 0f);
            return TaskStatus.Success;
        }
    }

}

/*
 * Turns this object to face the local player's camera each frame, while keeping the pre-turn
 * rotation of any locked axis. The camera transform is looked up lazily through PlayerManager and
 * cached once found. Until a local player with an XPlayerCamera exists, Update does nothing.
 */
using SELDELOR.Utils;
using ProjectX.Player;
using UnityEngine;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;

namespace ProjectX.UI
{
    public class BillboardToLocalPlayer : MonoBehaviour
    {
        [Tooltip("Should rotation be prevented on the y-axis?")]
        [SerializeField]
        private bool lockY = false;
        [SerializeField]
        [Tooltip("Should rotation be prevented on the x-axis?")]
        private bool lockX = true;
        [SerializeField]
        [Tooltip("Should rotation be prevented on the z-axis?")]
        private bool lockZ = true;

        private Transform _localPlayerCamera = null;
        private Vector3 previousRot;

        private Transform LocalPlayerCamera
        {
            get
            {
                // The lookup retries on every access while nothing is cached, so a local player
                // that spawns later is still picked up.
                if (_localPlayerCamera == null && PlayerManager.Instance != null)
                {
                    XPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
                    if (localPlayer != null)
                    {
                        XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(localPlayer.gameObject);
                        if(playerCamera)
                        {
                            _localPlayerCamera = playerCamera.PlayerCamera.transform;
                        }
                    }
                }
                return _localPlayerCamera;
            }
        }
        private void Update()
        {
            if (LocalPlayerCamera != null)
            {
                previousRot = transform.rotation.eulerAngles;
                transform.LookAt(LocalPlayerCamera);

                if (lockX || lockY || lockZ)
                {
                    // The old and new Euler angles are mixed per axis. Example: with the default x
                    // and z locks, a LookAt result of (20, 90, 0) after a previous (0, 45, 0)
                    // becomes (0, 90, 0), so the object turns only about y.
                    var rotRes = transform.rotation.eulerAngles;
                    rotRes.x = lockX ? previousRot.x : rotRes.x;
                    rotRes.y = lockY ? previousRot.y : rotRes.y;
                    rotRes.z = lockZ ? previousRot.z : rotRes.z;
                    transform.rotation = Quaternion.Euler(rotRes);
                }
            }
        }
    }
}

/*
 * On an active network client, sends the camera's world yaw in degrees as the
 * UpdateLocalPlayerFaceDirection event whenever it differs by at least 1 degree from the last yaw
 * sent; prevY starts at 0.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using UnityEngine.Events;

namespace ProjectX
{
	namespace Camera
	{

		public class CameraRotationTracker : MonoBehaviour {

			const float minRotationChange = 1.0f;
			float prevY = 0.0f;

			void Update()
			{
				if (!UnityEngine.Networking.NetworkClient.active) {
					return;
				}

				float y = transform.rotation.eulerAngles.y;

				if (Mathf.Abs (y - prevY) >= minRotationChange) {
					EventHandler.ExecuteEvent<float> (ProjectX.EventSystem.Events.GetEventIDString (ProjectX.EventSystem.EventID.UpdateLocalPlayerFaceDirection), y);

					prevY = y;
				}
			}
		}
	}
}

/*
 * Camera modes, and a raycast hit stored with its camera and target distances.
 */
using UnityEngine;

namespace SELDELOR.ThirdPersonCamera
{
	public enum CameraMode
	{
		Always,
		Hold
	}

	public struct RayCastWithMags
	{
		public RaycastHit hit;
		public float distanceFromCamera;
		public float distanceFromTarget;
	}

}

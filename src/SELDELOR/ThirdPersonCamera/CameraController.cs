using UnityEngine;

namespace SELDELOR.ThirdPersonCamera
{
	/// <summary>
	/// Keeps the camera it sits on behind its target. Each LateUpdate the camera is placed
	/// desiredDistance back along its own forward from the look point (the target's position plus
	/// offsetVector), so FreeForm turning the camera orbits it around the target. The camera is
	/// pulled in when geometry hides the target (occlusionCheck) or when it would go into
	/// geometry (unless disableCollision).
	/// </summary>
	public class CameraController : MonoBehaviour
	{
		[Tooltip("Offset from the target's position to the point the camera looks at.")]
		public Vector3					offsetVector		= new Vector3(0.0f, 1.6f, 0.0f);
		[Tooltip("Distance the camera keeps from the look point when nothing is in the way.")]
		public float					desiredDistance		= 3.0f;
		[Tooltip("Pull the camera in front of geometry that hides the target.")]
		public bool						occlusionCheck		= true;
		[Tooltip("Let the camera pass through geometry.")]
		public bool						disableCollision	= false;
		[Tooltip("Layers that block the camera.")]
		public LayerMask				collisionLayers		= ~0;
		[Tooltip("Radius of the camera used for the collision check.")]
		public float					collisionRadius		= 0.2f;
		[Tooltip("Distance kept between the camera and a surface it is pulled in front of.")]
		public float					collisionOffset		= 0.1f;

		private Transform				target				= null;
		private bool					updateOffsetTransform = true;

		/// <summary>
		/// While true the look point is the target's position plus offsetVector; while false it
		/// is the target's position itself (a ragdoll the camera follows directly).
		/// </summary>
		public bool UpdateOffsetTranform
		{
			get { return updateOffsetTransform; }
			set { updateOffsetTransform = value; }
		}

		/// <summary>
		/// Sets the transform the camera follows; null leaves the camera where it is.
		/// </summary>
		public void SetTarget(Transform newTarget)
		{
			target = newTarget;
		}

		void LateUpdate()
		{
			if (target == null)
				return;

			Vector3 lookPoint = target.position;
			if (updateOffsetTransform)
				lookPoint += offsetVector;

			Vector3 back = -transform.forward;
			float distance = desiredDistance;

			if (occlusionCheck)
				distance = Mathf.Min(distance, ClosestHit(Physics.RaycastAll(lookPoint, back, desiredDistance, collisionLayers, QueryTriggerInteraction.Ignore)));

			if (!disableCollision)
				distance = Mathf.Min(distance, ClosestHit(Physics.SphereCastAll(lookPoint, collisionRadius, back, desiredDistance, collisionLayers, QueryTriggerInteraction.Ignore)));

			transform.position = lookPoint + back * distance;
		}

		/// <summary>
		/// The distance to keep for the nearest hit that is not part of the target, or
		/// desiredDistance when there is none.
		/// </summary>
		float ClosestHit(RaycastHit[] hits)
		{
			float closest = desiredDistance;
			foreach (RaycastHit hit in hits)
			{
				if (hit.transform != null && (hit.transform == target || hit.transform.IsChildOf(target)))
					continue;

				closest = Mathf.Min(closest, Mathf.Max(0.0f, hit.distance - collisionOffset));
			}
			return closest;
		}
	}
}

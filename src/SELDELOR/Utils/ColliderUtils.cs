/*
 * Picks random points inside Box or Sphere colliders by sampling in the collider's local space,
 * adding its center, and converting to world space through its transform.
 * GetRandomPositionInCollider dispatches on the runtime type; another collider type yields its
 * transform position and null yields Vector3.zero, each with an error log. With useY false the
 * local y is zero, which puts the point on the plane of the collider's center.
 */
using System;
using UnityEngine;

namespace SELDELOR.Utils 
{
	public static class ColliderUtils 
	{
		public static Vector3 GetRandomPositionInCollider(Collider aCollider, bool useY = true)
		{
			if (aCollider != null)
			{
				if (aCollider is BoxCollider)
				{
					return GetRandomPositionInBoxCollider((BoxCollider)aCollider, useY);
				} 
				else if (aCollider is SphereCollider) 
				{
					return GetRandomPositionInSphereCollider((SphereCollider)aCollider, useY);
				}
				else
				{
					Debug.LogErrorFormat (aCollider.gameObject, "ColliderUtils::GetRandomPositionInCollider - {0} is an unhandled type of collider (only BoxColliders and SphereColliders supported at present)", aCollider.name);
					return aCollider.transform.position;
				}
			}
			else 
			{
				Debug.LogError ("ColliderUtils::GetRandomPositionInCollider - Cannot get a position within null collider!");
			}

			return Vector3.zero;
		}

		public static Vector3 GetRandomPositionInBoxCollider(BoxCollider boxCollider, bool useY = true)
		{
			if (boxCollider == null) 
			{
				Debug.LogError ("ColliderUtils::GetRandomPositionInBoxCollider - Cannot get a position within null collider!");
				return Vector3.zero;
			}

			// Each axis is uniform over half the size either side of zero, so a box of size
			// (4,2,6) gives x in [-2,2] and z in [-3,3] before the center is added.
			Vector3 localPosition = new Vector3(UnityEngine.Random.Range(-(boxCollider.size.x / 2f), boxCollider.size.x / 2f), 0, UnityEngine.Random.Range (-(boxCollider.size.z / 2f), boxCollider.size.z / 2f));

			if (useY)
				localPosition.y = UnityEngine.Random.Range(-(boxCollider.size.y / 2f), boxCollider.size.y / 2f);

			localPosition += boxCollider.center;

			// TransformPoint applies the object's scale, rotation and position, so size and center
			// stay in collider-local units.
			return boxCollider.transform.TransformPoint (localPosition);
		}

		public static Vector3 GetRandomPositionInSphereCollider(SphereCollider sphereCollider, bool useY = true)
		{
			if (sphereCollider == null) 
			{
				Debug.LogError ("ColliderUtils::GetRandomPositionInSphereCollider - Cannot get a position within null collider!");
				return Vector3.zero;
			}

			bool ok = false;
			int loopCount = 100;

			Vector3 localPos = Vector3.zero;

			while(ok == false)
			{
				// Rejection sampling: each draw is uniform in the cube around the sphere, and only
				// points inside it are kept, giving an even spread over the sphere's volume.
				localPos.Set(UnityEngine.Random.Range(-sphereCollider.radius, sphereCollider.radius), UnityEngine.Random.Range(-sphereCollider.radius, sphereCollider.radius), UnityEngine.Random.Range(-sphereCollider.radius, sphereCollider.radius));

				// About 52% (π/6) of cube draws land inside, so 100 rejections in a row almost
				// never happen; if they do, the local centre is used.
				ok = localPos.sqrMagnitude <= sphereCollider.radius*sphereCollider.radius;

				if (!ok) 
				{
					loopCount--;

					if (loopCount <= 0) 
					{
						Debug.LogErrorFormat("ColliderUtils::GetRandomPositionInSphereCollider - Failed to get position inside sphere of radius {0} after 100 attempts! Something has gone horribly wrong.", sphereCollider.radius);
						localPos = Vector3.zero;
						break;
					}
				}
			}

			// Y is cleared after a point is accepted, which flattens it onto the disc through the
			// centre. Points on that disc are denser toward the middle than a uniform spread would
			// be.
			if (!useY)
				localPos.y = 0;

			localPos += sphereCollider.center;

			return sphereCollider.transform.TransformPoint(localPos);
		}
	}
}

using UnityEngine;


namespace SELDELOR.Utils 
{
	public static class CameraUtils 
	{
		public static bool debugRays = false;
		public static float debugRayDuration = 0.1f;

		/// <summary>
		/// A maxDistance of zero or less means no depth limit.
		/// </summary>
		public static bool IsPositionVisibleToCamera(Camera cam, Transform pos, float maxDistance = -1)
		{
			return IsPositionVisibleToCamera (cam, pos.position, maxDistance);
		}

		public static bool IsPositionVisibleToCamera(Camera cam, Vector3 pos, float maxDistance = -1)
		{
			if (cam == null) 
			{
				Debug.LogWarning ("Null camera passed to IsPositionVisibleToCamera.");
				return false;
			}

			Vector3 screenPoint;
			return IsPositionOnScreen (cam, pos, out screenPoint, maxDistance);
		}

		public static bool IsPositionVisibleToCamera(Camera cam, Vector3 pos, out Vector3 screenPos, float maxDistance = -1)
		{
			return IsPositionOnScreen (cam, pos, out screenPos, maxDistance);
		}

		static bool IsPositionOnScreen(Camera cam, Vector3 pos, out Vector3 screenPos, float maxDistance)
		{
			bool isVisible = false;

			screenPos = cam.WorldToScreenPoint (pos);

			// z is the depth along the camera's forward axis, and a negative value means the point
			// is behind the camera.
			if (screenPos.z >= 0)
			{
				if (maxDistance <= 0 || screenPos.z <= maxDistance)
				{
					float width = cam.pixelWidth;
					float height = cam.pixelHeight;

					// The bounds are strict, so points exactly on a screen edge count as off
					// screen.
					if (screenPos.x > 0 && screenPos.x < width && screenPos.y > 0 && screenPos.y < height) 
					{
						isVisible = true;
					}
				}
			}

			return isVisible;
		}

		/// <summary>
		/// Returns the squared pixel distance, or float.MaxValue when the point is behind the
		/// camera or off screen.
		/// </summary>
		public static float GetDistanceFromScreenCenter(Camera cam, Vector3 pos)
		{
			float lDistance = float.MaxValue;

			Vector3 lScreenPos = cam.WorldToScreenPoint (pos);

			if (lScreenPos.z >= 0)
			{
				float width = cam.pixelWidth;
				float height = cam.pixelHeight;

				if (lScreenPos.x > 0 && lScreenPos.x < width && lScreenPos.y > 0 && lScreenPos.y < height) 
				{
					Vector3 screenCentre = new Vector3(width / 2f, height / 2f, lScreenPos.z);

					// screenCentre takes the point's z, so the point's depth is not part of the result. On a
					// 1920x1080 screen the centre is (960,540), and a point at (1060,540,10)
					// gives 100² = 10000.
					lDistance = (screenCentre - lScreenPos).sqrMagnitude;
				}
			}

			return lDistance;
		}

		public static bool CheckLineOfSight(Vector3 start, Vector3 end, Collider expectedHit, LayerMask mask, bool includeTriggers = false)
		{
			RaycastHit hitInfo;
			return CheckLineOfSight (start, end, expectedHit, mask, out hitInfo, includeTriggers);
		}

		/// <summary>
		/// Returns true when the first collider on the segment is expectedHit, or when nothing is
		/// hit and expectedHit is null. Debug colours: green is clear, red runs up to a blocker,
		/// yellow runs past it.
		/// </summary>
		public static bool CheckLineOfSight(Vector3 start, Vector3 end, Collider expectedHit, LayerMask mask, out RaycastHit hitInfo, bool includeTriggers = false)
		{
			// Linecast reports the hit closest to start, so anything in front of expectedHit
			// blocks the line.
			if(Physics.Linecast(start, end, out hitInfo, mask, includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore))
			{
				if(hitInfo.collider == expectedHit)
				{
					if(debugRays)
						Debug.DrawLine(start, end, Color.green, debugRayDuration);

					return true;
				}
				else
				{
					if(debugRays)
					{
						Debug.DrawLine(start, hitInfo.point, Color.red, debugRayDuration);
						Debug.DrawLine(hitInfo.point, end, Color.yellow, debugRayDuration);
					}
				}
			}
			else 
			{
				if(expectedHit == null)
				{
					if (debugRays)
						Debug.DrawLine (start, end, Color.green, debugRayDuration);

					return true;
				}
				else
				{
					if(debugRays)
						Debug.DrawLine(start, end, Color.red, debugRayDuration);
				}
			}

			return false;
		}

		// Convert the world position to canvas' local position
		public static Vector3 WorldToCanvasPosition(RectTransform canvas, Camera camera, Vector3 position, out bool onScreen, float screenPercentage = 1f)
		{
			//Vector position (percentage from 0 to 1) considering camera size.
			//For example (0,0) is lower left, middle is (0.5,0.5)
			Vector3 temp = camera.WorldToViewportPoint(position);
			// Values below 0.01 would shrink the visible window past the viewport, so they are
			// clamped. With 0.9, onScreen needs x and y between 0.1 and 0.9.
			screenPercentage = Mathf.Clamp(screenPercentage, 0.01f, 1f);
			onScreen = true;

			if (temp.x < 1f - screenPercentage || temp.x > screenPercentage || temp.y < 1f - screenPercentage || temp.y > screenPercentage || temp.z < 0)
				onScreen = false;

			//Calculate position considering our percentage, using our canvas size
			//So if canvas size is (1100,500), and percentage is (0.5,0.5), current value will be (550,250)
			temp.x *= canvas.sizeDelta.x;
			temp.y *= canvas.sizeDelta.y;

			//The result is ready, but, this result is correct if canvas recttransform pivot is 0,0 - left lower corner.
			//But in reality its middle (0.5,0.5) by default, if pivot is different, result will be wrong.
			//Next two lines fixes the issue.

			//We need to offset it by subtracting canvas width* pivot X.
			temp.x -= canvas.sizeDelta.x*canvas.pivot.x;
			temp.y -= canvas.sizeDelta.y*canvas.pivot.y;

			// With a (1100,500) canvas and pivot (0.5,0.5), viewport (0.5,0.5) gives (550,250) -
			// (550,250) = (0,0), the canvas centre. z stays the viewport depth.
			return temp;
		}
	}
}

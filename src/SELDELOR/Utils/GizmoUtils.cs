/*
 * Draws an arrow with Gizmos: a shaft of arrowLength along the normalised direction, then two head
 * strokes of arrowHeadLength from its tip. Gizmos.color stays set to the arrow's colour after the
 * call.
 */
using System;
using UnityEngine;

namespace SELDELOR.Utils
{
	public static class GizmoUtils
	{
		/// <summary>
		/// Turning the arrow's forward by 200° and 160° about its local up gives two strokes that
		/// point back toward the tail, each 20° off the shaft.
		/// </summary>
		static Quaternion rightArrowHeadAngle = Quaternion.Euler(0, 200, 0);
		static Quaternion leftArrowHeadAngle = Quaternion.Euler(0, 160, 0);

		public static void DrawArrow(Vector3 pos, Vector3 direction, float arrowLength, float arrowHeadLength = 0.25f)
		{
			DrawArrow(pos, direction, arrowLength, Color.white, arrowHeadLength);
		}

		public static void DrawArrow(Vector3 pos, Vector3 direction, float arrowLength, Color color, float arrowHeadLength = 0.25f)
		{
			Gizmos.color = color;
			direction.Normalize();
			direction *= arrowLength;
			Gizmos.DrawRay(pos, direction);

			Quaternion quaternion = Quaternion.LookRotation(direction);

			Vector3 testVec = new Vector3(0.0f, 0.0f, 1f);
			Vector3 arrowHeadMat1 = quaternion * rightArrowHeadAngle * testVec;
			Vector3 arrowHeadMat2 = quaternion * leftArrowHeadAngle * testVec;

			Gizmos.DrawRay(pos + direction, arrowHeadMat1 * arrowHeadLength);
			Gizmos.DrawRay(pos + direction, arrowHeadMat2 * arrowHeadLength);
		}
	}
}

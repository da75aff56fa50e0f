/*
 * Debug drawing helpers for crosses, arrows and parent listings. The DrawArrow overload without a
 * colour forwards to the coloured overload with white.
 */
using UnityEngine;

namespace SELDELOR.Utils
{
	public static class DebugUtils
	{
		public static void DrawCross(Vector3 position, float size, Color colour, float duration, bool horizontal = true)
		{
		}

		public static void DebugParents(Transform trans)
		{
		}

		public static void DrawArrow(Vector3 pos, Vector3 direction, float arrowLength, float duration, float arrowHeadLength = 0.25f)
		{
			DrawArrow(pos, direction, arrowLength, duration, Color.white, arrowHeadLength);
		}

		public static void DrawArrow(Vector3 pos, Vector3 direction, float arrowLength, float duration, Color color, float arrowHeadLength = 0.25f)
		{
		}
	}
}

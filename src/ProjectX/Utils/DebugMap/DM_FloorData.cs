/*
 * Serializable per-floor settings: a world-space box, where that box is drawn on the map, and an
 * optional map texture.
 */
using UnityEngine;

namespace ProjectX.Utils.DebugMap
{
	/// <summary>
	/// Floor specific data
	/// </summary>
	[System.Serializable]
	class DM_FloorData
	{
		[SerializeField]
		Texture2D floorMap;
		[SerializeField]
		Vector3 minPos = Vector3.zero;
		[SerializeField]
		Vector3 maxPos = Vector3.zero;
		/// <summary>
		/// Map-space area: world x and z within the box are scaled to its width and height.
		/// </summary>
		[SerializeField]
		Rect offsetRect = Rect.zero;

		public Vector3 MinPos
		{
			get
			{
				return minPos;
			}
		}
		public Vector3 MaxPos
		{
			get
			{
				return maxPos;
			}
		}
		public Rect OffsetRect
		{
			get
			{
				return offsetRect;
			}
		}
		public Texture2D FloorMap
		{
			get
			{
				return floorMap;
			}
		}
	}
}

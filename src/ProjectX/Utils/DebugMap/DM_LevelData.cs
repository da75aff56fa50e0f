/*
 * Serializable link from a level type to its floors; each listed floor becomes one map panel,
 * placed left to right in list order.
 */
using UnityEngine;

using System.Collections.Generic;
using ProjectX.Levels;
namespace ProjectX.Utils.DebugMap
{
	/// <summary>
	/// Level specific data
	/// </summary>
	[System.Serializable]
	class DM_LevelData
	{
		[SerializeField]
		LevelType level;

		[SerializeField]
		List<DM_FloorData> allFloors = new List<DM_FloorData>();

		public LevelType Level
		{
			get
			{
				return level;
			}
		}

		internal List<DM_FloorData> AllFloors
		{
			get
			{
				return allFloors;
			}
		}
	}
}

using UnityEngine;
using ProjectX.AI;
using SELDELOR.AI;
using ProjectX.CoreGameLoop;

using System.Collections.Generic;
using SELDELOR.Utils;
using UnityEngine.UI;
using ProjectX.Levels;
using ProjectX.Utils.DebugMap;

namespace ProjectX.Utils
{
	/// <summary>
	/// Displays a debug map of the actors on each floor of the current level
	/// </summary>
	class UIDebugMap : MonoBehaviour
	{
		[SerializeField]
		DM_UIMapFloor floorTemplate;
		[SerializeField]
		LevelType currentLevel;
		[SerializeField]
		List<DM_LevelData> allLevels = new List<DM_LevelData>();

		List<DM_UIMapFloor> currentMaps = new List<DM_UIMapFloor>();

		/// <summary>
		/// The level currently displayed
		/// </summary>
		public LevelType CurrentLevel
		{
			get
			{
				return currentLevel;
			}
			set
			{
				currentLevel = value;
			}
		}

		/// <summary>
		/// Without a LevelManager the inspector level is shown at startup; otherwise the
		/// LevelManager's current level.
		/// </summary>
		void Awake()
		{
			//  If level manager isn't there, used for testing purposes
			if( LevelManager.Instance == null )
			{
				SetUpForLevel( currentLevel );
			}
			else
			{
				SetUpForLevel( LevelManager.Instance.CurrentLevel );
			}
		}

		/// <summary>
		/// Sets up the map to display for the level
		/// </summary>
		/// <param name="levelType">Level type which should be displayed</param>
		internal void SetUpForLevel( LevelType levelType )
		{
			currentLevel = levelType;
			// Old floors are always destroyed; an unknown level leaves the map empty.
			DM_LevelData myData = GetDataForLevel( levelType );
			
			//  Cleanup current floors
			for( int s = 0; s < currentMaps.Count; s++ )
			{
				DM_UIMapFloor map = currentMaps[s];
				if( map != null )
				{
					GameObject.Destroy( map.gameObject );
				}
			}
			currentMaps.Clear();

			if( myData != null )
			{
				RectTransform transform = (RectTransform)gameObject.transform;
				float floorMapLength = ((RectTransform)floorTemplate.transform).rect.width;
				float floorMapHeight = ((RectTransform)floorTemplate.transform).rect.height;
				// The panel is as wide as all floors side by side, for example 3 floors of width
				// 200 give 600.
				float totalLength = myData.AllFloors.Count * floorMapLength;
				transform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, totalLength );
				transform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, floorMapHeight );
				transform.anchoredPosition = Vector2.zero;

				//  Instantiate a map for each data provided and set it up with level material with parent as the canvas
				for( int s = 0; s < myData.AllFloors.Count; s++ )
				{
					DM_FloorData singleFloorData = myData.AllFloors[s];

					DM_UIMapFloor newMap = Object.Instantiate( floorTemplate );
					// Assigned before resetting the local transform so the reset applies in the
					// parent's space.
					newMap.transform.parent = transform.transform;
					newMap.gameObject.ResetLocalTransform();
					newMap.UpdateWithData( singleFloorData );
					newMap.gameObject.SetActive( true );
					((RectTransform)newMap.transform).anchoredPosition = new Vector2( (floorMapLength) * s, -floorMapHeight );

					currentMaps.Add( newMap );
				}
			}
		}

		/// <summary>
		/// Gets level data for level type from all levels
		/// </summary>
		/// <param name="levelType">The type of level</param>
		private DM_LevelData GetDataForLevel( LevelType levelType )
		{
			for( int s = 0; s < allLevels.Count; s++ )
			{
				if( allLevels[s].Level == levelType )
				{
					return allLevels[s];
				}
			}
			// Levels without data return null, and no floors are built.
			return null;
		}
	}
}

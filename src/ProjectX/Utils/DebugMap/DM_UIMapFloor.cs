using UnityEngine;
using ProjectX.AI;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using SELDELOR.AI;
using SELDELOR.Utils;
using ProjectX.Player;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ProjectX.Utils.DebugMap
{
	/// <summary>
	/// Instantiated for each Floor which is to be shown on the map
	/// </summary>
	public class DM_UIMapFloor : MonoBehaviour
	{
		[SerializeField]
		DM_UIMapActor mapActorPrefab;
		[SerializeField]
		RawImage mapImage;

		[SerializeField]
		GameObject testObj;

		/// <summary>
		/// Requested visibility per kind, changed by the map_* console toggles through reflection
		/// on the public properties.
		/// </summary>
		[SerializeField]
		bool displayNPCs = true;
		[SerializeField]
		bool displayGuards = true;
		[SerializeField]
		bool displayPlayers = true;
		[SerializeField]
		bool displayBots = true;

		/// <summary>
		/// Last applied visibility; Update compares against it so points are shown or hidden only
		/// when a toggle changes.
		/// </summary>
		bool isDisplayNPCs = true;
		bool isDisplayGuards = true;
		bool isDisplayPlayers = true;
		bool isDisplayBots = true;

		[SerializeField]
		Vector3 minPos = Vector3.zero;
		[SerializeField]
		Vector3 maxPos = Vector3.zero;

		[SerializeField]
		Rect offsetRect = Rect.zero;

		/// <summary>
		/// Map dots keyed by network id, or by list index when no GameManager exists.
		/// </summary>
		Dictionary<uint, DM_UIMapActor> npcs = new Dictionary<uint, DM_UIMapActor>();
		Dictionary<uint, DM_UIMapActor> guards = new Dictionary<uint, DM_UIMapActor>();
		Dictionary<uint, DM_UIMapActor> pcs = new Dictionary<uint, DM_UIMapActor>();
		Dictionary<uint, DM_UIMapActor> bots = new Dictionary<uint, DM_UIMapActor>();

		Texture2D texGizmo = null;

		public bool DisplayNPCs
		{
			get
			{
				return displayNPCs;
			}
			set
			{
				displayNPCs = value;
			}
		}

		public bool DisplayGuards
		{
			get
			{
				return displayGuards;
			}
			set
			{
				displayGuards = value;
			}
		}

		public bool DisplayPlayers
		{
			get
			{
				return displayPlayers;
			}
			set
			{
				displayPlayers = value;
			}
		}

		public bool DisplayBots
		{
			get
			{
				return displayBots;
			}
			set
			{
				displayBots = value;
			}
		}

		void OnEnable()
		{
			//  Get Current actors in game and fill out the maps for each actor type
			if( NPCManager.Instance != null )
			{
				// Actors are gathered only on enable; ones spawned later are not added until the
				// floor is re-enabled.
				List<XActor> allNPCs = GetNPCList();
				AddAllActors( allNPCs, npcs );
			}
			if( PlayerManager.Instance != null )
			{
				//  Effectively adds all PCs and bots
				List<XActor> allPCs = GetPlayerList();
				AddAllActors( allPCs, pcs );
				// Players and bots come from the same player table, split by actor type.
				allPCs = GetBotList();
				AddAllActors( allPCs, bots );
			}
			if( GuardManager.Instance != null )
			{
				List<XActor> allGuards = GetGuardList();
				AddAllActors( allGuards, guards );
			}

			// Property names must match the public properties exactly, since they are looked up by
			// reflection.
			DebugManager.Instance.RegisterToggle( "map_npc", this, "DisplayNPCs" );
			DebugManager.Instance.RegisterToggle( "map_pc", this, "DisplayPlayers" );
			DebugManager.Instance.RegisterToggle( "map_guard", this, "DisplayGuards" );
			DebugManager.Instance.RegisterToggle( "map_bot", this, "DisplayBots" );
		}

		/// <summary>
		/// Gets NPC List
		/// </summary>
		private List<XActor> GetNPCList()
		{
			List<XActor> allXActors = new List<XActor>( NPCManager.Instance.Npcs.Count );
			List<uint> allNPCTransforms = new List<uint>( NPCManager.Instance.Npcs.Keys );
			for( int s = 0; s < allNPCTransforms.Count; s++ )
			{
				allXActors.Add( NPCManager.Instance.Npcs[allNPCTransforms[s]] );
			}
			return allXActors;
		}

		/// <summary>
		/// Gets Guard List
		/// </summary>
		private List<XActor> GetGuardList()
		{
			List<XActor> allXActors = new List<XActor>( GuardManager.Instance.AllGuards.Count );
			List<uint> allGuardTransforms = new List<uint>( GuardManager.Instance.AllGuards.Keys );
			for( int s = 0; s < allGuardTransforms.Count; s++ )
			{
				allXActors.Add( GuardManager.Instance.AllGuards[allGuardTransforms[s]] );
			}
			return allXActors;
		}

		/// <summary>
		/// Gets Bot list
		/// </summary>
		/// <returns>List of bots</returns>
		private List<XActor> GetBotList()
		{
			List<XActor> matchingActors = new List<XActor>( PlayerManager.Instance.PlayerCount );
			List<uint> allBotTransforms = new List<uint>( PlayerManager.Instance.thePlayers.Keys );
			for( int s = 0; s < allBotTransforms.Count; s++ )
			{
				XActor actor = PlayerManager.Instance.thePlayers[allBotTransforms[s]];
				if( actor.GetActorType() == XActor.XActorTypes.Bot )
				{
					matchingActors.Add( actor );
				}
			}
			return matchingActors;
		}

		/// <summary>
		/// Gets Player list
		/// </summary>
		/// <returns>List of PCs</returns>
		private List<XActor> GetPlayerList()
		{
			List<XActor> matchingActors = new List<XActor>( PlayerManager.Instance.PlayerCount );
			List<uint> allPlayerTransforms = new List<uint>( PlayerManager.Instance.thePlayers.Keys );
			for( int s = 0; s < allPlayerTransforms.Count; s++ )
			{
				XActor actor = PlayerManager.Instance.thePlayers[allPlayerTransforms[s]];
				if( actor.GetActorType() == XActor.XActorTypes.Player )
				{
					matchingActors.Add( actor );
				}
			}
			return matchingActors;
		}

		void OnDisable()
		{
			// Dots are destroyed and toggles removed, so enabling again rebuilds both without
			// duplicate registrations.
			DestroyAllPoints( npcs );
			DestroyAllPoints( pcs );
			DestroyAllPoints( guards );
			DestroyAllPoints( bots );
			DebugManager.Instance.RemoveToggle( "map_npc", this, "DisplayNPCs" );
			DebugManager.Instance.RemoveToggle( "map_pc", this, "DisplayPlayers" );
			DebugManager.Instance.RemoveToggle( "map_guard", this, "DisplayGuards" );
			DebugManager.Instance.RemoveToggle( "map_bot", this, "DisplayBots" );
		}

		void Update()
		{
			//  Change visibility for each player on toggle 
			if( displayNPCs != isDisplayNPCs )
			{
				isDisplayNPCs = displayNPCs;
				SetActiveForAllPoints( displayNPCs, npcs);
			}
			// Visibility changes are applied before positions, so a newly hidden kind is not drawn
			// this frame.
			if( displayPlayers != isDisplayPlayers )
			{
				isDisplayPlayers = displayPlayers;
				SetActiveForAllPoints( displayPlayers, pcs );
			}
			if( displayBots != isDisplayBots )
			{
				isDisplayBots = displayBots;
				SetActiveForAllPoints( displayBots, bots );
			}	
			if( displayGuards != isDisplayGuards )
			{
				isDisplayGuards = displayGuards;
				SetActiveForAllPoints( displayGuards, guards );
			}

			//  Update all UI objects with actor pos
			if( displayPlayers )
			{
				UpdatePositionForAllPoints( pcs );
			}
			if( displayNPCs )
			{
				UpdatePositionForAllPoints( npcs );
			}
			if( displayGuards )
			{
				UpdatePositionForAllPoints( guards );
			}
			if( displayBots )
			{
				UpdatePositionForAllPoints( bots );
			}
		}

		/// <summary>
		/// Applies the floor bounds, offset and map texture
		/// </summary>
		/// <param name="myData">Floor data to display</param>
		internal void UpdateWithData( DM_FloorData myData )
		{
			maxPos = myData.MaxPos;
			minPos = myData.MinPos;
			offsetRect = myData.OffsetRect;

			if( myData.FloorMap != null )
			{
				mapImage.texture = myData.FloorMap;
				mapImage.color = Color.white;
			}
		}

		/// <summary>
		/// Displays a dot for the XActor argument on the UI
		/// </summary>
		/// <param name="theActor">X actor to be drawn, the method itself checks if the XActor is updated</param>
		void DrawActor( DM_UIMapActor theActor )
		{
			if( theActor == null )
			{
				return;
			}

			bool active = false;
			// Lost actor references, including destroyed Unity objects that compare equal to null,
			// hide the dot instead of throwing.
			if( theActor.RefActor == null || theActor.RefActor.gameObject == null )
			{
				if( theActor.gameObject.activeSelf != active )
				{
					theActor.gameObject.SetActive( active );
				}
				return;
			}

			XActor xActor = theActor.RefActor;
			Vector3 xPos = xActor.transform.position;
			// Actors outside this floor's box are hidden, so each actor appears only on the floor
			// whose bounds contain it.
			if( CheckBounds( xPos ) )
			{
				Vector3 mappedPos = ConvertToMapSpace( xPos );
				theActor.transform.localPosition = mappedPos;
				active = true;
			}
			if( theActor.gameObject.activeSelf != active )
			{
				theActor.gameObject.SetActive( active );
			}
		}

		/// <summary>
		/// Checks if the XPos is within the area to be displayed with this floor object
		/// </summary>
		/// <param name="inPos">XActor position in world</param>
		/// <returns>True if actor lies within the area else False</returns>
		private bool CheckBounds( Vector3 inPos )
		{
			// Bounds are inclusive on every axis, including height, which separates the floors.
			if( inPos.x < minPos.x || inPos.z < minPos.z || inPos.y < minPos.y || inPos.x > maxPos.x || inPos.z > maxPos.z || inPos.y > maxPos.y )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Add All actors to the map
		/// </summary>
		/// <param name="inList">Actors to add</param>
		/// <param name="inDictionary">Dictionary receiving the map objects</param>
		private void AddAllActors( List<XActor> inList, Dictionary<uint, DM_UIMapActor> inDictionary )
		{
			for( int s = 0; s < inList.Count; s++ )
			{
				XActor singlePlayer = inList[s];
				DM_UIMapActor mapObj = Object.Instantiate( mapActorPrefab );
				mapObj.gameObject.SetActive( true );
				mapObj.transform.SetParent( transform );
				mapObj.gameObject.ResetLocalTransform();
				mapObj.SetDataForActor( singlePlayer );
				// Without a GameManager the list index is the key; a duplicate id or index makes
				// Add throw.
				if( GameManager.Instance != null )
				{
					inDictionary.Add( singlePlayer.netId.Value, mapObj );
				}
				else
				{
					inDictionary.Add( (uint)s, mapObj );
				}
			}
		}

		/// <summary>
		/// Generates test data
		/// </summary>
		void GenerateTestData( int objectsToGenerate )
		{
			List<XActor> allObjects = new List<XActor>( objectsToGenerate );
			for( int s = 0; s < objectsToGenerate; s++ )
			{
				GameObject newObj = GameObject.Instantiate( testObj );
				// The NPC component is disabled so test actors stay where they are placed.
				XActor actor = newObj.AddComponent<NPC>();
				actor.enabled = false;
				actor.name = "obj" + s;
				actor.transform.position = new Vector3( Random.Range( minPos.x, maxPos.x ), Random.Range( minPos.y, maxPos.y ), Random.Range( minPos.z, maxPos.z ) );

				allObjects.Add( actor );
			}
			AddAllActors( allObjects, pcs );
		}

		/// <summary>
		/// Converts the world position to map space and returns the X and Y of map space
		/// </summary>
		/// <param name="worldPos">World position</param>
		private Vector2 ConvertToMapSpace( Vector3 worldPos )
		{
			// Maps world X to map X and world Z to map Y; height only affects the bounds check.
			// Example: min (0,0,0), max (100,10,50), rect (10,20,200,100), world (50,5,25) gives
			// (110,70).
			Vector3 mapAreaSize = maxPos - minPos;
			Vector3 actorPosInMap = worldPos - minPos;
			Vector3 normalizePos = Vector3.zero;
			// An axis of zero size stays at 0 so it never divides by zero.
			if( mapAreaSize.x != 0 )
			{
				normalizePos.x = (actorPosInMap.x / mapAreaSize.x);
			}
			if( mapAreaSize.y != 0 )
			{
				normalizePos.y = (actorPosInMap.y / mapAreaSize.y);
			}
			if( mapAreaSize.z != 0 )
			{
				normalizePos.z = (actorPosInMap.z / mapAreaSize.z);
			}

			Vector3 mapSpaceMapped = Vector3.zero;
			mapSpaceMapped.x += normalizePos.x * offsetRect.size.x;
			mapSpaceMapped.y += normalizePos.z * offsetRect.size.y;

			mapSpaceMapped.x += offsetRect.x;
			mapSpaceMapped.y += offsetRect.y;

			return mapSpaceMapped;
		}

		/// <summary>
		/// Update all transform positions for the input dictionary
		/// </summary>
		/// <param name="inDictionary">PC dictionary - can also be used for any existing dictionary</param>
		private void UpdatePositionForAllPoints( Dictionary<uint, DM_UIMapActor> inDictionary )
		{
			// Keys are copied so the loop does not enumerate the dictionary directly.
			List<uint> keys = new List<uint>( inDictionary.Keys );
			for( int s = 0; s < keys.Count; s++ )
			{
				DM_UIMapActor mapActor = inDictionary[keys[s]];
				DrawActor( mapActor );
			}
		}

		void OnDrawGizmosSelected()
		{
			//  Draw a gizmo where the actors are rendered
			Color cachedCol = Gizmos.color;
			Gizmos.color = Color.blue;
			if( texGizmo == null )
			{
				// A 1x1 texture is created once and refilled each draw with translucent blue.
				texGizmo = new Texture2D( 1, 1 );
			}
			Color newCol = Color.blue;
			newCol.a = 0.3f;
			texGizmo.SetPixel( 0, 0, newCol );
			texGizmo.Apply();
			
			RectTransform rectTrans = (RectTransform)transform;
			Rect screenSpaceRect = RectTransformToScreenSpace( rectTrans );

			// Scales the local offset rectangle into screen pixels so the gizmo shows where dots
			// will land.
			float xScreenSpaceRatio = screenSpaceRect.width / rectTrans.rect.width;
			float yScreenSpaceRatio = screenSpaceRect.height / rectTrans.rect.height;

			screenSpaceRect.x += offsetRect.x * xScreenSpaceRatio;
			screenSpaceRect.y += offsetRect.y * yScreenSpaceRatio;
			screenSpaceRect.width = offsetRect.width * xScreenSpaceRatio;
			screenSpaceRect.height = offsetRect.height * yScreenSpaceRatio;

			Gizmos.DrawGUITexture( screenSpaceRect, texGizmo );
			Gizmos.color = cachedCol;
		}

		/// <summary>
		/// Set visibility of game objects according to toggle passed
		/// </summary>
		/// <param name="isActive">Toggle</param>
		/// <param name="inDictionary">Map objects to show or hide</param>
		private void SetActiveForAllPoints( bool isActive, Dictionary<uint, DM_UIMapActor> inDictionary )
		{
			List<uint> playerKeys = new List<uint>( inDictionary.Keys );
			for( int s = 0; s < playerKeys.Count; s++ )
			{
				DM_UIMapActor playerPoint = inDictionary[playerKeys[s]];
				playerPoint.gameObject.SetActive( isActive );
			}
		}

		/// <summary>
		/// Gets Rect Transform in screen space
		/// </summary>
		/// <param name="transform">Rect transform</param>
		/// <returns>Rect transform Screen space</returns>
		public static Rect RectTransformToScreenSpace( RectTransform transform )
		{
			Vector2 size = Vector2.Scale( transform.rect.size, transform.lossyScale );
			Vector2 lossyScaledPivot = new Vector2( size.x * transform.pivot.x, size.y * transform.pivot.y );

			// A null camera treats the canvas as screen-space overlay; subtracting the scaled
			// pivot gives the bottom-left corner.
			return new Rect( (Vector2)RectTransformUtility.WorldToScreenPoint( null, transform.position ) - lossyScaledPivot, size );
		}

		/// <summary>
		/// Destroys all modules in the dictionary and clears the data in it as well
		/// </summary>
		/// <param name="inDictionary">Dictionary to be destroyed</param>
		private void DestroyAllPoints( Dictionary<uint, DM_UIMapActor> inDictionary )
		{
			List<uint> npcKeys = new List<uint>( inDictionary.Keys );
			for( int s = 0; s < npcKeys.Count; s++ )
			{
				DM_UIMapActor point = inDictionary[npcKeys[s]];
				// Dots may already be destroyed, for example with their parent, so null entries
				// are skipped.
				if( point != null )
				{
					Object.Destroy( point.gameObject );
				}
			}
			// Cleared so re-enabling starts empty and Add does not hit old keys.
			inDictionary.Clear();
		}
	}
}

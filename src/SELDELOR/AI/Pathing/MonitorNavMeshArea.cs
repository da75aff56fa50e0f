using UnityEngine;
using ProjectX.AI;

namespace SELDELOR.AI.Pathing
{
	/// <summary>
	/// Helper script for the PatrolPath, attach to NavMeshTrigger objects.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(MeshRenderer))]
	public class MonitorNavMeshArea : MonoBehaviour
	{

	/// <summary>
	/// The Materials that can be applied to the mesh. Recommend transparent colours, but you can set them to whatever.
	/// </summary>
	[SerializeField] private Material[] matNavMeshAreas;
		/// <summary>
		/// The mesh render.
		/// </summary>
		MeshRenderer meshRenderer;
		/// <summary>
		/// Current navmesh area. Only set to anything else other than 0 if we are inside a pathway area.
		/// </summary>
		int currentNavMeshArea = 0;
		/// <summary>
		/// Gets the current nav mesh area.
		/// </summary>
		/// <value>
		/// The current nav mesh area.
		/// </value>
		public int CurrentNavMeshArea
		{
			get { return currentNavMeshArea; }
		}

		/// <summary>
		/// The starting point for navmesh areas that define a pathway.
		/// </summary>
		int pathwayOffset;

		/// <summary>
		/// The ending point for navmesh areas that define a pathway.
		/// </summary>
		int pathwayMax = 0;


		/// <summary>
		/// Called when the components are woken up.
		/// </summary>
		void Awake()
		{
			meshRenderer = GetComponent<MeshRenderer>();
		}

		/// <summary>
		/// Maps the index of the NavMesh to the materials array.
		/// </summary>
		/// <param name="navMeshIndex">Index of the navigation mesh.</param>
		int NavMeshAreaToMaterialIndex(int navMeshIndex)
		{
			// If outside the bounds of the pathways we will return 0.
			if (navMeshIndex < pathwayOffset || navMeshIndex > pathwayMax)
			{
				UnityEngine.Debug.Log("NavMesh index outwith pathway-area bounds");
				return 0;
			}

			// Subtract the pathway offset so that the first pathway area is material 0. But we don't let the index go past
			// the last material we have got.
			return Mathf.Clamp(navMeshIndex - pathwayOffset, 0, Mathf.Max(0, matNavMeshAreas.Length - 1));
		}


		private void SetMaxNavmeshAreaForPathways(int offset)
		{
			if (offset < 0)
			{
				offset = 0;
			}

			pathwayMax = offset;
			// Looks up areas named Passage followed by a two-digit index, starting at offset and
			// stopping at the first missing name; 32 is the limit on NavMesh area count.
			for (int i = offset; i < 32; i++)
			{
				int check = UnityEngine.AI.NavMesh.GetAreaFromName("Passage" + i.ToString("00"));
				if (check < 0)
				{
					break;
				}

				else if (check > pathwayMax)
				{
					pathwayMax = check;
				}
			}
		}
	}
}

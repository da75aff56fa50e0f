using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.AI;
using ProjectX.Characters;
using SELDELOR.AI.Pathing;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController.AI;
using Opsive.ThirdPersonController.Movement;
using BehaviorDesigner.Runtime;
using SELDELOR.Utils;

namespace ProjectX.AI
{
	/// <summary>
	/// Each spawner owns at most one live guard, while the static counters cap guards across all
	/// spawners on the server.
	/// </summary>
	public class GuardSpawner : MonoBehaviour
	{
		// Whether to show debug logs or not.
		public static bool debug = false;
		// SERVER ONLY: Max number of guards that can be spawned. 0 = no spawn, -1 = unlimited.
		public static int maxSpawnedGuards = -1;
		// SERVER ONLY: Number of guards currently spawned.
		public static int numSpawnedGuards = 0;
		// The path the spawned Guards should traverse. This needs to be set before the scene starts.
		[SerializeField] private PatrolPath path;
		// Spawned guard
		GameObject spawnedGuard;

		// Gizmo drawing stuff.
		private Vector3 gizmoSize = new Vector3(0.8f, 1.8f, 0.8f);
		private Color gizmoColour = new Color(0.0f, 1.0f, 0.0f, 0.5f);

		/// <summary>
		/// Called when the object starts.
		/// </summary>
		void Awake()
		{
			// Registered in Awake, so every spawner reacts to the global SpawnAI and DeSpawnAI
			// events, not just one.
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SpawnAI), SpawnGuard);
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.DeSpawnAI), OnDeSpawnGuard);
		}

		/// <summary>
		/// Called when the object is destroyed.
		/// </summary>
		void OnDestroy()
		{
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SpawnAI), SpawnGuard);
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.DeSpawnAI), OnDeSpawnGuard);
		}



		/// <summary>
		/// Spawns the guard.
		/// </summary>
		void SpawnGuard()
		{
			if (SELDELOR.Utils.Singleton<CharacterManager>.Instance == null || SELDELOR.Utils.Singleton<CharacterManager>.Instance.GuardNPCPrefab == null)
			{
				UnityEngine.Debug.LogError("GuardSpawner::SpawnGuard - No guard prefab supplied!", this.gameObject);
				return;
			}

			if (path == null)
			{
				UnityEngine.Debug.LogError("GuardSpawner::SpawnGuard - No path supplied!", this.gameObject);
				return;
			}

			// We do no want to spawn any guards (if set to -1 we did not limit to any amount).
			if (maxSpawnedGuards == 0 || (maxSpawnedGuards > 0 && numSpawnedGuards >= maxSpawnedGuards))
			{
				return;
			}

			// This was called and the NPC is still alive?
			if (spawnedGuard != null)
			{
				UnityEngine.Debug.LogWarning("GuardSpawner::SpawnGuard - Spawned guard already exists? Cannot spawn another.", spawnedGuard);
				return;
			}

			// Instantiate the guard and spawn them into the scene via the NetworkServer
			spawnedGuard = GameObject.Instantiate(SELDELOR.Utils.Singleton<CharacterManager>.Instance.GuardNPCPrefab, this.transform.position, this.transform.rotation);
			if (spawnedGuard == null)
			{
				UnityEngine.Debug.LogError("GuardSpawner::SpawnGuard - Failed to spawn guard?", this.gameObject);
				return;
			}

			// Set the type
			NPCCharacter npc = spawnedGuard.GetComponent<NPCCharacter>();
			if (npc == null)
			{
				UnityEngine.Debug.LogError("GuardSpawner::SpawnGuard - No NPCCharacter component found on spawned guard!", this.gameObject);
				return;
			}
			npc.SetCharacterType(CharacterType.Guard_Male);

			// Set the path
			PatrollingAgent agent = spawnedGuard.GetComponent<PatrollingAgent>();
			if (agent == null)
			{
				UnityEngine.Debug.LogError("GuardSpawner::SpawnGuard - No PatrollingAgent component found on spawned guard!", spawnedGuard);
				return;
			}
			// The path is assigned before NetworkServer.Spawn so the guard already has it when it
			// goes live on the network.
			agent.Path = path;

			// Server spawn the guard.
			NetworkServer.Spawn(spawnedGuard);
			// Counted only after a successful server spawn; OnDeSpawnGuard decrements it to match.
			numSpawnedGuards++;
		}

		/// <summary>
		/// Called when an AI needs to be despawned.
		/// </summary>
		void OnDeSpawnGuard()
		{			
			if (!NetworkServer.active)
			{
				Debug.LogError("NPCSpawner::OnDeSpawnAI called but NetworkServer is not active!");
				return;
			}

			if (debug)
			{
				UnityEngine.Debug.LogFormat(gameObject, "OnDeSpawnAI - Name: {0}, ID: {1}", name, spawnedGuard);
			}

			if (spawnedGuard != null)
			{
				// Stop any behaviours
				BehaviorTree bt = Utility.GetComponentForType<BehaviorTree>(spawnedGuard.gameObject);
				if (bt != null)
				{
					bt.DisableBehavior();
				}

				NetworkServer.Destroy(spawnedGuard.gameObject);
				numSpawnedGuards--;
			}
		}

		/// <summary>
		/// Building gizmo's only get drawn when they are not selected.
		/// </summary>
		void OnDrawGizmos()
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = gizmoColour;
			// The cube is raised by half its height so it sits on the spawner's pivot like a
			// standing figure.
			Gizmos.DrawCube(Vector3.up * (gizmoSize.y * 0.5f), gizmoSize);
			Gizmos.color = Color.white;
			Gizmos.matrix = Matrix4x4.identity;
		}
	}

}

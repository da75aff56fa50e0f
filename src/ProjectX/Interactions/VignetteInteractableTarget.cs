/*
 * Tracks which networked actors occupy each of a fixed set of interact points on a vignette, and
 * keeps the server and clients in step. On the server, Interact takes the lowest free point,
 * records it locally and sends the same index to clients through RpcInteract. StopInteraction
 * finds the actor's point, clears it and mirrors that through RpcStopInteraction. When a player
 * connects, the server replays every occupied point tagged with that player's ID, and only the
 * matching client applies them. That client then uses Update, once NPCs exist, to send
 * HasInteractable to each occupant. The query methods count or list occupants.
 */
using SELDELOR;
using SELDELOR.AI;
using SELDELOR.Utils;
using ProjectX.Characters;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.Networking;
using ProjectX.Player;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Interactions
{
	/// <summary>
	/// Simple script that acts as a target for Vignette interactables to use when interacting. Useful for multiple interactors.
	/// </summary>
	public class VignetteInteractableTarget : NetworkBehaviour
	{
		/// <summary>
		/// Null entries are skipped by every loop. A point's array index is what travels in the
		/// RPCs, so the order must be the same on server and clients.
		/// </summary>
		[Tooltip("List of interaction points that a player should be at to interact. This is an offset from the Vignette target. If more than one then more than one player can use this vignette.")]
		public InteractPoint[] interactPoints;

		/// <summary>
		/// Static, so it turns logging on or off for every instance at once.
		/// </summary>
		public static bool debug = false;

		public bool MoveToInteractionPoint
		{
			get
			{
				return moveToInteractionPoint;
			}
		}

		public bool ImmediateLookAtInteractionPoint
		{
			get
			{
				return immediateLookAtInteractionPoint;
			}
		}

		/// <summary>
		/// A value of 0 or below disables the check in IsAtSuggestedMaxCapacity.
		/// </summary>
		[Tooltip("Once this capacity is reached, NPCs will try not to move here. Set to -1 for no suggested max capacity.")]
		[SerializeField]
		private int suggestedMaxCapacity = -1;

		[SerializeField]
		[Tooltip("Use this to move interactor to the interaction point after interacting with this Vignette.")]
		private bool moveToInteractionPoint;

		[SerializeField]
		[Tooltip("Use this to ensure interactor is looking at the interaction point after interacting with this Vignette.")]
		private bool immediateLookAtInteractionPoint;

		VignetteInteractable vignetteInteractable;
		/// <summary>
		/// Set by RpcRefreshInterctors and consumed once by Update.
		/// </summary>
		bool needsToRefreshInteractors = false;

		void Awake()
		{
			// The check and the reset to -1 happen only in debug builds. Other builds keep an
			// oversized value.
			if ( suggestedMaxCapacity > interactPoints.Length && Debug.isDebugBuild )
			{
				Debug.LogErrorFormat(gameObject, "Vignette {0} has a suggested capacity higher ({1}) than its interact points ({2}). This will not work, please add more interact points or reduce the max capacity.", name, suggestedMaxCapacity, interactPoints.Length);
				suggestedMaxCapacity = -1;
			}

			// Paired with the unregister in OnDestroy so the handler does not outlive this object.
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
		}

		void OnDestroy()
		{
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
		}

		void Update()
		{
			// The flag stays set until NPCManager holds at least one NPC, so the refresh waits
			// across frames until then. It is cleared before the loop so each request runs once.
			if ( needsToRefreshInteractors && NPCManager.Instance.Npcs.Count > 0 )
			{
				needsToRefreshInteractors = false;

				for ( int count = 0; count < interactPoints.Length; count++ )
				{
					InteractPoint point = interactPoints[count];

					if ( point != null && point.IsUsed )
					{
						// The stored ID is tried first as a player net ID, then as an NPC ID.
						XActor interactor = PlayerManager.Instance.GetPlayerByNetId(point.Interactor.Value);

						if ( interactor == null )
						{
							interactor = NPCManager.Instance.GetNPCByID(point.Interactor.Value);
						}

						if ( interactor != null )
						{
							// Sends the linked VignetteInteractable, which is null if
							// SetInteractable has not been called.
							EventHandler.ExecuteEvent<XInteractable>(interactor.gameObject, Events.GetEventIDString(EventID.HasInteractable), vignetteInteractable);
						}
						else if ( debug )
						{
							Debug.LogFormat(gameObject, "VignetteInteractableTarget::Update - failed to find for interactor with ID {0} in the Player or NPC managers", point.Interactor.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// The linked interactable is used by the HasInteractable event, the look-at turn and the
		/// SoloVignette check in CanInteract.
		/// </summary>
		public void SetInteractable(VignetteInteractable interactable)
		{
			vignetteInteractable = interactable;
		}

		/// <summary>
		/// On clients this does nothing; points are assigned only on the server and reach clients
		/// by RPC.
		/// </summary>
		public void Interact(NetworkInstanceId interactor)
		{
			if ( isServer )
			{
				ServerInteract(interactor);
			}
		}

		/// <summary>
		/// Re-applies the actor's existing point, including any snap or turn, on this machine only;
		/// no RPC is sent.
		/// </summary>
		public void UpdateInteractor(NetworkInstanceId interactor)
		{
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.Interactor == interactor )
				{
					UseInteractPoint(count, interactor);
					return;
				}
			}

			if ( debug )
			{
				Debug.LogWarningFormat(gameObject, "VignetteInteractableTarget::UpdateInteractor - called for interactor with ID {0}, but they are not using {1}.", interactor.Value, name);
			}
		}

		/// <summary>
		/// Runs on every client. A host skips it because ServerInteract has already applied the
		/// point there.
		/// </summary>
		[ClientRpc]
		void RpcInteract(int interactPoint, NetworkInstanceId interactor)
		{
			if ( !isServer )
			{
				UseInteractPoint(interactPoint, interactor);
			}
		}

		[Server]
		void ServerInteract(NetworkInstanceId interactor)
		{
			// When every point is used or null this is -1, and the request is dropped without a
			// message.
			int interactPointToUse = GetFreeInteractPoint();

			if ( interactPointToUse >= 0 )
			{
				// Applied on the server first, then broadcast by index so clients fill the same
				// slot.
				UseInteractPoint(interactPointToUse, interactor);
				RpcInteract(interactPointToUse, interactor);
			}
		}

		/// <summary>
		/// Handler for the PlayerConnected event registered in Awake; only the server responds.
		/// </summary>
		void PlayerConnected(uint playerId)
		{
			if ( isServer )
			{
				ServerRefreshInterctors(playerId);
			}
		}

		[Server]
		public void ServerRefreshInterctors(uint playerId)
		{
			if ( isServer )
			{
				for ( int count = 0; count < interactPoints.Length; count++ )
				{
					InteractPoint point = interactPoints[count];

					if ( point != null && point.IsUsed )
					{
						RpcRefreshInterctors(playerId, count, point.Interactor);
					}
				}
			}
		}

		/// <summary>
		/// Every client receives it, but only the one whose LocalPlayerID equals playerId applies
		/// it. For example, with playerId 5 only local player 5 fills the slot; others ignore it.
		/// The flag then makes Update announce each occupant.
		/// </summary>
		[ClientRpc]
		void RpcRefreshInterctors(uint playerId, int interactPoint, NetworkInstanceId interactor)
		{
			if ( !isServer )
			{
				if ( PlayerManager.Instance.LocalPlayerID == playerId )
				{
					UseInteractPoint(interactPoint, interactor);
					needsToRefreshInteractors = true;
				}
			}
		}

		/// <summary>
		/// Returns false for an index at or past the array length, or for a null point. Otherwise
		/// it returns true, even when the actor's local object cannot be found.
		/// </summary>
		bool UseInteractPoint(int interactPoint, NetworkInstanceId interactor)
		{
			if ( interactPoint >= interactPoints.Length )
			{
				Debug.LogErrorFormat(gameObject, "VignetteInteractableTarget::UseInteractPoint - interactPoint {0}, is out of range. Total points = {1}", interactPoint, interactPoints.Length);
				return false;
			}

			InteractPoint point = interactPoints[interactPoint];

			if ( point != null )
			{
				if ( debug )
				{
					DebugLog.Log(this, string.Format("Use Interact Point - Interactor: {0}, Interact Point: {1}", interactor, interactPoint));
				}

				// Occupancy is recorded before any movement, so it holds even if the actor is not
				// found or UNetManager is absent.
				point.SetInteractor(interactor);

				if ( UNetManager.Instance != null )
				{
					GameObject interactorGO = UNetManager.Instance.FindLocalObject(interactor);

					if ( interactorGO != null )
					{
						// Snapping takes precedence: with both options set, the actor is only
						// moved and rotated to the point.
						if ( moveToInteractionPoint )
						{
							if ( debug )
							{
								DebugLog.Log(this, string.Format("Use Interact Point - Moving Interactor: {0} To - Pos: {1}, Rot: {2}", interactor, point.transform.position.ToString(), point.transform.rotation.eulerAngles.ToString()));
							}

							interactorGO.transform.position = point.transform.position;
							interactorGO.transform.rotation = point.transform.rotation;
						}
						else if ( immediateLookAtInteractionPoint && vignetteInteractable != null )
						{
							if ( debug )
							{
								DebugLog.Log(this, string.Format("Use Interact Point - Interactor: {0} Looking At - Pos: {1}", interactor, vignetteInteractable.transform.position.ToString()));
							}

							// After LookAt the pitch is zeroed so only the yaw is kept; for
							// example, Euler (15, 90, 0) becomes (0, 90, 0).
							interactorGO.transform.LookAt(vignetteInteractable.transform);
							Vector3 rot = interactorGO.transform.rotation.eulerAngles;
							rot.x = 0;
							interactorGO.transform.rotation = Quaternion.Euler(rot);
						}
					}
					else
					{
						Debug.LogErrorFormat(gameObject, "VignetteInteractableTarget::UseInteractPoint - failed to find local object with ID {0}, cannot use {1}.", interactor.Value, name);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Clients do nothing here; the server clears the point and mirrors it.
		/// </summary>
		public void StopInteraction(NetworkInstanceId interactor)
		{
			if ( isServer )
			{
				ServerStopInteraction(interactor);
			}
		}

		/// <summary>
		/// A host skips this because ServerStopInteraction has already cleared the point.
		/// </summary>
		[ClientRpc]
		void RpcStopInteraction(int interactPoint)
		{
			if ( !isServer )
			{
				StopUsingInteractPoint(interactPoint);
			}
		}

		[Server]
		void ServerStopInteraction(NetworkInstanceId interactor)
		{
			// Only the first point held by the actor is cleared.
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.Interactor == interactor )
				{
					StopUsingInteractPoint(count);
					RpcStopInteraction(count);
					break;
				}
			}
		}

		/// <summary>
		/// Checks both bounds. It returns true only when a non-null point was cleared.
		/// </summary>
		bool StopUsingInteractPoint(int interactPoint)
		{
			if ( interactPoint >= 0 && interactPoint < interactPoints.Length )
			{
				InteractPoint point = interactPoints[interactPoint];

				if ( point != null )
				{
					if ( debug )
					{
						DebugLog.Log(this, string.Format("Stop Using Interact Point - Interactor: {0}, Interact Point: {1}", point.Interactor, interactPoint));
					}

					point.ClearInteractor();
					return true;
				}
			}
			else
			{
				Debug.LogErrorFormat("VignetteInteractableTarget::StopUsingInteractPoint - {0} is not a valid interact point for {1} (interactPoints.Length = {2}).", interactPoint, name, interactPoints.Length);
			}

			return false;
		}

		/// <summary>
		/// Matches the actor's ID against each non-null point's Interactor.
		/// </summary>
		public bool IsInteracting(NetworkInstanceId interactor)
		{
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.Interactor == interactor )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Occupancy limits apply only when snapping is on or the vignette is solo; otherwise it
		/// always returns true. When limited, a point that is free or already held by interactorId
		/// is enough.
		/// </summary>
		public bool CanInteract(uint interactorId = 0)
		{
			if ( moveToInteractionPoint || (vignetteInteractable != null && vignetteInteractable.SoloVignette) )
			{
				for ( int count = 0; count < interactPoints.Length; count++ )
				{
					InteractPoint point = interactPoints[count];

					if ( point != null )
					{
						if ( !point.IsUsed || point.Interactor.Value == interactorId )
						{
							return true;
						}
					}
				}

				return false;
			}
			else
			{
				return true;
			}
		}

		[Server]
		int GetFreeInteractPoint()
		{
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && !point.IsUsed )
				{
					return count;
				}
			}

			return -1;
		}

		/// <summary>
		/// IDs come out in point order; free and null points are left out.
		/// </summary>
		public List<NetworkInstanceId> GetInteractorIDs()
		{
			List<NetworkInstanceId> interactors = new List<NetworkInstanceId>();

			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.IsUsed )
				{
					interactors.Add(point.Interactor);
				}
			}

			return interactors;
		}

		/// <summary>
		/// Looks up every non-null point, used or not, and keeps only the IDs that resolve to a
		/// local object.
		/// </summary>
		public List<GameObject> GetInteractors()
		{
			List<GameObject> interactors = new List<GameObject>();

			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null )
				{
					GameObject localObject = UNetManager.Instance.FindLocalObject(point.Interactor);

					if ( localObject != null )
					{
						interactors.Add(localObject);
					}
				}
			}

			return interactors;
		}

		/// <summary>
		/// Null points never count as free, so an array that is empty or all null reports full.
		/// </summary>
		public bool IsFull()
		{
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && !point.IsUsed )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Example: capacity 2 with 3 points, 2 of them used, gives 2 &gt;= 2, which is true.
		/// </summary>
		public bool IsAtSuggestedMaxCapacity()
		{
			if ( suggestedMaxCapacity <= 0 )
			{
				return false;
			}

			int numInteractors = 0;
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.IsUsed )
				{
					numInteractors++;
				}
			}

			return (numInteractors >= suggestedMaxCapacity);
		}

		/// <summary>
		/// A zero-length or all-null array reports empty.
		/// </summary>
		public bool IsEmpty()
		{
			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.IsUsed )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// An occupant whose ID equals ignoreId is not counted; with 3 used points, one held by the
		/// caller, this gives 2.
		/// </summary>
		public int GetNumUsedInteractors(uint ignoreId = 0)
		{
			int used = 0;

			for ( int count = 0; count < interactPoints.Length; count++ )
			{
				InteractPoint point = interactPoints[count];

				if ( point != null && point.IsUsed )
				{
					if ( point.Interactor.Value != ignoreId )
					{
						used++;
					}
				}
			}

			return used;
		}

		/// <summary>
		/// Null points count as free here. Example: 4 points, one null, two used, one of them by
		/// ignoreId, gives 4 - 1 = 3.
		/// </summary>
		public int GetNumFreeInteractors(uint ignoreId = 0)
		{
			int free = interactPoints.Length - GetNumUsedInteractors(ignoreId);

			return free;
		}
	}
}

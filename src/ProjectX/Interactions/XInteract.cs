/*
 * Base for a character ability that, on every ability update, asks a subclass for the closest
 * interactable object in range and keeps interactionObj pointing at it. When the target changes,
 * the old target's XInteractable is removed from the XNetworkInteractions component on this object
 * and the new one is added. When no target is found, the current one is removed. Subclasses supply
 * HasControl and GetClosestInteraction, and may use CanSee for camera and line-of-sight checks.
 * Being attacked stops the ability through the character's ability list.
 */
using SELDELOR.Utils;
using System.Collections.Generic;
using UnityEngine;

using ProjectX.Abilities;

namespace ProjectX.Interactions
{
	using Camera = UnityEngine.Camera;
	public abstract class XInteract : CharacterAbility
	{
		/// <summary>
		/// Pairs a candidate object with its distance and the point used for the interaction; here
		/// it is only held by the list field below.
		/// </summary>
		public struct GameObjectWithDist
		{
			public GameObject gameObj;
			public float distance;
			public Vector3 interactionPos;
		}

		public bool debug, debugClosest;

		[Tooltip("The layers that the player can interact with.")]
		[SerializeField] protected LayerMask interactionLayers;
		[Tooltip("The layers that block an interaction.")]
		[SerializeField] protected LayerMask blockingLayers;
		[Tooltip("Maximum distance from player they can't interact with an interaction.")]
		[SerializeField] protected float maxRange = 5.0f;
		[Tooltip("Enables debug to draw ray for closest interaction.")]
		[SerializeField] private bool debugDrawRay;

		protected GameObject interactionObj = null;
		protected Collider[] interactionColliders = new Collider[25];
		protected List<GameObjectWithDist> interactionsWithDistance = new List<GameObjectWithDist>();
		protected LayerMask ignoreLayers;
		/// <summary>
		/// Set by ForceUpdate so the next update re-announces the current target even when it has
		/// not changed; it is cleared once that has happened.
		/// </summary>
		protected bool forceUpdate = false;

		protected GameObject prevInteractionObj = null;
		protected GameObject currentInteractionObj = null;

		/// <summary>
		/// Endpoints of the red debug line drawn by DebugDrawRay; this class only reads them.
		/// </summary>
		protected Vector3 viewPos = Vector3.zero, interactionPos = Vector3.zero;

		public GameObject InteractionObj { get { return interactionObj; } }

		private void OnEnable ()
		{
			// Registered on enable and removed on disable with the same event ID, so an attack
			// stops this ability only while the component is active.
			Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint>(m_GameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.Attacked), OnAttacked);
		}

		private void OnDisable ()
		{
			Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(m_GameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.Attacked), OnAttacked);
		}

		public override void UpdateAbility ()
		{
			UpdateInteraction();

			DebugDrawRay();
		}

		public override bool IsConcurrentAbility ()
		{
			return true;
		}

		public override bool CanBeInterruptedLocal ()
		{
			return true;
		}

		public override bool CanBeInterrupted ()
		{
			return true;
		}

		private void OnAttacked (uint playerID)
		{
			
			if (debug)
			{
				DebugLog.Log(this, "Attacked");
			}

			// Forced stop; the null check covers a character whose ability list is not assigned.
			if(CharacterAbilities != null)
				CharacterAbilities.TryStopAbility(this, true);
		}

		protected virtual bool CanInteract ()
		{
			if (IsNonInterruptableAbilityActive())
			{
				return false;
			}

			return true;
		}

		protected void UpdateInteraction ()
		{
			if (!HasControl())
				return;

			if (!CanInteract())
				return;

			GameObject newInteractionObj = null;
			newInteractionObj = GetClosestInteraction(maxRange, interactionLayers, true);

			if(newInteractionObj)
			{
				// Runs only when the target changed or a forced update is pending, so the add and
				// remove calls are not repeated every frame for an unchanged target.
				if (forceUpdate || interactionObj != newInteractionObj)
				{
					// Removal must come before interactionObj is reassigned, because
					// ToggleNetworkInteractions reads that field. On a forced update of the same
					// object, the remove is skipped and only the add runs again.
					if (interactionObj != newInteractionObj)
						ToggleNetworkInteractions(false);

					interactionObj = newInteractionObj;

					if (debug)
					{
						DebugLog.Log(this, string.Format("New Interaction: {0}", interactionObj.name));
						Debug.LogFormat(interactionObj, "New Interaction: {0}", interactionObj.name);
					}

					ToggleNetworkInteractions(true);

					forceUpdate = false;
				}
			}
			else
			{
				// Removal happens only when something was targeted; the field is then cleared so
				// that the next object found counts as new.
				if (interactionObj != null)
				{
					if (debug)
					{
						DebugLog.Log(this, "No Interaction");
					}

					ToggleNetworkInteractions(false);
				}

				interactionObj = null;
			}
		}

		protected void ToggleNetworkInteractions (bool add)
		{
			// Acts on whatever interactionObj holds at call time, so callers set or keep the field
			// first. Nothing happens when it is null, or when the target or this object lacks the
			// needed component.
			if (interactionObj == null)
				return;

			XInteractable xInteractable = Opsive.ThirdPersonController.Utility.GetComponentForType<XInteractable>(interactionObj);

			if (xInteractable != null)
			{
				var networkInteractions = Opsive.ThirdPersonController.Utility.GetComponentForType<XNetworkInteractions>(gameObject);

				if (networkInteractions != null)
				{
					if (add)
					{
						networkInteractions.AddInteractable(xInteractable);
					}
					else
					{
						networkInteractions.RemoveInteractable(xInteractable);
					}
				}
			}
		}

		public void ResetInteraction ()
		{
			// Clears the target without calling ToggleNetworkInteractions, so the network
			// interaction list is left as it is.
			interactionObj = null;

			ClearInteraction();
			ClearPreviousInteraction();
		}

		public virtual void ClearInteraction ()
		{
			currentInteractionObj = null;
		}

		public virtual void ClearPreviousInteraction ()
		{
			prevInteractionObj = null;
		}

		protected abstract bool HasControl ();

		protected abstract GameObject GetClosestInteraction (float range, LayerMask layers, bool includeTriggers = false);

		public bool CanSee(Camera cam, Vector3 pos, Vector3 targetPos, Collider targetCollider, bool includeTriggers = false)
		{
			// Camera visibility is checked first; a point outside the view, up to the far clip
			// plane, fails whatever the line of sight.
			if (CameraUtils.IsPositionVisibleToCamera(cam, targetPos, cam.farClipPlane))
			{
				if (targetCollider != null)
				{
					RaycastHit hit;

					// Any hit on blockingLayers between pos and targetPos means the view is
					// blocked; triggers count as blockers only when includeTriggers is set.
					if (!Physics.Linecast(pos, targetPos, out hit, blockingLayers, includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore))
						return true;
				}
				else if (CameraUtils.CheckLineOfSight(pos, targetPos, null, blockingLayers, includeTriggers))
				{
					return true;
				}
			}

			return false;
		}

		public void ForceUpdate()
		{
			forceUpdate = true;
		}

		private void DebugDrawRay ()
		{
			if (debugDrawRay)
			{
				Debug.DrawLine(viewPos, interactionPos, Color.red);
			}
		}
	}
}

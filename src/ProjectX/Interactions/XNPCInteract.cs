/*
 * A closest-interactable search for NPCs that runs only while a NetworkServer is active. It is
 * throttled: a scan runs only when the NPC has moved and at least MIN_UPDATE_TIME seconds have
 * passed since the last scan; otherwise the cached currentInteractionObj is returned. A scan
 * gathers colliders in a sphere, keeps those within each interactable's own range, skips
 * characters and the NPC's own colliders, and requires a clear line of sight. The nearest
 * remaining collider, or its parent, becomes the current interaction; when none remain, the
 * interaction is cleared.
 */
using UnityEngine;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.Characters;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using UnityEngine.Networking;

/// <summary>
/// No Network Settings
/// </summary>
namespace ProjectX.Interactions
{
    public class XNPCInteract : XInteract
    {
        const float MIN_UPDATE_TIME = 0.3f;

        float lastUpdateTime = 0;
        Vector3 lastPosition = Vector3.zero;

        /// <summary>
        /// Only an instance with an active NetworkServer controls this interaction.
        /// </summary>
        protected override bool HasControl()
        {
            return NetworkServer.active;
        }

        public override void UpdateAbility()
        {
            base.UpdateAbility();
        }

        public void ForceGetClosestInteraction()
        {
            // Backdating the last update and resetting the last position let both checks pass at
            // once, as XBotInteract does.
            lastUpdateTime = Time.time - MIN_UPDATE_TIME;
            lastPosition = Vector3.zero;
            GetClosestInteraction(maxRange, interactionLayers, true);
        }

        protected override GameObject GetClosestInteraction(float range, LayerMask layers, bool includeTriggers = false)
        {
            // An NPC that stays in place never rescans on its own. Example: with the last scan at
            // 1.0 s, an NPC that has moved still gets the cached object at 1.2 s and rescans from
            // 1.3 s on.
            if(transform.position == lastPosition)
            {
                return currentInteractionObj;
            }

            if((Time.time - lastUpdateTime) < MIN_UPDATE_TIME)
            {
                return currentInteractionObj;
            }

            // Stamped before the scan, so the next call's throttle measures from this scan.
            lastPosition = transform.position;
            lastUpdateTime = Time.time;

            if (debug)
                Debug.LogFormat(gameObject, "XNPCInteract::GetClosestInteraction - {0} is updating it's closest interactions!", name);

            interactionsWithDistance.Clear();
            // The sphere is centred on the offset position, while the distances below are measured
            // from the transform position.
            int numFound = Physics.OverlapSphereNonAlloc(OffsetPos.GetOffsetPosition(), range, interactionColliders, layers, includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore );

            for(int i = 0; i < numFound; i++)
            {
                Collider interactCollider = interactionColliders[i];
                GameObject interactableObject = interactCollider.gameObject;
                if (interactableObject != null && interactableObject != gameObject)
                {
                    // Colliders whose parent is this NPC are ignored, as is the NPC's own collider
                    // above.
                    if (interactableObject.transform == null || interactableObject.transform.parent == null || interactableObject.transform.parent.gameObject != gameObject)
                    {
                        // Squared distance is compared against the interactable's range squared.
                        // For example, a range of 2 gives 4, so an object 1.5 m away (2.25) is
                        // kept.
                        float distanceToSqr = (transform.position - interactableObject.transform.position).sqrMagnitude;

                        XInteractable interactable = null;
                        // The XInteractable is looked up on the collider's parent when it has one,
                        // and otherwise on the collider's own object. Colliders with no
                        // XInteractable are skipped.
                        if (interactableObject.transform.parent != null)
                        {
                            interactable = Utility.GetComponentForType<XInteractable>(interactableObject.transform.parent.gameObject);
                        }
                        else
                        {
                            interactable = Utility.GetComponentForType<XInteractable>(interactableObject.gameObject);
                        }

                        if (interactable != null)
                        {
                            float interactionRange = interactable.GetInteractionRange(gameObject);
                            if (distanceToSqr > interactionRange * interactionRange)
                            {
                                continue;
                            }

                        }
                        else
                        {
                            continue;
                        }

                        interactionPos = interactableObject.transform.position;

                        // Interactables that carry a BaseCharacter are skipped, so an NPC never
                        // picks a character here.
                        BaseCharacter bc = Utility.GetComponentForType<BaseCharacter>(interactable.gameObject);
                        //Logic to deal with offsets
                        if (bc != null)
                        {
                            continue;
                        }
                        else
                        {
                            viewPos = OffsetPos.GetOffsetPosition();
                        }

                        // Anything on blockingLayers between the view position and the target
                        // rejects the candidate; triggers never block.
                        if (!Physics.Linecast(viewPos, interactionPos, blockingLayers, QueryTriggerInteraction.Ignore))
                        {
                            GameObjectWithDist newInteraction = new GameObjectWithDist();
                            newInteraction.gameObj = interactableObject;
                            newInteraction.distance = distanceToSqr;
                            newInteraction.interactionPos = interactionPos;

                            if (debugClosest)
                            {
                                Debug.LogFormat(gameObject, "XNPCInteract::GetClosestInteraction - Interactable {0}, Sqr Dist: {1}", newInteraction.gameObj.name, newInteraction.distance);
                            }

                            interactionsWithDistance.Add(newInteraction);
                        }
                    }
                }
            }

            if (interactionsWithDistance.Count > 0)
            {
                // The default entry has no object, so the first candidate is always taken. After
                // that, only a strictly smaller distance replaces it, so ties keep the earlier
                // collider in OverlapSphereNonAlloc order.
                GameObjectWithDist closest = new GameObjectWithDist();
                for (int i = 0; i < interactionsWithDistance.Count; i++)
                {
                    if (closest.gameObj != null)
                    {
                        if(closest.distance <= interactionsWithDistance[i].distance)
                        {
                            continue;
                        }
                    }

                    closest = interactionsWithDistance[i];
                }

                GameObject interactableObject = closest.gameObj;
                // The returned object is the collider's parent when it has one, matching where the
                // XInteractable was looked up.
                if (interactableObject.transform.parent != null)
                {
                    interactableObject = closest.gameObj.transform.parent.gameObject;
                }

                if (debugClosest)
                {
                    Debug.LogFormat(gameObject, "XNPCInteract::GetClosestInteraction - Closest interaction is {0}, Sqr Dist: {1}", interactableObject.name, closest.distance);
                }

                // The previous object is recorded before it is overwritten, even when the same
                // object is found again.
                prevInteractionObj = currentInteractionObj;
                currentInteractionObj = interactableObject;

                return interactableObject;
            }
            else
            {
                // With no candidate, the current interaction is cleared and null is returned.
                ClearInteraction();
                return null;
            }
        }
    }
}

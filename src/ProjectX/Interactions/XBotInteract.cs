/*
 * Picks, for a bot on the server, the nearest object it can interact with. GetClosestInteraction
 * is throttled: it returns the cached currentInteractionObj until the bot has moved and at least
 * MIN_UPDATE_TIME seconds have passed. It then overlaps a sphere and filters each hit by that
 * object's own scaled interaction range, by whether it is a character, and by line of sight. Of
 * the hits that remain, it keeps the one with the smallest squared distance.
 * ForceGetClosestInteraction resets both throttle values before calling the base
 * UpdateInteraction. The chosen object is the hit collider's parent when it has one, and the
 * previous choice moves to prevInteractionObj.
 */
using UnityEngine;
using UnityEngine.AI;
using Opsive.ThirdPersonController;
using UnityEngine.Networking;
using SELDELOR.Utils;
using ProjectX.Characters;
using ProjectX.EventSystem;

namespace ProjectX.Interactions {
    public class XBotInteract : XInteract {
        private const float MIN_UPDATE_TIME = 0.3f;      // Min time between update checks
        /// <summary>
        /// Scales each interactable's own range by 10 percent, so a range of 2 becomes 2.2 and is
        /// compared squared as 4.84.
        /// </summary>
        private const float INTERACTION_RANGE_MODIFIER = 1.1f;

        private Vector3 lastPosition = Vector3.zero;
        private float lastUpdateTime = 0;
        
        /// <summary>
        /// Interaction counts as controlled only where a server is active, so bot interaction is
        /// decided on the server or host.
        /// </summary>
        protected override bool HasControl() {
            return NetworkServer.active;
        }

        /// <summary>
        /// Zeroing lastUpdateTime and lastPosition stops the early-return checks in
        /// GetClosestInteraction from reusing the cached result. It then sets the base forceUpdate
        /// flag and runs UpdateInteraction at once.
        /// </summary>
        public void ForceGetClosestInteraction() {
            lastUpdateTime = 0;
            lastPosition = Vector3.zero;
            forceUpdate = true;
            UpdateInteraction();
        }

        // Used for Bot to get their current closest interactable
        protected override GameObject GetClosestInteraction(float range, LayerMask layers, bool includeTriggers = false) {

            // if this bot hasn't moved location, no need to update
            if (transform.position == lastPosition)
                return currentInteractionObj;

            // only allow updates so often
            if (Time.time - lastUpdateTime < MIN_UPDATE_TIME)
                return currentInteractionObj;

            // Both caches are written before the search, so even a search that finds nothing
            // starts a new throttle window.
            lastPosition = transform.position;
            lastUpdateTime = Time.time;

            // The list is reused across calls and holds only this call's unobstructed, in-range
            // candidates.
            interactionsWithDistance.Clear();

            // Distances and the line-of-sight test are measured from the bot's offset point, not
            // its pivot.
            Vector3 closestInteractPos = OffsetPos.GetOffsetPosition(); 
            // The overlap returns how many slots of the reusable interactionColliders buffer were
            // filled, and hits beyond the buffer's length are dropped. Trigger colliders count
            // only when includeTriggers is true.
            int numInteractables = Physics.OverlapSphereNonAlloc(closestInteractPos, range, interactionColliders, layers, includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore);
            for (int i = 0; i < numInteractables; i++) {
                Collider interactCollider = interactionColliders[i];
                GameObject tempInteractable = interactCollider.gameObject;

                if (tempInteractable != null && tempInteractable != this.gameObject) {
                    // ignore children of this object, which are separate objects that can't interact with
                    if (tempInteractable.transform != null && tempInteractable.transform.parent != null && tempInteractable.transform.parent.gameObject == this.gameObject)
                        continue;

                    // The XInteractable is looked up on the collider's parent when it has one,
                    // otherwise on the collider's own object.
                    XInteractable xInteractable = null;
                    if (tempInteractable.transform.parent != null) {
                        xInteractable = Utility.GetComponentForType<XInteractable>(tempInteractable.transform.parent.gameObject);
                    } else {
                        xInteractable = Utility.GetComponentForType<XInteractable>(tempInteractable.gameObject);
                    }
                        
                    // A hit without an XInteractable is logged as an error and skipped, not
                    // treated as a candidate.
                    if(xInteractable==null) {
                        Debug.LogErrorFormat(tempInteractable, "No XInteractable Component found for Interaction: {0}", tempInteractable.name);
                        continue;
                    }

                    // get position of Interactable object and check distance
                    interactionPos = tempInteractable.transform.position;
                    // The OffsetPosition is read from the XInteractable's object, which may be the
                    // parent rather than the hit collider.
                    OffsetPosition offsetPosition = Utility.GetComponentForType<OffsetPosition>(xInteractable.gameObject);
                    if (offsetPosition != null) {
                        // use offsetPosition instead, if it exists - use collider
                        interactionPos = offsetPosition.GetOffsetPosition();
                    }
                    // Squared distance avoids a square root; it is checked against the squared
                    // scaled range and later used to rank candidates.
                    float sqrDistance = (closestInteractPos - interactionPos).sqrMagnitude;

                    // for bots, use interaction range specific to each object vice constant interaction range
                    float localInteractRange = xInteractable.GetInteractionRange(this.gameObject) * INTERACTION_RANGE_MODIFIER;
                    // Example: a range of 3 scales to 3.3, giving a limit of 10.89. A candidate
                    // 3.2 away (10.24) passes, while one 3.4 away (11.56) is skipped.
                    if (sqrDistance <= localInteractRange*localInteractRange) {
                        // if interactable is a BaseCharacter, exclude, bot's don't directly target player's, only use weapons
                        BaseCharacter interactableCharacter = Utility.GetComponentForType<BaseCharacter>(xInteractable.gameObject);
                        // Any object carrying a BaseCharacter is dropped even when it is in range
                        // and in view.
                        if(interactableCharacter != null) 
                            continue;

                        // check using Linecast for obstructions
                        if (!Physics.Linecast(closestInteractPos, interactionPos, blockingLayers, QueryTriggerInteraction.Ignore)) {
                            // The stored gameObj is the hit collider's own object; the parent is
                            // resolved only for the winner below.
                            GameObjectWithDist tempInteract = new GameObjectWithDist();
                            tempInteract.gameObj = tempInteractable; 
                            tempInteract.distance = sqrDistance;
                            tempInteract.interactionPos = interactionPos; 

                            if (debugClosest) {
                                Debug.LogFormat(this.gameObject, "XNPCInteract::GetClosestInteraction - Interactable {0}, Sqr Dist: {1}", tempInteract.gameObj.name, tempInteract.distance);
                            }
                            interactionsWithDistance.Add(tempInteract);
                        }
                    }
                }
            }

            if (interactionsWithDistance.Count > 0) {
                GameObjectWithDist closestInteract;
                closestInteract = new GameObjectWithDist();

                // The first candidate is taken because the fresh struct has no gameObj; later ones
                // replace it only when strictly closer, so ties keep the earlier hit. Example:
                // distances 4, 1, 1 select the entry at index 1.
                for (int i = 0; i < interactionsWithDistance.Count; ++i) {
                    if (closestInteract.gameObj != null) {
                        if (!(closestInteract.distance > interactionsWithDistance[i].distance))
                            continue;
                    }
                    closestInteract = interactionsWithDistance[i];
                }

                // use the parent transform for interaction object purposes
                GameObject tempInteractObj = closestInteract.gameObj;
                if (tempInteractObj.transform.parent != null) {
                    tempInteractObj = tempInteractObj.transform.parent.gameObject;
                }
                    
                if (debugClosest) {
                    Debug.LogFormat(this.gameObject, "XNPCInteract::GetClosestInteraction - Closest interaction is {0}, Sqr Dist: {1}", tempInteractObj.name, closestInteract.distance);
                }

                // The old choice is kept in prevInteractionObj before the new one replaces it.
                prevInteractionObj = currentInteractionObj;
                currentInteractionObj = tempInteractObj;
                return tempInteractObj;
            }

            // With no candidates, the base ClearInteraction runs before null is returned.
            ClearInteraction();
            // nothing found
            return null;
        } // GetClosestInteraction
    } // XBotInteract
} // ProjectX

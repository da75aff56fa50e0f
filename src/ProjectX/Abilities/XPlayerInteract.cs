/*
 * Chooses and highlights the object the local player would interact with. GetClosestInteraction
 * gathers colliders in a sphere around the base offset position and resolves each to an
 * XInteractable on its parent or on itself. It drops candidates that are out of that
 * interactable's range, nearer to the camera than the player point, not visible, or inside the
 * screen margins. From what remains it picks the candidate nearest the screen centre and returns
 * its parent. Highlights follow the choice: the old target and the other candidates are turned off
 * and the new target on, and both clear overrides turn highlights off before the base class clears
 * its state.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Audio;

namespace ProjectX.Abilities
{
    public class XPlayerInteract : XInteract
    {
        /// <summary>
        /// A fraction of screen width ignored at the left and right; 0.25 on a 1920-pixel screen
        /// keeps only x between 480 and 1440.
        /// </summary>
        [SerializeField, Tooltip("Region which defines margin for X screen position when targetting an interaction")]
        private float screenMarginX = 0.25f;

        /// <summary>
        /// A fraction of screen height; 0.1 on 1080 pixels keeps only y between 108 and 972.
        /// </summary>
        [SerializeField, Tooltip("Region which defines margin for Y screen position when targetting an interaction")]
        private float screenMarginY = 0.1f;

        private XPlayer _player = null;

        private XPlayer Player
        {
            get
            {
                // The lookup is retried, and the error logged again, on each access while no
                // XPlayer is found.
                if (_player == null)
                {
                    _player = m_GameObject.GetComponentForType<XPlayer>();
                    if (_player == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XInteract ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", name);
                    }
                }

                return _player;
            }
        }


        #region Ability Base

        /// <summary>
        /// May the ability be interrupted by the local player.
        /// </summary>
        /// <returns></returns>
        protected override bool HasControl()
        {
            // Only the local player's copy reports control; every remote copy returns false.
            if (Player != null)
            {
                if (Player.isLocalPlayer)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// May the ability be interrupted by another ability.
        /// </summary>
        /// <returns>True if the ability can be interrupted.</returns>
        protected override bool CanInteract()
        {
            if (Player != null)
            {
                // A dead player or one with input blocked cannot interact; when no XPlayer is
                // found the base rule decides.
                if (!Player.IsAlive || !Player.InputAllowed)
                {
                    return false;
                }
            }

            return base.CanInteract();
        }

        #endregion
        #region Interactions

        protected override GameObject GetClosestInteraction(float range, LayerMask layers, bool includeTriggers = false)
        {
            // Without a camera component the method falls through to ClearInteraction and returns
            // null.
            XPlayerCamera playerCam = m_GameObject.GetComponentForType<XPlayerCamera>();
            if (playerCam != null)
            {
                // Every `screenMargin` pixels around the outside of the screen is ignored, 
                // allowing targets that we are "facing" but are too far away to snap to
                float screenWidth = playerCam.PlayerCamera.pixelWidth;
                // The camera's pixel size turns the fractional margins into pixel bounds for the
                // screen test below.
                float screenHeight = playerCam.PlayerCamera.pixelHeight;
                float screenMarginXPixel = screenWidth * screenMarginX;
                float screenMarginYPixel = screenHeight * screenMarginY;

                // if we find a better candidate, the screen distance will be below this number
                interactionsWithDistance.Clear();

                // include costing to offset it to shooter position...
                Vector3 playerCamSqrPos = gameObject.transform.position;
                OffsetPosition playerOffsetPos = m_GameObject.GetComponentForType<OffsetPosition>();
                if (playerOffsetPos != null)
                {
                    // An OffsetPosition on the character replaces its transform position as the
                    // player point.
                    playerCamSqrPos = playerOffsetPos.GetOffsetPosition();
                }

                // Calculate the closest interaction in the vicinity
                // Use our object if there are no valid interactions

                float closestInteractionDistSqr = Vector3.SqrMagnitude(playerCamSqrPos - playerCam.PlayerCamera.transform.position);

                // The sphere is centred on the base OffsetPos and holds at most as many hits as
                // the interactionColliders array has room for.
                int numFound = Physics.OverlapSphereNonAlloc(OffsetPos.GetOffsetPosition(), range, interactionColliders,
                                                                layers, includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore);

                for (int i = 0; i < numFound; i++)
                {
                    Collider ourCollider = interactionColliders[i];

                    GameObject interactableGameObject = ourCollider.gameObject;
                    // Colliders on the character itself or on its direct children are never
                    // candidates.
                    if (interactableGameObject == null || interactableGameObject == gameObject)
                        continue;
                    if (interactableGameObject.transform != null && interactableGameObject.transform.parent != null && interactableGameObject.transform.parent.gameObject == gameObject)
                    {
                        // skip object...
                        continue;
                    }

                    // note this object and then check for notified object, this will get priority over this game object
                    ProjectX.Interactions.XInteractable ourInteractable = null;
                    // A collider with a parent is resolved only through that parent, so a child
                    // collider whose parent has no XInteractable is skipped even if the child has
                    // one.
                    if (interactableGameObject.transform.parent != null)
                    {
                        ourInteractable = interactableGameObject.transform.parent.gameObject.GetComponentForType<ProjectX.Interactions.XInteractable>();
                    }
                    else
                    {
                        ourInteractable = interactableGameObject.gameObject.GetComponentForType<ProjectX.Interactions.XInteractable>();
                    }

                    if (ourInteractable == null)
                    {
                        continue;
                    }

                    // Each interactable sets its own range for this player, checked in addition to
                    // the sphere radius.
                    float interactRange = ourInteractable.GetInteractionRange(gameObject);

                    // pass the collider and test relationship using the centre of the object's bounds
                    interactionPos = interactableGameObject.transform.position;
                    OffsetPosition offsetPos = ourInteractable.gameObject.GetComponentForType<OffsetPosition>();
                    if (offsetPos != null)
                    {
                        interactionPos = offsetPos.GetOffsetPosition();
                    }

                    // need to offset to shooters view position
                    viewPos = OffsetPos.GetOffsetPosition();
                    float distance = Vector3.SqrMagnitude(interactionPos - viewPos);
                    // Both sides are squared; a range of 2 rejects squared distances above 4.
                    if (distance > (interactRange * interactRange))
                    {
                        continue;
                    }

                    // if find an interaction obj quicker than this then ignore it...
                    distance = Vector3.SqrMagnitude(interactionPos - playerCam.PlayerCamera.transform.position);
                    if (distance < closestInteractionDistSqr)
                    {
                        continue;
                    }

                    // Line of sight is tested from the view point to the candidate through the
                    // base CanSee.
                    if (CanSee( playerCam.PlayerCamera, viewPos, interactionPos, ourCollider, includeTriggers))
                    {
                        // interaction object must be at least `screenMarginPixel` away from the edge of the screen
                        Vector3 screenPosWorld = playerCam.PlayerCamera.WorldToScreenPoint(interactionPos);
                        // The bounds are strict, so a point exactly on a margin line is rejected.
                        if (screenPosWorld.x > screenMarginXPixel && screenPosWorld.x < screenWidth - screenMarginXPixel &&
                            screenPosWorld.y > screenMarginYPixel && screenPosWorld.y < screenHeight - screenMarginYPixel)
                        {
                            // reset
                            GameObjectWithDist objectWithDist = new GameObjectWithDist();

                            // The smaller the screen distance, the closer this object is to the shooter point of view
                            objectWithDist.gameObj = interactableGameObject;
                            // The score is distance from the screen centre, not world distance, so
                            // the most centred candidate wins.
                            objectWithDist.distance = SELDELOR.Utils.CameraUtils.GetDistanceFromScreenCenter(playerCam.PlayerCamera, interactionPos);
                            objectWithDist.interactionPos = interactionPos;

                            if (debugClosest)
                            {
                                DebugLog.Log(this, string.Format("GetClosestInteraction - Interactable {0}, Screen Dist Sq: {1}, SX: {2}, SY: {3}", interactableGameObject.name, objectWithDist.distance, screenPosWorld.x, screenPosWorld.y));
                                Debug.LogFormat(interactableGameObject, "GetClosestInteraction: {0}", interactableGameObject.name);
                            }

                            interactionsWithDistance.Add(objectWithDist);
                        }
                        else if (debugClosest)
                        {
                            DebugLog.Log(this, string.Format("GetClosestInteraction - Outside Screen Pos - Interactable {0}, SX: {1}, SY: {2}", interactableGameObject.name, screenPosWorld.x, screenPosWorld.y));
                        }
                    }
                }

                if (interactionsWithDistance.Count > 0)
                {
                    GameObjectWithDist closestInteraction = new GameObjectWithDist();
                    for (int i = 0; i < interactionsWithDistance.Count; i++)
                    {
                        // A strict comparison means that among equal scores the earliest candidate
                        // in the list is kept.
                        if (closestInteraction.gameObj == null || closestInteraction.distance > interactionsWithDistance[i].distance)
                        {
                            closestInteraction = interactionsWithDistance[i];
                        }
                    }

                    // use closest...
                    GameObject ourGameObject = closestInteraction.gameObj;

                    if (ourGameObject.transform.parent != null)
                    {
                        // The parent is returned, matching where the XInteractable was looked up
                        // for child colliders.
                        ourGameObject = ourGameObject.transform.parent.gameObject;
                    }


                    interactionPos = closestInteraction.interactionPos;

                    if (debugClosest)
                    {
                        DebugLog.Log(this, string.Format("Closest Interaction - Interactable {0}, Screen Dist Sq: {1}", ourGameObject.name, closestInteraction.distance));
                        Debug.LogFormat(ourGameObject, "Closest Interaction: {0}", ourGameObject.name);
                    }

                    // The previous target loses its highlight only when the choice changes, so a
                    // target that stays chosen keeps its highlight.
                    if (currentInteractionObj != null && currentInteractionObj != ourGameObject)
                    {
                        // disable highlight
                        EnableHighlight(currentInteractionObj, false);
                    }

                    // use first closest (0) only if has highlight...
                    for (int i = 1; i < interactionsWithDistance.Count; i++)
                    {
                        GameObject clearHighlightObj = interactionsWithDistance[i].gameObj;
                        if (clearHighlightObj != null)
                        {
                            EnableHighlight(clearHighlightObj, false);
                        }
                    }

                    prevInteractionObj = currentInteractionObj;
                    // The old target is kept in prevInteractionObj so that
                    // ClearPreviousInteraction can turn off its highlight later.
                    currentInteractionObj = ourGameObject;

                    EnableHighlight(currentInteractionObj, true);

                    return ourGameObject;
                }
            }

            // Reached with no camera or no surviving candidate; the current target's highlight is
            // turned off and the base state cleared.
            ClearInteraction();

            return null;
        }
        #endregion
        /// <summary>
        /// Clears the interactable. There is no longer an active interactable.
        /// </summary>
        public override void ClearInteraction()
        {
            if (currentInteractionObj != null)
            {
                // The highlight is turned off before the base call clears the current target.
                EnableHighlight(currentInteractionObj, false);
            }
            base.ClearInteraction();
        }

        public override void ClearPreviousInteraction()
        {
            if (prevInteractionObj != null)
            {
                // The previous target's highlight is turned off before the base class clears that
                // reference.
                EnableHighlight(prevInteractionObj, false);
            }
            base.ClearPreviousInteraction();
        }

        private void EnableHighlight(GameObject objectToHighlight, bool bEnable)
        {
            if (objectToHighlight != null)
            {
                var ourInteractable = objectToHighlight.GetComponentForType<ProjectX.Interactions.XInteractable>();
                if (ourInteractable != null)
                {
                    // The call passes the player's id, so Player must resolve here.
                    ourInteractable.EnableHighlightEffect(bEnable, Player.PlayerID);
                }
            }
        }


        void OnDrawGizmos()
        {
            if (debug)
            {
                Gizmos.color = Color.green;
                // The gizmo shows maxRange around OffsetPos, the sphere used when the caller
                // passes maxRange as the range.
                Gizmos.DrawWireSphere(OffsetPos.GetOffsetPosition(), maxRange);
                Gizmos.color = Color.white;
            }
        }
    }
}

using UnityEngine;

namespace ProjectX.Player
{
    class XPlayerMovementAvoidance
    {
        #region Defines

		#endregion
		#region Properties
		#endregion
		#region Vars

        [System.NonSerialized] static bool debug = false;
        /// <summary>
        /// Used twice: as the dead zone for player input and as the squared arrival distance, which
        /// is 0.1 units.
        /// </summary>
        const float MAX_SQR_TARGET_REACHED_DIST = 0.01f;
        /// <summary>
        /// A cosine threshold: a dot product of 0.1 is an angle of about 84 degrees.
        /// </summary>
        const float MIN_COS_VARIATION = 0.1f;

        Vector3 startPosition;
        Vector3 targetPosition;
        Vector3 startVector;
		#endregion
		#region Construction
        internal XPlayerMovementAvoidance (Vector3 inStartPosition, Vector3 inTargetPosition)
        {
            startPosition = inStartPosition;
            targetPosition = inTargetPosition;

            startVector = (targetPosition - startPosition);
            startVector.Normalize ();

            if (debug) {
                Debug.LogFormat ("new XPlayerMovementAvoidance inStartPosition = {0}, inTargetPosition = {1}, startVector = {2}", inStartPosition, inTargetPosition, startVector);
            }
        }
        #endregion
        #region Public Functions
        internal bool GetInputForCurrentDestination(ref float forward, ref float sides, XCharacterMovement movingEntity)
        {
            // Any player input beyond the dead zone cancels avoidance, so manual control always
            // wins.
            if (Mathf.Abs (forward) > MAX_SQR_TARGET_REACHED_DIST || Mathf.Abs (sides) > MAX_SQR_TARGET_REACHED_DIST) {
                if (debug) {
                    SELDELOR.Utils.DebugLog.Log (movingEntity, string.Format("canceled due to player input, forward:{0}, sides {1}", forward, sides));
                }
                return false;
            }

            var currentToDestination = targetPosition - movingEntity.transform.position;
            var sqrDistToTarget = currentToDestination.sqrMagnitude;
            if (sqrDistToTarget <= MAX_SQR_TARGET_REACHED_DIST) {
                if (debug) {
                    SELDELOR.Utils.DebugLog.Log (movingEntity, string.Format("sqrDistToTarget < MAX_SQR_TARGET_REACHED_DIST, sqrDistToTarget = {0}",sqrDistToTarget));
                }
                return false;
            }

            currentToDestination.Normalize ();
            float dotDest = Vector3.Dot (startVector, currentToDestination);
            // Ends steering once the direction to the target has turned more than about 84 degrees
            // away from the start direction, for example after the character has passed the target
            // and the direction has flipped.
            if (dotDest < MIN_COS_VARIATION) {
                if (debug) {
                    SELDELOR.Utils.DebugLog.Log (movingEntity, string.Format("dotDest < MIN_COS_VARIATION, dotDest = {0}", dotDest));
                }
                return false;
            }

            var camRotObj = movingEntity.CamRotObj.transform;

            // Both values are projections of the unit direction onto the camera axes. A target
            // straight to the camera's right gives forward 0 and sides 1. The references are
            // written before the check below, so they keep these values even when it returns
            // false.
            forward = GetForward (currentToDestination, camRotObj.forward.normalized);
            sides = GetSide (currentToDestination, camRotObj.right.normalized);

            if (Mathf.Abs (forward) < MIN_COS_VARIATION && Mathf.Abs (sides) < MIN_COS_VARIATION) {
                if (debug) {
                    SELDELOR.Utils.DebugLog.Log (movingEntity, string.Format("canceled due to small movement amount, forward:{0}, sides {1}", forward, sides));
                }
                return false;
            }

            return true;
        }
        #endregion
        #region Private Functions

        float GetForward (Vector3 currentToDestination, Vector3 camForward) {
            return Vector3.Dot (camForward, currentToDestination);
        }

        float GetSide (Vector3 currentToDestination, Vector3 camRight) {
            return Vector3.Dot (camRight, currentToDestination);
        }
		#endregion
        #region Event Handlers
		#endregion
    }
}

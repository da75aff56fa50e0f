/*
 * Extends a movement record with the state needed to move a character toward a target point
 * reported by the network. The constructor measures the flat XZ distance and direction from the
 * current position to the target. From that distance it sets a failure limit that
 * CheckMovementHasFailed compares with the distance travelled, which outside code updates through
 * DistanceTraveledToTarget. TeleportToUseBaseValues snaps the character to the record's position
 * and recomputes the distance and direction from there. NextTarget lets records be chained.
 */
using UnityEngine;

using SELDELOR.Utils;

namespace ProjectX.Player
{
    public class XTargetRecord : XMovementRecord
    {
        #region Defines

		#endregion
		#region Properties
        public bool IsCompleted {
            get {
                return isCompleted;
            }
            set {
                isCompleted = value;
            }
        }

        public float CatchUpSpeed {
            get{
                return catchUpSpeed;
            }
            set {
                catchUpSpeed = value;
            }
        }

        public Vector3 TargetDirection {
            get {
                return targetDirection;
            }
            set {
                targetDirection = value;
            }
        }

        public Vector3 TargetPosition {
            get {
                return targetPosition;
            }
            set {
                targetPosition = value;
            }
        }

        public float DistanceTraveledToTarget {
            get {
                return distanceTraveledToTarget;
            }
            set {
                distanceTraveledToTarget = value;
            }
        }

        public XTargetRecord NextTarget {
            get {
                return nextTarget;
            }
            set {
                nextTarget = value;
            }
        }

        public Vector3 StartPosition {
            get {
                return startPosition;
            }
            set {
                startPosition = value;
            }
        }

        public float DistanceToEstimate {
            get {
                return distanceToEstimate;
            }
            set {
                distanceToEstimate = value;
            }
        }
        #endregion
        #region Vars
        const float TARGET_FAILURE_DIST_ADD = 1;
        const float TARGET_FAILURE_DIST_MULTY = 2;

        //Target
        public static bool debug = false;
        /// <summary>
        /// Stays -1 when the start and target coincide on the XZ plane, which
        /// CheckMovementHasFailed treats as no estimate.
        /// </summary>
        float distanceToEstimate = -1;

        Vector3 targetDirection = Vector3.forward;
        Vector3 targetPosition = Vector3.zero;
        Vector3 startPosition = Vector3.zero;

        float catchUpSpeed;
        bool isCompleted;
        float distanceTraveledToTarget;
        float failureDistance;

        float startDistSQRFromConfirmedPos;

        XTargetRecord nextTarget;
        #endregion
        #region Construction
        public XTargetRecord (Vector3 currentPosition, Vector3 inTargetPosition, double timestamp, Vector3 position, Vector3 forward, float speed, float catchUpSpeed)
        {
            this.catchUpSpeed = catchUpSpeed;

            // Position and forward from the record are stored by SetUp; currentPosition is where
            // the character actually is when the target starts.
            SetUp (timestamp, position, forward, speed);

            targetDirection = forward;
            targetPosition = inTargetPosition;
            startPosition = currentPosition;

            var targetDiff = (inTargetPosition - currentPosition);
            targetDiff.y = 0;

            var sqrDist = targetDiff.sqrMagnitude;

            if (sqrDist > 0) {
                distanceToEstimate = targetDiff.magnitude;
                targetDirection = targetDiff.normalized;
            }
            // Example: a flat distance of 3 gives a failure limit of 3 × 2 + 1 = 7 units
            // travelled.
            failureDistance = distanceToEstimate * TARGET_FAILURE_DIST_MULTY + TARGET_FAILURE_DIST_ADD;

            // Squared gap between where the character is and the record's position.
            startDistSQRFromConfirmedPos = (currentPosition - position).sqrMagnitude;
        }
        #endregion
        #region Public Functions
        internal bool CheckMovementHasFailed () {
            // Reports failure only when the character started more than 0.2 units (0.04 squared)
            // from the record's position, a distance estimate exists, and it has travelled past
            // the failure limit.
            if (startDistSQRFromConfirmedPos > 0.04f && distanceToEstimate > 0 && distanceTraveledToTarget > failureDistance) {
                return true;
            }

            return false;
        }

        internal void TeleportToUseBaseValues (XCharacterMovement characterToReset) {

            if (debug) {
                DebugLog.Log (characterToReset, string.Format ("TeleportToUseBaseValues - Target: {0}, Old Pos: {1}, New Pos: {2}, Target Pos: {3}",characterToReset.name, characterToReset.transform.position, Position, targetPosition));
            }

            characterToReset.transform.position = Position;
            startPosition = Position;
            distanceTraveledToTarget = 0;
            // Setting this to zero means CheckMovementHasFailed returns false for this record from
            // now on.
            startDistSQRFromConfirmedPos = 0;

            var targetDiff = targetPosition - startPosition;
            targetDiff.y = 0;

            var sqrDist = targetDiff.sqrMagnitude;

            if (sqrDist > 0) {
                distanceToEstimate = targetDiff.magnitude;
                targetDirection = targetDiff.normalized;
            } else {
                distanceToEstimate = -1;
                targetDirection = Forward;
            }
        }

        #endregion
        #region Private Functions

		#endregion
    }
}

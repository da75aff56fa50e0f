/*
 * Sends this actor's position to analytics every 1.5 seconds while it is the local player or a
 * server-side AI. Awake looks up the actor once and starts the coroutine, and OnDestroy stops it.
 */
using UnityEngine;
using System.Collections;
using SELDELOR.Utils;
using ProjectX.Characters;

namespace ProjectX.XAnalytics {

    public class XAnalyticReporterMovement : MonoBehaviour {

        /// <summary>
        /// Read only in Awake, so later changes don't alter the running interval.
        /// </summary>
        private float TIME_BETWEEN_UPDATES = 1.5f;

        private XActor myActor;
        private IEnumerator updateCoroutine;

        void Awake () {

            myActor = gameObject.GetComponent<XActor> ();

            if (myActor != null) {
                updateCoroutine = FirePositionUpdate(TIME_BETWEEN_UPDATES);

                StartCoroutine(updateCoroutine);
            }
        }

        void OnDestroy() {
            if (updateCoroutine != null) {
                StopCoroutine(updateCoroutine);
            }
        }

        /// <summary>
        /// The first report goes out at once, then one after each wait; WaitForSeconds follows
        /// scaled time. The loop ends once the cached actor is destroyed.
        /// </summary>
        IEnumerator FirePositionUpdate(float timeBetweenUpdates) {

            WaitForSeconds updateWait = new WaitForSeconds(timeBetweenUpdates);

            while (myActor != null) {

                if (myActor.IsLocalPlayerOrServerAI) {
                    AnalyticsManager.Instance.SendPlayerPosition (myActor);
                }

                yield return updateWait;
            }
        }
    }
}

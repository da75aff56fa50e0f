/*
 * Emits environment events from a GameObject through the global event handler.
 * StartGeneratingEvent looks up the event definition for a type from the manager. Interval
 * definitions get a coroutine that fires repeatedly and is tracked by type. Non-interval
 * definitions fire once immediately and are not tracked. StopGeneratingEvent halts a tracked
 * coroutine, and the event position comes from an OffsetPosition component when one is present,
 * otherwise from the transform.
 */
using ProjectX.Interactions;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;

namespace ProjectX.EventSystem
{
    public class EnvironmentEventGenerator : MonoBehaviour
    {
        /// <summary>
        /// Per-instance switch for the warning logs and the gizmo sphere.
        /// </summary>
        public bool debug;

        /// <summary>
        /// Holds only interval events, with at most one running coroutine per type.
        /// </summary>
        private Dictionary<EnvironmentEventType, Coroutine> generatedEvents = new Dictionary<EnvironmentEventType, Coroutine>(24);

        private OffsetPosition offsetPosition;

        // =========================================================================================
        // Main Methods
        // =========================================================================================

        void Awake()
        {
            // May be null; GetEventPosition falls back to the transform position.
            offsetPosition = Opsive.ThirdPersonController.Utility.GetComponentForType<OffsetPosition>(gameObject);
        }

        // =========================================================================================
        // GET/FIND/SET Methods
        // =========================================================================================

        public void StartGeneratingEvent(EnvironmentEventType type, GameObject secondaryObject = null)
        {
            // A second start for an active type is ignored, including its secondaryObject, until
            // the type is stopped.
            if (generatedEvents.ContainsKey(type))
            {
                if (debug)
                {
                    Debug.LogWarningFormat(gameObject, "EnvironmentEventGenerator::StartGeneratingEvent - {0} is already generating {1}.",
                                                            gameObject.name, type.ToString());
                }
                return;
            }

            var envEvent = Singleton<EnvironmentEventManager>.Instance.GetEnvironmentEventForType(type);
            // No definition exists for this type, so nothing is emitted and nothing is tracked.
            if (envEvent == null)
            {
                return;
            }

            if (debug)
            {
                Debug.LogWarningFormat(gameObject, "EnvironmentEventGenerator::StartGeneratingEvent - {0} starting to generate {1} (isInterval? {2}).",
                                                        gameObject.name, type.ToString(), envEvent.IsInterval);
            }

            if (envEvent.IsInterval)
            {
                // StartCoroutine runs the body up to its first yield, so the first event fires
                // right here, before this call returns.
                generatedEvents.Add(type, StartCoroutine(GenerateIntervalEvent(envEvent, secondaryObject)));
            }
            else
            {
                // One-shot events are not stored, so a later StopGeneratingEvent for this type
                // finds nothing and only logs.
                GenerateEvent(envEvent, secondaryObject);
            }
        }

        public void StopGeneratingEvent(EnvironmentEventType type)
        {
            Coroutine generatingCoroutine;
            if (generatedEvents.TryGetValue(type, out generatingCoroutine))
            {
                if (debug)
                {
                    Debug.LogWarningFormat(gameObject, "EnvironmentEventGenerator::StartGeneratingEvent - {0} stopping generating {1}.",
                                                            gameObject.name, type.ToString());
                }
                // Removing the entry after stopping the coroutine lets the same type be started
                // again.
                StopCoroutine(generatingCoroutine);
                generatedEvents.Remove(type);
            }
            else if (debug)
            {
                Debug.LogWarningFormat(gameObject, "EnvironmentEventGenerator::StopGeneratingEvent - {0} is not generating {1}.",
                                                            gameObject.name, type.ToString());
            }

        }

        // =========================================================================================
        // Utility Methods
        // =========================================================================================

        private void GenerateEvent(EnvironmentEvent envEvent, GameObject secondaryObject)
        {
            if (debug)
            {
                Debug.LogFormat(gameObject, "EnvironmentEventGenerator::GenerateEvent - {0} generating {1} event.", gameObject.name, envEvent.EventType.ToString());
            }
            // The argument order (source, position, event, secondary object) matches the
            // four-parameter signature that CharacterEvents registers; the position is read at
            // emission time.
            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.EnvironmentEvent),
                                        gameObject, GetEventPosition(), envEvent, secondaryObject);
        }

        private IEnumerator GenerateIntervalEvent(EnvironmentEvent envEvent, GameObject secondaryObject)
        {
            // The period is read once when the coroutine starts. With TimePeriod 2, events fire at
            // 0, 2, 4 s and so on, and later changes to TimePeriod are not picked up.
            WaitForSeconds interval = new WaitForSeconds(envEvent.TimePeriod);
            while (true)
            {
                GenerateEvent(envEvent, secondaryObject);
                yield return interval;
            }
        }

        private Vector3 GetEventPosition()
        {
            if (offsetPosition != null)
            {
                return offsetPosition.GetOffsetPosition();
            }
            return transform.position;
        }

        // =========================================================================================
        // OnGUI Methods
        // =========================================================================================

        void OnDrawGizmos()
        {
            // Draws a red 0.1-radius sphere at the emission point only when debug is on, then
            // restores the gizmo colour.
            if (debug)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(GetEventPosition(), 0.1f);
                Gizmos.color = Color.white;
            }
        }
    }
}

/*
 * Detects when an actor has stood still on top of another actor and asks it to step aside. Each
 * frame, Update adds to an idle timer while the XActor is not moving and resets it whenever it
 * moves. Once the idle time passes minIdleTime, a single physics overlap test is cached. If that
 * test finds an overlap, GetOverlapAvoidancePosition samples random NavMesh points, either around
 * the actor or inside the interaction area of an active vignette. It tests each point with
 * IsOverlapping and sends the first clear one as an ActorOverlap event to this GameObject. A
 * respawn event clears the idle state so the cycle can start again.
 */
using SELDELOR;
using SELDELOR.AI;
using ProjectX.Abilities;
using ProjectX.EventSystem;
using ProjectX.Characters;
using ProjectX.Interactions;
using UnityEngine;
using UnityEngine.AI;
using Opsive.ThirdPersonController;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.AI
{
    public class ActorOverlap : MonoBehaviour
    {
        /// <summary>
        /// When false, UpdateActorOverlapEvents returns at once, so idle time is not tracked and no
        /// overlap test or event happens.
        /// </summary>
        [Tooltip("Send overlap events to this gameObject")] public bool sendEvents;
        [Tooltip("Distance to check if actor is overlapping.")] public float overlapRadius = 0.35f;

        [SerializeField]
        [Range(0.3f, 4.0f)]
        [Tooltip("How long (in seconds) before the actor is considered idle and an event is sent (if overlapping another actor).")]
        private float minIdleTime = 1.0f;

        /// <summary>
        /// Used as the loop bound in GetOverlapAvoidancePosition, so this is the number of random
        /// candidates tried per call.
        /// </summary>
        [Tooltip("How many times to try finding an avoidance position in a single update.")]
        [Range(3.0f, 20.0f)]
        [SerializeField]
        private float maxAvoidanceIterations = 10.0f;

        /// <summary>
        /// Upper bound of the random distance from the actor for candidates when no vignette is
        /// given.
        /// </summary>
        [Tooltip("Radius (in metres) to check for an avoidance position from.")]
        [SerializeField]
        [Range(0.75f, 3.0f)]
        private float maxAvoidanceRange = 1.25f;

        /// <summary>
        /// Seconds spent not moving, reset to zero on any frame where the actor moves.
        /// </summary>
        private float idleTime = 0.0f;
        /// <summary>
        /// Latches after one successful event so the actor is not told again until it moves or
        /// respawns.
        /// </summary>
        private bool overlapEventSent = false;
        /// <summary>
        /// Lets the physics overlap test run once per idle period; isOverlapping then holds its
        /// result until the next reset.
        /// </summary>
        private bool overlapCheckComplete = false;
        private bool isOverlapping = false;

        /// <summary>
        /// Shared result buffer for OverlapSphereNonAlloc, so at most 8 colliders are examined per
        /// test.
        /// </summary>
        private Collider[] interactionColliders = new Collider[8];

        private XActor actor;

        void Start()
        {
            // Resets the idle state before the first Update.
            ResetOverlap();
            // UpdateActorOverlapEvents reads actor.IsMoving every frame, so it depends on this
            // lookup.
            actor = Utility.GetComponentForType<XActor>(gameObject);
            if (actor == null)
            {
                Debug.LogError("ActorOverlap::Start couldn't find XActor component on gameObject");
            }
        }

        private void OnEnable()
        {
            // NPC.DoRespawn executes OnRespawn on this same GameObject, which is how a respawned
            // actor gets a fresh idle period.
            EventHandler.RegisterEvent(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.OnRespawn), OnCharacterRespawn);
        }

        private void OnDisable()
        {
            EventHandler.UnregisterEvent(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.OnRespawn), OnCharacterRespawn);
        }

		void OnCharacterRespawn()
        {
            ResetOverlap();
        }

        /// <summary>
        /// isOverlapping is left as is because overlapCheckComplete being false forces it to be
        /// recomputed before it is read again.
        /// </summary>
        void ResetOverlap()
        {
            this.idleTime = 0.0f;
            this.overlapEventSent = false;
            this.overlapCheckComplete = false;
        }

        void Update()
        {
            UpdateActorOverlapEvents();
        }

        void UpdateActorOverlapEvents()
        {
            if (this.sendEvents == false)
            {
                return;
            }

            if (actor.IsMoving == true)
            {
                ResetOverlap();
            }
            else
            {
                idleTime += Time.deltaTime;
            }

            // The event is sent only after the actor has been still for longer than minIdleTime.
            // For example, with minIdleTime 1.0 at 60 fps, it takes about 61 idle frames.
            if (idleTime > this.minIdleTime && !overlapEventSent)
            {
                if (this.overlapCheckComplete == false)
                {
                    this.overlapCheckComplete = true;
                    this.isOverlapping = IsOverlapping(transform.position);
                }

                // If no clear position is found, overlapEventSent stays false, so the search is
                // repeated every frame while the cached overlap result stays true.
                if (this.isOverlapping)
                {
                    Vignette vignette_ability = Utility.GetComponentForType<Vignette>(gameObject);
                    VignetteInteractable target_vignetter = null;
                    // An actor that is vignetting or has the ability active looks for its new spot
                    // inside the target vignette's interaction area instead of around itself.
                    if (vignette_ability && (vignette_ability.IsVignetting || vignette_ability.IsActive))
                    {
                        target_vignetter = vignette_ability.TargetVignette;
                    }

                    Vector3 avoid_position;
                    bool found_position = GetOverlapAvoidancePosition(out avoid_position, target_vignetter);
                    
                    if (found_position)
                    {
                        // Send event to AI/XActor
                        EventHandler.ExecuteEvent<Vector3>(this.gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ActorOverlap), avoid_position);
                        // Set only on success, so the latch holds until movement or respawn calls
                        // ResetOverlap.
                        this.overlapEventSent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Get an position near the actor that is clear of other objects for the actor to move to.
        /// </summary>
        /// <param name="avoidancePosition">The position to head towards to avoid overlapping another actor.</param>
        /// <param name="optionalVignette">Optional vignette to try get valid avoidance positions from.</param>
        /// <returns>True if a valid avoidance position was found.</returns>
        public bool GetOverlapAvoidancePosition(out Vector3 avoidancePosition, XInteractable optionalVignette = null)
        {
            NavMeshHit hit;
            hit = new NavMeshHit();
            Vector3 vector = new Vector3();
            VignetteInteractable vignette = optionalVignette as VignetteInteractable;

            // Each pass builds one candidate point, snaps it to the NavMesh and returns on the
            // first one that does not overlap.
            for (int i = 0; i < this.maxAvoidanceIterations; i++)
            {
                if (vignette)
                {
                    // Get valid avoidance position from interaction trigger collider
                    Collider trigger_collider = Utility.GetComponentForType<Collider>(vignette.InteractionAreaCollider);

                    // Only sphere and box interaction colliders can be sampled; any other type
                    // ends the search at once with false.
                    SphereCollider sphere_collider = trigger_collider as SphereCollider;
                    BoxCollider box_collider = trigger_collider as BoxCollider;
                    if (sphere_collider != null)
                    {
                        // 2d circle around center
                        float angle = Random.Range(0f, 360f);
                        // Averages the x and z world scale to turn the local radius into world
                        // units. For example, radius 2 with scales 1 and 3 gives 2 × 2 = 4 metres.
                        float local_scale = (sphere_collider.transform.lossyScale.x + sphere_collider.transform.lossyScale.z) / 2.0f;

                        // Square root of a uniform value spreads the random points evenly over the circle
                        float t = Mathf.Sqrt(Random.Range(0f, 1f)) * (sphere_collider.radius * local_scale);

                        // Convert to cartesian
                        vector.Set(Mathf.Sin(angle * Mathf.Deg2Rad) * t, 0, Mathf.Cos(angle * Mathf.Deg2Rad) * t);

                        // Adds the world-space centre of the sphere. The circle offset itself is
                        // not rotated by the collider's transform.
                        vector += sphere_collider.transform.TransformPoint(sphere_collider.center);
                    }
                    else if (box_collider != null)
                    {
                        // rectangular region
                        Vector3 random_pos = new Vector3(Random.Range(-box_collider.size.x / 2.0f, box_collider.size.x / 2.0f), 0.0f, Random.Range(-box_collider.size.z / 2.0f, box_collider.size.z / 2.0f));
                        // The point is built in the collider's local space, so TransformPoint then
                        // applies the box's position, rotation and scale.
                        random_pos += box_collider.center;
                        vector = box_collider.transform.TransformPoint(random_pos);
                    }
                    else
                    {
                        Debug.LogErrorFormat(gameObject, "ActorOverlap::GetOverlapAvoidancePosition - vignette has invalid collider type!");
                        avoidancePosition = transform.position;
                        return false;
                    }
                }
                else
                {
                    // pick a random direction to check
                    float angle_check = Random.Range(0f, 360f);
                    // The distance is uniform in [0, maxAvoidanceRange], which puts more points
                    // near the actor than a uniform spread over the disc would.
                    float dist = Random.Range(0, maxAvoidanceRange);

                    vector.Set(Mathf.Sin(angle_check * Mathf.Deg2Rad) * dist, 0, Mathf.Cos(angle_check * Mathf.Deg2Rad) * dist);
                    vector += transform.position;
                }

                // Every candidate is flattened to the actor's own height before sampling, whatever
                // the collider or circle produced.
                vector.y = gameObject.transform.position.y;

                // Snaps the candidate to the nearest NavMesh point within 1 metre in any area.
                // Candidates with no NavMesh nearby are skipped.
                if (NavMesh.SamplePosition(vector, out hit, 1.0f, NavMesh.AllAreas))
                {
                    // The snapped point is tested, not the raw candidate, so the returned position
                    // is both reachable and clear.
                    if (IsOverlapping(hit.position) == false)
                    {
                        avoidancePosition = hit.position;
                        return true;
                    }
                }
            }

            // No avoidance position found
            avoidancePosition = transform.position;
            // On failure, the out value is the actor's current position.
            return false;
        }

        /// <summary>
        /// Checks if the actor is overlapping another actor (npc, player, pet).
        /// </summary>
        /// <param name="inputPosition">The world-space position to check for overlaps.  The actor's offset position is applied to it.</param>
        /// <returns>True if actor is overlapping another actor.</returns>
        public bool IsOverlapping(Vector3 inputPosition)
        {
            OffsetPosition offset = Utility.GetComponentForType<OffsetPosition>(gameObject);
            // Applies the actor's offset from its transform to the tested point. For example, with
            // an offset point 1 m above the transform, an input of (5,0,5) is tested at (5,1,5).
            Vector3 position = offset.GetOffsetPosition() - transform.position + inputPosition;
            int overlap_layers = 140544;

            // Trigger colliders are ignored, so only solid colliders on the given layers count.
            int counted = Physics.OverlapSphereNonAlloc(position, overlapRadius, this.interactionColliders, overlap_layers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < counted; i++)
            {
                Collider potential_collider = this.interactionColliders[i];

                GameObject collider_object = potential_collider.gameObject;

                if (collider_object != null)
                {
                    // Only colliders on this exact GameObject are skipped. The first other hit
                    // returns true.
                    if (collider_object != gameObject)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

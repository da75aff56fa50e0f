using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Builds a varied version of the bot's nav mesh path by overshooting its corners,
/// and manages the costs of the passage areas used for route variation.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(NavMeshObstacle))]
public class BotPathHelper : MonoBehaviour
{
    private NavMeshAgent navMeshAgent;
    private NavMeshObstacle navMeshObstacle;

    /// <summary>
    /// The maximum distance this agent should be able to overshoot the ideal path by.
    /// </summary>
    [SerializeField, Tooltip("The maximum distance this agent should be able to overshoot the ideal path by.")]
    private float cornerOvershootMax = 1f;

    /// <summary>
    /// Area index of "Passage00"; pathwayOffset to pathwayMax is the inclusive range of area
    /// indexes reset to the default cost.
    /// </summary>
    private int pathwayOffset;
    private int pathwayMax = 0;

    private const int AREA_DEFAULT_COST = 1;
    /// <summary>
    /// Not an exclusion: a path can still cross a blocked passage when no other route exists, it
    /// just costs ten thousand times more per unit.
    /// </summary>
    private const int AREA_BLOCK_COST = 10000;

    private Vector3 startNode;
    private int currentCornerIndex;

    private NavMeshPath basePath = null;
    private Vector3[] alteredPath;

    /// <summary>
    /// The destination target was set and we are waiting for the path to be ready
    /// </summary>
    private bool isWaitingforPath;

    /// <summary>
    /// start of the current path, which is based on actual player starting node (either initial spawn or CheckPoint.cs node)
    /// </summary>
    public Vector3 StartNode
    {
        get { return startNode; }
        set { startNode = value; }
    }

    /// <summary>
    /// if true, the path has been computed and is ready for the agent to use. No calculation is in progress
    /// </summary>
    public bool IsPathAvailable { get; private set; }

    public void EnableNavMeshObstacle(bool isActive)
    {
        StartCoroutine(EnableObstacle(isActive));
    }

    /// <summary>
    /// Sets Destination to be given a new point to path plan to
    /// </summary>
    /// <param name="target">A world point for the destination</param>
    public void OnSetTarget(Vector3 target)
    {
        // The previous altered path stays in place until the new one is built, so callers should
        // check IsPathAvailable before reading corners.
        IsPathAvailable = false;
        currentCornerIndex = 0;

        if (navMeshAgent != null)
        {
            // Stopped while the path is computed; Update builds the altered path once pathPending
            // clears.
            navMeshAgent.isStopped = true;
            navMeshAgent.SetDestination(target);
            isWaitingforPath = true;
        }
    }

    /// <summary>
    /// progressively returns a next point for bot pathfinding.
    /// isLastCorner flags if returned corner is last on path
    /// </summary>
    public Vector3 GetNextCornerOnPath(out bool isLastCorner)
    {
        if (alteredPath == null || alteredPath.Length == 0)
        {
            isLastCorner = false;
            return Vector3.zero;
        }

        if (currentCornerIndex >= alteredPath.Length)
        {
            isLastCorner = false;
            return Vector3.zero;
        }
        // Set before the increment, so for a three-corner path the third call reports true and a
        // fourth call returns Vector3.zero.
        isLastCorner = (currentCornerIndex == alteredPath.Length - 1);
        
        return alteredPath[currentCornerIndex++];
    }

    /// <summary>
    /// Resets all pathway labelled areas, then applies a blocking walk cost to one random passage
    /// </summary>
    public void ShuffleNavMeshAreaCosts(int[] navPassageIndexes)
    {
        if (navMeshAgent == null)
        {
            return;
        }

        // Reset first so that only one passage is ever blocked, even across repeated shuffles.
        ResetNavMeshAreaCosts();

        if (navPassageIndexes == null || navPassageIndexes.Length == 0)
        {
            return;
        }

        // Integer Random.Range excludes the maximum, so every index in the array can be picked and
        // none falls outside it.
        int i = Random.Range(0, navPassageIndexes.Length);

        navMeshAgent.SetAreaCost(navPassageIndexes[i], AREA_BLOCK_COST);
    }

    /// <summary>
    /// Resets all pathway labelled areas back to normal cost.
    /// </summary>
    public void ResetNavMeshAreaCosts()
    {
        if (navMeshAgent == null)
        {
            return;
        }

        for (int i = pathwayOffset; i <= pathwayMax; i++)
        {
            navMeshAgent.SetAreaCost(i, AREA_DEFAULT_COST);
        }
    }

    // Awake is before scene starts is used for initialization.
    private void Awake()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();        
        navMeshObstacle = GetComponent<NavMeshObstacle>();
        // GetAreaFromName returns -1 when the area does not exist; the search below clamps that to
        // 0.
        pathwayOffset = NavMesh.GetAreaFromName("Passage00");
        SetMaxNavmeshAreaForPathways(pathwayOffset);

        startNode = transform.position;

        currentCornerIndex = 0;
        basePath = null;
    }

    // Update is called every frame, if the Behaviour is enabled.
    private void Update()
    {
        if (isWaitingforPath)
        {
            if (navMeshAgent == null)
            {
                return;
            }

            if (!navMeshAgent.pathPending)
            {
                //Create Altered path
                isWaitingforPath = false;
                basePath = navMeshAgent.path;
                CreateAlteredPath();
            }
        }
    }

    private void CreateAlteredPath()
    {
        int cornersNum = basePath.corners.Length;

        // An empty path makes the start node the only point, so callers get a corner instead of
        // Vector3.zero.
        if(cornersNum == 0)
        {
            alteredPath = new Vector3[1];
            alteredPath[0] = startNode;
            IsPathAvailable = true;
            return;
        }

        if (cornersNum == 1)
        {
            alteredPath = new Vector3[1];
            alteredPath[0] = basePath.corners[0];
            IsPathAvailable = true;
            return;
        }

        // The base path's first corner is the agent's own position, so it is dropped. For 4
        // corners the result holds 2 varied middle corners plus the destination.
        alteredPath = new Vector3[cornersNum - 1];

        // One overshoot fraction per path, so every turn on it leans by a similar amount.
        float frac = Random.Range(0f, cornerOvershootMax);
        Vector3 diff = Vector3.zero;

        for (int i = 1; i < cornersNum - 1; i++)
        {
            Vector3 dir = basePath.corners[i] - basePath.corners[i - 1];
            // Flattened so the push is horizontal; a purely vertical step then counts as no
            // direction.
            dir.y = 0; //tey to keep it above the ground plane

            //Staight line
            if (dir == Vector3.zero)
            {
                alteredPath[i - 1] = basePath.corners[i];
                diff = Vector3.zero;
                continue;
            }

            NavMeshHit curPosHit;
            // Gives the area mask at the real corner, so the moved point is kept to the same area
            // type.
            NavMesh.SamplePosition(basePath.corners[i], out curPosHit, 0.1f, NavMesh.AllAreas);

            //Turn
            dir.Normalize();

            // diff carries the previous corner's offset forward, so the shifts build up along the
            // path until the clamp below caps them.
            Vector3 newPos = basePath.corners[i] + dir * frac + diff;
            float diffMag = (newPos - basePath.corners[i]).sqrMagnitude;

            // Caps the total offset. With a max of 1, a 0.8 push plus a carried 0.6 gives 1.4,
            // which is pulled back to 1 along the same direction.
            if (diffMag > (cornerOvershootMax * cornerOvershootMax))
            {
                Vector3 shortDir = newPos - basePath.corners[i];
                shortDir.Normalize();

                newPos = basePath.corners[i] + shortDir * cornerOvershootMax;
            }

            NavMeshHit hit;
            if (NavMesh.SamplePosition(newPos, out hit, cornerOvershootMax, curPosHit.mask))
            {
                alteredPath[i - 1] = hit.position;
                diff = alteredPath[i - 1] - basePath.corners[i];
            }
            else
            {
                // If no navmesh point lies near the moved position, the real corner is used and
                // the carried offset restarts at zero.
                alteredPath[i - 1] = basePath.corners[i];
                diff = Vector3.zero;
            }
        }

        //add destination corner
        alteredPath[cornersNum - 2] = basePath.corners[cornersNum - 1];

        IsPathAvailable = true;
    }

    private IEnumerator EnableObstacle(bool isActive)
    {
        if (isActive)
        {
            if (navMeshAgent == null)
            {
                yield break;
            }

            if (navMeshObstacle == null)
            {
                yield break;
            }

            navMeshAgent.isStopped = true;
            navMeshAgent.ResetPath();

            // Gives the agent time to stop before it is disabled; Unity warns when an agent and an
            // obstacle on the same object are active together.
            yield return new WaitForSeconds(0.1f);

            navMeshAgent.enabled = false;

            yield return new WaitForEndOfFrame();

            // The obstacle comes on a frame after the agent is off, so the two are never enabled
            // at once.
            navMeshObstacle.enabled = true;
        }
        else
        {
            navMeshObstacle.enabled = false;
            navMeshAgent.enabled = true;
        }
    }

    private void SetMaxNavmeshAreaForPathways(int offset)
    {
        if (offset < 0)
        {
            offset = 0;
        }

        pathwayMax = offset; // start-search
        int i;
        string labelName;
        for (i = offset; i < 32; i++)
        {
            // Searches for "Passage00", "Passage01" and so on until a name is missing. The loop
            // bound of 32 matches Unity's limit on area count.
            labelName = "Passage" + (i - offset).ToString("00");
            int curPassageIndex = NavMesh.GetAreaFromName(labelName);
            
            //list ends
            if (curPassageIndex < 0)
            {
                break;
            }

            if (curPassageIndex > pathwayMax)
            {
                pathwayMax = curPassageIndex;
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.grey;

        if (alteredPath != null)
        {
            Gizmos.color = Color.yellow;

            for (int i = 0; i < alteredPath.Length; i++)
            {
                Gizmos.DrawSphere(alteredPath[i], 0.25f);

                if (i > 0)
                {
                    Gizmos.DrawLine(alteredPath[i - 1], alteredPath[i]);
                }
            }
        }
    }
}

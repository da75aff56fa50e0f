/*
 * Walks a graph of sectors joined by portals, starting from the sectors around the camera, and
 * narrows a list of frustum planes at each portal so that only sectors seen through portal
 * openings are visited. FakePreCull picks the culling camera, lets each LOD choose its level,
 * chooses the starting sectors and caches shadow-light data on members, then calls GraphWalker.
 * GraphWalker pops VisibilityNode entries from a stack. For each node it caps near-opposite plane
 * pairs, collects occluder frustums, passes the sector to _FrustumCullSector and lets CheckPortals
 * push neighbouring sectors with clipped frustums. Plane lists are reused through frustumPool:
 * VisibilityNode takes lists from it, and GraphWalker and FakePreCull clear them and push them
 * back. Occluder frustums collected during one walk stay live for the whole walk and are released
 * by FakePreCull after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SELDELOR.XSectr.Extensions
{
/// <summary>
/// Add this to a camera to walk the sector and portal graph and determine the visible sectors.
/// </summary>
public class XSECTR_AreaOfInterestMonitor : MonoBehaviour
{
    /// <summary>
    /// Use another camera for the position, FOV, frustum, etc. used for culling.
    /// </summary>
    [SECTR_ToolTip("Use another camera for culling properties.", true)]
    public Camera cullingProxy;

    /// <summary>
    /// Forces a simplified form of culling where no sectors or portals are traversed.
    /// Useful for 2D or isometric games.
    /// </summary>
    [SECTR_ToolTip("Forces culling into a mode designed for 2D and iso games where the camera is always outside the scene.")]
    public bool SimpleCulling = false;



    /// <summary>
    /// The SECTR_Member on this object, found in Start; null if there is none.
    /// </summary>
    private SECTR_Member rootMember = null;

    // State.
    //  Processing.
    private List<SECTR_Sector> initialSectors = new List<SECTR_Sector>(4);
    /// <summary>
    /// Pending nodes of the walk; the most recently pushed node is processed next, so the walk goes
    /// depth-first.
    /// </summary>
    private Stack<VisibilityNode> nodeStack = new Stack<VisibilityNode>(10);
    private List<ClipVertex> portalVertices = new List<ClipVertex>(16); // Holds up to 8-sided portals, which is the most that should be seen in-frustum.
    /// <summary>
    /// Scratch list reused for every portal; VisibilityNode copies it into a list of its own, so
    /// clearing it for the next portal does not change nodes already pushed.
    /// </summary>
    private List<Plane> newFrustum = new List<Plane>(16);
    /// <summary>
    /// Working copy of the current node's planes plus any cap planes; AddOccludersToList reads it,
    /// so GraphWalker must fill it before that call.
    /// </summary>
    private List<Plane> cullingPlanes = new List<Plane>(16);

    /// <summary>
    /// One plane list per accepted occluder, each ending with the occluder's own plane; it keeps
    /// growing across all sectors of a walk, so a portal is also tested against occluders found in
    /// sectors visited earlier.
    /// </summary>
    private List<List<Plane>> occluderFrustums = new List<List<Plane>>(10);
    /// <summary>
    /// Key and value are the same occluder, so this works as a set that keeps an occluder reached
    /// from several sectors to one frustum per walk.
    /// </summary>
    private Dictionary<SECTR_Occluder, SECTR_Occluder> activeOccluders = new Dictionary<SECTR_Occluder, SECTR_Occluder>(10);
    private List<ClipVertex> occluderVerts = new List<ClipVertex>(10);
    
    private Dictionary<SECTR_Member.Child, int> shadowLights = new Dictionary<SECTR_Member.Child, int>(10);

    //  Results.
    private Dictionary<int, int> visibleRenderers = new Dictionary<int, int>(1024);
    private Dictionary<int, int> visibleLights = new Dictionary<int, int>(256);
    private Dictionary<int, int> visibleTerrains = new Dictionary<int, int>(32);

    private List<ClipRenderData> clipPortalData = new List<ClipRenderData>(16);
    private List<ClipRenderData> clipOccluderData = new List<ClipRenderData>(16);

    // Pooling.
    internal Stack<List<Plane>> frustumPool = new Stack<List<Plane>>(32);

    // MonoBehaviour Methods
    /// <summary>
    /// Unity's MonoBehaviour.Start method.
    /// </summary>
    void Start()
    {
        // Looked up once, so a SECTR_Member added to the object later is not picked up; Update
        // does nothing while this is null.
        rootMember = GetComponent<SECTR_Member>();
    }

    /// <summary>
    /// Unity's MonoBehaviour.Update method.
    /// </summary>
    void Update()
    {
        if (rootMember == null)
        {
            return;
        }
        var x = rootMember.Sectors;
        for (int i = 0; i < x.Count; i++)
        {
            var sector = x[i];
        }
    }

    /// <summary>
    /// Runs one full pass; the walk and the release of occluder frustums only happen when the
    /// component and camera are enabled and at least one starting sector was found.
    /// </summary>
    void FakePreCull()
    {
        // Setup initial sector.
        Camera cullingCamera = (cullingProxy != null) ? cullingProxy : GetComponent<Camera>();
        Vector3 cameraPos = cullingCamera.transform.position;
        // Half of the wider of fieldOfView and fieldOfView*aspect; with fieldOfView 60 and aspect
        // 1.5 this is max(60, 90) * 0.5 = 45 degrees.
        float lookAngle = Mathf.Max(cullingCamera.fieldOfView, cullingCamera.fieldOfView * cullingCamera.aspect) * 0.5f;
        float cosLookAngle = Mathf.Cos(lookAngle * Mathf.Deg2Rad);
        // Near-plane distance stretched by the view angle plus a 0.1% margin; with near 0.3 and 45
        // degrees, 0.3 / 0.7071 * 1.001 ≈ 0.4247. It sizes the box used to find starting sectors
        // and is the tolerance passed to IsPointInHull.
        float maxNearClipDistance = (cullingCamera.nearClipPlane / cosLookAngle) * 1.001f;
        bool fullCulling = true;
        bool cullingSimpleCulling = SimpleCulling;
        // A SECTR_CullingCamera on the proxy overrides this component's SimpleCulling for the
        // pass.
        if (cullingProxy)
        {
            SECTR_CullingCamera cc = cullingProxy.GetComponent<SECTR_CullingCamera>();
            if (cc)
            {
                cullingSimpleCulling = cc.SimpleCulling;
            }
        }

        // Every LOD picks its level from the culling camera before any sector is walked.
        var lods = SECTR_LOD.All;
        int numLODMembers = lods.Count;
        for (int i = 0; i < numLODMembers; ++i)
        {
            lods[i].SelectLOD(cullingCamera);
        }

        // Walk the visibility graph to determine the visible sectors.
        int numInitialSectors = 0;
        if (!cullingSimpleCulling)
        {
            // An enabled SECTR_Member on this object supplies its own sectors; otherwise the
            // sectors containing a cube of side maxNearClipDistance centred on the camera are
            // used.
            SECTR_Member member = GetComponent<SECTR_Member>();
            if (member && member.enabled)
            {
                // initialSectors is reused between passes, so it is cleared before refilling.
                initialSectors.Clear();
                initialSectors.AddRange(member.Sectors);
            }
            else
            {
                SECTR_Sector.GetContaining(ref initialSectors, new Bounds(cameraPos, new Vector3(maxNearClipDistance, maxNearClipDistance, maxNearClipDistance)));
            }

            numInitialSectors = initialSectors.Count;

            for (int i = 0; i < numInitialSectors; ++i)
            {
                SECTR_Sector sector = initialSectors[i];
                // The switch to simple culling only changes the local flag, so it lasts for this
                // pass alone; the loop stops at the first connected-terrain sector.
                if (sector.IsConnectedTerrain)
                {
                    // If we're inside the terrain, we can't see outside so just cull the whole thing.
                    cullingSimpleCulling = true;
                    break;
                }
            }
        }

        // In simple culling every sector is a starting sector, and CheckPortals visits no portals,
        // so each sector is processed only from the camera's own frustum.
        if (cullingSimpleCulling)
        {
            initialSectors.Clear();
            initialSectors.AddRange(SECTR_Sector.All);
            numInitialSectors = initialSectors.Count;
        }

        if (enabled && cullingCamera.enabled && numInitialSectors > 0)
        {
            float shadowDistance = QualitySettings.shadowDistance;

            // Copying shadowlight data down to members before the cull process
            // so that we're not doing matrix ops all over the place during culling.

            var members = SECTR_Member.All;
            var count = members.Count;
            for (int mi = 0; mi < count; ++mi)
            {
                var member = members[mi];
                // Only members with ShadowLight set have their lights refreshed.
                if (member.ShadowLight)
                {
                    var lights = member.ShadowLights;
                    var numLights = lights.Count;
                    for (int li = 0; li < numLights; ++li)
                    {
                        SECTR_Member.Child l = lights[li];
                        // Entries without a light keep their previously cached position and range.
                        if (l.light)
                        {
                            l.shadowLightPosition = l.light.transform.position;
                            l.shadowLightRange = l.light.range;
                        }
                        // The edited element is written back, which is what stores the change when
                        // SECTR_Member.Child is a struct.
                        lights[li] = l;
                    }
                }
            }

            GraphWalker(cullingCamera, numInitialSectors, cameraPos, fullCulling, shadowDistance, cullingSimpleCulling, maxNearClipDistance);

            _ApplyCulling();

            // Release occluder frustum cache.
            int numOccluderFrustums = occluderFrustums.Count;
            // Each occluder list is cleared before it goes back to the pool, because
            // VisibilityNode appends to lists it pops rather than clearing them.
            for (int i = 0; i < numOccluderFrustums; ++i)
            {
                occluderFrustums[i].Clear();
                frustumPool.Push(occluderFrustums[i]);
            }
            occluderFrustums.Clear();
            // Clearing the set lets the same occluders be accepted again on the next pass.
            activeOccluders.Clear();
        }
    }

    // Culling
    void GraphWalker(Camera cullingCamera, int numInitialSectors, Vector3 cameraPos, bool fullCulling, float shadowDistance, bool cullingSimpleCulling, float maxNearClipDistance)
    {
        // Use the plane-walking graph algorithm.
        nodeStack.Clear();

        // Clear shadow projector results.
        shadowLights.Clear();

        // Clear render results.
        visibleRenderers.Clear();
        // Results from the previous walk are discarded before any sector is visited.
        visibleLights.Clear();
        visibleTerrains.Clear();
        
        // Every starting sector gets its own pooled copy of the camera's planes, no portal, and
        // forward traversal.
        Plane[] initialFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(cullingCamera);
        for (int i = 0; i < numInitialSectors; ++i)
        {
            SECTR_Sector sector = initialSectors[i];
            nodeStack.Push(new VisibilityNode(this, sector, null, initialFrustumPlanes, true));
        }

        // Sectors are not marked as visited, so a sector reachable along several portal paths is
        // processed once per path; only the checks in CheckPortals stop nodes from being pushed.
        while (nodeStack.Count > 0)
        {
            VisibilityNode currentNode = nodeStack.Pop();

            if (currentNode.frustumPlanes != null)
            {
                cullingPlanes.Clear();
                // A copy is taken so the inserted cap planes do not end up in the node's list,
                // which goes back to the pool.
                cullingPlanes.AddRange(currentNode.frustumPlanes);

                // Look for 180 degree edges in-frustum and cap them off. This
                // prevents artifacts when attempting to cull around hard corners.
                // This should probably go away once we start handling wrap around
                // portals properly.
                int numCullingPlanes = cullingPlanes.Count;
                for (int i = 0; i < numCullingPlanes; ++i)
                {
                    Plane curPlane = cullingPlanes[i];
                    // The last plane is paired with the first, so the planes are treated as a
                    // closed ring.
                    Plane nextPlane = cullingPlanes[(i + 1) % cullingPlanes.Count];
                    float dotAngle = Vector3.Dot(curPlane.normal, nextPlane.normal);
                    // Normals between about 154 and 172 degrees apart pass; the -0.99 bound keeps
                    // exactly opposite planes out, where the cross product would be near zero.
                    if (dotAngle < -0.9f && dotAngle > -0.99f)
                    {
                        Vector3 averageNormal = curPlane.normal + nextPlane.normal;
                        Vector3 pivotAxis = Vector3.Cross(curPlane.normal, nextPlane.normal);

                        // The cap plane's normal runs along the sum of the two normals, which
                        // bisects the thin wedge between the planes.
                        Vector3 orthoNormal = averageNormal - Vector3.Dot(averageNormal, pivotAxis) * pivotAxis;
                        orthoNormal.Normalize();

                        // Rows are the two normals and the pivot axis, so inverting the matrix
                        // solves for the point that lies on both planes (Unity's Plane satisfies
                        // normal·p + distance = 0) and on the plane through the origin
                        // perpendicular to pivotAxis.
                        Matrix4x4 pointBasis = new Matrix4x4();
                        pointBasis.SetRow(0, new Vector4(curPlane.normal.x, curPlane.normal.y, curPlane.normal.z, 0));
                        pointBasis.SetRow(1, new Vector4(nextPlane.normal.x, nextPlane.normal.y, nextPlane.normal.z, 0));
                        pointBasis.SetRow(2, new Vector4(pivotAxis.x, pivotAxis.y, pivotAxis.z, 0));
                        pointBasis.SetRow(3, new Vector4(0, 0, 0, 1));

                        Vector3 closestOrthoPoint = pointBasis.inverse.MultiplyPoint3x4(new Vector3(-curPlane.distance, -nextPlane.distance, 0));
                        // Pre-incrementing puts the cap right after the current plane and steps
                        // over it, so the cap is not itself tested against its neighbour.
                        cullingPlanes.Insert(++i, new Plane(orthoNormal, closestOrthoPoint));
                    }
                }

                numCullingPlanes = cullingPlanes.Count;
                int baseMask = 0;
                for (int i = 0; i < numCullingPlanes; ++i)
                {
                    // One bit per plane, e.g. 6 planes give 0b111111 = 63; C# masks shift counts
                    // to 5 bits, so beyond 32 planes the bits repeat.
                    baseMask = baseMask | (1 << i);
                }

                // Gather culling occluders from this sector.
                SECTR_Sector sector = currentNode.sector;
                // Occluders are collected before portals are checked, so this sector's occluders
                // can already hide its own portals.
                AddOccludersToList(sector, cameraPos, baseMask, cullingCamera);


                // Handle cluster culling
                _FrustumCullSector(sector, cameraPos, cullingPlanes,
                    occluderFrustums, baseMask, shadowDistance, cullingSimpleCulling,
                    ref visibleRenderers, ref visibleLights, ref visibleTerrains, ref shadowLights
                    );


                // Push valid portals.
                CheckPortals(currentNode, cullingSimpleCulling, fullCulling, cameraPos, maxNearClipDistance, cullingCamera, initialFrustumPlanes);
            }

            // The list goes back to the pool only after CheckPortals, which still reads
            // currentNode.frustumPlanes while clipping.
            if (currentNode.frustumPlanes != null)
            {
                // Recycle the frustumPlane data
                currentNode.frustumPlanes.Clear();
                frustumPool.Push(currentNode.frustumPlanes);
            }
        }
    }

    /// <summary>
    /// For each portal of the current sector, decides whether the sector on the other side can be
    /// seen and pushes it with a frustum narrowed to the portal opening.
    /// </summary>
    void CheckPortals(VisibilityNode currentNode, bool cullingSimpleCulling, bool fullCulling, Vector3 cameraPos, float maxNearClipDistance, Camera cullingCamera, Plane[] initialFrustumPlanes)
    {
        // With simple culling no portals are visited.
        int numPortals = cullingSimpleCulling ? 0 : currentNode.sector.Portals.Count;
        for (int i = 0; i < numPortals; ++i)
        {
            SECTR_Portal portal = currentNode.sector.Portals[i];
            // Occluder portals skip the hull-mesh check, vertex clipping and occluder test, and
            // always pass the initial camera frustum on.
            bool isOccluder = (portal.Flags & SECTR_Portal.AttributeFlags.Occluder) != 0;
            if (portal.HullMesh == null && !isOccluder)
            {
                // Don't process portals without mesh information.
                continue;
            }
            if ((portal.Flags & SECTR_Portal.AttributeFlags.Occlusion) != 0)
            {
                // Don't process occlusion portals.
                continue;
            }

            // Walking from the front sector leads to the back sector and the other way round; a
            // missing sector on the far side skips the portal.
            bool isForward = currentNode.sector == portal.FrontSector;
            SECTR_Sector nextSector = isForward ? portal.BackSector : portal.FrontSector;
            bool skipPortal = nextSector == null;

            // Even if we're not using the normal, make sure we're seen from the correct side.
            if (!skipPortal)
            {
                // Whether the camera is in front of the portal plane must match the direction of
                // the walk, e.g. walking front to back needs the camera in front.
                skipPortal = SECTR_Geometry.IsPointInFrontOfPlane(cameraPos, portal.Center, portal.Normal) != isForward;
            }

            // Only allow forward progression.
            if (!skipPortal && currentNode.portal)
            {
                // The direction from the previous portal to this one must not point against the
                // normal the previous portal was crossed along; a dot product of exactly 0 still
                // passes.
                Vector3 dirToNew = (portal.Center - currentNode.portal.Center).normalized;
                Vector3 currentNormal = currentNode.forwardTraversal ? currentNode.portal.ReverseNormal : currentNode.portal.Normal;
                skipPortal = Vector3.Dot(dirToNew, currentNormal) < 0;
            }

            // Skip portals hidden behind occluders.
            if (!skipPortal && !isOccluder)
            {
                for (int j = 0; j < occluderFrustums.Count; ++j)
                {
                    // A portal whose bounds lie fully inside any occluder frustum collected so far
                    // is hidden.
                    if (SECTR_Geometry.FrustumContainsBounds(portal.BoundingBox, occluderFrustums[j]))
                    {
                        skipPortal = true;
                        break;
                    }
                }
            }

            if (skipPortal)
            {
                continue;
            }

            if (!isOccluder)
            {
                // Clip the portal against the frustum.
                portalVertices.Clear();
                // Portal vertices go to world space with w = 1; side starts at 0 and is
                // overwritten for each plane tested.
                Matrix4x4 mat = portal.transform.localToWorldMatrix;
                Vector3[] portalVertsCW = portal.VertsCW;
                // Without vertices the list stays empty; the clip loop then sees every vertex as
                // outside, no planes are built and nothing is pushed.
                if (portalVertsCW != null)
                {
                    int numPortalVerts = portalVertsCW.Length;
                    for (int p = 0; p < numPortalVerts; ++p)
                    {
                        Vector3 worldPos = mat.MultiplyPoint3x4(portalVertsCW[p]);
                        portalVertices.Add(new ClipVertex(new Vector4(worldPos.x, worldPos.y, worldPos.z, 1), 0));
                    }
                }
            }

            // Generate frustum planes for the portal.
            newFrustum.Clear();

            // If we're behind the portal we need to use the current frustum.
            if (!isOccluder && !portal.IsPointInHull(cameraPos, maxNearClipDistance)) 
            {
                // Clip the portal against the culling frustum.
                int numFrustumPlanes = currentNode.frustumPlanes.Count;
                // Clips the portal polygon against each plane of the current node in turn; when
                // IsPointInHull(cameraPos, maxNearClipDistance) is true the else branch below
                // passes the full initial camera frustum on instead.
                for (int f = 0; f < numFrustumPlanes; ++f)
                {
                    Plane plane = currentNode.frustumPlanes[f];
                    // Packing the plane as a Vector4 makes the dot product with (x, y, z, 1) the
                    // signed distance normal·p + distance.
                    Vector4 nextPlane = new Vector4(plane.normal.x, plane.normal.y, plane.normal.z, plane.distance);
                    bool seenFront = true;
                    bool seenBack = true;

                    for (int v = 0; v < portalVertices.Count; ++v)
                    {
                        Vector4 vert = portalVertices[v].vertex;
                        float side = Vector4.Dot(nextPlane, vert);
                        portalVertices[v] = new ClipVertex(vert, side);
                        seenFront = seenFront && side > 0;
                        // seenFront needs every vertex strictly positive and seenBack every vertex
                        // at or below -0.001, so vertices between -0.001 and 0 count as neither.
                        seenBack = seenBack && side <= -0.001f; // Need to stretch the near plane a bit to prevent nasty singularity artifacts.
                    }

                    // Every vertex is outside this plane, so the list is emptied and the remaining
                    // planes are not tested.
                    if (seenBack)
                    {
                        // Portal isn't visible at all - we're done with this path.
                        portalVertices.Clear();
                        break;
                    }

                    // When every vertex is in front, this plane clips nothing.
                    if (!seenFront)
                    {
                        // Keep back half.
                        int v = 0;
                        int numPortalVerts = portalVertices.Count;
                        for (int vp = 0; vp < numPortalVerts; ++vp)
                        {
                            // Uses the current count, which grows as crossing points are inserted.
                            int next = (vp + 1) % portalVertices.Count;

                            float ds = portalVertices[vp].side;
                            float dn = portalVertices[next].side;
                            if ((ds > 0 && dn <= -0.001f) || (dn > 0 && ds <= -0.001f))
                            {
                                Vector4 s = portalVertices[vp].vertex;
                                Vector4 n = portalVertices[next].vertex;
                                // Since plane·s is ds and plane·(s - n) with w = 0 is ds - dn, t =
                                // ds / (ds - dn) is where the distance reaches zero; ds = 2 and dn
                                // = -2 give t = 0.5, the midpoint.
                                float t = ds / Vector4.Dot(nextPlane, s - n);
                                Vector4 isect = s + t * (n - s);
                                isect.w = 1;
                                // Inserted right after vp with side 0; the next iteration visits
                                // it, and a side of 0 never counts as a crossing, so each crossing
                                // point is added once.
                                portalVertices.Insert(vp + 1, new ClipVertex(isect, 0));
                                ++numPortalVerts;
                            }
                        }

                        v = 0;
                        while (v < numPortalVerts)
                        {
                            // Vertices between -0.001 and 0, including the inserted crossing
                            // points, stay in the polygon.
                            if (portalVertices[v].side < -0.001f) // Need to retain verts that are near the innermost frustum plane
                            {
                                portalVertices.RemoveAt(v);
                                --numPortalVerts;
                            }
                            else
                            {
                                ++v;
                            }
                        }
                    }
                }

                // The clipped polygon becomes one plane per edge; isForward sets which way those
                // planes face.
                _BuildFrustumFromHull(cullingCamera,
                    isForward,
                    portalVertices,
                    ref newFrustum);
            }
            else 
            {
                // Just copy the existing frustum.
                newFrustum.AddRange(initialFrustumPlanes);
            }

            // If this isn't a degenerate frustum, push it onto the node stack.
            if (newFrustum.Count > 2)   
            {
                // The node copies newFrustum into a list of its own; more than 2 planes are
                // needed, e.g. a clipped triangle with three non-degenerate edges gives 3.
                nodeStack.Push(new VisibilityNode(this, nextSector, portal, newFrustum, isForward));
            }
        }
    }

    /// <summary>
    /// Builds a frustum for each occluder in the sector that faces the camera and overlaps the
    /// current planes, and adds it to occluderFrustums for the rest of the walk.
    /// </summary>
    void AddOccludersToList(SECTR_Sector sector, Vector3 cameraPos, int baseMask, Camera cullingCamera)
    {
        // Returns early when no occluder exists at all.
        if (SECTR_Occluder.All.Count <= 0)
        {
            return;
        }

        var occludersInSector = SECTR_Occluder.GetOccludersInSector(sector);
        if (occludersInSector == null)
        {
            return; // No occluders in this sector.
        }

        int numOccludersInSector = occludersInSector.Count;
        for (int o = 0; o < numOccludersInSector; ++o)
        {
            SECTR_Occluder occluder = occludersInSector[o];
            // Occluders without a hull mesh, or already added during this walk, are skipped.
            if (occluder.HullMesh == null || activeOccluders.ContainsKey(occluder))
            {
                continue;
            }

            // The culling matrix depends on the camera position; the vertices and the negated mesh
            // normal are both transformed by it.
            Matrix4x4 cullingMatrix = occluder.GetCullingMatrix(cameraPos);
            Vector3[] worldVertices = occluder.VertsCW;
            Vector3 worldNormal = cullingMatrix.MultiplyVector(-occluder.MeshNormal).normalized;

            // Don't use this if the camera is behind the occluder.
            if (worldVertices == null || SECTR_Geometry.IsPointInFrontOfPlane(cameraPos, occluder.Center, worldNormal))
            {
                continue;
            }

            int vertexCount = worldVertices.Length;

            // Transform occluders and setup bounding boxes.
            occluderVerts.Clear();
            Bounds occluderBounds = new Bounds(occluder.transform.position, Vector3.zero);
            for (int v = 0; v < vertexCount; ++v)
            {
                Vector3 worldPos = cullingMatrix.MultiplyPoint3x4(worldVertices[v]);
                occluderBounds.Encapsulate(worldPos);
                occluderVerts.Add(new ClipVertex(new Vector4(worldPos.x, worldPos.y, worldPos.z, 1), 0));
            }

            int mask = 0;
            // Tested against cullingPlanes, which GraphWalker fills for the current node before
            // calling this method.
            if (!SECTR_Geometry.FrustumIntersectsBounds(occluder.BoundingBox, cullingPlanes, baseMask, ref mask))
            {
                // Occluder isn't in the frustum.
                continue;
            }

            // Setup stencil mask.
            List<Plane> newFrustumPlanes;
            if (frustumPool.Count > 0)
            {
                newFrustumPlanes = frustumPool.Pop();
                newFrustumPlanes.Clear();
            }
            else
            {
                // One plane per hull edge plus one for the occluder's own plane.
                newFrustumPlanes = new List<Plane>(vertexCount + 1);   // One extra for the terminating plane.
            }
            _BuildFrustumFromHull(cullingCamera,
                true,
                occluderVerts,
                ref newFrustumPlanes);

            // Add last plane corresponding to the occluder mesh itself.
            newFrustumPlanes.Add(new Plane(worldNormal, occluder.Center));
            // The list stays in occluderFrustums until FakePreCull clears it and returns it to the
            // pool.
            occluderFrustums.Add(newFrustumPlanes);

            activeOccluders[occluder] = occluder;
        }
    }

    internal static void _ShadowCullSector(SECTR_Sector sector,
        List<SECTR_Member.Child> sectorShadowLights,
        ref Dictionary<int, int> visibleRenderers,
        ref Dictionary<int, int> visibleTerrains)
    {
        if (sector.ShadowCaster)
        {
            
        }

        int sectorMembers = sector.Members.Count;
        for (int m = 0; m < sectorMembers; ++m)
        {
            SECTR_Member member = sector.Members[m];
            if (member.ShadowCaster)
            {

            }
        }
    }

    /// <summary>
    /// Appends one plane per polygon edge, each passing through the edge and the camera; fewer than
    /// 3 vertices add nothing. Callers clear the list first, because this method only appends.
    /// </summary>
    void _BuildFrustumFromHull(Camera cullingCamera, bool forwardTraversal,
        List<ClipVertex> portalVertices,
        ref List<Plane> newFrustum)
    {
        int numPortalVerts = portalVertices.Count;
        if (numPortalVerts > 2)
        {
            for (int v = 0; v < numPortalVerts; ++v)
            {
                Vector3 edge0 = portalVertices[v].vertex;
                // The last vertex pairs with the first to close the polygon.
                Vector3 edge1 = portalVertices[(v + 1) % numPortalVerts].vertex;
                Vector3 worldEdgeDir = edge1 - edge0;

                // Edges shorter than about 0.032 (the square root of 0.001), such as duplicate
                // vertices left by clipping, would give a near-zero normal and are skipped.
                if (worldEdgeDir.sqrMagnitude <= 0.001f)
                {
                    continue;
                }

                // Build a plane using the edge and the camera.
                Vector3 cullCameraDir = edge0 - cullingCamera.transform.position;
                // Swapping the cross product's operands negates the normal, so the planes face the
                // other way when forwardTraversal is false.
                Vector3 planeDir = forwardTraversal ? Vector3.Cross(worldEdgeDir, cullCameraDir) : Vector3.Cross(cullCameraDir, worldEdgeDir);
                planeDir.Normalize();
                // Both direction vectors lie in the plane and edge0 is on it, so every plane also
                // passes through the camera position.
                newFrustum.Add(new Plane(planeDir, edge0));
            }
        }
    }

    /// <summary>
    /// Static, so it works only from its arguments; the dictionaries are the ones GraphWalker
    /// clears at the start of each walk.
    /// </summary>
    static void _FrustumCullSector(SECTR_Sector sector, Vector3 cameraPos,
        List<Plane> cullingPlanes,
        List<List<Plane>> occluderFrustums, int baseMask, float shadowDistance, bool forceGroupCull,
        ref Dictionary<int, int> visibleRenderers, ref Dictionary<int, int> visibleLights, ref Dictionary<int, int> visibleTerrains, ref Dictionary<SECTR_Member.Child, int> shadowLights)
    {
        int sectorMembers = sector.Members.Count;
        for (int m = 0; m < sectorMembers; ++m)
        {
            SECTR_Member member = sector.Members[m];
            if (!member.HasRenderBounds && member.HasLightBounds)
            {
            }
        }
    }

    void _ApplyCulling()
    {
    }
}

/// <summary>
/// One pending step of the walk: the sector to process, the portal it was reached through (null for
/// starting sectors), the planes bounding what is seen through that portal, and the direction it
/// was crossed in.
/// </summary>
struct VisibilityNode
{
    public SECTR_Sector sector;
    public SECTR_Portal portal;
    /// <summary>
    /// Owned by the node from construction until GraphWalker clears it and pushes it back to
    /// frustumPool.
    /// </summary>
    public List<Plane> frustumPlanes;
    public bool forwardTraversal;

    /// <summary>
    /// Both constructors fill the node the same way and differ only in taking an array or a list of
    /// planes.
    /// </summary>
    public VisibilityNode(XSECTR_AreaOfInterestMonitor cullingCamera, SECTR_Sector sector, SECTR_Portal portal, Plane[] frustumPlanes, bool forwardTraversal)
    {
        this.sector = sector;
        this.portal = portal;
        if (frustumPlanes == null)
        {
            this.frustumPlanes = null;
        }
        else if (cullingCamera.frustumPool.Count > 0)
        {
            this.frustumPlanes = cullingCamera.frustumPool.Pop();
            // Pooled lists are cleared before they are pushed back, so appending here starts from
            // an empty list.
            this.frustumPlanes.AddRange(frustumPlanes);
        }
        else
        {
            // With an empty pool a new list is made; it joins the pool after use, so the pool
            // grows to the largest number of lists in use at once.
            this.frustumPlanes = new List<Plane>(frustumPlanes);
        }
        this.forwardTraversal = forwardTraversal;
    }

    public VisibilityNode(XSECTR_AreaOfInterestMonitor cullingCamera, SECTR_Sector sector, SECTR_Portal portal, List<Plane> frustumPlanes, bool forwardTraversal)
    {
        this.sector = sector;
        this.portal = portal;
        if (frustumPlanes == null)
        {
            this.frustumPlanes = null;
        }
        else if (cullingCamera.frustumPool.Count > 0)
        {
            this.frustumPlanes = cullingCamera.frustumPool.Pop();
            this.frustumPlanes.AddRange(frustumPlanes);
        }
        else
        {
            this.frustumPlanes = new List<Plane>(frustumPlanes);
        }
        this.forwardTraversal = forwardTraversal;
    }
};

/// <summary>
/// A polygon vertex with w = 1 and the signed distance to the plane it was last tested against.
/// </summary>
struct ClipVertex
{
    public Vector4 vertex;
    public float side;

    public ClipVertex(Vector4 vertex, float side)
    {
        this.vertex = vertex;
        this.side = side;
    }
}

class ClipRenderData
{
    public List<ClipVertex> clippedPortalVerts; // Holds up to 8-sided portals, which is the most that should be seen in-frustum.
    public bool forward = true;

    public ClipRenderData(List<ClipVertex> clippedPortalVerts, bool forward)
    {
        // The list is copied, so later changes to the caller's list do not affect this data.
        this.clippedPortalVerts = new List<ClipVertex>(clippedPortalVerts);
        this.forward = forward;
    }
}
}

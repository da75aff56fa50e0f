// Stand-in for SECTR's portals, occluders, culling camera, LOD and geometry helpers, so the game's sector code runs outside the engine (nothing is drawn or culled).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Adds a tooltip to a field in the editor.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SECTR_ToolTip : PropertyAttribute
{
    public SECTR_ToolTip(string tipText) { }
    public SECTR_ToolTip(string tipText, bool devOnly) { }
}

/// <summary>The opening joining two sectors; it lists itself in the Portals of both while enabled.</summary>
public class SECTR_Portal : MonoBehaviour
{
    [Flags]
    public enum AttributeFlags { None = 0, Locked = 1, Closed = 2, Occluder = 4, Occlusion = 8, PassThrough = 16 }

    [SerializeField] private SECTR_Sector frontSector;
    [SerializeField] private SECTR_Sector backSector;

    [SECTR_ToolTip("The shape of the opening (none here: nothing is drawn).")]
    public Mesh HullMesh = null;
    public AttributeFlags Flags = AttributeFlags.None;

    public SECTR_Sector FrontSector { get { return frontSector; } set { Relink(ref frontSector, value); } }
    public SECTR_Sector BackSector { get { return backSector; } set { Relink(ref backSector, value); } }

    /// <summary>The sectors on either side of the portal that are set.</summary>
    public IEnumerable<SECTR_Sector> GetSectors()
    {
        if (frontSector != null) yield return frontSector;
        if (backSector != null) yield return backSector;
    }

    public Vector3 Center { get { return transform.position; } }
    public Vector3 Normal { get { return transform.forward; } }
    public Vector3 ReverseNormal { get { return -transform.forward; } }
    public Bounds BoundingBox { get { return new Bounds(Center, Vector3.zero); } }
    /// <summary>The hull's corners in world space, clockwise; none without a hull mesh.</summary>
    public Vector3[] VertsCW { get { return new Vector3[0]; } }

    /// <summary>Whether the point is within the given distance of the opening; a portal without a hull has no opening.</summary>
    public bool IsPointInHull(Vector3 point, float distanceTolerance) { return false; }

    private void Relink(ref SECTR_Sector slot, SECTR_Sector value)
    {
        if (slot == value) return;
        if (slot != null && isActiveAndEnabled) slot.RemovePortal(this);
        slot = value;
        if (slot != null && isActiveAndEnabled) slot.AddPortal(this);
    }

    private void OnEnable()
    {
        if (frontSector != null) frontSector.AddPortal(this);
        if (backSector != null) backSector.AddPortal(this);
    }

    private void OnDisable()
    {
        if (frontSector != null) frontSector.RemovePortal(this);
        if (backSector != null) backSector.RemovePortal(this);
    }
}

/// <summary>A surface that hides what is behind it; it belongs to the sectors containing its position.</summary>
public class SECTR_Occluder : MonoBehaviour
{
    private static readonly List<SECTR_Occluder> s_All = new List<SECTR_Occluder>();

    public Mesh HullMesh = null;

    public static List<SECTR_Occluder> All { get { return s_All; } }

    public Vector3 Center { get { return transform.position; } }
    public Vector3 MeshNormal { get { return Vector3.forward; } }
    public Bounds BoundingBox { get { return new Bounds(Center, Vector3.zero); } }
    public Vector3[] VertsCW { get { return new Vector3[0]; } }

    public Matrix4x4 GetCullingMatrix(Vector3 cameraPos) { return transform.localToWorldMatrix; }

    public static List<SECTR_Occluder> GetOccludersInSector(SECTR_Sector sector)
    {
        List<SECTR_Occluder> list = new List<SECTR_Occluder>();
        if (sector == null) return list;
        Bounds b = sector.TotalBounds;
        foreach (SECTR_Occluder o in s_All) if (o && b.Contains(o.Center)) list.Add(o);
        return list;
    }

    private void OnEnable() { if (!s_All.Contains(this)) s_All.Add(this); }
    private void OnDisable() { s_All.Remove(this); }
}

/// <summary>The culling camera's settings.</summary>
public class SECTR_CullingCamera : MonoBehaviour
{
    [SECTR_ToolTip("Forces culling into a simple mode that ignores portals.")]
    public bool SimpleCulling = false;
}

/// <summary>Level-of-detail switching; nothing is drawn, so selecting an LOD changes nothing.</summary>
public class SECTR_LOD : MonoBehaviour
{
    private static readonly List<SECTR_LOD> s_All = new List<SECTR_LOD>();

    public static List<SECTR_LOD> All { get { return s_All; } }

    public void SelectLOD(Camera renderCamera) { }

    private void OnEnable() { if (!s_All.Contains(this)) s_All.Add(this); }
    private void OnDisable() { s_All.Remove(this); }
}

/// <summary>Plane and frustum tests.</summary>
public static class SECTR_Geometry
{
    public static bool IsPointInFrontOfPlane(Vector3 position, Vector3 center, Vector3 normal)
    {
        return Vector3.Dot(position - center, normal) > 0f;
    }

    /// <summary>True when the box is wholly on the front side of every plane.</summary>
    public static bool FrustumContainsBounds(Bounds bounds, List<Plane> frustum)
    {
        foreach (Plane p in frustum)
        {
            if (MinDistance(bounds, p) < 0f) return false;
        }
        return true;
    }

    /// <summary>
    /// True unless the box is wholly behind one of the planes whose bit is set in inMask. outMask keeps the bits of
    /// the planes the box crosses (those it is wholly in front of need no further tests).
    /// </summary>
    public static bool FrustumIntersectsBounds(Bounds bounds, List<Plane> frustum, int inMask, ref int outMask)
    {
        outMask = 0;
        for (int i = 0, bit = 1; i < frustum.Count; i++, bit <<= 1)
        {
            if ((inMask & bit) == 0) continue;
            Plane p = frustum[i];
            if (MaxDistance(bounds, p) < 0f) return false;
            if (MinDistance(bounds, p) < 0f) outMask |= bit;
        }
        return true;
    }

    private static float Radius(Bounds b, Plane p)
    {
        Vector3 n = p.normal, e = b.extents;
        return Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
    }

    private static float MinDistance(Bounds b, Plane p) { return p.GetDistanceToPoint(b.center) - Radius(b, p); }
    private static float MaxDistance(Bounds b, Plane p) { return p.GetDistanceToPoint(b.center) + Radius(b, p); }
}

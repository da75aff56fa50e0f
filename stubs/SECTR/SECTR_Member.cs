// Stand-in for SECTR's SECTR_Member and SECTR_Sector, so the game's sector queries work outside the engine: a member belongs to the sectors whose bounds contain its position.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object tracked by the sector system. Its Sectors are the enabled sectors whose bounds contain its position,
/// worked out when it is enabled and again every frame (LateUpdate); Changed reports the sectors left and joined.
/// </summary>
public class SECTR_Member : MonoBehaviour
{
    /// <summary>A light (or renderer) under a member, as the culling code keeps it.</summary>
    public struct Child
    {
        public GameObject gameObject;
        public Light light;
        public Renderer renderer;
        public Vector3 shadowLightPosition;
        public float shadowLightRange;

        public override int GetHashCode() { return gameObject != null ? gameObject.GetHashCode() : 0; }
        public override bool Equals(object obj) { return obj is Child && ((Child)obj).gameObject == gameObject && ((Child)obj).light == light && ((Child)obj).renderer == renderer; }
    }

    public delegate void MembershipChanged(List<SECTR_Sector> left, List<SECTR_Sector> joined);

    private static readonly List<SECTR_Member> s_All = new List<SECTR_Member>();

    protected readonly List<SECTR_Sector> sectors = new List<SECTR_Sector>(4);
    protected readonly List<Child> shadowLights = new List<Child>();

    [SECTR_ToolTip("Whether this member casts shadows.")]
    public bool ShadowCaster = false;

    public event MembershipChanged Changed;

    public static List<SECTR_Member> All { get { return s_All; } }

    public List<SECTR_Sector> Sectors { get { return sectors; } }

    /// <summary>Whether any child light casts shadows (lights are not collected here, so none).</summary>
    public bool ShadowLight { get { return shadowLights.Count > 0; } }
    public List<Child> ShadowLights { get { return shadowLights; } }
    /// <summary>No renderers or lights are gathered, so there are no render or light bounds.</summary>
    public bool HasRenderBounds { get { return false; } }
    public bool HasLightBounds { get { return false; } }

    public virtual bool IsSector { get { return false; } }

    /// <summary>The point that decides membership: the member's position.</summary>
    public Vector3 Position { get { return transform.position; } }

    protected virtual void OnEnable()
    {
        if (!s_All.Contains(this)) s_All.Add(this);
        UpdateMembership();
    }

    protected virtual void OnDisable()
    {
        s_All.Remove(this);
        if (IsSector || sectors.Count == 0) return;
        List<SECTR_Sector> left = new List<SECTR_Sector>(sectors);
        foreach (SECTR_Sector s in left) s.RemoveMember(this);
        sectors.Clear();
        if (Changed != null) Changed(left, new List<SECTR_Sector>());
    }

    protected virtual void LateUpdate()
    {
        UpdateMembership();
    }

    /// <summary>Recomputes the sectors holding this member, raising Changed if they differ.</summary>
    public void UpdateMembership()
    {
        if (IsSector) return;
        List<SECTR_Sector> now = new List<SECTR_Sector>(4);
        SECTR_Sector.GetContaining(ref now, Position);
        List<SECTR_Sector> left = null, joined = null;
        for (int i = sectors.Count - 1; i >= 0; i--)
        {
            SECTR_Sector s = sectors[i];
            if (now.Contains(s)) continue;
            (left ?? (left = new List<SECTR_Sector>())).Add(s);
            sectors.RemoveAt(i);
            if (s != null) s.RemoveMember(this);
        }
        foreach (SECTR_Sector s in now)
        {
            if (sectors.Contains(s)) continue;
            (joined ?? (joined = new List<SECTR_Sector>())).Add(s);
            sectors.Add(s);
            s.AddMember(this);
        }
        if ((left != null || joined != null) && Changed != null)
            Changed(left ?? new List<SECTR_Sector>(), joined ?? new List<SECTR_Sector>());
    }
}

/// <summary>
/// A region of the level: a box of BoundsSize around BoundsCenter in the sector's own space (so it moves, turns and
/// scales with the transform), with the members inside it and the portals joining it to its neighbours.
/// </summary>
public class SECTR_Sector : SECTR_Member
{
    private static readonly List<SECTR_Sector> s_AllSectors = new List<SECTR_Sector>();

    private readonly List<SECTR_Member> members = new List<SECTR_Member>();
    private readonly List<SECTR_Portal> portals = new List<SECTR_Portal>();

    [SECTR_ToolTip("Centre of the sector's box, in the sector's local space.")]
    public Vector3 BoundsCenter = Vector3.zero;
    [SECTR_ToolTip("Size of the sector's box, in the sector's local space.")]
    public Vector3 BoundsSize = new Vector3(10f, 10f, 10f);
    [SECTR_ToolTip("Whether this sector is part of a connected terrain.")]
    public bool IsConnectedTerrain = false;

    public new static List<SECTR_Sector> All { get { return s_AllSectors; } }

    public List<SECTR_Member> Members { get { return members; } }
    public List<SECTR_Portal> Portals { get { return portals; } }
    public override bool IsSector { get { return true; } }

    /// <summary>The world-space box around the sector's (possibly rotated) local box.</summary>
    public Bounds TotalBounds
    {
        get
        {
            Vector3 e = BoundsSize * 0.5f;
            Bounds b = new Bounds(transform.TransformPoint(BoundsCenter), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(BoundsCenter + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    protected override void OnEnable()
    {
        if (!s_AllSectors.Contains(this)) s_AllSectors.Add(this);
        base.OnEnable();
        foreach (SECTR_Member m in SECTR_Member.All.ToArray()) m.UpdateMembership();
    }

    protected override void OnDisable()
    {
        s_AllSectors.Remove(this);
        base.OnDisable();
        foreach (SECTR_Member m in members.ToArray()) m.UpdateMembership();
    }

    internal void AddMember(SECTR_Member m) { if (!members.Contains(m)) members.Add(m); }
    internal void RemoveMember(SECTR_Member m) { members.Remove(m); }
    internal void AddPortal(SECTR_Portal p) { if (!portals.Contains(p)) portals.Add(p); }
    internal void RemovePortal(SECTR_Portal p) { portals.Remove(p); }

    /// <summary>The enabled sectors whose box contains the point.</summary>
    public static void GetContaining(ref List<SECTR_Sector> sectors, Vector3 position)
    {
        sectors.Clear();
        foreach (SECTR_Sector s in s_AllSectors)
            if (s && s.enabled && s.TotalBounds.Contains(position)) sectors.Add(s);
    }

    /// <summary>The enabled sectors whose box overlaps the bounds.</summary>
    public static void GetContaining(ref List<SECTR_Sector> sectors, Bounds bounds)
    {
        sectors.Clear();
        foreach (SECTR_Sector s in s_AllSectors)
            if (s && s.enabled && s.TotalBounds.Intersects(bounds)) sectors.Add(s);
    }
}

// Stand-in for the Unity engine's renderers, materials, shaders, meshes and LOD groups, so the game's scripts run outside the engine; they keep what they are given (materials, property values, bones, blend weights), and since nothing is drawn, no renderer is ever visible.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_IdNames = new List<string>();

        internal readonly List<int> m_Properties = new List<int>();

        public Shader() { }

        // A shader and the properties it declares (e.g. "_Color", "_MainTex").
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            if (properties != null) foreach (var p in properties) m_Properties.Add(PropertyToID(p));
        }

        // Ids are handed out in order, once per name, for the whole run.
        public static int PropertyToID(string name)
        {
            if (name == null) name = string.Empty;
            lock (s_Ids)
            {
                if (s_Ids.TryGetValue(name, out int id)) return id;
                id = s_IdNames.Count;
                s_IdNames.Add(name);
                s_Ids[name] = id;
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return id >= 0 && id < s_IdNames.Count ? s_IdNames[id] : null;
        }

        public int renderQueue { get; set; } = 2000;
    }

    public class Material : Object
    {
        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        readonly List<string> m_Keywords = new List<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000);
            set => m_RenderQueue = value;
        }



        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.m_Values) m_Values[kv.Key] = kv.Value;
            m_Keywords.Clear();
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
            m_RenderQueue = mat.m_RenderQueue;
        }

        // A property exists when the shader declares it or a value was set on this material.
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Values.ContainsKey(nameID) || (shader != null && shader.m_Properties.Contains(nameID));

        T Read<T>(int id, T fallback) => m_Values.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public Color color { get => GetColor(s_Color); set => SetColor(s_Color, value); }
        public Texture mainTexture { get => GetTexture(s_MainTex); set => SetTexture(s_MainTex, value); }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Read(nameID, default(Color));

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Values.TryGetValue(nameID, out var v) ? (v is float f ? f : v is int i ? i : 0f) : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Read(nameID, default(Vector4));

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Read<Texture>(nameID, null);

        internal Material Instance()
        {
            var m = new Material(this);
            m.name = name + " (Instance)";
            return m;
        }
    }

    [Serializable]
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void Clear() => m_Values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) { m_Values.Clear(); foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }

        public void SetColor(string name, Color value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Values.TryGetValue(nameID, out var v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Values.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        readonly List<string> m_BlendShapes = new List<string>();

        public Mesh() { }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public int vertexCount => m_Vertices.Length;
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public int blendShapeCount => m_BlendShapes.Count;


        public void Clear()
        {
            m_Vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            bounds = default;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Shared, m_Instance;

        public Mesh sharedMesh { get => m_Shared; set { m_Shared = value; m_Instance = null; } }

        // Reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new Mesh { name = m_Shared != null ? m_Shared.name + " Instance" : string.Empty };
                    if (m_Shared != null)
                    {
                        m_Instance.vertices = m_Shared.vertices;
                        m_Instance.triangles = (int[])m_Shared.triangles.Clone();
                        m_Instance.bounds = m_Shared.bounds;
                    }
                    m_Shared = m_Instance;
                }
                return m_Instance;
            }
            set { m_Shared = value; m_Instance = value; }
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; }
        }

        // Reading material(s) gives this renderer its own copies of the shared materials, once.
        void Instantiate()
        {
            if (m_Instanced) return;
            for (int k = 0; k < m_Materials.Length; k++)
                if (m_Materials[k] != null) m_Materials[k] = m_Materials[k].Instance();
            m_Instanced = true;
        }

        public Material material
        {
            get { Instantiate(); return sharedMaterial; }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        public Material[] materials
        {
            get { Instantiate(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }




        // World box around the mesh drawn; a renderer with no mesh is a point at its position.
        public Bounds bounds
        {
            get
            {
                Mesh m = RenderedMesh();
                if (m == null || transform == null) return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
                return Collider.BoxBounds(transform, m.bounds.center, m.bounds.size);
            }
        }

        internal virtual Mesh RenderedMesh()
        {
            var f = gameObject != null ? GetComponent<MeshFilter>() : null;
            return f != null ? f.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];
        readonly Dictionary<int, float> m_BlendWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0];
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount)
            {
                Debug.LogError("SkinnedMeshRenderer.SetBlendShapeWeight: index " + index + " is out of bounds.");
                return;
            }
            m_BlendWeights[index] = value;
        }


        internal override Mesh RenderedMesh() => sharedMesh;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        // Kept as plain arrays so a copied group refers to the copy's own renderers.
        float[] m_Heights = new float[0], m_Fades = new float[0];
        Renderer[][] m_Renderers = new Renderer[0][];

        public bool enabled { get; set; } = true;
        public float size { get; set; } = 1f;

        public LOD[] GetLODs()
        {
            var lods = new LOD[m_Heights.Length];
            for (int i = 0; i < lods.Length; i++)
                lods[i] = new LOD(m_Heights[i], (Renderer[])m_Renderers[i].Clone()) { fadeTransitionWidth = m_Fades[i] };
            return lods;
        }

    }
}

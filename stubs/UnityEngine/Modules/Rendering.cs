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
    }

    public class Material : Object
    {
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

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.m_Values) m_Values[kv.Key] = kv.Value;
            m_Keywords.Clear();
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
            m_RenderQueue = mat.m_RenderQueue;
        }

        // A property exists when the shader declares it or a value was set on this material.
        public bool HasProperty(int nameID) => m_Values.ContainsKey(nameID) || (shader != null && shader.m_Properties.Contains(nameID));

        T Read<T>(int id, T fallback) => m_Values.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Read(nameID, default(Color));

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

    public class Mesh : Object
    {
        readonly List<string> m_BlendShapes = new List<string>();

        public Mesh() { }

        /// <summary>
        /// Nothing ever adds a blend shape here, so this is always 0; in Unity it counts the mesh's
        /// blend shapes.
        /// </summary>
        public int blendShapeCount => m_BlendShapes.Count;
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;

        public bool enabled { get; set; } = true;
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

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

        public Material[] materials
        {
            get { Instantiate(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];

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
            // With blendShapeCount always 0, every call logs this error; in Unity a valid index
            // stores the weight.
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount)
            {
                Debug.LogError("SkinnedMeshRenderer.SetBlendShapeWeight: index " + index + " is out of bounds.");
            }
        }
    }

    public struct LOD
    {
        public Renderer[] renderers;

        /// <summary>
        /// The transition height is dropped; Unity's LOD keeps it in
        /// screenRelativeTransitionHeight.
        /// </summary>
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        // Kept as plain arrays so a copied group refers to the copy's own renderers.
        float[] m_Heights = new float[0];
        Renderer[][] m_Renderers = new Renderer[0][];

        /// <summary>
        /// Nothing fills the arrays in this stub, so this always returns an empty array; Unity
        /// returns the group's LODs.
        /// </summary>
        public LOD[] GetLODs()
        {
            var lods = new LOD[m_Heights.Length];
            for (int i = 0; i < lods.Length; i++)
                lods[i] = new LOD(m_Heights[i], (Renderer[])m_Renderers[i].Clone());
            return lods;
        }

    }
}

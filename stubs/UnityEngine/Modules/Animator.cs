// Stand-in for the Unity engine's Animator and its companions (controllers, clips, avatars, state info), so the game's scripts run outside the engine; an Animator keeps its parameters, layer weights and the state each layer was told to play, and advances state time each frame, but poses nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }


    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest = 54, LastBone = 55
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { }

        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_Clips = new List<AnimationClip>();

        public RuntimeAnimatorController() { }

    }

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
    }

    // A humanoid avatar maps human bones (humanName, e.g. "RightHand") to the rig's transforms (boneName).
    public class Avatar : Object
    {
        public Avatar() { }

        public bool isHuman { get; set; }
        public HumanDescription humanDescription { get; set; }

        internal string BoneName(HumanBodyBones bone)
        {
            var human = humanDescription.human;
            if (human == null) return null;
            string wanted = bone.ToString();
            foreach (var h in human)
                if (h.humanName != null && string.Equals(h.humanName.Replace(" ", string.Empty), wanted, StringComparison.OrdinalIgnoreCase))
                    return h.boneName;
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Short, m_Full;

        public int shortNameHash => m_Short;
        public int fullPathHash => m_Full;
    }

    public class Animator : Behaviour
    {
        // ---- name hashes ----
        static readonly uint[] s_Crc = BuildCrc();
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        static uint[] BuildCrc()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        // CRC-32 of the UTF-8 name: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            if (name == null) name = string.Empty;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            lock (s_Names) s_Names[hash] = name;
            return hash;
        }

        static string NameOf(int hash)
        {
            lock (s_Names) return s_Names.TryGetValue(hash, out var n) ? n : null;
        }

        // ---- parameters ----
        [Serializable]
        sealed class Param
        {
            public string name;
            public float f, dampVelocity;
            public int i;
            public bool b;
        }

        [Serializable]
        sealed class LayerState
        {
            public int shortHash, fullHash;
            public float time;
            public float length = 1f;
            public float weight;
        }

        readonly Dictionary<int, Param> m_Params = new Dictionary<int, Param>();
        readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        RuntimeAnimatorController m_Controller;

        public float speed { get; set; } = 1f;
        public Avatar avatar { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        /// <summary>
        /// Always zero here, unlike Unity, which gives the root motion moved in the last evaluated
        /// frame.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                if (ReferenceEquals(m_Controller, value)) return;
                m_Controller = value;
                m_Layers.Clear();
            }
        }

        /// <summary>
        /// Any id is accepted and a parameter is made on its first set, whatever the type argument,
        /// unlike Unity, which warns that a parameter missing from the controller does not exist
        /// and keeps nothing.
        /// </summary>
        Param Get(int id, string name, AnimatorControllerParameterType type, bool create)
        {
            if (m_Params.TryGetValue(id, out var p)) return p;
            if (!create) return null;
            p = new Param { name = name ?? NameOf(id) ?? id.ToString() };
            m_Params[id] = p;
            return p;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) { var p = Get(id, null, AnimatorControllerParameterType.Float, true); p.f = value; p.dampVelocity = 0f; }

        // Moves the value toward the target with a critically damped spring of the given time.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            var p = Get(id, null, AnimatorControllerParameterType.Float, true);
            if (dampTime <= 0f) { p.f = value; p.dampVelocity = 0f; return; }
            float omega = 2f / dampTime;
            float x = omega * deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = p.f - value;
            float temp = (p.dampVelocity + omega * change) * deltaTime;
            p.dampVelocity = (p.dampVelocity - omega * temp) * exp;
            p.f = value + (change + temp) * exp;
        }

        public float GetFloat(int id) => Get(id, null, AnimatorControllerParameterType.Float, false)?.f ?? 0f;

        public void SetInteger(int id, int value) => Get(id, null, AnimatorControllerParameterType.Int, true).i = value;

        public void SetBool(int id, bool value) => Get(id, null, AnimatorControllerParameterType.Bool, true).b = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get(id, null, AnimatorControllerParameterType.Bool, false)?.b ?? false;

        // A trigger stays set until a transition consumes it or it is reset; there is no state machine to consume it.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Get(id, null, AnimatorControllerParameterType.Trigger, true).b = true;

        // ---- layers and states ----
        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!m_Layers.TryGetValue(layer, out var s))
            {
                s = new LayerState { weight = layer == 0 ? 1f : 0f };
                m_Layers[layer] = s;
            }
            return s;
        }

        public float GetLayerWeight(int layerIndex) => Layer(layerIndex).weight;
        public void SetLayerWeight(int layerIndex, float weight) => Layer(layerIndex).weight = layerIndex == 0 ? 1f : Mathf.Clamp01(weight);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Enter(stateName, 0, layer, normalizedTime, false);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Enter(null, stateNameHash, layer, normalizedTime, false);

        // Records the state on the layer. A name with dots is a full path ("Base Layer.Move.Idle");
        // a short name on layer 0 gets the path "Base Layer.<name>". An inactive Animator ignores the call.
        void Enter(string name, int hash, int layer, float time, bool fixedTime)
        {
            if (gameObject == null || !gameObject.activeInHierarchy) return;
            if (name == null) name = NameOf(hash);
            var s = Layer(layer);
            if (name != null)
            {
                int dot = name.LastIndexOf('.');
                string shortName = dot >= 0 ? name.Substring(dot + 1) : name;
                s.shortHash = StringToHash(shortName);
                s.fullHash = dot >= 0 ? StringToHash(name) : (layer <= 0 ? StringToHash("Base Layer." + name) : s.shortHash);
                s.length = ClipLength(shortName);
            }
            else
            {
                s.shortHash = hash;
                s.fullHash = hash;
                s.length = 1f;
            }
            if (float.IsNegativeInfinity(time)) time = 0f;
            s.time = fixedTime ? time : time * s.length;
        }

        // A state named after one of the controller's clips lasts that clip's length; a state without motion lasts one second.
        float ClipLength(string stateName)
        {
            if (m_Controller != null)
                foreach (var c in m_Controller.m_Clips)
                    if (c != null && c.name == stateName && c.length > 0f) return c.length;
            return 1f;
        }

        AnimatorStateInfo Info(int layer)
        {
            if (!m_Layers.TryGetValue(layer < 0 ? 0 : layer, out var s)) return new AnimatorStateInfo();
            return new AnimatorStateInfo
            {
                m_Short = s.shortHash, m_Full = s.fullHash
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(layerIndex);

        // The rig transform the humanoid avatar maps to the bone; null without a humanoid avatar or mapping.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null || !avatar.isHuman || transform == null) return null;
            string boneName = avatar.BoneName(humanBoneId);
            return boneName != null ? FindDescendant(transform, boneName) : null;
        }

        static Transform FindDescendant(Transform t, string name)
        {
            if (t.name == name) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                var found = FindDescendant(t.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        // ---- IK (stored only; nothing is posed) ----
        public float lookAtWeight { get; private set; }
        public Vector3 lookAtPosition { get; private set; }

        /// <summary>
        /// Only the overall weight is kept; the body, head, eyes and clamp weights are ignored,
        /// unlike Unity, which uses them to share the look-at among body parts.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) => lookAtWeight = Mathf.Clamp01(weight);
        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;

        // ---- time ----
        public void Update(float deltaTime)
        {
            foreach (var s in m_Layers.Values) s.time += deltaTime * speed;
        }

        void Update()
        {
            // Every update is skipped under CullCompletely here, unlike Unity, which culls only
            // while the object is off screen.
            if (cullingMode == AnimatorCullingMode.CullCompletely) return;
            Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        // Back to the controller's start: states cleared, parameters back to their defaults.
        public void Rebind()
        {
            m_Layers.Clear();
            foreach (var p in m_Params.Values) { p.f = 0f; p.i = 0; p.b = false; p.dampVelocity = 0f; }
        }

        void OnDisable()
        {
            if (!keepAnimatorControllerStateOnDisable) Rebind();
        }
    }
}

// Stand-in for the Third Person Controller library's AnimatorMonitor, which feeds the character's Animator and picks its states.
using UnityEngine;
using Opsive.ThirdPersonController.Abilities;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// Keeps the movement parameters it is given (mirrored onto the Animator as "Forward Input",
    /// "Horizontal Input" and "Yaw"), picks the base layer state from the active abilities, and passes
    /// animation events on to the character's EventHandler events.
    /// </summary>
    public class AnimatorMonitor : MonoBehaviour
    {
        private const string ForwardInputName = "Forward Input";
        private const string HorizontalInputName = "Horizontal Input";
        private const string YawName = "Yaw";

        private Animator m_Animator;
        private GameObject m_Character;

        private float m_ForwardInput, m_ForwardTarget, m_ForwardDamp;
        private float m_HorizontalInput, m_HorizontalTarget, m_HorizontalDamp;
        private string m_BaseLayerState = string.Empty;

        public int BaseLayerIndex { get { return 0; } }
        /// <summary>The base layer state chosen by the last DetermineStates; empty when no ability asks for one.</summary>
        public string BaseLayerState { get { return m_BaseLayerState; } }

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
            if (m_Animator == null) { m_Animator = GetComponentInChildren<Animator>(); }
            var ability = GetComponentInParent<Ability>();
            m_Character = ability != null ? ability.gameObject : gameObject;
        }

        /// <summary>
        /// Sets the forward input; with a damp time the value eases toward it over the following frames.
        /// </summary>
        public void SetForwardInputValue(float value, float dampTime = 0f)
        {
            m_ForwardTarget = value;
            m_ForwardDamp = dampTime;
            if (dampTime <= 0f) { m_ForwardInput = value; Apply(ForwardInputName, value); }
        }

        public void SetHorizontalInputValue(float value, float dampTime = 0f)
        {
            m_HorizontalTarget = value;
            m_HorizontalDamp = dampTime;
            if (dampTime <= 0f) { m_HorizontalInput = value; Apply(HorizontalInputName, value); }
        }

        public void SetYawValue(float value)
        {
            Apply(YawName, value);
        }

        private void Update()
        {
            if (m_ForwardDamp > 0f && m_ForwardInput != m_ForwardTarget) {
                m_ForwardInput = Damp(m_ForwardInput, m_ForwardTarget, m_ForwardDamp);
                Apply(ForwardInputName, m_ForwardInput);
            }
            if (m_HorizontalDamp > 0f && m_HorizontalInput != m_HorizontalTarget) {
                m_HorizontalInput = Damp(m_HorizontalInput, m_HorizontalTarget, m_HorizontalDamp);
                Apply(HorizontalInputName, m_HorizontalInput);
            }
        }

        private static float Damp(float current, float target, float dampTime)
        {
            float t = Mathf.Clamp01(Time.deltaTime / dampTime);
            float next = Mathf.Lerp(current, target, t);
            return Mathf.Abs(next - target) < 0.0001f ? target : next;
        }

        private void Apply(string parameter, float value)
        {
            if (m_Animator != null) { m_Animator.SetFloat(parameter, value); }
        }

        /// <summary>
        /// Asks the active abilities, in priority order, which state the base layer should play; the
        /// first non-empty answer wins. The Animator is told when the state changes, or always with force.
        /// </summary>
        public void DetermineStates(bool force = false)
        {
            var root = m_Character != null ? m_Character : gameObject;
            var abilities = root.GetComponents<Ability>();
            System.Array.Sort(abilities, (a, b) => a.Index.CompareTo(b.Index));
            string state = string.Empty;
            for (int i = 0; i < abilities.Length; ++i) {
                if (abilities[i] == null || !abilities[i].IsActive) { continue; }
                var destination = abilities[i].GetDestinationState(BaseLayerIndex);
                if (!string.IsNullOrEmpty(destination)) { state = destination; break; }
            }
            bool changed = state != m_BaseLayerState;
            m_BaseLayerState = state;
            if ((changed || force) && m_Animator != null && !string.IsNullOrEmpty(state)) {
                m_Animator.Play(state);
            }
        }

        /// <summary>
        /// Does the equipped item play on the ability's layer? The character carries no library items, so no.
        /// </summary>
        public bool ItemUsesAbilityLayer(Ability ability, int layer)
        {
            return false;
        }
    }
}

// Stand-in for the Third Person Controller library's Ability, the base component of the game's character abilities.
using UnityEngine;

namespace Opsive.ThirdPersonController.Abilities
{
    /// <summary>
    /// A character ability: started and stopped by whoever drives the character's abilities, active
    /// in between. The virtual hooks answer the questions the driver asks (may it start or stop,
    /// does it let the character move, which animator state it wants); the defaults are "no objection".
    /// </summary>
    public class Ability : MonoBehaviour
    {
        public enum AbilityStartType { Automatic, Manual, ButtonDown, DoublePress }
        public enum AbilityStopType { Automatic, Manual, ButtonUp, ButtonToggle }

        [Tooltip("How the ability starts.")]
        [SerializeField] protected AbilityStartType m_StartType = AbilityStartType.Manual;
        [Tooltip("How the ability stops.")]
        [SerializeField] protected AbilityStopType m_StopType = AbilityStopType.Manual;
        [Tooltip("The input button that starts or stops the ability.")]
        [SerializeField] protected string m_InputName = string.Empty;
        [Tooltip("Should a remote start wait until the character reaches the position the start was requested at?")]
        [SerializeField] protected bool m_WaitForPos = false;

        protected GameObject m_GameObject;
        protected RigidbodyCharacterController m_Controller;
        protected AnimatorMonitor m_AnimatorMonitor;
        protected Animator m_Animator;

        private bool m_Active;
        private int m_Index = -1;

        public AbilityStartType StartType { get { return m_StartType; } set { m_StartType = value; } }
        public AbilityStopType StopType { get { return m_StopType; } set { m_StopType = value; } }
        public string InputName { get { return m_InputName; } set { m_InputName = value; } }
        public bool IsActive { get { return m_Active; } }

        /// <summary>
        /// The ability's priority position among the character's abilities (lower starts first). Set by
        /// the owner of the abilities list; until then it is the component's position among the
        /// Ability components of its GameObject.
        /// </summary>
        public int Index
        {
            get
            {
                if (m_Index >= 0) { return m_Index; }
                var all = GetComponents<Ability>();
                for (int i = 0; i < all.Length; ++i) {
                    if (ReferenceEquals(all[i], this)) { return i; }
                }
                return -1;
            }
            set { m_Index = value; }
        }

        protected virtual void Awake()
        {
            m_GameObject = gameObject;
            m_Controller = GetComponent<RigidbodyCharacterController>();
            m_AnimatorMonitor = GetComponent<AnimatorMonitor>();
            if (m_AnimatorMonitor == null) { m_AnimatorMonitor = GetComponentInChildren<AnimatorMonitor>(); }
            m_Animator = GetComponent<Animator>();
            if (m_Animator == null) { m_Animator = GetComponentInChildren<Animator>(); }
        }

        protected virtual void Start()
        {
        }

        public bool UseWaitForPos()
        {
            return m_WaitForPos;
        }

        /// <summary>
        /// Activates the ability; <see cref="AbilityStarted"/> runs and "OnAbilityStart" is executed on the character.
        /// </summary>
        public void StartAbility()
        {
            m_Active = true;
            AbilityStarted();
            EventHandler.ExecuteEvent<Ability>(m_GameObject != null ? m_GameObject : gameObject, "OnAbilityStart", this);
        }

        public bool StopAbility()
        {
            return StopAbility(false);
        }

        /// <summary>
        /// Deactivates the ability unless it is inactive or, without force, refuses to stop.
        /// </summary>
        public bool StopAbility(bool force)
        {
            if (!m_Active) { return false; }
            if (!force && !CanStopAbility()) { return false; }
            m_Active = false;
            AbilityStopped();
            return true;
        }

        protected virtual void AbilityStarted()
        {
            if (m_AnimatorMonitor != null) { m_AnimatorMonitor.DetermineStates(); }
        }

        protected virtual void AbilityStopped()
        {
            if (m_AnimatorMonitor != null) { m_AnimatorMonitor.DetermineStates(); }
        }

        public virtual void AbilityStartFailed() { }
        public virtual void AbilityWillStart(Ability ability) { }
        public virtual void UpdateAbility() { }

        public virtual bool CanStartAbility() { return true; }
        /// <summary>Asked of an active ability: may the given ability start now?</summary>
        public virtual bool CanStartAbility(Ability ability) { return true; }
        public virtual bool CanStopAbility() { return true; }
        public virtual bool IsConcurrentAbility() { return false; }
        public virtual bool ShouldIgnorePriority() { return false; }
        public virtual bool CanBeTimesliced() { return true; }

        /// <summary>The animator state the ability wants on the layer; empty for none.</summary>
        public virtual string GetDestinationState(int layer) { return string.Empty; }
        public virtual bool HasAnimatorControl() { return false; }
        public virtual bool ForceUpperBodySynchronization() { return false; }

        // The movement hooks return false to stop the character's own handling of that step.
        public virtual bool Move() { return true; }
        public virtual bool CheckGround() { return true; }
        public virtual bool CheckMovement() { return true; }
        public virtual bool UpdateMovement() { return true; }
        public virtual bool UpdateRotation() { return true; }
        public virtual bool UpdateAnimator() { return true; }
        public virtual float GetColliderHeightAdjustment() { return 0f; }

        public virtual bool CanInteractItem() { return true; }
        public virtual bool CanUseItem() { return true; }
        public virtual bool CanUseIK(int layer) { return true; }
    }
}

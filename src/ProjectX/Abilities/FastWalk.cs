using UnityEngine;

using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;

namespace ProjectX.Abilities
{
	/// <summary>
	/// Concurrent ability that speeds the character by scaling its input vector.
	/// </summary>
	public class FastWalk : Opsive.ThirdPersonController.Abilities.Ability
	{
        [Tooltip("The speed multiplier when the ability is active")]
		[SerializeField] protected float m_SpeedChangeMultiplier = 2f;       
        [Tooltip("The minimum value the SpeedChangeMultiplier can change the value to")]
        [SerializeField]  protected float m_MinSpeedChangeValue = -2f;
        [Tooltip("The maximum value the SpeedChangeMultiplier can change the value to")]
        [SerializeField] protected float m_MaxSpeedChangeValue = 2f;
        [Tooltip("Animation state to use when this ability is active, will stay in current if this is empty")]
        [SerializeField] protected string m_AnimState = string.Empty;

        /// <summary>
        /// Concurrent abilities can run while other abilities are running
        /// </summary>
        /// <returns></returns>
	    public override bool IsConcurrentAbility()
	    {
	        // Runs alongside other abilities, so it only changes input and never blocks them.
	        return true;
	    }

        /// <summary>
        /// Gets the animation state that the character is set to.
        /// </summary>
        /// <param name="layer">The index of the animator layer.</param>
        /// <returns>The animation state.</returns>
        public override string GetDestinationState(int layer)
        {
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                return m_AnimState;
            }
            return string.Empty;
        }

        /// <summary>
        /// Scales the character's input vector to change the movement speed.
        /// </summary>
        /// <returns>True so the character can still move.</returns>
        public override bool Move()
        {
            // With an animation state set, scaling applies only when the base layer targets that
            // state; with none, it always applies.
            if (string.IsNullOrEmpty(m_AnimState) || GetDestinationState(m_AnimatorMonitor.BaseLayerIndex) == m_AnimState)
            {
                // Modify the input vector to change the speed.
                var inputVector = m_Controller.InputVector;
                // Each axis is scaled then clamped: with multiplier 2 and limits -2..2, input 0.6
                // becomes 1.2 and 1.5 becomes 2.
                inputVector.x = Mathf.Clamp(inputVector.x * m_SpeedChangeMultiplier, m_MinSpeedChangeValue, m_MaxSpeedChangeValue);
                inputVector.z = Mathf.Clamp(inputVector.z * m_SpeedChangeMultiplier, m_MinSpeedChangeValue, m_MaxSpeedChangeValue);
                // Written back so the controller moves with the scaled input this frame.
                m_Controller.InputVector = inputVector;
            }

            // True keeps normal movement going after the input change.
            return true;
        }

        /// <summary>
        /// Should the upper body be forced to stay synchronized with the lower body?
        /// </summary>
        /// <returns>Returns true to force the synchronization.</returns>
        public override bool ForceUpperBodySynchronization()
        {
            return true;
        }

        /// <summary>
        /// Can the ability control the animation?
        /// </summary>
        /// <returns>True if the ability can control the animmation.</returns>
        public override bool HasAnimatorControl()
        {
            return true;
        }	
	}
}

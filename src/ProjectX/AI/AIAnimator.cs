/*
 * Drives an Animator's forward and strafe parameters from the NavMeshAgent's velocity, turned into
 * the object's own heading every frame. The Animator is looked up only when the CharacterCreated
 * event fires for this GameObject, so Update does nothing until then. Registering in Awake and
 * unregistering in OnDestroy keep that listener tied to the component's lifetime.
 */
using UnityEngine;
using UnityEngine.AI;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;

namespace ProjectX.AI
{
    /// <summary>
    /// The AIAnimator reads the velocity of the NPC's NavMeshAgent and applies it, in local space, to
    /// an Animator, which will drive that NPC's animations.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public class AIAnimator : MonoBehaviour
    {
        private int Forward;
        private int Strafe;

        NavMeshAgent agent;
        Animator animator;

        private void Awake()
        {
            agent = GetComponent<NavMeshAgent>();
            EventHandler.RegisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);

            // Hashing the parameter names once spares a string lookup on every SetFloat call.
            Forward = Animator.StringToHash("Forward Input");
            Strafe = Animator.StringToHash("Horizontal Input");
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
        }

        void Update()
        {
            if (animator)
            {
                Vector3 localVelocity = agent.velocity;

                // Convert world-space velocity to local space
                float rotation = transform.rotation.eulerAngles.y;
                // Only the yaw is undone, so pitch or roll of the transform does not affect the
                // values.
                Vector3 localVelocity2D = MathUtils.RotateAroundY(localVelocity, -Mathf.Deg2Rad * rotation);

                animator.SetFloat(Forward, localVelocity2D.z);
                animator.SetFloat(Strafe, localVelocity2D.x);
            }
        }

        void OnCharacterCreated(bool change, bool forceShow)
        {
            // Both event flags are ignored; each event simply refreshes the cached Animator.
            animator = GetComponent<Animator>();          
        }

        
    }
}

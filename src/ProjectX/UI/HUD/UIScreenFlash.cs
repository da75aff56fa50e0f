/*
 * Plays a flash or idle animation on the assigned Animator in response to a boolean HUD
 * flash-screen event. The handler is registered in OnEnable and removed in OnDisable, so events
 * sent while the object is disabled are missed, and each enable also returns the animator to the
 * idle animation.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;


namespace ProjectX.UI.HUD
{
    public class UIScreenFlash : MonoBehaviour
    {
        [Tooltip("Animator controlling the screen flash")]
        [SerializeField]
        Animator animator = default;

        [Tooltip("Animation to play when the flash is enabled")]
        [SerializeField]
        string flashAnimation = null;

        [Tooltip("Animation to play when the flash is disabled")]
        [SerializeField]
        string idleAnimation = null;


        private void OnEnable()
        {
            EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.HudFlashScreen), OnHudFlashScreen);
            Reset();
        }


        private void OnDisable()
        {
            EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.HudFlashScreen), OnHudFlashScreen);
        }


        private void Reset()
        {
            if (!string.IsNullOrEmpty(idleAnimation))
                animator.Play(idleAnimation);
        }


        /// <summary>
        /// True plays the flash animation and false the idle one; a null or empty name for either
        /// skips the Play call and leaves the current animator state as it is.
        /// </summary>
        private void OnHudFlashScreen(bool startScreenFlash)
        {
            if(startScreenFlash)
            {
                if (!string.IsNullOrEmpty(flashAnimation))
                    animator.Play(flashAnimation);
            }
            else
            {
                if (!string.IsNullOrEmpty(idleAnimation))
                    animator.Play(idleAnimation);
            }
        }
    }
}

/*
 * Drives lip-sync on an end-game character from Wwise audio callbacks. PlaySound posts an event on
 * this object with AkEventCallback registered. Marker callbacks whose label contains VO_ or VOX_
 * turn the lip-sync animator layer fully on, and the end-of-event callback turns it back off. The
 * animator is found lazily and cached through m_Animator, and SwitchSound sets a Wwise switch on
 * the same object.
 */
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using System;
using UnityEngine;

namespace ProjectX
{
    public class EndGameCharacter : MonoBehaviour
    {
        public static bool debug = false;

        [Tooltip("Lip Sync Audio Events.")]
        [SerializeField]
        private System.Collections.Generic.List<string> lipSyncAudioEvents;

        [Tooltip("Lip Sync Animation Layer.")]
        [SerializeField]
        private int lipSyncAnimLayer = 1;



        protected Animator _Animator;

        /// <summary>
        /// Looks on this object first and then in its children; a null result isn't cached, so the
        /// search runs again on every access until an Animator is found.
        /// </summary>
        public Animator m_Animator
        {
            get
            {
                if (_Animator == null)
                {
                    _Animator = GetComponent<Animator>();
                    if (_Animator == null)
                        _Animator = GetComponentInChildren<Animator>();
                }
                return _Animator;
            }
        }

        public void PlaySound(uint eventID)
        {
            AkSoundEngine.PostEvent(eventID, gameObject, 5, new AkCallbackManager.EventCallback(this.AkEventCallback), null);
        }

        private void AkEventCallback(object cookie, AkCallbackType type, object info)
        {
            if (m_Animator)
            {
                if (type == AkCallbackType.AK_EndOfEvent)
                {
                    // Weights are only written when they differ from the target, so repeated
                    // markers during one voice line don't keep resetting the layer.
                    if (m_Animator.GetLayerWeight(lipSyncAnimLayer) != 0f)
                        m_Animator.SetLayerWeight(lipSyncAnimLayer, 0f);
                }
                else if (type == AkCallbackType.AK_Marker)
                {
                    AkCallbackManager.AkMarkerCallbackInfo market = (AkCallbackManager.AkMarkerCallbackInfo)info;
                    if (market.strLabel.Contains("VO_") || market.strLabel.Contains("VOX_"))
                    {
                        if (m_Animator.GetLayerWeight(lipSyncAnimLayer) != 1.0f)
                            m_Animator.SetLayerWeight(lipSyncAnimLayer, 1.0f);
                    }
                }
            }
        }

        private void SwitchSound(string group, string state)
        {
            if (debug)
            {
                Debug.LogFormat("Switch Sound - Group: {0}, State: {1}", group, state);
            }

            AkSoundEngine.SetSwitch(group, state, this.gameObject);
        }
    }
}

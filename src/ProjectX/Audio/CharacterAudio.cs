/*
 * Drives the Ak sound engine for one character: it posts sound events and sets switches on this
 * GameObject, drives a lip-sync animator layer from event callbacks, and plays footsteps detected
 * from animator curves. Each frame, Update reads the FootstepLeft and FootstepRight animator
 * floats. On a sign change it casts a ray down from the cached foot bone, and the name of the hit
 * collider's physic material becomes the StepSurface switch before the footstep event is posted.
 * The foot bones and the Character switch are set only when the CharacterReset event fires, so
 * footsteps stay silent until then. Lip-syncable events are tracked by playing ID so that
 * OnDisable can cancel their callbacks.
 */
using SELDELOR.Utils;
using BrareBex.Achievements;
using ProjectX.Characters;
using ProjectX.EventSystem;
using ProjectX.Player;
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Audio
{
    public class CharacterAudio : NetworkBehaviour
    {

        public bool debug = false;

        [SerializeField]
        private LayerMask footstepLayerMask;

        /// <summary>
        /// Reused by every CheckFoot raycast; only the collider of the latest hit is read.
        /// </summary>
        RaycastHit rayHit;
        /// <summary>
        /// PhysMat holds the cleaned surface name of the latest footstep hit, and PhysMat_Last
        /// holds the name last sent as the StepSurface switch. Both feet share them, so the switch
        /// is only resent when the surface changes.
        /// </summary>
        private string PhysMat;
        private string PhysMat_Last;
        private GameObject leftFoot;
        private GameObject rightFoot;
        /// <summary>
        /// Curve values from this frame and the previous one; a footstep fires on a sign change
        /// between them. The previous values start at 0, and because the tests are strict, the
        /// first frame never fires.
        /// </summary>
        private float currentFrameFootstepLeft;
        private float currentFrameFootstepRight;
        private float lastFrameFootstepLeft;
        private float lastFrameFootstepRight;
        /// <summary>
        /// Rays start 1.5 units above the foot and, with the 2-unit length used in CheckFoot, reach
        /// 0.5 units below it.
        /// </summary>
        private Vector3 footstepRayOffset = new Vector3(0, 1.5f, 0);
        protected Animator _Animator;
        /// <summary>
        /// Lazily finds the Animator on this object, then in its children, and caches it; while
        /// none is found, every access searches again.
        /// </summary>
        public Animator m_Animator
        {
            get
            {
                if (_Animator == null)
                {
                    if (gameObject != null)
                    {
                        _Animator = GetComponent<Animator>();
                        if (_Animator == null)
                        {
                            _Animator = GetComponentInChildren<Animator>();
                        }
                    }
                }
                return _Animator;
            }
        }

        //lipsync 
        
        [SerializeField]
        private int lipSyncAnimLayer = 1;
        /// <summary>
        /// Event names compared case-insensitively in PlaySound; a match sends the event through
        /// the callback path that drives the lip-sync layer. Count is read whenever an Animator
        /// exists.
        /// </summary>
        [SerializeField]
        private List<string> lipSyncAudioEvents;
        // Callback IDs
        List<uint> callbackIDs = new List<uint>();

        /// <summary>
        /// Handlers are scoped to this GameObject, so only events executed on it reach them.
        /// </summary>
        private void OnEnable()
        {
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.CharacterReset), OnCharacterReset);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.Freeze), OnFreeze);
        }
        private void OnDisable()
        {
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.CharacterReset), OnCharacterReset);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.Freeze), OnFreeze);
            // Cancel All Callbacks
            for (int i = 0; i < callbackIDs.Count; i++)
            {
                AkSoundEngine.CancelEventCallback(callbackIDs[i]);
            }
            // Clearing the list means a later enable starts with no stale playing IDs.
            callbackIDs.Clear();
            // Stop All Events
            AkSoundEngine.StopAll(gameObject);
       }

        private void Update()
        {
            UpdateFootsteps();
        }

        /// <summary>
        /// Protected so subclasses can set any switch group, with optional debug logging.
        /// </summary>
        protected void SwitchSound(string group, string state)
        {
            if (debug) { DebugLog.Log(this, string.Format("Switch Sound - Group: {0}, State: {1}", group, state)); }
            AkSoundEngine.SetSwitch(group, state, gameObject);
        }

        /// <summary>
        /// Hashed once for the type, so the per-frame GetFloat calls avoid string lookups.
        /// </summary>
        private static int s_FootstepLeftHash = Animator.StringToHash("FootstepLeft");
        private static int s_FootstepRightHash = Animator.StringToHash("FootstepRight");

        /// <summary>
        /// Callback for lip-syncable events. A marker whose label contains VO_ or VOX_ raises the
        /// lip-sync layer weight to 1; the end of the event drops it back to 0 and forgets the
        /// playing ID. Both substrings are checked because VOX_ does not contain VO_; for example,
        /// a marker labelled Line_VOX_2 turns lip-sync on. Without an Animator the callback does
        /// nothing, including the ID removal.
        /// </summary>
        void AkEventCallback(object cookie, AkCallbackType type, object info)
        {
            AkCallbackManager.EventCallbackPackage package = (AkCallbackManager.EventCallbackPackage)cookie;
            if (m_Animator)
            {

                if (type == AkCallbackType.AK_EndOfEvent){
                    // Weights are only written when they differ, so repeated markers and ends
                    // don't rewrite the layer.
                    if (m_Animator.GetLayerWeight (lipSyncAnimLayer) != 0) {
                        m_Animator.SetLayerWeight (lipSyncAnimLayer, 0.0f);
                    }
                    if (package != null) {
                        callbackIDs.Remove (package.m_playingID);
                    }
                }else if (type == AkCallbackType.AK_Marker){
                    AkCallbackManager.AkMarkerCallbackInfo markerInfo = (AkCallbackManager.AkMarkerCallbackInfo)info;
                    if (markerInfo.strLabel.Contains("VO_") || markerInfo.strLabel.Contains("VOX_")) {
					
						if (m_Animator.GetLayerWeight (lipSyncAnimLayer) != 1) {
							m_Animator.SetLayerWeight (lipSyncAnimLayer, 1.0f);
						}
                    }
                }
            } 
        }

        /// <summary>
        /// Posts an event by name. A lip-sync match needs an Animator and posts with end-of-event
        /// and marker callbacks, recording the playing ID; otherwise the event is posted plainly.
        /// </summary>
        public void PlaySound(string eventName)
        {
            if (debug) { DebugLog.Log(this, string.Format("Play Sound: {0}", eventName)); }
            bool isLipSyncableEvent = false;
            if (m_Animator && lipSyncAudioEvents.Count > 0) {
                for (int cnt = 0; cnt < lipSyncAudioEvents.Count; cnt++) {
                    if (string.Compare(eventName, lipSyncAudioEvents[cnt], true) == 0) {
                        isLipSyncableEvent = true;
                        break;
                    }
                }
            }

            if (isLipSyncableEvent) {
                // ak soundIDs are not unique, so we store the playing
                // ids so that we can pair them to their
                // calling animators.
                uint soundID = AkSoundEngine.PostEvent(eventName, gameObject, (uint)(AkCallbackType.AK_EndOfEvent | AkCallbackType.AK_Marker), new AkCallbackManager.EventCallback(AkEventCallback), null);
                callbackIDs.Add(soundID);

            } else {
                AkSoundEngine.PostEvent(eventName, gameObject);

                // Exact, case-sensitive match, reached only by events that are not lip-syncable;
                // only the local player's own eat sound adds 1 to the eat statistic.
                if (eventName == "Play_PlayerEat"){
                    XPlayer _myXPlayer = gameObject.GetComponent<XPlayer>();
                    if (_myXPlayer != null && _myXPlayer.isLocalPlayer){
                        Singleton<AchievementsManager>.Instance.AddToStatistic(Statistics.vignette_eat, 1, false);
                    }
                }
            }
        }

        /// <summary>
        /// These wrappers set fixed switch groups or post fixed events on this GameObject and,
        /// unlike SwitchSound, never log.
        /// </summary>
        public void SwitchStepSpeed(string state){
            AkSoundEngine.SetSwitch("StepSpeed", state, gameObject);
        }
        public void SwitchCharSimglish(string state){
            AkSoundEngine.SetSwitch("CharSimglish", state, gameObject);
        }
        public void SwitchActionFoley(string state){
            AkSoundEngine.SetSwitch("ActionFoley", state, gameObject);
        }
        public void PlayStep(){
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_FOOTSTEP, gameObject);
        }
        public void PlayVox(){
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_CHARVOX, gameObject);
        }
        public void PlayFoley(){
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_ACTIONFOLEY, gameObject);
        }
        public void PlayBodyFall()
        {
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_BODYFALL, gameObject);
        }
        public void PlayKneeFall()
        {
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_KNEEFALL, gameObject);
        }

        /// <summary>
        /// Runs on the CharacterReset event. It sets the Character switch to the enum name of the
        /// character type, skipping None, then caches the humanoid foot bones that CheckFoot casts
        /// its rays from. A bone that isn't found leaves the previous reference in place.
        /// </summary>
        private void OnCharacterReset()
        {
            BaseCharacter _character = Opsive.ThirdPersonController.Utility.GetComponentForType<BaseCharacter>(gameObject);
            if (_character != null && _character.CharacterType != CharacterType.None)
            {
                if (debug) { DebugLog.Log(this, string.Format("Character: {0}", _character.CharacterType.ToString())); }
                AkSoundEngine.SetSwitch("Character", _character.CharacterType.ToString(), gameObject);
            }

            if (m_Animator != null)
            {
                Transform _leftFoot = m_Animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                if (_leftFoot != null) { leftFoot = _leftFoot.gameObject; }

                Transform _rightFoot = m_Animator.GetBoneTransform(HumanBodyBones.RightFoot);
                if (_rightFoot != null) { rightFoot = _rightFoot.gameObject; }
            }
        }

        /// <summary>
        /// The left foot fires when its curve rises through zero (for example -0.2 then 0.3), and
        /// the right foot when its curve falls through zero (0.3 then -0.2). A value of exactly 0
        /// on either frame fires neither.
        /// </summary>
        private void UpdateFootsteps()
        {
            if (m_Animator != null)
            {
                currentFrameFootstepLeft = m_Animator.GetFloat(s_FootstepLeftHash);
                if (currentFrameFootstepLeft > 0.0f && lastFrameFootstepLeft < 0.0f)
                {
                    CheckFoot(FootstepType.Left, leftFoot);
                }
                // Stored even when no step fired, so the next frame compares against this one.
                lastFrameFootstepLeft = currentFrameFootstepLeft;

                currentFrameFootstepRight = m_Animator.GetFloat(s_FootstepRightHash);
                if (currentFrameFootstepRight < 0.0f && lastFrameFootstepRight > 0.0f)
                {
                    CheckFoot(FootstepType.Right, rightFoot);
                }
                lastFrameFootstepRight = currentFrameFootstepRight;
            }
        }

        /// <summary>
        /// Casts straight down, against footstepLayerMask only; a miss or a missing foot object
        /// only logs, and only when debug is on.
        /// </summary>
        private void CheckFoot(FootstepType footstepType, GameObject footObj)
        {
            if (footObj != null)
            {
                Ray _ray = new Ray(footObj.transform.position + footstepRayOffset, Vector3.down);

                if (Physics.Raycast(_ray, out rayHit, 2f, footstepLayerMask))
                {
                    PlayFootstepUnderFoot(footstepType, rayHit.collider);
                }
                else if (debug)
                {
                    DebugLog.Log(this, string.Format("Foot did not hit valid collision or matching layer for: {0}", footstepType.ToString()));
                }
            }
            else if (debug)
            {
                DebugLog.Log(this, string.Format("Foot Obj is Null for: {0}", footstepType.ToString()));
            }
        }

        /// <summary>
        /// Needs a collider whose material has a non-empty name; otherwise no footstep is posted.
        /// </summary>
        private void PlayFootstepUnderFoot(FootstepType footstepType, Collider floorCollider)
        {
            if (floorCollider != null && floorCollider.material != null && !string.IsNullOrEmpty(floorCollider.material.name))
            {
                // Strips the (Instance) suffix from instanced material names and trims, so "Grass
                // (Instance)" gives the StepSurface switch "Grass".
                PhysMat = floorCollider.material.name.Replace("(Instance)", string.Empty).Trim();
                if (PhysMat != PhysMat_Last)
                {
                    AkSoundEngine.SetSwitch("StepSurface", PhysMat, gameObject);
                    if (debug) { DebugLog.Log(this, string.Format("Changing Footstep Surface: {0} for: {1}", PhysMat, footstepType.ToString())); }
                    PhysMat_Last = PhysMat;
                }
                if (debug) { DebugLog.Log(this, string.Format("Play Footstep Sound for: {0}, Surface: {1}", footstepType.ToString(), PhysMat)); }
                // Posted after the surface switch, so the step uses the surface just hit.
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_FOOTSTEP, gameObject);
                if (debug && floorCollider.gameObject) { Debug.LogFormat(floorCollider.gameObject, "Footstep Collision Obj: {0}", floorCollider.gameObject.name); }
            }
            else if (debug)
            {
                DebugLog.Log(this, string.Format("Foot Collider is Invalid for: {0}", footstepType.ToString()));
            }
        }

        /// <summary>
        /// Runs on the Freeze event and posts the stop-talking event on this GameObject; it does
        /// not touch the lip-sync layer itself.
        /// </summary>
        private void OnFreeze()
        {
            if (debug) { DebugLog.Log(this, "OnFreeze"); }
            AkSoundEngine.PostEvent(AK.EVENTS.STOP_TALKING, gameObject);
        }

        /// <summary>
        /// Used only to label debug log messages.
        /// </summary>
        private enum FootstepType
        {
            Left,
            Right,
        }
    }
}

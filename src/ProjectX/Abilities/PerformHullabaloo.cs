/*
 * Runs a concurrent ability that makes a character react to an environment event by playing a near
 * or far response animation chosen from the event's lists. SetHullabalooCause looks up the cause
 * for an event type and stores it with a target object. AbilityStarted then shows an optional HUD
 * indicator, starts generating events and launches a coroutine that re-evaluates animator states
 * once the target is ready. GetDestinationState reads the shared cause and target to pick the
 * animation, and may turn the character toward the target as it does so. AbilityStopped reverses
 * those steps, stops the coroutine and records this character as a vignette's interactor.
 */
using System.Collections;
using System.Collections.Generic;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using UnityEngine;
using SELDELOR.Utils;
using ProjectX.EventSystem;
using ProjectX.Player;
using ProjectX.UI.HUD;
using ProjectX.Ragdoll;
using ProjectX.AI;

namespace ProjectX.Abilities
{
    public class PerformHullabaloo : CharacterAbility
    {
        /// <summary>
        /// Compared against the target's layer. A target on RagdollLayer is ready only once its
        /// XRagdoll says so, and only a target on PlayerLayer can get a HUD indicator.
        /// </summary>
        private const int RagdollLayer = 9;
        private const int PlayerLayer = 13;

        public bool debug = false;

        [SerializeField]
        [Tooltip("How close an NPC needs to be to the hullabaloo cause to pick an animation from the \"near\" list.")]
        private float nearAnimMaxDistance = 4;
        [SerializeField]
        [Tooltip("Should we be showing an indicator on the HUD when we start hullabalooing?")]
        private bool showHullabalooIndicator;

        private AnimatorMonitor animMonitor;
        private XPlayer player;
        private NPC npc;
        private XCharacterMovement movementController;
        private EnvironmentEvent hullabalooCause = null;
        private GameObject hullabalooTargetObject = null;
        /// <summary>
        /// Records whether an AddIndicator event has been sent, so repeated show or hide calls add
        /// and remove the indicator once each.
        /// </summary>
        private bool showingIndicator = false;
        /// <summary>
        /// The player ID the indicator was added for. The remove event uses it even if the cause or
        /// target has changed since then.
        /// </summary>
        private uint indicatorPlayerID = 0;
        /// <summary>
        /// The player's movement state at the last check. UpdateAbility compares against it to spot
        /// each start or stop of movement.
        /// </summary>
        private bool wasMoving = false;
        /// <summary>
        /// Handle of the running readiness wait, so a new cause or a stop can cancel the earlier
        /// wait before it calls DetermineStates.
        /// </summary>
        private Coroutine waitToUpdateAnimator;
        
        public GameObject HullabalooTargetObject
        {
            get { return hullabalooTargetObject; }
        }

        protected override void Awake()
        {
            base.Awake();

            // The NPC lookup only happens when there is no XPlayer, so at most one of player and
            // npc is set. Both stay null if neither component exists.
            player = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(this.gameObject);
            if (player == null)
            {
                npc = Opsive.ThirdPersonController.Utility.GetComponentForType<NPC>(this.gameObject);
            }

            movementController = Opsive.ThirdPersonController.Utility.GetComponentForType<XCharacterMovement>(this.gameObject);
            animMonitor = Opsive.ThirdPersonController.Utility.GetComponentForType<AnimatorMonitor>(this.gameObject);
        }

        /// <summary>
        /// May be called while active. The indicator and events are stopped before the old cause and
        /// target are replaced, because stopping derives the event type from the current cause.
        /// Everything is then restarted for the new target.
        /// </summary>
        public void SetHullabalooCause(EnvironmentEventType eventType, GameObject sourceObject)
        {
            EnvironmentEvent newCause = EnvironmentEventManager.Instance.GetEnvironmentEventForType(eventType);
            // A missing cause is only logged and null is still stored. GetHullabalooAnim then
            // returns empty, and ToggleEnvironmentEvents logs and does nothing.
            if (newCause == null)
            {
                Debug.LogErrorFormat(this.gameObject, "PerformHullabaloo::SetHullabalooCause - Cause set to {0} but there is no EnvironmentEvent associated with it!", eventType.ToString());
            }

            if (IsActive == true)
            {
                ShowHullabalooIndicator(false);
                ToggleEnvironmentEvents(false);
            }
                       
            hullabalooCause = newCause;
            hullabalooTargetObject = sourceObject;
            if (debug == true && hullabalooTargetObject != null)
            {
                Debug.LogFormat(this.gameObject, "PerformHullabaloo::SetHullabalooCause - target Name {0}", hullabalooTargetObject.name);
            }

            if (IsActive == true)
            {
                if (waitToUpdateAnimator != null)
                {
                    StopCoroutine(waitToUpdateAnimator);
                }

                // The wait restarts for the new target, which may be a ragdoll that is not ready
                // yet, so the state is re-evaluated once it becomes ready.
                waitToUpdateAnimator = StartCoroutine(UpdateAnimatorOnceTargetReady());
                ShowHullabalooIndicator(true);
                ToggleEnvironmentEvents(true);
            }
        }

        /// <summary>
        /// Concurrent and always interruptible, so the reaction can run alongside other abilities
        /// and give way to any of them.
        /// </summary>
        public override bool IsConcurrentAbility()
        {
            return true;
        }

        public override bool CanBeInterruptedLocal()
        {
            return true;
        }

        public override bool CanBeInterrupted()
        {
            return true;
        }

        public override bool Move()
        {
            // Only a character with an XPlayer keeps its normal movement during the reaction; an
            // NPC returns false.
            if (player != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void UpdateAbility()
        {
            base.UpdateAbility();

            // need to trigger state change every time we stop/start moving.
            if (IsActive == true && player != null && wasMoving != player.IsMoving)
            {
                // GetDestinationState returns empty while the player moves. Without re-determining
                // states on every change, the animation would not stop when the player moves or
                // resume when they halt.
                animMonitor.DetermineStates(true);
                wasMoving = player.IsMoving;
            }
        }

        public override string GetDestinationState(int layer)
        {
            // Returns a hullabaloo state only on the base layer, and only for a stationary
            // character with a ready target and a non-empty animation. Every other case falls back
            // to the base implementation.
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                if (player != null && player.IsMoving == true)// don't play hullabaloo if moving
                {
                    return string.Empty;
                }

                if (IsHullabalooTargetReady() == true)// don't play hullabaloo if we aren't ready
                {
                    // Each call picks again at random and may rotate the character, so repeated
                    // evaluations can change the chosen animation.
                    string animStateName = GetHullabalooAnim();
                    if (string.IsNullOrEmpty(animStateName) == false)// don't play hullabaloo if we don't have one
                    {
                        return animStateName;
                    }
                }
            }

            return base.GetDestinationState(layer);
        }

        protected override void AbilityStarted()
        {
            if (debug == true)
            {
                Debug.LogFormat(this.gameObject, "PerformHullabaloo::AbilityStarted - {0}", this.name);
            }
            base.AbilityStarted();
            
            if (player != null)
            {
                // Seeding the value here keeps the first UpdateAbility from triggering a needless
                // state change.
                wasMoving = player.IsMoving;
            }
            
            ShowHullabalooIndicator(true);
            ToggleEnvironmentEvents(true);

            // Animator states are re-evaluated only after the target is ready, because
            // GetDestinationState returns no hullabaloo state before then.
            waitToUpdateAnimator = StartCoroutine(UpdateAnimatorOnceTargetReady());

            EventHandler.ExecuteEvent(this.gameObject, Events.GetEventIDString(EventID.StartHullabaloo));
        }

        protected override void AbilityStopped()
        {
            if (debug == true)
            {
                Debug.LogFormat(this.gameObject, "PerformHullabaloo::AbilityStopped - {0}", this.name);
            }
            base.AbilityStopped();

            // Generate event for vignette here.
            Vignette vignette = Opsive.ThirdPersonController.Utility.GetComponentForType<Vignette>(this.gameObject);
            // Only runs when the character has an active Vignette with a target. That target gets
            // the player's netId, or the NPC's if there is no player.
            if (vignette && vignette.IsActive == true && vignette.TargetVignette != null)
            {
                if (player)
                {
                    vignette.TargetVignette.UpdateInteractor(player.netId);
                }
                else if (npc)
                {
                    vignette.TargetVignette.UpdateInteractor(npc.netId);
                }
            }

            ShowHullabalooIndicator(false);
            ToggleEnvironmentEvents(false);

            // Stopping the wait keeps a late DetermineStates call from happening after the ability
            // has ended.
            if (waitToUpdateAnimator != null)
            {
                StopCoroutine(waitToUpdateAnimator);
            }

            EventHandler.ExecuteEvent(this.gameObject, Events.GetEventIDString(EventID.StopHullabaloo));
        }

        /// <summary>
        /// Returns empty when the ability is inactive, the cause is null or both animation lists
        /// are empty. The near list is used only when the target is near and the list has entries;
        /// otherwise the far list is used.
        /// </summary>
        private string GetHullabalooAnim()
        {
            if (IsActive == true && hullabalooCause != null)
            {
                EnvironmentEventAnimation response = null;
                if (ShouldPlayNearAnimation() == true && hullabalooCause.NearbyResponseAnimations != null && hullabalooCause.NearbyResponseAnimations.Length > 0)
                {
                    // With integers, Random.Range leaves out its upper bound, so a list of 3
                    // entries yields index 0, 1 or 2.
                    response = hullabalooCause.NearbyResponseAnimations[Random.Range(0, hullabalooCause.NearbyResponseAnimations.Length)];
                }
                else if (hullabalooCause.FarResponseAnimations != null && hullabalooCause.FarResponseAnimations.Length > 0)
                {
                    response = hullabalooCause.FarResponseAnimations[Random.Range(0, hullabalooCause.FarResponseAnimations.Length)];
                }

                if (response != null)
                {
                    if (response.faceSource == true && hullabalooTargetObject != null)
                    {
                        FaceHullabalooTarget();
                    }
                    if (debug == true)
                    {
                        Debug.LogFormat(this.gameObject, "PerformHullabaloo::GetHullabalooAnim: {0}", response.animStateName);
                    }
                    return response.animStateName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// With no target this returns true, so the near list is preferred.
        /// </summary>
        private bool ShouldPlayNearAnimation()
        {
            if (hullabalooTargetObject != null)
            {
                Vector3 targetPos = hullabalooTargetObject.transform.position;
                OffsetPosition offsetPos = Opsive.ThirdPersonController.Utility.GetComponentForType<OffsetPosition>(hullabalooTargetObject);
                if (offsetPos != null)
                {
                    targetPos = offsetPos.GetOffsetPosition();
                }

                // Compares squared distances to avoid a square root. With nearAnimMaxDistance 4
                // the limit is 16: a target 3 units away (9) counts as near and one 5 away (25)
                // does not.
                float sqrDist = Vector3.SqrMagnitude(OffsetPos.GetOffsetPosition() - targetPos);
                if (sqrDist > (nearAnimMaxDistance * nearAnimMaxDistance))
                {
                    return false;
                }
            }

            return true;
        }

        private IEnumerator UpdateAnimatorOnceTargetReady()
        {
            // Polls once per frame. If the target is null or never becomes ready, this loops until
            // the coroutine is stopped.
            while (IsHullabalooTargetReady() == false)
            {
                yield return null;
            }

            m_AnimatorMonitor.DetermineStates();
        }

        private bool IsHullabalooTargetReady()
        {
            // Ready means the target exists and is active in the hierarchy. A ragdoll-layer target
            // also needs its XRagdoll to report IsReady; if it has no XRagdoll, an error is logged
            // and the result is false.
            if (hullabalooTargetObject != null && hullabalooTargetObject.activeInHierarchy == true)
            {
                if (hullabalooTargetObject.layer == RagdollLayer)
                {
                    XRagdoll ragdoll = Opsive.ThirdPersonController.Utility.GetComponentForType<XRagdoll>(hullabalooTargetObject);
                    if (ragdoll != null)
                    {
                        if (debug == true && ragdoll.IsReady == true)
                        {
                            Debug.Log("Ragdoll Is Ready");
                        }
                        return ragdoll.IsReady;
                    }
                    Debug.LogErrorFormat(this.gameObject, "PerformHullabaloo::IsHullabalooTargetReady - {0} trying to face {1} which is on the ragdoll layer but has no Ragdoll component!", this.name, hullabalooTargetObject.name);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private void FaceHullabalooTarget()
        {
            // The caller must make sure the target is not null. The character aims at the target's
            // OffsetPosition if it has one, otherwise at its transform.
            Vector3 targetPos = hullabalooTargetObject.transform.position;
            OffsetPosition offsetPos = Opsive.ThirdPersonController.Utility.GetComponentForType<OffsetPosition>(hullabalooTargetObject);
            if (offsetPos != null)
            {
                targetPos = offsetPos.GetOffsetPosition();
                if (debug == true)
                {
                    Debug.LogFormat(this.gameObject, "PerformHullabaloo::FaceHullabalooTarget - Offset Pos: {0}", targetPos.ToString());
                }
            }

            if (debug == true)
            {
                Debug.LogFormat(this.gameObject, "PerformHullabaloo::FaceHullabalooTarget - Source: {0}, Source Pos: {1}, Target: {2}, Target Pos: {3}", this.name, this.transform.position.ToString(), hullabalooTargetObject.name, targetPos.ToString());
            }

            Vector3 direction = targetPos - this.transform.position;
            // Without an XCharacterMovement the character is not turned.
            if (movementController != null)
            {
                movementController.FaceDirection(direction.normalized, true);
            }
        }

        private void ShowHullabalooIndicator(bool show)
        {
            // Does nothing when indicators are turned off, for showing and hiding alike.
            if (showHullabalooIndicator == false) return;// early out if we aren't showing hullabaloo indicators

            if (show == true && showingIndicator == false)
            {
                // An indicator is added only for an illegal cause whose target is on the player
                // layer and has an XPlayer.
                if (hullabalooCause != null && hullabalooCause.Illegal == true && hullabalooTargetObject != null)
                {
                    if (hullabalooTargetObject.layer == PlayerLayer)
                    {
                        XPlayer targetPlayer = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(hullabalooTargetObject);
                        if (targetPlayer)
                        {
                            if (debug == true)
                            {
                                Debug.LogFormat(this.gameObject, "PerformHullabaloo::ShowHullabalooIndicator - {0} - show = {1}", this.name, show);
                            }

                            EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.AddIndicator), targetPlayer.PlayerID, IndicatorType.Hullabaloo_Generator, targetPlayer.PlayerID, this.gameObject);
                            indicatorPlayerID = targetPlayer.PlayerID;
                            showingIndicator = true;
                        }
                        else
                        {
                            Debug.LogErrorFormat(hullabalooTargetObject, "PerformHullabaloo::AbilityStarted - {0} starting to hullabaloo at {1} which is on the Player layer but has no XPlayer component!", this.name, hullabalooTargetObject.name);
                        }
                    }
                }
            }
            else if (show == false && showingIndicator == true)
            {
                if (debug == true)
                {
                    Debug.LogFormat(this.gameObject, "PerformHullabaloo::ShowHullabalooIndicator - {0} - show = {1}", this.name, show);
                }

                // Uses the ID of the player the indicator was added for, which stays valid after
                // that player's object is destroyed.
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.RemoveIndicator), indicatorPlayerID, IndicatorType.Hullabaloo_Generator, indicatorPlayerID);
                indicatorPlayerID = 0;
                showingIndicator = false;
            }
        }

        private void ToggleEnvironmentEvents(bool start)
        {
            EnvironmentEventGenerator generator = Opsive.ThirdPersonController.Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
            if (generator == null)
            {
                Debug.LogErrorFormat(this.gameObject, "PerformHullabaloo::ToggleEnvironmentEvents - {0} does not have an EnvironmentEventGenerator component!", this.name);
                return;
            }

            if (hullabalooCause == null)
            {
                Debug.LogErrorFormat(this.gameObject, "{0} cannot start or stop (start = {1}) generating hullabaloo events because the hullabalooCause is null!", this.name, start);
                return;
            }

            // The event type follows whether the current cause is illegal. Only illegal events
            // pass the target as their source; legal ones pass null.
            EnvironmentEventType eventType = hullabalooCause.Illegal ? EnvironmentEventType.PerformingHullabaloo_Illegal : EnvironmentEventType.PerformingHullabaloo_Legal;
            GameObject sourceObject = hullabalooCause.Illegal ? hullabalooTargetObject : null;

            if (start == true)
            {
                generator.StartGeneratingEvent(eventType, sourceObject);
            }
            else
            {
                // Stopping passes only the type, so it relies on the cause being the same one that
                // was current when generation started.
                generator.StopGeneratingEvent(eventType);
            }
        }
    }
}

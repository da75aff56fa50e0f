/*
 * Wraps a vignette interactable target so characters can query and use a shared interaction spot,
 * and fades an indicator on the spot's area model. Awake links the target back to this component
 * and registers it with the InteractionManager singleton. Most queries and actions then forward to
 * the target, falling back to false, zero, null or an empty string when no target is assigned.
 * UpdateInteractionLeader picks a random leader and conversation index, which GetInteractAnim and
 * GetAnimRefreshTime read to choose talk or listen animations; StopInteraction clears the leader
 * when the leader leaves. The Show, Hide and Pulse calls only set an indicator state, and Update
 * moves the alpha toward that state's limit each frame on a private copy of the image material.
 */
using SELDELOR;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace ProjectX.Interactions {
    public class VignetteInteractable : XInteractable {
        /// <summary>
        /// Static, so this one flag turns indicator logging on or off for every vignette at once.
        /// </summary>
        public static bool debugIndicator = false;

        /// <summary>
        /// In the code shown, only OnDrawGizmos reads this. High, Medium and Low pick the first,
        /// second and third gizmo colour, and Off draws nothing.
        /// </summary>
        public enum VignettePriority {
            High,
            Medium,
            Low,
            Off
        }

        /// <summary>
        /// What the Indicator is doing.
        /// </summary>
        public enum IndicatorState {
            /// <summary>
            /// UpdateIndicator animates only the four moving states. Showing becomes Shown at max
            /// alpha, Hiding becomes Hidden at min alpha, PulsingDown becomes PulsingUp at min
            /// alpha, and PulsingUp becomes PulseDone at max alpha. None, Shown, Hidden and
            /// PulseDone are resting states that it leaves untouched.
            /// </summary>
            None,
            Shown,
            Hidden,
            Hiding,
            Showing,
            PulsingDown,
            PulsingUp,
            PulseDone,
            Total
        }

        #region Attributes
        // interactable component
        [Tooltip("The object perform the interaction on. This object must implement the IInteractableTarget interface")]
        [SerializeField] protected VignetteInteractableTarget interactableTarget;

        [Tooltip("The priority of this vignette. High priority vignettes are more likely to get picked. Set to \"off\" for NPCs to never pick this vignette as a target.")]
        [SerializeField] private VignettePriority priority = VignettePriority.Medium;

        [SerializeField]
        [Tooltip("if true this vignette disables the player camera occlusion check while active")]
        private bool disableOcclusionCheck = false;

        [SerializeField]
        [Tooltip("The Game Object for the collider for the area a player need to stand within to start using the Vignette.")]
        protected GameObject interactionAreaCollider;

        [Tooltip("The Game Object for the model for the area a player need to stand within to start using the Vignette.")]
        [SerializeField] protected GameObject interactionAreaModel;

        [Tooltip("Solo Vignette.")]
        [SerializeField] private bool soloVignette = false;

        [Tooltip("If on, characters will use the face direction offset. Otherwise they will all look towards the vignette's centre.")]
        [Header("Face Direction"), SerializeField] private bool useFaceDirection = false;

        [Tooltip("Only used if useFaceDirection is on. Specifies a direction (in LOCAL space) that characters should look towards when using this vignette.")]
        [SerializeField] private Vector3 faceDirection;

        [Tooltip("Indicator Minimum Alpha.")]
        [Header("Indicator"), SerializeField] private float indicatorMinAlpha = 0;

        [Tooltip("Indicator Maximum Alpha.")]
        [SerializeField] private float indicatorMaxAlpha = 1;

        [Tooltip("Speed to show indicator.")]
        [SerializeField] private float indicatorShowSpeed = 2;

        [Tooltip("Speed to hide indicator.")]
        [SerializeField] private float indicatorHideSpeed = 2;

        [Tooltip("Speed to pulse indicator.")]
        [SerializeField] private float indicatorPulseSpeed = 1;

        /// <summary>
        /// A per-instance copy of the indicator image's material, created on the first animated
        /// frame, so alpha changes affect only this vignette's image; OnDestroy destroys it.
        /// </summary>
        private Material interactionAreaIndicatorImageMaterial = null;
        /// <summary>
        /// Starts at None, so nothing fades until ShowIndicator, HideIndicator or PulseIndicator
        /// sets a moving state.
        /// </summary>
        private VignetteInteractable.IndicatorState indicatorState = VignetteInteractable.IndicatorState.None;
        // leader id
        NetworkInstanceId leaderId = NetworkInstanceId.Invalid;
        /// <summary>
        /// An index into the data's conversation animation sets. It stays -1 until
        /// UpdateInteractionLeader runs with interactable data, and while it is -1 the conversation
        /// branches of GetInteractAnim and GetAnimRefreshTime are skipped. Together with leaderId
        /// it decides who gets talk animations and who gets listen animations.
        /// </summary>
        int conversationIdx = -1;

        // x debug
        [Header("Gizmo Settings")]
        [SerializeField, Range(0.1f, 2.5f)] private float gizmoSize = 0.5f;           // the size of the gizmo

        /// <summary>
        /// OnDrawGizmos indexes this by priority with indices 0 to 2, so it must keep at least
        /// three entries.
        /// </summary>
        [SerializeField]
        private Color[] gizmoColours = new Color[] { new Color32(255, 0, 00, 190), new Color32(0, 255, 0, 190), new Color32(00, 0, 255, 190) };

        UnityEngine.UI.Image interactionAreaIndicatorImage = null;

        // sectr
        SECTR_Member _sectorMember;
        #endregion
        #region Accessors
        public VignettePriority Priority {
            get { return priority; }
            set { priority = value; }
        }
        public bool SoloVignette {
            get { return soloVignette; }
        }
        public GameObject InteractionAreaCollider {
            get { return interactionAreaCollider; }
        }
        public GameObject InteractionAreaModel {
            get { return interactionAreaModel; }
        }
        public bool DisableOcclusionCheck {
            get { return disableOcclusionCheck; }
        }
        public NetworkInstanceId LeaderId {
            get { return leaderId; }
        }
        public int ConversationIdx {
            get { return conversationIdx; }
        }

        /// <summary>
        /// These target-backed accessors return false or null when no target is assigned, so
        /// callers of InteractPoints must handle a null array.
        /// </summary>
        public bool MoveToInteractionPoint {
            get {
                if (interactableTarget != null) {
                    return interactableTarget.MoveToInteractionPoint;
                }
                return false;
            }
        }

        public bool ImmediateLookAtInteractionPoint {
            get {
                if (interactableTarget != null) {
                    return interactableTarget.ImmediateLookAtInteractionPoint;
                }
                return false;
            }
        }

        public InteractPoint[] InteractPoints {
            get {
                if (interactableTarget != null) {
                    return interactableTarget.interactPoints;
                }
                return null;
            }
        }
        #endregion
        #region Functions


        /// <summary>
        /// Uses the collider on the interaction area object when both exist; otherwise it returns
        /// the vignette's own position, so callers always get a usable point.
        /// </summary>
        public Vector3 GetRandomPositionWithinVignette() {
            if (InteractionAreaCollider != null) {
                Collider c = InteractionAreaCollider.GetComponentForType<Collider>();
                if (c != null) {
                    if (debug) {
                        Debug.LogFormat("SetBotClosestVignette: Getting random point inside vignette {0} for {1}.", name, gameObject.name);
                    }
                    return ColliderUtils.GetRandomPositionInCollider(c, true);
                }
            }
            return transform.position;
        }

        /// <summary>
        /// Looks up the Image component on the area model on each access and returns null when
        /// there is no model. UpdateIndicator relies on a null result to skip all fading.
        /// </summary>
        UnityEngine.UI.Image InteractionAreaIndicatorImage {
            get {
                if (InteractionAreaModel != null && interactionAreaIndicatorImage == null) {
                    return InteractionAreaModel.GetComponent<UnityEngine.UI.Image>();
                }
                return null;
            }
        }

        /// <summary>
        /// sectr member accessor
        /// </summary>
        public SECTR_Member SectorMember {
            // Caches the component on first successful lookup. While it is missing, each access
            // searches again and logs the error again.
            get {
                if (_sectorMember == null) {
                    _sectorMember = gameObject.GetComponent<SECTR_Member>();
                    if (_sectorMember == null) {
                        DebugLog.LogError(this, "needs a SECTR_Member component");
                    }
                }
                return _sectorMember;
            }
        }

        /// <summary>
        /// highest number of interactors supported
        /// </summary>
        public int MaxUsers {
            // Equals the number of interact points on the target, or 0 without one.
            // GetInteractAnim and GetAnimRefreshTime need more than one before conversation
            // animations are considered.
            get {
                if (interactableTarget != null) {
                    return interactableTarget.interactPoints.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// initialises the vignette interactable object
        /// </summary>
        protected override void Awake() {
            // The base initialisation runs before the target check, so it happens even when the
            // vignette is misconfigured.
            base.Awake();
            // Without a target, the method returns before linking the target and before
            // registering with the InteractionManager, so the manager never receives this
            // vignette.
            if (interactableTarget == null) {
                DebugLog.LogError(this, "No Interactable Target on this Vignette - please fix!");
                return;
            }

            // initialise the interactable target
            interactableTarget.SetInteractable(this);

            // add to interaction manager 
            Singleton<InteractionManager>.Instance.AddVignetteInteractable(this);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            // A material created with new Material is a standalone object that is not freed with
            // the GameObject, so it is destroyed here.
            if (interactionAreaIndicatorImageMaterial != null) {
                GameObject.Destroy(interactionAreaIndicatorImageMaterial);
            }
        }

        /// <summary>
        /// return the interact action
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        protected override string GetAction(uint playerID) {
			// Callers get an empty string rather than null when no interactable data is assigned
			// yet.
			return interactableData != null ? interactableData.InteractAction : string.Empty;
        }

        /// <summary>
        /// returns the interactable key
        /// all vignettes have an empty key, so no key needed
        /// </summary>
        /// <returns></returns>
        protected override string GetKey() {
            // no converational key needed for vignettes
            return string.Empty;
        }

        /// <summary>
        /// returns the interact anim, if is interactable data none is returned
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public override string GetInteractAnim(uint playerID) {
            // Returns a conversation animation when one applies, otherwise a random general
            // interact animation, otherwise an empty string. For example, with three InteractAnims
            // and no active conversation, Random.Range(0, 3) picks index 0, 1 or 2.
            string anim = string.Empty;

			if (interactableData != null) {
                if (interactableData != null) {
                    // The conversation path needs all of the following: more than one interact
                    // point, a chosen conversation index, a valid leader, at least one used
                    // interactor counted with the asking player passed as ignoreId, and at least
                    // one conversation set.
                    if ((MaxUsers > 1) && (conversationIdx > -1) && (leaderId != NetworkInstanceId.Invalid) && (GetNumUsedInteractors(playerID) > 0) && (interactableData.ConversationAnims.Length > 0)) {
                        int conversationAnims = interactableData.ConversationAnims[conversationIdx].TalkAnims.Length;
                        // The leader gets a random talk animation. Everyone else, and also the
                        // leader when the set has no talk animations, falls through to a random
                        // listen animation.
                        if ((playerID == leaderId.Value) && (conversationAnims > 0)) {
                            return interactableData.ConversationAnims[conversationIdx].TalkAnims[Random.Range(0, conversationAnims)];
                        } else {
                            conversationAnims = interactableData.ConversationAnims[conversationIdx].ListenAnims.Length;
                            if (conversationAnims > 0) {
                                return interactableData.ConversationAnims[conversationIdx].ListenAnims[Random.Range(0, conversationAnims)];
                            }
                        }
                    }

                    // Reached when the conversation path does not apply or the chosen list is
                    // empty. A single entry is taken directly; otherwise the integer Random.Range
                    // excludes the upper bound, so every index stays in range.
                    int interactAnims = interactableData.InteractAnims.Length;

                    if (interactAnims == 1) {
                        anim = interactableData.InteractAnims[0];
                    } else if (interactAnims > 1) {
                        anim = interactableData.InteractAnims[Random.Range(0, interactAnims)];
                    }
                } else if (debug) {
                    DebugLog.Log(this, "interactableData is null - probably trying to do things too early!");
                }
            }

            return anim;
        }

        /// <summary>
        /// get the anim refresh time
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public float GetAnimRefreshTime(uint playerID) {
            // Uses the same conversation test as GetInteractAnim, so the refresh time matches the
            // kind of animation chosen.
            if (interactableData != null) {
                if ((MaxUsers > 1) && (conversationIdx > -1) && (leaderId != NetworkInstanceId.Invalid) && (GetNumUsedInteractors(playerID) > 0) && (interactableData.ConversationAnims.Length > 0)) {
                    // A MaxAnimTime of 0 yields 0 rather than a random value. Otherwise the float
                    // Random.Range picks between min and max inclusive; for example, min 2 and max
                    // 5 give a time from 2 to 5.
                    return (interactableData.ConversationAnims[conversationIdx].MaxAnimTime == 0) ? 0 : Random.Range(interactableData.ConversationAnims[conversationIdx].MinAnimTime, interactableData.ConversationAnims[conversationIdx].MaxAnimTime);
                } else {
                    return (interactableData.MaxAnimTime == 0) ? 0 : Random.Range(interactableData.MinAnimTime, interactableData.MaxAnimTime);
                }
            }

            return 0;
        }

        /// <summary>
        /// get how long a player needs to interact to activate this
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public float GetInteractDuration(uint playerID) {
            // Vignettes report zero duration, and HasClue and HasWhim report false, whatever the
            // target or data.
            return 0f;
        }

        public bool HasClue() {
            return false;
        }

        public bool HasWhim() {
            return false;
        }

        /// <summary>
        /// Returns false when no target is assigned. The default id of 0 is passed to the target
        /// unchanged.
        /// </summary>
        public bool CanInteract(uint interactorId = 0) {
            if (interactableTarget != null) {
                return interactableTarget.CanInteract(interactorId);
            }
            return false;
        }

        public void Interact(NetworkInstanceId interactor) {
            if (interactableTarget != null) {
                interactableTarget.Interact(interactor);
            }
        }

        /// <summary>
        /// Returns the point a character at userPosition should look toward.
        /// </summary>
        public Vector3 GetFacePosition(Vector3 userPosition) {
            if (useFaceDirection) {
                // tranform offset to world space
                Vector3 localPosition = transform.InverseTransformPoint(userPosition);
                // The offset is added in the vignette's local space, so it rotates with the
                // vignette. For example, a user at local (1,0,0) with faceDirection (0,0,2) looks
                // at local (1,0,2), converted back to world space.
                return transform.TransformPoint(localPosition + faceDirection);
            } else {
                // target position is interactable position - no offset set
                Vector3 targetPos = transform.position;
                // Matching the user's height keeps the look direction level instead of tilting
                // toward the vignette's pivot.
                targetPos.y = userPosition.y;
                return targetPos;
            }
        }

        public bool IsLeaderInteracting() {
            // True only when a leader is set, a target exists, and the target still reports that
            // leader as interacting.
            if ((leaderId != NetworkInstanceId.Invalid) && (interactableTarget != null) && interactableTarget.IsInteracting(leaderId)) {
                return true;
            }

            return false;
        }

        public void StopInteraction(NetworkInstanceId interactor) {
            if (interactableTarget != null) {
                // The leader is cleared before the target is told, so a departing leader never
                // stays recorded. conversationIdx is kept for the next leader pick.
                if (leaderId == interactor) {
                    leaderId = NetworkInstanceId.Invalid;
                }
                interactableTarget.StopInteraction(interactor);
            }
        }

        public void UpdateInteractor(NetworkInstanceId interactor) {
            if (interactableTarget != null) {
                interactableTarget.UpdateInteractor(interactor);
            }
        }

        /// <summary>
        /// Picks a random leader from the target's current interactors plus an optional extra id,
        /// then picks a conversation set.
        /// </summary>
        public void UpdateInteractionLeader(NetworkInstanceId extraId = new NetworkInstanceId()) {
            if (interactableTarget != null) {
                List<NetworkInstanceId> ids = interactableTarget.GetInteractorIDs();

                // A default-constructed NetworkInstanceId has Value 0, so calling without an
                // argument skips the extra id.
                if (extraId.Value != 0) {
                    bool addExtra = true;

                    // The extra id is added only if it is not already listed, so it cannot get two
                    // chances in the random pick.
                    for (int i = 0; i < ids.Count; i++) {
                        if (ids[i] == extraId) {
                            addExtra = false;
                            break;
                        }
                    }

                    if (addExtra) {
                        ids.Add(extraId);
                    }
                }

                // set a new random leader
                if (ids.Count > 0) {
                    // The integer Random.Range excludes the upper bound. For example, with 3 ids
                    // the leader is ids[0], ids[1] or ids[2].
                    leaderId = ids[Random.Range(0, ids.Count)];
                } else {
                    leaderId = NetworkInstanceId.Invalid;
                }


                // activate a new conversation if needed
                if (interactableData != null) {
                    int conversationAnims = interactableData.ConversationAnims.Length;

                    // Zero or one conversation set both give index 0. GetInteractAnim also checks
                    // that ConversationAnims is not empty, so index 0 with no sets is never
                    // dereferenced there.
                    if (conversationAnims > 1) {
                        conversationIdx = Random.Range(0, conversationAnims);
                    } else {
                        conversationIdx = 0;
                    }
                }
            }
        }

        /// <summary>
        /// returns true if the player is interacting with this vignette
        /// </summary>
        /// <param name="interactor"></param>
        /// <returns></returns>
        public bool IsInteracting(NetworkInstanceId interactor) {
            if (interactableTarget != null) {
                return interactableTarget.IsInteracting(interactor);
            }

            return false;
        }

        /// <summary>
        /// returns all ids currently interacting within the vignette
        /// </summary>
        /// <returns></returns>
        public List<NetworkInstanceId> GetInteractorIDs() {
            if (interactableTarget != null) {
                return interactableTarget.GetInteractorIDs();
            }

            return null;
        }

        /// <summary>
        /// returns all interactors currently interacting within the vignette
        /// </summary>
        /// <returns></returns>
        public List<GameObject> GetInteractors() {
            if (interactableTarget != null) {
                return interactableTarget.GetInteractors();
            }

            return null;
        }

        /// <summary>
        /// returns the current number of used interactors
        /// </summary>
        /// <returns></returns>
        public int GetNumUsedInteractors(uint ignoreId = 0) {
            // GetInteractAnim and GetAnimRefreshTime pass the asking player's id here as ignoreId.
            // Without a target the result is 0.
            if (interactableTarget != null) {
                return interactableTarget.GetNumUsedInteractors(ignoreId);
            }

            return 0;
        }

        public int GetNumFreeInteractors(uint ignoreId = 0) {
            if (interactableTarget != null) {
                return interactableTarget.GetNumFreeInteractors(ignoreId);
            }
            return 0;
        }

        /// <summary>
        /// has hard max been reached?
        /// </summary>
        /// <returns></returns>
        public bool IsFull() {
            // Without a target this reports not full, and IsEmpty below also reports false, so a
            // missing target looks neither full nor empty.
            if (interactableTarget != null) {
                return interactableTarget.IsFull();
            }

            return false;
        }

        public bool IsAtSuggestedMaxCapacity() {
            if (interactableTarget != null) {
                return interactableTarget.IsAtSuggestedMaxCapacity();
            }
            return false;
        }

        /// <summary>
        /// return if the vingette is empty
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty() {
            if (interactableTarget != null) {
                return interactableTarget.IsEmpty();
            }

            return false;
        }

        public void EnableInteractionAreaCollider(bool bEnable) {
        }

        /// <summary>
        /// enables or disables the interaction area model if its not null
        /// </summary>
        /// <param name="bEnable"></param>
        public void EnableInteractionAreaModel(bool bEnable) {
            // When the InteractionManager has vignette outlines disabled, the call is ignored and
            // the indicator keeps its current state and alpha.
            if (!Singleton<InteractionManager>.Instance.VignetteOutlinesDisabled) {
                if (bEnable) {
                    ShowIndicator();
                } else {
                    HideIndicator();
                }
            }
        }

        public void PulseInteractionAreaModel() {
            // The same outline switch suppresses pulses.
            if (!Singleton<InteractionManager>.Instance.VignetteOutlinesDisabled) {
                this.PulseIndicator();
            }
        }

        public void ShowIndicator() {
            // Works from any state but Shown, including mid-hide or mid-pulse. Fading resumes from
            // the current alpha.
            if (indicatorState != VignetteInteractable.IndicatorState.Shown) {
                if (debug) {
                    DebugLog.Log(this, "Show Indicator");
                }
                this.SetIndicatorState(VignetteInteractable.IndicatorState.Showing);
            }
        }

        public void HideIndicator() {
            // From any state but Hidden, fading down starts from the current alpha.
            if (indicatorState != VignetteInteractable.IndicatorState.Hidden) {
                if (debug) {
                    DebugLog.Log(this, "Hide Indicator");
                }
                this.SetIndicatorState(VignetteInteractable.IndicatorState.Hiding);
            }
        }

        private void PulseIndicator() {
            // Ignored while a pulse is running or after one has finished. A Show or Hide call must
            // move the state out of PulseDone before another pulse can start.
            if ((indicatorState != VignetteInteractable.IndicatorState.PulsingUp) &&
                (indicatorState != VignetteInteractable.IndicatorState.PulsingDown) &&
                (indicatorState != VignetteInteractable.IndicatorState.PulseDone)
                ) {
                if (debug) {
                    DebugLog.Log(this, "Pulse Indicator");
                }
                // A pulse fades down first and then back up. With the defaults (min 0, max 1,
                // speed 1), starting at alpha 1 it takes about one second down and one second up.
                this.SetIndicatorState(VignetteInteractable.IndicatorState.PulsingDown);
            }
        }

        /// <summary>
        /// Called every frame from Update. It steps alpha by speed times Time.deltaTime toward the
        /// current state's limit and switches state when the limit is passed. With show speed 2 and
        /// alpha from 0 to 1, Showing reaches Shown after about half a second.
        /// </summary>
        private void UpdateIndicator() {

            if ((indicatorState == VignetteInteractable.IndicatorState.Showing) ||
                (indicatorState == VignetteInteractable.IndicatorState.Hiding) ||
                (indicatorState == VignetteInteractable.IndicatorState.PulsingUp) ||
                (indicatorState == VignetteInteractable.IndicatorState.PulsingDown)
                ) {

                // The copy is made once, on the first animated frame that finds an Image, and
                // reused after that.
                if (this.interactionAreaIndicatorImageMaterial == null && this.InteractionAreaIndicatorImage != null) {
                    this.interactionAreaIndicatorImageMaterial = new Material(this.InteractionAreaIndicatorImage.material);
                }

                // Without an Image nothing is animated, and the state stays in its moving value
                // until another call replaces it.
                if (InteractionAreaIndicatorImage != null) {
                    // Reading alpha from the copied material lets each frame continue from the
                    // last written value.
                    Color alphaColor = this.interactionAreaIndicatorImageMaterial.GetColor("_Color");
                    float alpha = alphaColor.a;
                    if ((indicatorState == VignetteInteractable.IndicatorState.Showing) ||
                        (indicatorState == VignetteInteractable.IndicatorState.PulsingUp)) {
                        if (indicatorState == VignetteInteractable.IndicatorState.Showing) {
                            alpha += this.indicatorShowSpeed * Time.deltaTime;
                            if (debugIndicator) {
                                DebugLog.Log(this, string.Format("Showing Indicator - Alpha: {0}", alpha));
                            }
                        } else if (indicatorState == VignetteInteractable.IndicatorState.PulsingUp) {
                            alpha += this.indicatorPulseSpeed * Time.deltaTime;
                            if (debugIndicator) {
                                DebugLog.Log(this, string.Format("Pulsing Indicator - Alpha: {0}", alpha));
                            }
                        }

                        // Clamping before the state switch means the final frame writes exactly
                        // the max alpha instead of overshooting.
                        if (alpha > this.indicatorMaxAlpha) {
                            alpha = this.indicatorMaxAlpha;
                            if (indicatorState == VignetteInteractable.IndicatorState.Showing) {
                                SetIndicatorState(VignetteInteractable.IndicatorState.Shown);
                            } else if (indicatorState == VignetteInteractable.IndicatorState.PulsingUp) {
                                SetIndicatorState(VignetteInteractable.IndicatorState.PulseDone);
                            }
                        }
                    } else if ((indicatorState == VignetteInteractable.IndicatorState.Hiding) ||
                          (indicatorState == VignetteInteractable.IndicatorState.PulsingDown)) {
                        if (indicatorState == VignetteInteractable.IndicatorState.Hiding) {
                            alpha -= this.indicatorHideSpeed * Time.deltaTime;
                            if (debugIndicator) {
                                DebugLog.Log(this, string.Format("Hiding Indicator - Alpha: {0}", alpha));
                            }
                        } else if (indicatorState == VignetteInteractable.IndicatorState.PulsingDown) {
                            alpha -= this.indicatorPulseSpeed * Time.deltaTime;
                            if (debugIndicator) {
                                DebugLog.Log(this, string.Format("Pulsing Indicator - Alpha: {0}", alpha));
                            }
                        }
                        // At min alpha, Hiding stops, while PulsingDown turns around into
                        // PulsingUp, which then ends in PulseDone.
                        if (alpha < this.indicatorMinAlpha) {
                            alpha = this.indicatorMinAlpha;
                            if (indicatorState == VignetteInteractable.IndicatorState.Hiding) {
                                SetIndicatorState(VignetteInteractable.IndicatorState.Hidden);
                            } else if (indicatorState == VignetteInteractable.IndicatorState.PulsingDown) {
                                SetIndicatorState(VignetteInteractable.IndicatorState.PulsingUp);
                            }
                        }
                    }
                    alphaColor.a = alpha;
                    this.interactionAreaIndicatorImageMaterial.SetColor("_Color", alphaColor);
                    // Assigning the copy to the image every frame ensures the image renders with
                    // this vignette's own material rather than a shared one.
                    this.InteractionAreaIndicatorImage.material = this.interactionAreaIndicatorImageMaterial;
                }
            }

        }

        /// <summary>
        /// The single place state changes, so all transitions share the debugIndicator log.
        /// </summary>
        private void SetIndicatorState(VignetteInteractable.IndicatorState newState) {
            this.indicatorState = newState;
            if (debugIndicator) {
                DebugLog.Log(this, string.Format("Indicator State: {0}", this.indicatorState.ToString()));
            }
        }


        #endregion

        /// <summary>
        /// Drives the indicator fade once per frame; resting states do no work.
        /// </summary>
        private void Update() {
            this.UpdateIndicator();
        }

        /// <summary>
        /// Show gizmo bubbles
        /// </summary>
        public void OnDrawGizmos() {
            // grab the colour matching the conversation priority
            switch (Priority) {
                case VignettePriority.High: {
                    Gizmos.color = gizmoColours[0];
                    break;
                }
                case VignettePriority.Medium: {
                    Gizmos.color = gizmoColours[1];
                    break;
                }
                case VignettePriority.Low: {
                    Gizmos.color = gizmoColours[2];
                    break;
                }
                // Off draws nothing and returns before the sphere and the reset.
                default: {
                    return;
                }
            }

            // draw a semitransparent sphere - and reset back to default
            Gizmos.DrawSphere(transform.position, gizmoSize);
            // Resets colour and matrix so later gizmo drawing is not tinted by this vignette's
            // priority colour.
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
        }

    }
}

using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Opsive.ThirdPersonController;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.Player;
using SELDELOR.Utils;

namespace ProjectX.AI
{
    /// <summary>
    /// Handles the an AI's interactions with the hullabaloo event. This component constantly ticks
    /// down the values of all funny objects that the AI has recently noticed. Once one of those
    /// objects' values reaches the MAX_HULLABALOO value, the AI enters a hullabaloo state where
    /// it activates the HullabalooAbility, which puts it into the hullabaloo animation and causes
    /// the AI to flail.
    /// </summary>
    public class Hullabaloo : NetworkBehaviour
    {
        public bool debug = false;                                         // Activates additional debug logging for this behaviour.

        [Tooltip("How much should the Hullabaloo meter reduce by each second when not activated.")]
        [SerializeField] private float standardTickdownPerSecond = 10f;    // Object's Hullabaloo meter will reduce by this value each second when it is NOT laughing hysterically.

        [Tooltip("How much should the Hullabaloo meter reduce by each second after hullabaloo has activated.")]
        [SerializeField] private float activatedTickdownPerSecond = 20f;   // Object's Hullabaloo meter will reduce by this value each second after it has laughed hysterically.

        private List<GameObject> hullabalooKeys = new List<GameObject>(10);
        private Dictionary<GameObject, HullabalooData> hullabalooValues = new Dictionary<GameObject, HullabalooData>(10);

        private const float MAX_HULLABALOO = 100f;                         // The value of the Hullabaloo meter at or above which Hullabaloo will activate.

        private GameObject hullabalooTargetObj;                            // The object this AI is currently hullabalooing at.
        private EnvironmentEvent hullabalooCause;                          // The event that we're currently hullabalooing at.

        private CharacterAbilities characterAbilities;                     // The CharacterAbilities component present on the same game object as this component.
        private PerformHullabaloo hullabalooAbility;                       // The HullabalooAbility present on this object.
        private float hullabalooEndTime;                                   // The time at which this AI should stop hullabaloo-ing (for funny reasons).
        private Arrested arrestedAbility;                                  // The Arrested character ability. If this AI has one of these, it can be hullabaloo'd.

        private CharacterSight sight;                 // The CharacterSight component on the same game object as this component.
        private CharacterSenses senses;               // The CharacterSenses component on the same game object as this component.
        private OffsetPosition offset;                // The OffsetPosition component on the same game object as this component.

        // Tracks how many other AI are laughing at us. If this number is > 0, we aren't allowed to start our own hullabaloos.
        private int charactersHullabalooingAtUs;

        /// <summary>
        /// Accessor for currently hullabalooing cause.
        /// </summary>
        public EnvironmentEvent HullabalooCause
        {
            get { return hullabalooCause; }
        }

        /// <summary>
        /// Accessor for the number of characters hullabaloo-ing at us.
        /// </summary>
        public int CharactersHullabalooingAtUs
        {
            get { return charactersHullabalooingAtUs; }
        }

        // Internal class for storing the Hullabaloo value of a thing and whether we've autonomously reacted
        // to that thing or not.
        public class HullabalooData
        {
            public float level;             // The amount of hullabaloo meter gained for the thing... obviously.
            public bool reacted;            // Indicates whether the AI has already reacted to this thing being interesting.

            public HullabalooData()         // Constructor.
            {
                this.level = 0f;
                this.reacted = false;
            }
        }

        /// <summary>
        /// Standard initialization function.
        /// </summary>
        private void Awake()
        {
            characterAbilities = Utility.GetComponentForType<CharacterAbilities>(gameObject);
            if (characterAbilities == null)
            {
                Debug.LogErrorFormat(gameObject, "Hullabaloo::Awake - {0} does not have a CharacterAbilities component, will not be able to start PerformHullabaloo ability.",
                    name);
            }

            hullabalooAbility = Utility.GetComponentForType<PerformHullabaloo>(gameObject);
            if (hullabalooAbility == null)
            {
                Debug.LogErrorFormat(gameObject, "Hullabaloo::Awake - {0} does not have a PerformHullabaloo ability.", name);
            }

            arrestedAbility = Utility.GetComponentForType<Arrested>(gameObject);

            sight = Utility.GetComponentForType<CharacterSight>(gameObject);
            if (sight == null)
            {
                Debug.LogErrorFormat(gameObject, "Hullabaloo::Awake - {0} does not have a CharacterSight component.", name);
            }

            senses = Utility.GetComponentForType<CharacterSenses>(gameObject);
            if (senses == null)
            {
                Debug.LogErrorFormat(gameObject, "Hullabaloo::Awake - {0} does not have a CharacterSenses component.", name);
            }

            offset = Utility.GetComponentForType<OffsetPosition>(gameObject);
        }

        #region Network Functions

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Enable later initialization-related processing on the server.
            StartCoroutine(UpdateHullabaloo());

            // Set up all handlers that should operate on the server.
            EventHandler.RegisterEvent<EventMemory>(gameObject, Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
            EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
            // Arrest and ragdoll removal are registered globally rather than on this object,
            // because they concern other objects we may be laughing at.
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
            EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.RegisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), OnRagdollRemoved);
            // Lets the animation end the fit early through a non-forced stop, before the time-out
            // is reached.
            EventHandler.RegisterEvent(gameObject, "hullabalooAnimEnd", OnHullabalooAnimEnded);
        }

        /// <summary>
        /// Handlers are unregistered here regardless of whether OnStartServer ran on this instance.
        /// </summary>
        private void OnDestroy()
        {
            // Clean up all network related functions.
            EventHandler.UnregisterEvent<EventMemory>(gameObject, Events.GetEventIDString(EventID.EventRemembered), OnEventRemembered);
            EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
            EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
            EventHandler.UnregisterEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), OnRagdollRemoved);
            EventHandler.UnregisterEvent(gameObject, "hullabalooAnimEnd", OnHullabalooAnimEnded);
        }

        /// <summary>
        /// Tells this AI that another AI has started hullabaloo-ing where it could see us.
        /// </summary>
        [Server]
        public void IncrementHullabalooers()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::IncrementHullabalooers()' called on client");
                return;
            }

            // Any count above zero blocks new fits through CanHullabaloo, which makes this
            // character the centre of attention.
            charactersHullabalooingAtUs++;

            // If we were hullabalooing when we spotted a new hullabaloo-er, stop, because they're funnier.
            if (hullabalooAbility.IsActive)
            {
                // Forced so that our own fit ends at once instead of waiting for the ability to
                // finish on its own terms.
                StopHullabaloo(true);
            }
        }

        /// <summary>
        /// Tells this AI that another AI has stopped hullabaloo-ing where it could see us.
        /// </summary>
        [Server]
        public void DecrementHullabalooers()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::DecrementHullabalooers()' called on client");
                return;
            }

            charactersHullabalooingAtUs--;

            // Clamped at zero so an unmatched decrement, for example after a respawn cleared our
            // state, cannot leave the count negative and later hide a real increment.
            if (charactersHullabalooingAtUs < 0)
            {
                charactersHullabalooingAtUs = 0;
            }
        }

        #endregion Network Functions

        #region Event Handlers

        /// <summary>
        /// Handler for when this AI remembers some interesting event.
        /// </summary>
        /// <param name="memory">The memory of the event that this AI has remembered.</param>
        [Server]
        private void OnEventRemembered(EventMemory memory)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::OnEventRemembered(ProjectX.AI.EventMemory)' called on client");
                return;
            }

            // CanHullabaloo blocks any gain at all while arrested or while others laugh at us, so
            // the meter does not fill silently during those states.
            if (CanHullabaloo() && ShouldReact(memory))
            {
                // Default the sub-object to the same one that generated the event.
                GameObject subObject = memory.sourceObject;
                EnvironmentEvent envEvent = memory.environmentEvent;

                // If the memory has a valid secondary object, use that instead.
                if (memory.secondaryObject != null)
                {
                    subObject = memory.secondaryObject;

                    // If the source object has a Hullabaloo with a cause, that cause overrules the event itself.
                    Hullabaloo secondaryAbility = Utility.GetComponentForType<Hullabaloo>(memory.sourceObject);
                    if (secondaryAbility != null && secondaryAbility.HullabalooCause != null)
                    {
                        envEvent = secondaryAbility.HullabalooCause;
                    }
                }

                // The change always comes from the remembered event, even when envEvent was
                // replaced by the source's own cause below; only the cause passed to
                // StartHullabaloo uses the override.
                AlterHullabalooValue(subObject, memory.environmentEvent.NPCsHullabalooChange);

                // The level is clamped to MAX_HULLABALOO, so exact equality is reached whenever
                // enough is added; e.g. 90 plus a change of 25 clamps to 100 and triggers. A thing
                // that has already triggered needs its level to fall to zero and be removed before
                // it can trigger again, because reacted stays true while the entry exists.
                if (hullabalooValues[subObject].level == MAX_HULLABALOO && hullabalooTargetObj == null && hullabalooValues[subObject].reacted == false)
                {
                    hullabalooValues[subObject].reacted = true;
                    StartHullabaloo(subObject, envEvent);
                }
            }
        }

        /// <summary>
        /// Handler for when the hullabaloo animation ends.
        /// </summary>
        [Server]
        private void OnHullabalooAnimEnded()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::OnHullabalooAnimEnded()' called on client");
                return;
            }

            // Stop hullabaloo-ing steadily, because the prerequisite animation has ended.
            if (hullabalooAbility.IsActive)
            {
                StopHullabaloo(false);
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Determines whether this AI is capable of reacting to a funny event or not.
        /// </summary>
        /// <returns>True if this AI can react, false if not.</returns>
        private bool CanHullabaloo()
        {
            // Can't crack up if you're getting handcuffed.
            if (arrestedAbility != null && arrestedAbility.IsActive)
            {
                return false;
            }

            // Can't crack up at more than one thing at a time :(
            if (charactersHullabalooingAtUs > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether an event memory is capable of triggering a reaction or not.
        /// </summary>
        /// <param name="memory">The memory to determine reaction for.</param>
        /// <returns>True if the event can trigger a hullabaloo reaction, false if not.</returns>
        private bool ShouldReact(EventMemory memory)
        {
            // If we aren't hullabalooing right now, check to see whether we can even see this thing.
            if (!hullabalooAbility.IsActive)
            {
                // If the event generator doesn't have a secondary object, we can see it, because it's
                // close enough to be generating things using the primary object itself.
                if (memory.secondaryObject == null)
                {
                    return true;
                }

                // Otherwise, we have to check for it being in range of our eyeballs.
                Vector3 targetPos = memory.secondaryObject.transform.position;
                OffsetPosition targetOffset = Utility.GetComponentForType<OffsetPosition>(memory.secondaryObject);
                if (targetOffset != null)
                {
                    targetPos = targetOffset.GetOffsetPosition();
                }
                Vector3 myPos = transform.position;
                if (offset != null)
                {
                    myPos = offset.GetOffsetPosition();
                }

                float distSquared = (myPos - targetPos).sqrMagnitude;
                // Distances are compared squared to avoid a square root; e.g. a reaction range of
                // 10 accepts any squared distance up to 100.
                if (distSquared <= (senses.ReactionRange * senses.ReactionRange)
                       && CameraUtils.CheckLineOfSight(myPos, targetPos, null, 917760, false))
                {
                    return true;
                }
            }

            // While a fit is active nothing new is accepted, so the current fit cannot be replaced
            // by a fresh memory.
            return false;
        }

        #region Requisite Stop Event Handlers

        /// <summary>
        /// Handler for when the AI with this component dies.
        /// </summary>
        /// <param name="killData">The structure containing information about the death.</param>
        [Server]
        private void OnDeath(KillData killData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::OnDeath(ProjectX.CoreGameLoop.KillData)' called on client");
                return;
            }

            // Ya dead. Stop hullabaloo-ing. Forcibly.
            if (hullabalooAbility.IsActive)
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "Hullabaloo::OnDeath - {0} died while hullabaloo-ing. Stopping.", name);
                }
                StopHullabaloo(true);
            }
        }

        /// <summary>
        /// Handler to clean up everything related to this component when the AI it's on respawns.
        /// </summary>
        [Server]
        private void OnRespawn()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::OnRespawn()' called on client");
                return;
            }

            // Ya dead. Stop hullabaloo-ing.
            if (hullabalooAbility.IsActive)
            {
                StopHullabaloo(true);
            }

            // Completely clear out hullabaloo meter values, etc. This AI is a new person now.
            hullabalooKeys.Clear();
            hullabalooValues.Clear();
        }

        /// <summary>
        /// Handler for when the Ragdoll of the AI with this component is removed.
        /// </summary>
        /// <param name="ragdollObject"></param>
        [Server]
        private void OnRagdollRemoved(GameObject ragdollObject)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::OnRagdollRemoved(UnityEngine.GameObject)' called on client");
                return;
            }

            // Remove the hullabaloo target, because it is gone.
            if (hullabalooAbility.IsActive && hullabalooTargetObj == ragdollObject)
            {
                // Clearing both removes the entry and stops the fit, so it is not removed a second
                // time in the else branch.
                ClearCurrentHullabalooTarget();
            }
            else if (hullabalooKeys.Contains(ragdollObject))
            {
                hullabalooValues.Remove(ragdollObject);
                hullabalooKeys.Remove(ragdollObject);
            }
        }

        /// <summary>
        /// Causes this AI to forget whatever it was hullabaloo-ing at, when hullabaloo'ing at it has gotten
        /// really creepy and stalkery. (object has been destroyed, removed, etc.)
        /// </summary>
        [Server]
        private void ClearCurrentHullabalooTarget()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::ClearCurrentHullabalooTarget()' called on client");
                return;
            }

            if (hullabalooTargetObj == null)
            {
                Debug.LogWarningFormat(gameObject, "Hullabaloo::ClearCurrentHullabalooTarget - hullabaloo target object of {0} is null, cannot clear current target.", name);
                return;
            }

            if (debug)
            {
                Debug.LogFormat(gameObject, "Hullabaloo::ClearCurrentHullabalooTarget - {0} clearing their current hullabaloo target!", name);
            }

            // Both collections drop the entry so the coroutine never looks up a target that is
            // gone.
            hullabalooValues.Remove(hullabalooTargetObj);
            hullabalooKeys.Remove(hullabalooTargetObj);
            StopHullabaloo();
        }

        /// <summary>
        /// Handler to clean up our hullabaloo target if they have been arrested.
        /// </summary>
        /// <param name="arrestedPlayerID"></param>
        [Server]
        private void OnPlayerArrested(uint arrestedPlayerID)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::OnPlayerArrested(System.UInt32)' called on client");
                return;
            }

            XPlayer player = Singleton<PlayerManager>.Instance.GetPlayerByNetId(arrestedPlayerID);
            if (player == null)
            {
                Debug.LogErrorFormat("Hullabaloo::OnPlayerArrested - Could not find player with ID {0}.", arrestedPlayerID);
                return;
            }

            // If we're hullabalooing at the player who has just been arrested, forget about
            // them so that we're not a throbbing stalker punk any more.
            if (hullabalooAbility.IsActive && hullabalooTargetObj == player.gameObject)
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "Hullabaloo::OnPlayerArrested - {0}'s hullabaloo target has been arrested. Forgetting.", name);
                }
                ClearCurrentHullabalooTarget();
            }
        }

        #endregion Requisite Stop Event Handlers

        /// <summary>
        /// Coroutine that handles the constant ticking down of the hullabaloo meter, among other things.
        /// </summary>
        [Server]
        private IEnumerator UpdateHullabaloo()
        {
            while (true)
            {
                // Iterates backwards because entries are removed inside the loop; going forwards
                // would skip the element after each removal.
                for (int i = hullabalooKeys.Count - 1; i >= 0; i--)
                {
                    // If we're hullabalooing at this object normally, then it depends on whether we're "on a roll" and
                    // have lost sight of the thing we're hullabalooing at.
                    if (hullabalooAbility.IsActive && hullabalooTargetObj == hullabalooKeys[i])
                    {
                        // Check for hullabaloo time running out, or straight up destruction of the object.
                        // (If it's gone, there's nothing to hullabaloo at, and the game wants you to stop.)
                        if (Time.time >= hullabalooEndTime || hullabalooTargetObj == null)
                        {
                            StopHullabaloo();
                        }
                        // If we don't have that same thing in our sights anymore, we need to calm down.
                        else if (!sight || !sight.CanSee(hullabalooTargetObj, false, false))
                        {
                            // Out of sight, the target's meter falls at the faster rate; e.g. at
                            // 20 per second from 100 it reaches zero in 5 seconds, and the removal
                            // check below then stops the fit.
                            AlterHullabalooValue(hullabalooKeys[i], -activatedTickdownPerSecond * Time.deltaTime);
                        }
                    }
                    else
                    {
                        // Every thing we are not laughing at fades at the standard rate; at 10 per
                        // second a full meter of 100 is forgotten after 10 seconds.
                        AlterHullabalooValue(hullabalooKeys[i], -standardTickdownPerSecond * Time.deltaTime);
                    }

                    // A destroyed target makes hullabalooKeys[i] compare equal to null, so the
                    // removal check runs first on a null reference and never indexes the
                    // dictionary with it.
                    if (ShouldRemoveHullabalooTarget(hullabalooKeys[i]))
                    {
                        if (debug)
                        {
                            Debug.LogFormat(gameObject, "Hullabaloo::UpdateHullabaloo - {0} is no longer a hullabaloo target of {1}.",
                                hullabalooKeys[i].name, name);
                        }

                        // If we were hullabalooing at this thing in particular, it's time to stop
                        if (hullabalooAbility.IsActive && hullabalooTargetObj == hullabalooKeys[i])
                        {
                            // Stopping before the entry is removed keeps NotifyHullabalooTarget
                            // able to reach the target that is being dropped.
                            StopHullabaloo();
                        }

                        GameObject removeObj = hullabalooKeys[i];
                        hullabalooKeys.Remove(removeObj);
                        hullabalooValues.Remove(removeObj);
                    }
                }

                // Runs once per frame for the life of the object; Time.deltaTime scales each tick
                // so the rates above are per second regardless of frame rate.
                yield return null;
            }
        }

        /// <summary>
        /// Method to increase or decrease the Hullabaloo meter of a particular funny object.
        /// </summary>
        /// <param name="target">The object to change the Hullabaloo meter value of.</param>
        /// <param name="change">How much to CHANGE the Hullabaloo value of (so negative values
        /// decrease Hullabaloo amount).</param>
        [Server]
        private void AlterHullabalooValue(GameObject target, float change)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::AlterHullabalooValue(UnityEngine.GameObject,System.Single)' called on client");
                return;
            }

            // First check to see if the thing passed in is even funny at all. Is it in our funny "hullabaloo" collection?
            if (!hullabalooValues.ContainsKey(target))
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "Hullabaloo::AlterHullabalooValue - {0} is now a hullabaloo target of {1}.",
                        target.name, name);
                }

                // If it's not already funny, it is now funny. Create a "funny" object for it.
                hullabalooValues.Add(target, new HullabalooData());
                hullabalooKeys.Add(target);
            }

            // Change the value, no matter whether it was funny before or not.
            // If this AI gets bored with a thing (zero value), it will need to
            // remember seeing the event again to continue being interested in it.
            // If it gets more hullabaloo'd, it immediately starts being interested
            // again.
            hullabalooValues[target].level = Mathf.Clamp(hullabalooValues[target].level + change, 0f, MAX_HULLABALOO);
        }

        /// <summary>
        /// Determines whether an object should be removed as a hullabaloo-target for this AI.
        /// </summary>
        /// <param name="target">The object to determine removal for.</param>
        /// <returns>True if the hullabaloo target should be removed, false if not.</returns>
        private bool ShouldRemoveHullabalooTarget(GameObject target)
        {
            // Remove an object from the long list of stuff this AI finds funny if it is not there anymore, or if
            // the AI has "forgotten" it by putting its hullabaloo level back to zero.
            if (target == null || !target.activeInHierarchy ||
                hullabalooValues[target].level == 0f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts physically hullabaloo-ing at a particular object.
        /// Hullabaloo has to start due to a hullabaloo meter breaching its maximum value.
        /// </summary>
        /// <param name="targetObject">The object being hullabaloo'd at.</param>
        /// <param name="hullabalooEvent">The event that caused the hullabaloo.</param>
        [Server]
        private void StartHullabaloo(GameObject targetObject, EnvironmentEvent hullabalooEvent)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::StartHullabaloo(UnityEngine.GameObject,ProjectX.EventSystem.EnvironmentEvent)' called on client");
                return;
            }

            if (debug)
            {
                Debug.LogFormat(gameObject, "Hullabaloo::StartHullabaloo - {0} starting to hullabaloo at {1}!",
                    name, targetObject.name);
            }

            // Start all of the anim stuff that will have us hullabaloo-ing at a particular object
            // until we are no longer wicked funny.

            // Tell an existing hullabaloo target that we're done hullabaloo-ing if we've got one.
            if (hullabalooTargetObj != null)
            {
                NotifyHullabalooTarget(false);
            }

            hullabalooTargetObj = targetObject;
            hullabalooCause = hullabalooEvent;
            // We should start having a hard time stopping here, because we just got bananas.
            hullabalooEndTime = Time.time + hullabalooEvent.HullabalooDuration;

            // Notified after the field is set, because NotifyHullabalooTarget works on
            // hullabalooTargetObj.
            NotifyHullabalooTarget(true);

            if (characterAbilities != null && hullabalooAbility != null)
            {
                // The server sets the cause locally and then tells clients by network id, since
                // GameObject references cannot be sent over the RPC.
                SetHullabalooCause(hullabalooCause.EventType, hullabalooTargetObj);
                NetworkIdentity hullabalooNetID = Utility.GetComponentForType<NetworkIdentity>(hullabalooTargetObj);
                if (hullabalooNetID != null)
                {
                    RpcSetHullabalooCause(hullabalooCause.EventType, hullabalooNetID.netId);
                    // The ability only starts when the target has a NetworkIdentity, so clients
                    // always have a way to resolve the cause before it plays.
                    if (!hullabalooAbility.IsActive)
                    {
                        characterAbilities.ServerTryStartAbility(hullabalooAbility, false);
                    }
                }
                else
                {
                    Debug.LogErrorFormat(hullabalooTargetObj, "Hullabaloo::StartHullabaloo - {0} attempting to hullabaloo at {1}, but it is not a networked object.",
                        name, hullabalooTargetObj.name);
                }

                // If the ability did not start, release the target so later fits are not blocked.
                if (!hullabalooAbility.IsActive)
                {
                    NotifyHullabalooTarget(false);
                    hullabalooTargetObj = null;
                    hullabalooCause = null;
                }
            }
        }

        /// <summary>
        /// Cause the AI to forget about what it's hullabaloo-ing at, and stop all of the related animations
        /// and behavior.
        /// </summary>
        [Server]
        private void StopHullabaloo(bool force = false)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::StopHullabaloo(System.Boolean)' called on client");
                return;
            }

            if (debug)
            {
                Debug.LogFormat(gameObject, "Hullabaloo::StopHullabaloo - {0} stopping hullabaloo at {1}",
                    name, hullabalooTargetObj.name);
            }

            // Must run before the target is cleared, otherwise the target's counter of laughers
            // would never be lowered.
            NotifyHullabalooTarget(false);
            hullabalooTargetObj = null;
            hullabalooCause = null;

            if (characterAbilities != null && hullabalooAbility != null)
            {
                characterAbilities.ServerTryStopAbility(hullabalooAbility, force);
            }
        }

        [ClientRpc]
        private void RpcSetHullabalooCause(EnvironmentEventType eventType, NetworkInstanceId netID)
        {
            // On a listen-server host the server already called SetHullabalooCause directly, so
            // doing it again here is skipped.
            if (!isServer) // Don't update the client for the listen-server host (player 0).
            {
                GameObject localObject = UNetManager.Instance.FindLocalObject(netID);
                if (localObject != null)
                {
                    SetHullabalooCause(eventType, localObject);
                }
                else
                {
                    Debug.LogErrorFormat(gameObject, "Hullabaloo::RpcSetHullabalooTarget - Could not find local object with ID {0}, cannot set target!", netID.Value);
                }
            }
        }

        /// <summary>
        /// Tells this AI what object it's hullabaloo-ing at and why so that it can do things like
        /// hold still and listen to the object it's hullabaloo-ing at like a dork-dork.
        /// </summary>
        /// <param name="eventType">The type of event that caused the hullabaloo.</param>
        /// <param name="causeObject">The object being hullabaloo'd at</param>
        private void SetHullabalooCause(EnvironmentEventType eventType, GameObject causeObject)
        {
            // Set up references to the HullabalooAbility so that we can press its buttons. >.>
            if (hullabalooAbility)
            {
                hullabalooAbility.SetHullabalooCause(eventType, causeObject);
            }
        }

        /// <summary>
        /// Tells the current hullabaloo target of this AI that a new AI has started or stopped hullabaloo-ing
        /// where they can see it.
        /// </summary>
        /// <param name="hullabalooStarting">Do we want to increment or decrement hullabaloo-ers?</param>
        [Server]
        private void NotifyHullabalooTarget(bool hullabalooStarting)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.AI.Hullabaloo::NotifyHullabalooTarget(System.Boolean)' called on client");
                return;
            }

            if (hullabalooTargetObj != null)
            {
                Hullabaloo targetHullabaloo = Utility.GetComponentForType<Hullabaloo>(hullabalooTargetObj);
                if (targetHullabaloo)
                {
                    if (hullabalooStarting)
                    {
                        targetHullabaloo.IncrementHullabalooers();
                    }
                    else
                    {
                        targetHullabaloo.DecrementHullabalooers();
                    }
                }
            }
        }

        /// <summary>
        /// Tells this AI whether its current hullabaloo cause is more meaningful or less than another
        /// cause.
        /// </summary>
        /// <param name="environmentEvent">The event to compare this AI's cause to.</param>
        /// <param name="eventGeneratorObject">The object that generated the event.</param>
        /// <returns>True if this AI's hullabaloo cause should be replaced with the new object's cause AND
        /// targeted at the new object.</returns>
        private bool IsEventMoreImportantThanCurrent(EnvironmentEvent environmentEvent, GameObject eventGeneratorObject)
        {
            if (!hullabalooAbility.IsActive)
            {
                Debug.LogWarningFormat("Hullabaloo::IsEventMoreImportantThanCurrent - check called when hullabaloo is not active.");
                // With no current cause any event counts as more important, since there is nothing
                // to compare against.
                return true;
            }

            // If the new event is more severe than the old one, it is more important regardless of where
            // it is.
            if (environmentEvent.Severity > hullabalooCause.Severity)
            {
                return true;
            }
            // If the new event is as severe as the current, then we need to check which event is closer.
            else if (environmentEvent.Severity == hullabalooCause.Severity)
            {
                Vector3 hullabalooTargetPos = hullabalooTargetObj.transform.position;
                OffsetPosition targetOffset = Utility.GetComponentForType<OffsetPosition>(hullabalooTargetObj);
                if (targetOffset)
                {
                    hullabalooTargetPos = targetOffset.GetOffsetPosition();

                }

                Vector3 newTargetPos = eventGeneratorObject.transform.position;
                OffsetPosition newOffset = Utility.GetComponentForType<OffsetPosition>(eventGeneratorObject);
                if (newOffset)
                {
                    newTargetPos = newOffset.GetOffsetPosition();
                }

                Vector3 myPos = transform.position;
                if (offset)
                {
                    myPos = offset.GetOffsetPosition();
                }

                // When severities tie, the nearer object wins; squared distances keep the same
                // order as real distances.
                if ((myPos - newTargetPos).sqrMagnitude < (myPos - hullabalooTargetPos).sqrMagnitude)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

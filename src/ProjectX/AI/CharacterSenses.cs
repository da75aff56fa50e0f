using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Characters;
using ProjectX.EventSystem;
using ProjectX.Ragdoll;

namespace ProjectX.AI
{
    /// <summary>
    /// Snapshot of one environment event, sent to this character's listeners through
    /// EventRemembered.
    /// </summary>
    [System.Serializable]
    public class EventMemory
    {
        public GameObject       sourceObject;
        public Vector3          sourcePosition;
        public EnvironmentEvent environmentEvent;
        public GameObject       secondaryObject;
    }

    /// <summary>
    /// Server-side filter that turns global environment events into per-character memories by
    /// relevance, random ignore, range and line of sight.
    /// </summary>
    public class CharacterSenses : MonoBehaviour
    {
        public bool debug;

        [SerializeField]
        [Tooltip("How far away should this character react to surrounding events?")]
        protected float reactionRange = 10f;

        public float ReactionRange
        {
            get
            {
                return reactionRange;
            }
        }

        [Tooltip("Should we react to events that cause hullabaloo?")]
        [SerializeField]
        private bool reactToHullabalooEvents = true;

        [SerializeField]
        [Tooltip("Objects on these layers will prevent events reaching this character.")]
        private LayerMask reactionBlockers;

        private NetworkIdentity netID; //the network object of this character. used to detect corpses.
        private XActor actor; //the XActor script so we can check if this character is dead.
        private OffsetPosition offsetPosition; //so we can use line of sight to determine whether the source event is in view.

        protected virtual void Start()
        {
            // Events are registered only on the server, so clients never build memories; OnDestroy
            // unregisters on all peers regardless.
            if (NetworkServer.active)
            {
                //-get our network ID
                netID = Utility.GetComponentForType<NetworkIdentity>( gameObject );
                if (netID == null)
                {
                    // Without a network ID, corpses cannot be matched to their killer, so the
                    // character may react to its own kills.
                    Debug.LogWarningFormat( gameObject, "{0} has a CharacterSenses component but no NetworkIdentity - may react to corpses of their own creation?", name );
                }

                //-get our actor so we can check if this character is dead
                actor = Utility.GetComponentForType<XActor>( gameObject );
                if (actor == null)
                {
                    Debug.LogErrorFormat( gameObject, "{0} has a CharacterSenses component but no XActor - will not be able to check if they are dead!", name );
                }

                //get our offset position for the los check
                offsetPosition = Utility.GetComponentForType<OffsetPosition>( gameObject );

                //-register for environment events
                Opsive.ThirdPersonController.EventHandler.RegisterEvent
                    <GameObject, Vector3, EnvironmentEvent, GameObject>( EventID.EnvironmentEvent.GetEventIDString(), HandleEnvironmentEvent );
            }
        }

        private void OnDestroy()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent
                <GameObject, Vector3, EnvironmentEvent, GameObject>( EventID.EnvironmentEvent.GetEventIDString(), HandleEnvironmentEvent );
        }

        /// <summary>
        /// To be called when the event system fires an environment event.
        /// </summary>
        private void HandleEnvironmentEvent( GameObject sourceObject, Vector3 sourcePosition, EnvironmentEvent envEvent, GameObject secondaryObject )
        {
            //-determine whether this event should be received by this reaction handler
            if( ShouldReceiveEvent( sourceObject ) )
            {
                if( IsRelevantEvent( sourceObject, envEvent, secondaryObject ) )
                {
                    //-see if we should ignore this event at random
                    if( envEvent.IgnoreChance > 0 )
                    {
                        //-apply ignore random
                        if( envEvent.IgnoreChance == 100 || Random.Range( 0f, 100f ) <= envEvent.IgnoreChance )
                        {
                            if( debug )
                            {
                                Debug.LogFormat( gameObject, "CharacterSenses::HandleEnvironmentEvent - {0} chose to ignore {1} event.", name, envEvent.EventType );
                            }

                            return;
                        }
                    }
                    
                    //-determine whether this event should illicit a response
                    if( ShouldReactToEvent( sourceObject, sourcePosition, envEvent ) )
                    {
                        RememberEvent( sourceObject, sourcePosition, envEvent, secondaryObject );
                    }
                }
            }
        }

        /// <summary>
        /// Should the specified event object be received by this reaction handler?
        /// </summary>
        protected virtual bool ShouldReceiveEvent( GameObject sourceObject )
        {
            //-ignore events from ourselves
            if( sourceObject == gameObject )
            {
                return false;
            }

            //-if we are dead, we do not care
            if( actor != null && !actor.IsAlive )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is this event relevant to the NPC we are supporting?
        /// </summary>
        protected virtual bool IsRelevantEvent( GameObject sourceObject, EnvironmentEvent envEvent, GameObject secondaryObject )
        {
            //-no matter what, we will react to flashbangs events
            if( envEvent.EventType == EnvironmentEventType.FlashBang ||
                envEvent.EventType == EnvironmentEventType.Reveal )
            {
                return true;
            }

            if( envEvent.EventType == EnvironmentEventType.Corpse )
            {
                if( netID != null )
                {
                    XRagdoll ragdoll = Utility.GetComponentForType<XRagdoll>( sourceObject );

                    if( ragdoll != null )
                    {
                        //-Ignore own corpse
                        if( ragdoll.KillerID == netID.netId.Value )
                        {
                            return false;
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat( sourceObject, "CharacterSenses::IsRelevantEvent - {0} generating Corpse environment event but has no XRagdoll component?", sourceObject.name );
                    }
                }
            }
            else if( envEvent.EventType == EnvironmentEventType.PerformingHullabaloo_Illegal )
            {
                //-ignore if not by player
                if( secondaryObject != null )
                {
                    // Illegal hullabaloo counts only when performed by another object on layer 13;
                    // a null secondary object skips this filter.
                    if( secondaryObject.layer != 13 || 
                        secondaryObject == gameObject )
                    {
                        return false;
                    }
                }
            }

            // Apart from flashbang and reveal, an event is relevant only if it changes NPC
            // hullabaloo and reacting to hullabaloo is enabled.
            if( reactToHullabalooEvents && envEvent.NPCsHullabalooChange != 0f )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Should the provided event illicit a reaction, based on our various criteria?
        /// </summary>
        protected virtual bool ShouldReactToEvent( GameObject sourceObject, Vector3 sourcePosition, EnvironmentEvent envEvent )
        {
            //-if our reaction radius is <= 0, we do not care about any events
            if( reactionRange <= 0f )
            {
                return false;
            }
            
            Vector3 queryPos = transform.position;

            // Measures from the offset position when present, so range and sight use the same
            // point.
            if( offsetPosition )
            {
                queryPos = offsetPosition.GetOffsetPosition();
            }

            //-determine if event is outside our reaction range
            float dis = Vector3.SqrMagnitude( queryPos - sourcePosition );

            // Squared comparison: with a range of 10, an event at a squared distance of 101 is
            // out.
            if( dis > reactionRange * reactionRange )
            {
                return false;
            }

            //-perform line-of-sight check
            if( reactionBlockers != 0 )
            {
                // linecast between this gameobject and the character.
                if( Physics.Linecast( queryPos, sourcePosition, reactionBlockers, QueryTriggerInteraction.Ignore ) )
                {
                    if( debug )
                    {
                        Debug.LogFormat( gameObject, "CharacterSenses::ShouldReactToEvent - {0} will not react to {1} because it was blocked.", name, envEvent.EventType );
                        Debug.DrawLine( queryPos, sourcePosition, Color.red );
                    }

                    return false;
                }
                else if( debug )
                {
                    Debug.DrawLine( queryPos, sourcePosition, Color.green );
                }
            }

            return true;
        }

        /// <summary>
        /// Stores the event as a memory and broadcasts it on this character.
        /// </summary>
        private void RememberEvent( GameObject sourceObject, Vector3 sourcePosition, EnvironmentEvent envEvent, GameObject secondaryObject )
        {
            if( debug )
            {
                Debug.LogFormat( gameObject, "CharacterSenses::RememberEvent - {0} remembered {1} by {2}", name, envEvent.EventType, sourceObject.name );
            }

            //-add a new memory
            EventMemory mem = new EventMemory();
            mem.sourceObject = sourceObject;
            mem.sourcePosition = sourcePosition;
            mem.environmentEvent = envEvent;
            mem.secondaryObject = secondaryObject;

            // The memory is sent only to this character's own listeners, not to other characters.
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent( gameObject, EventID.EventRemembered.GetEventIDString(), mem );
            return;
        }
    }
}

using System.Collections.Generic;

using UnityEngine;


namespace ProjectX.EventSystem
{
    /// <summary>
    /// A list of rules for each environment event type.
    /// </summary>
    [CreateAssetMenu(fileName = "EnvironmentEventDefinitions", menuName = "ProjectX/Events/EnvironmentEventDefinitions", order = 1)]
    public class EnvironmentEventDefinitions : ScriptableObject
    {
        public List<EnvironmentEvent> environmentEvents;
    }

    [System.Serializable]
    public class EnvironmentEvent
    {
        /// <summary>
        /// Nothing in this asset stops two entries having the same type.
        /// </summary>
        public EnvironmentEventType EventType 
        {
            get { return this.eventType; }
        }

        [SerializeField]
        private EnvironmentEventType eventType;

        /// <summary>
        /// Clamped to 0 to 100 only in the inspector.
        /// </summary>
        public int Severity 
        {
            get { return this.severity; }
        }

        /// <summary>
        /// How severe is this event? 0 = not severe at all, e.g. walking. 100 = KERMIT ARMS, e.g. a murder.
        /// </summary>
        [Tooltip("How severe is this event? 0 = not severe at all, e.g. walking. 100 = KERMIT ARMS, e.g. a murder.")]
        [SerializeField]
        [Range(0, 100)]
        private int severity;

        public bool IsInterval
        {
            get { return this.isInterval; }
        }

        /// <summary>
        /// True - this event will occur intermittently, i.e. every 'timePeriod' seconds.
        /// False - this event can only ever fire every 'timePeriod' seconds (cooldown).
        /// </summary>
        [Tooltip("If true this event will fire every timePeriod seconds (interval). If false this event can only ever fire every timePeriod seconds (cooldown).")]
        [SerializeField]
        private bool isInterval;

        /// <summary>
        /// Read as an interval or a cooldown depending on IsInterval.
        /// </summary>
        public float TimePeriod
        {
            get { return this.timePeriod; }
        }

        /// <summary>
        /// This event will fire every 'timePeriod' seconds if it is not on cooldown
        /// </summary>
        [Tooltip("The frequency (in seconds) that it fires (if it is an interval event).")]
        [SerializeField]
        private float timePeriod;

        /// <summary>
        /// What is the chance of an AI who received this event ignoring it entirely? 0 = Never ignore, 100 = always ignore. INCLUDES GUARDS
        /// </summary>
        [Tooltip("What is the chance of an AI who received this event ignoring it entirely? 0 = Never ignore, 100 = always ignore. INCLUDES GUARDS.")]
        [SerializeField]
        [Range(0, 100)]
        private int ignoreChance;

        /// <summary>
        /// A percentage from 0 to 100; guards are included.
        /// </summary>
        public int IgnoreChance
        {
            get { return this.ignoreChance; }
        }

        [Header("Value Changes")]
        [SerializeField]
        [Tooltip("The amount to change your Exposure Meter for each firing of the event.")]
        private float exposureChange;

        /// <summary>
        /// Applied once per firing, so interval events add it again every period.
        /// </summary>
        public float ExposureChange 
        {
            get { return this.exposureChange; }
        }

        [Tooltip("Does this event cause a guard who witnesses it to arrest you?")]
        [SerializeField]
        private bool illegal;

        public bool Illegal
        {
            get { return this.illegal; }
        }


        [Header("Hullabaloo")]
        [SerializeField]
        [Tooltip("The amount to change an NPC's hullabaloo meter for each firing of the event.")]
        private float npcsHullabalooChange;
        
        public float NPCsHullabalooChange 
        {
            get { return this.npcsHullabalooChange; }
        }

        [SerializeField]
        [Tooltip("Animations that may be played in response to this event if the character is nearby. (Currently only used for hullabaloo events)")]
        private EnvironmentEventAnimation[] nearbyResponseAnims;

        public EnvironmentEventAnimation[] NearbyResponseAnimations
        {
            get { return this.nearbyResponseAnims; }
        }

        [SerializeField]
        [Tooltip("Animations that may be played in response to this event if the character is further away. (Currently only used for hullabaloo events)")]
        private EnvironmentEventAnimation[] farResponseAnims;

        public EnvironmentEventAnimation[] FarResponseAnimations
        {
            get { return this.farResponseAnims; }
        }

        /// <summary>
        /// Defaults to 5 seconds for new entries.
        /// </summary>
        [Tooltip("How long should NPCs hullabaloo at a player who generated this event?")]
        [SerializeField]
        private float hullabalooDuration = 5f;

        /// <summary>
        /// How long should NPCs hullabaloo at a player who generated this event?
        /// </summary>
        public float HullabalooDuration
        {
            get { return this.hullabalooDuration; }
        }
    }

    [System.Serializable]
    public class EnvironmentEventAnimation
    {
        /// <summary>
        /// Whether the responder turns toward the event's source before playing the state.
        /// </summary>
        public bool faceSource;
        public string animStateName = string.Empty;
    }
}

/*
 * Defines the tuning data for character interactions as a Unity asset: a list of per-type settings
 * plus the sprite that marks a player's clues. Each InteractionTypeData entry ties one
 * InteractionType to its reach, input names, clue search settings, attachment and animation pools.
 * The pools are interactAnims for random full-body picks, or the talk and listen pairs held in
 * ConversationAnims. Nothing here looks entries up, so finding the entry for a type, and coping
 * with a duplicate or missing type, is left to the code that reads the public list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProjectX.Characters;

namespace ProjectX.Interactions
{
    /// <summary>
    /// Nothing here requires talkAnims and listenAnims to be non-empty or to have the same length.
    /// </summary>
    [Serializable]
    public class ConversationAnims
    {
        [Tooltip("max time each character will wait to select a new animation - if the max is zero one animtion will loop")]
        [SerializeField]
        protected float maxAnimTime;
        [Tooltip("min time each character will wait to select a new animation")]
        [SerializeField]
        protected float minAnimTime;
        [SerializeField]
        protected string[] talkAnims;
        [SerializeField]
        protected string[] listenAnims;

        public float MaxAnimTime { get { return maxAnimTime; } }
        public float MinAnimTime { get { return minAnimTime; } }
        public string[] TalkAnims { get { return talkAnims; } }
        public string[] ListenAnims { get { return listenAnims; } }
    }
    
    [Serializable]
    public class InteractionTypeData
    {
        [Tooltip("The type of interaction this data is to be used for.")]
        [SerializeField]
        protected InteractionType interactionType;
        [SerializeField]
        [Tooltip("The distance in meters where players must be within to be able to interact")]
        protected float interactRange;
        /// <summary>
        /// These timing fields repeat those in ConversationAnims, so an interaction and each of its
        /// conversation pools carry their own min and max times; neither class checks that min is
        /// at most max.
        /// </summary>
        [Tooltip("max time each character will wait to select a new animation - if the max is zero one animtion will loop")]
        [SerializeField]
        protected float maxAnimTime;
        [SerializeField]
        [Tooltip("min time each character will wait to select a new animation")]
        protected float minAnimTime;
        [Tooltip("List of animations to pick from (random pick) (full body)")]
        [SerializeField]
        protected string[] interactAnims;
        [Tooltip("pools of corisponding talker and listener animations to pick from (random pick) (full body)")]
        [SerializeField]
        protected ConversationAnims[] conversationAnims;
        [SerializeField]
        [Tooltip("Unity Input Axis name used for interaction")]
        protected string interactKey;
        [SerializeField]
        [Tooltip("Unity Input Axis name used for interaction")]
        protected string interactAction;
        [SerializeField]
        [Tooltip("Unity Input Axis name used for interaction")]
        protected string interactClueAction;
        [SerializeField]
        [Tooltip("Clue search animation while time is going...")]
        protected string clueAnim;
        [Tooltip("Clue search time before clue collected")]
        [SerializeField]
        protected float clueInteractTime;
        [SerializeField]
        [Tooltip("Character Attachment used for interaction")]
        protected CharacterAttachmentType attachmentType;

        /// <summary>
        /// The array properties return the serialized arrays themselves, so a caller editing an
        /// element changes the shared asset.
        /// </summary>
        public InteractionType InteractionType { get { return interactionType; } }
        public float InteractRange { get { return interactRange; } }
        public float MaxAnimTime { get { return maxAnimTime; } }
        public float MinAnimTime { get { return minAnimTime; } }
        public string[] InteractAnims { get { return interactAnims; } }
        public ConversationAnims[] ConversationAnims { get { return conversationAnims; } }
        public string InteractKey { get { return interactKey; } }
        public string InteractAction { get { return interactAction; } }
        public string InteractClueAction { get { return interactClueAction; } }
        public string ClueAnim { get { return clueAnim; } }
        public float ClueInteractTime { get { return clueInteractTime; } }
        public CharacterAttachmentType AttachmentType { get { return attachmentType; } }
    }
    
    [CreateAssetMenu(fileName = "InteractionData", menuName = "ProjectX/Interactions/InteractionsData", order = 1)]
    public class InteractionData : ScriptableObject
    {
        /// <summary>
        /// Public and mutable, unlike the other fields, so any code holding the asset can add or
        /// remove entries; in the editor such changes to an asset persist after play mode.
        /// </summary>
        public List<InteractionTypeData> interactionData;

        [Tooltip("Clue sprite to show to indicate to player this is one of their clues")]
        [SerializeField]
        protected Sprite clueSprite;
        
        public Sprite ClueSprite { get { return clueSprite; } }
    }
}

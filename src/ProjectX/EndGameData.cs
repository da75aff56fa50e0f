/*
 * Holds scene references for the end game: the object where the winning character is spawned, and
 * for each character archetype a list of camera transition segments. Each segment pairs a start
 * and end camera object with a duration, an animation curve, a confetti flag and a sound from
 * EndGameSound. The arrays are exposed as they are through read-only properties.
 */
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.Characters;
using ProjectX.Interactions;
using System;
using UnityEngine;

namespace ProjectX
{
    public class EndGameData : MonoBehaviour
    {
        public static bool debug = false;

        /// <summary>
        /// Unity stores these values by index in serialized data, so reordering entries or
        /// inserting one before the end changes which sound existing segments pick.
        /// </summary>
        public enum EndGameSound
        {
            None,
            Play_WinApplause,
            Play_WinCamSwoosh,
            Play_WinCamSwooshShort,
        }

        [System.Serializable]
        public class EndGameArchetypeTransition
        {
            public CharacterType archetype;
            public EndGameTransitionSegment[] cameraTransitionSegments;
        }

        [System.Serializable]
        public class EndGameTransitionSegment
        {
            public GameObject cameraStartPositionObj;
            public GameObject cameraEndPositionObj;
            public float duration;
            public AnimationCurve animationCurve;
            public bool playConfetti;
            public EndGameSound playSound;
        }

        [Tooltip("Reference to Game Object for spawning End Game winner Character.")]
        [SerializeField]
        private GameObject endGameCharacterObj;
        [SerializeField]
        [Tooltip("Data determining how the camera will transition during the End Game.")]
        private EndGameArchetypeTransition[] cameraArchetypeTransitions;

        public GameObject EndGameCharacterObj { get { return endGameCharacterObj; } }
        public EndGameArchetypeTransition[] CameraArchetypeTransitions { get { return cameraArchetypeTransitions; } }

    }
}

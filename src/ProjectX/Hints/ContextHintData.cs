/*
 * Serializable description of a single context hint: its type, its text, an optional delay in
 * seconds before it appears, and how many times to show it, all exposed through get-only
 * properties.
 */
using ProjectX.Hints;
using UnityEngine;

namespace ProjectX.Hints
{
    [System.Serializable]
    public class ContextHintData
    {
        [SerializeField]
        [Tooltip("Hint type.")]
        protected HintType hintType;
        [SerializeField]
        [Tooltip("Hint Text to display.")]
        protected string hintText;
        /// <summary>
        /// Declared as uint, so a negative delay cannot be stored; the default is 0.
        /// </summary>
        [SerializeField]
        [Tooltip("(Optional) Time (in Secs) player is in state before hint is shown (e.g. 60s since vignette).")]
        protected uint timeForHint;
        [SerializeField]
        [Tooltip("Number of times to show this hint (will only show once per game)")]
        protected int timesToShow = 1;

        #region Properties

        public HintType HintType
        {
            get { return hintType; }
        }
        public string HintText
        {
            get { return hintText; }
        }
        public int TimesToShow
        {
            get { return timesToShow; }
        }
        public uint TimeForHint
        {
            get { return timeForHint; }
        }
        #endregion
    }
}

/*
 * Editor-created asset holding the list of context hints plus a threshold score, default 2, that
 * its tooltip calls low for the low RFK hint.
 */
using UnityEngine;
using System.Collections.Generic;
using ProjectX.Hints;

namespace ProjectX.Hints
{
    [CreateAssetMenu(fileName = "ContextSensitiveHintData", menuName = "ProjectX/Hints/ContextSensitiveHintData", order = 1)]
    public class ContextSensitiveHintData : ScriptableObject
    {
        public List<ContextHintData> hintData;
        [SerializeField]
        [Tooltip("score considered low for low RFK hint.")]
        protected uint lowRFKScore = 2;

        #region Properties

        public uint LowRFKScore
        {
            get { return lowRFKScore; }
        }
        #endregion
    }
}

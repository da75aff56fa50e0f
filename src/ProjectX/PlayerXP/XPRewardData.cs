/*
 * Editor-created asset listing XP rewards; each entry pairs a localisation term and a reward type
 * with the amount of XP granted, all as public fields with no checks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectX.PlayerXP
{
    [System.Serializable]
    public class XPReward
    {
        [I2.Loc.TermsPopup]
        [Tooltip("Reward localisation term.")]
        public string term;

        [Tooltip("Reward type.")]
        public XPRewardType type;

        [Tooltip("XP give player.")]
        public int value;
    }
    [CreateAssetMenu(fileName = "XPRewardData", menuName = "ProjectX/XP/XPRewardData", order = 1)]
    public class XPRewardData : ScriptableObject
    {
        public List<XPReward> rewards;
    }
}

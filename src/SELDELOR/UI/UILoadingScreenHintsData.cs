/*
 * Asset holding the list of localisation terms that UILoadingScreenHint picks from at random.
 */
using SELDELOR.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace SELDELOR.UI
{
    [CreateAssetMenu(fileName = "UILoadingScreenHintsData", menuName = "SELDELOR/Hints/UILoadingScreenHintsData" , order = 1)]
    public class UILoadingScreenHintsData : ScriptableObject
    {
        [Tooltip("list of hints to display.")]
        [SerializeField]
        public List<string> loadingHints;
    }
}

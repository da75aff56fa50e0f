/*
 * A designer-editable asset, created from the editor's asset menu, holding one guard timing value
 * in seconds (default 6) that code reads through a read-only property.
 */
using UnityEngine;

namespace ProjectX.AI
{
    [CreateAssetMenu(fileName = "GuardData", menuName = "AI/Data/GuardData", order = 50)]
    public class GuardData : ScriptableObject
    {
        #region UPROPERTIES

        [Tooltip("How long a guard will be \"out of action\" after reaching their chase duration.")]
        [SerializeField]
        private float exhaustedDuration = 6.0f;

        public float ExhaustedDuration { get { return exhaustedDuration; } }
        #endregion
    }
}

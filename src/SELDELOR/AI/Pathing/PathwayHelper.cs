/*
 * Records which numbered pathway navmesh areas pass through the sector on this object as one flag
 * bit per pathway. Awake stores the area index of "Passage00" as a base, so bit i stands for area
 * base + i. UpdatePathwayFlags sets bits from each portal's MonitorNavMeshArea, and
 * GetNavmeshAreaIndexes turns the set bits back into area indexes. With ExecuteInEditMode this
 * also runs in the editor.
 */
using SELDELOR.Utils.Extensions;
using Gamelogic.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace SELDELOR.AI.Pathing
{
    [RequireComponent(typeof(SECTR_Sector))]
    [ExecuteInEditMode]
    public class PathwayHelper : MonoBehaviour
    {
        [Flags, SerializeField]
        private enum eNavMeshArea
        {
            PATHWAY_00 = 1 << 0,
            PATHWAY_01 = 1 << 1,
            PATHWAY_02 = 1 << 2,
            PATHWAY_03 = 1 << 3,
            PATHWAY_04 = 1 << 4,
            PATHWAY_05 = 1 << 5,
            PATHWAY_06 = 1 << 6,
            PATHWAY_07 = 1 << 7,
            PATHWAY_08 = 1 << 8,
            PATHWAY_09 = 1 << 9,
        }

        [SerializeField, InspectorFlags, Tooltip("Which pathway (navmesh area indexes) are active in this sector.")]
        private eNavMeshArea pathwayFlags;

        private SECTR_Sector sector;
        public SECTR_Sector SectorMember {
            get { return sector; }
            private set { sector = value; }
        }

        private int pathwayOffset;

        /// <summary>
        /// Tests bits 0 to 9 in order. For example, with PATHWAY_00 and PATHWAY_03 set and a base
        /// of 3, it returns {3, 6}; with no bits set it returns null rather than an empty array.
        /// </summary>
        public int[] GetNavmeshAreaIndexes() {
            List<int> intList = new List<int>();
            var flagCount = Enum.GetValues(typeof(eNavMeshArea)).Length;
            for (int i = 0; i < flagCount; i++)
            {
                eNavMeshArea area = (eNavMeshArea)(1 << i);
                if (pathwayFlags.IsFlagSet(area))
                {
                    intList.Add(i + pathwayOffset);
                }
            }
            if (intList.Count == 0) return null;
            return intList.ToArray();
        }

        public void UpdatePathwayFlags()
        {
            //iterate through sector portals
            foreach (var portal in sector.Portals) {
                //find monitoreduareindication for each connected navmesharea
                MonitorNavMeshArea mnma = portal.GetComponentInChildren<MonitorNavMeshArea>();
                if (mnma == null) {
                    Debug.LogFormat(portal.gameObject, "{0} requires MonitorNavMeshArea", portal.gameObject.name);
                    // This returns instead of skipping the portal, so the portals after the first
                    // one without a monitor are not processed.
                    return;
                }
                // Subtraction binds tighter than the shift, so this is 1 << (area - base): with
                // base 5 and current area 7 it sets PATHWAY_02.
                UpdatePathwayFlag((eNavMeshArea)(1 << mnma.CurrentNavMeshArea - pathwayOffset));
            }
        }

        private void Awake()
        {
            sector = GetComponent<SECTR_Sector>();
            pathwayOffset = NavMesh.GetAreaFromName("Passage00");
        }

        private void UpdatePathwayFlag(eNavMeshArea flag) {
            // The bit is set in place; nothing in this class clears one, so flags set earlier stay
            // set.
            pathwayFlags = pathwayFlags.SetFlag(flag);
        }
    }
}

/*
 * Decides whether a sector holds a member on layer 13 that has no XBotPlayer on itself or a
 * parent; a null sector or member list gives false.
 */
using UnityEngine;
using ProjectX.Player;
using SELDELOR.Utils;
using BrareBex.Utils;

namespace ProjectX.Utils {
    public static class PlayerUtils {
        public static bool SectorContainsPlayer(SECTR_Sector sector) {
            if (sector != null && sector.Members != null) {
                //loop through all player character within the sector
                for (int x = 0; x < sector.Members.Count; x++) {
                    // The first such member ends the search.
                    if (sector.Members[x].gameObject.layer == 13) {
                        XBotPlayer xbp = sector.Members[x].gameObject.GetComponentInParent<XBotPlayer>();
                        if (xbp == null) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}

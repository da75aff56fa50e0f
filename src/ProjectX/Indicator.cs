/*
 * Exposes a flag, set in the Inspector and true by default, telling whether this indicator is
 * usable; nothing here changes it.
 */
using UnityEngine;
using SELDELOR.Utils;
using ProjectX.UI.HUD;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Player;

namespace ProjectX
{
    public class Indicator : MonoBehaviour
    {

        [SerializeField]
        private bool usable = true;

        public bool IsUsable
        {
            get
            {
                return usable;
            }
        }
    }
}

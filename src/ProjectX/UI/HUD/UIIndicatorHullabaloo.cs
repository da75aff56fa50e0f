/*
 * Shows only rays and background while the target is on screen, and only icon and pointer once it
 * leaves.
 */
namespace ProjectX.UI.HUD
{
    using UnityEngine;

    public class UIIndicatorHullabaloo : UIIndicator
    {
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void ShowOnScreen()
        {
            Show(true, true, false, false, false);
        }
        protected override void ShowOffScreen()
        {
            Show(false, false, false, true, true);
        }
    }
}

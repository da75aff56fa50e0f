/*
 * Shows all five images while the target is on screen and hides every one off screen.
 */
namespace ProjectX.UI.HUD
{
    using UnityEngine;

    public class UIIndicatorWhim : UIIndicator
    {
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void ShowOnScreen()
        {
            ShowAll(true);
        }
        protected override void ShowOffScreen()
        {
            ShowAll(false);
        }
    }
}

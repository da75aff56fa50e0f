/*
 * Shows a clue marker with every image but the pointer on screen, and only background, icon and
 * pointer off screen.
 */
namespace ProjectX.UI.HUD
{
    using UnityEngine;

    public class UIIndicatorClue : UIIndicator
    {
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void ShowOnScreen()
        {
            Show(true, true, true, true, false);
        }
        protected override void ShowOffScreen()
        {
            Show(false, true, false, true, true);
        }
    }
}

/*
 * Fills a score image to a fraction and makes it fully opaque only when the fill is exactly 1; for
 * example, a fill of 0.99 still uses the transparent alpha.
 */
using UnityEngine;
using UnityEngine.UI;
    

namespace ProjectX.UI
{
    public class UIScoreElement : MonoBehaviour
    {
        [SerializeField] private Image scoreImage = default;
        [SerializeField, Range(0f, 1f)] private float transparentAlpha = 0.25f;

        #region Display
        public void SetFillPercentage(float fillAmount)
        {
            Color col = scoreImage.color;
            col.a = fillAmount == 1f ? 1f : transparentAlpha;
            scoreImage.color = col;
            scoreImage.fillAmount = fillAmount;
        }
        #endregion
    }
}

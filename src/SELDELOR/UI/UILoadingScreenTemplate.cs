/*
 * Loading-screen prefab component: Setup fills the title and details from the data item's
 * localised strings and sets the background sprite, and the manager fades the whole template
 * through its CanvasGroup.
 */
using SELDELOR.Localisation;
using SELDELOR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELDELOR.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UILoadingScreenTemplate : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTMP = default;
        [SerializeField] private TextMeshProUGUI detailsTMP = default;
        [SerializeField] private Image backgroundImage = default;

        private CanvasGroup canvasGroup;
        public CanvasGroup CanvasGroup { get { return canvasGroup; } }

        private void Awake()
        {
            SetUpOnAwake();
        }

        /// <summary>
        /// Protected so a subclass with its own Awake can still fetch the CanvasGroup.
        /// </summary>
        protected void SetUpOnAwake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Setup(UILoadingScreenAbstractDataItem data)
        {
            titleTMP.text = LocalisationManager.GetLocalisedString(data.titleText, false);
            detailsTMP.text = LocalisationManager.GetLocalisedString(data.detailsText, false);
            backgroundImage.sprite = data.backgroundSprite;
        }
    }
}

/*
 * Keeps a self-sizing TextMeshPro label within a maximum width, and optionally a maximum height.
 * The ContentSizeFitter grows the rect to the text's preferred size. Each time the rect's
 * dimensions change, the handler either pins the LayoutElement and sizeDelta to the cap or hands
 * sizing back to the fitter. A localisation change shrinks the rect so that check runs again for
 * the new text.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace ProjectX.UI
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	[RequireComponent(typeof(LayoutElement))]
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(ContentSizeFitter))]
	public class UIButtonMaxWidthHandler : MonoBehaviour
	{
		[SerializeField] float           maxWidth = 500f;
		[SerializeField] private bool    useMaxHeight = false;
		[SerializeField] float           maxHeight = 100f;

		RectTransform                    rectTransform;
		LayoutElement                    layoutElement;
		TextMeshProUGUI                  textMeshPro;
		ContentSizeFitter contentSizeFitter;

		/// <summary>
		/// Caches the components and listens for localisation changes.
		/// </summary>
		void Awake()
		{
			rectTransform = gameObject.GetComponent<RectTransform>();
			layoutElement = gameObject.GetComponent<LayoutElement>();
			textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
			contentSizeFitter = gameObject.GetComponent<ContentSizeFitter>();

			// The event is static, so OnDestroy must unsubscribe, or the event keeps a reference
			// to this component after it is destroyed.
			LocalizationManager.OnLocalizeEvent += OnLocalize;
		}

		/// <summary>
		/// Gets called when the MonoBehaviour is destroyed.
		/// </summary>
		void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= OnLocalize;
		}

		/// <summary>
		/// Resets the MonoBehaviour to it's default values.
		/// </summary>
		void Reset()
		{
			contentSizeFitter = gameObject.GetComponent<ContentSizeFitter>();

			if (contentSizeFitter != null)
			{
				contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}
		}

		void OnLocalize()
		{
			// Shrinking to 1x1 triggers OnRectTransformDimensionsChange and lets the fitter regrow
			// the rect, so a pin set for the old text is checked again against the new text.
			rectTransform.sizeDelta = new Vector2(1f, 1f);
		}

		/// <summary>
		/// Checks if the size of this button has changed.
		/// </summary>
		void OnRectTransformDimensionsChange()
		{
			// Every cached field is set together in Awake, so this single null check guards all
			// the uses below.
			if (rectTransform != null)
			{
				// With maxWidth 500 and text preferring 620, both the preferred width and the rect
				// width are pinned to 500; text preferring 400 leaves the fitter's size in place.
				if (textMeshPro.preferredWidth >= maxWidth)
				{
					layoutElement.preferredWidth = maxWidth;
					rectTransform.sizeDelta = new Vector2(maxWidth, rectTransform.rect.height);
				} 
				else if (rectTransform.rect.height < (textMeshPro.fontSize * 2)) 
				{
					// -1 removes the LayoutElement's width override. It is only lifted while the
					// height is under twice the font size (below 72 for size 36), so a capped
					// label that has grown taller stays pinned.
					layoutElement.preferredWidth = -1;
				}

				// Height is only capped when useMaxHeight is set, but the release below runs
				// either way once the text prefers less than maxHeight.
				if (useMaxHeight && rectTransform.rect.height >= maxHeight)
				{
					layoutElement.preferredHeight = maxHeight;
					rectTransform.sizeDelta = new Vector2(rectTransform.rect.width, maxHeight);
				} 
				else if (textMeshPro.preferredHeight < maxHeight) 
				{
					layoutElement.preferredHeight = -1;
				}
			}
		}
	}
}

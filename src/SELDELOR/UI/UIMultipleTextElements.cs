/*
 * Copies one string to a serialized list of TextMeshPro labels so several labels can be set, read
 * or shown together. Setting text and toggling visibility touch every non-null label and log an
 * error for each null entry, while reading returns only the first non-null label's text.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace SELDELOR.UI
{
	public class UIMultipleTextElements : MonoBehaviour
	{
		/// <summary>
		/// Must be assigned in the Inspector, since every method reads its Count.
		/// </summary>
		[SerializeField] private List<TextMeshProUGUI> textElements = null;

		public void SetText(string setText)
		{
			for(int setElements = 0; setElements < textElements.Count; setElements++)
            {
				if(textElements[setElements] != null)
                {
					textElements[setElements].text = setText;
				}
                else
                {
					Debug.LogError("UIMultipleTextElements - textElements contains null element!");
                }
			}
		}

		public string GetText()
        {
			// Only returns the FIRST text element
			for (int getElements = 0; getElements < textElements.Count; getElements++)
			{
				if (textElements[getElements] != null)
				{
					return textElements[getElements].text;
				}
				else
				{
					Debug.LogError("UIMultipleTextElements - textElements contains null element!");
				}
			}

			// Reached only when the list is empty or holds only nulls.
			return "Error - no textElements set.";
		}
		
		public void SetEnabled(bool setEnabled)
        {
			for (int setElements = 0; setElements < textElements.Count; setElements++)
			{
				if (textElements[setElements] != null)
				{
					textElements[setElements].enabled = setEnabled;
				}
				else
				{
					Debug.LogError("UIMultipleTextElements - textElements contains null element!");
				}
			}
		}
	}
}

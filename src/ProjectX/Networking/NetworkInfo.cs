/*
 * Lets a debug build show or hide the ping text each time the toggle key is pressed, and setting
 * the key to None turns the toggle off.
 */
using TMPro;
using UnityEngine;

namespace ProjectX.Networking
{
	public class NetworkInfo : MonoBehaviour
	{
		[SerializeField]
		private KeyCode toggleKey = KeyCode.F4;
		public TextMeshProUGUI pingText;

		private void Update()
		{
			UpdateToggleShow();
		}

		private void UpdateToggleShow()
		{
			if (Debug.isDebugBuild)
			{
				if (toggleKey != KeyCode.None && Input.GetKeyDown(toggleKey))
				{
					ToggleText(pingText);
				}
			}
		}

		private void ToggleText(TextMeshProUGUI text)
		{
			if (text)
			{
				text.gameObject.SetActive(!text.gameObject.activeSelf);
			}
		}
	}
}

/*
 * Writes the build or alpha label, filled with the singleton VersionNumber's Version, into a
 * TextMeshPro text on Start; call UpdateBuildText again to refresh it.
 */
using SELDELOR.Localisation;
using SELDELOR.Utils;
using TMPro;
using UnityEngine;

namespace BrareBex.Utils
{
	public class MenuVersionNumber : MonoBehaviour
	{
		public TextMeshProUGUI version;

		public bool isAlpha;

		private void Start()
		{
			UpdateBuildText();
		}

		public void UpdateBuildText()
		{
			if (version != null)
			{
				string localisedString = (!isAlpha) ? LocalisationManager.GetLocalisedString("Menu/BuildNumber", false) : LocalisationManager.GetLocalisedString("Menu/AlphaNumber", false);
				if (localisedString == null)
				{
					// Unlocalised fallback used when lookup returns null; {0} receives the
					// version.
					localisedString = "Build: {0}";
				}
				version.text = string.Format(localisedString, Singleton<VersionNumber>.Instance.Version);
			}
		}
	}
}

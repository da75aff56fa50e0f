/*
 * Fills one accolade card. Setup writes the localised title for the serialized accolade type and
 * the player's name. Initialise stores a portrait index and shows that portrait's render texture
 * from CharacterPortraitManager. The two calls touch separate fields, so they can come in either
 * order.
 */
using SELDELOR.Localisation;
using SELDELOR.Utils;
using ProjectX.Characters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELDELOR.UI
{
	public class UIAccoladeCameo : MonoBehaviour
	{
		public enum AccoladeType
		{
			MostKills,
			MostDeaths
		}

		[SerializeField]
		private AccoladeType accolade;

		[SerializeField]
		private TextMeshProUGUI titleTMP;

		[SerializeField]
		private TextMeshProUGUI playerNameTMP;

		[SerializeField]
		private RawImage characterImage;

		private CharacterPortraitManager.PortraitIndex portraitIndex;

		public AccoladeType Accolade => accolade;

		public CharacterPortraitManager.PortraitIndex PortraitIndex => portraitIndex;

		public void Setup(string playerName)
		{
			SetAccoladeTitleText();
			playerNameTMP.text = playerName;
		}

		public void Initialise(CharacterPortraitManager.PortraitIndex setPortraitIndex)
		{
			portraitIndex = setPortraitIndex;
			characterImage.texture = Singleton<CharacterPortraitManager>.Instance.GetRenderTexture(PortraitIndex);
		}

		private void SetAccoladeTitleText()
		{
			// Each accolade type maps to its own Results/ localisation key; any value outside the
			// enum leaves the title unchanged.
			switch (Accolade)
			{
			case AccoladeType.MostKills:
				titleTMP.text = LocalisationManager.GetLocalisedString("Results/MostKills", false);
				break;
			case AccoladeType.MostDeaths:
				titleTMP.text = LocalisationManager.GetLocalisedString("Results/MostDeaths", false);
				break;
			}
		}
	}
}

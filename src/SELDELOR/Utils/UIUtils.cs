/*
 * Builds UI text: a rank number with a localised ordinal suffix, optionally wrapped in a <sup>
 * rich-text tag, and a level number zero-padded to a set digit count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SELDELOR.Localisation;

namespace SELDELOR.Utils
{
	public static class UIUtils
	{
		public static string BuildRankText(int rank, bool useSuperScript = true)
		{
			string ordinal;
			int lastUnits = rank;

			// Ranks up to 20 are judged whole, so 11 to 13 fall in the >3 branch and get
			// OrdinalTH. Above 20 only the last digit counts, so 22 gets OrdinalND and 30 gets
			// OrdinalTH.
			if (rank > 20)
			{
				lastUnits = rank % 10;
			}

			if (lastUnits > 3)
			{
				ordinal = LocalisationManager.GetLocalisedString("OrdinalTH");
			}
			else if (lastUnits > 2)
			{
				ordinal = LocalisationManager.GetLocalisedString("OrdinalRD");
			}
			else if (lastUnits > 1)
			{
				ordinal = LocalisationManager.GetLocalisedString("OrdinalND");
			}
			else if (lastUnits > 0)
			{
				ordinal = LocalisationManager.GetLocalisedString("OrdinalST");
			}
			else if (lastUnits > -1)
			{
				ordinal = LocalisationManager.GetLocalisedString("OrdinalTH");
			}
			else
			{
				Debug.LogErrorFormat("Negative rank sent to the HUD: rank: {0}.", rank);
				return "--";
			}

			if (useSuperScript)
				return string.Format("{0}<sup>{1}</sup>", rank, ordinal);
			else
				return string.Format("{0}{1}", rank, ordinal);
		}

		public static string BuildDigitLevel(int level, int digits)
		{
			if (digits <= 0)
			{
				Debug.LogErrorFormat("UIUtils::BuildDigitLevel - digits given are {0}; not applicable.", digits);
				return string.Empty;
			}

			// The D format pads with zeros to at least the given digit count: level 7 with 3
			// digits gives 007, and 1234 stays 1234.
			return level.ToString ("D" + digits);
		}
	}
}

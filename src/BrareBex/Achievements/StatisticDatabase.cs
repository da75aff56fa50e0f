/*
 * A ScriptableObject asset holding the Statistic definitions; FindWithName scans the list in order
 * and returns the first exact name match, or null when none matches.
 */
using System.Collections.Generic;

namespace BrareBex.Achievements
{
	[System.Serializable]
	public class StatisticDatabase : UnityEngine.ScriptableObject
	{
		public static string	path = "Assets/SELDELOR.Achievements/Resources/Achievements/StatsData.asset";

		public List<Statistic>	data;

		public void OnEnable()
		{
		}

		public Statistic FindWithName(string name)
		{
			foreach (Statistic statistic in data)
			{
				if(statistic.Name == name)
				{
					return statistic;
				}
			}
			return null;
		}
	}
}

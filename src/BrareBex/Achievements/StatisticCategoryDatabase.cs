/*
 * A ScriptableObject asset holding the statistic categories; OnEnable makes sure the list exists,
 * and FindWithName scans it in order and returns the first exact name match, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrareBex.Achievements
{
	public class StatisticCategoryDatabase:ScriptableObject
	{
		public static string	path = "Assets/SELDELOR.Achievements/Resources/Achievements/StatisticCategoryData.asset";
		
		public List<StatisticCategory> data;

		public void OnEnable()
		{
			if (data == null)
			{
				data = new List<StatisticCategory>();
			}
		}

		public StatisticCategory FindWithName(string name)
		{
			foreach (StatisticCategory category in data)
			{
				if(category.Name == name)
				{
					return category;
				}
			}
			return null;
		}
	}
}

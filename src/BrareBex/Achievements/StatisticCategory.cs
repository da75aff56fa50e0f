/*
 * A serializable named group that lists the names of its statistics as strings, plus a view flag;
 * the name setter ignores an empty string.
 */
using System.Collections.Generic;

namespace BrareBex.Achievements
{
	[System.Serializable]
	public class StatisticCategory
	{
		[UnityEngine.SerializeField]
		private string			name;

		[UnityEngine.SerializeField]
		private bool			viewCategory;

		[UnityEngine.SerializeField]
		private List<string>	statistics;

		public StatisticCategory()
		{
			name		= "default";
			viewCategory= true;
			statistics 	= new List<string>();
		}

		public string Name { get { return name; } set { if ( value != string.Empty ) name = value; } }

		public bool ViewCategory { get { return viewCategory; } set { viewCategory = value; } }

		/// <summary>
		/// Returns the stored list itself, so callers add or remove names in place.
		/// </summary>
		public List<string> Statistics { get { return statistics; } }

	}
}

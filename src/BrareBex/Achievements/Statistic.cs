/*
 * Describes one statistic by name and maps that name onto the Statistics enum. Its live value is
 * not stored here; it is read and written through the working data of the AchievementsManager
 * singleton, and only while the application is playing.
 */
using System;
using UnityEngine;

namespace BrareBex.Achievements
{
	[System.Serializable]
	public class Statistic
	{
		public static	bool debug = false;
		
		[UnityEngine.SerializeField]
		private string			name;

		private Statistics		statisticType;

		[UnityEngine.SerializeField]
		private bool			timerActive;


		public static string	DefaultStatisticName	= "new_stat";

		public Statistic()
		{
			name		= DefaultStatisticName;
			timerActive	= false;
		}

		public int Value
		{
			get
			{
				// Outside play mode, reads return 0 and writes are ignored.
				if ( Application.isPlaying )
				{
					return SELDELOR.Utils.Singleton<AchievementsManager>.Instance.WorkingData.GetStatistic(this.StatisticType);
				}
				return 0;
			}
			set
			{
				if ( Application.isPlaying )
				{
					SELDELOR.Utils.Singleton<AchievementsManager>.Instance.WorkingData.SetStatistic(this.StatisticType, value);
				}
			}
		}

		public string Name { get { return name; } set { if ( value != string.Empty ) name = value; } }

		public Statistics StatisticType
		{
			get
			{
				// Name is parsed once and the result cached; if parsing fails the field stays
				// None, so every later read parses and logs again.
				if ( statisticType == Statistics.None)
				{
					try
					{
						statisticType = ( Statistics )System.Enum.Parse(typeof(Statistics), Name);
					}
					catch (ArgumentException)
					{
						UnityEngine.Debug.LogError(string.Format("StatisticDatabase::StatType - Could not parse Name ({0}) as StatisticType.", Name));
					}
				}
				return statisticType;
			}
		}

		public bool TimerActive		{ get { return timerActive; } set { timerActive = value; } }
	}
}

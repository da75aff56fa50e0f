/*
 * Holds the live state of the achievement system in three dictionaries keyed by enum value: an
 * unlocked flag for each Achievements value, a fired flag for each Triggers value and an integer
 * for each Statistics value. Initialise must run first, because it is the only place keys are
 * added. After that, every getter and setter only reads or overwrites existing keys, and logs an
 * error rather than adding a missing one. The overloads that take a Statistic object resolve it to
 * its Statistics value and then delegate to the enum overloads.
 */
using System;
using System.Collections.Generic;

namespace BrareBex.Achievements
{
	public class AchievementsWorkingData
	{
		private bool initialised = false;

		//Achievement Data
		private Dictionary<Achievements, bool>	achievementUnlocked = new Dictionary<Achievements, bool>();

		//Trigger Data
		private Dictionary<Triggers, bool>		triggerState = new Dictionary<Triggers, bool>(); 

		//Statistic Data
		private Dictionary<Statistics, int>		statisticValue = new Dictionary<Statistics, int>(); 

		public AchievementsWorkingData()
		{}

		public void Initialise()
		{
			// A second call returns here, so Dictionary.Add never meets a key that is already
			// present, which would throw.
			if(initialised)
			{
				return;
			}

			// Seeds one entry for every declared enum value, None included, with false for
			// achievements and triggers and 0 for statistics.
			Array   achievementTypes = Enum.GetValues(typeof(Achievements));
			for (int i = 0; i < achievementTypes.Length; i++)
			{
				achievementUnlocked.Add((Achievements)achievementTypes.GetValue(i), false);
			}
			
			Array   triggerTypes = Enum.GetValues(typeof(Triggers));
			for (int i = 0; i < triggerTypes.Length; i++)
			{
				triggerState.Add((Triggers)triggerTypes.GetValue(i), false);
			}
			
			Array   statisticTypes = Enum.GetValues(typeof(Statistics));
			for (int i = 0; i < statisticTypes.Length; i++)
			{
				statisticValue.Add((Statistics)statisticTypes.GetValue(i), 0);
			}

			initialised = true;
		}

		/// <summary>
		/// Overwrites only an existing entry; before Initialise, or for a value with no entry, it
		/// logs and changes nothing.
		/// </summary>
		public void SetAchievement(Achievements achievement, bool achieved)
		{
			if (achievementUnlocked.ContainsKey(achievement))
			{
				achievementUnlocked[achievement] = achieved;
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::SetAchievement - Could not set achieved state ({0}) for achievement type '{1}'", achieved, achievement));
			}
		}

		public bool GetAchievement(Achievements achievement)
		{
			bool achieved = false;
			// On a miss TryGetValue leaves achieved false, so an unknown key reads as locked once
			// the error is logged.
			if (achievementUnlocked.TryGetValue(achievement, out achieved))
			{
				return achieved;
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::GetAchievement - Could not get achieved state for achievement type '{0}'", achievement));
			}

			return false;
		}
		
		public void SetTrigger(Triggers trigger, bool triggered)
		{
			if (triggerState.ContainsKey(trigger))
			{
				triggerState[trigger] = triggered;
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::SetTrigger - Could not set trigger state ({0}) for trigger type '{1}'", triggered, trigger));
			}
		}
		
		public bool GetTrigger(Triggers trigger)
		{
			bool triggered = false;
			if (triggerState.TryGetValue(trigger, out triggered))
			{
				return triggered;
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::GetTrigger - Could not get triggered state for trigger type '{0}'", trigger));
			}
			
			return false;
		}

		/// <summary>
		/// Rejects a null Statistic, or one whose StatisticType resolves to None, by logging and
		/// returning 0; otherwise it returns whatever the enum overload returns.
		/// </summary>
		public int SetStatistic( Statistic statistic, int value)
		{
			if (statistic != null && statistic.StatisticType != Statistics.None)
			{
				return SetStatistic(statistic.StatisticType, value);
			}
			else
			{
				UnityEngine.Debug.LogError("AchievementsWorkingData::SetStatistic - Could not set value; failed to get statistic type");
			}

			return 0;
		}

		public int SetStatistic( Statistics statistic, int value)
		{
			if (statisticValue.ContainsKey(statistic))
			{
				statisticValue[statistic] = value;
				// Returns the stored value, which equals the argument; a result of 0 can mean
				// either a stored 0 or a failed set.
				return statisticValue[statistic];
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::SetStatistic - Could not set value ({0}) for statistic type '{1}'", value, statistic));
			}

			return 0;
		}

		public int IncrementStatistic( Statistic statistic, int value)
		{
			if (statistic != null && statistic.StatisticType != Statistics.None)
			{
				return IncrementStatistic(statistic.StatisticType, value);
			}
			else
			{
				UnityEngine.Debug.LogError("AchievementsWorkingData::IncrementStatistic - Could not increment value; failed to get statistic type");
			}
			
			return 0;
		}
		
		public int IncrementStatistic( Statistics statistic, int value)
		{
			if (statisticValue.ContainsKey(statistic))
			{
				// Adds value to the current total and returns the new total: a statistic at 3
				// incremented by 2 stores and returns 5, and a negative value lowers it.
				statisticValue[statistic] += value;
				return statisticValue[statistic];
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::IncrementStatistic - Could not increment value ({0}) for statistic type '{1}'", value, statistic));
			}
			
			return 0;
		}

		public int GetStatistic(Statistic statistic)
		{
			if (statistic != null && statistic.StatisticType != Statistics.None)
			{
				return GetStatistic(statistic.StatisticType);
			}
			else
			{
				UnityEngine.Debug.LogError("AchievementsWorkingData::GetStatistic - Could not get value; failed to get statistic type");
			}

			return 0;
		}

		public int GetStatistic(Statistics statistic)
		{
			int value = 0;
			if (statisticValue.TryGetValue(statistic, out value))
			{
				return value;
			}
			else
			{
				UnityEngine.Debug.LogError(string.Format("AchievementsWorkingData::GetStatistic - Could not get value for statistic type '{0}'", statistic));
			}
			
			return 0;
		}
	}
}

/*
 * Describes one trigger by name, with a serialized trigger value and a statistic name, and maps
 * its name onto the Triggers enum. Its fired state lives in the working data of the
 * AchievementsManager, and Triggered reaches it only during play. In the editor a read gives false
 * and a write is dropped.
 */
using System;
using UnityEngine;

namespace BrareBex.Achievements
{
	[System.Serializable]
	public class Trigger
	{
		[UnityEngine.SerializeField]
		private string		name;

		[UnityEngine.SerializeField]
		private float		triggerValue;

		[UnityEngine.SerializeField]
		private string		statistic;
		
		private Triggers	triggerType;
		
		public static string	DefaultName = "_none_";
		
		public Trigger()
		{
			name			= "name";
			triggerValue	= 1;
			statistic		= string.Empty;
		}

		public string Name				{ get { return name; } set { if ( value != string.Empty ) name = value; } }
		
		public float TriggerValue		{ get { return triggerValue; } set { triggerValue = value; } }

		public string Statistic			{ get { return statistic; } set { statistic = value; } }

		public bool Triggered
		{
			get
			{
				if ( Application.isPlaying )
				{
					return SELDELOR.Utils.Singleton<AchievementsManager>.Instance.WorkingData.GetTrigger(this.TriggerType);
				}
				return false;
			}
			set
			{
				if ( Application.isPlaying )
				{
					SELDELOR.Utils.Singleton<AchievementsManager>.Instance.WorkingData.SetTrigger(this.TriggerType, value);
				}
			}
		}
		
		public Triggers TriggerType
		{
			get
			{
				// Parsed from Name on the first read and cached; a failed parse leaves None, so
				// the parse and the error repeat on every read.
				if ( triggerType == Triggers.None)
				{	
					try
					{
						triggerType = ( Triggers )System.Enum.Parse(typeof(Triggers), Name);
					}
					catch (ArgumentException)
					{
						UnityEngine.Debug.LogError(string.Format("TriggerDatabase::TrigType - Could not parse Name ({0}) as TriggerType.", Name));
					}
				}
				return triggerType;
			}
		}
	}
}

/*
 * A ScriptableObject asset holding the Trigger definitions; FindWithName walks the list in order
 * and returns the first trigger whose name matches exactly, or null.
 */
using System.Collections.Generic;

namespace BrareBex.Achievements
{
	[System.Serializable]
	public class TriggerDatabase : UnityEngine.ScriptableObject
	{
		public static string	path = "Assets/SELDELOR.Achievements/Resources/Achievements/TriggerData.asset";
		
		public List<Trigger>	data;

		public void OnEnable()
		{
		}

		public Trigger FindWithName(string name)
		{
			foreach (Trigger trigger in data)
			{
				if(trigger.Name == name)
				{
					return trigger;
				}
			}
			return null;
		}
	}
}

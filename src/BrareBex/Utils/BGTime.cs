/*
 * Exposes the legacy Network.time clock as a float and formats a count of seconds as HH:MM:SS.
 */
using UnityEngine;
using System;

namespace BrareBex.Utils
{
	public class BGTime
	{
		public static float CurrentTime
		{
			get
			{
				return (float)Network.time;
			}
		}

		public static string FormatTime(int time)
		{
			TimeSpan span = new TimeSpan(0, 0, time);
			// Days are dropped, so 90061 seconds gives 01:01:01.
			string output = string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
			return output;
		}
	}
}

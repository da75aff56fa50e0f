/*
 * Converts a count of seconds since the Unix epoch into a DateTime whose Kind is Unspecified, not
 * Utc.
 */
using UnityEngine;
using System;

namespace SELDELOR.Utils
{
	public static class DateTimeUtils  
	{
		static DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0); 

		public static DateTime UnixTimeToDateTime(uint unixtime)
		{
			return unixEpoch.AddSeconds(unixtime);
		}
	
	}
}

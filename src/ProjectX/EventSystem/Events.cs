using System;
using System.Collections.Generic;


namespace ProjectX.EventSystem
{
    /// <summary>
    /// A static class for caching all of the event ids into strings. NEVER update the values within the dictionary - it should only be initialised once. Add new values instead!
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// A quick reference for all of the EventIDs in the game. We're caching it on initialisation to reduce garbage collection overhead. THIS SHOULD NEVER BE CHANGED - ONLY INITIALISED!
        /// </summary>
        private static Dictionary<EventID, string> eventIDsAsStrings;


        /// <summary>
        /// Fills the cache on first use; unknown ids throw KeyNotFoundException.
        /// </summary>
        public static string GetEventIDString(this EventID id)
        {
            if (eventIDsAsStrings == null)
            {
                CacheEventIDStrings();
            }

            // Returns the cached name so ToString is not called every time.
            return eventIDsAsStrings[id];
        }

        private static void CacheEventIDStrings()
        {
            // If two enum names share a value, Add throws on the duplicate.
            var ids = Enum.GetValues(typeof(EventID));
            eventIDsAsStrings = new Dictionary<EventID, string>(ids.Length);
            foreach (var id in ids)
            {    
                eventIDsAsStrings.Add((EventID)id, ((EventID)id).ToString());
            }
        }
    }
}

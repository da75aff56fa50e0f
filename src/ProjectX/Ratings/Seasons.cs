/*
 * Holds a player's per-season records, searched one by one by season number. AddNewSeasonData
 * appends a season with default values only when that number is not present yet, and logs an error
 * otherwise. A season number added through it therefore appears once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectX.Ratings
{
    public class Seasons
    {
        private List<SeasonData> seasonData = new List<SeasonData>();
        /// <summary>
        /// SeasonsConverter replaces the whole list when it reads a stored entry.
        /// </summary>
        public List<SeasonData> SeasonData
        {
            get { return seasonData; }
            set { seasonData = value; }
        }

        public bool HasSeasonData(int seasonNumber)
        {
            for (int i = 0; i < seasonData.Count; i++)
            {
                if (seasonData[i].SeasonNumber == seasonNumber)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first record with that number, or null when there is none, so callers test
        /// for null or check HasSeasonData first.
        /// </summary>
        public SeasonData GetSeasonData(int seasonNumber)
        {
            for (int i = 0; i < seasonData.Count; i++)
            {
                if (seasonData[i].SeasonNumber == seasonNumber)
                {
                    return seasonData[i];
                }
            }

            return null;
        }

        public void AddNewSeasonData(int seasonNumber)
        {
            if (HasSeasonData(seasonNumber))
            {
                Debug.LogErrorFormat("Seasons::AddNewSeasonData - data already exists for season {0}.", seasonNumber);
            }
            else
            {
                SeasonData newData = new SeasonData(seasonNumber);
                seasonData.Add(newData);
            }
        }
    }
}

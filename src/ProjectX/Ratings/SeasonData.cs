/*
 * Holds one player's rating values and games played for a single season. Until they are set,
 * rating is 1500, deviation 350 and volatility 0.06. SeasonsConverter writes these five properties
 * to storage and reads them back.
 */
using UnityEngine;

namespace ProjectX.Ratings
{
    public class SeasonData
    {
        private int seasonNumber = 0;

        private float rating = 1500;
        private float ratingDeviation = 350;
        private float volatility = 0.06f;

        private int gamesPlayed = 0;

        /// <summary>
        /// Needed by the object initializer that SeasonsConverter uses when reading stored seasons.
        /// </summary>
        public SeasonData() { }

        /// <summary>
        /// Only the season number is set, and every rating value keeps its default.
        /// </summary>
        public SeasonData(int _seasonNumber)
        {
            seasonNumber = _seasonNumber;
        }

        #region properties
        public int SeasonNumber
        {
            get { return seasonNumber; }
            set { seasonNumber = value; }
        }

        public float Rating
        {
            get { return rating; }
            set { rating = value; }
        }

        public float RatingDeviation
        {
            get { return ratingDeviation; }
            set { ratingDeviation = value; }
        }

        public float Volatility
        {
            get { return volatility; }
            set { volatility = value; }
        }

        public int GamesPlayed
        {
            get { return gamesPlayed; }
            set { gamesPlayed = value; }
        }
        #endregion
        #region methods
        /// <summary>
        /// A season counts as ranked from the tenth game on: 9 games gives false and 10 gives true.
        /// </summary>
        public bool IsRanked()
        {
            return gamesPlayed >= 10;
        }

        public override string ToString()
        {
            // Prints one field per line, in the same order the converter stores them.
            string debug = string.Format("Season Number: {0},\nRating: {1},\nRating Deviation: {2},\nVolatility: {3},\nGames Played: {4}",
                                                SeasonNumber, Rating, RatingDeviation, Volatility, GamesPlayed);
            return debug;
        }
        #endregion
    }
}

/*
 * Converts a Seasons object to one DynamoDB string and back. Each season is written as five
 * comma-separated fields: number, rating, deviation, volatility and games played. Seasons are
 * joined with '|', giving for example "1,1500,350,0.06,12|2,1620.5,80,0.06,3". Both directions use
 * the invariant culture, so decimals use '.' and no comma can break the field split.
 */
using System;
using System.Globalization;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using UnityEngine;

namespace ProjectX.Ratings
{
    public class SeasonsConverter : IPropertyConverter
    {
        const char SEASON_SPLIT_CHAR = '|';
        const char DATA_SPLIT_CHAR = ',';
        public DynamoDBEntry ToEntry(object obj)
        {
            Seasons seasons = obj as Seasons;
            // Any object that is not a Seasons, null included, is rejected.
            if (seasons == null)
            {
                throw new InvalidCastException();
            }

            string json = string.Empty;

            for (int i = 0; i < seasons.SeasonData.Count; i++)
            {
                // The separator only goes between seasons, so none leads or trails, and an empty
                // list gives an empty string.
                if (i != 0)
                {
                    json += SEASON_SPLIT_CHAR;
                }

                // The format indices start at 1 because index 0 is the field separator.
                string seasonJson = string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}{0}{4}{0}{5}", DATA_SPLIT_CHAR, seasons.SeasonData[i].SeasonNumber, seasons.SeasonData[i].Rating,
                                                  seasons.SeasonData[i].RatingDeviation, seasons.SeasonData[i].Volatility, seasons.SeasonData[i].GamesPlayed);
                json += seasonJson;
            }

            DynamoDBEntry json_entry = new Primitive(json);
            return json_entry;
        }

        public object FromEntry(DynamoDBEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentOutOfRangeException("Entry was null");
            }

            string stringData = entry.AsString();

            // An empty string is read back as a Seasons with no entries, as written by ToEntry.
            if (stringData == null)
            {
                throw new ArgumentOutOfRangeException("Entry failed to convert to string.");
            }

            // An empty string would otherwise split into one empty piece and fail the five-field
            // check.
            if (stringData.Length == 0)
            {
                return new Seasons { SeasonData = new System.Collections.Generic.List<SeasonData>() };
            }

            string[] seasonSplit = stringData.Split(SEASON_SPLIT_CHAR);

            Seasons seasons = new Seasons();
            seasons.SeasonData = new System.Collections.Generic.List<SeasonData>();

            for (int i = 0; i < seasonSplit.Length; ++i)
            {
                string[] seasonProperties = seasonSplit[i].Split(DATA_SPLIT_CHAR);

                // A season with the wrong field count stops the whole read with an exception,
                // unlike a parse failure below.
                if(seasonProperties.Length != 5)
                {
                    throw new ArgumentOutOfRangeException("Season data contained unexpected number of entries: " + seasonProperties.Length);
                }

                try
                {
                    SeasonData newSeasonData = new SeasonData
                    {
                        SeasonNumber = int.Parse(seasonProperties[0], CultureInfo.InvariantCulture),
                        Rating = float.Parse(seasonProperties[1], CultureInfo.InvariantCulture),
                        RatingDeviation = float.Parse(seasonProperties[2], CultureInfo.InvariantCulture),
                        Volatility = float.Parse(seasonProperties[3], CultureInfo.InvariantCulture),
                        GamesPlayed = int.Parse(seasonProperties[4], CultureInfo.InvariantCulture)
                    };
                    seasons.SeasonData.Add(newSeasonData);
                }
                catch(Exception e)
                {
                    // A season whose numbers fail to parse is logged and skipped, and the seasons
                    // around it are still returned.
                    Debug.LogErrorFormat("Failed to parse season data. Exception: {0}", e.Message);
                }
            }

            return seasons;
        }
    }
}

/*
 * Keeps each player's per-season Glicko-2 rating, deviation and volatility cached by Steam ID,
 * loads and saves them through the AWS DynamoDB context, and recomputes ratings after a game.
 * LoadPlayerSeasonDataAsync must run for a player before ApplyRatingChanges can rate them; its
 * callback fills the cache and raises the PlayerSeasonDataFetched event. ApplyRatingChanges first
 * snapshots every player's pre-game rating on the internal Glicko-2 scale, then builds pairwise
 * win/draw/loss results filtered by ShouldRatePlayers. It then updates each player through
 * AdjustPlayerRating and the iterative volatility solver, and saves each updated record
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using SELDELOR.Utils;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Steamworks;
using UnityEngine;

using Opsive.ThirdPersonController;

using ProjectX.EventSystem;


namespace ProjectX.Ratings
{
    public class PlayerRatingManager : Singleton<PlayerRatingManager>
    {
        public bool debug = false;

        public const int GAMES_UNTIL_RANKED = 10;

        /// <summary>
        /// Stored ratings sit on the 1500-centred scale; the Glicko-2 maths subtracts this before
        /// scaling and adds it back afterwards, so a stored 1500 becomes 0 internally.
        /// </summary>
        public const float INITIAL_RATING = 1500.0f;
        public const float INITIAL_RATING_DEVIATION = 350.0f;
        public const float INITIAL_VOLATILITY = 0.06f;

        /// <summary>
        /// Bounds how far the volatility search may move from the old value; it appears squared in
        /// GlickoEq3 and as the step size when bracketing in CalculateNewVolatility.
        /// </summary>
        private const float RATING_SYSTEM_CONSTANT = 0.7f; //tau

        /// <summary>
        /// Reciprocal scale factors between stored and internal ratings: 1/173.7178 ≈ 0.0057565.
        /// For example, a stored rating of 1673.7178 becomes (1673.7178 - 1500) * 0.0057565 ≈ 1.0,
        /// and a deviation of 350 becomes about 2.015.
        /// </summary>
        private const float GLICKO2_TO_GLICKO = 173.7178f;
        private const float GLICKO_TO_GLICKO2 = 0.0057564625f;

        /// <summary>
        /// The volatility root search stops once its bracket, measured in log-variance units, is
        /// narrower than this.
        /// </summary>
        private const float CONVERGANCE_TOLERANCE = 0.000001f;

        /// <summary>
        /// Score for one pairwise result, from the point of view of the player being rated.
        /// </summary>
        private const float WIN_VALUE = 1.0f;
        private const float DRAW_VALUE = 0.5f;
        private const float LOSS_VALUE = 0.0f;

        [SerializeField] private string seasonTableName;
        [SerializeField] private int DefaultSeason;

        /// <summary>
        /// Compared against the difference between two players' GameTimeRemainingOnJoin values in
        /// ShouldRatePlayers.
        /// </summary>
        [Tooltip("The difference in join-time (in seconds) for two players to still be able to affect each other's ratings on game end.")]
        [SerializeField] private float joinTimeDiscrepancyForRating = 30.0f;
        /// <summary>
        /// Checked against each player's GameTimeRemainingOnJoin; a player who joined with less
        /// time than this left is excluded from every pairing.
        /// </summary>
        [Tooltip("The minimum time (in seconds) that must have been left on the game clock for you to have any chance rating adjustment.")]
        [SerializeField] private float minGameTimeForRating = 120.0f;
        

        /// <summary>
        /// Stays -1 until Awake copies DefaultSeason in.
        /// </summary>
        private int activeSeason = -1;

        public int ActiveSeason { get { return activeSeason; } }

        /// <summary>
        /// Filled only by LoadPlayerSeasonDataCallback; ApplyRatingChanges updates these objects in
        /// place and saves them from here.
        /// </summary>
        Dictionary<ulong, PlayerSeasonData> cachedPlayerSeasonData = new Dictionary<ulong, PlayerSeasonData>();

        private CCommand rating_print;
        private CCommand rating_reset;

        private void Awake()
        {
            DontDestroyOnLoad(this);
            // ActiveSeason reads this value, so it reflects the serialized default once Awake has
            // run.
            activeSeason = DefaultSeason;
        }

        public void LoadPlayerSeasonDataAsync(ulong playerSteamID)
        {
            if (AWSConnectionManager.Instance == null)
            {
                Debug.LogError("PlayerRatingManager::LoadPlayerSeasonDataAsync - No AWSConnectionManager instance!");
                return;
            }

            // The old entry is dropped before the fetch so the callback can add fresh data without
            // colliding; until the callback runs, GetCachedPlayerSeasonData returns null for this
            // player.
            if (cachedPlayerSeasonData.Remove(playerSteamID))
            {
                if (debug)
                {
                    Debug.LogFormat("PlayerRatingManager::LoadPlayerSeasonDataAsync - already had cached data for Steam player {0}, will clear and fetch again.", playerSteamID);
                }
            }

            // The record key is the Steam ID as a decimal string, the same form the load callback
            // writes into PlayerID for new records.
            AWSConnectionManager.Instance.Context.LoadAsync<PlayerSeasonData>(playerSteamID.ToString(), (AmazonDynamoDBResult<PlayerSeasonData> result) =>
            {
                LoadPlayerSeasonDataCallback(playerSteamID, result);
            });
        }

        public void SavePlayerSeasonDataAsync(PlayerSeasonData dataToSave)
        {
            if (dataToSave == null)
            {
                Debug.LogError("PlayerRatingManager::SavePlayerSeasonDataAsync - null data supplied!");
                return;
            }
           
            if (AWSConnectionManager.Instance == null)
            {
                Debug.LogError("PlayerRatingManager::SavePlayerSeasonDataAsync - No AWSConnectionManager instance!");
                return;
            }

            AWSConnectionManager.Instance.Context.SaveAsync(dataToSave, (AmazonDynamoDBResult result) =>
            {
                // The save callback gets the Steam ID back by parsing PlayerID, so PlayerID must
                // hold a numeric string.
                SavePlayerSeasonDataCallback(UInt64.Parse(dataToSave.PlayerID), result);
            });
        }

        /// <summary>
        /// Returns null both when the player was never loaded and while a reload is still in
        /// flight.
        /// </summary>
        public PlayerSeasonData GetCachedPlayerSeasonData(ulong playerSteamID)
        {
            if (cachedPlayerSeasonData.ContainsKey(playerSteamID))
            {
                return cachedPlayerSeasonData[playerSteamID];
            }

            return null;
        }

        public void ClearAllCachedPlayerSeasonData()
        {
            if (debug)
            {
                Debug.LogFormat("PlayerRatingManager::ClearAllCachedPlayerSeasonData - Clearing {0} cached PlayerSeasonDatas.",cachedPlayerSeasonData.Count);
            }

            cachedPlayerSeasonData.Clear();
        }

        public void ClearCachedPlayerSeasonData(ulong playerSteamID)
        {
            if (cachedPlayerSeasonData.Remove(playerSteamID))
            {
                if (debug)
                {
                    Debug.LogFormat("PlayerRatingManager::ClearCachedPlayerSeasonData - Cleared cached PlayerSeasonData for {0}.", playerSteamID);
                }
            }
            else
            {
                if (debug)
                {
                    Debug.LogFormat("PlayerRatingManager::ClearCachedPlayerSeasonData - No cached PlayerSeasonData for {0}, did not clear anything.", playerSteamID);
                }
            }
        }

        public struct SteamPlayerAndScore
        {
            public UInt64 playerSteamID;
            public int score;
        }

        /// <summary>
        /// Expects orderedPlayerIDs to hold each player's final score. Players without cached data
        /// are removed from the caller's list itself. A missing season entry is created before
        /// rating, and only players with at least one eligible opponent are changed and saved.
        /// </summary>
        public void ApplyRatingChanges(List<SteamPlayerAndScore> orderedPlayerIDs, int season)
        {
            if (season < 0)
            {
                Debug.LogErrorFormat("PlayerRatingManager::ApplyRatingChanges - Invalid season supplied! {0}", season);
                return;
            }
            ////for each player, what was their rating at start of game? We took cached data at lobby start... dodgy
            Dictionary<ulong, SeasonData> playerStartingRatingsInG2 = new Dictionary<ulong, SeasonData>();
            for (int i = 0; i < orderedPlayerIDs.Count; i++)
            {
                if (cachedPlayerSeasonData.ContainsKey(orderedPlayerIDs[i].playerSteamID))
                {
                    // A player with no record for this season gets a fresh one, so the snapshot
                    // and AdjustPlayerRating can always read season data.
                    if (!cachedPlayerSeasonData[orderedPlayerIDs[i].playerSteamID].Seasons.HasSeasonData(season))
                    {
                        cachedPlayerSeasonData[orderedPlayerIDs[i].playerSteamID].Seasons.AddNewSeasonData(season);
                    }

                    var seasonData = cachedPlayerSeasonData[orderedPlayerIDs[i].playerSteamID].Seasons.GetSeasonData(season);
                    // The snapshot goes into a new SeasonData holding converted values, so later
                    // in-place updates to the cached record don't change what opponents are rated
                    // against.
                    SeasonData copyToConvert = new SeasonData(season);
                    copyToConvert.Rating = (seasonData.Rating - INITIAL_RATING) * GLICKO_TO_GLICKO2;
                    copyToConvert.RatingDeviation = seasonData.RatingDeviation * GLICKO_TO_GLICKO2;
                    copyToConvert.Volatility = seasonData.Volatility;
                    playerStartingRatingsInG2.Add(orderedPlayerIDs[i].playerSteamID,copyToConvert);
                }
                else
                {
                    Debug.LogErrorFormat("PlayerRatingManager::ApplyRatingChanges - cannot apply rating changes for Steam player {0} as we have no cached data for them!",orderedPlayerIDs[i].playerSteamID);
                    // Stepping i back keeps the loop from skipping the entry that slides into the
                    // removed slot.
                    orderedPlayerIDs.RemoveAt(i);
                    --i;
                }
            }
            //actually do the rating thing, this calls AdjustPlayerRating to apply the new rating for that player
            for (int i = 0; i < orderedPlayerIDs.Count; ++i)
            {
                List<ResultToRate> results = new List<ResultToRate>(7);
                for (int j = 0; j < orderedPlayerIDs.Count; ++j)
                {
                    // Also skips a second entry carrying the same ID, so a player is never scored
                    // against themselves.
                    if (i == j || orderedPlayerIDs[i].playerSteamID == orderedPlayerIDs[j].playerSteamID) { continue; }
                    bool shouldRatePlayers;
                    // The pair is always passed with the earlier list position first, so
                    // ShouldRatePlayers gives the same answer for (i, j) and (j, i) and both
                    // players see a matching decision.
                    if(i < j)
                    {
                        shouldRatePlayers = ShouldRatePlayers(orderedPlayerIDs[i].playerSteamID, orderedPlayerIDs[j].playerSteamID);
                    }
                    else
                    {
                        shouldRatePlayers = ShouldRatePlayers(orderedPlayerIDs[j].playerSteamID, orderedPlayerIDs[i].playerSteamID);
                    }

                    if(shouldRatePlayers)
                    {
                        ResultToRate newRating = new ResultToRate();
                        newRating.opposingPlayerID = orderedPlayerIDs[j].playerSteamID;
                        //should we handle players winning on score? presently we do
                        if(orderedPlayerIDs[i].score > orderedPlayerIDs[j].score)
                        {
                            newRating.result = WIN_VALUE;
                        }
                        else if(orderedPlayerIDs[i].score == orderedPlayerIDs[j].score)
                        {
                            newRating.result = DRAW_VALUE;
                        }
                        else
                        {
                            newRating.result = LOSS_VALUE;
                        }
                        results.Add(newRating);
                    }
                }

                // With no eligible opponents the player's rating, deviation, volatility and games
                // played are left untouched and nothing is saved.
                if(results.Count > 0)
                {
                    if(debug)
                    {
                        Debug.LogFormat("PlayerRatingManager::ApplyRatingChanges - Player {0} will be rated against {1} other players.",orderedPlayerIDs[i].playerSteamID,results.Count);
                    }
                    AdjustPlayerRating(orderedPlayerIDs[i].playerSteamID, results, season, playerStartingRatingsInG2);
                    // Saves straight after each adjustment, so one save is issued per rated
                    // player.
                    SavePlayerSeasonDataAsync(cachedPlayerSeasonData[orderedPlayerIDs[i].playerSteamID]);
                }
                else
                {
                    if(debug)
                    {
                        Debug.LogFormat("PlayerRatingManager::ApplyRatingChanges - Player {0} had no other players to be rated against. Rating will remain unchanged.",orderedPlayerIDs[i].playerSteamID);
                    }
                }
            }
        }

        public void PenalisePlayerDisconnectingDuringGame(ulong playerSteamID)
        {
           
        }

        ////private functions
        private void LoadPlayerSeasonDataCallback(ulong playerSteamID, AmazonDynamoDBResult<PlayerSeasonData> result)
        {
            // On failure nothing is cached and no event is raised, so the player cannot be rated
            // until a later load succeeds.
            if (result.Exception != null)
            {
                Debug.LogErrorFormat("PlayerRatingManager::LoadPlayerSeasonDataCallback - Failed to get data for Steam player {0}. Exception: {1}",playerSteamID,result.Exception.Message);
                return;
            }
            
            PlayerSeasonData seasonData;
            // A missing row is not an error: a new record with empty Seasons is created for the
            // player and cached.
            if (result.Result == null)
            {
                if(debug)
                {
                    Debug.LogFormat("PlayerRatingManager::LoadPlayerSeasonDataCallback - No data exists for Steam player {0}. Creating new data.",playerSteamID);
                }
                seasonData = new PlayerSeasonData();
                seasonData.PlayerID = playerSteamID.ToString();
                seasonData.Seasons = new Seasons();
            }
            else
            {
                if(debug)
                {
                    Debug.LogFormat("PlayerRatingManager::LoadPlayerSeasonDataCallback - season data exists for Steam player {0}.",playerSteamID);
                }
                seasonData = result.Result;
            }

            // If two loads overlap, the earlier callback fills the cache and the later one logs
            // this error and overwrites it with its own result.
            if(!cachedPlayerSeasonData.ContainsKey(playerSteamID))
            {
                cachedPlayerSeasonData.Add(playerSteamID,seasonData);
            }
            else
            {
                Debug.LogErrorFormat("PlayerRatingManager::LoadPlayerSeasonDataCallback - season data for Steam player {0} already existed in the cache! Did LoadPlayerSeasonDataAsync get called multiple times in a row?",playerSteamID);
                cachedPlayerSeasonData[playerSteamID] = seasonData;
            }

            //#D-04805 on load event of ratings
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent<ulong, PlayerSeasonData>(Events.GetEventIDString(EventID.PlayerSeasonDataFetched), playerSteamID, seasonData);
        }

        private void SavePlayerSeasonDataCallback(ulong playerSteamID, AmazonDynamoDBResult result)
        {
            if (result.Exception != null)
            {
                Debug.LogErrorFormat("PlayerRatingManager::SavePlayerSeasonDataCallback - Failed to save season data for Steam player {0}: {1}",playerSteamID,result.Exception.Message);
                return;
            }
            else
            {
                if(debug)
                {
                    Debug.LogFormat("PlayerRatingManager::SavePlayerSeasonDataCallback - season data successfully saved for Steam player {0}.",playerSteamID);
                }
            }
        }

        /// <summary>
        /// Despite the parameter names, ApplyRatingChanges passes the player at the earlier list
        /// position first. Returns false whenever either player's lobby data can't be found.
        /// </summary>
        private bool ShouldRatePlayers(ulong winnerSteamID, ulong loserSteamID)
        {
            if(LobbyNetworkManager.Instance == null)
            {
                Debug.LogError("PlayerRatingManager::ShouldRatePlayers - No LobbyNetworkManager!");
                return false;
            }
            LobbyPlayerData winnerData = LobbyNetworkManager.Instance.GetPlayerDataForSteamID(winnerSteamID);
            if(winnerData==null)
            {
                Debug.LogErrorFormat("PlayerRatingManager::ShouldRatePlayers - No LobbyPlayerData for {0}!",winnerSteamID);
                return false;
            }
            LobbyPlayerData loserData = LobbyNetworkManager.Instance.GetPlayerDataForSteamID(loserSteamID);
            if(loserData==null)
            {
                Debug.LogErrorFormat("PlayerRatingManager::ShouldRatePlayers - No LobbyPlayerData for {0}!",loserSteamID);
                return false;
            }

            // GameTimeRemainingOnJoin is the clock time left when the player joined, so a smaller
            // value means a later join.
            float winnerTimeOnJoin = winnerData.GameTimeRemainingOnJoin;
            // With the default settings of 120s and 30s: either value below 120 gives false; first
            // 200 and second 300 gives true, as the first joined later; first 300 and second 250
            // gives false, as the gap of 50 exceeds 30; first 300 and second 280 gives true.
            float loserTimeOnJoin = loserData.GameTimeRemainingOnJoin;

            //first, stop rating if either player stayed in the game for less than the designer-defined "minimum game-time for rating" setting.
            if(winnerTimeOnJoin < minGameTimeForRating || loserTimeOnJoin < minGameTimeForRating)
            {
                if(debug)
                {
                    Debug.LogFormat("PlayerRatingManager::ShouldRatePlayers - will not rate {0} vs {1} as at least one player was present for less than the min time ({2}s), times were {3}s and {4}s",winnerSteamID,loserSteamID,minGameTimeForRating,winnerTimeOnJoin,loserTimeOnJoin);
                }
                return false;
            }

            //second, always rate if the winner joined later.
            if(winnerTimeOnJoin < loserTimeOnJoin)
            {
                if(debug)
                {
                    Debug.LogFormat("PlayerRatingManager::ShouldRatePlayers - will rate {0} vs {1} as the winner was present for less time ({2}) than the loser ({3}).",winnerSteamID,loserSteamID,winnerTimeOnJoin,loserTimeOnJoin);
                }
                return true;
            }

            //third, only rate if the time-discrepancy is less than the required amount
            if(Mathf.Abs(winnerTimeOnJoin-loserTimeOnJoin) > joinTimeDiscrepancyForRating)
            {
                if(debug)
                {
                    Debug.LogFormat("PlayerRatingManager::ShouldRatePlayers - will not rate {0} vs {1} as the time discrepancy was more than {2}s, times were {3}s and {4}s",winnerSteamID,loserSteamID,joinTimeDiscrepancyForRating,winnerTimeOnJoin,loserTimeOnJoin);
                }
                return false;
            }
            //else, rate
            return true;
        }

        /// <summary>
        /// One pairwise result: the opponent's ID, used to find their pre-game snapshot, and the
        /// WIN, DRAW or LOSS value.
        /// </summary>
        private struct ResultToRate
        {
            public UInt64 opposingPlayerID;
	        public float result;
        }
        /// <summary>
        /// Runs one Glicko-2 rating period for one player. The player's own values come from the
        /// cache, which is unchanged at this point, while opponents' values come from the pre-game
        /// snapshots. The cached season data is overwritten with the new rating, deviation and
        /// volatility, and GamesPlayed goes up by one.
        /// </summary>
        private void AdjustPlayerRating(UInt64 playerToRateID, List<ResultToRate> results, int seasonNum, Dictionary<ulong,SeasonData> originalRatingsInG2)
        {
            var playerData = cachedPlayerSeasonData[playerToRateID];
	        var currentSeasonData = playerData.Seasons.GetSeasonData(seasonNum);

	        // Converts to the internal scale by removing the 1500 centre and then scaling,
	        // matching how the snapshots were built.
	        float rating 	= ((float)currentSeasonData.Rating - INITIAL_RATING) * GLICKO_TO_GLICKO2;
	        float deviation = (float)currentSeasonData.RatingDeviation * GLICKO_TO_GLICKO2;
	
	        float v = 0;//estimated variance
	        float delta = 0;//estimated improvement

	        // v gathers g² · E · (1 - E) over all opponents and delta gathers g · (s - E).
	        // Example: one opponent at the same rating with deviation 0 gives g = 1 and E = 0.5,
	        // so v gets 0.25 and a win adds 0.5 to delta.
	        for(int i = 0; i < results.Count; ++i)
	        {
                //note - we use the form of this player's rating - and their opponents - *before* either were changed by any of the 7 ratings recently processed!
                UInt64 oppID = results[i].opposingPlayerID;
                var g = GlickoEq1(originalRatingsInG2[oppID].RatingDeviation);
                var e = GlickoEq2(rating, originalRatingsInG2[oppID].Rating, originalRatingsInG2[oppID].RatingDeviation);
		        v += ( (g*g) * e * (1.0f - e) );
		        delta += ( g * ( results[i].result - e ));
	        }

	        // v becomes the estimated variance, and delta is scaled by it; in the example above v
	        // = 4 and delta = 2.
	        v = 1.0f / v;
	        delta *= v;

	        // The new volatility must be known before the deviation update, which widens the old
	        // deviation by it.
	        float newVolatility = CalculateNewVolatility(currentSeasonData.Volatility, deviation, v, delta);

	        // The pre-period deviation is sqrt(φ² + σ'²). The new deviation is then 1 / sqrt(1/φ*²
	        // + 1/v), so more or closer-matched opponents give a smaller v and therefore a tighter
	        // deviation.
	        float tmpDeviation = Mathf.Sqrt( (deviation * deviation) + (newVolatility * newVolatility));
	        float newDeviation = 1.0f / ((tmpDeviation*tmpDeviation ));
	        newDeviation += (1.0f / v);
	        newDeviation = 1.0f / Mathf.Sqrt(newDeviation);
   
	        // delta / v recovers the plain sum of g · (s - E), and scaling by the new deviation
	        // squared gives the rating step on the internal scale.
	        float newRating = (delta / v);
	        newRating *= (newDeviation * newDeviation);
	        newRating += rating;
	        // Converts back to the stored scale; rating and deviation are both scaled, and the
	        // rating also gets the 1500 centre added back.
	        newRating = (GLICKO2_TO_GLICKO * newRating) + INITIAL_RATING;	
	        newDeviation *= (GLICKO2_TO_GLICKO);

            if(debug)
            {
                Debug.LogFormat("Player {0}'s rating is changing from {1} to {2}, deviation from {3} to {4} and volatility from {5} to {6}.",playerToRateID,currentSeasonData.Rating,newRating,currentSeasonData.RatingDeviation,newDeviation,currentSeasonData.Volatility,newVolatility);
            }
            currentSeasonData.Rating 			= newRating;
	        currentSeasonData.RatingDeviation 	= newDeviation;
	        currentSeasonData.Volatility		= newVolatility;
            currentSeasonData.GamesPlayed++;
	    }


        /// <summary>
        /// Glicko-2 g(φ) = 1 / sqrt(1 + 3φ²/π²). It is 1 for a deviation of 0 and drops towards 0
        /// as the deviation grows, which weakens the weight of uncertain opponents.
        /// </summary>
        private float GlickoEq1(float inVal)
        {
            float result = 1.0f + ((3.0f * inVal * inVal) / (Mathf.PI * Mathf.PI));
            result = Mathf.Sqrt(result);
            return 1.0f / result;
        }

        /// <summary>
        /// Expected score against the opponent, 1 / (1 + exp(-g(φj)(μ - μj))); equal ratings give
        /// 0.5, and the value rises towards 1 as the player's rating exceeds the opponent's.
        /// </summary>
        private float GlickoEq2(float rating, float oppRating, float oppDeviation)
        {
            float result = (-1.0f) * GlickoEq1(oppDeviation) * (rating - oppRating);
            result = 1.0f + Mathf.Exp(result);
            return 1.0f / result;
        }

        /// <summary>
        /// The function whose root gives the new log-variance: inVal is a candidate x = ln(σ²) and
        /// a is ln(σ₀²). The first term comes from the game results and the second pulls x back
        /// towards a, with strength set by the system constant.
        /// </summary>
        private float GlickoEq3(float inVal, float startingVolatility, float ratingDeviation, float v, float delta, float a) {
            float ex = Mathf.Exp(inVal);
            float beeSquared = ratingDeviation * ratingDeviation + v + ex;
            float result = (ex * (delta * delta - ratingDeviation * ratingDeviation - v - ex)) / (2.0f * beeSquared * beeSquared);
            result -= (inVal - a) / (RATING_SYSTEM_CONSTANT * RATING_SYSTEM_CONSTANT);
            return result;
        }
        /// <summary>
        /// Solves for the new volatility with a bracketed false-position search that halves fA when
        /// the root stays on the same side. Both loops have iteration caps, and hitting either one
        /// returns the starting volatility unchanged.
        /// </summary>
        private float CalculateNewVolatility(float startingVolatility, float ratingDeviation, float v, float delta)
        {
            float aLow;
            float aHigh;
            float currentVolatility;

            // The search runs in log-variance space; currentVolatility holds ln(σ²) rather than a
            // volatility until the final conversion.
            aLow = Mathf.Log(startingVolatility * startingVolatility);
            currentVolatility = aLow;
            // When delta² exceeds φ² + v, the upper bracket end is taken directly from the log of
            // that excess; otherwise the bracket is found by stepping down from aLow.
            if(delta * delta > ratingDeviation * ratingDeviation + v)
            {
                aHigh = Mathf.Log(delta * delta - ratingDeviation * ratingDeviation - v);
            }
            else
            {
                float subIter = 1.0f;
                // Steps down by multiples of the constant until f turns non-negative, giving a
                // bracket end on the opposite side of the root from aLow.
                while(GlickoEq3(aLow - (subIter * RATING_SYSTEM_CONSTANT), startingVolatility, ratingDeviation, v, delta, aLow) < 0.0f)
                {
                    subIter++;
                    // After 49 steps the search gives up and keeps the old volatility.
                    if(subIter >= 50.0f)
                    {
                        Debug.LogErrorFormat("PlayerRatingManager::CalculateNewVolatility - First loop exceeded backup iterator count ({0}), probably some maths that's wrong in here. {1}/{2}/{3}/{4}", subIter, startingVolatility, ratingDeviation, v, delta);
                        return startingVolatility;
                    }
                }
                aHigh = aLow - subIter * RATING_SYSTEM_CONSTANT;
            }

            float fA = GlickoEq3(currentVolatility, startingVolatility, ratingDeviation, v, delta, aLow);
            float fB = GlickoEq3(aHigh, startingVolatility, ratingDeviation, v, delta, aLow);

            int backupCounter = 0;
            // The loop ends when the two bracket ends are within the tolerance; the root then sits
            // at currentVolatility.
            while(Mathf.Abs(aHigh-currentVolatility) > CONVERGANCE_TOLERANCE)
            {
                // False-position step: the point where the straight line through (A, fA) and (B,
                // fB) crosses zero.
                float aC = currentVolatility + (currentVolatility - aHigh) * fA / (fB - fA);
                float fC = GlickoEq3(aC, startingVolatility, ratingDeviation, v, delta, aLow);

                // A sign change between fC and fB means the root lies between them, so the old B
                // becomes the new A. Otherwise the retained fA is halved, which keeps the method
                // from stalling on one side.
                if(fC * fB < 0.0f)
                {
                    currentVolatility = aHigh;
                    fA = fB;
                }
                else
                {
                    fA /= 2.0f;
                }

                aHigh = aC;
                fB = fC;
                ++backupCounter;

                // After 1000 steps the solver gives up and keeps the old volatility.
                if(backupCounter >= 1000)
                {
                    Debug.LogErrorFormat("PlayerRatingManager::CalculateNewVolatility - Second loop exceeded backup iterator count ({0}), probably some maths that's wrong in here. {1}/{2}/{3}/{4}", backupCounter,startingVolatility, ratingDeviation, v, delta);
                    return startingVolatility;
                }
            }

            // Converts the converged log-variance back to a volatility: σ' = exp(x/2).
            return Mathf.Exp(currentVolatility / 2.0f);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Amazon.DynamoDBv2.DocumentModel;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Ratings;
using UnityEngine;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Player = ProjectX.Ratings.PlayerRatingManager.SteamPlayerAndScore;

/// <summary>
/// K. Season ratings: load/save through the local DynamoDB server (dynalite, started by .ci/run), the Glicko-2
/// update after a match, who gets rated, the region choice and the storage format.
/// </summary>
public class RatingsTests : GameTest
{
    [Fact]
    public void A_match_result_is_rated_saved_and_loaded_back_from_dynalite()
    {
        PlayerRatingManager ratings = BootRatings(season: 1);
        ulong winner = NewSteamID(), loser = NewSteamID();
        Lobby((winner, 300f), (loser, 290f));
        Load(ratings, winner, loser);
        // Neither player has a record yet: each gets a new, empty one.
        Assert.Equal(winner.ToString(), ratings.GetCachedPlayerSeasonData(winner).PlayerID);
        Assert.Empty(ratings.GetCachedPlayerSeasonData(loser).Seasons.SeasonData);

        ratings.ApplyRatingChanges(new List<Player> { new Player { playerSteamID = winner, score = 5 }, new Player { playerSteamID = loser, score = 1 } }, ratings.ActiveSeason);
        WaitForSaves(winner, loser);
        SeasonData won = ratings.GetCachedPlayerSeasonData(winner).Seasons.GetSeasonData(1);
        SeasonData lost = ratings.GetCachedPlayerSeasonData(loser).Seasons.GetSeasonData(1);

        ratings.LoadPlayerSeasonDataAsync(winner);
        Assert.Null(ratings.GetCachedPlayerSeasonData(winner)); // the old entry is dropped until the fetch returns
        ratings.ClearAllCachedPlayerSeasonData();
        Load(ratings, loser);
        FramesUntil(() => ratings.GetCachedPlayerSeasonData(winner) != null, "the winner's reload");

        foreach (var (before, id) in new[] { (won, winner), (lost, loser) })
        {
            SeasonData loaded = ratings.GetCachedPlayerSeasonData(id).Seasons.GetSeasonData(1);
            Assert.NotSame(before, loaded);
            Assert.Equal(before.Rating, loaded.Rating, 0.001f);
            Assert.Equal(before.RatingDeviation, loaded.RatingDeviation, 0.001f);
            Assert.Equal(before.Volatility, loaded.Volatility, 0.000001f);
            Assert.Equal(1, loaded.GamesPlayed);
        }
        Assert.True(won.Rating > PlayerRatingManager.INITIAL_RATING && lost.Rating < PlayerRatingManager.INITIAL_RATING);
        Assert.True(won.RatingDeviation < PlayerRatingManager.INITIAL_RATING_DEVIATION);
    }

    [Fact]
    public void The_glicko2_update_gives_glickmans_worked_example()
    {
        // Glickman, "Example of the Glicko-2 system": a 1500/200 player beats 1400/30, loses to 1550/100 and
        // 1700/300 -> 1464.06 / 151.52 / 0.05999. The example rounds its steps to 4 decimals (mu' = -0.2069), so
        // the exact figures sit up to 0.01 below the printed ones. It uses tau 0.5, the game 0.7: tau only enters
        // the volatility solve, where it moves sigma' by ~4e-6 and the rating and deviation by less than 0.0001.
        PlayerRatingManager ratings = BootRatings(season: 2);
        ulong me = NewSteamID(), o1 = NewSteamID(), o2 = NewSteamID(), o3 = NewSteamID(), unknown = NewSteamID();
        Lobby((me, 300f), (o1, 300f), (o2, 300f), (o3, 300f));
        Load(ratings, me, o1, o2, o3);
        foreach (var (id, rating, rd) in new[] { (me, 1500f, 200f), (o1, 1400f, 30f), (o2, 1550f, 100f), (o3, 1700f, 300f) })
        {
            Seasons seasons = ratings.GetCachedPlayerSeasonData(id).Seasons;
            seasons.AddNewSeasonData(2);
            seasons.GetSeasonData(2).Rating = rating;
            seasons.GetSeasonData(2).RatingDeviation = rd;
        }

        // o3 and o2 are rated first: "me" must still be rated against their pre-match values.
        var players = new List<Player>
        {
            new Player { playerSteamID = o3, score = 4 }, new Player { playerSteamID = o2, score = 3 },
            new Player { playerSteamID = unknown, score = 3 }, new Player { playerSteamID = me, score = 2 },
            new Player { playerSteamID = o1, score = 1 },
        };
        ratings.ApplyRatingChanges(players, 2);
        WaitForSaves(me, o1, o2, o3);

        // A player with no cached data is logged and taken out of the caller's list.
        Assert.Equal(4, players.Count);
        Assert.Contains($"PlayerRatingManager::ApplyRatingChanges - cannot apply rating changes for Steam player {unknown} as we have no cached data for them!", Log);
        SeasonData result = ratings.GetCachedPlayerSeasonData(me).Seasons.GetSeasonData(2);
        Assert.Equal(1464.06f, result.Rating, 0.02f);
        Assert.Equal(151.52f, result.RatingDeviation, 0.01f);
        Assert.Equal(0.05999f, result.Volatility, 0.00001f);
        Assert.Equal(1, result.GamesPlayed);
    }

    [Fact]
    public void A_pair_is_rated_only_if_both_stayed_long_enough_and_joined_close_together()
    {
        PlayerRatingManager ratings = Create<PlayerRatingManager>();
        Lobby((1, 300f), (2, 250f), (3, 280f), (4, 100f));
        MethodInfo shouldRate = typeof(PlayerRatingManager).GetMethod("ShouldRatePlayers", BindingFlags.Instance | BindingFlags.NonPublic);
        bool Rated(ulong winner, ulong loser) => (bool)shouldRate.Invoke(ratings, new object[] { winner, loser });

        Assert.True(Rated(1, 3));   // 20 s apart
        Assert.False(Rated(1, 2));  // 50 s apart, and the winner joined first
        Assert.True(Rated(2, 1));   // a winner who joined later is always rated
        Assert.False(Rated(1, 4));  // one was there for less than 120 s
        Assert.False(Rated(4, 1));
        Assert.False(Rated(1, 99)); // not in the lobby
    }

    [Fact]
    public void The_region_from_game_config_is_used_only_when_it_has_an_identity_pool()
    {
        Directory.CreateDirectory(Application.dataPath);
        File.WriteAllLines(Path.Combine(Application.dataPath, "..", "game_config.txt"), new[] { "region", "eu-west-1" });
        Create<GameConfig>();
        Frames(1);

        AWSConnectionManager listed = Create<AWSConnectionManager>(null, ("availableRegions", Regions("us-east-1", "eu-west-1")));
        AWSConnectionManager unlisted = Create<AWSConnectionManager>(null, ("availableRegions", Regions("us-east-1")));

        Assert.Equal("eu-west-1", listed.ChosenRegion);
        Assert.Equal("us-east-1", unlisted.ChosenRegion);
        Assert.Contains("Region set in game_config.txt (eu-west-1) is not valid.", Log);
    }

    [Fact]
    public void Seasons_are_stored_as_invariant_text_and_read_back()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma would break the ',' fields
        try
        {
            var seasons = new Seasons();
            seasons.AddNewSeasonData(1);
            seasons.AddNewSeasonData(2);
            SeasonData s2 = seasons.GetSeasonData(2);
            s2.Rating = 1620.5f; s2.RatingDeviation = 80f; s2.Volatility = 0.059f; s2.GamesPlayed = 12;
            var converter = new SeasonsConverter();

            DynamoDBEntry entry = converter.ToEntry(seasons);
            Assert.Equal("1,1500,350,0.06,0|2,1620.5,80,0.059,12", entry.AsString());
            var back = (Seasons)converter.FromEntry(entry);
            Assert.Equal(1620.5f, back.GetSeasonData(2).Rating);
            Assert.Equal(entry.AsString(), converter.ToEntry(back).AsString());

            // A season that does not parse is dropped and the rest kept; a wrong field count fails the load.
            var partial = (Seasons)converter.FromEntry(new Primitive("1,x,350,0.06,0|2,1620.5,80,0.059,12"));
            Assert.Equal(2, Assert.Single(partial.SeasonData).SeasonNumber);
            Assert.Contains(Log, l => l.StartsWith("Failed to parse season data."));
            Assert.Throws<ArgumentOutOfRangeException>(() => converter.FromEntry(new Primitive("1,1500,350,0.06")));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // ---- helpers ----

    static readonly System.Random s_Random = new System.Random();

    // Random ids, so a record left by an earlier run on the same server never answers for a new player.
    static ulong NewSteamID() => 76561197960265728UL + (ulong)s_Random.NextInt64(1, 1L << 40);

    /// <summary>The boot scene's AWSConnectionManager (one identity pool for the default region) and PlayerRatingManager.</summary>
    PlayerRatingManager BootRatings(int season)
    {
        Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB")),
            "AWS_ENDPOINT_URL_DYNAMODB is not set: the rating tests need the local DynamoDB server (dynalite) that .ci/run starts on 127.0.0.1.");
        Create<AWSConnectionManager>(null, ("availableRegions", Regions("us-east-1")));
        return Create<PlayerRatingManager>(null, ("DefaultSeason", season), ("debug", true));
    }

    static object Regions(params string[] regions)
    {
        Type entryType = typeof(AWSConnectionManager).GetNestedType("RegionAndIdentityPool", BindingFlags.NonPublic);
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(entryType));
        foreach (string region in regions)
        {
            object entry = Activator.CreateInstance(entryType);
            entryType.GetField("PoolRegion").SetValue(entry, region);
            entryType.GetField("IdentityPoolID").SetValue(entry, region + ":local-pool");
            list.Add(entry);
        }
        return list;
    }

    /// <summary>The lobby as the server holds it: each player's Steam id and the game time left when they joined.</summary>
    static void Lobby(params (ulong steamID, float timeLeftOnJoin)[] players)
    {
        Create<LobbyNetworkManager>();
        foreach (var (steamID, timeLeft) in players)
            Create<LobbyPlayerData>(null, ("playerSteamID", steamID), ("gameTimeRemainingOnJoin", timeLeft));
        Frames(1);
    }

    void Load(PlayerRatingManager ratings, params ulong[] ids)
    {
        var fetched = new HashSet<ulong>();
        Action<ulong, PlayerSeasonData> onFetched = (id, data) => fetched.Add(id);
        string evt = Events.GetEventIDString(EventID.PlayerSeasonDataFetched);
        EventHandler.RegisterEvent(evt, onFetched);
        try
        {
            foreach (ulong id in ids) ratings.LoadPlayerSeasonDataAsync(id);
            FramesUntil(() => fetched.IsSupersetOf(ids), "PlayerSeasonDataFetched");
        }
        finally { EventHandler.UnregisterEvent(evt, onFetched); }
        foreach (ulong id in ids) Assert.NotNull(ratings.GetCachedPlayerSeasonData(id));
    }

    void WaitForSaves(params ulong[] ids) => FramesUntil(() => Array.TrueForAll(ids, id =>
        Log.Contains($"PlayerRatingManager::SavePlayerSeasonDataCallback - season data successfully saved for Steam player {id}.")), "the saves");

    void FramesUntil(Func<bool> done, string what)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            string failure = Log.Find(l => l.Contains("Failed to"));
            Assert.True(failure == null, failure);
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "Gave up waiting for " + what + " after 30 s.");
            Frames(1);
            Thread.Sleep(5);
        }
    }
}

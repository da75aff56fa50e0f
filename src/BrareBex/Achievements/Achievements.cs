/*
 * Declares the keys for tracked statistics, the trigger ids and the achievement ids, plus the
 * interface a backend implements to initialise, fetch, store and reset statistics and to unlock
 * achievements. Statistics, Triggers and Achievements each start with None at zero, so an unset
 * field of any of them reads as None. GetCurrentStatistics returns nothing, so within this
 * interface its outcome shows only through the RequestedStatistics and StatisticsValid flags.
 */
namespace BrareBex.Achievements
{
using System.Collections.Generic;

/// <summary>
/// Values count up from None at 0 in declaration order. Skins 4 and 5 of each character sit at the
/// end, after total_favour_tracker: played_admiral_skin0 is 30 and played_admiral_skin3 is 33, but
/// played_admiral_skin4 is 75. A skin's key therefore can't be found by adding the skin number to
/// skin0. If these numbers are stored anywhere, new keys must go at the end to keep existing
/// values.
/// </summary>
public enum Statistics
{
	None,
	ability_counter,
	ability_disguise,
	ability_disguise_used,
	ability_flash,
	ability_humiliate,
	ability_reveal,
	ability_selected_counter,
	ability_selected_disguise,
	ability_selected_flash,
	ability_selected_humiliate,
	ability_selected_reveal,
	date_last_play,
	date_last_win,
	game_played,
	game_win,
	game_win_admiral,
	game_win_assassin,
	game_win_brute,
	game_win_dodger,
	game_win_doxy,
	game_win_duchess,
	game_win_prince,
	game_win_tracker,
	kills_hunter,
	kills_quarry,
	kills_quarry_ability,
	kills_quarry_exposed,
	kills_quarry_killstreak,
	kills_quarry_vignette,
	played_admiral_skin0,
	played_admiral_skin1,
	played_admiral_skin2,
	played_admiral_skin3,
	played_assassin_skin0,
	played_assassin_skin1,
	played_assassin_skin2,
	played_assassin_skin3,
	played_brute_skin0,
	played_brute_skin1,
	played_brute_skin2,
	played_brute_skin3,
	played_dodger_skin0,
	played_dodger_skin1,
	played_dodger_skin2,
	played_dodger_skin3,
	played_doxy_skin0,
	played_doxy_skin1,
	played_doxy_skin2,
	played_doxy_skin3,
	played_duchess_skin0,
	played_duchess_skin1,
	played_duchess_skin2,
	played_duchess_skin3,
	played_prince_skin0,
	played_prince_skin1,
	played_prince_skin2,
	played_prince_skin3,
	played_tracker_skin0,
	played_tracker_skin1,
	played_tracker_skin2,
	played_tracker_skin3,
	player_xp,
	seconds_in_vignette,
	total_favour,
	vignette_eat,
	game_started,
	total_favour_admiral,
	total_favour_assassin,
	total_favour_brute,
	total_favour_dodger,
	total_favour_doxy,
	total_favour_duchess,
	total_favour_prince,
	total_favour_tracker,
	played_admiral_skin4,
	played_admiral_skin5,
	played_assassin_skin4,
	played_assassin_skin5,
	played_brute_skin4,
	played_brute_skin5,
	played_dodger_skin4,
	played_dodger_skin5,
	played_doxy_skin4,
	played_doxy_skin5,
	played_duchess_skin4,
	played_duchess_skin5,
	played_prince_skin4,
	played_prince_skin5,
	played_tracker_skin4,
	played_tracker_skin5,
}

/// <summary>
/// None is 0. Skin unlocks here run from 1 to 3 for each of the eight characters, while Statistics
/// tracks played skins 0 to 5.
/// </summary>
public enum Triggers
{
	None,
	Win1Game,
	Win100Games,
	Kill25Quarries,
	Kill250Quarries,
	Kill1000Quarries,
	Kill25Hunters,
	Kill250Hunters,
	Kill1000Hunters,
	Counter100Times,
	Flash100Times,
	Humiliate100Times,
	Disguise100Times,
	Reveal100Times,
	WinAdmiral1Game,
	WinAssassin1Game,
	WinBrute1Game,
	WinDodger1Game,
	WinDoxy1Game,
	WinDuchess1Game,
	WinPrince1Game,
	WinTracker1Game,
	VignetteEat1897Pies,
	UnlockSkinAdmiral1,
	UnlockSkinAdmiral2,
	UnlockSkinAdmiral3,
	UnlockSkinAssassin1,
	UnlockSkinAssassin2,
	UnlockSkinAssassin3,
	UnlockSkinBrute1,
	UnlockSkinBrute2,
	UnlockSkinBrute3,
	UnlockSkinDodger1,
	UnlockSkinDodger2,
	UnlockSkinDodger3,
	UnlockSkinDoxy1,
	UnlockSkinDoxy2,
	UnlockSkinDoxy3,
	UnlockSkinDuchess1,
	UnlockSkinDuchess2,
	UnlockSkinDuchess3,
	UnlockSkinPrince1,
	UnlockSkinPrince2,
	UnlockSkinPrince3,
	UnlockSkinTracker1,
	UnlockSkinTracker2,
	UnlockSkinTracker3,
}

/// <summary>
/// None is 0, and each of the eight characters has three FAVOUR tiers. Inside this namespace the
/// plain name Achievements refers to this enum.
/// </summary>
public enum Achievements
{
	None,
	ABILITY_COUNTER_100,
	ABILITY_COUNTER_NEARBYGUARD,
	ABILITY_DISGUISE_100,
	KILL_QUARRY_REVEALED,
	ABILITY_FLASH_100,
	ABILITY_HUMILIATE_100,
	ABILITY_HUMILIATE_NEARBYHUNTER,
	ABILITY_REVEAL_100,
	KILL_HUNTER_25,
	KILL_HUNTER_250,
	KILL_HUNTER_2500,
	KILL_QUARRY_25,
	KILL_QUARRY_250,
	KILL_QUARRY_2500,
	KILL_QUARRY_MAXBONUS,
	VIGNETTE_EAT_1897,
	WIN_GAME,
	WIN_GAME_100,
	WIN_GAME_ALLARCHETYPES,
	WIN_GAME_NODEATHS,
	FAVOUR_ADMIRAL_1,
	FAVOUR_ADMIRAL_2,
	FAVOUR_ADMIRAL_3,
	FAVOUR_ASSASSIN_1,
	FAVOUR_ASSASSIN_2,
	FAVOUR_ASSASSIN_3,
	FAVOUR_BRUTE_1,
	FAVOUR_BRUTE_2,
	FAVOUR_BRUTE_3,
	FAVOUR_DODGER_1,
	FAVOUR_DODGER_2,
	FAVOUR_DODGER_3,
	FAVOUR_DOXY_1,
	FAVOUR_DOXY_2,
	FAVOUR_DOXY_3,
	FAVOUR_DUCHESS_1,
	FAVOUR_DUCHESS_2,
	FAVOUR_DUCHESS_3,
	FAVOUR_PRINCE_1,
	FAVOUR_PRINCE_2,
	FAVOUR_PRINCE_3,
	FAVOUR_TRACKER_1,
	FAVOUR_TRACKER_2,
	FAVOUR_TRACKER_3,
}

public interface IAchievementsInterface
{
    /// <summary>
    /// The three status flags are get-only; SetStatisticsDirty is the only member here tied to one
    /// of them, and none clears it.
    /// </summary>
    bool StatisticsDirty { get; }
    void SetStatisticsDirty();
    bool RequestedStatistics { get; }
    bool StatisticsValid { get; }


    void Initialise();

    /// <summary>Check if the backend is initialised - reconfiguring it occasionally needs certain conditions to be present.</summary>
    /// <returns>OK to do things - yes/no</returns>
    bool CheckIfBackendInitialised();

    /// <summary>
    /// Statistic is a type separate from the Statistics key enum above.
    /// </summary>
    void StoreStatistics( List<Statistic> statistics);

    void GetCurrentStatistics();

    /// <summary>
    /// Achievement is a type separate from the Achievements id enum above.
    /// </summary>
    void UnlockAchievement(Achievement achievement);
    void ResetAllStats(bool achievementsToo);
}

} // end BrareBex.Achievements

/*
 * Kinds of message shown during a match, numbered implicitly from StartGame at 0 to LostHunter at
 * 37, 38 in all, with no TOTAL member. Connection messages such as ClientDetailsMessage (11) sit
 * among game events, so values are not grouped by purpose. If these numbers travel as integers,
 * new kinds must go at the end.
 */
namespace ProjectX
{
    public enum NetworkMessageType
    {
        StartGame,
        EndGame,
        QuarryFoundClue,
        HunterFoundClue,
        NewQuarry,
        NewHunter,
        NewWhim,
        QuarryKill,
        InnocentKill,
        KilledByHunter,
        FoundClue,
        ClientDetailsMessage,
        ConnectionConfirmation,
        HonourWarning,
        HonourRejoinWarning,
        KilledByQuarry,
        KilledInnocently,
        GameIntro,
        HunterKill,
        InnocentKillSelfDefence,
        LostQuarryKilled,
        LostQuarryLeft,
        LostHunterLeft,
        RoundEnd60,
        RoundEnd10,
        PickedUpWeapon,
        RFKChanged,
        ReceivedWeapon,
        Humiliate,
        ArrestedDuringAttack,
        GameOver,
        BeenCountered,
        ArrestedDuringHumiliation,
        ArrestedPreAttack,
        AttemptedInnocentKill,
        BeenCounteredByQuarry,
        BeenCounteredByHunter,
        LostHunter,
    }
}

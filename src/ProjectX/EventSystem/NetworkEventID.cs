using Rewired;
using UnityEngine;

namespace ProjectX.EventSystem
{
    /// <summary>
    /// Identifying tags for event to be fired through the Network quickfire or normal event queue before being networked
    /// </summary>
    public enum NetworkEventID
    {
        //
        // Game Messages
        //
        GameInitialCountdown = 48,	// Server's initial countdown
        /// <summary>
        /// The numbers count up from the explicit 48 above, so GameStarted is 49 and GenericMessage
        /// ends at 65. No member is zero, so default(NetworkEventID) has no name.
        /// </summary>
        GameStarted,			// Server Game started
        GameCompleted,          // Server Game completed

        //
        // Managers
        //
        RewardManagerData,      // Clients respond to rewardmanager data about XP / unlocks
        StatsManagerData,       // Clients respond to statsmanager data about statistcs
        ExposureManagerData,    // Clients respond to exposuremanager data about exposed players

        ClearExposedPlayers,    // Server tells client to clear exposed quarry/hunter
        /// <summary>
        /// RevealPlayer is 55 here. EventID has its own RevealPlayer with an unrelated value.
        /// </summary>
        RevealPlayer,          	// Server tells local player to reveal other player.
                                
        //
        // Messaging
        //
        NetworkMsgManagerMessage,
        NetworkMsgManagerIntMessage,
        NetworkMsgManagerKillMessage,

        // Data Transmission - this is a list of the data we will send:
        ClientDetailsMessage,		// send when connected to a server. data includes, player name, steamID, version, gameversion

        // Connection Confirm / Auth Integrity Check
        ConnectionConfirmation,
        EnableLocalPlayerInput,
        ClientBeginAuth,            // client sends its NNID + SteamID (if applicable)
        ServerFailAuth,             // server sends ticket benign or otherwise, so client knows how to proceed
        ServerPassAuth,             // server sends ticket benign or otherwise, so client knows how to proceed
        
        /// <summary>
        /// Add new IDs after this one. Inserting above it shifts every later number.
        /// </summary>
        GenericMessage,
        FreezeLocalPlayerInput,     // Server tells clients to stop the local player's input
        UnFreezeLocalPlayerInput,   // Server tells clients to give the local player's input back
        SetMovementStateNormal,     // Server tells clients to put the local player's movement back to normal
    }
}

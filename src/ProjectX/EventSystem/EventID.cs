using Rewired;
using UnityEngine;

namespace ProjectX.EventSystem
{
    /// <summary>
    /// Identifying tags for event to be fired through the event system
    /// </summary>
    public enum EventID
    {
        /// <summary>
        /// The explicit zero makes None the default EventID. Every later value is implicit, so
        /// inserting an ID shifts all the IDs after it. Anything that holds IDs as plain integers
        /// must be rebuilt along with this enum.
        /// </summary>
        None = 0,
        //
        // Player movement
        //
        Walking,                    // Quickfire, but realisticaly should be same as "start", "stop" equivalent
        FastWalking,                // Quickfire, but realisticaly should be same as "start", "stop" equivalent
        Running,                    // Quickfire, but realisticaly should be same as "start", "stop" equivalent
        RunningAudio,               // Quickfire, but realisticaly should be same as "start", "stop" equivalent
        Kill,                       // A player has been killed      (Arbitration: only server should raise)
        Riposte,                    // Quickfire
        PickupWeaponStarted,        // A weapon interactable has been activated
        PickupWeaponComplete,       // A weapon interactable has been collected
        Disguise,					// A player has been disguised with or without a reason

        StartVignette,              // Any player to a interactable is assigned by the world controller
        StopVignette,               // Any player to a interactable is assigned by the world controller

        ClueSearch,                 // Player is searching a clue interactable VignetteInteractable
        ClueFound,                  // Player has found a clue VignetteInteractable, Event data determines if it is a true clue or got taken (ClueFoundStatus)
        Whim,
        Idle,  

        ActorOverlap,               // Two player have met

        // NPC and Guard AI
        WantedStatusChanged,        // Guard state has become or no longer in 'wanted' status
        CautionStatusChanged,       // Caution state has changed

        UpdateGuardStatus,          // Do a query of the wanted status, for change of numbers
        GuardStatusChanged,         // Number of 'wanted' persons changed

        CautionTimerChanged,        // Game timer has changed index

        Arrested,                   // A player has been arrested / caught
        AwaitingArrest,             // A player is awaiting arrest and not able to take action

        /// <summary>
        /// This is separate from EnvironmentEventType.Corpse. The two enums are numbered
        /// independently, so casting between them does not match names.
        /// </summary>
        Corpse,

        /// <summary>
        /// These NPC movement IDs are distinct from Walking, FastWalking and Running. Listeners on
        /// the player IDs do not receive them.
        /// </summary>
        NPCWalking,
        NPCFastWalking,
        NPCRunning,
        NPCStartHullabaloo,     // starts a hullabaloo for an NPC
        NPCStopHullabaloo,      // stops an NPC's Hullabaloo
        NPCStartVignette,       // starts a NPC vignette
        NPCStopVignette,        // stops an NPC's Vignette

        // Utility
        ArrestedResolved,
        FadeUIUp,
        FadeUIDown,
        FadeUIReset,  // Returns the FadeUITween back to its default values & checks for restart

        UISceneGroupHidden,
        UISceneGroupShown,
        UIScenePanelShown,          // a new panel is needing to be shown on a scenegroup
        UIScenePanelHidden,         // the panel has got added to the addtothestack 
        /// <summary>
        /// StartTimer, StopTimer and TimerFinished are separate IDs. A listener on StopTimer does
        /// not hear TimerFinished.
        /// </summary>
        StartTimer,
        StopTimer,
        TimerFinished,
        //
        // Lobby
        //
        PlayerConnected,
        PlayerDisconnected,
        PlayerDataListChanged,
        PlayerNameSet,
        ReadyStateChanged,
        PlayerSteamIDSet,
        LobbyWaitingPlayersNumberChange,
        RequestStartGame,
        PlayerReadyToJoinGameInProgress,
        PlayerReadyToInitStats,

        //
        // Level Management
        //
        ChangeLevel,
        ChangeNextLevel,
        StartLevel,
        ServerStartLevel,
        PlayerStartLevel,
        /// <summary>
        /// This is distinct from LevelLoadedFromAssetBundle. Code that must react to any finished
        /// load has to subscribe to both.
        /// </summary>
        LevelLoaded,
        StartServer,
        StartClient,

        //
        // Stats
        //
        ScoreChanged,
        ScoreRemoved,
        KillsChanged,
        DeathsChanged,
        PingChanged,
        HunterStunsChanged,
        //
        // Network Manager Stuff
        //
        LevelChanged,
        ReceivedIntMessage,
        ReceivedEndGameRankMessage,
        ReceivedNetworkMessage,

        /// <summary>
        /// This is distinct from NetworkEventID.GameStarted and GameCompleted. The two enums are
        /// numbered independently.
        /// </summary>
        GameStart,
        GameEnd,
        SpawnAI,
        DeSpawnAI,
        KickFromServer,

        /// <summary>
        /// Success and failure are separate IDs. Code waiting on AssetBundleLoaded learns of a
        /// failed load only if it also listens for AssetBundleFailedToLoad.
        /// </summary>
        AssetBundleLoaded,
        AssetBundleFailedToLoad,

        ManifestAssetBundleLoaded,

        LevelLoadedFromAssetBundle,
        LevelFailedToLoadFromAssetBundle,

        CharactersLoaded,
        /// <summary>
        /// CharacterCreated and CharacterDestroyed are separate from the lobby IDs PlayerConnected
        /// and PlayerDisconnected.
        /// </summary>
        CharacterCreated,
        CharacterReset,
        CharacterPreDestroy,
        CharacterDestroyed,
        CharacterAttachmentsLoaded,
        /// <summary>
        /// Die, Kill and PlayerKilled are three separate IDs. Raising one does not notify listeners
        /// of the others.
        /// </summary>
        Die,

        PlayerKilled,

        AttackStarted,
        KillResolved,
        Attacked,
        AttackFinished,
        RiposteEnable,
        RiposteCooldownStart,
        NPCKilled,

        /// <summary>
        /// Stun, PlayerStunned and StunResolved are separate IDs, and so are the three Humiliation
        /// IDs below. Each needs its own listener.
        /// </summary>
        Stun,
        PlayerStunned,
        StunResolved,
        InnocentResolved,
        FailedAttackStart,
        FailedAttackFinish,
        HumiliationStarted,
        HumiliationStopped,
        HumiliationResolved,

        HasInteractable,

        ReassignClues,              // Reassign the clues to new interactables on world change
        UnassignClues,              // Remove all assigned clues
        InteractionChange,
        //
        // Interactables
        //
        PlayerSectorChange,
        InteractableAreaEnter,
        InteractableAreaExit,
        WeaponInteractable,

        RagdollAvailable,
        RagdollRemoved,
        ClientRagdollRemoved,

        /// <summary>
        /// Under IQuarryHunterData a hunter has at most one quarry, while a quarry can have many
        /// hunters. That is why one event is singular and the other plural.
        /// </summary>
        QuarryChanged,
        HuntersChanged,
        HunterWaitingForQuarry,
        RFKChanged,                 // sent when new RFK is set, used mainly for turning off target on previous RFK telling local player this was the one they were hunting. 
        LocalPlayerRFKChanged,
        RFKOpen,
        RFKClose,
        UpdateLocalPlayerPosition,      // When sending position from Server->Player, containing the playerID and new position
        UpdateLocalPlayerFaceDirection, // When sending facing direction from Server->Player, containing the playerID and vector direction
        UpdateLocalQuarryPosition,      // When sending position from Server->Hunter, containing the playerID, position, and facing direction of target
        AddLocalHunter,                 // When sending position from Server->Hunter, containing the playerID and new position
        UpdateLocalHunterPosition,      // When sending position from Server->Target about hunter, containing the playerID and new position
        RemoveLocalHunter,              // When sending position from Server->Hunter, containing the playerID and new position
        ShowHideQuarryLocatorMeter,     // Switches off for killed hunters, on for spawned hunters, based on playerId
        SetQuarryWaitTime,              // Sets the wait time for the quarry bar
        //
        // Weapon
        //
        LocalPlayerWeaponChanged,

        //
        // HUD
        //
        AddIndicator,
        RemoveIndicator,
        ClearIndicators,
        /// <summary>
        /// The Bot-prefixed IDs below are separate values, so a HUD listener on these IDs does not
        /// receive bot updates.
        /// </summary>
        SetLoadoutAbility,
        AbilityCanUseChanged,
        AbilityActivatedChanged,
        AbilityCooldownChanged,
        AbilityUseFailed,
        AbilityActivateRequested,
        AbilityActivateDenied,
        /// <summary>
        /// This shares its name with NetworkEventID.RevealPlayer but has a different enum and
        /// value. Convert between them by name, not by cast.
        /// </summary>
        RevealPlayer,
        HudFlashScreen,
        FlashVictimAbilityStarted,
        FlashVictimAbilityStopped,
        FlashAbilityStarted,
        FlashAbilityStopped,
        HudShow,
        HudHide,
        HudCautionHide,
        ShakeScreen,

        //
        // Player
        //
        Spawn,
        /// <summary>
        /// Hide and Show are general player IDs, separate from HudShow and HudHide.
        /// </summary>
        Hide,
        Show,
        Freeze,
        UnFreeze,
        OnRespawn,
        GuardSightOfPlayerChanged,

        // BOTS
        SetBotLoadoutAbility,
        BotAbilityCanUseChanged,
        BotAbilityActivatedChanged,
        BotFlashAttackActivated,
        ServerConfigSynced,     // server config has been sent (and maybe synced with bots)

        ClearScorePanel,
        ScorePanelReady,
        RequestPlayerNameUpdate,
        ShowHudScoreBoard,


        //
        // Hints + Transitions
        //
        ShowHint,
        HideHint,
        UIHintsActive,
        //
        // Vignettes
        //
        VignetteBecameClue,
        EventRemembered,
        //
        // Exposures and Environments
        ExposureValueChanged,               // when a player gets more or less exposed
        BotExposureValueChanged,            // when a bot gets more or less exposed
        ExposureStatusChange,               // when the self player becomes exposed/not or when quarry/hunters becomes exposed/not
        EnvironmentEvent,                   // when a RecordedGameEvent of certain type occurs
        //
        // Steam
        //
        SteamServerRequestSuccess,
        SteamServerRequestFailed,
        SteamAttemptedToChangeServerMidGame,
        //
        // UI
        //
        PlayerClueAssigned,
        PlayerClueUnassigned,
        UIButtonGroupClicked,
        ToggleSceneButtonInteractable,
        VignetteLeaderChanged,
        //
        // Vignettes and Hullabaloo
        //
        AttachmentChange,
        AttachmentShow,
        StartHullabaloo,        // starts the Characters Hullabaloo Animation and plays the crowd noise from the current location
        StopHullabaloo,         // stops the Characters Hullabaloo Animation IF it is playing
        //
        // Exposers
        //
        DisplayFavourPanel,
        HideFavourPanel,
        //
        // Options
        //
        QualityLevelChanged,            // int quality setting
        MouseSensitivityChanged,        // float sensitivity setting
        MouseInvertChanged,             // bool invert setting
        ControllerSensitivityChanged,   // float sensitivity setting
        ControllerInvertChanged,        // bool invert setting
        UseControllerChanged,           // bool use controller setting
        AddInputControl,                // ActionElementMap added
        RemapInputControl,              // ActionElementMap changed changed
        SettingsPopupOpen,              // settings popup opened
        SettingsPopupClose,             // settings popup closed
        SettingsIgnoreBack,             // settings no longer need to listen to any back events
        SettingsUpdateControls,         // settings controls options to be updated
        SettingsHintsDisabled,          // settings hints getting turned back on, so dont show all of them
        JoystickConnected,              // controller connected
        JoystickDisconnected,           // controller disconnected
        DefaultServerPortChanged,       // default server port got changed during connect popup
        //
        // End Game
        //
        EndGameShowGameOver,
        EndGameDisableCamera,
        EndGameHideHUD,
        EndGameShowHUD,
        EndGameShowWinner,
        EndGameHideWinner,
        EndGameOverFade,
        EndGameShowScores,
        EndGameHideScores,
        EndGameShowWinnerText,
        EndGameHideWinnerText,
        EndGamePlayWinnerAnim,
        EndGameGoToLobby,
        TriggerEndGame,

        EndGameStartScoreBoardTimer,

        //
        // NonPlayer Interactables
        //
        SetWeaponSpawnerVisibility,

        //
        // Chat
        //
        ChatEnable, // sets if chatbox is enabled or not
        ChatCancel, // what happens when the chat is closed w/o submitting message
        ChatActive, // returns if the specific chat is getting used
        ChatMessage,    // when a chat message is submitted from the chat box
        ChatServerMessage, // if the server sends a message
        //
        // XPManager
        //
        // sync
        XPAward, // sent when an XP award is given to players from XPManager sendXPRewardAwards.
        //
        // UI Score Panel
        //
        XPPopupShown, // tells the ScorePanel listen for when each reward has been earned

        XPPopupsComplete, // tells the GameOverManager it can respond to input now.
        //
        // Player stat
        //
        StatisticUpdated, // tells the scorepanel that a stat has changed
        AllStatRanksDownloaded, // tells the scorepanel that all the stat leaderboard data has been downloaded and can be fed into the UI.
        RefreshAllStatLeaderboards, // tells the scorepanel to update the rank of the given stats data.
        //
        // Park where Score data is sent by level manager.
        //
        RecordedGameEvent,
        //
        // Season
        //
        ActiveSeasonFetched,        // sent when active season fetched
        PlayerSeasonDataFetched,    // sent when player season data successfully fetched
        //
        // AFK
        //
        ServerDataNeedsUpdated,         // generic server update for server side variables (may not be muting or kicking but things like maxPlayers or something)
        ShowAFKWarning,                 // tells the PauseUIManager to show the afk warning screen for the quantity given.
        CancelAFKWarning,               // tells the PauseUIManager to hide the warning text.
        /// <summary>
        /// MaxEvents is a count, not an event. It stays last so its value equals the number of IDs,
        /// including None.
        /// </summary>
        MaxEvents
    }
}

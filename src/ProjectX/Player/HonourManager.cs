/*
 * Tracks player honour on the server: it counts innocent kills and failed attacks, raises a
 * per-player stage, and drives each player's XHonour ability with stun and cooldown times taken
 * from a HonourData asset. The event handlers registered in Init drive all of it. Connection
 * events add and remove entries in currentPlayers, and kill, stun and failed-attack events go
 * through AddKill into CheckPlayerHonour, which warns the player, calls StunPlayer, or both. A
 * player who leaves while dishonoured can have their stage saved under their Steam ID and
 * reapplied when a level starts for them again. GameEnd resets the per-player counters and drops
 * every saved stage.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using ProjectX.EventSystem;
using ProjectX.Abilities;
using SELDELOR.Utils;
using ProjectX.CoreGameLoop;
using Opsive.ThirdPersonController;

namespace ProjectX.Player
{
  /// <summary>
  /// Most state changes are gated on NetworkServer.active, so on a client the dictionaries stay
  /// empty and the queries fall back to false or 0.
  /// </summary>
  public class HonourManager : Singleton<HonourManager>
  {
    /// <summary>
    /// Supplies MinInnocentKills, the Warn and WarnAndStun switches, the stun and cooldown curves
    /// with their multipliers, and their caps.
    /// </summary>
    [Tooltip("Reference to Scriptable Object containing all data for honour in game.")]
    [SerializeField]
    private HonourData honourData;

    /// <summary>
    /// Besides rejoin checks, this also controls whether SaveDishonouredPlayer records anything at
    /// all.
    /// </summary>
    [Tooltip("When a player connects to a game should we check to see if they are dishonoured? Turn on to enable spawning in in the dishonoured state.")]
    [SerializeField]
    private bool checkHonourOnGameJoin = false;

    /// <summary>
    /// When off, PlayerRespawn ignores the stun time stored by PlayerDeath.
    /// </summary>
    [Tooltip("When a player respawns during a game should we check to see if they are dishonoured? Turn on to enable respawning in the dishonoured state.")]
    [SerializeField]
    private bool checkHonourOnRespawn = false;

    /// <summary>
    /// Static, so it turns verbose logging on or off for every instance at once.
    /// </summary>
    public static bool debug = false;

    /// <summary>
    /// Keyed by the player ID that is also passed to PlayerManager.GetPlayerByNetId. Entries exist
    /// only between PlayerConnected and PlayerDisconnected, and almost every method does nothing
    /// for an ID that is not present.
    /// </summary>
    private Dictionary<uint, PlayerHonourData> currentPlayers = new Dictionary<uint, PlayerHonourData>(8);
    /// <summary>
    /// Maps a Steam ID to a stage saved on disconnect, so the record outlives the player ID. An
    /// entry is removed when it is reapplied, or when the game ends.
    /// </summary>
    private Dictionary<ulong, int> savedPlayers = new Dictionary<ulong, int>();
    /// <summary>
    /// Stays null until InitialiseCCommands runs on a debug-build server.
    /// </summary>
    private CVar honourDisable;

    /// <summary>
    /// Outside debug builds, or before the cvar exists, this is false, which means honour is
    /// enforced. A value of 1 disables it.
    /// </summary>
    public bool HonourDisabled { get { return Debug.isDebugBuild && honourDisable != null ? honourDisable.iVal != 0 : false; } }

    protected void Awake()
    {
      // Keeps the manager and its event registrations alive across scene loads.
      DontDestroyOnLoad(this);
      Init();
    }

    private void Init()
    {
      // OnDestroy must unregister exactly this set with the same signatures, or handlers would
      // stay attached to a destroyed object.
      EventHandler.RegisterEvent<uint, ulong>(Events.GetEventIDString(EventID.PlayerSteamIDSet), OnPlayerSteamIDSet);
      EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
      EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
      EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillOrStunResolved);
      EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnKillOrStunResolved);
      EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.ServerStartLevel), OnServerStartLevel);
      EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
      EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventID.FailedAttackFinish), OnAttackFailed);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      EventHandler.UnregisterEvent<uint, ulong>(Events.GetEventIDString(EventID.PlayerSteamIDSet), OnPlayerSteamIDSet);
      EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerConnected), PlayerConnected);
      EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), PlayerDisconnected);
      EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.KillResolved), OnKillOrStunResolved);
      EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.StunResolved), OnKillOrStunResolved);
      EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.ServerStartLevel), OnServerStartLevel);
      EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
      EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventID.FailedAttackFinish), OnAttackFailed);
    }

    public override void Terminate()
    {
      // Empties both tables outright, unlike OnGameEnd, which keeps the current players' entries.
      currentPlayers.Clear();
      savedPlayers.Clear();
    }

    private void InitialiseCCommands()
    {
      // The null check ensures the cvar is created only once, even though OnServerStartLevel calls
      // this for every player.
      if(Debug.isDebugBuild && NetworkServer.active && honourDisable == null)
      {
        // The starting value mirrors GameConfig.disableHonour: true maps to 1 (disabled) and false
        // maps to 0.
        honourDisable = new CVar("honour_disable", "Turns Honour on or off. 0 = enabled, 1 = disabled.", Singleton<GameConfig>.Instance.disableHonour ? 1 : 0);
        honourDisable.CVarValueChanged += OnHonourDisableChanged;
      }
    }

    private void OnHonourDisableChanged(ValueContainer oldValues, CVar cvar)
    {
      // Any value outside 0 and 1 is forced back to 0, which re-enables honour.
      if(cvar.iVal < 0 || cvar.iVal > 1)
      {
        UConsole.LogWarn(string.Format("{0} is not a valid value for honour_disable. 0 = off, 1 = on", cvar.iVal));
        cvar.SetValue(0, false);
      }
      else if(cvar.iVal == 0)
      {
        UConsole.Log("Honour enabled.");
      }
      else
      {
        UConsole.Log("Honour disabled.");
      }
    }

    private void OnServerStartLevel(uint playerID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("OnServerStartLevel - PlayerID: {0}", playerID));

      // Runs before the rejoin check so that HonourDisabled reflects the cvar on the first level
      // start.
      InitialiseCCommands();

      // The Steam ID comes from the lobby, not from currentPlayers, so the check works even if
      // OnPlayerSteamIDSet has not stored it yet. A value of 0 is expected for bots and is treated
      // as invalid only for humans.
      ulong steamID = LobbyNetworkManager.Instance.GetPlayerSteamID(playerID);
      if(steamID > 0)
      {
        if(checkHonourOnGameJoin)
        {
          CheckDishonouredPlayerOnRejoin(playerID, steamID);
        }
      }
      else if(!PlayerManager.Instance.IsPlayerIDBot(playerID))
      {
        DebugLog.LogWarning(this, string.Format("OnServerStartLevel - Steam ID is Invalid! - PlayerID: {0}", playerID));
      }
    }

    private void OnPlayerSteamIDSet(uint playerID, ulong steamID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("OnPlayerSteamIDSet - PlayerID: {0}, SteamID: {1}", playerID, steamID));

      // Only updates an existing entry, so PlayerConnected must come first or the Steam ID is
      // dropped and SaveDishonouredPlayer cannot key the record.
      if(currentPlayers.ContainsKey(playerID))
      {
        var hd = currentPlayers[playerID];
        hd.steamID = steamID;
        currentPlayers[playerID] = hd;
      }
      else if(debug)
      {
        DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
      }
    }

    private void OnGameEnd()
    {
      if(debug)
        DebugLog.Log(this, "OnGameEnd");

      // Current players keep their entries and are only reset, while the saved stages of absent
      // players are discarded.
      ClearCurrentPlayers();
      ClearSavedPlayers();
    }

    /// <summary>
    /// Returns false both for players who are not dishonoured and for unknown IDs.
    /// </summary>
    public bool IsDishonoured(uint playerID)
    {
      if(currentPlayers.ContainsKey(playerID))
      {
        var hd = currentPlayers[playerID];
        return hd.isDishonoured;
      }
      else if(debug)
      {
        DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
      }

      return false;
    }

    private void PlayerConnected(uint playerID)
    {
      if(NetworkServer.active)
      {
        AddPlayer(playerID);
      }
    }

    private void PlayerDisconnected(uint playerID)
    {
      if(NetworkServer.active)
      {
        RemovePlayer(playerID);
      }
    }

    private void AddPlayer(uint playerID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Add Player - PlayerID: {0}", playerID));

      if(!currentPlayers.ContainsKey(playerID))
      {
        // A new player starts with no stage and not dishonoured. Any saved stage is applied later
        // by CheckDishonouredPlayerOnRejoin.
        PlayerHonourData hd = new PlayerHonourData();
        hd.isDishonoured = false;
        hd.stage = 0;
        currentPlayers.Add(playerID, hd);
      }
      else
      {
        DebugLog.LogWarning(this, string.Format("Add Player - Player Already Added - PlayerID: {0}", playerID));
      }
    }

    private void RemovePlayer(uint playerID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Remove Player - PlayerID: {0}", playerID));

      if(currentPlayers.ContainsKey(playerID))
      {
        // Only a player currently flagged as dishonoured, i.e. stunned and not yet released by
        // FinishStunPlayer, is considered for saving. The entry must still exist at that point, so
        // the save comes before the removal.
        if(IsDishonoured(playerID))
        {
          SaveDishonouredPlayer(playerID);
        }
        else if(debug)
        {
          DebugLog.Log(this, string.Format("Remove Player - Player Not Dishonoured - PlayerID: {0}", playerID));
        }

        currentPlayers.Remove(playerID);
      }
      else if(debug)
      {
        DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
      }
    }

    private void OnKillOrStunResolved(KillData killData)
    {
      if(NetworkServer.active)
      {
        if(!HonourDisabled)
        {
          // The kill counts as innocent only when its type is KILL_INNOCENT. Kills and stuns share
          // this handler.
          AddKill(killData.killerID, killData.killType == KillType.KILL_INNOCENT);
        }

        // Ending the attacker's active attack happens even when honour is disabled.
        XPlayer killer = PlayerManager.Instance.GetPlayerByNetId(killData.killerID);
        if(killer != null)
        {
          var playerAttack = killer.gameObject.GetComponentForType<XPlayerAttack>();
          if(playerAttack != null)
          {
            if(playerAttack.IsActive)
            {
              playerAttack.FinishAttack();
            }
          }
          else
          {
            Debug.LogErrorFormat("HonourManager::OnKillOrStunResolved - Player {0} made a kill without an attack ability?!?", killer.name);
          }
        }
        else
        {
          Debug.LogErrorFormat("HonourManager::OnKillOrStunResolved - Failed to find player with ID {0}!", killData.killerID);
        }
      }
    }

    private void OnAttackFailed(uint attackerID, bool arrested)
    {
      if (!NetworkServer.active)
      {
        return;
      }

      // A failed attack that did not end in an arrest is counted as an innocent kill. An arrest
      // counts as nothing.
      if (!arrested)
      {
        AddKill(attackerID, innocentKill: true);
      }
    }

    private void AddKill(uint playerID, bool innocentKill)
    {
      if(NetworkServer.active)
      {
        if(currentPlayers.ContainsKey(playerID))
        {
          if(debug)
            DebugLog.Log(this, string.Format("Add Kill - PlayerID: {0}, Innocent Kill: {1}", playerID, innocentKill));

          var hd = currentPlayers[playerID];
          if(innocentKill)
          {
            hd.innocentKills++;
          }

          // Every kill overwrites this flag, so only a kill that is itself innocent triggers the
          // checks in CheckPlayerHonour.
          hd.lastKillInnocent = innocentKill;
          currentPlayers[playerID] = hd;

          CheckPlayerHonour(playerID);
        }
        else if(debug)
        {
          DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
        }
      }
    }

    public void CheckPlayerHonour(uint playerID)
    {
      if(NetworkServer.active && !HonourDisabled)
      {
        if(currentPlayers.ContainsKey(playerID))
        {
          if(debug)
            DebugLog.Log(this, string.Format("Check Player Honour - PlayerID: {0}", playerID));

          var hd = currentPlayers[playerID];
          if(hd.lastKillInnocent)
          {
            if(debug)
              DebugLog.Log(this, string.Format("Check Player Honour - Innocent Kill - PlayerID: {0}", playerID));

            // Example with MinInnocentKills = 3 and both Warn and WarnAndStun off: the first two
            // innocent kills only raise the stage to 1 and then 2. The third reaches the threshold
            // and stuns the player, and StunPlayer raises the stage to 3.
            if(hd.innocentKills >= honourData.MinInnocentKills)
            {
              StunPlayer(playerID, false);
            }
            else
            {
              if(honourData.Warn)
              {
                WarnPlayer(playerID);
              }

              // Whichever branch runs, the stage rises by exactly one, either here or inside
              // StunPlayer.
              if(honourData.WarnAndStun)
              {
                StunPlayer(playerID, true);
              }
              else
              {
                hd.stage++;
                currentPlayers[playerID] = hd;
              }
            }
          }
          else if(debug)
          {
            DebugLog.Log(this, string.Format("Check Player Honour - Valid Kill - PlayerID: {0}", playerID));
          }
        }
        else if(debug)
        {
          DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
        }
      }
    }

    private void StunPlayer(uint playerID, bool bWarn, float stunTimeOverride = 0)
    {
      if(NetworkServer.active)
      {
        if(currentPlayers.ContainsKey(playerID))
        {
          var hd = currentPlayers[playerID];
          // The dishonoured flag and the stage are committed before the player object and
          // components are looked up, so they change even if no XHonour ability can be started.
          hd.isDishonoured = true;
          hd.stage++;
          currentPlayers[playerID] = hd;

          if(debug)
            DebugLog.Log(this, string.Format("Stun Player - PlayerID: {0}, Stage: {1}", playerID, hd.stage));

          XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);
          if(player != null)
          {
            var charAbilities = player.gameObject.GetComponentForType<CharacterAbilities>();
            if(charAbilities != null)
            {
              var playerHonour = player.gameObject.GetComponentForType<XHonour>();
              if(playerHonour != null)
              {
                float stunTime = 0;
                float cooldownTime = 0;
                // Called with the stage already raised, so the first stun of a fresh player
                // evaluates stage 1.
                GetHonourTimes(hd, out stunTime, out cooldownTime, bWarn);

                // Used by PlayerRespawn to resume the remaining stun time. Any value of 0 or less
                // keeps the computed time.
                if(stunTimeOverride > 0)
                {
                  if(debug)
                    DebugLog.Log(this, string.Format("Stun Player - PlayerID: {0}, Stun Time Overriden: {1}", playerID, stunTimeOverride));

                  stunTime = stunTimeOverride;
                }

                if(debug)
                  DebugLog.Log(this, string.Format("Stun Player - PlayerID: {0}, Stun Time: {1}, Cooldown Time: {2}, Stage: {3}", playerID, stunTime, cooldownTime, hd.stage));

                // The times and the stage are pushed into the ability before it is started, so it
                // runs with these values.
                playerHonour.SetActiveTime(stunTime);
                playerHonour.SetCooldownTime(cooldownTime);
                playerHonour.SetStage(hd.stage);
                if(!charAbilities.ServerTryStartAbility(playerHonour, true) && debug)
                  DebugLog.LogWarning(this, string.Format("Can't Start XHonour Ability - PlayerID: {0}", playerID));
              }
            }
          }
        }
        else if(debug)
        {
          DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
        }
      }
    }

    public void FinishStunPlayer(uint playerID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Finish Stun Player - PlayerID: {0}", playerID));

      if(currentPlayers.ContainsKey(playerID))
      {
        // Clears only the flag. The stage and the innocent kill count remain, so later offences
        // keep escalating.
        var hd = currentPlayers[playerID];
        hd.isDishonoured = false;
        currentPlayers[playerID] = hd;
      }
      else if(debug)
      {
        DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
      }
    }

    public void FinishStunCooldown(uint playerID)
    {
      if(NetworkServer.active)
      {
        if(currentPlayers.ContainsKey(playerID))
        {
          var hd = currentPlayers[playerID];
          // The stage decays by one per finished cooldown only while it is above MinInnocentKills.
          // Example with MinInnocentKills = 2: stage 4 becomes 3 and the cooldown restarts, then 3
          // becomes 2 and no further cooldown starts.
          if(hd.stage > honourData.MinInnocentKills)
          {
            hd.stage--;
            if(hd.stage < 0)
            {
              hd.stage = 0;
            }

            currentPlayers[playerID] = hd;
          }

          if(debug)
            DebugLog.Log(this, string.Format("Finish Stun Cooldown - PlayerID: {0}, Stage: {1}", playerID, hd.stage));

          XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);
          if(player != null)
          {
            var charAbilities = player.gameObject.GetComponentForType<CharacterAbilities>();
            if(charAbilities != null)
            {
              var playerHonour = player.gameObject.GetComponentForType<XHonour>();
              if(playerHonour != null)
              {
                float stunTime = 0;
                float cooldownTime = 0;
                // Uses the stage after the decay, so the next cooldown length matches the lower
                // stage.
                GetHonourTimes(hd, out stunTime, out cooldownTime);

                if(debug)
                  DebugLog.Log(this, string.Format("Finish Stun Cooldown - PlayerID: {0}, Cooldown Time: {1}", playerID, cooldownTime));

                playerHonour.SetCooldownTime(cooldownTime);
                playerHonour.SetStage(hd.stage);
                if(hd.stage > honourData.MinInnocentKills)
                {
                  playerHonour.StartCooldown();
                }
              }
            }
          }
        }
        else if(debug)
        {
          DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
        }
      }
    }

    private void WarnPlayer(uint playerID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Warn Player - PlayerID: {0}", playerID));

      XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);
      if(player != null && player.HasValidConnectionToClient)
      {
        MessageNetworkManager.NetworkMsgManagerMessage newNetMsg = new MessageNetworkManager.NetworkMsgManagerMessage();
        newNetMsg.messageType = NetworkMessageType.HonourWarning;
        // Only the player's own connection receives the warning. Nothing is sent when the player
        // has no valid client connection.
        NetworkServer.SendToClient(player.connectionToClient.connectionId, 56, newNetMsg);
      }
    }

    private void RejoinWarnPlayer(uint playerID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Rejoin Warn Player - PlayerID: {0}", playerID));

      XPlayer player = PlayerManager.Instance.GetPlayerByNetId(playerID);
      if(player != null && player.HasValidConnectionToClient)
      {
        MessageNetworkManager.NetworkMsgManagerMessage newNetMsg = new MessageNetworkManager.NetworkMsgManagerMessage();
        newNetMsg.messageType = NetworkMessageType.HonourRejoinWarning;
        NetworkServer.SendToClient(player.connectionToClient.connectionId, 56, newNetMsg);
      }
    }

    private void GetHonourTimes(PlayerHonourData hd, out float stunTime, out float cooldownTime, bool bWarn = false)
    {
      // Stages at or below MinInnocentKills get the fixed warning stun and a cooldown of 1.
      if(hd.stage <= honourData.MinInnocentKills)
      {
        stunTime = honourData.WarnStunTime;
        cooldownTime = 1;
      }
      else
      {
        // Higher stages evaluate the curves at stage - 1, then multiply and cap the result.
        // Example: at stage 4 the stun is StunTime.Evaluate(3) * StunMultiplier, clamped to
        // MaxStunTime. The cooldown is worked out the same way from its own curve.
        stunTime = honourData.StunTime.Evaluate(hd.stage - 1);
        stunTime *= honourData.StunMultiplier;
        if(stunTime > honourData.MaxStunTime)
        {
          stunTime = honourData.MaxStunTime;
        }

        cooldownTime = honourData.StunCooldownTime.Evaluate(hd.stage - 1);
        cooldownTime *= honourData.CooldownMultiplier;
        if(cooldownTime > honourData.MaxCooldownTime)
        {
          cooldownTime = honourData.MaxCooldownTime;
        }
      }
    }

    public void PlayerDeath(uint playerID, float stunTime)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Player Death - PlayerID: {0}", playerID));

      if(currentPlayers.ContainsKey(playerID))
      {
        var hd = currentPlayers[playerID];
        // Stores the stun time the caller passes in, so PlayerRespawn can reapply it.
        hd.stunTimeLeft = stunTime;
        currentPlayers[playerID] = hd;
      }
      else if(debug)
      {
        DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
      }
    }

    public void PlayerRespawn(uint playerID)
    {
      if(!HonourDisabled && checkHonourOnRespawn)
      {
        if(currentPlayers.ContainsKey(playerID))
        {
          var hd = currentPlayers[playerID];
          if(hd.stunTimeLeft > 0)
          {
            if(debug)
              DebugLog.Log(this, string.Format("Player Respawn - PlayerID: {0}, Stun Time Left: {1}", playerID, hd.stunTimeLeft));

            // Re-stunning through StunPlayer also raises the stage by one more, and the override
            // replaces the computed stun time.
            StunPlayer(playerID, true, hd.stunTimeLeft);
          }
        }
        else if(debug)
        {
          DebugLog.LogWarning(this, string.Format("Player Not Found with PlayerID: {0}", playerID));
        }
      }
    }

    private void SaveDishonouredPlayer(uint playerID)
    {
      if(checkHonourOnGameJoin)
      {
        if(debug)
          DebugLog.Log(this, string.Format("Save Dishonoured Player - PlayerID: {0}", playerID));

        if(currentPlayers.ContainsKey(playerID))
        {
          var hd = currentPlayers[playerID];
          // A stage of 0 means there is nothing to carry over. An existing record for the same
          // Steam ID is kept rather than overwritten.
          if(hd.stage > 0)
          {
            if(!savedPlayers.ContainsKey(hd.steamID))
            {
              savedPlayers.Add(hd.steamID, hd.stage);
            }
            else
            {
              DebugLog.LogWarning(this, string.Format("Save Dishonoured Player - Data alread saved for player - PlayerID: {0}", playerID));
            }
          }
        }
        else if(debug)
        {
          DebugLog.LogWarning(this, string.Format("Save Dishonoured Player - Player Not Found with PlayerID: {0}", playerID));
        }
      }
    }

    private void CheckDishonouredPlayerOnRejoin(uint playerID, ulong steamID)
    {
      if(debug)
        DebugLog.Log(this, string.Format("Check Dishonoured Player - PlayerID: {0}, SteamID: {1}", playerID, steamID));

      if(NetworkServer.active && !HonourDisabled)
      {
        // The player must already be in currentPlayers, so PlayerConnected has to run before the
        // level starts for them.
        if(savedPlayers.ContainsKey(steamID))
        {
          if(currentPlayers.ContainsKey(playerID))
          {
            int savedStage = savedPlayers[steamID];
            if(debug)
              DebugLog.Log(this, string.Format("Check Dishonoured Player - Player Found - PlayerID: {0}, SteamID: {1}, Stage: {2}", playerID, steamID, savedStage));

            var hd = currentPlayers[playerID];
            // One is subtracted because StunPlayer adds it back. Example: a saved stage of 3 is
            // set to 2 here, and the stun then makes it 3 again.
            hd.stage = savedStage - 1;
            if(hd.stage < 0)
            {
              hd.stage = 0;
            }

            currentPlayers[playerID] = hd;
            RejoinWarnPlayer(playerID);
            StunPlayer(playerID, false);
            // Removing the saved record means it is applied only once per disconnect.
            savedPlayers.Remove(steamID);
          }
          else
          {
            DebugLog.LogError(this, string.Format("Check Dishonoured Player - Steam ID Found but not Player ID! - PlayerID: {0}, SteamID: {1}", playerID, steamID));
          }
        }
      }
    }

    private void ClearSavedPlayers()
    {
      if(debug)
        DebugLog.Log(this, "Clear Saved Players");

      savedPlayers.Clear();
    }

    private void ClearCurrentPlayers()
    {
      if(debug)
        DebugLog.Log(this, "Clear Current Players");

      // The entries stay in the dictionary, so connected players are still tracked into the next
      // game, just with zeroed counters.
      foreach(var hd in currentPlayers.Values)
      {
        hd.innocentKills = 0;
        hd.isDishonoured = false;
        hd.stage = 0;
        hd.stunTimeLeft = 0f;
      }
    }

    public ulong GetPlayerSteamID(uint playerID)
    {
      if(currentPlayers.ContainsKey(playerID))
      {
        var hd = currentPlayers[playerID];
        return hd.steamID;
      }

      // Also returns 0 for unknown IDs and for entries whose Steam ID was never set through
      // OnPlayerSteamIDSet.
      return 0;
    }
  }
}

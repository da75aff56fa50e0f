using System.Collections.Generic;
using System.Reflection;
using ProjectX.Abilities;
using ProjectX.AI;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Player;
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

public class MovementTests : GameTest
{
    /// <summary>
    /// The game's player movement as a client's own player. In one process a client's copy of its player is
    /// the server's own object, so the ownership a pure client has is declared here; steps run one at a time.
    /// </summary>
    class OwnPlayer : ProjectX.Player.NetworkPlayer
    {
        public override bool HasAuth => true;
        public void FixedStep() => FixedUpdate();
        public void FromServer(Results results, int stamp) => ClientReceiveResults(results, stamp);
    }

    [Fact]
    public void Prediction_replays_unacknowledged_steps_from_a_server_correction_and_ignores_older_acks()
    {
        GameObject go = new GameObject("Player");
        go.SetActive(false);
        go.AddComponent<NetworkIdentity>();
        CharacterController controller = go.AddComponent<CharacterController>();
        OwnPlayer movement = go.AddComponent<OwnPlayer>();
        Set(movement, "player", go.transform);
        Set(movement, "characterController", controller);
        Set(movement, "m_useMovementDuringTurning", true);   // no animator to be in its Movement state
        go.SetActive(true);
        Frames(1);
        XPlayerInput input = go.AddComponent<XPlayerInput>();
        Set(movement, "m_PlayerInput", input);
        input.OnStartLocalPlayer();
        movement.OnStartLocalPlayer();

        Player keys = ReInput.players.GetPlayer(0);
        keys.SetButton(RewiredConsts.Action.MoveForward, true);
        Vector3[] predicted = new Vector3[6];
        for (int stamp = 1; stamp <= 5; stamp++)
        {
            movement.FixedStep();
            predicted[stamp] = go.transform.position;
        }
        keys.ClearSetValues();
        Assert.True(predicted[5].z > predicted[2].z);

        // The server had the character 1 m further right after step 2: steps 3-5 are replayed from there.
        Vector3 offset = new Vector3(1f, 0f, 0f);
        movement.FromServer(new NetworkMovement.Results { position = predicted[2] + offset, rotation = go.transform.rotation, walking = true }, 2);
        Assert.True(Vector3.Distance(predicted[5] + offset, go.transform.position) < 1e-4f);

        // An acknowledgement older than the last one changes nothing.
        movement.FromServer(new NetworkMovement.Results { position = Vector3.one * 50f, rotation = go.transform.rotation }, 1);
        Assert.True(Vector3.Distance(predicted[5] + offset, go.transform.position) < 1e-4f);
    }

    /// <summary>A networked object as a level holds it, woken, and spawned when a server runs.</summary>
    static T Networked<T>(string name, params System.Type[] others) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<NetworkIdentity>();
        foreach (System.Type other in others)
            go.AddComponent(other);
        T component = go.AddComponent<T>();
        go.SetActive(true);
        if (NetworkServer.active)
            NetworkServer.Spawn(go);
        return component;
    }

    /// <summary>PlayerKill's server check, as ServerStartAttack calls it on the attacker's object.</summary>
    static bool ServerTryStartAttack(XPlayer attacker, uint victimID, out bool doFailedAttack, out bool usedRiposte, out bool doStunAttack)
    {
        MethodInfo check = typeof(PlayerKill).GetMethod("ServerTryStartAttack", BindingFlags.Instance | BindingFlags.NonPublic);
        object[] args = { attacker.netId, new NetworkInstanceId(victimID), default(AttackDirectionState), Vector3.zero, Quaternion.identity, false, false, false };
        bool started = (bool)check.Invoke(attacker.GetComponent<PlayerKill>(), args);
        (usedRiposte, doFailedAttack, doStunAttack) = ((bool)args[5], (bool)args[6], (bool)args[7]);
        return started;
    }

    /// <summary>A listening server with the game, lobby, NPC, server config and exposure managers and the bat weapons (attack animation 1 s).</summary>
    GameManager AttackServer(int port)
    {
        GameManager game = Networked<GameManager>("GameManager");
        Networked<ProjectX.LobbyNetworkManager>("LobbyNetworkManager");
        Create<SELDELOR.AI.NPCManager>();
        Create<ServerConfigList.ServerConfigManager>().CurrentServerConfig = Asset<ServerConfigList.ServerConfig>();
        BatWeapons();
        Frames(1);
        Assert.True(NetworkServer.Listen(port));
        Networked<ExposureManager>("ExposureManager");
        return game;
    }

    [Fact]
    public void The_servers_attack_check_starts_a_quarry_kill_a_hunter_stun_or_a_riposte_and_refuses_a_missing_dead_claimed_or_innocent_victim()
    {
        GameManager game = AttackServer(7801);
        XPlayer attacker = ArmedPlayer("Attacker"), victim = ArmedPlayer("Victim"), rival = ArmedPlayer("Rival", typeof(XPlayerRiposte));
        NPC bystander = Networked<NPC>("Bystander", typeof(BehaviorDesigner.Runtime.BehaviorTree));
        Frames(1);
        // The state manager GameManager.OnStartServer makes first (its prefab spawns need a whole host).
        Set(game, "gameStateManager", new GameStateManager());

        Assert.False(ServerTryStartAttack(attacker, 999, out bool failed, out _, out _));
        Assert.False(failed);

        Assert.False(ServerTryStartAttack(attacker, bystander.netId.Value, out failed, out _, out _));
        Assert.True(failed);

        victim.DeathPendingKillerID = rival.PlayerID;
        Assert.False(ServerTryStartAttack(attacker, victim.PlayerID, out failed, out _, out _));
        Assert.False(failed);
        victim.DeathPendingKillerID = 0;

        // A round runs, ringing attacker -> victim -> rival -> attacker.
        Set(Get(game, "gameStateManager"), "currentState", GameState.GameInProgress);
        game.QuarryManager.StartGame(new List<uint> { attacker.PlayerID, victim.PlayerID, rival.PlayerID });
        undo.Add(game.QuarryManager.GameEnd);
        XPlayerAttack attack = attacker.GetComponent<XPlayerAttack>();

        // The attack on one's quarry starts, as the server's StartAttack runs it: the victim's death is pending on the attacker.
        attacker.GetComponent<PlayerKill>().StartAttack(attacker.netId, victim.gameObject, default, 0f, Vector3.zero, Quaternion.identity, true, false);
        Assert.Equal(attacker.PlayerID, victim.DeathPendingKillerID);
        Assert.Same(victim.gameObject, attack.Victim);
        Assert.False(attack.UseStunAttack);

        // The check alone from here (it does not look at an attack already running). An attack on one's hunter is a stun.
        Assert.True(ServerTryStartAttack(attacker, rival.PlayerID, out _, out bool riposte, out bool stun));
        Assert.Equal((false, true), (riposte, stun));
        Assert.Same(rival.gameObject, attack.Victim);
        Assert.True(attack.UseStunAttack);

        // With its riposte up the victim turns the attack on the attacker.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.ServerStartLevel), rival.PlayerID);
        Frames(1);
        Assert.True(rival.GetComponent<PlayerAbilities>().ServerTryStartAbility(rival.GetComponent<XPlayerRiposte>()));
        Assert.True(ServerTryStartAttack(attacker, rival.PlayerID, out _, out riposte, out _));
        Assert.True(riposte);
        Assert.Same(attacker.gameObject, rival.GetComponent<XPlayerAttack>().Victim);
        Assert.False(attack.IsActive);

        EventHandler.ExecuteEvent(victim.gameObject, Events.GetEventIDString(EventID.Die), new KillData());
        Assert.False(victim.IsAlive);
        Assert.False(ServerTryStartAttack(attacker, victim.PlayerID, out failed, out _, out _));
        Assert.False(failed);
    }

    [Fact]
    public void A_servers_attack_on_its_quarry_ends_when_its_animation_does_once_the_kill_is_resolved()
    {
        GameManager game = AttackServer(7802);
        Create<HonourManager>(null, ("honourData", ScriptableObject.CreateInstance<HonourData>()));
        XPlayer attacker = ArmedPlayer("Attacker"), victim = ArmedPlayer("Victim");
        Frames(1);
        Set(game, "gameStateManager", new GameStateManager());
        Set(Get(game, "gameStateManager"), "currentState", GameState.GameInProgress);
        game.QuarryManager.StartGame(new List<uint> { attacker.PlayerID, victim.PlayerID });
        undo.Add(game.QuarryManager.GameEnd);
        XPlayerAttack attack = attacker.GetComponent<XPlayerAttack>();

        attacker.GetComponent<PlayerKill>().StartAttack(attacker.netId, victim.gameObject, AttackDirectionState.AttackFromFront, 0f, Vector3.zero, Quaternion.identity, true, false);
        Assert.True(attack.IsActive);
        // The kill is resolved mid-swing: the attack is finished when its animation ends, not before.
        EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.KillResolved), new KillData { killerID = attacker.PlayerID, deceasedID = victim.PlayerID, killType = ProjectX.KillType.KILL_QUARRY });
        Frames(30);
        Assert.True(attack.IsActive);
        Frames(42);   // 1.2 s in all
        Assert.False(attack.IsActive);
    }
}

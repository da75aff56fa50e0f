using System.Collections.Generic;
using ProjectX;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Networking;
using ProjectX.Player;
using UnityEngine;
using Xunit;

/// <summary>
/// SyncVar hooks on a listen host: a value the server writes reaches its hook on the host's client
/// by the next frame, with the old value still in the field.
/// </summary>
public class SyncVarHookTests : GameTest
{
    [Fact]
    public void A_new_quarry_moves_the_host_s_quarry_marker_and_a_disguise_reaches_the_character_type_hook()
    {
        Host(player: player =>
        {
            player.AddComponent<PlayerPositionTracker>();
            player.AddComponent<PlayerCharacter>().debug = true;
            Set(player.AddComponent<PlayerLocalData>(), "localPlayerDataPrefab", NetworkPrefab<LocalPlayerData>("LocalPlayerData").gameObject);
        });
        var characters = ScriptableObject.CreateInstance<CharactersData>();
        characters.characterData = new List<CharacterData>();
        characters.attachmentsData = new List<CharacterAttachmentsData>();
        Create<CharacterManager>(null, ("charactersData", characters));
        uint me = PlayerManager.Instance.LocalPlayerID;
        XPlayer a = PlayerOf(Join()), b = PlayerOf(Join());
        LobbyNetworkManager.Instance.ServerSetAllReadyStates(true);
        Frames(3);
        Assert.True(GameManager.Instance.IsGameRunning());
        var located = new List<uint>();
        On<uint, Vector3>(EventID.UpdateLocalQuarryPosition, (quarry, at) => located.Add(quarry));
        bool Marked(XPlayer p) => (bool)Get(p.GetComponent<PlayerPositionTracker>(), "isQuarry");

        GameManager.Instance.QuarryManager.StartGame(new List<uint> { me, a.PlayerID, b.PlayerID });   // me -> a
        Frames(1);
        Assert.True(Marked(a));
        GameManager.Instance.QuarryManager.StartGame(new List<uint> { me, b.PlayerID, a.PlayerID });   // me -> b
        Frames(1);
        Assert.Equal((false, true), (Marked(a), Marked(b)));
        Assert.Equal(new[] { a.PlayerID, b.PlayerID }, located);

        // A disguise on a character the host does not control is changed by the server (XDisguise.ApplyDisguise);
        // the hook logs the change only while the field still holds the old type.
        a.GetComponent<PlayerCharacter>().ServerChangeCharacter(CharacterType.Brute, 0);
        Frames(2);
        Assert.Single(Log, l => l.Contains("OnCharacterTypeChanged - New Type: Brute"));
        Assert.Equal(CharacterType.Brute, a.GetComponent<PlayerCharacter>().CharacterType);
    }
}

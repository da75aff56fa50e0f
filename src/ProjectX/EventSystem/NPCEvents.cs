/*
 * NPC character events, using the CharacterEvents behaviour without changes.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using UnityEngine.Networking;
using ProjectX.Player;

namespace ProjectX.EventSystem
{
    public class NPCEvents : CharacterEvents
    {
    }
}

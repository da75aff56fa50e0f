/*
 * Server-side control of a non-player character's body and skin. On server start it spawns the
 * body from its serialized type and skin index. Later changes reach clients as RPCs, and only when
 * the new value differs; the serialization overrides only defer to BaseCharacter.
 */
namespace ProjectX.Characters
{
    using ProjectX.EventSystem;
    using System;
    using UnityEngine;
    using UnityEngine.Networking;

    public class NPCCharacter : BaseCharacter
    {
        /// <summary>
        /// On a client this only logs a warning. Asking for the current type sends no RPC.
        /// </summary>
        [UnityEngine.Networking.Server]
        public void ChangeCharacter(CharacterType type)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.Characters.NPCCharacter::ChangeCharacter(ProjectX.Characters.CharacterType)' called on client");
            }
            else if (type != base.characterType)
            {
                base.RpcChangeCharacter(type, false);
            }
        }

        /// <summary>
        /// Uses the same guard as ChangeCharacter: a client call only warns, and an unchanged index
        /// sends nothing.
        /// </summary>
        [UnityEngine.Networking.Server]
        public void ChangeCharacterSkin(int newSkinIdx)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.Characters.NPCCharacter::ChangeCharacterSkin(System.Int32)' called on client");
            }
            else if (base.skinIdx != newSkinIdx)
            {
                base.RpcChangeSkin(newSkinIdx);
            }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // A type of None is logged as an error and no body is created.
            if (base.characterType != CharacterType.None)
            {
                base.ServerChangeCharacter(base.characterType, base.skinIdx);
            }
            else
            {
                Debug.LogErrorFormat(base.gameObject, "NPCCharacter's character type is None in OnStartServer. Cannot spawn body.", new object[0]);
            }
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = base.OnSerialize(writer, forceAll);
            return flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}

/*
 * Builds a networked player character's body and weapons on the server, and gives the local player
 * debug console commands. When the server starts the object, it creates either a random character,
 * which also picks the type and skin, or the requested type and skin. It then fills every weapon
 * set with that type's default weapon and sets up the skinned meshes. On the local player it
 * registers the debug commands and a respawn listener that turns the body meshes back on. Console
 * requests are passed on through CmdChangeCharacter or CmdChangeCharacterSkin, and a server-side
 * character change is followed by a fresh default loadout.
 */
using ProjectX.EventSystem;
using ProjectX.Characters;
using ProjectX.Weapons;
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;

namespace ProjectX.Player
{
    public class PlayerCharacter : BaseCharacter
    {
        // character_change [new type], character_show (no shoot, no move)
        static CCommand character_change = null;
        static CCommand character_show = null;

        #region StartupShutdown OVERRIDE

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Random is resolved here. CreateRandomPlayerCharacter writes the chosen type and skin
            // back into characterType and skinIdx, so SetDefaultWeapons, which reads
            // characterType, must run after creation to see the concrete type.
            if (characterType == CharacterType.Random)
            {
                // The log runs before the assignment below, so it shows createdCharacter's earlier
                // value.
                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, $"Server Random Character Created: {createdCharacter}, Type: {characterType.ToString()}");

                // create a random skinned character
                createdCharacter = CharacterManager.Instance.CreateRandomPlayerCharacter(gameObject, out characterType, out skinIdx);
            }
            else
            {
                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, $"Server Character Created: {createdCharacter}, Type: {characterType.ToString()}");

                // server creates the requested character and skin
                createdCharacter = CharacterManager.Instance.CreateCharacter(characterType, skinIdx, gameObject, false, false, false, false);

            }

            // once created, generates default weapon loadout and weaponsets
            SetDefaultWeapons();

            // server sets skinned meshes to match - later called in init for clients, to match clients
            SetBodySMRs();

        }

        public override void OnStartLocalPlayer()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "OnStartLocalPlayer");

            base.OnStartLocalPlayer();

            InitialiseConCommands();


            // The respawn listener is registered only for the local player, while OnDestroy
            // unregisters it on every copy.
            Opsive.ThirdPersonController.EventHandler.RegisterEvent (gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn );

        }
        void OnDestroy()
        {
            UnregisterConCommands();

            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
        }

        void InitialiseConCommands()
        {
            if (Debug.isDebugBuild && isLocalPlayer)
            {
                character_change = new CCommand("character_change", "Changes local player's character", "character_change <type> <skinIdx *optional*> e.g. character_change Brute 0", CCommandFlags.RequireArgs);
                character_change.CommandExecuted += CCChangeCharacter;

                character_show = new CCommand("character_show", "shows the local player's character", "character_show", CCommandFlags.None);
                character_show.CommandExecuted += CCShowCharacter;
            } // debug build
        }

        void UnregisterConCommands()
        {
            if (Debug.isDebugBuild)
            {
                if (character_change != null)
                    character_change.Unregister();
                if (character_show != null)
                    character_show.Unregister();
            } // debug build
        }

        bool CCChangeCharacter(string[] args)
        {
            // Starting from the current skin makes the second argument optional. If parsing fails,
            // TryParse sets newSkinIdx to 0, so a bad skin argument is logged and skin 0 is then
            // requested.
            int newSkinIdx = this.skinIdx;

            // parse any optional skinIdx argument
            if (args.Length == 2)
            {
                if (int.TryParse(args[1], out newSkinIdx) == false)
                {
                    UConsole.Log(string.Format("argument 2 '{0}' not recognised as a skin index", args[1]));
                }
            }


            if (args.Length >= 1)
            {
                var ctypeStr = args[0];
                if (ctypeStr != string.Empty)
                {

                    // Names must match the enum names exactly, including case. For example,
                    // "character_change Brute 0" while already Brute with skin 2 sends only a skin
                    // change; with skin 0 it just logs that nothing changed; an unknown name falls
                    // through to return false.
                    foreach (CharacterType ctype in System.Enum.GetValues(typeof(CharacterType)))
                    {
                        if (ctypeStr.Equals(ctype.ToString()))
                        {
                            if (ctype != characterType)
                            {
                                CmdChangeCharacter(ctype, newSkinIdx);
                            }
                            else if (skinIdx != newSkinIdx)
                            {
                                CmdChangeCharacterSkin(newSkinIdx);
                            }
                            else
                            {
                                UConsole.Log(string.Format("Character already set to: {0} with skinIdx {1}", ctype.ToString(), skinIdx));
                            }
                            // Any recognised type name returns true, even when no change was sent.
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        bool CCShowCharacter(string[] args)
        {
            // Fires the Show event on this object only and returns true whatever the arguments.
            EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.Show));

            return true;
        }


        [Server]
        public override void ServerChangeCharacter(CharacterType charType, int skin)
        {
            // With no active server it logs a warning and returns before the base change runs.
            if (!NetworkServer.active) // NB: macro to not generate body. 
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.Player.PlayerCharacter::ServerChangeCharacter(ProjectX.Characters.CharacterType,System.Int32)' called on client");

                return;
            }

            base.ServerChangeCharacter(charType, skin);

            // The loadout is rebuilt after the base change so it follows the new characterType.
            SetDefaultWeapons();
        }


        [Server] // runs on server
        void SetDefaultWeapons()
        {
            if (!NetworkServer.active) // NB: macro to not generate body. 
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.Player.PlayerCharacter::SetDefaultWeapons()' called on client");

                return;
            }

            // get a reference to the players weapon component
            PlayerWeapons playerWeapons = Opsive.ThirdPersonController.Utility.GetComponentForType<PlayerWeapons>(gameObject);

            // If the object has no PlayerWeapons component, no loadout is set and no error is
            // raised.
            if (playerWeapons != null)
            {
                // loop through every weaponset
                foreach (WeaponSet wset in System.Enum.GetValues(typeof(WeaponSet)))
                {
                    // ignore nonesets.
                    if (wset != WeaponSet.None)
                    {
                        // get the weapons for this weaponset from the chartype lookup table
                        var weapon = CharacterManager.Instance.GetDefaultWeapon(characterType, wset);
                        // and add it to the playerweapons
                        playerWeapons.SetWeaponLoadout(wset, weapon);
                    }

                }
            }
        }


        #endregion


        void OnRespawn()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "OnRespawn");

            // Turns the body's skinned meshes back on after each respawn of the local player.
            EnableBodySMRs(true);
        }

        #region SerializeDeserialize

        new void UNetVersion()
        {
            // used to generate CRC protection
        }

        /// <summary>
        /// No fields of this class are synced, so this reports only what the base class wrote.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;

            wroteSyncVar = wroteSyncVar || base.OnSerialize(writer, forceAll);

            return wroteSyncVar;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }


        #endregion
    }


}

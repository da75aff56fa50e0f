using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.Player;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Extend from Opsive's CharacterAbilities for game specific functions.
    /// </summary>
    public class NPCAbilities : CharacterAbilities
    {

        #region custom functions

        #region ability state checking

        /// <summary>
        /// Returns whether the Character Abilities component has control over this character or not.
        /// </summary>
        public override bool HasControl()
        {
            // Bots are driven only by the server; clients just mirror their abilities.
            return isServer;
        }

        /// <summary>
        /// Returns whether the Character Abilities component has interactive control over this character or not.
        /// </summary>
        /// <returns></returns>
        public override bool HasGUIControl()
        {
            return false;
        }
        #endregion
        #endregion

        #region unity/opsive events
        protected override void Awake()
        {
            base.Awake();

            // Global event, not per object, so every NPC on the server picks its loadout when the
            // game starts.
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameStart), OnGameStart);
        }

        #endregion

        #region event functions
        private void OnGameStart()
        {
            if (isServer)
            {
                // server sets abilities
                var botplayer = gameObject.GetComponentForType<XBotPlayer>();
                if (botplayer == null)
                    return;

                var abilityTypes = new LoadoutAbilityType[] { LoadoutAbilityType.Shield, LoadoutAbilityType.Humiliate, LoadoutAbilityType.Disguise, LoadoutAbilityType.Flash, LoadoutAbilityType.Reveal };

                var selectedAbilities = new LoadoutAbilityType[2];
                // The list holds five types, so two distinct picks always exist and the retry loop
                // ends.
                for (int i = 0; i < abilityTypes.Length && i < 2; i++)
                {
                    // chose abilities randomly
                    selectedAbilities[i] = abilityTypes[Random.Range(0, 999) % abilityTypes.Length];
                    if (i > 0)
                    {
                        // ensure both abilities are not the same type (e.g NPC has 2 reveal ability which is useless)
                        while (selectedAbilities[0] == selectedAbilities[1])
                        {
                            selectedAbilities[1] = abilityTypes[Random.Range(0, 999) % abilityTypes.Length];
                        }
                    }
                }

                // set server's personal state for the selected abilities
                SetLoadout(selectedAbilities[0], selectedAbilities[1]);

                // send selected abilities to clients
                EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.SetBotLoadoutAbility), botplayer.PlayerID, selectedAbilities);
            }
        }
        #endregion
    }
}
